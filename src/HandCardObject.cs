/*
 * Animates one hand card through a small state machine: resting or hover-zoomed in hand, shrinking
 * away when borrowed, growing back from tile size, and gliding back to its home pose. ManualUpdate
 * advances the animation by a delta the caller supplies, while the Start methods switch states and
 * capture starting values. Unity's Update separately toggles an override-cost badge. Poses and
 * interpolation times are public fields set from outside.
 */
using Netrunner.Client;
using TMPro;
using UnityEngine;

public class HandCardObject : MonoBehaviour
{
    [SerializeField] private GameObject mActionHighlight;
    [SerializeField] private GameObject mTargetHighlight;
    [SerializeField] private GameObject mSelectedFrame;
    [SerializeField] private GameObject mVisibleToOtherPlayerIcon;
    [SerializeField] private GameObject mOverrideCostFrame;
    [SerializeField] private TextMeshPro mOverrideCostText;

    private const float HoverInterpolationTime = 0.25f;

    /// <summary>
    /// Home values are the resting pose in the hand; Zoomed values are the pose reached at full
    /// hover.
    /// </summary>
    public Quaternion HomeRotation;
    public Vector3 HomePosition;
    public float HomeScale;

    public Vector3 ZoomedPosition;
    public Quaternion ZoomedRotation;
    public float ZoomedScale;

    public ClientCardInstance CardInstance;
    public bool Draggable;
    public bool IsOwnPlayerSide;
    
    public HandCardState State { get; private set; } = HandCardState.InHand;

    /// <summary>
    /// Seconds of hover, held between 0 and HoverInterpolationTime. It counts down while not
    /// hovered, so the zoom eases back.
    /// </summary>
    public float HoverTime = 0;
    public float CrossFadeTime = 0;

    public Vector3 ReturnStartPos;
    public Quaternion ReturnStartRot;
    public float ReturnStartScale;
    public float ReturnTime = 0;

    public float BorrowStartScale = 0;

    public float StartingCircleAngle = 0;
    public float CircleAngle = 0;

    public float TileToCardInterpolationTime;
    public float CardToTileInterpolationTime;
    public float ReturnInterpolationTime;
    
    public bool Hovered = false;

    /// <summary>
    /// Reactivates the card, which the Borrowed state deactivates, and grows it from tile scale. It
    /// then switches to Returning by itself.
    /// </summary>
    public void StartTileCrossfadeAndReturn()
    {
        gameObject.SetActive(true);
        State = HandCardState.TileToCard;
        CrossFadeTime = 0;
    }
    
    /// <summary>
    /// Captures the current pose, so the return starts from wherever the card is now.
    /// </summary>
    public void StartReturn()
    {
        State = HandCardState.Returning;
        ReturnStartPos = transform.position;
        ReturnStartRot = transform.rotation;
        ReturnStartScale = transform.localScale.x;
        ReturnTime = 0;
    }

    public void StartBorrow()
    {
        State = HandCardState.Borrowed;
        CrossFadeTime = 0;
        // The shrink starts from the home scale even if the card is currently zoomed.
        BorrowStartScale = HomeScale;
    }

    public void Update()
    {
        // The badge shows only on the owner's side, and only when the current credit cost differs
        // from the printed cost.
        if (IsOwnPlayerSide && CardInstance != null && CardInstance.Info.Cost != CardInstance.CreditCost)
        {
            mOverrideCostFrame.SetActive(true);
            mOverrideCostText.text = CardInstance.CreditCost.ToString();
        }
        else
        {
            mOverrideCostFrame.SetActive(false);
        }
    }
    
    public void ManualUpdate(float deltaTime)
    {
        switch (State)
        {
            case HandCardState.InHand:
                HoverTime += deltaTime * (Hovered ? 1 : -1);
                // For example, after 0.1 s of hover HoverTime is 0.1, which normalizes to 0.4
                // before easing. Leaving hover then counts it back down.
                HoverTime = Mathf.Clamp(HoverTime, 0, HoverInterpolationTime);

                var normalizedTime = HoverTime / HoverInterpolationTime;
                normalizedTime = Mathf.Clamp01(normalizedTime);
                normalizedTime = Interpolation.EaseOutCubic(normalizedTime);
                transform.position = Vector3.Lerp(HomePosition, ZoomedPosition, normalizedTime);
                transform.rotation = Quaternion.Lerp(HomeRotation, ZoomedRotation, normalizedTime);
                transform.localScale = Vector3.one * Mathf.Lerp(HomeScale, ZoomedScale, normalizedTime);
                break;
            case HandCardState.Borrowed:
                CrossFadeTime += deltaTime;
                var normalized = CrossFadeTime / CardToTileInterpolationTime;
                normalized = Mathf.Clamp01(normalized);
                normalized = Interpolation.EaseOutCubic(normalized);
                transform.localScale = Vector3.one * Mathf.Lerp(BorrowStartScale, 0.5f, normalized);
                // Deactivated once the shrink ends; StartTileCrossfadeAndReturn brings it back.
                if (CrossFadeTime > CardToTileInterpolationTime)
                {
                    gameObject.SetActive(false);
                }
                break;
            case HandCardState.TileToCard:
                CrossFadeTime += deltaTime;
                // StartReturn fires on the frame the growth completes and captures the pose before
                // this frame's scale is applied. The scaling below still runs, with n clamped to
                // 1.
                if (CrossFadeTime >= TileToCardInterpolationTime)
                {
                    StartReturn();
                }
                
                var n = CrossFadeTime / TileToCardInterpolationTime;
                n = Mathf.Clamp01(n);
                n = Interpolation.EaseOutCubic(n);
                transform.localScale = Vector3.one * Mathf.Lerp(0.5f, HomeScale, n);
                break;
            case HandCardState.Returning:
                ReturnTime += deltaTime;

                var t = ReturnTime / ReturnInterpolationTime;
                var eased = Interpolation.EaseOutCubic(Mathf.Clamp01(t));
                
                transform.position = Vector3.Lerp(ReturnStartPos, HomePosition, eased);
                transform.rotation = Quaternion.Lerp(ReturnStartRot, HomeRotation, eased);
                transform.localScale = Vector3.one * Mathf.Lerp(ReturnStartScale, HomeScale, eased);
                
                // Arriving home resets HoverTime to 0, so the card rests unzoomed until it is
                // hovered again.
                if (t >= 1.0f)
                {
                    State = HandCardState.InHand;
                    HoverTime = 0;
                }
                break;
        }
    }

    public void SetIsSelected(bool selected)
    {
        mSelectedFrame.SetActive(selected);
    }

    public void EnableActionHighlight(bool enable)
    {
        mActionHighlight.SetActive(enable);
    }
    
    public void EnableTargetHighlight(bool enable)
    {
        mTargetHighlight.SetActive(enable);
    }

    public void EnableVisibleToOtherPlayerIcon(bool enable)
    {
        mVisibleToOtherPlayerIcon.SetActive(enable);
    }
}
