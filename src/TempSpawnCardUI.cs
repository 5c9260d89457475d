/*
 * A searchable card-title picker. OnGUI records arrow, Return and Escape presses as flags and
 * rebuilds the filtered list, and the following Update applies those flags to the selection and
 * then clears them. The panel opens when S is released, and the search field then takes focus
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner;
using UnityEngine;

public class TempSpawnCardUI : MonoBehaviour
{
    private List<string> mCards = new List<string>();
    private List<string> mFilteredList = new List<string>();
    private string mSearchText = "";
    /// <summary>
    /// Starts different from the empty search text, so the first visible OnGUI builds the filtered
    /// list, which at that point holds every title.
    /// </summary>
    private string mLastSearchText = "not empty";

    /// <summary>
    /// Index into mFilteredList of the highlighted title; Update keeps it within 0..Count-1, and
    /// OnGUI resets it to 0 when the list shrinks below it.
    /// </summary>
    private int mIndex = 0;

    private bool mDown;
    private bool mUp;
    private bool mEnter;
    private bool mEscape;
    /// <summary>
    /// Set on opening so that OnGUI focuses the search field after the field has been laid out; it
    /// is then cleared.
    /// </summary>
    private bool mFocus;
    private bool mVisible = false;

    /// <summary>
    /// The search lists the title of every card the database holds.
    /// </summary>
    public void Start()
    {
        mCards.AddRange(new CardDatabase().GetSupportedCards().Select(c => c.Title));
    }

    public void Update()
    {
        if (mVisible == false)
        {
            if (Input.GetKeyUp(KeyCode.S))
            {
                mVisible = true;
                mFocus = true;
            }
        }

        if (mEscape)
        {
            mVisible = false;
        }

        // With an empty list, Count-1 is -1, so Down never moves the index.
        if (mDown && mIndex < mFilteredList.Count - 1)
        {
            mIndex++;
        }
        if (mUp && mIndex > 0)
        {
            mIndex--;
        }

        if (mEnter && mIndex >= 0)
        {
            var cardIndex = mIndex;
            var count = mFilteredList.Count;
        }

        // Each flag lasts for one Update only, so a press not acted on here is dropped.
        mDown = false;
        mUp = false;
        mEnter = false;
        mEscape = false;
    }

    public void OnGUI()
    {
        if (mVisible == false)
        {
            return;
        }

        // Keys are captured before the TextField is drawn, so the field never receives the arrows,
        // Return or Escape.
        if (Event.current.keyCode == KeyCode.DownArrow && Event.current.type == EventType.KeyDown)
        {
            mDown = true;
            Event.current = null;
        }

        // Setting Event.current to null gives back the blank master event, so the later key checks
        // read no key.
        if (Event.current.keyCode == KeyCode.UpArrow && Event.current.type == EventType.KeyDown)
        {
            mUp = true;
            Event.current = null;
        }

        if (Event.current.keyCode == KeyCode.Return && Event.current.type == EventType.KeyDown)
        {
            mEnter = true;
            Event.current = null;
        }

        if (Event.current.keyCode == KeyCode.Escape && Event.current.type == EventType.KeyDown)
        {
            mEscape = true;
            Event.current = null;
        }

        // The list is refiltered only when the text has changed, using a case-insensitive
        // substring match, so typing "ar" keeps any title that contains "AR" or "ar".
        if (mLastSearchText != mSearchText)
        {
            mFilteredList.Clear();
            foreach (var cardName in mCards)
            {
                if (cardName.ToLower().Contains(mSearchText.ToLower()))
                {
                    mFilteredList.Add(cardName);
                }
            }

            mLastSearchText = mSearchText;
        }

        if(mIndex >= mFilteredList.Count)
        {
            mIndex = 0;
        }

        GUILayout.BeginHorizontal();
        GUILayout.Space(300);
        GUILayout.BeginVertical();

        // The control name lets the FocusControl call at the end target this field.
        GUI.SetNextControlName("CardName");
        mSearchText = GUILayout.TextField(mSearchText, GUILayout.MinWidth(200));
        for(var i = 0; i < mFilteredList.Count; i++)
        {
            if (i == mIndex)
            {
                GUI.color = Color.green;
            }

            GUILayout.Label(mFilteredList[i]);
            GUI.color = Color.white;
        }

        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

        // Focus is requested only after the field has been laid out in this pass.
        if (mFocus)
        {
            GUI.FocusControl("CardName");
            mFocus = false;
        }
    }
}
