using System;
using System.Collections.Generic;
using Netrunner.Engine;
using System.Linq;
using Netrunner.Protocol;
using System.Threading;
using System.Threading.Tasks;

namespace Netrunner.Ai
{
    /// <summary>
    /// Method of doing monte-carlo search of moves using information hiding to approximate ISMCTS
    /// </summary>
    internal class MonteCarloSearchTree
    {
        /// <summary>
        /// Levels are compared with &gt;= and &gt;, so their numeric order matters: Concise lines
        /// always show once logging is on, the tree dump needs Moderate, and per-node expansion and
        /// rollout lines appear only at Verbose.
        /// </summary>
        public enum LogMode
        {
            Off = 0,
            Concise = 1,
            Moderate = 2,
            Verbose = 3,
        };

        /// <summary>
        /// The side whose best path is searched; the root node must have this side as its
        /// DecidingPlayer or the search throws.
        /// </summary>
        private readonly PlayerSide mPlayer;

        private readonly int mMaxIterations;
        private readonly int mMaxDepth;
        private readonly CardDatabase mCardDatabase;
        private readonly CardStrategyHints mCardStrategyHints;
        /// <summary>
        /// Incremented with Interlocked so that the parallel tasks of one goWide search still hand
        /// out distinct node ids. Increment returns the new value, so subtracting one makes the
        /// first id 0. Ids also seed each node's rollout Random in Simulation.
        /// </summary>
        private int mIdIterator;

        /// <summary>
        /// This is used to add callers where infinite recursion may occur:
        /// e.g. dirty investigations CSH uses an MCST to determine its value,
        /// and then calls mCST.GetBestActions --> Simulation --> mCardStrategyHints.GetBestAvailableActionModelsOrNull...
        /// </summary>
        private static readonly List<CardStrategyHints> mCardStrategyHintsNotPermittedNewTrees = new List<CardStrategyHints>();

        /// <summary>
        /// Success is tested once per submitted response and then latched: once a node or a rollout
        /// is marked succeeded it stays so.
        /// </summary>
        private readonly Func<GameSession, DecisionResponse, bool> mCheckSuccess;
        /// <summary>
        /// When this returns true, GetPossibleResponsesList yields no responses, which ends a
        /// rollout and leaves an expanded node without children.
        /// </summary>
        private readonly Func<GameSession, DecisionResponse, bool> mCheckTerminal;
        /// <summary>
        /// Receives the latched success flag; Simulation keeps the highest value seen at any step
        /// of a rollout rather than the final one.
        /// </summary>
        private readonly Func<GameSession, DecisionResponse, bool, double> mCalculateValue;
        private readonly LogMode mLogMode;
        /// <summary>
        /// Called after every loop pass with the task id and iteration / mMaxIterations. Passes
        /// that land on single-child nodes step the counter back, so the same fraction can be
        /// reported more than once.
        /// </summary>
        public Action<int, float> ProgressFunc = null;

        /// <summary>
        /// The default accepts everything. It is applied to each non-Wish action unless the node is
        /// the root and RequireValidRootAction is false.
        /// </summary>
        public Func<CGameState, AvailableActionModel, List<AvailableActionModel>, bool> ValidAction = (gameState, aam, actions) => true;

        /// <summary>
        /// Filters the card combinations generated when no strategy hint answers a
        /// ChooseCardsRequest with zero or one constraint; the random pick used for several
        /// constraints does not consult it.
        /// </summary>
        public Func<CGameState, List<int>, ChooseCardsRequestReason, bool> ValidCards = (gameState, cc, reason) => true;

        /// <summary>
        /// When false, a jack-out-or-continue request offers only Continue.
        /// </summary>
        public bool AllowJackOut = true;

        /// <summary>
        /// When false, the root's own responses skip ValidAction and the strategy-hint narrowing;
        /// every deeper node still applies them.
        /// </summary>
        public bool RequireValidRootAction = true;

        /// <summary>
        /// A registered hint makes the constructor throw for any tree built with it until
        /// AllowNewTrees removes it. The list is static, so the block applies to every instance in
        /// the process. Registering the same hint twice is ignored.
        /// </summary>
        public static void PreventNewTrees(CardStrategyHints csh)
        {
            if (!mCardStrategyHintsNotPermittedNewTrees.Contains(csh))
            {
                mCardStrategyHintsNotPermittedNewTrees.Add(csh);
            }
        }

        /// <summary>
        /// Removing a hint that was never registered does nothing.
        /// </summary>
        public static void AllowNewTrees(CardStrategyHints csh)
        {
            if (mCardStrategyHintsNotPermittedNewTrees.Contains(csh))
            {
                mCardStrategyHintsNotPermittedNewTrees.Remove(csh);
            }
        }

        /// <summary>
        /// Throws before storing anything when strategyHints is currently blocked by
        /// PreventNewTrees. maxDepth is compared against node.Depth, both to stop expansion in
        /// Expand and to limit rollout length in Simulation.
        /// </summary>
        public MonteCarloSearchTree(PlayerSide player, CardDatabase db, CardStrategyHints strategyHints, int maxIterations, int maxDepth, Func<GameSession, DecisionResponse, bool> checkSuccess, Func<GameSession, DecisionResponse, bool> checkTerminal, Func<GameSession, DecisionResponse, bool, double> calculateValue, LogMode logMode)
        {
            if (mCardStrategyHintsNotPermittedNewTrees.Contains(strategyHints))
            {
                throw new Exception(" New trees are not permitted due to risk of infinite recursion");
            }

            mPlayer = player;
            mMaxIterations = maxIterations;
            mMaxDepth = maxDepth;
            mCardDatabase = db;
            mCardStrategyHints = strategyHints;
            mIdIterator = 0;
            mCheckSuccess = checkSuccess;
            mCheckTerminal = checkTerminal;
            mCalculateValue = calculateValue;
            mLogMode = logMode;
        }

        /// <summary>
        /// Runs numThreads independent searches in parallel, each on its own CreateCopy of the
        /// starting session reseeded with its task index 0..numThreads-1. Each task's engine
        /// randomness therefore differs between tasks but repeats from run to run. Roots are
        /// returned in task order, matching the numbering used by Report.
        /// </summary>
        async Task<List<MCSTNode>> PerformDistributedIterations(GameSession startingSession, int numThreads, PlayerSide searchingPlayer)
        {
            var tasks = new List<Task<MCSTNode>>();

            for (var taskIndex = 0; taskIndex < numThreads; taskIndex++)
            {
                var taskSession = startingSession.CreateCopy();
                taskSession.RandomSeed = taskIndex;
                taskSession.GameState.RandomSeed = taskSession.RandomSeed;
                taskSession.GameState.RNG = new Random(taskSession.RandomSeed);
                // In C# a for-loop variable is shared by every lambda that captures it, so the
                // index is copied into a per-iteration local; without the copy, tasks could read a
                // later value such as numThreads.
                var taskId = taskIndex;

                // Created cold and started explicitly; Task.Start schedules it on the current task
                // scheduler.
                var t = new Task<MCSTNode>(() =>
                {
                    return PerformSynchonrousIterations(taskSession, searchingPlayer, taskId);
                });
                tasks.Add(t);
                t.Start();
            }

            // Rethrows if any task faulted; reading Result afterwards does not block because every
            // task has finished.
            await Task.WhenAll(tasks.ToArray());

            return tasks.Select(t => t.Result).ToList();
        }

        /// <summary>
        /// A select, simulate and backpropagate loop on a fresh root built from currentSession with
        /// no response and no parent. It throws NotImplementedException when that root's
        /// DecidingPlayer is not searchingPlayer, so it can only search when that side is the one
        /// deciding.
        /// </summary>
        MCSTNode PerformSynchonrousIterations(GameSession currentSession, PlayerSide searchingPlayer, int taskId = 0)
        {
            // Root ids come from the same shared counter as child ids, so the roots of parallel
            // tasks are numbered distinctly as well.
            var root = new MCSTNode(Interlocked.Increment(ref mIdIterator) - 1, currentSession, null, searchingPlayer, null);

            if (root.DecidingPlayer != searchingPlayer)
            {
                throw new NotImplementedException("Can't do searches for the other player");
            }

            for (var iteration = 0; iteration < mMaxIterations; iteration++)
            {
                var selectedNode = Selection(root, searchingPlayer);

                if (selectedNode != null)
                {
                    // A pass that lands on a node with exactly one child is not counted toward
                    // mMaxIterations, because that node offers no real choice; it is still
                    // simulated and backpropagated.
                    if (selectedNode.Children.Count == 1)
                    {
                        iteration--;
                    }

                    // When Selection expanded the node, GenerateChildren has already simulated and
                    // backpropagated it once, so this is its second playout in the same pass.
                    var value = Simulation(selectedNode);
                    Backpropagation(selectedNode, value, searchingPlayer);
                }
                ProgressFunc?.Invoke(taskId, iteration / (float)mMaxIterations);
            }
            return root;
        }

        /// <summary>
        /// Concatenates the ToString of each root child and logs it at Concise level. With several
        /// tasks the message starts with "Task n explored", otherwise with "Explored", because the
        /// first letter is spliced into the format string.
        /// </summary>
        private void Report(MCSTNode root, int taskNumber = 1, int taskCount = 1)
        {
            var output = "";
            foreach (var child in root.Children)
            {
                output += child.ToString();
            }
            var task = taskCount > 1 ? $"Task {taskNumber} e" : "E";
            Log($"{task}xplored {root.TotalDescendants} nodes. Result: {output}");

        }

        /// <summary>
        /// Searches a copy of startingSession, then walks down from the chosen root, taking at each
        /// level the best child for the side deciding there. It records that path and the runner's
        /// resource changes in a RunPath. Both credit-change arguments are stored on the result,
        /// but only the runner one is also added into RunnerCreditChange. With goWide it runs
        /// several parallel searches and keeps the root whose children sit closest to the
        /// cross-task average, as measured by GetChildrenSquareDeviationFrom.
        /// </summary>
        public RunPath GetBestActions(GameSession startingSession, int simulateCorpCreditChange = 0, int simulateRunnerCreditChange = 0, bool goWide = false)
        {
            var returnVal = new RunPath(startingSession.GameState);
            returnVal.ModificationToCorpCredits = simulateCorpCreditChange;
            returnVal.ModificationToRunnerCredits = simulateRunnerCreditChange;
            var session = startingSession.CreateCopy();

            session.AutochooseAccessWhenOneChoice = false;

            PlayerSide searchingPlayer = mPlayer;

            MCSTNode bestBranch = null;

            if (goWide)
            {
                // At least five tasks: an 8-core machine gets 7 and a 4-core machine gets 5.
                var taskCount = Math.Max(5, Environment.ProcessorCount - 1);
                var rootNodes = PerformDistributedIterations(session, taskCount, searchingPlayer).GetAwaiter().GetResult();

                for (int i = 0; i < rootNodes.Count; i++)
                {
                    Report(rootNodes[i], i + 1, taskCount);
                }

                // now combine the results from the various threads, calculate the average and the deviation from the mean, then pick the one with the lowest
                var average = new List<double>();

                // Averages each child's Value by position across all roots, using the first root's
                // child count; for example, a second child valued 0.4 in one task and 0.6 in
                // another averages 0.5. This relies on every root listing the same children in the
                // same order, since their positions are matched index by index.
                for (var childIndex = 0; childIndex < rootNodes[0].Children.Count; childIndex++)
                {

                    var childAverage = 0.0;
                    foreach (var rootNode in rootNodes)
                    {
                        childAverage += rootNode.Children[childIndex].Value;
                    }

                    childAverage /= rootNodes.Count;
                    average.Add(childAverage);
                }

                // The first root is the starting candidate, and a later root replaces it only on a
                // strictly smaller deviation, so ties keep the lower task index.
                bestBranch = rootNodes[0];
                var bestD = bestBranch.GetChildrenSquareDeviationFrom(average);

                for (var nodeIndex = 1; nodeIndex < rootNodes.Count; nodeIndex++)
                {
                    var rootNode = rootNodes[nodeIndex];
                    var d = rootNode.GetChildrenSquareDeviationFrom(average);
                    if (d < bestD)
                    {
                        bestD = d;
                        bestBranch = rootNode;
                    }
                }

                Log($"Choosing Task {rootNodes.IndexOf(bestBranch)+1} based on average: [{string.Join(", ", average.Select(v => v.ToString("F2")))}]");
            }
            else
            {
                // Without goWide a single search runs on the session copy with the default task id
                // 0.
                bestBranch = PerformSynchonrousIterations(session, searchingPlayer);
                Report(bestBranch);
            }

            var node = bestBranch;

            var bestPlayString = new List<string>();
            // Ends up holding the Value of the last node appended to the path, which the final log
            // line reports.
            var bestSeenValue = 0.0;

            while (node != null && node.Children.Count > 0)
            {
                // A succeeded child decided by the searching player sorts first (-1), a succeeded
                // child decided by the opponent sorts last (1), and all others fall in between.
                // Within each group, the child with the higher value for its deciding side wins,
                // with the opponent's values negated. For example, two unsucceeded
                // searching-player children valued 0.3 and 0.7 yield the 0.7 child.
                node = node.Children
                                .OrderBy(child => 
                                {
                                    if (child.Succeeded)
                                    {
                                        return child.DecidingPlayer == searchingPlayer ? -1 : 1;
                                    }
                                    else
                                    {
                                        return 0;
                                    }
                                })
                                .ThenByDescending(child =>
                                {
                                    return child.DecidingPlayer == searchingPlayer ? child.Value : -child.Value;
                                })
                                .FirstOrDefault();
                // Only nodes that carry a response are recorded. The text is rendered against the
                // parent's session, the state in which that response was chosen.
                if (node != null && node.Response != null)
                {
                    returnVal.MCSTNodes.Add(node);
                    bestPlayString.Add("(" + node.Id + ") " + GetResponseAsString(node.Response, node.Parent.Session, node.DecidingPlayer));
                    bestSeenValue = node.Value;
                }
            }

            // The deltas compare the chosen root's state with the state at the last node on the
            // path; with an empty path the four delta fields are left unset.
            if (returnVal.MCSTNodes.Count > 0)
            {
                // Damage is measured as the growth in the summed AmountSuccessful of DamageRecords
                // in the turn history, so damage recorded before the search starts cancels out.
                var runnerDamageTaken = bestBranch.Session.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.AmountSuccessful);
                var baseRunnerClicks = bestBranch.Session.GameState.GetRemainingClicks(PlayerSide.Runner);
                var baseRunnerCredits = bestBranch.Session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
                var baseTags = bestBranch.Session.GameState.Tags;

                var mcst = returnVal.MCSTNodes;
                var finalState = mcst[mcst.Count - 1].Session;

                var totalNewRunnerDamageTaken = finalState.GameState.TurnHistory.OfType<DamageRecord>().Sum(dr => dr.AmountSuccessful);
                var newRunnerRemainingActions = finalState.GameState.GetRemainingClicks(PlayerSide.Runner);
                var newRunnerCredits = finalState.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
                var newTags = finalState.GameState.Tags;

                returnVal.Damage = totalNewRunnerDamageTaken - runnerDamageTaken;
                returnVal.RunnerClickChange = newRunnerRemainingActions - baseRunnerClicks;
                // For example, base runner credits of 5, final credits of 2 and a
                // simulateRunnerCreditChange of 1 give -2.
                returnVal.RunnerCreditChange = newRunnerCredits - baseRunnerCredits + simulateRunnerCreditChange;
                returnVal.TagChange = newTags - baseTags;
            }



            Log($"Full best path ({returnVal.Damage} damage, {returnVal.RunnerClickChange} runner click change, {returnVal.RunnerCreditChange} runner credit change, {returnVal.TagChange} tag change): " + String.Join(" > ", bestPlayString) + ": " + bestSeenValue.ToString("F2"));

            // The tree is printed at Moderate or higher, with the nodes of the chosen path
            // highlighted.
            if (mLogMode >= LogMode.Moderate)
            {
                PrintTree(bestBranch, returnVal.MCSTNodes);
            }
            return returnVal;
        }

        /// <summary>
        /// Recursively draws the tree with box-drawing branches: the last sibling gets └─ and a
        /// blank continuation indent, the others get ├─ and a bar. Nodes on the highlighted path
        /// are marked with '*' instead of '-'.
        /// </summary>
        private void PrintTree(MCSTNode node, List<MCSTNode> highlightedNodes = null, string indent = "", bool isLast = true)
        {
            if (highlightedNodes == null)
            {
                highlightedNodes = new List<MCSTNode>();
            }

            string root = indent;
            if (isLast)
            {
                root += "└─";
                indent += "  ";
            }
            else
            {
                root += "├─";
                indent += "| ";
            }

            var coalesced = new List<MCSTNode>() { node };

            // Collapses a chain of single-child nodes reached by passing priority into one line
            // listing their ids, deciding-side initials and values. The trailing '!' reflects only
            // the first node's Succeeded flag.
            while (node.Children.Count == 1 && node.Response is AvailableActionsResponse ar && ar.ChosenAction.Type == PlayerActionType.PassPriority)
            {
                node = node.Children[0];
                coalesced.Add(node);
            }

            // Tested on the last node of a collapsed chain, which is also the node whose children
            // are drawn next.
            var highlighted = highlightedNodes.Contains(node) ? "*" : "-";
            if (coalesced.Count > 1)
            {
                Log(root + highlighted + "[" + String.Join(", ", coalesced.Select(n => n.Id)) + " (" + String.Join(", ", coalesced.Select(n => n.DecidingPlayer.ToString()[0])) + ") Pass Priority " + String.Join(", ", coalesced.Select(n => n.Value.ToString("F2"))) + " " + ((coalesced[0].Succeeded) ? "!" : "") + "]", LogMode.Concise);
            }
            else
            {
                Log(root + highlighted + node.ToString());
            }

            // Below Verbose, only the root's children and the children of highlighted nodes are
            // drawn, so the printout follows the chosen path and its immediate alternatives.
            if (mLogMode > LogMode.Moderate || node.Parent == null || highlightedNodes.Contains(node))
            {
                for (int i = 0; i < node.Children.Count; i++)
                {
                    PrintTree(node.Children[i], highlightedNodes, indent, i == node.Children.Count - 1);
                }
            }
        }

        private void Log(string message, LogMode minimumLogMode = LogMode.Concise)
        {
            if (mLogMode >= minimumLogMode)
            {
                Utilities.Log("MCST: " + message);
            }
        }

        /// <summary>
        /// Builds one child per distinct response available at node, each with its own session copy
        /// after that response has been submitted, then simulates the node itself and
        /// backpropagates. The terminal check is skipped at the root, so the root is expanded even
        /// if mCheckTerminal already holds there.
        /// </summary>
        private void GenerateChildren(MCSTNode node, PlayerSide searchingPlayer)
        {
            bool requireValidAction = RequireValidRootAction || node.Parent != null;
            List<DecisionResponse> possibleResponses = GetPossibleResponsesList(node.Session, node.Response, node.Parent != null, requireValidAction);
            List<DecisionResponse> interestingNextResponses = new List<DecisionResponse>();

            foreach (var pr in possibleResponses)
            {
                // Restrict this to only the optimal play for cards with the same name (as we don't have card Ids in the CAM), or else we'll end up checking many permuations of plays of the same card


                var containsBetterPlay = false;

                // For two plays of an event or operation with the same title, the existing
                // choice's Card1Id is swapped to the candidate's, compared with AreEqual and then
                // restored. The pair thus counts as a duplicate when the plays differ only in
                // which copy is played: with copies 12 and 15 and otherwise equal models, only the
                // id-12 play is kept.
                if (pr is AvailableActionsResponse ar2 && ar2.ChosenAction.Type == PlayerActionType.PlayEventOrOp)
                {
                    // have we already added another event/operation from this state that has the same name?
                    var cardName = node.Session.GameState.GetInstanceFromId(ar2.ChosenAction.Card1Id).Info.Title;

                    foreach (var existingChoice in interestingNextResponses.Where(pr => pr is AvailableActionsResponse par && par.ChosenAction.Type == PlayerActionType.PlayEventOrOp && node.Session.GameState.GetInstanceFromId(par.ChosenAction.Card1Id).Info.Title == cardName))
                    {
                        // if the choices only differ by card Id and that provides the same outcome, skip this new choice
                        var par = existingChoice as AvailableActionsResponse;
                        var originalId = par.ChosenAction.Card1Id;
                        par.ChosenAction.Card1Id = ar2.ChosenAction.Card1Id;
                        containsBetterPlay = AvailableActionModel.AreEqual(par.ChosenAction, ar2.ChosenAction);
                        // Restoring the id matters because the existing response is already queued
                        // to become a child and must still name its own card.
                        par.ChosenAction.Card1Id = originalId;

                        if (containsBetterPlay)
                        {
                            break;
                        }
                    }
                }

                if (!containsBetterPlay)
                {
                    interestingNextResponses.Add(pr);
                }

            }


            foreach (var pr in interestingNextResponses)
            {
                // The deciding side is read from the parent's pending request before the response
                // is submitted, since that side is the one making this choice.
                var prDecidingPlayer = node.Session.GetCurrentRequest().DecidingPlayer;
                // alwaysCopy is true, so each child gets a fresh session and the parent's session
                // stays at its pre-choice state for the siblings and for the simulation below.
                var prNextSession = SubmitResponse(node.Session, pr, true);

                var child = new MCSTNode(Interlocked.Increment(ref mIdIterator) - 1, prNextSession, pr, prDecidingPlayer, node);
                node.Children.Add(child);
            }

            // Expansion counts as a visit: the node is played out and backpropagated at once.
            var value = Simulation(node);
            Backpropagation(node, value, searchingPlayer);
        }

        /// Expand function will determine all the possible nodes to be placed in the
        /// node selected during Selection. If a terminal-node is selected, then the node
        /// itself will be returned and will be simulated for win/lose.
        private MCSTNode Expand(MCSTNode node, PlayerSide searchingPlayer)
        {
            // A node already marked succeeded by Backpropagation keeps that mark; otherwise the
            // test runs on the node's own session and response.
            if (!node.Succeeded)
            {
                node.Succeeded = mCheckSuccess(node.Session, node.Response);
            }

            // Nodes at mMaxDepth are returned unexpanded and stay leaves. Once the caller's
            // backpropagation has raised their Visits, later Selection passes return them as dead
            // ends.
            if (node.Depth >= mMaxDepth)
            {
                Log("Node " + node.Id + " is at max depth", LogMode.Moderate);
                return node;
            }

            GenerateChildren(node, searchingPlayer);

            if (node.Children.Count > 0)
            {
                Log("Expanded node " + node.Id + " -> " + node.Children.Count + ((node.Children.Count == 1) ? " child" : " children") + " (" + string.Join(",", node.Children) + ")", LogMode.Verbose);
            }

            foreach (var child in node.Children)
            {
                Log(" (" + child.Id + ") " + child.Address + " " + GetResponseAsString(child.Response, node.Session, node.DecidingPlayer), LogMode.Verbose);
            }

            return node;
        }

        /// <summary>
        /// Descends from the root, choosing at each level the child with the smallest Visits /
        /// (TotalDescendants + 1) and, among equal ratios, the highest Value; the ordering is
        /// descending by ratio and ascending by value, and the last element is taken. A childless
        /// node that was never visited is expanded and returned. A childless node that was already
        /// visited ends the walk and is returned as is, to be simulated again.
        /// </summary>
        private MCSTNode Selection(MCSTNode node, PlayerSide searchingPlayer)
        {
            // if no children, expand
            if (node.Children.Count == 0 && node.Visits < 1)
            {
                return Expand(node, searchingPlayer);
            }

            while (node.Children.Count > 0)
            {
                node = node.Children
                                .OrderByDescending(child => (child.Visits / (child.TotalDescendants + 1)))
                                .ThenBy(child => child.Value)
                                .LastOrDefault();

                // if the selected node has no children, expand it and then return
                if (node.Children.Count == 0 && node.Visits < 1)
                {
                    return Expand(node, searchingPlayer);
                }
            }

            // no more children, dead end
            return node;
        }

        /// <summary>
        /// Renders a response for logs, prefixed with the first letter of the deciding side's name
        /// in brackets. session must be the one in which the response was chosen, because simple
        /// options and card titles are looked up there.
        /// </summary>
        public static string GetResponseAsString(DecisionResponse resp, GameSession session, PlayerSide decidingPlayer)
        {
            if (resp == null)
            {
                return "null";
            }

            string str = "(" + decidingPlayer.ToString()[0] + ") ";
            var request = session.GetCurrentRequest();

            if (resp is AvailableActionsResponse ar)
            {
                str += ar.ChosenAction.GetAvailableActionString(session.GameState);
            }
            else if (resp is SelectSimpleOptionResponse so && request is SelectSimpleOptionRequest sor)
            {
                // Shows only the first chosen option. When the pending request is not a
                // simple-option request, this branch is skipped and the generic ToString at the
                // end is used.
                str += sor.Options[so.ChosenIndices[0]];
            }
            else if (resp is ChooseCardsResponse cc)
            {
                var cardsList = cc.ChosenCards.Select(cc => session.GameState.GetInstanceFromId(cc).Info.Title).ToList();

                str += $"Choose " + string.Join(" & ", cardsList);
            }
            else if (resp is JackOutOrContinueDecisionResponse jc)
            {
                str += jc.Choice.ToString();
            }
            else if (resp is SelectSubroutinesResponse ss)
            {
                if (ss.ChosenIndices.Count == 1)
                {
                    str += "Choose subroutine " + ss.ChosenIndices[0];
                }
                else
                {
                    str += "Choose subroutines: " + String.Join(", ", ss.ChosenIndices);
                }
            }
            else if (resp is SelectCreditSourcesResponse sc)
            {
                // The cast to object gives both arms of the conditional a common type, so a card
                // instance (through its ToString) and a source-type name can share one expression.
                str += "Use " + string.Join(", ", sc.ChosenSources.Select(s => s.Amount.ToString() + " credits from " + ((s.Type == CreditSourceType.Card) ? (object)session.GameState.GetInstanceFromId(s.CardId) : s.Type.ToString())));
            }
            else
            {
                str += resp.ToString();
            }

            return str;
        }

        /// <summary>
        /// Helper method to prevent the need for session.SubmitResponse at every time, while simoultaneously copying the state always for MCST.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="resp"></param>
        /// <param name="alwaysCopy"></param> If false (default value), MCST does not clone state after the first iteration. If true, MCST clones state every time a response is submitted
        /// <returns></returns>
        private GameSession SubmitResponse(GameSession session, DecisionResponse resp, bool alwaysCopy = false)
        {
            // Without alwaysCopy, the given session is advanced in place. Callers must use the
            // returned session, because a strategy-hint override may return a different one.
            if (alwaysCopy)
            {
                session = session.CreateCopy();
            }

            // A hint override for this response takes over submission entirely, and its result
            // becomes the next session.
            var responseOverride = mCardStrategyHints.GetFirstSessionResponseOverrideOrNull(session, resp);
            if (responseOverride != null)
            {
                return responseOverride(session, resp);
            }
            else
            {
                session.SubmitResponse(resp);
            }

            return session;
        }

        /// Function that handles a playout of a particular node. The propagated value
        /// by the playout will be used in the backpropagation function to adjust the
        /// node's and all ancestors W an N value
        private double Simulation(MCSTNode node)
        {
            // The rollout steps are submitted to this session, not to node.Session.
            var session = node.Session.CreateCopy();
            // Seeding with the node id makes the sequence of indices drawn here repeat for every
            // playout from the same node.
            var rollouts = new Random(node.Id);
            bool wasSuccessful = node.Succeeded;
            // The starting value is the node's own, and each step can only raise it, so the
            // playout returns the best value reached along the way: values 0.2, 0.5 and 0.1 along
            // a rollout give 0.5.
            double value = mCalculateValue(session, node.Response, wasSuccessful);
            // only for logging
            var withLogging = mLogMode >= LogMode.Moderate;
            var endNodePlayString = ". Root";
            if (node.Parent != null)
            {
                if (withLogging)
                {
                    endNodePlayString = node.Address + " " + GetResponseAsString(node.Response, node.Parent.Session, node.DecidingPlayer);
                }
            }
            // At the root the terminal check is skipped and, when RequireValidRootAction is false,
            // action filtering is skipped too; deeper nodes get both.
            var includeCardTargetChecks = node.Parent != null;
            var requireValidAction = RequireValidRootAction || node.Parent != null;

            var responses = GetPossibleResponsesList(session, node.Response, includeCardTargetChecks, requireValidAction);

            // Runs at most mMaxDepth - node.Depth random steps; a maximum depth of 10 and a node
            // depth of 7 allow 3. The loop stops early once no responses remain, for example after
            // a terminal check or when no request is pending.
            for (var depth = 0; depth < mMaxDepth - node.Depth && responses.Count > 0; depth++)
            {
                var response = responses[rollouts.Next(0, responses.Count)];
                if (withLogging)
                {
                    endNodePlayString += " > " + GetResponseAsString(response, session, session.GetCurrentRequest().DecidingPlayer);
                }
                session = SubmitResponse(session, response);
                // Once a rollout step succeeds, later steps keep the flag even if the state moves
                // on.
                if (!wasSuccessful)
                {
                    wasSuccessful = mCheckSuccess(session, response);
                }
                double newValue = mCalculateValue(session, response, wasSuccessful);
                if (newValue > value)
                {
                    value = newValue;
                }

                // Later steps always apply the terminal check and, through the default argument,
                // ValidAction filtering and hint narrowing.
                responses = GetPossibleResponsesList(session, response, true);
            }

            if (withLogging)
            {
                Log($"#{node.Id} (Runner credits: {node.Session.GameState.RunnerCredits}) (visited {node.Visits + 1}x, {node.TotalDescendants} descendants) {endNodePlayString}: {value} [Succeeded={wasSuccessful}]", LogMode.Verbose);
            }

            return value;
        }

        /// Function for backpropagation that updates the visits, value and total value
        /// of the node and all its ancestors until the root node is hit, and marks
        /// nodes as succeeded when their children lead to a success.
        private static void Backpropagation(MCSTNode node, double value, PlayerSide searchingPlayer)
        {
            // Walks from the simulated node up to the root. Every ancestor's Value is overwritten
            // with this playout's value.
            for (; node != null; node = node.Parent)
            {
                // update visits to the node
                node.Visits += 1;

                node.Value = value;

                // Nodes where the searching player decides, or that have a single child, are
                // scored as max nodes. Their TotalValue keeps the larger of its old amount and the
                // best of this value and the children's Values, times Visits: with Visits 4, value
                // 0.3, best child 0.5 and old TotalValue 1.5, the result is max(1.5, 2.0) = 2.0.
                // Other nodes simply add the value to TotalValue.
                if (node.DecidingPlayer == searchingPlayer || node.Children.Count == 1)
                {
                    double maxChildValue = Double.NegativeInfinity;

                    if (node.Children.Count > 0)
                    {
                        maxChildValue = node.Children.Select(c => c.Value).Max();
                    }

                    node.TotalValue = Math.Max(node.TotalValue, Math.Max(value, maxChildValue) * node.Visits);
                }
                else
                {
                    // score update for min node
                    node.TotalValue += value;
                }

                // Success rises to a parent when a child succeeded and either the children are the
                // searching player's choices, so one winning option suffices, or every child
                // succeeded, so the opponent cannot avoid it. Only the first child's deciding side
                // is checked, because all siblings are created from the same pending request.
                if (node.Children.Any(n => n.Succeeded))
                {
                    // backpropagate this since it was a winning move
                    if (node.Children[0].DecidingPlayer == searchingPlayer || node.Children.All(n => n.Succeeded))
                    {
                        node.Succeeded = true;
                    }
                }
            }
        }

        // Returns all the possible decisions/moves provided the action list and gamestate
        private List<DecisionResponse> GetPossibleResponsesList(GameSession session, DecisionResponse decision, bool useCheckFunction, bool requireValidActions = true)
        {
            var result = new List<DecisionResponse>();

            // With useCheckFunction, a terminal state yields an empty list, which ends rollouts
            // and leaves nodes childless.
            if (useCheckFunction)
            {
                if (mCheckTerminal(session, decision))
                {
                    return result;
                }
            }

            var currentRequest = session.GetCurrentRequest();

            // No pending request also means no moves.
            if (currentRequest == null)
            {
                return result;
            }


            if (currentRequest is AvailableActionsRequest aar)
            {
                var validActions = new List<AvailableActionModel>();
                // Wish actions are never offered to the search.
                foreach (var action in aar.Actions.Where(aa => aa.Type != PlayerActionType.Wish).ToList())
                {
                    if (!requireValidActions || ValidAction(session.GameState, action, aar.Actions))
                    {
                        validActions.Add(action);
                    }
                }

                // Narrowing by strategy hints runs only when filtering is required and at least
                // one action survived, and only when the top of the timing engine's state stack is
                // an ExecutionContext. A non-null hint result replaces the whole list.
                if (requireValidActions && validActions.Count > 0)
                {
                    // try to restrict the valid actions more with card strategy hints
                    var stack = session.TimingEngine.DEBUG_GetStateStack();
                    // An empty state stack while actions are offered is treated as an error and
                    // stops the search.
                    if (stack.Count < 1)
                    {
                        throw new Exception("State stack is empty");
                    }

                    var currentState = stack[stack.Count - 1];

                    if (currentState is ExecutionContext executionContext)
                    {
                        AbilityInvocationData abilityInvocationData = executionContext.AbilityActivation?.Data;
                        var hintData = new AvailableActionsForAbilityHintData(session.GameState, CardStrategyHints.GenerateAvailableActionTuplesForState(session.GameState, validActions), abilityInvocationData);

                        var bestResponse = mCardStrategyHints.GetBestAvailableActionModelsOrNull(hintData, CardStrategyHints.For.ResolvingAbilityAction);

                        if (bestResponse != null)
                        {
                            validActions = bestResponse;
                        }
                    }
                }

                foreach (var availableAction in validActions)
                {
                    result.Add(new AvailableActionsResponse() { ChosenAction = availableAction });
                }
            }

            if (currentRequest is SelectSimpleOptionRequest ssor)
            {
                for (var index = 0; index < ssor.Options.Count; index++)
                {
                    if (ssor.EnabledOptions[index])
                    {
                        result.Add(new SelectSimpleOptionResponse() { ChosenIndices = new() { index } });
                    }
                }
            }

            if (currentRequest is ChooseCardsRequest ccr)
            {
                // we can support one numeric constraint
                ChooseCardsResponse response = null;

                // test card strategy hint override:
                var stack = session.TimingEngine.DEBUG_GetStateStack();

                // With an empty state stack the hint is not consulted and generation falls through
                // to the combination paths.
                if (stack.Count > 0)
                {
                    var currentState = stack[stack.Count - 1];
                    response = mCardStrategyHints.GetBestChooseCardsResponseOrNull(session.GameState, currentState, ccr);
                }

                // A hint answer is the only response offered.
                if (response != null)
                {
                    result.Add(response);
                }
                else
                {
                    // Unconstrained picks enumerate every subset of the offered ids whose size
                    // lies between MinToChoose and MaxToChoose, then filter them with ValidCards.
                    // With exactly one constraint, WeightAlgorithms.MinimalCombinations supplies
                    // the candidates for its sum range instead.
                    if (ccr.Constraints == null || ccr.Constraints.Count == 0)
                    {
                        foreach (var combination in GenerateCombinations(ccr.OptionIds, ccr.MinToChoose, ccr.MaxToChoose))
                        {
                            if (ValidCards(session.GameState, combination, ccr.Reason))
                            {
                                result.Add(new ChooseCardsResponse() { ChosenCards = combination });
                            }
                        }
                    }
                    else if (ccr.Constraints != null && ccr.Constraints.Count == 1)
                    {
                        // there is a constraint for the sum value
                        foreach (var combination in WeightAlgorithms.MinimalCombinations(ccr.Constraints[0].MinimumSum, ccr.Constraints[0].MaximumSum, ccr.OptionIds, ccr.Constraints[0].Weights))
                        {
                            if (ValidCards(session.GameState, combination, ccr.Reason))
                            {
                                result.Add(new ChooseCardsResponse() { ChosenCards = combination });
                            }
                        }
                    }
                    else
                    {
                        // generate a random combination by using randomness
                        var minSum = ccr.Constraints[0].MinimumSum;
                        // Only the first constraint is honoured here, and each call produces at
                        // most one random selection.
                        var maxSum = ccr.Constraints[0].MaximumSum;
                        var currentSum = 0;
                        var remainingIndices = Enumerable.Range(0, ccr.Constraints[0].Weights.Count).ToList();
                        var combination = new ChooseCardsResponse() { ChosenCards = new() };
                        // Draws random options without replacement and skips any that would push
                        // the sum past the maximum. For example, with minimum 3, maximum 4 and
                        // weights 2, 3, 2, drawing 2 and then 3 skips the 3 and keeps waiting for
                        // the last 2. When the options run out below the minimum, no response is
                        // added.
                        while (currentSum < minSum && remainingIndices.Count > 0)
                        {
                            var randomIndex = remainingIndices.RandomEntry();
                            remainingIndices.Remove(randomIndex);
                            var optionValue = ccr.Constraints[0].Weights[randomIndex];
                            if (currentSum + optionValue <= maxSum)
                            {
                                currentSum += optionValue;
                                combination.ChosenCards.Add(ccr.OptionIds[randomIndex]);
                            }
                        }
                        if (currentSum >= minSum)
                        {
                            result.Add(combination);
                        }

                    }
                }
            }

            if (currentRequest is JackOutOrContinueDecisionRequest jor)
            {
                // Continue is always offered, and jack-out only when allowed; with both offered,
                // jack-out comes first in the list.
                if (AllowJackOut)
                {
                    result.Add(new JackOutOrContinueDecisionResponse() { Choice = JackOutDecision.JackOut });
                }
                result.Add(new JackOutOrContinueDecisionResponse() { Choice = JackOutDecision.Continue });
            }

            if (currentRequest is NumericDecisionRequest ndr)
            {
                // iterate through the entire range of choices
                for (var number = ndr.Minimum; number <= ndr.Maximum; number++)
                {
                    // Both bounds are inclusive: Minimum 0 and Maximum 3 give four responses.
                    result.Add(new NumericDecisionResponse() { Value = number });
                }
            }

            if (currentRequest is SelectServerRequest ssr)
            {
                // iterate through the entire range of choices
                foreach (var choice in ssr.OptionIds)
                {
                    result.Add(new SelectServerResponse() { Choice = choice });
                }
            }

            if (currentRequest is ChooseNextAccessRequest cnar)
            {
                // Access order is not branched on. One random access type, plus one random known
                // id for KnownCard, gives a single response; KnownCardId stays -1 for the other
                // types.
                var choiceType = cnar.AvailableTypes.RandomEntry();
                var knownCardId = -1;
                if (choiceType == NextAccessChoiceType.KnownCard)
                {
                    knownCardId = cnar.KnownCardIds.RandomEntry();
                }
                result.Add(new ChooseNextAccessResponse() { ChoiceType = choiceType, KnownCardId = knownCardId });
            }

            if (currentRequest is SelectCreditSourcesRequest scsr)
            {
                // Credit payment is fixed to the single choice returned by
                // CardStrategyHints.GetBestSelectCreditSourcesResponse.
                result.Add(CardStrategyHints.GetBestSelectCreditSourcesResponse(session.GameState, scsr));
            }

            if (currentRequest is SelectSubroutinesRequest ssreq)
            {
                if (currentRequest.DecidingPlayer == PlayerSide.Runner)
                {
                    var maxBreakSet = new List<int>();
                    if (ssreq.MaxBreakSet != null)
                    {
                        maxBreakSet = ssreq.MaxBreakSet.ToList();
                    }

                    // Single() requires the request to cover exactly one card; any other count
                    // throws.
                    var notBreakable = ssreq.OptionsPerCard.Single().Except(maxBreakSet).ToList();

                    var optionsList = ssreq.OptionsPerCard.Single().ToList();

                    // Caps breaks at every sub outside MaxBreakSet plus MaxBreaksFromSet from
                    // inside it, and never above Maximum. For example, with four options,
                    // MaxBreakSet {2,3}, MaxBreaksFromSet 1 and Maximum 4, two subs lie outside
                    // the set, so the cap is min(2 + 1, 4) = 3.
                    var adjustedMaximum = Math.Min(notBreakable.Count + ssreq.MaxBreaksFromSet, ssreq.Maximum);

                    // first, get the card strategy override
                    var cardInstance = session.GameState.GetInstanceFromId(ssreq.Cards.Single());

                    // A non-null priority list yields at most one response: the preferred subs in
                    // priority order, skipping ones not offered and duplicates, until
                    // adjustedMaximum is reached. That response is dropped if it falls short of
                    // Minimum or fails IsSatisfiedBy.
                    var priority = mCardStrategyHints.GetBestSubBreakPrioritisation(session.GameState, cardInstance, optionsList);

                    if (priority != null)
                    {
                        // take as many of the prioritised breaks as we can until we hit Maximum
                        var subTargetsToBreak = new List<int>();

                        foreach (var pref in priority)
                        {
                            if (optionsList.Contains(pref) && !subTargetsToBreak.Contains(pref) && subTargetsToBreak.Count < adjustedMaximum)
                            {
                                subTargetsToBreak.Add(pref);
                            }
                        }

                        if (subTargetsToBreak.Count >= ssreq.Minimum)
                        {
                            var response = SelectSubroutinesResponse.FromRequestAndSubList(ssreq, subTargetsToBreak);

                            if (ssreq.IsSatisfiedBy(response, session))
                            {
                                result.Add(response);
                            }
                        }
                    }
                    else
                    {
                        // just get all the combinations
                        // this will omit any we don't plan on breaking
                        var combinations = GenerateCombinations(optionsList, ssreq.Minimum, adjustedMaximum);

                        // Every subset with a size from Minimum to adjustedMaximum is tried, and
                        // IsSatisfiedBy discards those that break the request's own rules.
                        foreach (var combination in combinations)
                        {
                            var response = SelectSubroutinesResponse.FromRequestAndSubList(ssreq, combination);
                            if (ssreq.IsSatisfiedBy(response, session))
                            {
                                result.Add(response);
                            }
                        }
                    }
                }
                else
                {
                    // Using card strategy hints is more important for mandatory subroutine resolution than breaking
                    var stack = session.TimingEngine.DEBUG_GetStateStack();

                    // The non-Runner branch offers only the hint's subroutine choice, and only
                    // when the state stack is non-empty and that response satisfies the request.
                    if (stack.Count > 0)
                    {
                        var currentState = stack[stack.Count - 1];
                        var response = mCardStrategyHints.GetBestSubroutineToResolve(session.GameState, currentState, ssreq);

                        if (ssreq.IsSatisfiedBy(response, session))
                        {
                            result.Add(response);
                        }
                    }
                }
            }

            if (currentRequest is SelectCardNameRequest scnr)
            {
                // One random title is picked among the distinct supported card titles that match
                // the type restriction (None means any type) and are not prohibited; naming is not
                // branched on.
                var allCardNames = mCardDatabase.GetSupportedCards()
                                                .Where(ci => scnr.CardTypeRestriction == CardType.None || scnr.CardTypeRestriction == ci.Type)
                                                .Where(ci => scnr.ProhibitedCardNames == null || !scnr.ProhibitedCardNames.Contains(ci.Title))
                                                .Select(ci => ci.Title)
                                                .Distinct()
                                                .ToList();

                result.Add(new SelectCardNameResponse() { Name = allCardNames.RandomEntry() });
            }

            return result;
        }

        /// <summary>
        /// Returns every subset of inputList with a size from minToChoose to maxToChoose, smaller
        /// sizes first and elements kept in input order. For example, [4, 7, 9] with sizes 1..2
        /// gives [4], [7], [9], [4,7], [4,9], [7,9]. A minimum of 0 includes the empty selection, a
        /// minimum above the maximum gives an empty list, and sizes above inputList.Count add
        /// nothing.
        /// </summary>
        private static List<List<int>> GenerateCombinations(List<int> inputList, int minToChoose, int maxToChoose)
        {
            List<List<int>> result = new List<List<int>>();
            List<int> currentCombination = new List<int>();

            for (int chooseCount = minToChoose; chooseCount <= maxToChoose; chooseCount++)
            {
                GenerateCombinationsHelper(inputList, chooseCount, 0, currentCombination, result);
            }

            return result;
        }

        /// <summary>
        /// Backtracking: extends currentCombination with each element from startIndex onwards,
        /// recurses for one fewer pick starting after that element, then removes it again. A
        /// finished combination is added as a new list because currentCombination is reused
        /// throughout the whole search.
        /// </summary>
        private static void GenerateCombinationsHelper(List<int> inputList, int chooseCount, int startIndex, List<int> currentCombination, List<List<int>> result)
        {
            if (chooseCount == 0)
            {
                result.Add(new List<int>(currentCombination));
                return;
            }

            for (int i = startIndex; i < inputList.Count; i++)
            {
                currentCombination.Add(inputList[i]);
                GenerateCombinationsHelper(inputList, chooseCount - 1, i + 1, currentCombination, result);
                currentCombination.RemoveAt(currentCombination.Count - 1);
            }
        }
    }
}
