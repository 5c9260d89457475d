/*
 * Runs the AI's card-specific advice. Hint functions are registered per purpose (a `For` value).
 * Each query runs every function for one purpose and either picks the top result by primary, then
 * secondary, then tertiary score, or expects at most one result. The constructor sets the player
 * side from the strategy's type, hands this object to `CardStrategyConnector.Setup`, and registers
 * the gateway and elevation hints. Runner install planning walks a card priority queue while
 * tracking memory and credits. The public cache fields hold state that other code reads and writes
 * between decisions.
 */
using Netrunner.Engine;
using Netrunner.Protocol;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        private readonly CardDatabase mCardDatabase;
        private readonly AiKnowledgeStream mAiKnowledgeStream;
        private readonly StrategyStateCache mStrategyStateCache;
        private readonly Action<int, float> mProgressFunc;

        public CardDatabase GetCardDatabase() {
            return mCardDatabase;
        }

        /// <summary>
        /// Set only when the strategy is a `CorpStrategy` or `RunnerStrategy`; any other strategy
        /// leaves the enum's default value.
        /// </summary>
        private readonly PlayerSide mPlayerSide;

        /// <summary>
        /// `Enum.GetValues` returns the values sorted by their underlying number, so the list
        /// follows that order rather than name order.
        /// </summary>
        public static List<For> GetAllPurposes() {
            return Enum.GetValues(typeof(For)).Cast<For>().ToList();
        }

        /// <summary>
        /// Functions are kept in registration order, and a purpose with no registered function has
        /// no key at all.
        /// </summary>
        private readonly Dictionary<For, List<Func<CardStrategyHintData, List<HintResult>>>> mHintFunctionLists;

        public DecisionResponse CorpLastResponse;
        public DecisionResponse RunnerLastResponse;

        public Dictionary<string, double> CorpCachedProtectionScores = new Dictionary<string, double>();

        /// <summary>
        /// Both possible keys are present from the start, so indexing with true or false never
        /// throws even before a server has been cached.
        /// </summary>
        public Dictionary<bool, Server> CorpCachedServerToProtect = new Dictionary<bool, Server>() { { true, null }, { false, null } };
        /// <summary>
        /// `GetGripPriorities` uses this list when its caller passes null, so whatever is stored
        /// here goes to the front of the grip order.
        /// </summary>
        public List<CardInstance> RunnerCachedCardsInHandWorthKeeping = new List<CardInstance>();


        public Dictionary<int, RunPath> RunnerPathCache = new Dictionary<int, RunPath>();
        public List<int> ExpiredRunnerPathCaches = new List<int>();

        public Dictionary<Server, StrategyServerCache> ServerList = new Dictionary<Server, StrategyServerCache>();

        public RunPlanning RunPlanning = new RunPlanning();
        private List<(CardInstance, CardInstance)> mCheckingCompatibility = new List<(CardInstance, CardInstance)>();

        /// <summary>
        /// `mHintFunctionLists` must be created before the two `Add...Hints` calls, because
        /// registration writes into it. `Setup` receives this object before the knowledge stream,
        /// state cache and progress callback are assigned.
        /// </summary>
        public CardStrategyHints(CardDatabase db, IStrategy strategy, AiKnowledgeStream knowledgeStream, StrategyStateCache strategyStateCache, Action<int, float> onAiProgress = null) {
            mCardDatabase = db;
            if (strategy is CorpStrategy) {
                mPlayerSide = PlayerSide.Corporation;
            } else if (strategy is RunnerStrategy) {
                mPlayerSide = PlayerSide.Runner;
            }
            CardStrategyConnector.Setup(this, strategy);
            mAiKnowledgeStream = knowledgeStream;
            mStrategyStateCache = strategyStateCache;
            mProgressFunc = onAiProgress;
            mHintFunctionLists = new Dictionary<For, List<Func<CardStrategyHintData, List<HintResult>>>>();

            AddSystemGatewayHints();
            AddElevationHints();
        }

        /// <summary>
        /// Each call builds a new hint bound to this object; nothing here stores it.
        /// </summary>
        private CardStrategyHint AddCardStrategyHint(string cardName) {
            return new CardStrategyHint(this, cardName);
        }

        /// <summary>
        /// Duplicates are not checked. A function registered twice runs twice, and its results are
        /// counted twice in every query for that purpose.
        /// </summary>
        public void AddHintFunction(For forPurpose, Func<CardStrategyHintData,List<HintResult>> hintFunction)
        {
            // If not exists, make it
            if (!mHintFunctionLists.ContainsKey(forPurpose)) {
                mHintFunctionLists[forPurpose] = new List<Func<CardStrategyHintData, List<HintResult>>>();
            }
            // Add it
            mHintFunctionLists[forPurpose].Add(hintFunction);
        }

        /// <summary>
        /// Concatenates the results of each function for the purpose, in registration order. An
        /// unknown purpose yields an empty list. Each function must return a non-null list, since
        /// `AddRange` throws on null.
        /// </summary>
        private List<HintResult> GetHintResults(CardStrategyHintData cardStrategyHintData, For forPurpose)
        {
            var hintResults = new List<HintResult>();
            if (mHintFunctionLists.TryGetValue(forPurpose, out var funcs))
            {
                foreach (var func in funcs)
                {
                    hintResults.AddRange(func(cardStrategyHintData));
                }
            }
            return hintResults;
        }

        /// <summary>
        /// Takes the first result in registration order without looking at scores; the override it
        /// carries may itself be null.
        /// </summary>
        public Func<GameSession, DecisionResponse, GameSession> GetFirstSessionResponseOverrideOrNull(GameSession session, DecisionResponse response) {
            var sessionResponseHintData = new SessionResponseHintData(session, response);
            var foundAnyResults = GetHintResults(sessionResponseHintData, For.OverrideMCTSResponseSession);
            if (foundAnyResults.Count == 0) {
                return null;
            }
            return foundAnyResults.First().SessionResponseOverride;
        }

        public HintResult GetBestAvailableActionModelsHintResultOrNull(AvailableActionsHintData availableActionsHintData, For forPurpose) {
            var foundAnyResults = GetHintResults(availableActionsHintData, forPurpose);
            if (foundAnyResults.Count == 0) {
                return null;
            }

            // This overwrites the caller's `ForPurposes`, so the exclusion hints queried next see
            // only the purpose being decided. The caller's data object stays changed after the
            // call.
            availableActionsHintData.ForPurposes = new List<For>() { forPurpose };
            var excludedActions = new List<AvailableActionModel>();
            var exclusionResults = GetHintResults(availableActionsHintData, For.Exclude);
            foreach (var exclusionResult in exclusionResults) {
                if (exclusionResult.AvailableActionModels != null) {
                    excludedActions.AddRange(exclusionResult.AvailableActionModels);
                }
            }
            // Results are ordered by primary, then secondary, then tertiary score, and any result
            // whose actions are all excluded is dropped. A result with an empty action list is
            // also dropped because Any returns false. The best result keeps only its actions that
            // are not excluded.
            var sortedResults = foundAnyResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                .ThenByDescending(adviceResult => adviceResult.TertiaryScore)
                .Where(hr => hr.AvailableActionModels.Any(aam => !excludedActions.Contains(aam)));
            // Null when no result has any action left after exclusion.
            var bestResult = sortedResults.FirstOrDefault();
            if (bestResult != null) {
                // This mutates the chosen `HintResult` in place. For example, with actions [A, B]
                // and B excluded, the result now holds only [A].
                bestResult.AvailableActionModels = bestResult.AvailableActionModels.Where(aam => !excludedActions.Contains(aam)).ToList();
            }
            return bestResult;
        }

        public List<AvailableActionModel> GetBestAvailableActionModelsOrNull(AvailableActionsHintData availableActionsHintData, For forPurpose)
        {
            // A null best result propagates as null.
            return GetBestAvailableActionModelsHintResultOrNull(availableActionsHintData, forPurpose)?.AvailableActionModels;
        }
        public AvailableActionModel GetBestAvailableActionModelOrNull(AvailableActionsHintData availableActionsHintData, For forPurpose)
        {
            var result = GetBestAvailableActionModelsOrNull(availableActionsHintData, forPurpose);
            // An empty action list also yields null through `FirstOrDefault`.
            return result == null ? null : result.FirstOrDefault();
        }
        public ActionValue GetBestActionValueOrNull(AvailableActionsHintData availableActionsHintData, For forPurpose)
        {
            var highestResult = GetBestAvailableActionModelsHintResultOrNull(availableActionsHintData, forPurpose);
            if (highestResult == null || highestResult.AvailableActionModels.Count < 1)
            {
                return null;
            }
            // Pairs the first surviving action with the result's `DoubleValue`; the other actions
            // are dropped.
            return new ActionValue(highestResult.AvailableActionModels.First(), highestResult.DoubleValue);
        }

        /// <summary>
        /// Puts the kept cards first, in their given order, then adds the remaining grip cards in
        /// grip order without repeats. For example, kept [C] and grip [A, C, B] gives [C, A, B]. A
        /// kept card that is not in the grip still appears.
        /// </summary>
        public List<CardInstance> GetGripPriorities(CGameState gameState, List<CardInstance> cardsInHandWorthKeeping = null)
        {
            if (cardsInHandWorthKeeping == null) {
                cardsInHandWorthKeeping = RunnerCachedCardsInHandWorthKeeping;
            }

            var gripPriorities = new List<CardInstance>();
            if (cardsInHandWorthKeeping.Count > 0)
            {
                gripPriorities.AddRange(cardsInHandWorthKeeping);
            }

            gripPriorities.AddRange(gameState.Grip.Where(c => !gripPriorities.Contains(c)));
            return gripPriorities;
        }

        /// <summary>
        /// Walks the cards as a queue and picks at most one non-excluded action per card, stopping
        /// at `limitCards` or `limitCredits`. Pass-priority actions are appended only when the
        /// queue runs dry.
        /// </summary>
        public List<AvailableActionModel> GetBestRunnerInstallsAndOrPassPriority(CGameState gameState, List<AvailableActionModel> actions, List<CardInstance> cardPrioritiesDescending, int limitCards = int.MaxValue, int limitCredits = int.MaxValue, int extraCostPerCard = 0)
        {
            var finalActions = new List<AvailableActionModel>();

            // When the current server's cached run damage is positive, runner installs of cards
            // still in the grip are skipped.
            var mightTakeDamage = GetCachedRunDamageOrFallback(gameState.CurrentServer) > 0;
            int currentCardCost = 0;
            int currentMemoryUse = 0;
            int availableMemory = GetAvailableMemory(gameState);

            var memoryOverflowCards = new List<CardInstance>();
            var installActions = actions.Where(aam => aam.Type == PlayerActionType.InstallCorp || aam.Type == PlayerActionType.InstallRunner).ToList();

            // A copy, so the caller's list is untouched while this queue is consumed from the
            // front and refilled below.
            var actionsForSearch = new List<CardInstance>(cardPrioritiesDescending);
            while (actionsForSearch.Count > 0) {
                var cardPriority = actionsForSearch[0];
                actionsForSearch.RemoveAt(0);
                // Keeps actions on this card. Any type other than `InstallRunner` passes straight
                // through. An `InstallRunner` action must also avoid the damage rule and pass the
                // wasteful-install check.
                var relevantActions = actions.Where(aam => aam.Card1Id == cardPriority.InstanceID && (aam.Type != PlayerActionType.InstallRunner || ((!mightTakeDamage || cardPriority.Zone != CardInstanceZoneType.Grip) && IsBasicWastefulInstallCheckPassed(gameState, cardPriority, installActions, aam)))).ToList();
                // A card with no surviving action is skipped and adds neither memory nor credit
                // cost.
                var bestAction = GetBestActions(gameState, relevantActions).FirstOrDefault();
                if (bestAction != null) {
                    // Handle memory details
                    var memoryCost = cardPriority.GetFinalMemoryCost();
                    // A card that would exceed available memory is parked rather than dropped, so
                    // it can be retried if memory appears later.
                    if (currentMemoryUse + memoryCost > availableMemory) {
                        memoryOverflowCards.Add(cardPriority);
                        continue;
                    }

                    if (cardPriority.Info.Type == CardType.Program) {
                        currentMemoryUse += memoryCost;
                    }
                    // Memory a card would provide lowers the running use. Parked cards then go
                    // back to the queue front, in parked order. For example: 4 available, 3 used,
                    // a 2-memory program parked; a non-program card providing 2 drops use to 1,
                    // and the retried program fits at 3.
                    var memoryProvided = GetMemoryUnitsCardCouldProvideIfInstalled(gameState, cardPriority);
                    currentMemoryUse -= memoryProvided;
                    if (memoryProvided > 0) {
                        actionsForSearch.InsertRange(0, memoryOverflowCards);
                        memoryOverflowCards.Clear();
                    }

                    // Each card's cost plus `extraCostPerCard` is floored at zero and added even
                    // when the card is then rejected. With `limitCredits` 5 and costs 3 then 4,
                    // the total reaches 7. The second card is not added, and the method returns
                    // with only the first.
                    currentCardCost += Math.Max(gameState.GetModifiedBaseCreditCostForCard(cardPriority) + extraCostPerCard, 0);
                    if (currentCardCost <= limitCredits) { // We have enough credits to fit this in
                        finalActions.Add(bestAction);
                    }
                    // An early return here skips the pass-priority actions added below.
                    if (finalActions.Count == limitCards || currentCardCost >= limitCredits) {
                        return finalActions;
                    }
                }
            }

            // Every pass-priority action from the input is appended, after the chosen installs.
            finalActions.AddRange(actions.Where(aam => aam.Type == PlayerActionType.PassPriority));
            return finalActions;
        }

        /// <summary>
        /// Asks for at most one card with no credit limit, so the answer is the first chosen
        /// action, or a pass action if none was chosen.
        /// </summary>
        public AvailableActionModel GetBestRunnerInstallOrPassPriority(CGameState gameState, List<AvailableActionModel> actions, List<CardInstance> cardPrioritiesDescending, bool allowNull = false)
        {
            var bestResult = GetBestRunnerInstallsAndOrPassPriority(gameState, actions, cardPrioritiesDescending, 1, int.MaxValue, 0);
            if (bestResult.Count < 1)
            {
                if (!allowNull) {
                    Utilities.Log($"WARNING: GetBestRunnerInstallsAndOrPassPriority return no results from an input of {actions.Count} actions and {cardPrioritiesDescending.Count} card priorities. Returning first action from list.");
                    // With `allowNull` false, an empty result falls back to the first input
                    // action, after logging.
                    return actions[0];
                } else {
                    return null;
                }
            }
            return bestResult[0];
        }

        /// <summary>
        /// Keeps the input order and drops any action that appears in any exclusion result.
        /// </summary>
        public List<AvailableActionModel> GetBestActions(CGameState gameState, List<AvailableActionModel> relevantActions)
        {
            var availableActionsHintData = new AvailableActionsHintData(gameState, relevantActions);
            var exclusionList = GetHintResults(availableActionsHintData, For.Exclude);
            return (from shr in relevantActions where !(exclusionList.Exists(ehr => ehr.AvailableActionModels.Contains(shr))) select shr).ToList();
        }

        /// <summary>
        /// Unlike `GetBestActions`, the exclusion hints here also receive the specific action and
        /// the purposes it is being weighed for.
        /// </summary>
        public bool IsActionExcluded(CGameState gameState, List<AvailableActionModel> relevantActions, AvailableActionModel action, List<For> forPurposes)
        {
            var availableActionsActionSpecificForPurposesHintData = new AvailableActionsActionSpecificForPurposesHintData(gameState, relevantActions, action, forPurposes);
            var exclusionList = GetHintResults(availableActionsActionSpecificForPurposesHintData, For.Exclude);
            return exclusionList.Exists(ehr => ehr.AvailableActionModels.Contains(action));
        }

        /// <summary>
        /// Takes the top-scored `CardsChoice` result; ties beyond all three scores go to the
        /// earliest registered result, because `OrderBy` is stable.
        /// </summary>
        public List<CardInstance> GetBestCardInstancesOrNull(CardStrategyHintData cardStrategyHintData)
        {
            var foundAnyResults = GetHintResults(cardStrategyHintData, For.CardsChoice);
            if (foundAnyResults.Count == 0) {
                return null;
            }
            var sortedResults = foundAnyResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                .ThenByDescending(adviceResult => adviceResult.TertiaryScore);
            return sortedResults.First().CardInstances;
        }

        /// <summary>
        /// Looks only at subroutines after the one resolving now. Text is matched as a
        /// case-insensitive substring, with null text treated as empty. An index past the end of
        /// the broken list is not considered. For example, resolving index 0 with broken flags
        /// [false, true, false] checks only subroutine 2.
        /// </summary>
        public static bool IsUpcomingUnbrokenSubroutine(CGameState gameState, string keywordPattern) {
            CardInstance icePlayingSubs = gameState.GetEncounteredIce();
            if (icePlayingSubs != null) {
                var timingEngine = gameState.HACK_GetTimingEngine();
                var subText = icePlayingSubs?.GetFinalSubroutineTextList();
                var relevantSubIndex = timingEngine.GetResolvingSubroutineIndex();
                var allBrokenSubs = timingEngine.GetBrokenSubroutines();
                for (int i = relevantSubIndex + 1; i < subText.Count; i++) {
                    if (i < allBrokenSubs.Count && !allBrokenSubs[i]) {
                        if ((subText[i] ?? "").Contains(keywordPattern, StringComparison.OrdinalIgnoreCase)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static bool IsDefiniteEtrSubroutineOnOtherIce(CGameState gameState, CardInstance currentIce, Subtype targetIceSubtype) {
            // Other rezzed ice with the target subtype; the current ice is left out by reference
            // comparison.
            var matchingOtherIce = gameState.GetRezzedIce().Where(i => i != currentIce && i.GetFinalSubtypes().Contains(targetIceSubtype)).ToList();
            if (matchingOtherIce.Count > 0) {
                var matchingOtherSubs = matchingOtherIce.SelectMany(i => i.GetFinalSubroutineTextList()).ToList();
                if (matchingOtherSubs.Count > 0) {
                    // The selector returns a negative index when no subroutine meets the definite
                    // end-the-run test, so a result of 0 or more means one was found.
                    return StrategySubroutineSelector.ChooseBestSubroutineIndex(gameState, matchingOtherSubs, StrategySubroutineSelector.EtrCertainty.Definite, true, null) >= 0;
                }
            }
            return false;
        }

        public SelectSubroutinesResponse GetBestSubroutineToResolve(CGameState gameState, RulesStateMachine rulesStateMachine, SelectSubroutinesRequest subs) {
            if (subs == null || subs.Cards.Count == 0) {
                throw new Exception("GetBestSubroutineToResolve called with empty request.");
            }

            // The hint path runs only when the state machine is an `ExecutionContext` whose
            // ability activation has non-null data; otherwise control goes straight to the
            // selector fallback.
            if ((rulesStateMachine is ExecutionContext ec && ec.AbilityActivation?.Data is var data) && data != null) {
                // Flattens the request into (card, subroutine index) pairs, using only the indices
                // offered for each card.
                var subPairs = subs.Cards.SelectMany((cardId, cardIdx) =>
                                    subs.OptionsPerCard[cardIdx].Select(subIdx =>
                                        (gameState.GetInstanceFromId(cardId), subIdx))).ToList();

                var hintData = new ResolveSubroutinesHintData(gameState, data, subPairs);
                var results = GetHintResults(hintData, For.ResolveSubs);
                if (results.Count > 0) {
                    var best = results.OrderByDescending(r => r.PrimaryScore)
                                      .ThenByDescending(r => r.SecondaryScore)
                                      .ThenByDescending(r => r.TertiaryScore)
                                      .First();
                    // A hint result is used only if it names a card and a non-negative index;
                    // otherwise the fallback below still runs.
                    if (best.CardInstance != null && best.SimpleIndex >= 0) {
                        return new SelectSubroutinesResponse {
                            ChosenCards = new List<int> { best.CardInstance.InstanceID },
                            ChosenIndices = new List<int> { best.SimpleIndex },
                        };
                    }
                }
            }

            // The fallback uses every subroutine text on each card, not just the offered indices.
            // A card that is not found contributes an empty list.
            var subTextsPerCard = subs.Cards
                .Select(cardId => gameState.GetInstanceFromId(cardId)?.GetFinalSubroutineTextList()
                                       ?? new List<string>())
                .ToList();
            var allSubTexts = subTextsPerCard.SelectMany(texts => texts).ToList();
            int bestIdx = StrategySubroutineSelector.ChooseBestSubroutineIndex(
                gameState, allSubTexts,
                StrategySubroutineSelector.EtrCertainty.Undefined,
                false, null);
            // A selector result is taken back to the card that holds it, as an index into that
            // card's own subroutines.
            int cardIdx = 0;
            // Cards with 2 and 3 subroutines and a selector result of 3 give card 1, index 1. A
            // negative result leaves the loop unentered at card 0.
            while (bestIdx >= subTextsPerCard[cardIdx].Count) {
                bestIdx -= subTextsPerCard[cardIdx].Count;
                cardIdx++;
            }

            // A negative index falls back to the first option offered for the first card.
            if (bestIdx < 0 && subs.OptionsPerCard.Count > 0 && subs.OptionsPerCard[0].Count > 0)
                bestIdx = subs.OptionsPerCard[0][0];

            return new SelectSubroutinesResponse {
                ChosenCards = new List<int> { subs.Cards[cardIdx] },
                ChosenIndices = new List<int> { bestIdx },
            };
        }

        /// <summary>
        /// Returns -1 when no hint answers, so callers cannot tell that from a hint that really
        /// chose -1.
        /// </summary>
        public int GetBestSimpleIndex(CardStrategyHintData cardStrategyHintData) {
            var foundAnyResults = GetHintResults(cardStrategyHintData, For.SimpleChoice);
            if (foundAnyResults.Count == 0) {
                return -1;
            }
            var sortedResults = foundAnyResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                .ThenByDescending(adviceResult => adviceResult.TertiaryScore);
            return sortedResults.First().SimpleIndex;
        }
        /// <summary>
        /// As with the simple index, -1 means no hint answered and collides with a hint value of
        /// -1.
        /// </summary>
        public int GetBestNumericChoice(CardStrategyHintData cardStrategyHintData) {
            var foundAnyResults = GetHintResults(cardStrategyHintData, For.NumericChoice);
            if (foundAnyResults.Count == 0) {
                return -1;
            }
            var sortedResults = foundAnyResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                .ThenByDescending(adviceResult => adviceResult.TertiaryScore);
            return sortedResults.First().IntValue;
        }
        /// <summary>
        /// Null when no `ServerChoice` hint answers; otherwise the top-scored result's server.
        /// </summary>
        public Server GetBestServer(CardStrategyHintData cardStrategyHintData) {
            var foundAnyResults = GetHintResults(cardStrategyHintData, For.ServerChoice);
            if (foundAnyResults.Count == 0) {
                return null;
            }
            var sortedResults = foundAnyResults.OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                .ThenByDescending(adviceResult => adviceResult.TertiaryScore);
            return sortedResults.First().Server;
        }

        /// <summary>
        /// The single-value getters expect at most one result for the purpose. Zero results give
        /// the empty list or fallback, and two or more throw. Each purpose used this way must have
        /// at most one function that returns a result.
        /// </summary>
        public List<CardInstance> GetSingleCardInstancesList(CardStrategyHintData cardStrategyHintData, For forPurpose) {
                var hintResults = GetHintResults(cardStrategyHintData, forPurpose);
                if (hintResults.Count == 0) {
                    return new List<CardInstance>();
                }
                if (hintResults.Count > 1) {
                    throw new NotImplementedException("No way to handle multiple hints when single result expected");
                }
                return hintResults[0].CardInstances;
        }


        /// <summary>
        /// The fallback is returned only when no function produced a result.
        /// </summary>
        public int GetSingleIntValue(CardStrategyHintData cardStrategyHintData, For forPurpose, int fallback) {
            var hintResults = GetHintResults(cardStrategyHintData, forPurpose);
            if (hintResults.Count == 0) {
                return fallback;
            }
            if (hintResults.Count > 1) {
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            }
            return hintResults[0].IntValue;
        }

        /// <summary>
        /// Same one-result rule as the int getter, reading `BooleanValue`.
        /// </summary>
        public bool GetSingleBoolValue(CardStrategyHintData cardStrategyHintData, For forPurpose, bool fallback) {
            var hintResults = GetHintResults(cardStrategyHintData, forPurpose);
            if (hintResults.Count == 0) {
                return fallback;
            }
            if (hintResults.Count > 1) {
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            }
            return hintResults[0].BooleanValue;
        }

        /// <summary>
        /// Same one-result rule, reading `DoubleValue`.
        /// </summary>
        public double GetSingleDoubleValue(CardStrategyHintData cardStrategyHintData, For forPurpose, double fallback) {
            var hintResults = GetHintResults(cardStrategyHintData, forPurpose);
            if (hintResults.Count == 0) {
                return fallback;
            }
            if (hintResults.Count > 1) {
                throw new NotImplementedException("No way to handle multiple hints when single value expected");
            }
            return hintResults[0].DoubleValue;
        }
    }
}
