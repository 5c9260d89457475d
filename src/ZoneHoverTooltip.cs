/*
 * Hover tooltip for the deck, heap and archives zones. Each Show method activates only its own
 * panel and hides the other two before writing its counts, and Hide turns all three off.
 */
using UnityEngine;
using TMPro;

public class ZoneHoverTooltip : MonoBehaviour
{
    [SerializeField] private GameObject mHeap;
    [SerializeField] private GameObject mArchives;
    [SerializeField] private GameObject mDeck;

    [SerializeField] private TextMeshProUGUI mDeckText;
    [SerializeField] private TextMeshProUGUI mHeapText;
    [SerializeField] private TextMeshProUGUI mArchivesUpText;
    [SerializeField] private TextMeshProUGUI mArchivesDownText;

    public void Hide()
    {
        mHeap.SetActive(false);
        mArchives.SetActive(false);
        mDeck.SetActive(false);
    }

    public void ShowDeck(int count)
    {
        mHeap.SetActive(false);
        mArchives.SetActive(false);
        mDeck.SetActive(true);
        mDeckText.text = count.ToString();
    }

    /// <summary>
    /// The up and down counts go to separate labels and are neither combined nor checked.
    /// </summary>
    public void ShowArchives(int upCount, int downCount)
    {
        mHeap.SetActive(false);
        mArchives.SetActive(true);
        mDeck.SetActive(false);
        mArchivesUpText.text = upCount.ToString();
        mArchivesDownText.text = downCount.ToString();
    }

    public void ShowHeap(int count)
    {
        mHeap.SetActive(true);
        mArchives.SetActive(false);
        mDeck.SetActive(false);
        mHeapText.text = count.ToString();
    }
}
