/*
 * Tests UI components that are each built alone in a new Scene: ActionPanel, TracePanel,
 * TurnSequence, ZoneHoverTooltip and HostedCounter. They reach children by field name through the
 * Ui helpers, click them, and record which callbacks fire or which values are submitted. They also
 * check which child objects are active and what text and colours are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Ui;

public class ActionPanelTests
{
    /// <summary>
    /// Shown lists the active sub-panels in this order, so "" means all of them are hidden.
    /// </summary>
    private static readonly string[] mPanelNames =
        { "mBasicActionPanel", "mOptionPanel", "mActionListPanel", "mJackOutContinuePanel", "mPassPanel" };

    private readonly ActionPanel mPanel;
    private readonly List<string> mClicks = new List<string>();

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own panel and an empty
    /// click log.
    /// </summary>
    public ActionPanelTests()
    {
        var scene = new Scene();
        mPanel = scene.Add<ActionPanel>();
        scene.Start();
    }

    private string Shown() => string.Join(",", mPanelNames.Where(p => Go(mPanel, p).activeSelf));
    private Action Log(string click) => () => mClicks.Add(click);
    /// <summary>
    /// Returns one callback per index, each logging the prefix plus its index; for example,
    /// Logs("c", 3) logs c0, c1 or c2.
    /// </summary>
    private List<Action> Logs(string prefix, int count) => Enumerable.Range(0, count).Select(i => Log(prefix + i)).ToList();
    private static List<string> Options(int count) => Enumerable.Range(0, count).Select(i => "o" + i).ToList();

    [Fact]
    public void EachShowShowsItsOnePanelAndRoutesClicks()
    {
        // With the draw flag false, the draw click below logs nothing, while the credit and third
        // buttons fire.
        mPanel.ShowBasicActions(true, false, true, "Gain", Log("credit"), Log("draw"), Log("third"));
        Assert.Equal("mBasicActionPanel", Shown());
        Assert.Equal("Gain", Child<TextMeshProUGUI>(mPanel, "mThirdBasicActionButton/Image/Text").text);
        Click(mPanel, "mCreditButton");
        Click(mPanel, "mDrawButton");
        Click(mPanel, "mThirdBasicActionButton");

        // Continue is disabled and jack out is enabled, so only "jack out" is logged.
        mPanel.ShowJackOutContinue(false, true, Log("continue"), Log("jack out"));
        Assert.Equal("mJackOutContinuePanel", Shown());
        Click(mPanel, "mContinueRunButton");
        Click(mPanel, "mJackOutButton");

        mPanel.ShowPassButton(ActionPanel.PassButtonStyle.Normal, Log("pass"), "Done?");
        Assert.Equal("mPassPanel", Shown());
        Assert.Equal("Done?", Child<TextMeshProUGUI>(mPanel, "mPassInfoText").text);
        Click(mPanel, "mPassButton");

        // Three options use the option panel; four use the list panel.
        mPanel.ShowActionList(Options(3), Logs("", 3));
        Assert.Equal("mOptionPanel", Shown());
        mPanel.ShowActionList(Options(4), Logs("", 4));
        Assert.Equal("mActionListPanel", Shown());
        mPanel.Hide();
        Assert.Equal("", Shown());
        // "draw" and "continue" are missing from the log because disabled buttons fire no
        // callback.
        Assert.Equal(new[] { "credit", "third", "jack out", "pass" }, mClicks);
    }

    [Fact]
    public void UpToThreeOptionsFillTheFixedButtonsFromTheLast()
    {
        // Two options fill buttons 2 and 3 and leave button 1 hidden. The second option is
        // disabled, so only a0 is logged.
        mPanel.ShowActionList(Options(2), Logs("a", 2), new List<bool> { true, false });
        Assert.False(Go(mPanel, "mOptionButton1").activeSelf);
        Assert.Equal("o0", Child<TextMeshProUGUI>(mPanel, "mOptionButton2/Text").text);
        Assert.Equal("o1", Child<TextMeshProUGUI>(mPanel, "mOptionButton3/Text").text);
        Click(mPanel, "mOptionButton2");
        Click(mPanel, "mOptionButton3");

        // With zero options the option panel still shows, but every one of its buttons is hidden.
        mPanel.ShowActionList(Options(0), Logs("b", 0));
        Assert.Equal("mOptionPanel", Shown());
        Assert.DoesNotContain(new[] { 1, 2, 3 }, i => Go(mPanel, "mOptionButton" + i).activeSelf);

        // A reused button fires only its new option.
        mPanel.ShowActionList(Options(3), Logs("c", 3));
        // With three options, button 2 holds option 1, so it logs c1 rather than a callback left
        // over from the earlier list.
        Click(mPanel, "mOptionButton2");
        Assert.Equal(new[] { "a0", "c1" }, mClicks);
    }

    [Fact]
    public void FourOrMoreOptionsUseThePooledListButtons()
    {
        // Five options give five pooled list children.
        mPanel.ShowActionList(Options(5), Logs("a", 5));
        Transform list = Child<Transform>(mPanel, "mListContentRoot");
        Assert.Equal(5, list.childCount);
        Assert.Equal("o4", list.GetChild(4).Find("Text").GetComponent<TextMeshProUGUI>().text);
        Click(list.GetChild(3).GetComponent<Button>());

        // Four options reuse the five children and hide the fifth. The third option is disabled,
        // so clicking child 2 logs nothing and only b3 is added.
        mPanel.ShowActionList(Options(4), Logs("b", 4), new List<bool> { true, true, false, true });
        Assert.Equal(5, list.childCount);
        Assert.False(list.GetChild(4).gameObject.activeSelf);
        Click(list.GetChild(2).GetComponent<Button>());
        Click(list.GetChild(3).GetComponent<Button>());
        Assert.Equal(new[] { "a3", "b3" }, mClicks);
    }

    [Fact]
    public void PassButtonIsGreenOnlyForOnlyChoice()
    {
        var button = Child<Button>(mPanel, "mPassButton");
        Color initial = button.colors.normalColor;
        // OnlyChoice turns the button green and shows the done icon. Danger restores the first
        // colour and shows only the danger icon.
        mPanel.ShowPassButton(ActionPanel.PassButtonStyle.OnlyChoice, null, "");
        Assert.Equal(new Color(0, 0.9f, 0, 1), button.colors.normalColor);
        Assert.True(Go(mPanel, "mDoneIcon").activeSelf);

        mPanel.ShowPassButton(ActionPanel.PassButtonStyle.Danger, null, "");
        Assert.Equal(initial, button.colors.normalColor);
        Assert.Equal(new[] { false, false, true },
            new[] { "mDoneIcon", "mWarningIcon", "mDangerIcon" }.Select(i => Go(mPanel, i).activeSelf));
        // Clicking with a null callback must not throw.
        Click(mPanel, "mPassButton");
    }
}

public class TracePanelTests
{
    private readonly TracePanel mPanel;
    private readonly List<int> mSubmitted = new List<int>();

    public TracePanelTests()
    {
        var scene = new Scene();
        mPanel = scene.Add<TracePanel>();
        scene.Start();
    }

    private TextMeshProUGUI Text(string field) => Child<TextMeshProUGUI>(mPanel, field);

    [Fact]
    public void CorpBoostStaysWithinItsMaxAndOnlyTheBoostIsSubmitted()
    {
        // The auto button is disabled and quotes a cost of 3, and the header stays hidden on the
        // corp side.
        mPanel.ShowCorp(2, 2, 4, mSubmitted.Add);
        Assert.Equal("Guarantee Success (3<sprite name=\"credit\">)", Text("mAutoButtonText").text);
        Assert.False(Child<Button>(mPanel, "mAutoButton").interactable);
        Assert.False(Go(mPanel, "mHeaderFrame").activeSelf);

        // The decrement at zero and the third increment change nothing, so the boost stops at +2
        // and the trace shows 4.
        Click(mPanel, "mDecrementBoost");
        for (int i = 0; i < 3; i++)
        {
            Click(mPanel, "mIncrementBoost");
        }
        Assert.Equal("+2<sprite name=\"credit\">", Text("mBoostAmountText").text);
        Assert.Equal("Trace\n4", Text("mTraceButtonText").text);
        Assert.Equal(Color.black, Text("mTraceButtonText").color);
        Click(mPanel, "mTraceButton");
        // Only the boost, 2, is submitted, not the trace total of 4.
        Assert.Equal(new[] { 2 }, mSubmitted);
    }

    [Fact]
    public void RunnerMatchesTheStrengthAndAutoValuesFloorAtZero()
    {
        // With the runner at 3 facing strength 5, one increment leaves the button red and two make
        // it green at 5.
        mPanel.ShowRunner(3, 4, 5, mSubmitted.Add);
        Assert.True(Go(mPanel, "mHeaderFrame").activeSelf);
        Assert.Equal("Trace Strength: 5", Text("mHeaderText").text);
        Click(mPanel, "mIncrementBoost");
        Assert.Equal(Color.red, Text("mTraceButtonText").color);
        Click(mPanel, "mIncrementBoost");
        Assert.Equal(Color.green, Text("mTraceButtonText").color);
        Assert.Equal("Set Link\n5", Text("mTraceButtonText").text);
        // The auto button submits the 2 needed to match. In the corp call that follows, auto
        // submits 0.
        Click(mPanel, "mAutoButton");

        mPanel.ShowCorp(5, 0, 2, mSubmitted.Add);
        Assert.Equal("+0<sprite name=\"credit\">", Text("mBoostAmountText").text);
        Click(mPanel, "mAutoButton");
        Assert.Equal(new[] { 2, 0 }, mSubmitted);
    }
}

public class TurnSequenceTests
{
    [Fact]
    public void SideShowsItsStartStepsAndOnePhaseIsGreen()
    {
        var turn = new Scene().Add<TurnSequence>();
        // The runner side shows only its start step; the corp side shows its start step and the
        // draw step.
        turn.SetSide(PlayerSide.Runner);
        Assert.Equal(new[] { true, false, false }, new[] { turn.RunnerTurnStartImage, turn.CorpTurnStartImage, turn.DrawImage }
            .Select(i => i.gameObject.activeSelf));
        turn.SetSide(PlayerSide.Corporation);
        Assert.Equal(new[] { false, true, true }, new[] { turn.RunnerTurnStartImage, turn.CorpTurnStartImage, turn.DrawImage }
            .Select(i => i.gameObject.activeSelf));

        Image[] images = Enumerable.Range(0, turn.transform.childCount)
            .Select(i => turn.transform.GetChild(i).GetComponent<Image>()).ToArray();
        turn.SetPhase(TurnSequence.PhaseType.Draw);
        turn.SetPhase(TurnSequence.PhaseType.Click);
        // Only the phase set last is green; Draw goes back to white once Click is set.
        Assert.Equal(new[] { "ClickImage" }, images.Where(i => i.color == Color.green).Select(i => i.name));
        turn.SetPhase(TurnSequence.PhaseType.None);
        Assert.All(images, i => Assert.Equal(Color.white, i.color));

        // Setting side None hides the whole object.
        turn.SetSide(PlayerSide.None);
        Assert.False(turn.gameObject.activeSelf);
    }
}

public class ZoneHoverTooltipTests
{
    [Fact]
    public void EachShowShowsOnlyItsPileWithItsCounts()
    {
        var tooltip = new Scene().Add<ZoneHoverTooltip>();
        string Shown() => string.Join(",", new[] { "mHeap", "mArchives", "mDeck" }.Where(p => Go(tooltip, p).activeSelf));

        // Each Show activates only its own pile; archives shows its up and down counts separately.
        tooltip.ShowArchives(2, 3);
        Assert.Equal("mArchives", Shown());
        Assert.Equal(("2", "3"), (Child<TextMeshProUGUI>(tooltip, "mArchivesUpText").text,
            Child<TextMeshProUGUI>(tooltip, "mArchivesDownText").text));
        tooltip.ShowDeck(12);
        Assert.Equal("mDeck", Shown());
        Assert.Equal("12", Child<TextMeshProUGUI>(tooltip, "mDeckText").text);
        tooltip.ShowHeap(4);
        Assert.Equal("mHeap", Shown());
        Assert.Equal("4", Child<TextMeshProUGUI>(tooltip, "mHeapText").text);
        tooltip.Hide();
        Assert.Equal("", Shown());
    }
}

public class HostedCounterTests
{
    [Fact]
    public void ColourAndTextReachTheCounterObjects()
    {
        var counter = new Scene().Add<HostedCounter>();
        // The material is read once, and that same instance shows both colour changes.
        Material material = Child<Renderer>(counter, "mGenericCounterObject").material;
        counter.SetColor(Color.red);
        Assert.Equal(Color.red, material.color);
        counter.SetColor(Color.green);
        Assert.Equal(Color.green, material.color);
        counter.SetText("3");
        Assert.Equal("3", Child<TextMeshPro>(counter, "mText").text);
        // The public advancementFrame field is the same object as the mAdvancementFrame child.
        Assert.Same(Go(counter, "mAdvancementFrame"), counter.advancementFrame);
    }
}
