/*
 * Shows a popup with a card image and one button per available action, growing a pool of cloned
 * buttons as needed and hiding the surplus ones. Picking a button raises ActionChosen with that
 * action and hides the popup. The close button hides it and raises Closed instead, so only one of
 * the two events fires per dismissal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AbilityPickerHud : MonoBehaviour
{
    public Action Closed;
    public Action<AvailableActionModel> ActionChosen;

    [SerializeField] private Button mAbilityPickerFirstButton;
    [SerializeField] private Button mCloseButton;
    [SerializeField] private Transform mCardImage;
    private List<Button> mAbilityPickerButtons = new List<Button>();

    private void Awake()
    {
        mCloseButton.onClick.AddListener(Close);
        // The scene button seeds the pool, so clones are needed only from the second action on.
        mAbilityPickerButtons.Add(mAbilityPickerFirstButton);
    }

    public bool IsOpen()
    {
        return gameObject.activeInHierarchy;
    }

    public void DisplayCardActions(List<AvailableActionModel> actions, List<string> actionText, Texture2D cardImage)
    {
        gameObject.SetActive(true);

        // Single throws unless exactly one MeshRenderer sits under the card image.
        mCardImage.GetComponentsInChildren<MeshRenderer>().Single().material.mainTexture = cardImage;

        while (mAbilityPickerButtons.Count < actions.Count)
        {
            Button button = Instantiate(mAbilityPickerFirstButton);
            mAbilityPickerButtons.Add(button);
            // Passing false keeps the clone's local layout, so it sits beside the original in the
            // same parent.
            button.transform.SetParent(mAbilityPickerFirstButton.transform.parent, false);
        }

        for (int i = 0; i < mAbilityPickerButtons.Count; ++i)
        {
            Button button = mAbilityPickerButtons[i];
            if (i < actions.Count)
            {
                AvailableActionModel action = actions[i];
                button.gameObject.SetActive(true);
                // actionText is read by the same index as actions, so it needs at least as many
                // entries.
                button.GetComponentInChildren<TextMeshProUGUI>().text = actionText[i];
                // Reused buttons still hold the previous call's handler, and clearing it stops a
                // click from choosing a stale action.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    ActionChosen?.Invoke(action);
                    gameObject.SetActive(false);
                });
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }
    }

    private void Close()
    {
        gameObject.SetActive(false);
        Closed?.Invoke();
    }
}
