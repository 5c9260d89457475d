/*
 * Holds one snapshot of a match as sent to a client. It has card ids grouped by zone and server,
 * per-side clicks, credits, score and memory, and run, trace and access details. It also carries
 * prompts, active effects and the full list of card snapshots. GetShallowCopy duplicates a
 * snapshot's field values, and NextGameStateId is a counter shared by all snapshots.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol
{
    public class GameStateModel
    {
        public int GameStateId;

        // zones
        public List<int> HQRoot;
        public List<int> HQIce;
        public List<int> HQHand;

        public List<int> RnDRoot;
        public List<int> RnDIce;
        public List<int> RnDDeck;

        public List<int> ArchivesRoot;
        public List<int> ArchivesContents;
        public List<int> ArchivesIce;

        public List<List<int>> RemoteIce;
        public List<List<int>> RemoteInstalled;

        public int HQId;
        public int RnDId;
        public int ArchivesId;
        public List<int> RemoteIds;

        public List<int> RunnerScorePile;
        public List<int> CorpScorePile;
        public List<int> RunnerExile;
        public List<int> CorpExile;

        public List<int> Rig;
        public List<int> Grip;
        public List<int> Heap;
        public List<int> Stack;

        public int RunnerId;
        public int CorpId;

        public List<int> RunnerLookedAt;
        public List<int> CorpLookedAt;
        public List<int> RunnerSearched;
        public List<int> CorpSearched;

        // "global" properties
        public int RunnerMaxClicks;
        public int RunnerRemainingClicks;
        public int CorpMaxClicks;
        public int CorpRemainingClicks;

        public int Tags;
        public int CoreDamage;
        public int BadPublicity;
        public int RunnerCredits;
        public int CorpCredits;
        public int RunnerBadPublicityCredits;

        public int RunnerScore;
        public int CorpScore;
        public int RunnerRequiredScore;
        public int CorpRequiredScore;

        public int MaxRunnerMemory;
        public int UsedRunnerMemory;
        public int RunnerBaseLink;

        // convenience data
        public int RnDSize;
        public int StackSize;

        // Trace data
        public int TraceBaseStrength;
        public int TraceCorpBoost;

        public PlayerSide ActivePlayer;

        public PriorityState PriorityState;
        public EncounterState EncounterState;
        public RunState RunState;
        public TurnState TurnState;

        public PlayerSide WaitPlayer;
        public WaitReason WaitReason;

        public int RunServer;
        public int IceRemainingInRun;
        public List<bool> BrokenSubroutines;

        public int BreachedServer;
        public List<int> AllAccessedCardIds;
        public List<int> AllAccessableCardIds;
        public int NumberOfRandomAccessesRemaining;
        public PlayerActionType PendingActionType;

        public List<CardInstanceModel> Cards;
        public Dictionary<int, int> IdChanges;

        /// <summary>
        /// A new model reports the start of the game until another value is assigned.
        /// </summary>
        public MatchState MatchState = MatchState.StartOfTheGame;
        public int ResolvingSubroutineIndex;

        /// <summary>
        /// These card and server references start at -1, not 0, when never set.
        /// </summary>
        public int EncounteredCardId = -1;
        public int AccessedCardId = -1;
        public int PendingActionCardId = -1;
        public int PendingActionServerId = -1;

        public string Prompt;
        public string OpponentPrompt;

        public string PassInformation;

        public List<List<int>> BatchStack;

        public List<RulesEffectModel> Effects;

        /// <summary>
        /// MemberwiseClone copies each field as it stands, so the copy and the original share the
        /// same lists, the IdChanges dictionary and the Cards list. A change to a collection
        /// through one is seen by the other, so give the copy a new list rather than changing a
        /// shared one.
        /// </summary>
        public GameStateModel GetShallowCopy()
        {
            return (GameStateModel)this.MemberwiseClone();
        }

        /// <summary>
        /// Static, so one counter serves every snapshot in the process. It starts at 1, and nothing
        /// in this class advances it.
        /// </summary>
        public static int NextGameStateId = 1;
    }
}
