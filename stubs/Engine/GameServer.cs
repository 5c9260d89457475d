// Stand-in for the game's server: runs plain-game matches (GameSession) for clients that talk to it
// through IClientConnections, one JSON message (Netrunner.Protocol) per text message.
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Ai;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    /// <summary>
    /// RequestMatchMsg starts a match in which the asking client plays both sides;
    /// RequestFriendMatchMsg waits with a code until JoinFriendMatchMsg brings the runner.
    /// In a requested match a strategy answers each side in AiSides, and the client plays the
    /// other sides (none when both are in AiSides: it only watches).
    /// </summary>
    public class GameServer
    {
        private class Match
        {
            public Guid MatchId = Guid.NewGuid();
            public GameSession Session;
            public Dictionary<IClientConnection, PlayerSide> Players = new Dictionary<IClientConnection, PlayerSide>();
            public int RequestMessageId;
            public List<GameLogEvent> PendingLog = new List<GameLogEvent>();
            public Dictionary<PlayerSide, IStrategy> Strategies = new Dictionary<PlayerSide, IStrategy>();
        }

        private readonly CardDatabase mCardDatabase;
        private readonly Random mRng;
        private readonly List<IClientConnection> mConnections = new List<IClientConnection>();
        private readonly Dictionary<IClientConnection, Match> mMatches = new Dictionary<IClientConnection, Match>();
        private readonly Dictionary<string, (IClientConnection, RequestFriendMatchMessage)> mFriendMatches =
            new Dictionary<string, (IClientConnection, RequestFriendMatchMessage)>();
        private int mNextMessageId = 1;

        public List<PlayerSide> AiSides = new List<PlayerSide>();

        public GameServer(CardDatabase cardDatabase, int seed)
        {
            mCardDatabase = cardDatabase;
            mRng = new Random(seed);
        }

        public void AddConnection(IClientConnection connection)
        {
            mConnections.Add(connection);
            Send(connection, new ServerToClientMessage
            {
                ConnectionInfoMsg = new ConnectionInfoMessage { ClientId = mConnections.Count, ServerVersion = NetrunnerGlobals.ServerVersion }
            });
        }

        /// <summary>
        /// The game state of the match the client on this connection plays, null while none runs.
        /// </summary>
        public CGameState GetGameState(IClientConnection connection)
        {
            return mMatches.TryGetValue(connection, out Match match) ? match.Session.GameState : null;
        }

        /// <summary>
        /// Handles every message that has arrived since the last call, then lets each match's
        /// strategy make one decision.
        /// </summary>
        public void Update()
        {
            mConnections.RemoveAll(c => !c.IsConnected());
            foreach (IClientConnection connection in mConnections.ToList())
            {
                foreach (string text in connection.RetrieveMessages())
                {
                    Handle(connection, ProtocolJson.ReadClientMessage(text));
                }
            }
            foreach (Match match in mMatches.Values.Distinct().ToList())
            {
                DecisionRequest request = match.Session.GetCurrentRequest();
                if (match.Strategies.TryGetValue(request.DecidingPlayer, out IStrategy strategy))
                {
                    Submit(match, request, strategy.GetResponse(request));
                }
            }
        }

        private void Handle(IClientConnection connection, ClientToServerMessage msg)
        {
            if (msg.RequestMatchMsg != null)
            {
                bool corpAi = AiSides.Contains(PlayerSide.Corporation), runnerAi = AiSides.Contains(PlayerSide.Runner);
                PlayerSide side = corpAi == runnerAi ? (corpAi ? PlayerSide.None : PlayerSide.Both) : corpAi ? PlayerSide.Runner : PlayerSide.Corporation;
                Match started = StartMatch(msg.RequestMatchMsg.CorpDeckList, msg.RequestMatchMsg.RunnerDeckList, (connection, side));
                CGameState gs = started.Session.GameState;
                foreach (PlayerSide aiSide in AiSides)
                {
                    started.Strategies[aiSide] = aiSide == PlayerSide.Corporation ? new CorpStrategy(mCardDatabase, gs) : new RunnerStrategy(mCardDatabase, gs);
                }
            }
            else if (msg.RequestFriendMatchMsg != null)
            {
                string code = mRng.Next(100000, 1000000).ToString();
                mFriendMatches[code] = (connection, msg.RequestFriendMatchMsg);
                Send(connection, new ServerToClientMessage { FriendMatchWaitingMessage = new FriendMatchWaitingMessage { FriendMatchCode = code } });
            }
            else if (msg.JoinFriendMatchMsg != null)
            {
                if (!mFriendMatches.Remove(msg.JoinFriendMatchMsg.FriendMatchCode, out var host))
                {
                    SendError(connection, "No friend match waits with code " + msg.JoinFriendMatchMsg.FriendMatchCode);
                    return;
                }
                StartMatch(host.Item2.CorpDeckList, msg.JoinFriendMatchMsg.RunnerDeckList,
                    (host.Item1, PlayerSide.Corporation), (connection, PlayerSide.Runner));
            }
            else if (msg.Response != null)
            {
                HandleResponse(connection, msg.Response);
            }
            else if (msg.ConcedeMsg != null && mMatches.TryGetValue(connection, out Match match))
            {
                PlayerSide side = match.Players[connection];
                PlayerSide winner = side == PlayerSide.Corporation ? PlayerSide.Runner
                    : side == PlayerSide.Runner ? PlayerSide.Corporation : PlayerSide.None;
                EndMatch(match, winner, MatchEndReason.Concede);
            }
        }

        private Match StartMatch(string[] corpDeckList, string[] runnerDeckList, params (IClientConnection, PlayerSide)[] players)
        {
            var match = new Match
            {
                Session = new GameSession(GetDeck(corpDeckList), GetDeck(runnerDeckList), mRng.Next())
            };
            foreach (var (connection, side) in players)
            {
                match.Players[connection] = side;
                mMatches[connection] = match;
                Send(connection, new ServerToClientMessage { MatchCreatedMsg = new MatchCreatedMessage { MatchId = match.MatchId, AssignedSide = side } });
            }
            SendDecision(match);
            return match;
        }

        private List<CardInfo> GetDeck(string[] deckList)
        {
            return deckList.Select(mCardDatabase.GetCardInfoFromName).Where(info => info != null).ToList();
        }

        private void HandleResponse(IClientConnection connection, ClientToServerResponse response)
        {
            if (!mMatches.TryGetValue(connection, out Match match))
            {
                SendError(connection, "No match is running for this client.");
                return;
            }

            GameSession session = match.Session;
            DecisionRequest request = session.GetCurrentRequest();
            PlayerSide side = match.Players[connection];
            var decision = response.Response as DecisionResponse;
            if (response.ResponseId != match.RequestMessageId || (side != PlayerSide.Both && side != request.DecidingPlayer)
                || !request.IsSatisfiedBy(decision, session))
            {
                SendError(connection, $"{response.Type} does not answer the {request.GetType().Name} for {request.DecidingPlayer}.");
                return;
            }
            Submit(match, request, decision);
        }

        private void Submit(Match match, DecisionRequest request, DecisionResponse decision)
        {
            GameSession session = match.Session;
            string text = decision is AvailableActionsResponse chosen
                ? chosen.ChosenAction.GetAvailableActionString(session.GameState)
                : decision.GetType().Name;
            match.PendingLog.Add(new GameLogEvent
            {
                Verbosity = GameLogEvent.EventVerbosity.Standard,
                Category = decision is AvailableActionsResponse ? GameLogEvent.EventCategory.PlayerAction : GameLogEvent.EventCategory.ResolutionChoice,
                SourcePlayer = request.DecidingPlayer,
                VisibleToPlayer = PlayerSide.Both,
                Text = $"{request.DecidingPlayer}: {text}"
            });
            session.SubmitResponse(decision);

            CGameState gs = session.GameState;
            if (gs.MatchState == MatchState.Ended)
            {
                EndMatch(match, session.TimingEngine.GetMatchWinner(), gs.MatchEndReason);
            }
            else
            {
                SendDecision(match);
            }
        }

        /// <summary>
        /// Every player gets the state as its side sees it and the log; only the deciding side gets
        /// the request.
        /// </summary>
        private void SendDecision(Match match)
        {
            DecisionRequest request = match.Session.GetCurrentRequest();
            foreach (var (connection, side) in match.Players)
            {
                bool decides = side == PlayerSide.Both || side == request.DecidingPlayer;
                if (decides)
                    match.RequestMessageId = mNextMessageId;
                Send(connection, new ServerToClientMessage
                {
                    GameStates = new List<GameStateModel> { GetStateModel(match.Session.GameState, request, side) },
                    GameLogEvents = match.PendingLog.ToList(),
                    Request = decides ? new ServerToClientRequest { Side = request.DecidingPlayer, Type = request.GetType().Name, Request = request } : null
                });
            }
            match.PendingLog.Clear();
        }

        private void EndMatch(Match match, PlayerSide winner, MatchEndReason reason)
        {
            foreach (IClientConnection connection in match.Players.Keys)
            {
                Send(connection, new ServerToClientMessage
                {
                    GameStates = new List<GameStateModel> { GetStateModel(match.Session.GameState, null, match.Players[connection]) },
                    GameLogEvents = match.PendingLog.ToList(),
                    MatchEndedMessage = new MatchEndedMessage { Winner = winner, Reason = reason }
                });
                mMatches.Remove(connection);
            }
        }

        private void SendError(IClientConnection connection, string text)
        {
            Send(connection, new ServerToClientMessage { ErrorMessage = new ErrorMessage { Text = text } });
        }

        private void Send(IClientConnection connection, ServerToClientMessage msg)
        {
            msg.MessageId = mNextMessageId++;
            connection.Send(ProtocolJson.Write(msg));
        }

        /// <summary>
        /// The state as viewer sees it: every zone lists its ids, but Cards holds only the cards
        /// the viewer may see (all of them for a viewer playing both sides).
        /// </summary>
        private static GameStateModel GetStateModel(CGameState gs, DecisionRequest request, PlayerSide viewer)
        {
            List<int> Ids(IEnumerable<CardInstance> cards) => cards.Select(c => c.InstanceID).ToList();
            List<int> InZone(CardInstanceZoneType zone) => Ids(gs.AllCardInstances.Where(c => c.Zone == zone));

            return new GameStateModel
            {
                GameStateId = GameStateModel.NextGameStateId++,
                HQRoot = Ids(gs.HQ.Root), HQIce = Ids(gs.HQ.Ice), HQHand = Ids(gs.HQ.Hand),
                RnDRoot = Ids(gs.RnD.Root), RnDIce = Ids(gs.RnD.Ice), RnDDeck = Ids(gs.RnD.Deck),
                ArchivesRoot = Ids(gs.Archives.Root), ArchivesIce = Ids(gs.Archives.Ice), ArchivesContents = Ids(gs.Archives.Discard),
                RemoteIce = gs.RemoteServers.Select(s => Ids(s.Ice)).ToList(),
                RemoteInstalled = gs.RemoteServers.Select(s => Ids(s.Root)).ToList(),
                HQId = gs.HQ.InstanceID, RnDId = gs.RnD.InstanceID, ArchivesId = gs.Archives.InstanceID,
                RemoteIds = gs.RemoteServers.Select(s => s.InstanceID).ToList(),
                CorpScorePile = InZone(CardInstanceZoneType.CorpScorePile),
                RunnerScorePile = InZone(CardInstanceZoneType.RunnerScorePile),
                Rig = Ids(gs.Rig), Grip = Ids(gs.Grip), Heap = Ids(gs.Heap), Stack = Ids(gs.Stack),
                RunnerId = gs.RunnerId.InstanceID, CorpId = gs.CorpId.InstanceID,

                RunnerRemainingClicks = gs.GetRemainingClicks(PlayerSide.Runner),
                CorpRemainingClicks = gs.GetRemainingClicks(PlayerSide.Corporation),
                Tags = gs.Tags,
                BadPublicity = gs.GetTotalBadPublicity(),
                RunnerCredits = gs.RunnerCredits, CorpCredits = gs.CorpCredits,
                RunnerScore = gs.RunnerScore, CorpScore = gs.CorpScore,
                RunnerRequiredScore = gs.GetWinningTotal(PlayerSide.Runner), CorpRequiredScore = gs.GetWinningTotal(PlayerSide.Corporation),
                MaxRunnerMemory = gs.GetTotalMemory(), UsedRunnerMemory = gs.GetTotalMemory() - gs.GetTotalFreeMemory(),
                RunnerBaseLink = gs.GetTotalBaseLink(),
                RnDSize = gs.RnD.Deck.Count, StackSize = gs.Stack.Count,
                TraceBaseStrength = gs.TraceBaseStrength, TraceCorpBoost = gs.TraceCorpBoost,

                ActivePlayer = gs.GetActivePlayer(),
                EncounterState = gs.EncounteredIce == null ? EncounterState.None
                    : request is SelectSubroutinesRequest ? EncounterState.EncounteredIcePaidAbility : EncounterState.ResolveUnbrokenSubroutines,
                RunState = gs.RunState, TurnState = gs.TurnState, MatchState = gs.MatchState,
                WaitPlayer = request?.DecidingPlayer ?? PlayerSide.None,
                WaitReason = GetWaitReason(gs, request),
                RunServer = gs.RunState == RunState.None ? -1 : gs.CurrentServer.InstanceID,
                IceRemainingInRun = gs.IceRemainingInRun,
                BrokenSubroutines = gs.EncounteredIce == null ? null : gs.HACK_GetTimingEngine().GetBrokenSubroutines(),
                ResolvingSubroutineIndex = gs.HACK_GetTimingEngine().GetResolvingSubroutineIndex(),
                EncounteredCardId = gs.EncounteredIce?.InstanceID ?? -1,
                AccessedCardId = gs.AccessedCard?.InstanceID ?? -1,
                // A watcher (PlayerSide.None) sees what both players see.
                Cards = gs.AllCardInstances.Where(c => viewer == PlayerSide.Both || c.CanBeSeenByPlayer(viewer == PlayerSide.None ? PlayerSide.Both : viewer))
                    .Select(c => GetCardModel(gs, c)).ToList()
            };
        }

        private static WaitReason GetWaitReason(CGameState gs, DecisionRequest request)
        {
            switch (request)
            {
                case AvailableActionsRequest r when gs.AccessedCard != null:
                    return WaitReason.AccessAction;
                case AvailableActionsRequest r when r.Actions.Any(a => a.Type == PlayerActionType.ClickForCredit || a.Type == PlayerActionType.ClickToDraw):
                    return WaitReason.Click;
                case AvailableActionsRequest:
                    return WaitReason.TimingWindow;
                case ChooseCardsRequest r when r.Reason == ChooseCardsRequestReason.EotDiscard:
                    return WaitReason.Discard;
                case JackOutOrContinueDecisionRequest:
                    return WaitReason.JackOut;
                case ChooseNextAccessRequest:
                    return WaitReason.ChooseAccess;
                case NumericDecisionRequest when gs.TraceState != TraceState.None:
                    return WaitReason.Trace;
                default:
                    return WaitReason.EffectChoice;
            }
        }

        private static CardInstanceModel GetCardModel(CGameState gs, CardInstance c)
        {
            return new CardInstanceModel
            {
                InstanceId = c.InstanceID,
                Title = c.Info.Title,
                Zone = c.Zone,
                CardState = c.Info.Side == PlayerSide.Corporation && c.IsInstalled()
                    ? (c.IsRezzed ? CardState.Rezzed : CardState.Unrezzed)
                    : (c.CanBeSeenByPlayer(PlayerSide.Runner) ? CardState.FaceUp : CardState.FaceDown),
                HostParent = c.HostParent?.InstanceID ?? -1,
                VirusCounters = c.VirusCounters,
                PowerCounters = c.PowerCounters,
                AgendaPoints = c.GetFinalAgendaPoints(),
                AdvancementTokens = c.AdvancementTokens,
                Credits = c.Credits,
                Strength = c.GetFinalStrength(),
                TrashCost = c.Info.TrashCost ?? 0,
                AdvancementCost = c.GetFinalAdvancementCost(),
                CreditCost = gs.GetModifiedBaseCreditCostForCard(c),
                MemoryCost = c.GetFinalMemoryCost(),
                VisibleToCorp = c.CanBeSeenByPlayer(PlayerSide.Corporation),
                VisibleToRunner = c.CanBeSeenByPlayer(PlayerSide.Runner),
                Subtypes = c.GetFinalSubtypes(),
                Subroutines = c.GetFinalSubroutineTextList(),
                Abilities = new List<AbilityModel>()
            };
        }
    }
}
