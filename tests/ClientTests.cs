using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Netrunner.Client;
using Netrunner.Engine;
using Netrunner.Protocol;
using Xunit;

public class ClientTests
{
    private static readonly CardDatabase mDb = new CardDatabase();

    [Fact]
    public void ServerRequestIsReadBackAsTheClassItsTypeNames()
    {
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
        server.Update();

        List<ServerToClientMessage> messages = clientEnd.RetrieveMessages().Select(ProtocolJson.ReadServerMessage).ToList();
        Assert.Equal(NetrunnerGlobals.ServerVersion, messages[0].ConnectionInfoMsg.ServerVersion);
        Assert.Equal(PlayerSide.Both, messages[1].MatchCreatedMsg.AssignedSide);
        ServerToClientRequest request = messages[2].Request;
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
        Assert.NotNull(ProtocolJson.ReadServerMessage(clientEnd.RetrieveMessages().Single()).ErrorMessage);
    }

    [Fact]
    public void ClientGameStateShowsVisibleCardsAndHidesTheRest()
    {
        var model = new GameStateModel
        {
            Grip = new List<int> { 7, 8 }, HQHand = new List<int> { 9 }, Heap = new List<int>(), ArchivesContents = new List<int>(),
            HQId = 1, RnDId = 2, ArchivesId = 3, RemoteIds = new List<int> { 4 },
            RunState = RunState.Initiation_Announce, RunServer = 4, EncounteredCardId = -1,
            Cards = new List<CardInstanceModel> { new CardInstanceModel { InstanceId = 7, Title = "Sure Gamble", CreditCost = 4 } }
        };

        var state = new ClientGameState(model, mDb);

        Assert.Equal("Sure Gamble", state.Grip[0].Info.Title);
        Assert.Equal(4, state.Grip[0].CreditCost);
        Assert.Null(state.Grip[1].Info);
        Assert.Equal(8, state.Grip[1].InstanceId);
        Assert.Single(state.HQHand);
        Assert.Equal("Remote 1", state.ServerNames[(int)state.RunServer]);
        Assert.Null(state.EncounteredCard);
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
        Assert.Equal(new[] { "one", "two" }, b.RetrieveMessages());
        Assert.Empty(b.RetrieveMessages());

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpConnection("localhost", ((IPEndPoint)listener.LocalEndpoint).Port);
        var server = new TcpConnection(listener.AcceptTcpClient());
        string longText = new string('é', 10000);
        client.Send("{\"Text\":\"a\\nb\"}");
        client.Send(longText);
        var received = new List<string>();
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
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
        GameStartup start = StartInProcess(scene);
        var panel = Ui.Child<ActionPanel>(start, "mActionPanel");
        Assert.Equal(PlayerSide.Both, start.Client.AssignedSide);
        Assert.Equal(PlayerSide.Corporation, Assert.IsType<AvailableActionsRequest>(start.Client.PendingRequest).DecidingPlayer);
        Assert.True(Ui.Go(panel, "mBasicActionPanel").activeSelf);
        int credits = start.Client.GameState.CorpCredits;

        Ui.Click(panel, "mCreditButton");
        Assert.Null(start.Client.PendingRequest);
        scene.Frame(1 / 60f);

        Assert.Equal(credits + 1, start.Client.GameState.CorpCredits);
        Assert.Equal(2, start.Client.GameState.CorpRemainingClicks);
        Assert.True(Ui.Go(panel, "mBasicActionPanel").activeSelf);
        Ui.Click(panel, "mThirdBasicActionButton");
        Assert.True(Ui.Go(panel, "mActionListPanel").activeSelf || Ui.Go(panel, "mOptionPanel").activeSelf);
    }

    [Fact]
    public void AbilityPickerLabelsAButtonHiddenByAShorterList()
    {
        var scene = new Scene();
        var picker = scene.Add<AbilityPickerHud>();
        scene.Start();
        var actions = new List<AvailableActionModel> { new AvailableActionModel(), new AvailableActionModel() };

        picker.DisplayCardActions(actions, new List<string> { "a", "b" }, null);
        picker.DisplayCardActions(actions.Take(1).ToList(), new List<string> { "a" }, null);
        picker.DisplayCardActions(actions, new List<string> { "a", "c" }, null);

        Assert.Equal(new[] { "a", "c" }, picker.GetComponentsInChildren<UnityEngine.UI.Button>()
            .Where(b => b.name.StartsWith("mAbilityPicker")).Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
    }

    private static GameStartup StartInProcess(Scene scene)
    {
        var start = scene.Add<GameStartup>();
        scene.Start();
        scene.Frame(1 / 60f);
        return start;
    }
}
