/*
 * Refreshes the runner's memory, tag and core damage readouts from a ClientGameState each time
 * Populate is called, keeping nothing between calls.
 */
using System.Collections.Generic;
using Netrunner.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldStatsController : MonoBehaviour
{
    [SerializeField] private Image MuIcon;
    [SerializeField] private TextMeshProUGUI MuText;

    [SerializeField] private List<Image> TagIcons;
    [SerializeField] private Image TagCountPanel;
    [SerializeField] private TextMeshProUGUI TagCountText;

    [SerializeField] private List<Image> CoreDamageIcons;
    [SerializeField] private Image CoreDamageCountPanel;
    [SerializeField] private TextMeshProUGUI CoreDamageCountText;

    public void Populate(ClientGameState gameState, PlayerSide viewSide)
    {
        var mu = gameState.UsedRunnerMemory;
        var maxMu = gameState.MaxRunnerMemory;
        MuText.text = $"{mu}/{maxMu}";

        // Icon i shows only while i is below the count, so 2 tags show icons 0 and 1; above 3 a
        // count panel also appears, for example x5, and its text is updated on every call whether
        // shown or not.
        for (var i = 0; i < TagIcons.Count; i++)
        {
            TagIcons[i].gameObject.SetActive(i < gameState.Tags);
        }
        TagCountPanel.gameObject.SetActive(gameState.Tags > 3);
        TagCountText.text = $"x{gameState.Tags}";

        for (var i = 0; i < CoreDamageIcons.Count; i++)
        {
            CoreDamageIcons[i].gameObject.SetActive(i < gameState.CoreDamage);
        }
        CoreDamageCountPanel.gameObject.SetActive(gameState.CoreDamage > 3);
        CoreDamageCountText.text = $"x{gameState.CoreDamage}";
    }
}
