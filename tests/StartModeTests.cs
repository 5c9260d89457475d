/*
 * Starts a game in each startup mode inside a Scene and checks which side the client gets and
 * which AI decides first. The game log is read from private UI fields through Ui. Start sets Mode
 * before scene.Start and then runs one frame.
 */
using System.Collections.Generic;
using Netrunner.Protocol;
using UnityEngine.UI;
using Xunit;

public class StartModeTests
{
    [Theory]
    [InlineData(StartupMode.HostServerWithCorpAI, PlayerSide.Runner)]
    [InlineData(StartupMode.HeadToHeadAis, PlayerSide.Both)]
    [InlineData(StartupMode.ObserverOnlyAis, PlayerSide.None)]
    public void CorpAiMakesTheFirstDecisionAndTheClientIsNotAsked(StartupMode mode, PlayerSide clientSide)
    {
        var scene = new Scene();
        GameStartup start = Start(scene, mode);
        // After one more frame, a Corporation AI decision is in the log and nothing is waiting on
        // the client.
        scene.Frame(1 / 60f);

        Assert.Equal(clientSide, start.Client.AssignedSide);
        Assert.Contains(Log(start), line => line.StartsWith("Corporation: "));
        Assert.Null(start.Client.PendingRequest);
    }

    [Fact]
    public void RunnerAiDecidesAfterTheCorpPlaysItsTurnThroughTheUi()
    {
        var scene = new Scene();
        GameStartup start = Start(scene, StartupMode.HostServerWithRunnerAI);
        var panel = Ui.Child<ActionPanel>(start, "mActionPanel");
        Assert.Equal(PlayerSide.Corporation, start.Client.AssignedSide);

        // The loop runs for up to six frames. In each one it answers the Corporation's pending
        // request through the UI, until a Runner line shows up in the log.
        for (int i = 0; i < 6 && !Log(start).Exists(line => line.StartsWith("Runner: ")); i++)
        {
            // A missing request counts as Corporation, so only a request for another side fails
            // this check.
            Assert.Equal(PlayerSide.Corporation, start.Client.PendingRequest?.DecidingPlayer ?? PlayerSide.Corporation);
            // A card choice is answered with the first option button, and anything else with the
            // credit button.
            if (start.Client.PendingRequest is ChooseCardsRequest)
                Ui.Click(Ui.Private<List<Button>>(panel, "mButtonList")[0]);
            else
                Ui.Click(panel, "mCreditButton");
            scene.Frame(1 / 60f);
        }
        Assert.Contains(Log(start), line => line.StartsWith("Runner: "));
    }

    private static GameStartup Start(Scene scene, StartupMode mode)
    {
        var start = scene.Add<GameStartup>();
        start.Mode = mode;
        scene.Start();
        scene.Frame(1 / 60f);
        return start;
    }

    /// <summary>
    /// Reads the private mGameLogMessages list of the mMainUI child.
    /// </summary>
    private static List<string> Log(GameStartup start) => Ui.Private<List<string>>(Ui.Child<TempMainUI>(start, "mMainUI"), "mGameLogMessages");
}
