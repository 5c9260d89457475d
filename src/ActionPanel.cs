/*
 * Drives the action bar: each Show method activates one of five panels, hides the others and
 * stores the callbacks its buttons should run. Button listeners are wired in Awake to invoke
 * whatever delegate is stored at click time, so later Show calls only swap delegates and never
 * rebind. ShowActionList chooses between three fixed option buttons and a scrollable pooled list,
 * depending on the option count. Hide turns off all five panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActionPanel : MonoBehaviour
{
    [SerializeField] private RectTransform mBasicActionPanel;
    [SerializeField] private RectTransform mOptionPanel;
    [SerializeField] private RectTransform mActionListPanel;
    [SerializeField] private RectTransform mJackOutContinuePanel;
    [SerializeField] private RectTransform mPassPanel;
    [SerializeField] private ScrollRect mScrollRect;

    [SerializeField] private Button mCreditButton;
    [SerializeField] private Button mDrawButton;
    [SerializeField] private Button mContinueRunButton;
    [SerializeField] private Button mJackOutButton;
    [SerializeField] private Button mThirdBasicActionButton;
    [SerializeField] private Button mPassButton;


    [SerializeField] private GameObject mDangerIcon;
    [SerializeField] private GameObject mWarningIcon;
    [SerializeField] private GameObject mDoneIcon;

    [SerializeField] private TextMeshProUGUI mPassInfoText;

    [SerializeField] private RectTransform mListContentRoot;
    [SerializeField] private Button mListButtonPrefab;
    private List<Button> mButtonList = new List<Button>();

    [SerializeField] private Button mOptionButton1;
    [SerializeField] private Button mOptionButton2;
    [SerializeField] private Button mOptionButton3;

    /// <summary>
    /// These are the current click targets. Each Show call overwrites the ones its panel uses, and
    /// the Awake listeners read them when clicked.
    /// </summary>
    private Action OnCreditClicked;
    private Action OnDrawClicked;
    private Action OnContinueRunClicked;
    private Action OnJackOutClicked;
    private Action OnThirdBasicActionClicked;
    private Action OnPassButtonClicked;

    /// <summary>
    /// Per-index callbacks for the option and list buttons, replaced as a whole on each
    /// ShowActionList call.
    /// </summary>
    private List<Action> OnListButtonClicked;

    /// <summary>
    /// Snapshot of the pass button's scene colours, restored whenever a style other than OnlyChoice
    /// is shown.
    /// </summary>
    private ColorBlock mInitialPassButtonColors;

    public void Awake()
    {
        mCreditButton.onClick.AddListener(() => { OnCreditClicked?.Invoke(); });
        mDrawButton.onClick.AddListener(() => { OnDrawClicked?.Invoke(); });
        mThirdBasicActionButton.onClick.AddListener(() => { OnThirdBasicActionClicked?.Invoke(); });


        mContinueRunButton.onClick.AddListener(() => { OnContinueRunClicked?.Invoke(); });
        mJackOutButton.onClick.AddListener(() => { OnJackOutClicked?.Invoke(); });

        mPassButton.onClick.AddListener(() => { OnPassButtonClicked?.Invoke(); });

        // Captured before any ShowPassButton call can tint the button green.
        mInitialPassButtonColors = mPassButton.colors;
    }

    public void ShowBasicActions(bool creditEnabled, bool drawEnabled, bool thirdActionEnabled, string thirdActionText,
        Action onCreditClicked, Action onDrawClicked, Action onThirdBasicActionClicked)
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(true);
        mOptionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(false);
        mPassPanel.gameObject.SetActive(false);

        OnCreditClicked = onCreditClicked;
        OnDrawClicked = onDrawClicked;
        OnThirdBasicActionClicked = onThirdBasicActionClicked;

        mCreditButton.interactable = creditEnabled;
        mDrawButton.interactable = drawEnabled;

        mThirdBasicActionButton.interactable = thirdActionEnabled;

        // The label is found at a fixed child path, so renaming the button's Image or Text
        // children breaks this lookup.
        mThirdBasicActionButton.transform.Find("Image/Text").GetComponent<TextMeshProUGUI>().text =
            thirdActionText;
    }

    public enum PassButtonStyle
    {
        Normal,
        OnlyChoice,
        Warning,
        Danger
    }

    public void ShowPassButton(PassButtonStyle style, Action onPassClicked, string infoText)
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(false);
        mOptionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(false);
        mPassPanel.gameObject.SetActive(true);

        OnPassButtonClicked = onPassClicked;

        // Set back to interactable on every show.
        mPassButton.interactable = true;

        mPassInfoText.text = infoText;

        // At most one icon is visible, and Normal leaves all three hidden.
        mDangerIcon.SetActive(style == PassButtonStyle.Danger);
        mWarningIcon.SetActive(style == PassButtonStyle.Warning);
        mDoneIcon.SetActive(style == PassButtonStyle.OnlyChoice);

        // OnlyChoice tints the normal, highlighted and pressed states green. Any other style
        // restores the snapshot, so an earlier green tint does not linger.
        if (style == PassButtonStyle.OnlyChoice)
        {
            ColorBlock color = mPassButton.colors;
            color.pressedColor = new Color(0, 0.5f, 0, 1);
            color.normalColor = new Color(0, 0.9f, 0, 1);
            color.highlightedColor = new Color(0, 1f, 0, 1);
            mPassButton.colors = color;
        }
        else
        {
            mPassButton.colors = mInitialPassButtonColors;
        }
    }

    public void ShowJackOutContinue(bool continueEnabled, bool jackOutEnabled, Action onContinueRunClicked,
        Action onJackOutClicked)
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(false);
        mOptionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(true);
        mPassPanel.gameObject.SetActive(false);

        OnContinueRunClicked = onContinueRunClicked;
        OnJackOutClicked = onJackOutClicked;

        mContinueRunButton.interactable = continueEnabled;
        mJackOutButton.interactable = jackOutEnabled;
    }

    // Enabled may be null
    public void ShowActionList(List<string> options, List<Action> onListButtonClicked, List<bool> enabled = null)
    {
        // Four or more options use the scrolling list panel, and zero to three use the fixed
        // option panel. When enabled is given, it is indexed alongside options; null leaves every
        // button interactable.
        if (options.Count >= 4)
        {
            mActionListPanel.gameObject.SetActive(true);
            mBasicActionPanel.gameObject.SetActive(false);
            mOptionPanel.gameObject.SetActive(false);
            mJackOutContinuePanel.gameObject.SetActive(false);
            mPassPanel.gameObject.SetActive(false);
        }
        else
        {
            mActionListPanel.gameObject.SetActive(false);
            mBasicActionPanel.gameObject.SetActive(false);
            mOptionPanel.gameObject.SetActive(true);
            mJackOutContinuePanel.gameObject.SetActive(false);
            mPassPanel.gameObject.SetActive(false);
        }

        OnListButtonClicked = onListButtonClicked;

        // Fixed buttons are filled from the end. With two options the offset is 1, so button 1 is
        // hidden and the options go to buttons 2 and 3. With zero options all three are hidden.
        if (options.Count <= 3)
        {
            List<Button> fixedButtons = new List<Button> { mOptionButton1, mOptionButton2, mOptionButton3 };
            int offset = fixedButtons.Count - options.Count;
            for (int i = 0; i < offset; i++)
            {
                fixedButtons[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < options.Count; i++)
            {
                int fixedIndex = i + offset;
                // A fresh copy per iteration, so each listener keeps its own index instead of
                // sharing the loop variable.
                int optionIndex = i; // To not copy by reference
                fixedButtons[fixedIndex].gameObject.SetActive(true);
                fixedButtons[fixedIndex].GetComponentInChildren<TextMeshProUGUI>().text = options[optionIndex];
                fixedButtons[fixedIndex].interactable = enabled == null || enabled[optionIndex];

                // These buttons are reused across calls, so old listeners are cleared before the
                // new one is added.
                fixedButtons[fixedIndex].onClick.RemoveAllListeners();
                // ReSharper disable once AccessToModifiedClosure
                fixedButtons[fixedIndex].onClick.AddListener(() => { OnListButtonClicked[optionIndex]?.Invoke(); });
            }

            // Returning here leaves the pooled list buttons untouched while their panel is hidden.
            return;
        }

        // The pool only grows. Each new button gets one listener, bound to its slot, that looks up
        // OnListButtonClicked when clicked, so later calls never rebind it.
        while (mButtonList.Count < options.Count)
        {
            Button button = Instantiate(mListButtonPrefab);
            mButtonList.Add(button);

            button.transform.SetParent(mListContentRoot);

            // The new button's slot in the pool, for example 0 for the first button created.
            int capturedButtonIndex = mButtonList.Count - 1;
            button.onClick.AddListener(() => { OnListButtonClicked[capturedButtonIndex]?.Invoke(); });
        }

        // Buttons beyond the current option count stay in the pool but are hidden.
        for (int i = options.Count; i < mButtonList.Count; ++i)
        {
            mButtonList[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < options.Count; i++)
        {
            Button button = mButtonList[i];
            button.gameObject.SetActive(true);
            // Unlike the fixed buttons, the list prefab's label is a direct child named "Text".
            button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = options[i];
            button.interactable = enabled == null || enabled[i];
        }

        // Rebuilds the layout so the scroll rect sees the new content size before the reset.
        // Vector2.up puts the view at the top of the list.
        Canvas.ForceUpdateCanvases();
        mScrollRect.normalizedPosition = Vector2.up;
    }

    /// <summary>
    /// Hides all five panels, while the stored callbacks stay assigned.
    /// </summary>
    public void Hide()
    {
        mActionListPanel.gameObject.SetActive(false);
        mBasicActionPanel.gameObject.SetActive(false);
        mOptionPanel.gameObject.SetActive(false);
        mJackOutContinuePanel.gameObject.SetActive(false);
        mPassPanel.gameObject.SetActive(false);
    }
}
