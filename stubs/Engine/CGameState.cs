// Stand-in for the game's rules engine and server: the state of one match (the plain game, no card abilities).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    /// <summary>
    /// Every card, server, pool and counter of a match. The session's TimingEngine moves it on;
    /// every derived value is computed from what it holds.
    /// </summary>
    public partial class CGameState
    {
        /// <summary>
        /// Builds and holds one match's state. The constructor numbers the three central servers
        /// and every card from one counter that later remote servers share, then shuffles both
        /// decks with the seed and deals the starting hands through Draw and MoveCard. MoveCard
        /// keeps each card's Zone and Server in step with the list that holds it. Turn and run
        /// values are read through the session's TimingEngine. Hand size, memory and points to win
        /// come from the constants, whatever the side.
        /// </summary>
        private const int StartingCredits = 5;
        private const int StartingHandSize = 5;
        private const int BaseHandSize = 5;
        private const int BaseMemory = 4;
        private const int AgendaPointsToWin = 7;

        private readonly GameSession mSession;
        private readonly List<CardInstance> mCorpScorePile = new List<CardInstance>();
        private readonly List<CardInstance> mRunnerScorePile = new List<CardInstance>();
        private int mNextId = 1;
        private int mBadPublicity;
        internal int mCorpClicks;
        internal int mRunnerClicks;

        public HQ HQ { get; }
        public RnD RnD { get; }
        public Archives Archives { get; }
        public List<Server> Servers { get; } = new List<Server>();
        public List<RemoteServer> RemoteServers { get; } = new List<RemoteServer>();
        public List<CardInstance> Grip { get; } = new List<CardInstance>();
        public List<CardInstance> Stack { get; } = new List<CardInstance>();
        public List<CardInstance> Heap { get; } = new List<CardInstance>();
        public List<CardInstance> Rig { get; } = new List<CardInstance>();
        public List<CardInstance> AllCardInstances { get; } = new List<CardInstance>();
        public CardInstance CorpId { get; }
        public CardInstance RunnerId { get; }

        public int TurnNumber { get; internal set; }
        public int CorpCredits { get; set; }
        public int RunnerCredits { get; set; }
        public int Tags { get; internal set; }
        public MatchState MatchState { get; internal set; } = MatchState.StartOfTheGame;
        public MatchEndReason MatchEndReason { get; internal set; }
        public int RandomSeed { get; set; }
        public Random RNG { get; set; }
        public History TurnHistory { get; internal set; } = new History();
        public History LastTurnHistory { get; internal set; } = new History();
        public TraceState TraceState { get; internal set; }
        public int TraceBaseStrength { get; internal set; }
        public int TraceCorpBoost { get; internal set; }

        /// <summary>
        /// Shuffles both decks with the seed, draws the starting hands and sets the starting credits.
        /// Each deck list holds its identity at index 0.
        /// </summary>
        public CGameState(GameSession session, List<CardInfo> corpDeck, List<CardInfo> runnerDeck, int seed)
        {
            mSession = session;
            RandomSeed = seed;
            RNG = new Random(seed);
            HQ = new HQ(mNextId++);
            RnD = new RnD(mNextId++);
            Archives = new Archives(mNextId++);
            Servers.AddRange(new Server[] { HQ, RnD, Archives });

            CorpId = CreateCard(corpDeck[0], CardInstanceZoneType.CorpId);
            RunnerId = CreateCard(runnerDeck[0], CardInstanceZoneType.RunnerId);
            RnD.Deck.AddRange(Shuffle(corpDeck.Skip(1).Select(info => CreateCard(info, CardInstanceZoneType.RnD))));
            Stack.AddRange(Shuffle(runnerDeck.Skip(1).Select(info => CreateCard(info, CardInstanceZoneType.Stack))));
            for (int i = 0; i < StartingHandSize; i++)
            {
                Draw(PlayerSide.Corporation);
                Draw(PlayerSide.Runner);
            }
            CorpCredits = StartingCredits;
            RunnerCredits = StartingCredits;
        }

        public int CorpScore => mCorpScorePile.Sum(c => c.GetFinalAgendaPoints());
        public int RunnerScore => mRunnerScorePile.Sum(c => c.GetFinalAgendaPoints());
        public TurnState TurnState => HACK_GetTimingEngine().GetTurnState();
        public RunState RunState => HACK_GetTimingEngine().GetRunState();
        public Server CurrentServer => HACK_GetTimingEngine().GetRunServer();
        public CardInstance EncounteredIce => HACK_GetTimingEngine().GetEncounteredIce();
        public CardInstance AccessedCard => HACK_GetTimingEngine().mAccessedCard;
        /// <summary>
        /// Ice of the run's server not yet passed, the approached or encountered ice included.
        /// </summary>
        public int IceRemainingInRun => HACK_GetTimingEngine().mIceRemaining;
        public List<CardInstance> ActiveCardInstances => AllCardInstances.Where(c => c.IsActive).ToList();

        public GameSession HACK_GetGameSession()
        {
            return mSession;
        }

        public TimingEngine HACK_GetTimingEngine()
        {
            return mSession.TimingEngine;
        }

        public CardInstance GetInstanceFromId(int id)
        {
            return AllCardInstances.FirstOrDefault(c => c.InstanceID == id);
        }

        public List<CardInstance> GetInstanceListFromIds(IEnumerable<int> ids)
        {
            return ids.Select(GetInstanceFromId).ToList();
        }

        public Server GetServerByID(int id)
        {
            return Servers.FirstOrDefault(s => s.InstanceID == id);
        }

        /// <summary>
        /// The server an installed card is in, or the central server whose zone holds the card.
        /// </summary>
        public Server GetServerByCardInstance(CardInstance card)
        {
            if (card.Server != null)
                return card.Server;
            switch (card.Zone)
            {
                case CardInstanceZoneType.HQ: return HQ;
                case CardInstanceZoneType.RnD: return RnD;
                case CardInstanceZoneType.Archives: return Archives;
                default: return null;
            }
        }

        public int GetRemainingClicks(PlayerSide side)
        {
            return side == PlayerSide.Corporation ? mCorpClicks : side == PlayerSide.Runner ? mRunnerClicks : 0;
        }

        public PlayerSide GetActivePlayer()
        {
            return HACK_GetTimingEngine().mActivePlayer;
        }

        public int GetHandSize(PlayerSide side)
        {
            return BaseHandSize;
        }

        public int GetWinningTotal(PlayerSide side)
        {
            return AgendaPointsToWin;
        }

        public List<CardInstance> GetInstalledCorpCards()
        {
            return Servers.SelectMany(s => s.Ice.Concat(s.Root)).ToList();
        }

        public List<CardInstance> GetInstalledRunnerCards()
        {
            return Rig.ToList();
        }

        public List<CardInstance> GetInstalledCards()
        {
            return GetInstalledCorpCards().Concat(Rig).ToList();
        }

        public CardInstance GetEncounteredIce()
        {
            return EncounteredIce;
        }

        public CardInstance GetApproachedIce()
        {
            return HACK_GetTimingEngine().mApproachedIce;
        }

        public List<CardInstance> RnDTop(int count)
        {
            return RnD.Deck.Take(count).ToList();
        }

        public int GetTotalMemory()
        {
            return BaseMemory;
        }

        public int GetTotalFreeMemory()
        {
            return GetTotalMemory() - InstalledPrograms().Sum(c => c.GetFinalMemoryCost());
        }

        public List<CardInstance> InstalledPrograms()
        {
            return Rig.Where(c => c.Info.Type == CardType.Program).ToList();
        }

        public List<CardInstance> InstalledIcebreakers()
        {
            return InstalledPrograms().Where(c => c.GetFinalSubtypes().Contains(Subtype.Icebreaker)).ToList();
        }

        public List<CardInstance> GetRezzedIce()
        {
            return GetInstalledCorpCards().Where(c => c.IsIce && c.IsRezzed).ToList();
        }

        public List<CardInstance> GetUnrezzedIce()
        {
            return GetInstalledCorpCards().Where(c => c.IsIce && !c.IsRezzed).ToList();
        }

        public List<CardInstance> GetAdvanceableCards()
        {
            return GetInstalledCorpCards().Where(c => c.GetFinalCanBeAdvanced()).ToList();
        }

        public int GetTotalBaseLink()
        {
            return 0;
        }

        public bool IsRunnerTagged()
        {
            return Tags > 0;
        }

        public int GetTotalBadPublicity()
        {
            return mBadPublicity;
        }

        /// <summary>
        /// The list that holds the cards of a zone that is not a server's ice or root.
        /// </summary>
        internal List<CardInstance> GetZoneList(CardInstanceZoneType zone)
        {
            switch (zone)
            {
                case CardInstanceZoneType.HQ: return HQ.Hand;
                case CardInstanceZoneType.RnD: return RnD.Deck;
                case CardInstanceZoneType.Archives: return Archives.Discard;
                case CardInstanceZoneType.Grip: return Grip;
                case CardInstanceZoneType.Stack: return Stack;
                case CardInstanceZoneType.Heap: return Heap;
                case CardInstanceZoneType.Rig: return Rig;
                case CardInstanceZoneType.CorpScorePile: return mCorpScorePile;
                case CardInstanceZoneType.RunnerScorePile: return mRunnerScorePile;
                default: return null;
            }
        }

        internal RemoteServer CreateRemoteServer()
        {
            var server = new RemoteServer(mNextId++, "Server " + (RemoteServers.Count + 1));
            Servers.Add(server);
            RemoteServers.Add(server);
            return server;
        }

        /// <summary>
        /// Moves a card to the end of a zone (for CorpInstalled, of the server's ice or root) and
        /// tells the knowledge stream. A card leaving play loses its rez and counters.
        /// </summary>
        internal void MoveCard(CardInstance card, CardInstanceZoneType zone, Server server = null, bool faceUp = false)
        {
            var sourceZone = card.Zone;
            var sourceServer = GetServerByCardInstance(card);
            int sourceIndex = card.GetIndexInZone();
            if (card.Zone == CardInstanceZoneType.CorpInstalled)
            {
                card.Server.Ice.Remove(card);
                card.Server.Root.Remove(card);
            }
            else
            {
                GetZoneList(card.Zone)?.Remove(card);
            }

            card.Zone = zone;
            card.Server = zone == CardInstanceZoneType.CorpInstalled ? server : null;
            card.mFaceUp = faceUp;
            if (zone == CardInstanceZoneType.CorpInstalled)
            {
                (card.IsIce ? server.Ice : server.Root).Add(card);
            }
            else
            {
                card.IsRezzed = false;
                card.AdvancementTokens = 0;
                GetZoneList(zone)?.Add(card);
            }
            mSession.AIKnowledgeEventStream?.CardMoved(card, card, sourceZone, zone, sourceIndex, sourceServer, card.GetIndexInZone(), GetServerByCardInstance(card));
        }

        /// <summary>
        /// Moves the top card of R&amp;D or the stack to HQ or the grip; false when there is none.
        /// </summary>
        internal bool Draw(PlayerSide side)
        {
            var deck = side == PlayerSide.Corporation ? RnD.Deck : Stack;
            if (deck.Count == 0)
                return false;
            MoveCard(deck[0], side == PlayerSide.Corporation ? CardInstanceZoneType.HQ : CardInstanceZoneType.Grip);
            return true;
        }

        private CardInstance CreateCard(CardInfo info, CardInstanceZoneType zone)
        {
            var card = new CardInstance(this, info, mNextId++) { Zone = zone };
            AllCardInstances.Add(card);
            return card;
        }

        private List<CardInstance> Shuffle(IEnumerable<CardInstance> cards)
        {
            var list = cards.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = RNG.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
            return list;
        }
    }
}
