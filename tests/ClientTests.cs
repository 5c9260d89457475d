/*
 * Exercises the game's client side and its link to a server. A GameServer is reached over an
 * in-process connection pair, a ClientGameState is built from a server state model, and messages
 * are framed over both in-process and TCP connections. UI flows run through a Scene holding a
 * GameStartup. In several tests the test itself plays the server: ConnectToScriptedServer accepts
 * the client's TCP connection, Ask sends one message that creates the match, gives a state and a
 * request, then steps frames until the client holds that request, and Answer polls until a
 * response arrives. Every waiting loop gives up after five seconds, so the asserts after it fail
 * rather than hang.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Netrunner.Client;
using Netrunner.Engine;
using Netrunner.Protocol;
using UnityEngine.UI;
using Xunit;

public class ClientTests
{
    private static readonly CardDatabase mDb = new CardDatabase();

    [Fact]
    public void ServerRequestIsReadBackAsTheClassItsTypeNames()
    {
        // The two ends are linked, so whatever one end sends, the other end retrieves.
        var (clientEnd, serverEnd) = InProcessConnection.CreatePair();
        var server = new GameServer(mDb, 1);
        server.AddConnection(serverEnd);
        var settings = new TestGeneratorSettings();
        clientEnd.Send(ProtocolJson.Write(new ClientToServerMessage
        {
            RequestMatchMsg = new RequestMatchMessage
            {
                CorpDeckList = settings.GetCorpDeckCards(mDb).Select(c => c.Title).ToArray(),
                RunnerDeckList = settings.GetRunnerDeckCards(mDb).Select(c => c.Title).ToArray()
            }
        }));
        // One Update handles the queued match request and writes the replies back to clientEnd.
        server.Update();

        // The replies are expected in this order: connection info, match created, then the first
        // decision request.
        List<ServerToClientMessage> messages = clientEnd.RetrieveMessages().Select(ProtocolJson.ReadServerMessage).ToList();
        Assert.Equal(NetrunnerGlobals.ServerVersion, messages[0].ConnectionInfoMsg.ServerVersion);
        // This connection sent both deck lists, so it is assigned both sides.
        Assert.Equal(PlayerSide.Both, messages[1].MatchCreatedMsg.AssignedSide);
        ServerToClientRequest request = messages[2].Request;
        // Type carries the request's class name, and the reader rebuilds that class in
        // Request.Request.
        Assert.Equal("AvailableActionsRequest", request.Type);
        var actions = Assert.IsType<AvailableActionsRequest>(request.Request);
        Assert.Equal(PlayerSide.Corporation, actions.DecidingPlayer);
        Assert.Contains(actions.Actions, a => a.Type == PlayerActionType.ClickForCredit);

        // A response the request does not allow is refused with an error.
        clientEnd.Send(ProtocolJson.Write(new ClientToServerMessage
        {
            Response = new ClientToServerResponse
            {
                ResponseId = messages[2].MessageId, Type = "AvailableActionsResponse",
                Response = new AvailableActionsResponse { ChosenAction = new AvailableActionModel { Type = PlayerActionType.Run } }
            }
        }));
        server.Update();
        // Exactly one message comes back, and it carries an error.
        Assert.NotNull(ProtocolJson.ReadServerMessage(clientEnd.RetrieveMessages().Single()).ErrorMessage);
    }

    [Fact]
    public void ClientGameStateShowsVisibleCardsAndHidesTheRest()
    {
        // Only card 7 has an instance model; ids 8 and 9 have none. RunServer 4 is the first
        // remote id and EncounteredCardId is -1.
        var model = new GameStateModel
        {
            Grip = new List<int> { 7, 8 }, HQHand = new List<int> { 9 }, Heap = new List<int>(), ArchivesContents = new List<int>(),
            HQId = 1, RnDId = 2, ArchivesId = 3, RemoteIds = new List<int> { 4 },
            RunState = RunState.Initiation_Announce, RunServer = 4, EncounteredCardId = -1,
            Cards = new List<CardInstanceModel> { new CardInstanceModel { InstanceId = 7, Title = "Sure Gamble", CreditCost = 4 } }
        };

        var state = new ClientGameState(model, mDb);

        // A grip entry with an instance model gets its database info and credit cost. Entry 8 has
        // no model, so its Info is null, but its id is kept.
        Assert.Equal("Sure Gamble", state.Grip[0].Info.Title);
        Assert.Equal(4, state.Grip[0].CreditCost);
        Assert.Null(state.Grip[1].Info);
        Assert.Equal(8, state.Grip[1].InstanceId);
        Assert.Single(state.HQHand);
        // RunServer indexes ServerNames, and server 4, the first entry of RemoteIds, is named
        // "Remote 1".
        Assert.Equal("Remote 1", state.ServerNames[(int)state.RunServer]);
        Assert.Null(state.EncounteredCard);
        // A model with no run fields set gives a null RunServer.
        Assert.Null(new ClientGameState(new GameStateModel
        {
            Grip = new List<int>(), HQHand = new List<int>(), Heap = new List<int>(), ArchivesContents = new List<int>(),
            RemoteIds = new List<int>(), Cards = new List<CardInstanceModel>()
        }, mDb).RunServer);
    }

    [Fact]
    public void ConnectionsCarryEachMessageWhole()
    {
        var (a, b) = InProcessConnection.CreatePair();
        a.Send("one");
        a.Send("two");
        // Messages arrive whole and in order, and retrieving them empties the queue.
        Assert.Equal(new[] { "one", "two" }, b.RetrieveMessages());
        Assert.Empty(b.RetrieveMessages());

        // Port 0 lets the system pick a free port; the real port is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpConnection("localhost", ((IPEndPoint)listener.LocalEndpoint).Port);
        var server = new TcpConnection(listener.AcceptTcpClient());
        // A long non-ASCII string and a JSON text holding an escaped newline check that messages
        // are neither split nor merged on their content.
        string longText = new string('é', 10000);
        client.Send("{\"Text\":\"a\\nb\"}");
        client.Send(longText);
        var received = new List<string>();
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // TCP may deliver the bytes in pieces, so the loop keeps polling until both messages are
        // in or five seconds pass.
        while (received.Count < 2 && stopwatch.ElapsedMilliseconds < 5000)
        {
            received.AddRange(server.RetrieveMessages());
        }
        Assert.Equal(new[] { "{\"Text\":\"a\\nb\"}", longText }, received);
        client.Disconnect();
        listener.Stop();
    }

    [Fact]
    public void ClientShowsTheRequestAndSendsTheClickedAction()
    {
        var scene = new Scene();
        // In the default mode the client plays both sides against an in-process server.
        GameStartup start = StartInProcess(scene);
        var panel = Ui.Child<ActionPanel>(start, "mActionPanel");
        Assert.Equal(PlayerSide.Both, start.Client.AssignedSide);
        Assert.Equal(PlayerSide.Corporation, Assert.IsType<AvailableActionsRequest>(start.Client.PendingRequest).DecidingPlayer);
        Assert.True(Ui.Go(panel, "mBasicActionPanel").activeSelf);
        int credits = start.Client.GameState.CorpCredits;

        // The click sends its response at once, so PendingRequest is already cleared before any
        // frame runs. The next frame brings in the server's new state.
        Ui.Click(panel, "mCreditButton");
        Assert.Null(start.Client.PendingRequest);
        scene.Frame(1 / 60f);

        Assert.Equal(credits + 1, start.Client.GameState.CorpCredits);
        // After this action the corp is expected to have two clicks left.
        Assert.Equal(2, start.Client.GameState.CorpRemainingClicks);
        Assert.True(Ui.Go(panel, "mBasicActionPanel").activeSelf);
        Ui.Click(panel, "mThirdBasicActionButton");
        // The third action brings up either the option panel or the list panel. As the ActionPanel
        // tests show, which one depends on how many choices there are.
        Assert.True(Ui.Go(panel, "mActionListPanel").activeSelf || Ui.Go(panel, "mOptionPanel").activeSelf);

        // The game log file holds each line the client shows.
        using var log = new StreamReader(File.Open(Directory.GetFiles(start.LogFolder).Single(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        // Opening with FileShare.ReadWrite lets the file be read while the client still holds it
        // open for writing.
        Assert.Contains("Corporation: ClickForCredit", log.ReadToEnd());
    }

    [Fact]
    public void AbilityPickerLabelsAButtonHiddenByAShorterList()
    {
        var scene = new Scene();
        var picker = scene.Add<AbilityPickerHud>();
        scene.Start();
        var actions = new List<AvailableActionModel> { new AvailableActionModel(), new AvailableActionModel() };

        // The second, shorter list leaves one button unused. The third list must put a new label,
        // "c", on that same button.
        picker.DisplayCardActions(actions, new List<string> { "a", "b" }, null);
        picker.DisplayCardActions(actions.Take(1).ToList(), new List<string> { "a" }, null);
        picker.DisplayCardActions(actions, new List<string> { "a", "c" }, null);

        // Only buttons whose names start with mAbilityPicker are counted.
        Assert.Equal(new[] { "a", "c" }, picker.GetComponentsInChildren<UnityEngine.UI.Button>()
            .Where(b => b.name.StartsWith("mAbilityPicker")).Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
    }

    [Fact]
    public void SubroutinesArePickedOneAfterAnotherAsTheRequestAllowsAndSentTogether()
    {
        var (scene, start, server) = ConnectToScriptedServer();
        // Card 5 offers options 0, 1 and 2 and allows up to three choices, but only one option
        // from the set {0, 1} may be picked.
        var request = new SelectSubroutinesRequest
        {
            DecidingPlayer = PlayerSide.Runner, Cards = new List<int> { 5 }, OptionsPerCard = new List<List<int>> { new List<int> { 0, 1, 2 } },
            Maximum = 3, MaxBreakSet = new List<int> { 0, 1 }, MaxBreaksFromSet = 1
        };
        GameClient client = Ask(scene, start, server, request);
        var panel = Ui.Child<ActionPanel>(start, "mActionPanel");
        Assert.All(Ui.Private<List<Button>>(panel, "mButtonList"), b => Assert.True(b.interactable));

        // Picking option 0 uses up the set's one allowed pick, so "Break: b" is disabled while "c"
        // and Done stay enabled.
        Ui.Click(Ui.Private<List<Button>>(panel, "mButtonList")[0]);
        // The button labels come from the card's Subroutines list in the scripted state.
        Assert.Equal(new[] { "Break: b", "Break: c", "Done (1 chosen)" }, new[] { 1, 2, 3 }.Select(i => Ui.Child<TMPro.TextMeshProUGUI>(panel, $"mOptionButton{i}/Text").text));
        Assert.Equal(new[] { false, true, true }, new[] { 1, 2, 3 }.Select(i => Ui.Child<Button>(panel, "mOptionButton" + i).interactable));
        Ui.Click(panel, "mOptionButton2");
        // Done sends every choice in one response, so 0 and 2 arrive together.
        Ui.Click(panel, "mOptionButton3");

        var response = Assert.IsType<SelectSubroutinesResponse>(Answer(server));
        Assert.Equal(new[] { 0, 2 }, response.ChosenIndices);
        Assert.Null(client.PendingRequest);
    }

    [Fact]
    public void AbilityPickerClosesWhenAnotherActionIsSentAndItsCloseWaitsForARequest()
    {
        var (scene, start, server) = ConnectToScriptedServer();
        var pass = new AvailableActionModel { Type = PlayerActionType.PassPriority, Card1Id = -1 };
        Ask(scene, start, server, new AvailableActionsRequest
        {
            DecidingPlayer = PlayerSide.Runner,
            Actions = new List<AvailableActionModel>
            {
                new AvailableActionModel { Type = PlayerActionType.Run, Card1Id = 5, ServerId = 1 },
                new AvailableActionModel { Type = PlayerActionType.Run, Card1Id = 5, ServerId = 2 },
                pass
            }
        });
        var panel = Ui.Child<ActionPanel>(start, "mActionPanel");
        var picker = Ui.Child<AbilityPickerHud>(start, "mAbilityPicker");

        // Clicking button 2 opens the picker for the two runs on card 5, and button 3 holds the
        // pass action.
        Ui.Click(panel, "mOptionButton2");
        Assert.True(picker.IsOpen());
        Ui.Click(panel, "mOptionButton3");
        Assert.Equal(PlayerActionType.PassPriority, Assert.IsType<AvailableActionsResponse>(Answer(server)).ChosenAction.Type);
        // Sending the pass action from the panel also closes the open picker.
        Assert.False(picker.IsOpen());

        // The picker is reopened by hand while no request is pending, and its close button must
        // still leave it closed.
        picker.gameObject.SetActive(true);
        Ui.Click(picker, "mCloseButton");
        Assert.False(picker.IsOpen());
    }

    /// <summary>
    /// GameStartup in ConnectToLocalServer mode, connected to a server this test plays.
    /// </summary>
    private static (Scene, GameStartup, TcpConnection) ConnectToScriptedServer()
    {
        // The port is handed to GameStartup before scene.Start, which connects the client.
        // AcceptTcpClient blocks until that connection arrives.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var scene = new Scene();
        var start = scene.Add<GameStartup>();
        start.Mode = StartupMode.ConnectToLocalServer;
        start.ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        scene.Start();
        var server = new TcpConnection(listener.AcceptTcpClient());
        // Stopping the listener after the one connection leaves the accepted connection open.
        listener.Stop();
        return (scene, start, server);
    }

    /// <summary>
    /// The runner is asked, in a state holding the card with id 5 (an Enigma with three subroutines).
    /// </summary>
    private static GameClient Ask(Scene scene, GameStartup start, TcpConnection server, DecisionRequest request)
    {
        // One empty list is shared by every pile in the state.
        var empty = new List<int>();
        server.Send(ProtocolJson.Write(new ServerToClientMessage
        {
            MatchCreatedMsg = new MatchCreatedMessage { AssignedSide = PlayerSide.Runner },
            GameStates = new List<GameStateModel>
            {
                new GameStateModel
                {
                    Grip = empty, HQHand = empty, Heap = empty, ArchivesContents = empty, RemoteIds = empty, HQId = 1, RnDId = 2, ArchivesId = 3,
                    Cards = new List<CardInstanceModel> { new CardInstanceModel { InstanceId = 5, Title = "Enigma", Subroutines = new List<string> { "a", "b", "c" } } }
                }
            },
            Request = new ServerToClientRequest { Side = PlayerSide.Runner, Type = request.GetType().Name, Request = request }
        }));
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Frames are stepped until the client has read the message and holds the request.
        while (start.Client.PendingRequest == null && stopwatch.ElapsedMilliseconds < 5000)
        {
            scene.Frame(1 / 60f);
        }
        return start.Client;
    }

    private static DecisionResponse Answer(TcpConnection server)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var messages = new List<ClientToServerMessage>();
        // Messages without a response are kept until one that carries a response turns up.
        while (!messages.Exists(m => m.Response != null) && stopwatch.ElapsedMilliseconds < 5000)
        {
            messages.AddRange(server.RetrieveMessages().Select(ProtocolJson.ReadClientMessage));
        }
        return (DecisionResponse)messages.Last().Response.Response;
    }

    private static GameStartup StartInProcess(Scene scene)
    {
        var start = scene.Add<GameStartup>();
        // A fresh random folder means the run's log is the only file in it, which the Single()
        // call in the click test relies on.
        start.LogFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        scene.Start();
        // One frame lets the in-process server's first messages reach the client, so a request is
        // pending when this returns.
        scene.Frame(1 / 60f);
        return start;
    }
}
