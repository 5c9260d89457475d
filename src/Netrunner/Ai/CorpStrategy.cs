/*
 * Decides every Corporation-side choice for an AI player. GetResponse receives a DecisionRequest,
 * archives the previous batch of log lines, clears the cached server-to-protect hints, brings the
 * per-turn StrategyStateCache up to date from turn histories, and then hands the request to
 * GetResponseInternal, which dispatches on the request's type. For available-action requests it
 * walks a fixed cascade and returns the first stage that produces an action: queued actions,
 * resolving-ability hints, trigger-or-pass, rezzing the approached ice, other rezzes, agenda-flood
 * installs, activations, a Monte Carlo search for scoring or hurting the Runner this turn, purge,
 * advance, installs, economy, pass, simulation and finally a random pick. Most other request types
 * go to CardStrategyHints first and fall back to random choices. The strategy shares the game
 * session's AiKnowledgeStream, and it may register itself as the one static global instance, which
 * must be cleared before another instance can register.
 */
using Netrunner.Protocol;
using Netrunner.Engine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Netrunner.Ai
{
    /// <summary>
    /// Corporation implementation of IStrategy. Holds the game state it plays on, the hint object
    /// that does most card-specific scoring, and the logs of its own reasoning.
    /// </summary>
    public class CorpStrategy : IStrategy
    {
        private readonly CardDatabase mCardDatabase;
        /// <summary>
        /// Live game state that every decision reads. Its game session is also used to inspect the
        /// current request, to make simulation copies and to walk earlier sessions.
        /// </summary>
        private readonly CGameState mGameState;
        private readonly CardStrategyHints mCardStrategyHints;
        /// <summary>
        /// Per-turn history cache. GetResponse compares its Turns count with the game's TurnNumber
        /// to find which turns still have to be added.
        /// </summary>
        private readonly StrategyStateCache mStrategyStateCache;
        /// <summary>
        /// Each GetResponse call pushes a copy of RecentLog here before clearing it, so each entry
        /// holds the log lines of one earlier decision.
        /// </summary>
        private readonly List<List<string>> mArchivedLog;
        /// <summary>
        /// Lines logged while the current decision is produced; it is emptied at the start of every
        /// GetResponse.
        /// </summary>
        private readonly List<string> mRecentLog;
        /// <summary>
        /// Knowledge stream shared through the game session; the constructor reuses the session's
        /// stream when one already exists.
        /// </summary>
        private readonly AiKnowledgeStream mAiKnowledgeStream;
        /// <summary>
        /// Stage label added to each Log line. GetResponse resets it to empty, and
        /// GetResponseInternal updates it at each stage of the cascade, so the output shows which
        /// stage produced a line.
        /// </summary>
        private string mLogicContext;
        /// <summary>
        /// Optional progress callback handed to every MonteCarloSearchTree created here and to the
        /// hint simulations; it may be null.
        /// </summary>
        private readonly Action<int, float> mProgressFunc;

        /// <summary>
        /// Set at the end of GetResponse to the final, possibly substituted, response.
        /// </summary>
        public DecisionResponse LastResponse;
        /// <summary>
        /// Actions queued from outside. Only the front entry is checked, and only when it equals
        /// one of the current legal options; until then it stays queued and the normal cascade
        /// runs.
        /// </summary>
        public List<AvailableActionModel> ActionQueue;

        /// <summary>
        /// Gives callers direct access to the same hint object this strategy uses, not a copy.
        /// </summary>
        public CardStrategyHints HACK_GetCardStrategyHints()
        {
            return mCardStrategyHints;
        }

        /// <summary>
        /// Forwards the hint object's dictionary itself, so readers see the live cache.
        /// </summary>
        public Dictionary<string, double> CachedProtectionScores => mCardStrategyHints.CorpCachedProtectionScores;
        public List<List<string>> ArchivedLog => mArchivedLog;
        public List<string> RecentLog => mRecentLog;
        public AiKnowledgeStream KnowledgeStream => mAiKnowledgeStream;

        /// <summary>
        /// At most one registered instance at a time. The constructor throws if one is already set,
        /// and ClearGlobalInstance releases it.
        /// </summary>
        private static CorpStrategy globalInstance;

        /// <summary>
        /// Throws InvalidOperationException when no instance has been registered.
        /// </summary>
        public static CorpStrategy GetGlobalInstance()
        {
            if (globalInstance == null)
            {
                throw new InvalidOperationException("Can't call for static instance, none has been set.");
            }
            return globalInstance;
        }

        /// <summary>
        /// Same lookup, but returns null instead of throwing when nothing is registered.
        /// </summary>
        public static CorpStrategy GetGlobalInstanceOrNull()
        {
            if (globalInstance == null)
            {
                return null;
            }
            return GetGlobalInstance();
        }

        /// <summary>
        /// Must be called before another instance can be built with setGlobalInstance set to true.
        /// </summary>
        public static void ClearGlobalInstance()
        {
            globalInstance = null;
        }

        /// <summary>
        /// Wires the strategy to a game state and builds its hint object. Pass setGlobalInstance
        /// only when no other instance is registered.
        /// </summary>
        public CorpStrategy(CardDatabase db, CGameState gameState, Action<int, float> onAiProgress = null, bool setGlobalInstance = false)
        {
            mCardDatabase = db;
            mGameState = gameState;
            // Turned on for the shared session; GetResponse later walks GetPreviousSession to
            // recover the histories of turns it has not yet cached.
            mGameState.HACK_GetGameSession().StorePreviousSessions = true;
            mStrategyStateCache = new StrategyStateCache();
            mArchivedLog = new List<List<string>>();
            mRecentLog = new List<string>();
            mLogicContext = "";
            mProgressFunc = onAiProgress;
            ActionQueue = new List<AvailableActionModel>();
            // The session's knowledge stream is reused when present, and is cast to
            // AiKnowledgeStream, so it must be of that type. Otherwise a new stream is created and
            // stored on the session for later strategies to find.
            if (mGameState.HACK_GetGameSession().AIKnowledgeEventStream == null)
            {
                mAiKnowledgeStream = new AiKnowledgeStream(mGameState);
                mGameState.HACK_GetGameSession().AIKnowledgeEventStream = mAiKnowledgeStream;
            } else
            {
                mAiKnowledgeStream = (AiKnowledgeStream)mGameState.HACK_GetGameSession().AIKnowledgeEventStream;
            }
            // Built last because the hints take this strategy, the knowledge stream and the state
            // cache, all of which must already exist.
            mCardStrategyHints = new CardStrategyHints(db, this, mAiKnowledgeStream, mStrategyStateCache);
            // Registration happens after every field and the session flags are set. A clash
            // therefore throws only after those session changes have already been made.
            if (setGlobalInstance)
            {
                if(globalInstance!=null)
                {
                    throw new InvalidOperationException("Not thread-safe, limit to one instance at a time.");
                }
                globalInstance = this;
            }
        }

        /// <summary>
        /// Appends the bare message to RecentLog and writes a prefixed line to Utilities.Log. For
        /// example, with context "Considering purge action" the message "None found" is written as
        /// "Corp AI, Considering purge action: None found".
        /// </summary>
        private void Log(string message)
        {
            mRecentLog.Add(message);
            Utilities.Log("Corp AI" + (mLogicContext != "" ? ", " + mLogicContext : "") + ": " + message);
        }

        /// <summary>
        /// True when any card in the server's root has the Ambush final subtype; false for a null
        /// server or an empty root.
        /// </summary>
        public static bool IsAmbushServer(Server server)
        {
            if(server != null)
            {
                foreach (CardInstance c in server.Root)
                {
                    if (c.GetFinalSubtypes().Contains(Subtype.Ambush))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Returns null if no good econ option found
        private AvailableActionModel GetBestMainPhaseEconomyOption(List<AvailableActionModel> legalOptions)
        {
            // Keeps every non-install action. It keeps installs only when they target ServerId -1
            // or a server whose root holds no asset or agenda, so no economy install lands beside
            // an existing asset or agenda.
            var econOptions = legalOptions.Where(
                option => option.Type != PlayerActionType.InstallCorp
                || option.ServerId == -1 || !mGameState.GetServerByID(option.ServerId).Root.Any(c => c.Info.Type == CardType.Asset || c.Info.Type == CardType.Agenda)).ToList();

            // Distinct action types offered, used below to check whether ClickToDraw is available
            // at all.
            var uniqueTypes = econOptions.Select(action => action.Type).Distinct().ToList();

            // A credit-economy action from the hints wins outright, before any draw is weighed.
            var creditAction = mCardStrategyHints.GetBestCreditEconomyActionOrNull(mGameState, econOptions);
            if(creditAction != null)
            {
                Log(creditAction.GetAvailableActionString(mGameState) + " might be good credit economy");
                return creditAction;
            }

            // Room left under the Corp hand size. For example, a limit of 5 with 5 cards in HQ
            // gives 0, which still allows the draw branch; 6 cards gives -1 and skips it.
            var handDiff = mGameState.GetHandSize(PlayerSide.Corporation) - mGameState.HQ.Hand.Count;
            var econDrawOption = mCardStrategyHints.GetBestDrawEconomyAction(mGameState, econOptions);
            bool clickLessEconDrawAction = econDrawOption != null && CardStrategyHints.IsClicklessAction(mGameState, econDrawOption.Action);
            // A draw is considered only with at least two clicks left, or with one click left when
            // the draw-economy option costs no click. For example, one click left and a draw
            // option that needs a click gives false.
            bool saveAClick = (mGameState.GetRemainingClicks(PlayerSide.Corporation) > 1 || (mGameState.GetRemainingClicks(PlayerSide.Corporation) > 0 && clickLessEconDrawAction));
            if(handDiff >= 0 && saveAClick)
            {
                Log("Maybe could draw an economy card?");
                if (econDrawOption != null)
                {
                    // A basic draw is valued at 1 card plus each active card's modification to
                    // basic draw. The draw-economy option is taken if it is strictly better, or if
                    // it is an install that ties.
                    double basicDrawNet = 1;
                    foreach (var card in mGameState.ActiveCardInstances)
                    {
                        basicDrawNet += mCardStrategyHints.GetModificationToBasicDraw(mGameState, card, PlayerSide.Corporation);
                    }
                    Log(string.Format("Considering {0} as draw economy ({1} net) compared to basic draw ({2} net)", econDrawOption.Action.GetAvailableActionString(mGameState), econDrawOption.Value, basicDrawNet));
                    if (econDrawOption.Value > basicDrawNet || (econDrawOption.Action.Type == PlayerActionType.InstallCorp && econDrawOption.Value == basicDrawNet))
                    {
                        return econDrawOption.Action;
                    }
                }
                // Basic draw stays a candidate only if ClickToDraw is among the filtered options.
                bool clickToDrawIsMove = uniqueTypes.Contains(PlayerActionType.ClickToDraw);
                // On the last click, the Corp weighs server protection before spending it on a
                // draw.
                if(mGameState.GetRemainingClicks(PlayerSide.Corporation) < 2)
                {
                    // Don't draw a credit if something needs protecting
                    var rndProtection = mCardStrategyHints.GetServerCurrentProtectionValue(mGameState, mGameState.RnD);
                    var hqProtection = mCardStrategyHints.GetServerCurrentProtectionValue(mGameState, mGameState.HQ);
                    var archivesProtection = mCardStrategyHints.GetServerCurrentProtectionValue(mGameState, mGameState.Archives);
                    // Archives stands in for HQ when its protection is below HQ's scaled by the
                    // backdoor chance. For example, archives 1, chance 0.5 and HQ 4 give 1 < 2, so
                    // HQ counts as 1. The draw is then dropped if this effective HQ protection is
                    // below R&D's.
                    if (archivesProtection < mCardStrategyHints.GetChanceArchivesIsBackdoorToHQ(mGameState) * hqProtection)
                    {
                        hqProtection = archivesProtection;
                    }
                    if(hqProtection < rndProtection)
                    {
                        clickToDrawIsMove = false;
                        Log("But no I don't want to draw right now");
                    }
                }
                if (clickToDrawIsMove)
                {
                    // Not null here, because clickToDrawIsMove can only be true when ClickToDraw
                    // is among the filtered options.
                    return econOptions.FirstOrDefault(action => action.Type == PlayerActionType.ClickToDraw);
                }
            }
            // Fallback, always spend a click on credits. That's probably pretty accurate...I think.
            Log("No good econ options...");
            // Yields null when ClickForCredit is not offered, which matches the null contract
            // above.
            return econOptions.FirstOrDefault(action => action.Type == PlayerActionType.ClickForCredit);
        }

        /// <summary>
        /// Advancement limit from the hints minus the tokens already placed. For example, a limit
        /// of 5 with 3 tokens gives 2; a card past its limit gives a negative number.
        /// </summary>
        private int GetAdvancementStillRequired(CardInstance card)
        {
            return mCardStrategyHints.GetAdvancementLimit(mGameState, card) - card.AdvancementTokens;
        }

        /// <summary>
        /// Runs a small Monte Carlo search from the live session, with pass priority excluded from
        /// the candidate actions, and returns the response of the first node it reports. Used as
        /// the fallback for simple-option requests.
        /// </summary>
        public DecisionResponse GetGeneralBestDecisionUntilPassPriority()
        {

            // Reports every simulated outcome as a success.
            bool checkSuccess(GameSession session, DecisionResponse decision)
            {
                return true;
            }

            // Reports no outcome as terminal.
            bool checkTerminal(GameSession session, DecisionResponse decision)
            {
                return false;
            }

            // Weighted differences between the two sides. For example, scores 3 vs 1, credits 8 vs
            // 5, installed cards 6 vs 4 and hand 5 vs Grip 3 give 0.2 + 0.03 + 0.04 + 0.06 = 0.33;
            // a Corp win adds 10.
            double calculateValue(GameSession session, DecisionResponse decision, bool succeeded)
            {
                int myScore = session.GameState.CorpScore;
                int yourScore = session.GameState.RunnerScore;
                int myBaseCredits = session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                int yourBaseCredits = session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
                int myCardsInPlay = session.GameState.GetInstalledCorpCards().Count;
                int yourCardsInPlay = session.GameState.GetInstalledRunnerCards().Count;
                int handSize = session.GameState.HQ.Hand.Count;
                int yourCardCount = session.GameState.Grip.Count;

                double value = 0;
                value += 0.1 * (myScore - yourScore);
                value += 0.01 * (myBaseCredits - yourBaseCredits);
                value += 0.02 * (myCardsInPlay - yourCardsInPlay);
                value += 0.03 * (handSize - yourCardCount);

                if (session.GameState.MatchState == MatchState.Ended)
                {
                    if(session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline
                       || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints
                       || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
                    {
                        value += 10;
                    }
                }

                return value;
            }

            var simulator = new MonteCarloSearchTree(PlayerSide.Corporation, mCardDatabase, mCardStrategyHints, 100, 10, checkSuccess, checkTerminal, calculateValue, MonteCarloSearchTree.LogMode.Concise);
            simulator.ProgressFunc = mProgressFunc;
            simulator.RequireValidRootAction = false;
            // Any action other than PassPriority is accepted by the search.
            simulator.ValidAction = (gameState, action, actions) => { return action.Type != PlayerActionType.PassPriority; };

            var run = simulator.GetBestActions(mGameState.HACK_GetGameSession());
            // An empty result is treated as an error rather than returning null.
            if (run.MCSTNodes.Count == 0)
            {
                throw new Exception("MCST found 0 responses");
            }
            return run.MCSTNodes[0].Response;
        }

        /// <summary>
        /// Produces a response for each supported request type, and throws for any type it does not
        /// handle.
        /// </summary>
        private DecisionResponse GetResponseInternal(DecisionRequest req)
        {
            // The top of the timing engine's state stack is the state being resolved; below, it
            // tells whether a card ability is mid-resolution.
            List<RulesStateMachine> stateStack = mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack();
            if (stateStack.Count < 1)
            {
                throw new Exception("State stack is empty");
            }
            RulesStateMachine currentState = stateStack[stateStack.Count - 1];

            Log("Hand: " + String.Join(", ", mGameState.HQ.Hand.Select(card => card.ToString())));

            if (req is AvailableActionsRequest aRequest)
            {
                // Wish actions are never considered; GetResponse applies the same filter when it
                // post-processes the choice.
                var legalOptions = aRequest.Actions.Where(aa => aa.Type != PlayerActionType.Wish).ToList();
                Log(String.Format("{0}, choosing from:", mGameState.TurnState));
                foreach (AvailableActionModel aa in legalOptions)
                {
                    Log(" - " + aa.GetAvailableActionString(mGameState));
                }

                // If only Pass Priority available, it is by far the fastest way to choose that action!
                if (legalOptions.Count == 1 && legalOptions[0].Type == PlayerActionType.PassPriority)
                {
                    Log("Autochoosing Pass Priority");
                    return new AvailableActionsResponse() { ChosenAction = legalOptions[0] };
                }

                // Only the front of the queue is compared, using AvailableActionModel.AreEqual. It
                // is removed only when a legal match is returned.
                if (ActionQueue.Count > 0)
                {
                    mLogicContext = "Checking for queued action";
                    AvailableActionModel front = ActionQueue[0];
                    foreach (AvailableActionModel aa in legalOptions)
                    {
                        if (AvailableActionModel.AreEqual(front, aa))
                        {
                            ActionQueue.RemoveAt(0);
                            return new AvailableActionsResponse() { ChosenAction = aa };
                        }
                    }
                }

                mLogicContext = "Checking for resolving ability";
                // General available action requests (not just for rez/trash)
                AbilityInvocationData resolvingAbility = null;
                // Ability hints apply only while an ExecutionContext is on top of the stack;
                // resolvingAbility stays null otherwise.
                if (currentState is ExecutionContext executionContext)
                {
                    resolvingAbility = executionContext.AbilityActivation?.Data;

                    // Resolving ability based choices
                    AvailableActionsForAbilityHintData hDataForAbility = new AvailableActionsForAbilityHintData(mGameState, CardStrategyHints.GenerateAvailableActionTuplesForState(mGameState, legalOptions), resolvingAbility);
                    // The hint gets the legal options converted to tuples together with the
                    // resolving ability's data, and returns null when it has no preference.
                    var bestAbilityOption = mCardStrategyHints.GetBestAvailableActionModelOrNull(hDataForAbility, CardStrategyHints.For.ResolvingAbilityAction);
                    if (bestAbilityOption != null)
                    {
                        return new AvailableActionsResponse() { ChosenAction = bestAbilityOption };
                    }
                }

                mLogicContext = "Beginning AvailableActionsRequest";

                // Consider consequences of responding to queued action resolution (i.e. Reinforced Walls) before choosing pass priority
                var uniqueTypes = legalOptions.Select(action => action.Type).Distinct().ToList();
                // Exactly two action types are offered here: choosing a trigger or passing. Hints
                // go first, then the short simulation, then passing.
                if(uniqueTypes.Count == 2 && uniqueTypes.Contains(PlayerActionType.SelectTrigger) && uniqueTypes.Contains(PlayerActionType.PassPriority))
                {
                    mLogicContext = "Choosing trigger or pass priority";
                    var triggerAction = mCardStrategyHints.GetBestTriggerAction(mGameState, legalOptions);
                    if (triggerAction != null)
                    {
                        Log("Deciding based on card strategy hint");
                        return new AvailableActionsResponse() { ChosenAction = triggerAction };
                    }

                    Log("No card-specific response defined");
                    // Eventually, there will be cards where hard-coding the response makes sense. For now though...use the generic simulation.
                    // Note this will cause increased short-future simulation usage for cards like Dedicated Response Team (while Funhouse Inadaptability Standard wouldn't be great since you couldn't see your actions, the current implementation only looks for resolve subroutines). Isn't necessarily a problem due to cache limiting repeated calculation.
                    var simulatedDecision = mCardStrategyHints.GetBestGeneralDecisionUntilPassPriority(PlayerSide.Corporation, mGameState, mProgressFunc);
                    if (simulatedDecision != null)
                    {
                        Log("Deciding based on short-future simulation");
                        return simulatedDecision;
                    }

                    Log("Defaulting to pass priority");
                    return new AvailableActionsResponse() { ChosenAction = legalOptions.First(action => action.Type == PlayerActionType.PassPriority) };
                }

                // Computed once and reused for the advance gate and the "feeling poor" economy
                // branch further down.
                bool economyInPlace = mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Corporation, true, 0);
                // Inside the window to rez the ice the Runner is approaching.
                if (mGameState.RunState == RunState.ApproachIce_Window_RezIce)
                {
                    mLogicContext = "AvailableActionsRequest approaching ICE";
                    CardInstance approachedIce = mGameState.GetApproachedIce();
                    int approachedIceId = approachedIce.InstanceID;
                    Server server = mGameState.GetServerByCardInstance(approachedIce);

                    var rezOption = legalOptions.FirstOrDefault(option => option.Type == PlayerActionType.Rez && option.Card1Id == approachedIceId);
                    if (rezOption != null)
                    {
                        // Ice protecting an empty server is left unrezzed. Otherwise the hints
                        // decide, writing their reasoning through Log.
                        if (!mCardStrategyHints.IsEmptyServer(mGameState, server)) {
                            if (mCardStrategyHints.IsIceWorthRezzing(mGameState, approachedIce, server, Log))
                            {
                                Log("Worth rezzing approached ice");
                                return new AvailableActionsResponse() { ChosenAction = rezOption };
                            }
                        } else
                        {
                            Log("Not worth rezzing approached ice, server is empty");
                        }
                    } else
                    {
                        Log("Cannot rez approached ice");
                    }
                }

                // Takes the first rez of a card that is neither ice nor ambush and that the hints
                // do not exclude, with no further weighing.
                if (uniqueTypes.Contains(PlayerActionType.Rez))
                {
                    mLogicContext = "AvailableActionsRequest consider whether any non-ambush non-ice card should be rezzed";
                    AvailableActionModel rezOption = legalOptions.FirstOrDefault(aam => aam.Type == PlayerActionType.Rez && mGameState.GetInstanceFromId(aam.Card1Id).Info.Type != CardType.ICE && 
                                                                                !mGameState.GetInstanceFromId(aam.Card1Id).GetFinalSubtypes().Contains(Subtype.Ambush)
                                                                                && !mCardStrategyHints.IsActionExcluded(mGameState, legalOptions, aam, new List<CardStrategyHints.For>()));
                    if (rezOption != null)
                    {
                        return new AvailableActionsResponse() { ChosenAction = rezOption };
                    }
                }

                // If all we've got left is a bunch of agendas, consider installing them instead of passing.
                if (mGameState.HQ.Hand.All(c => c.Info.Type == CardType.Agenda) && uniqueTypes.Contains(PlayerActionType.InstallCorp))
                {
                    mLogicContext = "Considering install due to agenda flood";
                    // Ranked install options; the first entry is taken as the best.
                    var instOptions = mCardStrategyHints.GetRankedCorpInstallOptions(mGameState, legalOptions, new CardStrategyHints.RankedInstallFlags(true, true), Log);
                    if (instOptions.Count > 0)
                    {
                        return new AvailableActionsResponse() { ChosenAction = instOptions[0].Action };
                    }
                }

                mLogicContext = "Checking for ability to activate";
                // The first activation the hints do not exclude is chosen, in the order the
                // options were offered.
                var activateOptions = legalOptions.Where(lo => lo.Type == PlayerActionType.Activate);
                foreach (var option in activateOptions)
                {
                    if (!mCardStrategyHints.IsActionExcluded(mGameState, legalOptions, option, new List<CardStrategyHints.For>()))
                    {
                        Log("Deciding based on card strategy hint");
                        return new AvailableActionsResponse() { ChosenAction = option };
                    }
                }

                /* Priority list:
                 * Win via agenda!
                 * Win via server kill
                 * Trash critical / key role runner cards
                 * Win via combo (i.e. 2 mill without the mill breaker),possibly with link breakers...depends on consider breaking early?
                 */

                mLogicContext = "Checking for way to score, trash Runner cards, or kill combo this turn";
                // Check for damage this turn in terminal state
                int initialDamage = mGameState.TurnHistory.OfType<DamageRecord>().Sum(d => d.AmountSuccessful);
                int initialValueOfTrashedRunnerCards = mGameState.TurnHistory.OfType<TrashRecord>().Sum(t => t.TrashedCard.Info.Side == PlayerSide.Runner ? t.TrashedCard.Info.Cost : 0);
                int initialWinConditions = mGameState.GetInstalledCorpCards().Count(c => mCardStrategyHints.IsCardUsefulFor(mGameState, c, CardStrategyHints.For.WinCondition));
                int initialCorpScore = mGameState.CorpScore;
                int initialTotalAdvancementTokens = mGameState.GetInstalledCorpCards().Sum(card => card.Info.Type == CardType.Agenda ? card.AdvancementTokens : 0);
                int initialRemainingClicks = mGameState.GetRemainingClicks(PlayerSide.Corporation);
                int initialTags = mGameState.Tags;
                int initialCreditDifference = mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - mGameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
                // Ability uses already recorded this turn, valued by the hints; calculateValue
                // rewards only the value added on top of this.
                double initialAbilityUseValue = mGameState.TurnHistory.OfType<AbilityUsedRecord>().Where(r => r.Card != null).Sum(r => mCardStrategyHints.GetAbilityUseValue(mGameState, r.Card, r.Card.Server));

                // Marks a simulated path as a success if the Corp has won, more damage was dealt,
                // more printed cost of Runner cards was trashed, more win-condition cards are
                // installed, or the decision was a Score.
                bool checkSuccess(GameSession session, DecisionResponse decision)
                {
                    // Ended games where I win are super promising, can't get better
                    if (session.GameState.MatchState == MatchState.Ended)
                    {
                        if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline
                            || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints
                            || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
                        {
                            return true;
                        }
                    }

                    // Dealt damage this turn
                    if (session.GameState.TurnHistory.OfType<DamageRecord>().Sum(d => d.AmountSuccessful) > initialDamage)
                    {
                        return true;
                    }


                    // Compares the summed printed cost of trashed Runner cards, not their count,
                    // against the snapshot.
                    if(session.GameState.TurnHistory.OfType<TrashRecord>().Sum(t => t.TrashedCard.Info.Side == PlayerSide.Runner ? t.TrashedCard.Info.Cost : 0) > initialValueOfTrashedRunnerCards)
                    {
                        return true;
                    }

                    // Produced a win condition this turn
                    if (session.GameState.GetInstalledCorpCards().Count(c => mCardStrategyHints.IsCardUsefulFor(session.GameState, c, CardStrategyHints.For.WinCondition)) > initialWinConditions)
                    {
                        return true;
                    }

                    if(decision is AvailableActionsResponse response)
                    {
                        if(response.ChosenAction.Type == PlayerActionType.Score)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                // The search stops at the Corp discard-and-checkpoint state, or once the Runner is
                // the active player outside the Runner pre-end-of-turn window. This limits it to
                // the rest of the Corp's turn.
                bool checkTerminal(GameSession session, DecisionResponse decision)
                {
                    if(session.TimingEngine.GetTurnState() == TurnState.CorpDiscardAndCheckpoint)
                    {
                        return true;
                    }

                    if(session.TimingEngine.GetCurrentTurn()?.ActivePlayer == PlayerSide.Runner && session.TimingEngine.GetTurnState() != TurnState.RunnerPreEndOfTurnWindow)
                    {
                        return true;
                    }
                    return false;
                }

                // Scores a simulated state by its gains since the snapshot.
                double calculateValue(GameSession session, DecisionResponse decision, bool succeeded)
                {
                    History history = session.GameState.TurnHistory;
                    // Once the Runner's turn has begun, the Corp turn's records are in
                    // LastTurnHistory, so damage, trash and ability use are read from there.
                    if (session.TimingEngine.GetCurrentTurn()?.ActivePlayer == PlayerSide.Runner)
                    {
                        history = session.GameState.LastTurnHistory;
                    }
                    double value = 0;
                    value += 0.1 * (session.GameState.CorpScore - initialCorpScore);
                    if (session.GameState.MatchState == MatchState.Ended)
                    {
                        if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline
                           || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints
                           || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
                        {
                            value += 10;
                        }
                    }

                    // Each additional win-condition card is worth 5, far above the small economic
                    // terms. For example, score +2 gives 0.2, while one new win condition alone
                    // gives 5.
                    value += 5 * (session.GameState.GetInstalledCorpCards().Count(c => mCardStrategyHints.IsCardUsefulFor(session.GameState, c, CardStrategyHints.For.WinCondition)) - initialWinConditions);


                    int totalAdvancementTokens = session.GameState.GetInstalledCorpCards().Sum(card => card.Info.Type == CardType.Agenda ? card.AdvancementTokens : 0);
                    // For example, 3 more tokens on agendas add 0.06; 2 more damage adds 0.2;
                    // trashing a Runner card of printed cost 3 adds 0.3.
                    value += 0.02 * (totalAdvancementTokens - initialTotalAdvancementTokens);

                    value += 0.1 * (history.OfType<DamageRecord>().Sum(d => d.AmountSuccessful) - initialDamage);
                    value += 0.1 * (history.OfType<TrashRecord>().Sum(t => t.TrashedCard.Info.Side == PlayerSide.Runner ? t.TrashedCard.Info.Cost : 0) - initialValueOfTrashedRunnerCards);

                    // Tag weight per tag: 0.05 while clicks remain and the Runner started
                    // untagged, 0.02 while clicks remain and the Runner already had tags, and 0.01
                    // with no clicks left. For example, giving 1 tag from 0 with 2 clicks left
                    // adds 0.05.
                    value += (session.GameState.GetRemainingClicks(PlayerSide.Corporation) > 0 ? (initialTags == 0 ? 0.05 : 0.02) : 0.01) * (session.GameState.Tags - initialTags);
                    value += 0.01 * (session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) - initialCreditDifference);
                    // Remaining clicks below the starting count lower the value by 0.03 each, so
                    // paths that spend fewer clicks score higher.
                    value += 0.03 * (session.GameState.GetRemainingClicks(PlayerSide.Corporation) - initialRemainingClicks);


                    // Reward if abilities that are useful but not win conditions were activated (i.e. not a Hedge Fund, Noise, Fastbreak)
                    value += 1 * (history.OfType<AbilityUsedRecord>().Where(r => r.Card != null).Sum(r => mCardStrategyHints.GetAbilityUseValue(session.GameState, r.Card, r.Card.Server)) - initialAbilityUseValue);

                    return value;
                }

                // Limits the search to actions that can plausibly score, hurt the Runner or set up
                // a win this turn.
                bool validAction(CGameState gameState, AvailableActionModel action, List<AvailableActionModel> actions)
                {
                    // Basic economy and purge never help within this turn's goals, so the search
                    // skips them.
                    if(action.Type == PlayerActionType.ClickForCredit || action.Type == PlayerActionType.ClickToDraw || action.Type == PlayerActionType.Purge)
                    {
                        return false;
                    }

                    // Only install an upgrade/asset/agenda if something can win this turn
                    if (action.Type == PlayerActionType.InstallCorp)
                    {
                        var server = gameState.GetServerByID(action.ServerId);
                        if(server != null)
                        {
                            // Asset or Upgrade if scoring server it's in is protected
                            if (server.Root.Any(c => c.Info.Type == CardType.Agenda))
                            {
                                CardInstance instCard = gameState.GetInstanceFromId(action.Card1Id);
                                if (mCardStrategyHints.IsCardUsefulFor(gameState, instCard, CardStrategyHints.For.ScoringUpgrade))
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }

                    // Rez and advance logic
                    if (action.Type == PlayerActionType.Rez)
                    {
                        CardInstance rezCard = gameState.GetInstanceFromId(action.Card1Id);
                        if (rezCard.GetFinalSubtypes().Contains(Subtype.Ambush))
                        {
                            return false;
                        }

                        // A rez offered by the live session's current request is always allowed.
                        // This check reads mGameState, not the simulated gameState.
                        AvailableActionsRequest timingAAR = mGameState.HACK_GetGameSession().GetCurrentRequest() as AvailableActionsRequest;
                        if (timingAAR != null && timingAAR.Actions.Contains(action))
                        {
                            return true;
                        }

                        Server server = rezCard.Server;
                        if (server != null)
                        {
                            // A scoring-upgrade rez in an agenda server counts only when a Score
                            // action is also available.
                            if (server.Root.Any(c => c.Info.Type == CardType.Agenda))
                            {
                                if (actions.Any(a => a.Type == PlayerActionType.Score) && mCardStrategyHints.IsCardUsefulFor(gameState, rezCard, CardStrategyHints.For.ScoringUpgrade))
                                {
                                    return true;
                                }
                            }
                        }
                        if (rezCard.GetFinalSubtypes().Contains(Subtype.Hostile))
                        {
                            return true;
                        }

                        return false;
                    }
                    // Only the card closest to its limit may be advanced, among agendas and
                    // hostile cards that still need tokens. For example, an agenda needing 2 and a
                    // hostile card needing 1 allow only the hostile card. With no such card the id
                    // is null and every advance is rejected.
                    if (action.Type == PlayerActionType.Advance)
                    {
                        int approvedId = action.Card1Id;
                        int? closestToLimitCardId = actions.Where(aam => aam.Type == PlayerActionType.Advance && aam.Card1Id != -1).Select(aam => gameState.GetInstanceFromId(aam.Card1Id)).Where(c => (c.Info.Type == CardType.Agenda || c.GetFinalSubtypes().Contains(Subtype.Hostile)) && GetAdvancementStillRequired(c) > 0).OrderBy(c => GetAdvancementStillRequired(c)).FirstOrDefault()?.InstanceID;

                        return approvedId == closestToLimitCardId;
                    }
                    // Only hostile cards may be activated during the search.
                    if (action.Type == PlayerActionType.Activate)
                    {
                        CardInstance card = gameState.GetInstanceFromId(action.Card1Id);
                        return card.GetFinalSubtypes().Contains(Subtype.Hostile);
                    }

                    // Play ops in main phase to damage/tag the Runner, or advance a card this turn
                    if (action.Type == PlayerActionType.PlayEventOrOp)
                    {
                        CardInstance card = gameState.GetInstanceFromId(action.Card1Id);
                        if (mCardStrategyHints.IsCardUsefulFor(gameState, card, CardStrategyHints.For.DamageOperation)
                            || mCardStrategyHints.IsCardUsefulFor(gameState, card, CardStrategyHints.For.TagOperation)
                            || mCardStrategyHints.IsCardUsefulFor(gameState, card, CardStrategyHints.For.TagPunishment)
                            || mCardStrategyHints.IsCardUsefulFor(gameState, card, CardStrategyHints.For.FastAdvanceNow))
                        {
                            // The untargeted form is allowed only when the same card offers no
                            // targeted form.
                            if (action.Card2Id == -1)
                            {
                                return !actions.Exists(aam => aam.Card1Id == action.Card1Id && aam.Card2Id != -1); 
                            }
                            else if (gameState.GetInstanceFromId(action.Card2Id).Info.Side == PlayerSide.Runner)
                            {
                                // A Runner target is allowed only if it has the highest printed
                                // cost among all targets offered for this card; on a tie, the
                                // first one in order wins.
                                return action.Card2Id == gameState.GetInstanceListFromIds(actions.Where(aam => aam.Card1Id == action.Card1Id && aam.Card2Id != -1).Select(aam => aam.Card2Id)).OrderByDescending(c => c.Info.Cost).First().InstanceID;
                            } else
                            {
                                // Corp targets must be agendas, ambush cards or cards holding
                                // advancement tokens.
                                return CorpStrategy.IsResolvableOrActive(gameState, action.Card2Id);
                            }
                        }
                        return false;
                    } else if (action.Type == PlayerActionType.TagTrash)
                    {
                        return true;
                    }


                    if (action.Type == PlayerActionType.Score)
                    {
                        // Scoring is allowed unless the hints exclude it; all remaining action
                        // types, such as passing, are allowed.
                        if (mCardStrategyHints.IsActionExcluded(gameState, actions, action, new List<CardStrategyHints.For>()))
                        {
                            return false;
                        }
                    }
                    return true;
                }

                // A separate, larger search than the general one, using the closures above for
                // success, terminal state, value and action filter.
                var searchTree = new MonteCarloSearchTree(PlayerSide.Corporation, mCardDatabase, mCardStrategyHints, 400, 100, checkSuccess, checkTerminal, calculateValue, MonteCarloSearchTree.LogMode.Concise);
                searchTree.ProgressFunc = mProgressFunc;
                searchTree.ValidAction = validAction;
                // Decides whether a simulated card choice is worth exploring. An empty choice is
                // rejected, and install-trash choices are always accepted.
                searchTree.ValidCards = (gameState, cardIds, reason) =>
                {
                    if(cardIds.Count < 1)
                    {
                        return false;
                    }
                    if(reason == ChooseCardsRequestReason.InstallTrash)
                    {
                        return true;
                    }
                    List<CardInstance> cardInstances = gameState.GetInstanceListFromIds(cardIds);
                    AbilityInvocationData data = null;
                    List<RulesStateMachine> simStateStack = gameState.HACK_GetTimingEngine().DEBUG_GetStateStack();
                    // Ability data comes from an ExecutionContext, or, under an ActionProcedure,
                    // from a new invocation whose source is the pending action's first card.
                    if (simStateStack.Count > 0)
                    {
                        RulesStateMachine simState = simStateStack[simStateStack.Count - 1];
                        if(simState is ExecutionContext simContext)
                        {
                            data = simContext.AbilityActivation?.Data;
                        } else if (simState is ActionProcedure actionProcedure)
                        {
                            data = new AbilityInvocationData(gameState, gameState.HACK_GetTimingEngine()) { SourceCard = actionProcedure.PendingAction.Card1 };
                        }
                    }
                    // Accepted if the hints produce any best choice for the simulated request's
                    // deciding player.
                    if (mCardStrategyHints.GetBestCardsChoiceOrNull(gameState, cardInstances, data, gameState.HACK_GetGameSession().GetCurrentRequest().DecidingPlayer, reason) != null) { 
                        return true;
                    }

                    foreach(int id in cardIds)
                    {
                        // Otherwise accepted if any chosen card is an agenda, ambush or advanced
                        // card.
                        if(CorpStrategy.IsResolvableOrActive(gameState, id))
                        {
                            return true;
                        }
                    }
                    return false;
                };

                var run = searchTree.GetBestActions(mGameState.HACK_GetGameSession());
                if (run.MCSTNodes.Count > 0)
                {
                    var nodes = run.MCSTNodes;
                    // The first node's response is used only when the path's final node is marked
                    // Succeeded; otherwise the cascade continues.
                    if (nodes[nodes.Count - 1].Succeeded)
                    {
                        Log("Best action for score/trash/kill combo this turn is " + MonteCarloSearchTree.GetResponseAsString(run.MCSTNodes[0].Response, mGameState.HACK_GetGameSession(), run.MCSTNodes[0].DecidingPlayer));
                        return run.MCSTNodes[0].Response;
                    }
                }

                Log("None found");

                // Purge when runner cards hold many virus counters
                mLogicContext = "Considering purge action";
                // Each installed Runner card gets its own random threshold from RandomInclusive(2,
                // 10), and a purge is chosen as soon as one card's virus counters exceed it. A
                // card with 11 counters exceeds even the maximum.
                if (uniqueTypes.Contains(PlayerActionType.Purge))
                {
                    int maxVirusThreshold = 10;
                    int minVirusThreshold = 2;
                    foreach (CardInstance card in mGameState.GetInstalledRunnerCards())
                    {
                        int virusThreshold = CapriceRandomExtensions.RandomInclusive(minVirusThreshold, maxVirusThreshold);
                        if (card.VirusCounters > virusThreshold)
                        {
                            return new AvailableActionsResponse() { ChosenAction = legalOptions.First(option => option.Type == PlayerActionType.Purge) };
                        }
                    }
                }

                mLogicContext = "Considering advance action";
                // Advancing is considered only when the economy check passed; the hints pick the
                // card, and the matching legal advance is returned.
                if (economyInPlace)
                {
                    if (legalOptions.Any(aam => aam.Type == PlayerActionType.Advance))
                    {
                        var cardToAdvance = mCardStrategyHints.GetBestCardToAdvance(mGameState, legalOptions.Where(aam => aam.Type == PlayerActionType.Advance).Select(aam => mGameState.GetInstanceFromId(aam.Card1Id)).ToList(), false, true, Log);
                        if (cardToAdvance != null)
                        {
                            return new AvailableActionsResponse() { ChosenAction = legalOptions.First(aam => aam.Type == PlayerActionType.Advance && aam.Card1Id == cardToAdvance.InstanceID) };
                        }
                    }
                }
                Log("Nothing to advance" + (economyInPlace ? "" : " (can't afford it)"));

                // Try installing assets, upgrades, ice (not a consideration right now), agendas
                if (uniqueTypes.Contains(PlayerActionType.InstallCorp))
                {
                    mLogicContext = "Considering priority install";
                    // Priority installs use the same flags as the agenda-flood branch; the first
                    // ranked option wins.
                    var instOptions = mCardStrategyHints.GetRankedCorpInstallOptions(mGameState, legalOptions, new CardStrategyHints.RankedInstallFlags(true, true), Log);
                    if (instOptions.Count > 0)
                    {
                        return new AvailableActionsResponse() { ChosenAction = instOptions[0].Action };
                    }
                }

                Log("No obvious install options");
                mLogicContext = "Preparing economy options list";
                // Computed once, and it may be null. The branches below return it when economy is
                // lacking, when nothing better arises, or as the closing fallback.
                AvailableActionModel econOption = GetBestMainPhaseEconomyOption(legalOptions);

                mLogicContext = "Checking economy";
                // Debug detail: the credit pool, the summed printed cost of unrezzed installed
                // cards, and the highest printed cost in HQ, or "[None]". The cast to object lets
                // both branches of the conditional share a type.
                string detail = String.Format(" ({0}{1} in pool with {2} printed rez cost of unrezzed cards installed, and highest printed cost in hand is {3} )", mGameState.CorpCredits, Strings.CreditSymbol, mGameState.GetInstalledCorpCards().Sum(ic => ic.IsRezzed ? 0 : ic.Info.Cost), mGameState.HQ.Hand.Count > 0 ? (object)mGameState.HQ.Hand.OrderBy(c => c.Info.Cost).Last().Info.Cost : "[None]");
                if (!economyInPlace)
                {
                    Log("I am feeling poor" + detail);
                    if (econOption != null)
                    {
                        return new AvailableActionsResponse() { ChosenAction = econOption };
                    }
                }
                // A second, weaker economy check. When it fails, an economy action is taken now
                // only if it is something other than clicking for a credit.
                if (!mCardStrategyHints.IsSufficientEconomy(mGameState, PlayerSide.Corporation, false, 0))
                {
                    if(econOption != null && econOption.Type != PlayerActionType.ClickForCredit)
                    {
                        Log("Prioritising economy" + detail);
                        return new AvailableActionsResponse() { ChosenAction = econOption };
                    }
                    Log("Economy is a moderate priority" + detail);
                }
                else
                {
                    Log("Economy is not a high priority right now" + detail);
                }

                mLogicContext = "Checking space in hand";
                // Negative means HQ is over its limit. Zero with more than one click left also
                // counts as crowded, and triggers a non-priority install with default flags.
                var handSpace = mGameState.GetHandSize(PlayerSide.Corporation) - mGameState.HQ.Hand.Count;
                if (handSpace < 0 || (handSpace == 0 && mGameState.GetRemainingClicks(PlayerSide.Corporation) > 1))
                {
                    Log(String.Format("Got a lot of cards in hand (hand space = {0})", handSpace));
                    //ICE is only of interest at this point if you can afford it, which is already checked in "GetRankedCorpInstallOptions".
                    if (uniqueTypes.Contains(PlayerActionType.InstallCorp))
                    {
                        mLogicContext = "Considering non-priority install";
                        var instOptions = mCardStrategyHints.GetRankedCorpInstallOptions(mGameState, legalOptions, new CardStrategyHints.RankedInstallFlags(), Log);
                        if (instOptions.Count > 0)
                        {
                            return new AvailableActionsResponse() { ChosenAction = instOptions[0].Action };
                        }
                    }
                }

                mLogicContext = "End of AvailableActionsRequest";
                // Any economy option beats passing at this point.
                if (econOption != null)
                {
                    Log("Not sure what to do");
                    return new AvailableActionsResponse() { ChosenAction = econOption };
                }

                // Old fall back, to make a move at least
                var moveOption = legalOptions.FirstOrDefault(action => action.Type == PlayerActionType.PassPriority);
                if (moveOption != null)
                {
                    Log("Passing priority");
                    return new AvailableActionsResponse() { ChosenAction = moveOption };
                } else
                {
                    // At this point we're just down to spending clicks if we didn't pass priority
                    mLogicContext = "Uncertain, general best decision until pass priority";
                    // Reached only when passing is not offered; the simulation may return null,
                    // which leads to the random pick.
                    var simulatedDecision = mCardStrategyHints.GetBestGeneralDecisionUntilPassPriority(PlayerSide.Corporation, mGameState, mProgressFunc);
                    if (simulatedDecision != null)
                    {
                        return simulatedDecision;
                    }
                }

                // General fallback, basically means I'm undecided and want to play the options list through multiple times until it passes
                // to see if something arises
                string options = String.Join("; ", legalOptions.Select(opt => opt.GetAvailableActionString(mGameState)));
                Log("AvailableActionsRequest unhandled, choosing at random from " + options);
                // Last resort, a uniformly random legal option.
                return new AvailableActionsResponse() { ChosenAction = legalOptions.RandomEntry() };
            }

            // Simple options are resolved by the mulligan rule, then by card hints, then by the
            // general simulation.
            if (req is SelectSimpleOptionRequest sRequest)
            {
                int bestEffect = -1;
                // Pairs each enabled option with its index in the full list, so hints can return
                // original indices.
                var enabledOptions = new List<(int,string)>();
                for (int i = 0; i < sRequest.Options.Count; i++)
                {
                    if (!sRequest.EnabledOptions[i])
                    {
                        continue;
                    }
                    enabledOptions.Add((i, sRequest.Options[i]));
                }

                if (bestEffect < 0)
                {
                    // Detected by two enabled options, the second titled "Take a Mulligan". The
                    // Corp mulligans with fewer than two affordable ice or more than two agendas,
                    // choosing index 1 to mulligan and 0 to keep.
                    if (enabledOptions.Count == 2 && enabledOptions[1].Item2 == "Take a Mulligan")
                    {
                        mLogicContext = "Mulligan";
                        bool mulligan = false;
                        if (CardStrategyHints.GetAffordableIce(mGameState).Count < 2)
                        {
                            Log("Didn't draw enough ice");
                            mulligan = true;
                        } else if (mGameState.HQ.Hand.Sum(c => c.Info.Type == CardType.Agenda ? 1 : 0) > 2)
                        {
                            Log("Drew too many agendas");
                            mulligan = true;
                        } else
                        {
                            Log("This hand will do");
                            mulligan = false;
                        }
                        bestEffect = mulligan ? 1 : 0;
                    }

                }

                if(bestEffect < 0)
                {
                    AbilityInvocationData data = null;
                    // Top of the live state stack; only an ExecutionContext carries ability data
                    // for the hint.
                    RulesStateMachine topState = mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack()[mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack().Count - 1];
                    if (topState is ExecutionContext executionContext)
                    {
                        data = executionContext.AbilityActivation?.Data;
                    }
                    if (data != null)
                    {
                        // The hint returns -1 when it has no preference, which leaves bestEffect
                        // unresolved.
                        bestEffect = mCardStrategyHints.GetBestCardAbilitySimpleOptionIndex(mGameState, data, enabledOptions);
                        if(bestEffect > -1)
                        {
                            Log("Choosing based on card hint");
                        }
                    }
                }
                
                if (bestEffect > -1)
                {
                    return new SelectSimpleOptionResponse() { ChosenIndices = new List<int>() { bestEffect } };
                }

                string options = String.Join("; ", enabledOptions.Select(tuple => tuple.Item2));
                Log("SimpleOptionRequest unhandled, running short MCTS " + options);
                // The general search's first response is returned as is, whatever response type it
                // carries.
                return GetGeneralBestDecisionUntilPassPriority();
            }


            if (req is ChooseCardsRequest ccRequest)
            {
                // Card-choice hints receive the current rules state and the whole request; null
                // means no hint applies.
                ChooseCardsResponse response = mCardStrategyHints.GetBestChooseCardsResponseOrNull(mGameState, currentState, ccRequest);
                if(response != null)
                {
                    return response;
                }

                // Without constraints the pick is random between MinToChoose and MaxToChoose, with
                // or without repeats as the request allows.
                if(ccRequest.Constraints == null || ccRequest.Constraints.Count == 0)
                {
                    if (ccRequest.AllowDuplicates)
                    {
                        Log("ChooseCardsRequest nonunique unhandled, choosing at random");
                        return new ChooseCardsResponse { ChosenCards = ccRequest.OptionIds.RandomNonUniqueList(ccRequest.MinToChoose, ccRequest.MaxToChoose) };
                    }
                    Log("ChooseCardsRequest unique unhandled, choosing at random");
                    return new ChooseCardsResponse { ChosenCards = ccRequest.OptionIds.RandomUniqueList(ccRequest.MinToChoose, ccRequest.MaxToChoose) };
                }

                Log("ChooseCardsRequest with constraints unhandled, choosing at random");
                // Only the first constraint is used. Random unused indices are drawn and each
                // weight is kept only if it does not push the sum past the maximum, until the
                // minimum is reached. For example, min 3, max 4 and weights [2,3,1] with draws 0,
                // 1, 2 keep 2, skip 3 (5 > 4), keep 1, and stop at 3.
                int minimum = ccRequest.Constraints[0].MinimumSum;
                int maximum = ccRequest.Constraints[0].MaximumSum;
                int sum = 0;
                List<int> indices = Enumerable.Range(0, ccRequest.Constraints[0].Weights.Count).ToList();
                ChooseCardsResponse returnResponse = new ChooseCardsResponse { ChosenCards = new List<int>() };
                while (sum < minimum)
                {
                    int index = indices.RandomEntry();
                    indices.Remove(index);
                    int weight = ccRequest.Constraints[0].Weights[index];
                    if (sum + weight <= maximum)
                    {
                        sum += weight;
                        returnResponse.ChosenCards.Add(ccRequest.OptionIds[index]);
                    }
                }

                return returnResponse;
            }

            if (req is JackOutOrContinueDecisionRequest jococRequest)
            {
                // Jack-out decisions are a coin flip.
                return new JackOutOrContinueDecisionResponse() { Choice = CapriceRandomExtensions.mRng.Next(2) == 0 ? JackOutDecision.Continue : JackOutDecision.JackOut };
            }

            // Note this is for random effects (rolls) and discount effects
            if (req is NumericDecisionRequest nvRequest)
            {
                RulesStateMachine currentStateForEffectChoice = mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack()[mGameState.HACK_GetTimingEngine().DEBUG_GetStateStack().Count - 1];
                if (currentStateForEffectChoice is ExecutionContext executionContext)
                {
                    AbilityInvocationData data = executionContext.AbilityActivation?.Data;
                    if (data != null)
                    {
                        int bestEffect = mCardStrategyHints.GetBestCardAbilityNumericChoice(mGameState, data, nvRequest.Minimum, nvRequest.Maximum, nvRequest.MaxRunnerLinkIfTracing);
                        if (bestEffect > -1)
                        {
                            Log("Choosing based on card hint");
                            return new NumericDecisionResponse() { Value = bestEffect };
                        }
                    }
                }

                // Corp trace spend decision: If runner MU is known, sim if can beat it. Otherwise, don't overspend...might want to try 'crush' Runner storing credits 
                if(mGameState.TraceState == TraceState.CorpDeclare)
                {
                    Log(string.Format("Deciding trace spend up to a maximum of {0} (Base Strength: {1}, Max Link: {2})", nvRequest.Maximum, mGameState.TraceBaseStrength, nvRequest.MaxRunnerLinkIfTracing));
                    // Throws NotImplementedException whenever the trace minimum is anything other
                    // than zero.
                    if (nvRequest.Minimum != 0)
                    {
                        throw new NotImplementedException("Need to handle zero minimum Corp trace spend");
                    }

                    // The least spend that beats the Runner's maximum link. For example, max link
                    // 4 and base strength 3 give 2. A value of zero or below means the trace
                    // already wins, so nothing is spent.
                    int needed = nvRequest.MaxRunnerLinkIfTracing - mGameState.TraceBaseStrength + 1;
                    if(needed > 0)
                    {
                        // If even the full allowed spend cannot reach the needed amount, nothing
                        // is spent.
                        if(needed > nvRequest.Maximum)
                        {
                            Log("Even spending max credits still wouldn't ensure trace success, might as well save the credits");
                            // Trace target is larger than number of credits I have, so there's no point in spending them.
                            return new NumericDecisionResponse() { Value = 0 };
                        }

                        // Works on a session copy so the live game is untouched while the outcome
                        // is tested.
                        var session = mGameState.HACK_GetGameSession().CreateCopy();
                        // The copied state should also be in the same state, we can assume all the submitted responses took
                        session.SubmitResponse(new NumericDecisionResponse { Value = needed });
                        NumericDecisionRequest runnerTraceRequest = session.GetCurrentRequest() as NumericDecisionRequest;
                        // Assumes the Runner answers with its maximum allowed spend.
                        session.SubmitResponse(new NumericDecisionResponse { Value = runnerTraceRequest.Maximum });

                        // Passes priority for as long as the current request is an action request
                        // offering a pass.
                        while(session.GetCurrentRequest() is AvailableActionsRequest actionsRequest && actionsRequest.Actions.Any(a => a.Type == PlayerActionType.PassPriority))
                        {
                            session.SubmitResponse(new AvailableActionsResponse { ChosenAction = actionsRequest.Actions.First(a => a.Type == PlayerActionType.PassPriority) });
                        }

                        // Pays only if the copied game ends with no pending request and the
                        // Corporation as match winner; any other outcome spends 0.
                        if(session.GetCurrentRequest() == null && session.GameState.HACK_GetTimingEngine().GetMatchWinner() == PlayerSide.Corporation)
                        {
                            Log("Paying will lead to game win, so will pay!");
                            return new NumericDecisionResponse { Value = needed };
                        }

                        Log("Not sure how impactful this is going to be...might save my credits");
                        return new NumericDecisionResponse() { Value = 0 };
                    }

                    Log("Runner already can't meet trace, no need to spend");
                    return new NumericDecisionResponse() { Value = 0 };
                }

                Log("NumericDecisionRequest unhandled, choosing at random");
                // Random.Next excludes its upper bound, so adding 1 makes Maximum itself a
                // possible pick.
                return new NumericDecisionResponse() { Value = CapriceRandomExtensions.mRng.Next(nvRequest.Minimum, nvRequest.Maximum + 1) };
            }


            if (req is SelectServerRequest servRequest)
            {
                // Server choices are random among the offered ids.
                return new SelectServerResponse { Choice = servRequest.OptionIds.RandomEntry() };
            }

            if (req is ChooseNextAccessRequest cnaRequest) // ChooseNextAccessRequest may no longer be used? Doesn't seem like it. This request's data contents may be re-designed as well.
            {
                // Random access type; a known card id is chosen only for KnownCard, otherwise -1
                // is sent.
                NextAccessChoiceType tp = cnaRequest.AvailableTypes.RandomEntry();
                int cardId = -1;
                if (tp == NextAccessChoiceType.KnownCard)
                {
                    cardId = cnaRequest.KnownCardIds.RandomEntry();
                }

                return new ChooseNextAccessResponse { ChoiceType = tp, KnownCardId = cardId };
            }

            // Pays from card sources first, then the credit pool covers the rest. For example,
            // paying 5 with a card source of 2 and a pool of 10 gives card 2 then pool 3.
            if (req is SelectCreditSourcesRequest cssRequest)
            {
                SelectCreditSourcesResponse resp = new SelectCreditSourcesResponse { ChosenSources = new List<CreditSource>() };
                int numberToUse = cssRequest.AmountToPay;
                while (numberToUse > 0)
                {
                    // Each card source is used at most once, and only if it has a positive amount.
                    CreditSource source = cssRequest.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Card && src.Amount > 0 && !resp.ChosenSources.Any(chosen => chosen.CardId == src.CardId));
                    if(source != null)
                    {
                        int amountToUse = Math.Min(numberToUse, source.Amount);
                        CreditSource newSource = new CreditSource();
                        newSource.Amount = amountToUse;
                        newSource.CardId = source.CardId;
                        newSource.Type = source.Type;
                        resp.ChosenSources.Add(newSource);
                        numberToUse -= amountToUse;
                    } else
                    {
                        // The pool is expected to be among LegalSources and to cover the
                        // remainder, which the assert checks.
                        CreditSource poolSource = cssRequest.LegalSources.FirstOrDefault(src => src.Type == CreditSourceType.Pool);
                        int amountToUse = Math.Min(numberToUse, poolSource.Amount);
                        CreditSource newSource = new CreditSource();
                        newSource.Amount = amountToUse;
                        newSource.Type = CreditSourceType.Pool;
                        resp.ChosenSources.Add(newSource);
                        numberToUse -= amountToUse;
                        Asserts.True(numberToUse == 0, "");
                    }
                }
                return resp;
            }
            if (req is SelectSubroutinesRequest ssRequest)
            {
                // Subroutine selection is left entirely to the hints.
                return mCardStrategyHints.GetBestSubroutineToResolve(mGameState, currentState, ssRequest);
            }

            if (req is SelectCardNameRequest scnRequest)
            {
                // Any supported card title matching the type restriction and not prohibited may be
                // named. CardType.None means no restriction.
                List<string> validOptions = mCardDatabase.GetSupportedCards().Where(ci => scnRequest.CardTypeRestriction == CardType.None || scnRequest.CardTypeRestriction == ci.Type).Where(ci => scnRequest.ProhibitedCardNames == null || !scnRequest.ProhibitedCardNames.Contains(ci.Title)).Select(ci => ci.Title).Distinct().ToList();
                // Distinct stops duplicate titles from weighting the random pick.
                return new SelectCardNameResponse { Name = validOptions.RandomEntry() };
            }

            // Any request type not matched above ends in this exception.
            throw new Exception(string.Format("Didn't handle {0}", req));
        }

        /// <summary>
        /// Entry point for each decision. It prepares logs, caches and turn tracking, asks
        /// GetResponseInternal, may substitute a better action, then logs and records the result.
        /// </summary>
        public DecisionResponse GetResponse(DecisionRequest req)
        {
            // Only requests for the Corporation or for both sides are accepted.
            if (req.DecidingPlayer != PlayerSide.Corporation && req.DecidingPlayer != PlayerSide.Both)
            {
                throw new Exception("Corp AI was called when it is not Corp's turn to act");
            }
            // Copies the current log into the archive before clearing it, so each archive entry
            // holds one decision's lines.
            mArchivedLog.Add(mRecentLog.ToList());
            mRecentLog.Clear();

            // Clears both cached server-to-protect entries, keyed true and false, so the hints
            // recompute them for this decision.
            mCardStrategyHints.CorpCachedServerToProtect[true] = null;
            mCardStrategyHints.CorpCachedServerToProtect[false] = null;
            // Track the states!
            if (mGameState.TurnNumber > mStrategyStateCache.Turns)
            {
                // To do this properly, we need to go through the game sessions and collect history until we reach a session with a RulesSession that has proper turn number
                List<History> turnHistories = new List<History>();
                // One slot per turn number, 0 through the current turn, filled while walking back
                // through sessions.
                for (int i = 0; i < mGameState.TurnNumber + 1; i++)
                {
                    turnHistories.Add(null);
                }
                GameSession session = mGameState.HACK_GetGameSession();
                // Walks from the newest session back while its turn is still uncached, keeping the
                // first LastTurnHistory seen for each turn. For example, with 2 cached turns and
                // turn 4 current, slots 3 and 4 are filled.
                while (session != null && session.GameState.TurnNumber > mStrategyStateCache.Turns)
                {
                    if (turnHistories[session.GameState.TurnNumber] == null)
                    {
                        turnHistories[session.GameState.TurnNumber] = session.GameState.LastTurnHistory;
                    }
                    session = session.GetPreviousSession();
                }
                // Adds the recovered histories in ascending turn order and logs turns earlier than
                // the current one as catch-up.
                for (int i = 0; i < turnHistories.Count; i++)
                {
                    if (turnHistories[i] != null)
                    {
                        if (i < mGameState.TurnNumber)
                        {
                            Log(string.Format("Catching up history from Turn {0}", i));
                        }
                        mStrategyStateCache.AddTurn(turnHistories[i]);
                    }
                }
                Log(String.Format("Current Turn: {0}", mGameState.TurnNumber));
            }

            // Resets the stage label so earlier context does not leak into this decision's log.
            mLogicContext = "";
            var response = GetResponseInternal(req);
            string prettyResponse = response.ToString();
            if (response is AvailableActionsResponse actionsResponse)
            {
                AvailableActionsResponse originalResponse = actionsResponse;
                if(req is AvailableActionsRequest actionsRequest)
                {
                    List<AvailableActionModel> legalOptions = actionsRequest.Actions.Where(aam => aam.Type != PlayerActionType.Wish).ToList();
                    prettyResponse = actionsResponse.ChosenAction.GetAvailableActionString(mGameState);

                    // A chosen install may be swapped for an action the hints prefer to do first.
                    if (actionsResponse.ChosenAction.Type == PlayerActionType.InstallCorp)
                    {
                        var alternativeAM = mCardStrategyHints.GetBestActionInsteadOfInstall(mGameState, legalOptions, new List<AvailableActionModel> { originalResponse.ChosenAction });
                        if (alternativeAM != null)
                        {
                            actionsResponse = new AvailableActionsResponse() { ChosenAction = alternativeAM };
                        }
                    }
                    // Checked after the install swap, so a replacement that plays an operation can
                    // be swapped again.
                    if(actionsResponse.ChosenAction.Type == PlayerActionType.PlayEventOrOp)
                    {
                        var alternativeAM = mCardStrategyHints.GetBestActionInsteadOfPlay(mGameState, legalOptions, new List<AvailableActionModel> { actionsResponse.ChosenAction });
                        if (alternativeAM != null)
                        {
                            actionsResponse = new AvailableActionsResponse() { ChosenAction = alternativeAM };
                        }
                    } else if (actionsResponse.ChosenAction.Type == PlayerActionType.Rez) {
                        // Rezzes add their server to the log text, but not when the rez replaced
                        // an operation in this chain.
                        prettyResponse += String.Format(" in {0}", mGameState.GetInstanceFromId(actionsResponse.ChosenAction.Card1Id).Server);
                    }
                }
                // Replacements are new response objects, so comparing references shows whether a
                // swap happened.
                if (response != actionsResponse)
                {
                    response = actionsResponse;
                    Log("But it might be better to do this first");

                    prettyResponse += " replaced by " + actionsResponse.ChosenAction.GetAvailableActionString(mGameState);
                }
            }
            else if (response is SelectSimpleOptionResponse simpleOptionResponse && req is SelectSimpleOptionRequest simpleOptionRequest)
            {
                // Logs the text of the first chosen option.
                prettyResponse = simpleOptionRequest.Options[simpleOptionResponse.ChosenIndices[0]];
            }
            else if (req is ChooseCardsRequest cardsRequest && ((cardsRequest.Constraints == null || cardsRequest.Constraints.Count == 0) && !cardsRequest.AllowDuplicates) // Not using weighed/nonunique choices yet...but to protect from edge case
                && response is ChooseCardsResponse chooseCardsResponse && req is ChooseCardsRequest chooseCardRequest)
            {
                prettyResponse = String.Join(", ", chooseCardsResponse.ChosenCards.Select(card => mGameState.GetInstanceFromId(card)?.Info.Title + (mGameState.GetInstanceFromId(card)?.Server != null ? " in " + mGameState.GetInstanceFromId(card)?.Server : "") + (mGameState.GetInstanceFromId(card)?.HostParent != null ? " on " + mGameState.GetInstanceFromId(card)?.HostParent + (mGameState.GetInstanceFromId(card)?.HostParent?.Server != null ? " in " + mGameState.GetInstanceFromId(card)?.HostParent?.Server : "") : "")));
            }
            else if (response is NumericDecisionResponse numericResponse && req is NumericDecisionRequest numericRequest)
            {
                prettyResponse = "Choose " + numericResponse.Value;
            }
            else if (response is SelectSubroutinesResponse subroutinesResponse && req is SelectSubroutinesRequest subroutinesRequest)
            {
                List<string> prettySubs = new List<string>();
                // ChosenCards and ChosenIndices are read in parallel: each index picks a
                // subroutine text on the card at the same position.
                for (int i = 0; i < subroutinesResponse.ChosenIndices.Count; i++)
                {
                    CardInstance card = mGameState.GetInstanceFromId(subroutinesResponse.ChosenCards[i]);
                    prettySubs.Add(card.GetFinalSubroutineTextList()[subroutinesResponse.ChosenIndices[i]] + " on " + card.Info.Title);
                }
                prettyResponse = "Choose " + String.Join(", ", prettySubs);
            }
            Log("[Response] " + prettyResponse);
            LastResponse = response;
            // The hints receive the final response too, so later hint calls can see what the Corp
            // chose last.
            mCardStrategyHints.CorpLastResponse = response;
            return response;
        }

        /// <summary>
        /// True for agendas, ambush cards and any card holding advancement tokens; false when the
        /// id has no instance.
        /// </summary>
        internal static bool IsResolvableOrActive(CGameState gameState, int cardId)
        {
            CardInstance card = gameState.GetInstanceFromId(cardId);
            if (card == null)
            {
                return false;
            }
            return card.Info.Type == CardType.Agenda || card.GetFinalSubtypes().Contains(Subtype.Ambush) || card.AdvancementTokens > 0;
        }
    }
}
