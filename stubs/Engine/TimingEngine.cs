// Stand-in for the game's rules engine and server: the turn and run flow of the plain game (no card abilities).
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    /// <summary>
    /// Moves the match from one decision to the next: turns and clicks, runs through the ice,
    /// breaches and accesses, the end of turn discard and the win checks.
    /// </summary>
    public partial class TimingEngine
    {
        private readonly GameSession mSession;
        private CGameState mGameState;
        private DecisionRequest mRequest;
        private TurnState mTurnState = TurnState.None;
        private global::RunState mRunState = global::RunState.None;
        private Server mRunServer;
        private RunStartRecord mRunRecord;
        private CardInstance mEncounteredIce;
        private List<bool> mBrokenSubroutines = new List<bool>();
        private int mResolvingSubroutineIndex = -1;
        private bool mBreakChosen;
        private List<CardInstance> mKnownAccesses = new List<CardInstance>();
        private bool mHQAccessPending;
        private bool mRnDAccessPending;
        private List<CardInstance> mAccessedCards = new List<CardInstance>();
        private PlayerSide mMatchWinner = PlayerSide.None;
        internal PlayerSide mActivePlayer = PlayerSide.None;
        internal int mIceRemaining;
        internal CardInstance mApproachedIce;
        internal CardInstance mAccessedCard;

        public TimingEngine(GameSession session)
        {
            mSession = session;
        }

        public global::RunState GetRunState()
        {
            return mRunState;
        }

        public TurnState GetTurnState()
        {
            return mTurnState;
        }

        public Server GetRunServer()
        {
            return mRunServer;
        }

        public CardInstance GetEncounteredIce()
        {
            return mEncounteredIce;
        }

        /// <summary>
        /// None while the match goes on.
        /// </summary>
        public PlayerSide GetMatchWinner()
        {
            return mMatchWinner;
        }

        /// <summary>
        /// The decision the match waits on; null once it has ended.
        /// </summary>
        internal DecisionRequest CurrentRequest => mRequest;

        internal void Start(CGameState gameState)
        {
            mGameState = gameState;
            mGameState.MatchState = MatchState.InProgress;
            mTurnState = TurnState.CorpTurnInitialize;
            Advance();
        }

        /// <summary>
        /// Applies a response the current request accepts, then moves on to the next decision.
        /// </summary>
        internal void Apply(DecisionResponse response)
        {
            switch (response)
            {
                case AvailableActionsResponse r:
                    var chosen = r.ChosenAction;
                    PerformAction(new AvailableAction
                    {
                        Type = chosen.Type,
                        Card1 = mGameState.GetInstanceFromId(chosen.Card1Id),
                        Card2 = mGameState.GetInstanceFromId(chosen.Card2Id),
                        Server = mGameState.GetServerByID(chosen.ServerId)
                    });
                    break;
                case ChooseCardsResponse r:
                    foreach (var card in mGameState.GetInstanceListFromIds(r.ChosenCards))
                        Discard(card);
                    break;
                case SelectSubroutinesResponse r:
                    foreach (int index in r.ChosenIndices)
                        mBrokenSubroutines[index] = true;
                    mGameState.RunnerCredits -= r.ChosenIndices.Count;
                    mBreakChosen = true;
                    break;
                case JackOutOrContinueDecisionResponse r:
                    if (r.Choice == JackOutDecision.JackOut)
                        EndRun();
                    else
                        mRunState = mIceRemaining > 0 ? global::RunState.ApproachIce_Window_RezIce : global::RunState.Movement_PaidAbility2;
                    break;
                case ChooseNextAccessResponse r:
                    BeginAccess(r.ChoiceType, r.KnownCardId);
                    break;
            }
            Advance();
        }

        private void Advance()
        {
            mRequest = null;
            while (mRequest == null && mGameState.MatchState != MatchState.Ended)
            {
                mRequest = mRunState != global::RunState.None ? RunStep() : TurnStep();
            }
        }

        /// <summary>
        /// Takes one automatic step of the turn, or returns the request the turn waits on.
        /// </summary>
        private DecisionRequest TurnStep()
        {
            switch (mTurnState)
            {
                case TurnState.CorpTurnInitialize:
                    BeginTurn(PlayerSide.Corporation);
                    mGameState.mCorpClicks = 3;
                    mTurnState = TurnState.CorpDrawCheckpoint;
                    return null;
                case TurnState.CorpDrawCheckpoint:
                    if (!mGameState.Draw(PlayerSide.Corporation))
                        EndMatch(PlayerSide.Runner, MatchEndReason.RunnerWinViaDeck);
                    mTurnState = TurnState.CorpAction;
                    return null;
                case TurnState.CorpAction:
                    return ActionsRequestOrNext(PlayerSide.Corporation, GetCorpActions(), TurnState.CorpDiscardAndCheckpoint);
                case TurnState.CorpDiscardAndCheckpoint:
                    return DiscardRequestOrNext(PlayerSide.Corporation, mGameState.HQ.Hand, TurnState.RunnerTurnInitialize);
                case TurnState.RunnerTurnInitialize:
                    BeginTurn(PlayerSide.Runner);
                    mGameState.mRunnerClicks = 4;
                    mTurnState = TurnState.RunnerAction;
                    return null;
                case TurnState.RunnerAction:
                    return ActionsRequestOrNext(PlayerSide.Runner, GetRunnerActions(), TurnState.RunnerDiscard);
                default:
                    return DiscardRequestOrNext(PlayerSide.Runner, mGameState.Grip, TurnState.CorpTurnInitialize);
            }
        }

        private void BeginTurn(PlayerSide side)
        {
            mActivePlayer = side;
            mGameState.TurnNumber++;
            mGameState.LastTurnHistory = mGameState.TurnHistory;
            mGameState.TurnHistory = new History();
        }

        private DecisionRequest ActionsRequestOrNext(PlayerSide side, List<AvailableAction> actions, TurnState next)
        {
            if (actions.Count == 0)
            {
                mTurnState = next;
                return null;
            }
            return new AvailableActionsRequest { DecidingPlayer = side, Actions = actions.Select(ToModel).ToList() };
        }

        private DecisionRequest DiscardRequestOrNext(PlayerSide side, List<CardInstance> hand, TurnState next)
        {
            int excess = hand.Count - mGameState.GetHandSize(side);
            if (excess <= 0)
            {
                mTurnState = next;
                return null;
            }
            return new ChooseCardsRequest
            {
                DecidingPlayer = side,
                Reason = ChooseCardsRequestReason.EotDiscard,
                OptionIds = hand.Select(c => c.InstanceID).ToList(),
                MinToChoose = excess,
                MaxToChoose = excess
            };
        }

        /// <summary>
        /// With clicks left: the click actions plus rez and score. With none: rez and score, and
        /// passing to end the action phase, if any rez or score is possible.
        /// </summary>
        private List<AvailableAction> GetCorpActions()
        {
            var gs = mGameState;
            var actions = new List<AvailableAction>();
            if (gs.mCorpClicks > 0)
            {
                actions.Add(new AvailableAction { Type = PlayerActionType.ClickForCredit });
                if (gs.RnD.Deck.Count > 0)
                    actions.Add(new AvailableAction { Type = PlayerActionType.ClickToDraw });
                foreach (var card in gs.HQ.Hand)
                {
                    if (card.Info.Type == CardType.Operation && card.Info.Cost <= gs.CorpCredits)
                        actions.Add(new AvailableAction { Type = PlayerActionType.PlayEventOrOp, Card1 = card });
                    foreach (var server in GetInstallTargets(card))
                        actions.Add(new AvailableAction { Type = PlayerActionType.InstallCorp, Card1 = card, Server = server });
                }
                if (gs.CorpCredits > 0)
                {
                    foreach (var card in gs.GetAdvanceableCards())
                        actions.Add(new AvailableAction { Type = PlayerActionType.Advance, Card1 = card });
                }
            }
            foreach (var card in gs.GetInstalledCorpCards())
            {
                if (!card.IsIce && card.IsRezzableType && !card.IsRezzed && card.Info.Cost <= gs.CorpCredits)
                    actions.Add(new AvailableAction { Type = PlayerActionType.Rez, Card1 = card });
                if (card.Info.Type == CardType.Agenda && card.AdvancementTokens >= card.GetFinalAdvancementCost())
                    actions.Add(new AvailableAction { Type = PlayerActionType.Score, Card1 = card });
            }
            if (gs.mCorpClicks == 0 && actions.Count > 0)
                actions.Add(new AvailableAction { Type = PlayerActionType.PassPriority });
            return actions;
        }

        /// <summary>
        /// Servers a card from HQ may be installed on; null stands for a new remote server.
        /// </summary>
        private List<Server> GetInstallTargets(CardInstance card)
        {
            var gs = mGameState;
            switch (card.Info.Type)
            {
                case CardType.ICE:
                    return gs.Servers.Where(s => s.Ice.Count <= gs.CorpCredits).Append(null).ToList();
                case CardType.Upgrade:
                    return gs.Servers.Append(null).ToList();
                case CardType.Asset:
                case CardType.Agenda:
                    return gs.RemoteServers.Where(s => !s.Root.Any(c => c.Info.Type == CardType.Asset || c.Info.Type == CardType.Agenda))
                        .Cast<Server>().Append(null).ToList();
                default:
                    return new List<Server>();
            }
        }

        private List<AvailableAction> GetRunnerActions()
        {
            var gs = mGameState;
            var actions = new List<AvailableAction>();
            if (gs.mRunnerClicks == 0)
                return actions;
            actions.Add(new AvailableAction { Type = PlayerActionType.ClickForCredit });
            if (gs.Stack.Count > 0)
                actions.Add(new AvailableAction { Type = PlayerActionType.ClickToDraw });
            foreach (var card in gs.Grip.Where(c => c.Info.Cost <= gs.RunnerCredits))
            {
                if (card.Info.Type == CardType.Event)
                    actions.Add(new AvailableAction { Type = PlayerActionType.PlayEventOrOp, Card1 = card });
                else if (card.RunnerInstallable && (card.Info.Type != CardType.Program || card.GetFinalMemoryCost() <= gs.GetTotalFreeMemory()))
                {
                    // A Trojan is installed hosted on an installed ice (Card2), once for each; any other card unhosted.
                    foreach (var host in card.GetFinalSubtypes().Contains(Subtype.Trojan) ? gs.GetInstalledCorpCards().Where(c => c.IsIce) : new CardInstance[] { null })
                        actions.Add(new AvailableAction { Type = PlayerActionType.InstallRunner, Card1 = card, Card2 = host });
                }
            }
            foreach (var server in gs.Servers)
                actions.Add(new AvailableAction { Type = PlayerActionType.Run, Server = server });
            return actions;
        }

        private static AvailableActionModel ToModel(AvailableAction action)
        {
            return new AvailableActionModel
            {
                Type = action.Type,
                Card1Id = action.Card1?.InstanceID ?? -1,
                Card2Id = action.Card2?.InstanceID ?? -1,
                ServerId = action.Server?.InstanceID ?? -1
            };
        }

        private void PerformAction(AvailableAction action)
        {
            var gs = mGameState;
            var card = action.Card1;
            bool corp = mActivePlayer == PlayerSide.Corporation;
            switch (action.Type)
            {
                case PlayerActionType.ClickForCredit:
                    SpendClick();
                    if (corp)
                        gs.CorpCredits++;
                    else
                        gs.RunnerCredits++;
                    break;
                case PlayerActionType.ClickToDraw:
                    SpendClick();
                    gs.Draw(mActivePlayer);
                    if (!corp)
                        gs.TurnHistory.Add(new AbilityUsedRecord { Card = gs.RunnerId, AbilityUsed = gs.BasicAction_RunnerDraw });
                    break;
                case PlayerActionType.InstallCorp:
                    SpendClick();
                    var server = action.Server ?? gs.CreateRemoteServer();
                    if (card.IsIce)
                        gs.CorpCredits -= server.Ice.Count;
                    gs.MoveCard(card, CardInstanceZoneType.CorpInstalled, server);
                    break;
                case PlayerActionType.InstallRunner:
                    SpendClick();
                    gs.RunnerCredits -= card.Info.Cost;
                    gs.MoveCard(card, CardInstanceZoneType.Rig);
                    card.HostParent = action.Card2;
                    action.Card2?.HostChildren.Add(card);
                    break;
                case PlayerActionType.PlayEventOrOp:
                    SpendClick();
                    if (corp)
                        gs.CorpCredits -= card.Info.Cost;
                    else
                        gs.RunnerCredits -= card.Info.Cost;
                    Trash(card, TrashReason.EventOrOpFinished);
                    break;
                case PlayerActionType.Advance:
                    SpendClick();
                    gs.CorpCredits--;
                    card.AdvancementTokens++;
                    mSession.AIKnowledgeEventStream?.CardAdvanced(card, card.Zone, card.Server, card.GetIndexInZone());
                    break;
                case PlayerActionType.Score:
                    gs.MoveCard(card, CardInstanceZoneType.CorpScorePile);
                    CheckAgendaWin();
                    break;
                case PlayerActionType.Rez:
                    gs.CorpCredits -= card.Info.Cost;
                    card.IsRezzed = true;
                    gs.TurnHistory.Add(new RezRecord { Card = card });
                    mSession.AIKnowledgeEventStream?.CardSeen(card, card.Zone, card.Server, card.GetIndexInZone());
                    if (mRunState == global::RunState.ApproachIce_Window_RezIce)
                        BeginEncounter();
                    break;
                case PlayerActionType.PassPriority:
                    if (mRunState == global::RunState.ApproachIce_Window_RezIce)
                        PassIce();
                    else if (mRunState == global::RunState.Initiation_Announce)
                        mRunState = mIceRemaining > 0 ? global::RunState.ApproachIce_Window_RezIce : global::RunState.Movement_PaidAbility2;
                    else
                        mTurnState = TurnState.CorpDiscardAndCheckpoint;
                    break;
                case PlayerActionType.Run:
                    SpendClick();
                    mRunServer = action.Server;
                    mRunRecord = new RunStartRecord { InitialTarget = action.Server };
                    gs.TurnHistory.Add(mRunRecord);
                    mIceRemaining = mRunServer.Ice.Count;
                    mRunState = global::RunState.Initiation_Announce;
                    break;
                case PlayerActionType.StealAccessedCard:
                    gs.MoveCard(card, CardInstanceZoneType.RunnerScorePile);
                    EndAccess();
                    CheckAgendaWin();
                    break;
                case PlayerActionType.BasicAccessTrash:
                    gs.RunnerCredits -= card.Info.TrashCost.Value;
                    Trash(card, TrashReason.Access);
                    EndAccess();
                    break;
                case PlayerActionType.ReturnAccessedCard:
                    EndAccess();
                    break;
            }
        }

        private void SpendClick()
        {
            if (mActivePlayer == PlayerSide.Corporation)
                mGameState.mCorpClicks--;
            else
                mGameState.mRunnerClicks--;
        }

        private void Trash(CardInstance card, TrashReason reason)
        {
            bool faceUp = reason == TrashReason.EventOrOpFinished || card.CanBeSeenByPlayer(PlayerSide.Runner);
            mGameState.TurnHistory.Add(new TrashRecord { TrashedCard = card, Reason = reason });
            mGameState.MoveCard(card, card.Info.Side == PlayerSide.Corporation ? CardInstanceZoneType.Archives : CardInstanceZoneType.Heap, null, faceUp);
        }

        private void Discard(CardInstance card)
        {
            mGameState.MoveCard(card, card.Info.Side == PlayerSide.Corporation ? CardInstanceZoneType.Archives : CardInstanceZoneType.Heap);
        }

        /// <summary>
        /// Takes one automatic step of the run, or returns the request the run waits on.
        /// </summary>
        private DecisionRequest RunStep()
        {
            var gs = mGameState;
            switch (mRunState)
            {
                case global::RunState.Initiation_Announce:
                    // The runner's window as the run begins, before anything is approached.
                    var pass = new AvailableAction { Type = PlayerActionType.PassPriority };
                    return new AvailableActionsRequest { DecidingPlayer = PlayerSide.Runner, Actions = new List<AvailableActionModel> { ToModel(pass) } };
                case global::RunState.ApproachIce_Window_RezIce:
                    mApproachedIce = mRunServer.Ice[mIceRemaining - 1];
                    if (!mApproachedIce.IsRezzed && mApproachedIce.Info.Cost <= gs.CorpCredits)
                    {
                        var actions = new List<AvailableAction>
                        {
                            new AvailableAction { Type = PlayerActionType.Rez, Card1 = mApproachedIce },
                            new AvailableAction { Type = PlayerActionType.PassPriority }
                        };
                        return new AvailableActionsRequest { DecidingPlayer = PlayerSide.Corporation, Actions = actions.Select(ToModel).ToList() };
                    }
                    if (mApproachedIce.IsRezzed)
                        BeginEncounter();
                    else
                        PassIce();
                    return null;
                case global::RunState.RunnerEncountersIce:
                    if (!mBreakChosen && mBrokenSubroutines.Count > 0)
                    {
                        var indices = Enumerable.Range(0, mBrokenSubroutines.Count).ToList();
                        return new SelectSubroutinesRequest
                        {
                            DecidingPlayer = PlayerSide.Runner,
                            Cards = new List<int> { mEncounteredIce.InstanceID },
                            OptionsPerCard = new List<List<int>> { indices },
                            Minimum = 0,
                            Maximum = indices.Count,
                            MaxBreakSet = indices,
                            MaxBreaksFromSet = GetBreakableSubroutineCount(mEncounteredIce)
                        };
                    }
                    ResolveSubroutines();
                    return null;
                case global::RunState.Movement_JackOut:
                    return new JackOutOrContinueDecisionRequest { DecidingPlayer = PlayerSide.Runner };
                case global::RunState.Movement_PaidAbility2:
                    mRunRecord.Successful = true;
                    mRunState = global::RunState.Success_Breach;
                    mApproachedIce = null;
                    BeginBreach();
                    return null;
                default:
                    return BreachStep();
            }
        }

        private void BeginEncounter()
        {
            mEncounteredIce = mApproachedIce;
            mRunState = global::RunState.RunnerEncountersIce;
            mBrokenSubroutines = mEncounteredIce.GetFinalSubroutineTextList().Select(s => false).ToList();
            mBreakChosen = false;
            mGameState.TurnHistory.Add(new IceEncounteredRecord { Ice = mEncounteredIce });
        }

        /// <summary>
        /// An installed icebreaker of the ice's strength or more that breaks its type (an AI breaker
        /// breaks any) breaks a subroutine for one credit.
        /// </summary>
        private int GetBreakableSubroutineCount(CardInstance ice)
        {
            var iceTypes = ice.GetFinalSubtypes();
            bool canBreak = mGameState.InstalledIcebreakers().Any(b => b.GetFinalStrength() >= ice.GetFinalStrength()
                && (b.GetFinalSubtypes().Contains(Subtype.AI)
                    || (b.GetFinalSubtypes().Contains(Subtype.Fracter) && iceTypes.Contains(Subtype.Barrier))
                    || (b.GetFinalSubtypes().Contains(Subtype.Decoder) && iceTypes.Contains(Subtype.CodeGate))
                    || (b.GetFinalSubtypes().Contains(Subtype.Killer) && iceTypes.Contains(Subtype.Sentry))));
            return canBreak ? Math.Min(mBrokenSubroutines.Count, mGameState.RunnerCredits) : 0;
        }

        /// <summary>
        /// Unbroken subroutines resolve in order; one that ends the run ends it, the others do nothing.
        /// </summary>
        private void ResolveSubroutines()
        {
            var texts = mEncounteredIce.GetFinalSubroutineTextList();
            for (mResolvingSubroutineIndex = 0; mResolvingSubroutineIndex < texts.Count; mResolvingSubroutineIndex++)
            {
                if (!mBrokenSubroutines[mResolvingSubroutineIndex] && texts[mResolvingSubroutineIndex].Contains("end the run", StringComparison.OrdinalIgnoreCase))
                {
                    EndRun();
                    return;
                }
            }
            mResolvingSubroutineIndex = -1;
            mEncounteredIce = null;
            PassIce();
        }

        private void PassIce()
        {
            mIceRemaining--;
            mApproachedIce = null;
            mRunState = global::RunState.Movement_JackOut;
        }

        private void EndRun()
        {
            mRunState = global::RunState.None;
            mRunServer = null;
            mRunRecord = null;
            mApproachedIce = null;
            mEncounteredIce = null;
            mResolvingSubroutineIndex = -1;
            mBrokenSubroutines = new List<bool>();
            mIceRemaining = 0;
        }

        private void BeginBreach()
        {
            mKnownAccesses = mRunServer.Root.ToList();
            if (mRunServer is Archives archives)
                mKnownAccesses.AddRange(archives.Discard);
            mHQAccessPending = mRunServer is HQ && mGameState.HQ.Hand.Count > 0;
            mRnDAccessPending = mRunServer is RnD && mGameState.RnD.Deck.Count > 0;
            mAccessedCards = new List<CardInstance>();
        }

        /// <summary>
        /// Asks for the accessed card's action, or for where the next access comes from; ends the
        /// breach and the run when nothing is left.
        /// </summary>
        private DecisionRequest BreachStep()
        {
            if (mAccessedCard != null)
                return GetAccessRequest();
            var request = new ChooseNextAccessRequest { DecidingPlayer = PlayerSide.Runner, KnownCardIds = mKnownAccesses.Select(c => c.InstanceID).ToList() };
            if (mHQAccessPending)
                request.AvailableTypes.Add(NextAccessChoiceType.NextHQ);
            if (mRnDAccessPending)
                request.AvailableTypes.Add(NextAccessChoiceType.NextRnD);
            if (mKnownAccesses.Count > 0)
                request.AvailableTypes.Add(NextAccessChoiceType.KnownCard);
            int choices = request.AvailableTypes.Count - (mKnownAccesses.Count > 0 ? 1 : 0) + mKnownAccesses.Count;
            if (choices == 0)
            {
                mSession.AIKnowledgeEventStream?.BreachEnded(mAccessedCards);
                EndRun();
                return null;
            }
            if (choices == 1 && mSession.AutochooseAccessWhenOneChoice)
            {
                BeginAccess(request.AvailableTypes[0], mKnownAccesses.FirstOrDefault()?.InstanceID ?? -1);
                return null;
            }
            return request;
        }

        private void BeginAccess(NextAccessChoiceType type, int knownCardId)
        {
            var gs = mGameState;
            if (type == NextAccessChoiceType.NextHQ)
            {
                mHQAccessPending = false;
                mAccessedCard = gs.HQ.Hand[gs.RNG.Next(gs.HQ.Hand.Count)];
            }
            else if (type == NextAccessChoiceType.NextRnD)
            {
                mRnDAccessPending = false;
                mAccessedCard = gs.RnD.Deck[0];
            }
            else
            {
                mAccessedCard = gs.GetInstanceFromId(knownCardId);
                mKnownAccesses.Remove(mAccessedCard);
            }
            mSession.AIKnowledgeEventStream?.CardSeen(mAccessedCard, mAccessedCard.Zone, gs.GetServerByCardInstance(mAccessedCard), mAccessedCard.GetIndexInZone());
        }

        /// <summary>
        /// An agenda is stolen; any other card is returned, or trashed if it has a trash cost the
        /// runner can pay and is not in Archives already.
        /// </summary>
        private DecisionRequest GetAccessRequest()
        {
            var card = mAccessedCard;
            var actions = new List<AvailableAction>();
            if (card.Info.Type == CardType.Agenda)
            {
                actions.Add(new AvailableAction { Type = PlayerActionType.StealAccessedCard, Card1 = card });
            }
            else
            {
                if (card.Info.TrashCost != null && card.Zone != CardInstanceZoneType.Archives && card.Info.TrashCost <= mGameState.RunnerCredits)
                    actions.Add(new AvailableAction { Type = PlayerActionType.BasicAccessTrash, Card1 = card });
                actions.Add(new AvailableAction { Type = PlayerActionType.ReturnAccessedCard, Card1 = card });
            }
            return new AvailableActionsRequest { DecidingPlayer = PlayerSide.Runner, Actions = actions.Select(ToModel).ToList() };
        }

        private void EndAccess()
        {
            var card = mAccessedCard;
            mAccessedCard = null;
            // A card accessed in Archives is turned face up.
            if (card.Zone == CardInstanceZoneType.Archives)
                card.mFaceUp = true;
            mAccessedCards.Add(card);
            var stream = mSession.AIKnowledgeEventStream;
            stream?.AccessEnded(card);
            if (!card.CanBeSeenByPlayer(PlayerSide.Runner))
                stream?.CardHidden(card);
        }

        private void CheckAgendaWin()
        {
            if (mGameState.CorpScore >= mGameState.GetWinningTotal(PlayerSide.Corporation))
                EndMatch(PlayerSide.Corporation, MatchEndReason.CorpWinViaAgendaPoints);
            else if (mGameState.RunnerScore >= mGameState.GetWinningTotal(PlayerSide.Runner))
                EndMatch(PlayerSide.Runner, MatchEndReason.RunnerWinViaAgendaPoints);
        }

        private void EndMatch(PlayerSide winner, MatchEndReason reason)
        {
            mMatchWinner = winner;
            mGameState.MatchState = MatchState.Ended;
            mGameState.MatchEndReason = reason;
        }
    }
}
