/*
 * Builds a fixed snapshot of one GameStateModel for the client. Shown card models become
 * ClientCardInstance objects in Cards, keyed by instance id. Zone id lists and the encountered
 * card are then looked up in that dictionary, so Cards must be filled first. Ids the model lists
 * but does not show become hidden instances with no Model. Servers get display names, with remotes
 * numbered from 1 in RemoteIds order, and counters and state enums are copied from the model as
 * they are.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Client
{
    /// <summary>
    /// The game as one GameStateModel from the server shows it to this client.
    /// </summary>
    public class ClientGameState
    {
        /// <summary>
        /// The cards the model shows, by instance id.
        /// </summary>
        public Dictionary<int, ClientCardInstance> Cards { get; }

        /// <summary>
        /// These zone lists keep the model's order and length, so hidden cards take a slot too.
        /// </summary>
        public List<ClientCardInstance> Grip { get; }
        public List<ClientCardInstance> HQHand { get; }
        public List<ClientCardInstance> Heap { get; }
        public List<ClientCardInstance> ArchivesContents { get; }
        /// <summary>
        /// HQ, R&amp;D, Archives and the remotes, by server id.
        /// </summary>
        public Dictionary<int, string> ServerNames { get; } = new Dictionary<int, string>();
        /// <summary>
        /// Stack and R&amp;D arrive only as counts, with no card ids.
        /// </summary>
        public int StackSize { get; }
        public int RnDSize { get; }

        public int RunnerCredits { get; }
        public int RunnerRemainingClicks { get; }
        public int CorpCredits { get; }
        public int CorpRemainingClicks { get; }
        public int Tags { get; }
        public int CoreDamage { get; }
        public int BadPublicity { get; }
        public int UsedRunnerMemory { get; }
        public int MaxRunnerMemory { get; }
        public int RunnerBaseLink { get; }
        public int CorpScore { get; }
        public int RunnerScore { get; }
        public int TraceBaseStrength { get; }
        public int TraceCorpBoost { get; }

        public PlayerSide ActivePlayer { get; }
        public MatchState MatchState { get; }
        public TurnState TurnState { get; }
        public RunState RunState { get; }
        public PriorityState PriorityState { get; }
        public EncounterState EncounterState { get; }
        public PlayerSide WaitPlayer { get; }
        public WaitReason WaitReason { get; }

        /// <summary>
        /// The id of the server being run, or null when no run is under way.
        /// </summary>
        public object RunServer { get; }
        /// <summary>
        /// Null when the model gives -1 as the encountered card id.
        /// </summary>
        public ClientCardInstance EncounteredCard { get; }
        public List<bool> BrokenSubroutines { get; }

        public ClientGameState(GameStateModel model, CardDatabase db)
        {
            // This must run before any GetInstances or GetInstance call, because those look cards
            // up here. ToDictionary throws if two shown cards share an instance id.
            Cards = model.Cards.ToDictionary(c => c.InstanceId, c => new ClientCardInstance(c.InstanceId, c, db));
            Grip = GetInstances(model.Grip, db);
            HQHand = GetInstances(model.HQHand, db);
            Heap = GetInstances(model.Heap, db);
            ArchivesContents = GetInstances(model.ArchivesContents, db);
            // Later assignments overwrite earlier ones, so a remote whose id equals a central
            // server's id would take the remote name.
            ServerNames[model.HQId] = "HQ";
            ServerNames[model.RnDId] = "R&D";
            ServerNames[model.ArchivesId] = "Archives";
            for (int i = 0; i < model.RemoteIds.Count; i++)
            {
                // Remote numbering follows list position: RemoteIds [7, 9] name server 7 "Remote
                // 1" and server 9 "Remote 2".
                ServerNames[model.RemoteIds[i]] = "Remote " + (i + 1);
            }
            StackSize = model.StackSize;
            RnDSize = model.RnDSize;

            RunnerCredits = model.RunnerCredits;
            RunnerRemainingClicks = model.RunnerRemainingClicks;
            CorpCredits = model.CorpCredits;
            CorpRemainingClicks = model.CorpRemainingClicks;
            Tags = model.Tags;
            CoreDamage = model.CoreDamage;
            BadPublicity = model.BadPublicity;
            UsedRunnerMemory = model.UsedRunnerMemory;
            MaxRunnerMemory = model.MaxRunnerMemory;
            RunnerBaseLink = model.RunnerBaseLink;
            CorpScore = model.CorpScore;
            RunnerScore = model.RunnerScore;
            TraceBaseStrength = model.TraceBaseStrength;
            TraceCorpBoost = model.TraceCorpBoost;

            ActivePlayer = model.ActivePlayer;
            MatchState = model.MatchState;
            TurnState = model.TurnState;
            RunState = model.RunState;
            PriorityState = model.PriorityState;
            EncounterState = model.EncounterState;
            WaitPlayer = model.WaitPlayer;
            WaitReason = model.WaitReason;

            // The model's RunServer is dropped whenever RunState is None, so callers can test for
            // a run by checking for null.
            RunServer = model.RunState == RunState.None ? null : model.RunServer;
            // -1 means no encounter. An encountered id that is not among the shown cards still
            // yields a hidden instance, not null.
            EncounteredCard = model.EncounteredCardId == -1 ? null : GetInstance(model.EncounteredCardId, db);
            BrokenSubroutines = model.BrokenSubroutines;
        }

        /// <summary>
        /// A card the model lists in a zone but does not show stays in the list, hidden.
        /// </summary>
        private List<ClientCardInstance> GetInstances(List<int> ids, CardDatabase db)
        {
            return ids.Select(id => GetInstance(id, db)).ToList();
        }

        private ClientCardInstance GetInstance(int id, CardDatabase db)
        {
            // A hidden instance is built fresh on each call and is not added to Cards, so
            // CardTitle-style lookups in Cards will not find it.
            return Cards.TryGetValue(id, out var card) ? card : new ClientCardInstance(id, null, db);
        }
    }
}
