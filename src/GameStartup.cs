/*
 * Starts and drives one match inside a scene. Start runs once: it opens the log, loads cards and
 * their images, and logs deck lines that name no card. It then chooses a connection for Mode,
 * gives the client its UI references and requests the match with both decks. The in-process modes
 * make a connection pair; the server holds one end and the client the other. The TCP modes leave
 * mServer null, so Update only advances the client.
 */
using System;
using System.IO;
using System.Linq;
using Netrunner.Ai;
using Netrunner.Client;
using Netrunner.Engine;
using UnityEngine;

/// <summary>
/// The scene's start: loads the cards, builds both decks, starts the match for Mode and then pumps
/// the client (and the server, when it runs in this process) every frame. The AI modes run the server
/// in this process: its strategies answer the AI sides, or in HeadToHeadAis the client's strategies,
/// made on the server's game state, answer both.
/// </summary>
public class GameStartup : MonoBehaviour
{
    /// <summary>
    /// Chooses the connection and which sides, if any, the server's AI plays.
    /// </summary>
    public StartupMode Mode = StartupMode.HostServerInProcess;
    public TestGeneratorSettings TestGeneratorSettings = new TestGeneratorSettings();
    /// <summary>
    /// ConnectToConfiguredServer uses both; ConnectToLocalServer uses the port on this machine.
    /// </summary>
    public string ServerHost = "localhost";
    public int ServerPort = 7777;
    /// <summary>
    /// The log file is opened in this folder and named after Mode.
    /// </summary>
    public string LogFolder = Path.Combine(Path.GetTempPath(), "NetrunnerLogs");

    /// <summary>
    /// These references are given unchanged to the client when it is made; GameStartup itself uses
    /// none of them.
    /// </summary>
    [SerializeField] private TempMainUI mMainUI;
    [SerializeField] private WorldStatsController mWorldStats;
    [SerializeField] private TurnSequence mTurnSequence;
    [SerializeField] private ActionPanel mActionPanel;
    [SerializeField] private TracePanel mTracePanel;
    [SerializeField] private AbilityPickerHud mAbilityPicker;
    [SerializeField] private EncounterFrame mEncounterFrame;
    [SerializeField] private ZoneHoverTooltip mZoneTooltip;
    [SerializeField] private NetrunnerCameraController mCameraController;
    [SerializeField] private HandCardObject mHandCardTemplate;
    [SerializeField] private HostedCounter mCounterTemplate;

    /// <summary>
    /// Null in the TCP modes and when Mode starts no match.
    /// </summary>
    private GameServer mServer;

    /// <summary>
    /// Stays null when Mode starts no match; callers read it with the null-conditional operator.
    /// </summary>
    public GameClient Client { get; private set; }

    void Start()
    {
        GameLog.OpenLogFile(LogFolder, Mode.ToString());
        var cardDatabase = new CardDatabase();
        var imageCache = new ImageCache();
        imageCache.LoadImagesForCards(cardDatabase.GetSupportedCards());

        // Unknown lines are only logged; the match is still requested.
        foreach (string line in TestGeneratorSettings.GetInvalidExtraCorpCards(cardDatabase)
                     .Concat(TestGeneratorSettings.GetInvalidExtraRunnerCards(cardDatabase)))
        {
            Debug.LogError("Deck line names no known card: " + line);
        }

        IClientConnection connection;
        InProcessConnection serverEnd = null;
        switch (Mode)
        {
            // All five in-process modes share this branch; HostServerInProcess and HeadToHeadAis
            // add no side to AiSides.
            case StartupMode.HostServerInProcess:
            case StartupMode.HostServerWithCorpAI:
            case StartupMode.HostServerWithRunnerAI:
            case StartupMode.HeadToHeadAis:
            case StartupMode.ObserverOnlyAis:
                InProcessConnection clientEnd;
                (clientEnd, serverEnd) = InProcessConnection.CreatePair();
                mServer = new GameServer(cardDatabase, Environment.TickCount);
                // ObserverOnlyAis passes both checks, so both sides go to AiSides.
                if (Mode == StartupMode.HostServerWithCorpAI || Mode == StartupMode.ObserverOnlyAis)
                {
                    mServer.AiSides.Add(PlayerSide.Corporation);
                }
                if (Mode == StartupMode.HostServerWithRunnerAI || Mode == StartupMode.ObserverOnlyAis)
                {
                    mServer.AiSides.Add(PlayerSide.Runner);
                }
                // serverEnd is kept after this call, since HeadToHeadAis uses it to look up the
                // server's game state.
                mServer.AddConnection(serverEnd);
                connection = clientEnd;
                break;
            case StartupMode.ConnectToLocalServer:
                // This mode ignores ServerHost.
                connection = new TcpConnection("localhost", ServerPort);
                break;
            case StartupMode.ConnectToConfiguredServer:
                connection = new TcpConnection(ServerHost, ServerPort);
                break;
            default:
                // Returning here leaves both Client and mServer null, so Update does nothing.
                Debug.LogError($"Startup mode {Mode} starts no match");
                return;
        }

        Client = new GameClient(connection, cardDatabase, imageCache)
        {
            MainUI = mMainUI,
            WorldStats = mWorldStats,
            TurnSequence = mTurnSequence,
            ActionPanel = mActionPanel,
            TracePanel = mTracePanel,
            AbilityPicker = mAbilityPicker,
            EncounterFrame = mEncounterFrame,
            ZoneTooltip = mZoneTooltip,
            CameraController = mCameraController,
            HandCardTemplate = mHandCardTemplate,
            CounterTemplate = mCounterTemplate
        };
        Client.RequestMatch(TestGeneratorSettings.GetCorpDeckCards(cardDatabase), TestGeneratorSettings.GetRunnerDeckCards(cardDatabase));
        if (Mode == StartupMode.HeadToHeadAis)
        {
            // The strategies read the game state they are made on: the match must start first.
            mServer.Update();
            // The state is looked up by the server's end of the pair, which is set in this mode
            // because HeadToHeadAis takes the in-process branch.
            CGameState gameState = mServer.GetGameState(serverEnd);
            Client.Strategies[PlayerSide.Corporation] = new CorpStrategy(cardDatabase, gameState);
            Client.Strategies[PlayerSide.Runner] = new RunnerStrategy(cardDatabase, gameState);
        }
    }

    void Update()
    {
        // Each frame the server is pumped first, then the client with the frame's delta time.
        mServer?.Update();
        Client?.Update(Time.deltaTime);
    }
}
