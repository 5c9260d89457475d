using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using UnityEngine;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        public static List<(AvailableActionModel, AvailableAction)> GenerateAvailableActionTuplesForState(CGameState gameState, List<AvailableActionModel> models)
        {
            return models.Select(model => GenerateAvailableActionTupleForState(gameState, model)).ToList();
        }

        /// <summary>
        /// Corp branch: true when the Corp's base credit pool covers the summed rez costs of its
        /// most expensive unrezzed installed cards, plus buffer. With tight, only the three dearest
        /// count and unrezzed ICE on empty servers is skipped. With !tight, every unrezzed rezzable
        /// card counts, and so does the costliest card in HQ. Runner branch: only tight is handled;
        /// !tight throws.
        /// </summary>
        public bool IsSufficientEconomy(CGameState gameState, PlayerSide playerSide, bool tight = true, int buffer = 0)
        {
            if (playerSide == PlayerSide.Corporation)
            {
                int rezCostsTargetReservation = 0;
                //crude way of adding the most expensive card in hand into consideration, this is not used if a trace or influence/link are involved but can be important for ice choice
                if (!tight && gameState.HQ.Hand.Count > 0)
                {
                    // OrderBy is ascending, so Last() is the highest printed cost in HQ. Example:
                    // hand costs 0, 3, 5 add 5 to buffer.
                    buffer += gameState.HQ.Hand.OrderBy(c => c.Info.Cost).Last().Info.Cost;
                }

                List<CardInstance> cards = gameState.GetInstalledCorpCards();
                List<int> rezCosts = new List<int>();
                foreach (var card in cards)
                {
                    if (card.IsRezzableType && !card.IsRezzed)
                    {
                        if (card.Info.Type == CardType.ICE)
                        {
                            // In tight mode, ICE guarding an empty server is not worth reserving
                            // for. In loose mode, all unrezzed ICE is counted.
                            if (!IsEmptyServer(gameState, gameState.GetServerByCardInstance(card)) || !tight)
                            {
                                rezCosts.Add(gameState.GetRezCost(card).Credits);
                            }
                        }
                        else
                        {
                            rezCosts.Add(gameState.GetRezCost(card).Credits);
                        }
                    }
                }
                int rezCount = rezCosts.Count;

                if (tight)
                {
                    // Tight mode caps the reservation at the three most expensive rezzes. If fewer
                    // than three costs were collected, the loop bound on rezCosts.Count stops
                    // early.
                    rezCount = 3;
                }

                // Descending sort, so the first rezCount entries are the most expensive rezzes.
                // Example: costs 2, 8, 5, 4 with rezCount 3 sum to 8+5+4 = 17.
                rezCosts.Sort((a, b) => b.CompareTo(a));
                for (int i = 0; i < rezCosts.Count && i < rezCount; ++i)
                {
                    rezCostsTargetReservation += rezCosts[i];
                }

                int corpCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
                int runnerCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
                // When the Corp already out-credits the Runner, the reservation is capped at 12.
                // Example: 17 becomes 12, so 12+buffer credits is enough.
                if (rezCostsTargetReservation > 12 && corpCredits > runnerCredits)
                {
                    rezCostsTargetReservation = 12;
                }

                // A shortfall of even one credit returns false. Being exactly equal counts as
                // sufficient.
                if (corpCredits < (rezCostsTargetReservation + buffer))
                {
                    return false;
                }

                return true;
            }else{
                if (!tight)
                {
                    throw new NotImplementedException("IsSufficientEconomy \"tight\" not implemented for Runner");
                }

                // rough rule of thumb: 
                // without ice in the game, runners are always vulnerable to escalating agenda giveaways
                // with ice in the game, runners are vulnerable against remote servers as it's more about economic win than tempo at that point
                // this is to avoid runners hoarding too much wealth as it becomes a vulnerability to giveaway action
                int reserveArmour = 12;
                // Counts servers that have at least one ICE. None gives a threshold of 2, exactly
                // one gives 7, and two or more give 12.
                if (gameState.Servers.Count(s => s.Ice.Count > 0) < 1)
                {
                    reserveArmour = 2;
                }
                else if (gameState.Servers.Count(s => s.Ice.Count > 0) < 2)
                {
                    reserveArmour = 7;
                }

                // Strictly greater than: a Runner holding exactly reserveArmour+buffer credits is
                // not sufficient.
                return gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) > (reserveArmour + buffer);
            }
        }

        /// <summary>
        /// Returns the best single action that would boost a run on serverToCheck, with a combined
        /// latent value, and the whole number of extra cards expected to be accessed. The action is
        /// null when nothing beat zero.
        /// </summary>
        public (ActionValue, int) GetExtraPotentialForRunOnServer(CGameState gameState, List<AvailableActionModel> actions, Server serverToCheck)
        {
            AvailableActionModel buffed = null; // the value of a boost before looking around
            double bufferedValue = 0.0;
            int extraCardValue = 0;
            double latentExtraCardValue = 0.0;
            AvailableActionModel latentExtraCardValueAction = null; // the value added by the best extra card access

            double latentRunAccessValue = 0.5; // 0.0 if no extra, 0.5 if sharing 50% of runs, 1.0 if every run
            double installedAccessValue = 0.0; // main latent run access granter asset

            // apply continuous access gainers (e.g. quads in archives, exoskeleton on HQ)
            // assume every run has it
            foreach (CardInstance card in gameState.GetInstalledCards())
            {
                // Sums the extra-access values of every installed card. The total is truncated to
                // int before it is used as an access count below.
                installedAccessValue += GetAdditionalRunAccessInstalledValue(gameState, actions, card, serverToCheck);
            }
            // Baseline extra accesses from installed cards alone. The granter and the final tally
            // are both measured against it.
            double currentCount = GetCountExtraCardsThatWouldBeAccessed(gameState, serverToCheck, (int)installedAccessValue); // for thresholds (e.g. inject TFC)

            // check if some card like elevenouse or telework model could help
            ActionValue runGranter = GetBestAdditionalRunAccess(gameState, actions, serverToCheck);
            if (runGranter != null && runGranter.Action != null && gameState.GetInstanceFromId(runGranter.Action.Card1Id) != null)
            {
                double totalValue = installedAccessValue + runGranter.Value;
                double accessedCount = GetCountExtraCardsThatWouldBeAccessed(gameState, serverToCheck, (int)totalValue);
                // Only the extra cards the granter adds beyond the baseline count. Example:
                // baseline 1, with granter 3, gives actualGrantValue 2, weighted to 1.0 at 0.5.
                double actualGrantValue = accessedCount - currentCount;
                if (actualGrantValue > 0)
                {
                    // Grants are weighted by latentRunAccessValue (0.5), on the view that such an
                    // access applies to about half of runs.
                    double value = actualGrantValue * latentRunAccessValue;
                    if (latentExtraCardValue < value)
                    {
                        latentExtraCardValue = value;
                        latentExtraCardValueAction = runGranter.Action;
                        extraCardValue = (int)actualGrantValue;
                    }
                }
            }

            // check if for e.g. inject, any card in hand could help
            ActionValue runPotential = GetBestAdditionalRunPotential(gameState, actions, serverToCheck);
            if (runPotential != null && runPotential.Action != null && gameState.GetInstanceFromId(runPotential.Action.Card1Id) != null)
            {
                // Hand-card potential competes against the granter result. Only the larger of the
                // two is kept, so they are never added together.
                double value = runPotential.Value; // where value is the relative value, e.g. 0.7, not the actual accessed amount because there is a cost involved
                if (latentExtraCardValue < value)
                {
                    latentExtraCardValue = value;
                    latentExtraCardValueAction = runPotential.Action;
                }
            }

            // make preparing a run more likely than rushing in unprepared
            if (latentExtraCardValue > 0.0 && latentExtraCardValueAction != null)
            {
                bufferedValue += latentExtraCardValue;
                buffed = latentExtraCardValueAction;
            }

            // reactive run potential from installed cards (e.g. consume after run)
            foreach (CardInstance card in gameState.GetInstalledCards())
            {
                // Installed reactive potential is added on top of the chosen action's value,
                // whether or not an action was chosen.
                bufferedValue += GetAdditionalRunPotentialInstalledValue(gameState, actions, card, serverToCheck);
            }

            // Baseline extra accesses are added at the same 0.5 weight. extraCardValue gets the
            // truncated baseline plus any granter extras recorded above.
            bufferedValue += currentCount * latentRunAccessValue;
            extraCardValue += (int)currentCount;

            return (new ActionValue(buffed, bufferedValue), extraCardValue);
        }

        public static Server GetRunServer(CGameState gameState)
        {
            return gameState.HACK_GetTimingEngine().GetRunServer();
        }

        public static bool IsApproachingServer(CGameState gameState, Server server)
        {
            // Approaching the server itself means the paid-ability window after movement with no
            // ICE left to pass, on the server currently being run.
            return gameState.RunState == RunState.Movement_PaidAbility2 &&
                gameState.IceRemainingInRun == 0 &&
                GetRunServer(gameState) == server;
        }

        public static bool IsApproachingServer(CGameState gameState)
        {
            return gameState.RunState == RunState.Movement_PaidAbility2 && gameState.IceRemainingInRun == 0;
        }

        public bool IsApproachingCriticalServer(CGameState gameState)
        {
            return IsApproachingServer(gameState) && IsServerCriticalToDefend(gameState, GetRunServer(gameState));
        }

        /// <summary>
        /// Returns remotes that have ICE and no live agenda or asset in the root, sorted from
        /// highest to lowest protection value. Upgrades and obsolete cards do not make a remote
        /// non-empty.
        /// </summary>
        public List<RemoteServer> GetEmptyProtectedRemotes(CGameState gameState)
        {
            List<RemoteServer> protectedRemotes = new List<RemoteServer>();
            List<double> protectionValues = new List<double>();
            foreach (var server in gameState.RemoteServers)
            {
                // check if remote is actually empty
                bool isEmpty = true;
                foreach (var card in server.Root)
                {
                    if (card.Info.Type == CardType.Agenda || card.Info.Type == CardType.Asset)
                    {
                        if (!IsCardObsolete(gameState, card))
                        {
                            isEmpty = false; // cannot consider upgrades non-empty
                        }
                    }
                }

                // check if it has ice and is protected by the ice (i.e. no upgrades like Bad Pub)
                if (server.Ice.Count > 0 && isEmpty)
                {
                    double targetValue = GetServerCurrentProtectionValue(gameState, server);

                    // insert in order from most protected to least
                    int index = 0;
                    // Strict > places a new server before existing entries with equal value. Ties
                    // therefore end up newest first, and the two lists stay aligned by index.
                    while (index < protectionValues.Count && protectionValues[index] > targetValue)
                    {
                        ++index;
                    }

                    protectedRemotes.Insert(index, server);
                    protectionValues.Insert(index, targetValue);
                }
            }

            return protectedRemotes;
        }

        public bool GetWhetherToBasicTrashAccessedCard (CGameState gameState, List<AvailableActionModel> options)
        {
            int trashCost = gameState.GetFinalCardAccessTrashCosts(gameState.AccessedCard).Credits;
            // The Runner pays to trash if its economy is sufficient, the trash is free, the card
            // is Hostile, or there is another stated reason.
            bool shouldPayToTrash = IsSufficientEconomy(gameState, PlayerSide.Runner) || 
                trashCost < 1 || 
                gameState.AccessedCard.GetFinalSubtypes().Contains(Subtype.Hostile) || 
                IsGivenReasonToTrash(gameState, gameState.AccessedCard);
            if (!shouldPayToTrash)
            {
                // Otherwise it still trashes when the credit sources other than base credits can
                // cover the cost on their own, so the credit pool is left untouched.
                if (gameState.GetLegalCreditSources(PlayerSide.Runner, SpendingType.TrashCorp, gameState.AccessedCard).Where(s => s.Type != CreditSourceType.Pool).Sum(s => s.Amount) >= trashCost)
                {
                    shouldPayToTrash = true;
                }
            }
            if (shouldPayToTrash)
            {
                // First() throws if options has no BasicAccessTrash entry. Callers must offer one
                // whenever the logic may reach this point.
                AvailableActionModel optimalTrash = options.First(aam => aam.Type == PlayerActionType.BasicAccessTrash);
                int backUp = optimalTrash.Card1Id;
                // The shared model is given the accessed card's id just for the exclusion check,
                // then restored. Any exception thrown in between would leave the model altered.
                optimalTrash.Card1Id = gameState.AccessedCard.InstanceID;
                bool valid = !IsActionExcluded(gameState, options, optimalTrash, new List<CardStrategyHints.For>());
                optimalTrash.Card1Id = backUp;
                if (valid)
                {
                    return true;
                }
            }

            return false;
        }

        public PlayerSide GetPlayerTurn(CGameState gameState)
        {
            Turn turn = gameState.HACK_GetTimingEngine().GetCurrentTurn();
            // With no current turn, None is returned, and None matches neither side.
            return turn != null ? turn.ActivePlayer : PlayerSide.None;
        }

        /// <summary>
        /// Searches this turn for a line of play that reaches all three targets (credits, hand
        /// size, clicks left) without running. Only cards in hand or the discard pile may be played
        /// or installed. Returns the first response of that line, or null when the best path does
        /// not succeed. Only valid when an action decision is pending.
        /// </summary>
        public AvailableActionsResponse GetBestDecisionToMeetTargetWithoutRunOrNull(PlayerSide playerSide, CGameState gameState, Action<int, float> progressFunc, int targetCreditsInPool, int targetCardsInHand, int targetClicks, Action<string> logFunc = null)
        {
            if (!(gameState.HACK_GetGameSession().GetCurrentRequest() is AvailableActionsRequest))
            {
                throw new NotImplementedException("GetBestDecisionToMeetTargetWithoutRunOrNull is not designed to be called for non-action decisions");
            }

            int creditsInPool = gameState.GetBaseCreditPoolForPlayer(playerSide);
            int cardsInHand = playerSide == PlayerSide.Corporation ? gameState.HQ.Hand.Count : gameState.Grip.Count;
            int actionLimit = gameState.GetRemainingClicks(playerSide);

            logFunc?.Invoke($"Running a search to try to get at least {targetCardsInHand} cards in hand (from {cardsInHand}), {targetCreditsInPool} credits in pool (from {creditsInPool}) and {targetClicks} clicks remaining (from {actionLimit}), without making a run or cheating");
            // Ids are captured before the search, so cards drawn during simulation are never
            // allowed to be played or installed.
            List<int> cardInstancesPermittedToPlayOrInstall = (playerSide == PlayerSide.Corporation ? gameState.HQ.Hand.Concat<CardInstance>(gameState.Archives.Discard) : gameState.Grip.Concat<CardInstance>(gameState.Heap)).Select(c => c.InstanceID).ToList();

            // Success needs every target met at once, using >= for each of the three.
            var tree = new MonteCarloSearchTree(playerSide, mCardDatabase, this, 100, 50,
                (session, decision) => {
                    int newCreditsInPool = session.GameState.GetBaseCreditPoolForPlayer(playerSide);
                    int newCardsInHand = playerSide == PlayerSide.Corporation ? session.GameState.HQ.Hand.Count : session.GameState.Grip.Count;
                    int newActionLimit = session.GameState.GetRemainingClicks(playerSide);
                    return (newCreditsInPool >= targetCreditsInPool && newCardsInHand >= targetCardsInHand && newActionLimit >= targetClicks);
                },
                (session, decision) => {
                    // A simulation ends as soon as a run starts or the turn passes to the other
                    // side.
                    if (session.TimingEngine.GetRunState() != RunState.None || GetPlayerTurn(session.GameState) != playerSide)
                    {
                        return true;
                    }
                    return false;
                },
                (session, decision, succeeded) => {
                    // this is a rough calculation, we don't want to stop early if certain factors are hit, because it should try to take advantage of whatever moves significantly benefit the player
                    // e.g. if turning an agenda completes a perfect quad turn, the rest of the turn should be modelled after turning the agenda because it enables huge patterns
                    // and is not purely about winning immediately

                    int newCreditsInPool = session.GameState.GetBaseCreditPoolForPlayer(playerSide);
                    int newCardsInHand = playerSide == PlayerSide.Corporation ? session.GameState.HQ.Hand.Count : session.GameState.Grip.Count;
                    int newActionLimit = session.GameState.GetRemainingClicks(playerSide);
                    int newRigCount = playerSide == PlayerSide.Corporation ? session.GameState.GetInstalledCorpCards().Count : session.GameState.GetInstalledRunnerCards().Count;
                    // Scoring favours credits most, then installed cards, clicks left and hand
                    // size, so ties among successful lines lean toward resources kept.
                    double result = 0.0f;
                    result += 0.1 * newCreditsInPool;
                    result += 0.01 * newCardsInHand;
                    result += 0.02 * newActionLimit;
                    result += 0.03 * newRigCount;

                    if (playerSide == PlayerSide.Runner)
                    {
                        // The sign is flipped twice for the Runner. The Corp-win bonus added
                        // between the flips counts against the Runner, while the resource terms
                        // end up positive for the Runner.
                        result *= -1;
                    }

                    // maximise corp score across the sims but give a very strong boost for winning
                    // this enables the ai to understand e.g. biotic + scorched fssg tridemanused start at 5 clicks (on 9 clicks)
                    if (session.GameState.MatchState == MatchState.Ended)
                    {
                        if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
                        {
                            result += 10;
                        }
                    }

                    if (playerSide == PlayerSide.Runner)
                    {
                        result *= -1;
                    }

                    return result;
                },
                MonteCarloSearchTree.LogMode.Concise) {
                    ProgressFunc = progressFunc,
                    RequireValidRootAction = true,
                    ValidAction = ((o, action, actions) => {
                        if (action.Type == PlayerActionType.Run)
                        {
                            return false;
                        }
                        if (action.Type == PlayerActionType.PlayEventOrOp || action.Type == PlayerActionType.InstallCorp || action.Type == PlayerActionType.InstallRunner)
                        {
                            if (!cardInstancesPermittedToPlayOrInstall.Contains(action.Card1Id))
                            {
                                return false;
                            }
                        }
                        // A simulated Runner must not use Rez actions on cards it could not know
                        // about, so the search does not rely on hidden information.
                        if (playerSide == PlayerSide.Runner && action.Type == PlayerActionType.Rez && !IsCardKnownToRunner(o.GetInstanceFromId(action.Card1Id)))
                        {
                            return false;
                        }
                        return true;
                    })
                };
            RunPath winPath = tree.GetBestActions(gameState.HACK_GetGameSession());
            if (winPath.MCSTNodes.Count == 0 || winPath.MCSTNodes[0].Succeeded == false)
            {
                logFunc?.Invoke("Target could not be reached this turn");
                return null;
            }

            AvailableActionsResponse response = winPath.MCSTNodes[0].Response as AvailableActionsResponse;
            if (response != null)
            {
                logFunc?.Invoke($"Target should be possible, start with {response.ChosenAction.GetAvailableActionString(gameState)}");
                return response;
            }

            throw new NotImplementedException(string.Format("GetBestDecisionToMeetTargetWithoutRunOrNull should return an action response or null, but is returning {0}", winPath.MCSTNodes[0].Response));
        }

        /// <summary>
        /// Searches for the best decision until priority is passed. Each line is scored by how much
        /// the Corp-minus-Runner differences in score, credits, installed cards and hand size moved
        /// from the starting position. The result is mirrored for the Runner. Throws if the search
        /// produces no nodes.
        /// </summary>
        public DecisionResponse GetBestGeneralDecisionUntilPassPriority(PlayerSide playerSide, CGameState gameState, Action<int, float> progressFunc)
        {
            double initialScoreDifference = gameState.CorpScore - gameState.RunnerScore;
            double initialCreditDifference = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
            double initialInstalledCardsDifference = gameState.GetInstalledCorpCards().Count - gameState.GetInstalledRunnerCards().Count;
            double initialHandDifference = gameState.HQ.Hand.Count - gameState.Grip.Count;

            bool checkSuccess(GameSession session, DecisionResponse decision)
            {
                return true;
            }
            bool checkTerminal(GameSession session, DecisionResponse decision)
            {
                return false; // will explore until the end of the static window
            }
            double calculateScore(GameSession session, DecisionResponse decision, bool succeeded)
            {
                // this is a rough calculation, we don't want to stop early if certain factors are hit, because it should try to take advantage of whatever moves significantly benefit the player
                // e.g. if turning an agenda completes a perfect quad turn, the rest of the turn should be modelled after turning the agenda because it enables huge patterns
                // and is not purely about winning immediately
                double newScoreDifference = session.GameState.CorpScore - session.GameState.RunnerScore;
                double newCreditDifference = session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) - session.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner);
                double newInstalledCardsDifference = session.GameState.GetInstalledCorpCards().Count - session.GameState.GetInstalledRunnerCards().Count;
                double newHandDifference = session.GameState.HQ.Hand.Count - session.GameState.Grip.Count;

                double result = 0.0;
                // Example: agenda score going from +1 to +3 adds 0.2, and credit difference going
                // from 0 to +5 adds 0.05.
                result += 0.1 * (newScoreDifference - initialScoreDifference);
                result += 0.01 * (newCreditDifference - initialCreditDifference);
                result += 0.02 * (newInstalledCardsDifference - initialInstalledCardsDifference);
                result += 0.03 * (newHandDifference - initialHandDifference);

                // maximise corp score across the sims but give a very strong boost for winning
                // this enables the ai to understand e.g. biotic + scorched fssg tridemanused start at 5 clicks (on 9 clicks)
                if (session.GameState.MatchState == MatchState.Ended)
                {
                    if (session.GameState.MatchEndReason == MatchEndReason.CorpWinViaFlatline || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaAgendaPoints || session.GameState.MatchEndReason == MatchEndReason.CorpWinViaCardEffect)
                    {
                        result += 10;
                    }
                }
                // A single flip here, unlike the double flip above. Every term, including the win
                // bonus, is reversed for the Runner.
                if (playerSide == PlayerSide.Runner)
                {
                    result *= -1;
                }

                return result;
            }

            bool chooseValidAction(CGameState actionGameState, AvailableActionModel action, List<AvailableActionModel> actions)
            {
                if (action.Type == PlayerActionType.PassPriority)
                {
                    // this also gets handled in the main loop
                    return false;
                }
                // Exclusion rules only apply to actions tied to an existing card instance.
                // Card-less actions skip that check.
                if (actionGameState.GetInstanceFromId(action.Card1Id) != null)
                {
                    if (IsActionExcluded(actionGameState, actions, action, GetAllPurposes()))
                    {
                        return false;
                    }
                }
                return true;
            }

            var tree = new MonteCarloSearchTree(playerSide, mCardDatabase, this, 100, 10,
                checkSuccess,
                checkTerminal,
                calculateScore,
                MonteCarloSearchTree.LogMode.Concise)
            {
                ProgressFunc = progressFunc,
                RequireValidRootAction = false,
                ValidAction = chooseValidAction
            };
            RunPath winPath = tree.GetBestActions(gameState.HACK_GetGameSession());
            if (winPath.MCSTNodes.Count == 0)
            {
                throw new Exception("MCST found 0 responses");
            }
            else
            {
                return winPath.MCSTNodes[0].Response;
            }
        }

        public bool IsIcebreakerWithLimitedStrength(CGameState gameState, CardInstance breakerCard)
        {
            if (breakerCard == null)
            {
                return false;
            }

            if (IsCardUsefulFor(gameState, breakerCard, CardStrategyHints.For.LimitedStrength))
            {
                return true;
            }

            return false;
        }

        public bool IsServerProtectionWeak(CGameState gameState, Server server, PlayerSide askingPlayer)
        {
            if (askingPlayer != PlayerSide.Corporation)
            {
                throw new NotImplementedException("For Corp use only");
            }

            if (server == null)
            {
                throw new NotImplementedException("null server not handled");
            }
            double protection = GetServerCurrentProtectionValue(gameState, server);
            // Protection counts as weak when it is below half of the Runner's credits. Example: a
            // Runner with 10 credits makes anything under 5.0 weak.
            return protection < gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) * 0.5;
        }

        public bool IsScoringServer(CGameState gameState, Server server)
        {
            if (server == null)
            {
                return false;
            }

            // Only remotes can be scoring servers. Any agenda, ambush or scoring upgrade in the
            // root makes one a scoring server straight away.
            if (server is RemoteServer)
            {
                foreach (var card in server.Root)
                {
                    if (IsCardUsefulFor(gameState, card, CardStrategyHints.For.ScoringUpgrade))
                    {
                        return true;
                    }
                    if (card.Info.Type == CardType.Agenda)
                    {
                        return true;
                    }
                    if (card.GetFinalSubtypes().Contains(Subtype.Ambush))
                    {
                        return true;
                    }
                }

                double weakestProtectionValueScoringRemote = GetServerCurrentProtectionValue(gameState, server);
                
                double weakestProtectionValueScoringCentralServer = GetServerCurrentProtectionValue(gameState, gameState.HQ);

                // some agenda swapping might be involved
                if (gameState.HACK_GetTimingEngine().GetRunState() != RunState.None && gameState.CurrentServer == gameState.HQ)
                {
                    // During a run on HQ, HQ's contents value is taken off its protection, so it
                    // can look weaker than the remote being judged.
                    weakestProtectionValueScoringCentralServer -= GetServerContentsValue(gameState, gameState.HQ); // no race condition involved if this is for action selection
                }

                double archivesProtectionValue = GetServerCurrentProtectionValue(gameState, gameState.Archives);
                // Archives replaces HQ as the weakest central when it is weaker than HQ's
                // protection scaled by the chance that Archives leads through to HQ.
                if (archivesProtectionValue < weakestProtectionValueScoringCentralServer * GetChanceArchivesIsBackdoorToHQ(gameState))
                {
                    weakestProtectionValueScoringCentralServer = archivesProtectionValue;
                }

                // also very counter intuitive but archives can be prioritised if cards are being mulled back to archives
                if (GetCountHighValueTargetsInHand(gameState) > gameState.GetHandSize(PlayerSide.Corporation) - 1)
                {
                    weakestProtectionValueScoringCentralServer = GetServerCurrentProtectionValue(gameState, gameState.Archives);
                }

                // A remote weaker than the weakest central is never picked as the scoring server.
                if (weakestProtectionValueScoringRemote < weakestProtectionValueScoringCentralServer)
                {
                    return false;
                }
                
                // don't want to overfill scoring remotes, so favor this one less if it's more expensive than a cheaper protected card, even if it would be stronger
                List<RemoteServer> emptyProtectedRemotes = GetEmptyProtectedRemotes(gameState).Where(s => !s.Root.Where(c => c.Info.Type == CardType.Upgrade).Any(c => IsCardUsefulFor(gameState, c, CardStrategyHints.For.ScoringUpgrade))).ToList();
                // Of the empty, protected remotes without scoring upgrades, only the most
                // protected one qualifies.
                if (emptyProtectedRemotes.Count > 0 && server == emptyProtectedRemotes[0])
                {
                    return true;
                }
            }

            return false;
        }

        // this is a very specific test for whether to install an agenda or not. Emptiness defined tightly
        public bool IsEmptyServer(CGameState gameState, Server server)
        {
            // A null server counts as empty.
            if (server == null)
            {
                // treat unresolved action as 'ignore this'
                return true;
            }

            if (server.Root.Count > 0)
            {
                // A root holding only one obsolete card still counts as empty. Two or more cards,
                // even obsolete ones, do not.
                if (server.Root.Count == 1 && IsCardObsolete(gameState, server.Root[0]))
                {
                    return true;
                }
                return false;
            }

            if (server is CentralServer)
            {
                if (server.GetCardsInServer().Count > 0)
                {
                    return false;
                }
            }
            
            return true;
        }

        public bool IsReservedServer(CGameState gameState, Server server)
        {
            if (!IsEmptyServer(gameState, server)) // e.g. agendas in remote outside current strategy
            {
                return true;
            }
            
            // cover scoring remotes and open server outnumber/remote joust draw dead avoidance
            if (IsScoringServer(gameState, server))
            {
                // An empty scoring server is reserved only if it has root cards or HQ holds
                // high-value targets.
                if (server.Root.Count > 0 || GetCountHighValueTargetsInHand(gameState) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        // the ice located above, and outside, the current server in the server structure.
        public static int GetIcePositionInServer(CardInstance iceCard, Server server)
        {
            // Returns the ICE's index in the server. If the ICE is not there, Ice.Count is
            // returned, which counts every ICE in the server as lying before it.
            if (server == null)
            {
                return 0;
            }

            int position = server.Ice.IndexOf(iceCard);
            if (position > -1)
            {
                return position;
            }

            return server.Ice.Count;
        }

        public int GetServerValue(CGameState gameState, Server server)
        {
            if (server == null)
            {
                return 0;
            }
            return server.Root.Where( card => IsHighValueTarget(gameState, card)).ToList().Count;
        }

        public static CardInstance GetBestIceToLeaveUnrezzedForAmbush(CGameState gameState, Server server, Action<string> logFunc = null)
        {
            CardInstance bestIce = null;
            // Only applies to the server under the current run, when the Corp has under 6 credits
            // and the server is an ambush server. Otherwise the result is null.
            if (server == gameState.HACK_GetTimingEngine().GetRunServer() && gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) < 6 && CorpStrategy.IsAmbushServer(server))
            {
                foreach (var ice in server.Ice)
                {
                    if (!ice.IsRezzed)
                    {
                        foreach (var subroutine in ice.GetFinalSubroutineTextList())
                        {
                            // Among unrezzed ICE with an end-the-run subroutine, the one with the
                            // highest rez cost is kept. Ties keep the first found.
                            if (subroutine.Contains("nd the run"))
                            {
                                if (bestIce == null)
                                {
                                    bestIce = ice;
                                }
                                else
                                {
                                    if (gameState.GetRezCost(ice).Credits > gameState.GetRezCost(bestIce).Credits)
                                    {
                                        bestIce = ice;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            logFunc?.Invoke("Best ice to leave unrezzed for ambush is: " + bestIce?.Info.Title);
            return bestIce;
        }

        // always considers whether another server is ordered last to determine whether this server is unrezzed
        public bool IsIceWorthRezzing(CGameState gameState, CardInstance iceCard, Server iceServer, Action<string> logFunc = null) 
        {
            bool shouldRez = true;
            Costs costs = gameState.GetRezCost(iceCard);
            List<CardComparisonData> unrezzedCards = new List<CardComparisonData>();
            int valueOfServer = GetServerValue(gameState, iceServer);

            // its theoretically possible to need to rez ice to preserve other ice, this adds up to 5 cards to the evaluation (but is very likely to be exactly 1)
            if (iceServer != null)
            {
                for (int i = GetIcePositionInServer(iceCard, iceServer) - 1; i > -1; --i)
                {
                    if (!iceServer.Ice[i].IsRezzed)
                    {
                        unrezzedCards.Add(new CardComparisonData(iceServer.Ice[i], iceServer, gameState.GetRezCost(iceServer.Ice[i]), valueOfServer));
                    }
                }
            }

            // if the runner has clicks, other cards are a threat in the other servers, also collect those. Though ideally they don't cost anything to rez in theory
            if (gameState.GetRemainingClicks(PlayerSide.Runner) > 0)
            {
                List<Server> otherServers = new List<Server>();
                if (gameState.Archives != iceServer)
                {
                    otherServers.Add(gameState.Archives);
                }
                if (gameState.RnD != iceServer)
                {
                    otherServers.Add(gameState.RnD);
                }
                if (gameState.HQ != iceServer)
                {
                    otherServers.Add(gameState.HQ);
                }
                foreach (var remote in gameState.RemoteServers)
                {
                    if (remote != iceServer)
                    {
                        otherServers.Add(remote);
                    }
                }
                

                foreach (var server in otherServers)
                {
                    // server distribution is taken into account here as the ice is highly unlikely to have perfect protection value for those cases
                    int valueOfOtherServer = GetServerValue(gameState, server);
                    foreach (var ice in server.Ice)
                    {
                        if (!ice.IsRezzed)
                        {
                            unrezzedCards.Add(new CardComparisonData(ice, server, gameState.GetRezCost(ice), valueOfOtherServer));
                        }
                    }
                }
            }

            double iceProtection = GetCardProtectionValue(gameState, iceCard, iceServer);

            foreach (var cardData in unrezzedCards)
            {
                CardInstance card = cardData.Card;
                Server alreadyInstalledServer = cardData.Server;
                Costs otherCost = cardData.Cost;
                int cardValue = cardData.Value;
                // Only genuine either-or choices count: the other card is affordable alone, but
                // not together with this ICE.
                if (gameState.CanPayCosts(card, otherCost, SpendingType.Rez, PlayerSide.Corporation) && !gameState.CanPayCosts(null, Costs.Combine(costs, otherCost), SpendingType.Rez, PlayerSide.Corporation))
                {
                    // e.g. can pay for a non-ice card but have no money for this ice in sight
                    if (cardValue > valueOfServer || (cardValue == valueOfServer && GetCardProtectionValue(gameState, card, iceServer) > iceProtection))
                    {
                        logFunc?.Invoke(String.Format("Rez cost not worth it, need to save it for {0} in {1}", card.Info.Title, alreadyInstalledServer));
                        shouldRez = false;
                    }
                    else
                    {
                        logFunc?.Invoke(String.Format("Rez this is better than {0} in {1}", card.Info.Title, alreadyInstalledServer));
                    }
                }
            }

            // considered independently until tested otherwise due to compute use
            foreach (CardInstance card in (iceServer?.Root.ToList() ?? new List<CardInstance>()).Where(c => IsHighValueTarget(gameState, c)))
            {
                if (GetCardProtectionValue(gameState, card, iceServer) > iceProtection)
                {
                    if (!gameState.CanPayCosts(card, Costs.Combine(costs, gameState.GetRezCost(card)), SpendingType.Rez, PlayerSide.Corporation))
                    {
                        logFunc?.Invoke("Rez cost not worth it, need to save it for " + card.Info.Title + " in this server");
                        shouldRez = false;
                    } 
                    else
                    {
                        logFunc?.Invoke("Rez this is better than " + card.Info.Title + " in this server");
                    }
                }
            }

            // keep the ambush ice unrezzed, but consider the other comparisons first (important against datasucker)
            if (GetBestIceToLeaveUnrezzedForAmbush(gameState, iceServer, logFunc) == iceCard)
            {
                shouldRez = false;
            }
            return shouldRez;
        }
    }
}
