/*
 * Trace boost panel shared by both sides. ShowCorp or ShowRunner activates it, resets the boost to
 * zero and stores the submit callback. The plus and minus buttons then move the boost within
 * 0..max, and UpdateUI redraws the labels after each change. Submitting passes the callback only
 * boost credits, either the chosen amount or the precomputed auto value. Hide deactivates the
 * panel without clearing the callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TracePanel : MonoBehaviour
{
    [SerializeField] private Button mIncrementBoost;
    [SerializeField] private Button mDecrementBoost;
    [SerializeField] private Button mTraceButton;
    [SerializeField] private TextMeshProUGUI mTraceButtonText;
    [SerializeField] private TextMeshProUGUI mBaseText;
    [SerializeField] private TextMeshProUGUI mBoostAmountText;
    [SerializeField] private TextMeshProUGUI mAutoText;
    [SerializeField] private Button mAutoButton;
    [SerializeField] private TextMeshProUGUI mAutoButtonText;
    [SerializeField] private GameObject mHeaderFrame;
    [SerializeField] private TextMeshProUGUI mHeaderText;

    /// <summary>
    /// Holds the corp's trace base strength or the runner's base link, depending on mSide.
    /// </summary>
    private int mBaseStrength;
    private int mBoostAmount;
    private int mMaxBoost;
    /// <summary>
    /// Credits the auto button submits; it is never below zero.
    /// </summary>
    private int mAutoTraceValue;
    private PlayerSide mSide;
    private Action<int> mOnSubmitFunc;

    /// <summary>
    /// Listeners are added in Start, and the Show methods only reconfigure state.
    /// </summary>
    public void Start()
    {
        mIncrementBoost.onClick.AddListener(OnIncrement);
        mDecrementBoost.onClick.AddListener(OnDecrement);
        mTraceButton.onClick.AddListener(OnTrace);
        mAutoButton.onClick.AddListener(OnAutoTrace);
    }

    public void ShowCorp(int baseStrength, int maxCorpBoost, int maxPossibleRunnerLink, Action<int> onSubmitFunc)
    {
        mSide = PlayerSide.Corporation;
        gameObject.SetActive(true);
        mBoostAmount = 0;
        mBaseStrength = baseStrength;
        mMaxBoost = maxCorpBoost;
        mBaseText.text = baseStrength.ToString();

        // Credits needed to beat the runner's highest link by one: base 3 against link 5 gives
        // 5-3+1 = 3, for a total strength of 6. A base already above the link clamps this to 0.
        var autoTraceValue = (maxPossibleRunnerLink-baseStrength+1);
        autoTraceValue = Math.Max(autoTraceValue, 0);
        mAutoTraceValue = autoTraceValue;
        mAutoText.text = "Runner Max Link: "+ maxPossibleRunnerLink;
        mAutoButtonText.text = $"Guarantee Success ({autoTraceValue}<sprite name=\"credit\">)";

        // can't auto trace if we can't boost enough
        mAutoButton.interactable = maxCorpBoost >= autoTraceValue;

        mHeaderFrame.SetActive(false);

        mOnSubmitFunc = onSubmitFunc;
        UpdateUI();
    }

    public void ShowRunner(int baseLink, int maxRunnerBoost, int corpStrength, Action<int> onSubmitFunc)
    {
        mSide = PlayerSide.Runner;
        gameObject.SetActive(true);

        mHeaderFrame.SetActive(transform != null);
        
        mHeaderText.text = $"Trace Strength: {corpStrength}";

        mBoostAmount = 0;
        mBaseStrength = baseLink;
        mMaxBoost = maxRunnerBoost;
        mBaseText.text = baseLink.ToString();

        // Credits needed to bring link up to the trace strength, since matching is enough here:
        // strength 6 against link 2 gives 4.
        var autoTraceValue = (corpStrength-baseLink);
        autoTraceValue = Math.Max(autoTraceValue, 0);
        mAutoTraceValue = autoTraceValue;
        mAutoText.text = "";
        mAutoButtonText.text = $"Match ({autoTraceValue}<sprite name=\"credit\">)";

        // can't auto trace if we can't boost enough
        mAutoButton.interactable = maxRunnerBoost >= autoTraceValue;

        mOnSubmitFunc = onSubmitFunc;
        UpdateUI();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void UpdateUI()
    {
        // Disabling the buttons at the bounds keeps the Asserts in OnIncrement and OnDecrement
        // from firing.
        mIncrementBoost.interactable = mBoostAmount < mMaxBoost;
        mDecrementBoost.interactable = mBoostAmount > 0;
        mBoostAmountText.text = $"+{mBoostAmount}<sprite name=\"credit\">";
        if (mSide == PlayerSide.Corporation)
        {
            mTraceButtonText.text = $"Trace\n{mBaseStrength + mBoostAmount}";
            mTraceButtonText.color = Color.black;
        }
        else
        {
            mTraceButtonText.text = $"Set Link\n{mBaseStrength + mBoostAmount}";
            // Turns green once the chosen boost reaches the auto value, meaning link at least
            // equals the trace strength.
            mTraceButtonText.color = (mBoostAmount >= mAutoTraceValue) ? Color.green : Color.red;
        }
    }

    void OnTrace()
    {
        // Passes only the boost, not base plus boost.
        mOnSubmitFunc?.Invoke(mBoostAmount);
    }

    void OnDecrement()
    {
        mBoostAmount--;
        Asserts.True(mBoostAmount >= 0);
        UpdateUI();
    }

    void OnIncrement()
    {
        mBoostAmount++;
        Asserts.True(mBoostAmount <= mMaxBoost);
        UpdateUI();
    }

    void OnAutoTrace()
    {
        mOnSubmitFunc?.Invoke(mAutoTraceValue);
    }
}
