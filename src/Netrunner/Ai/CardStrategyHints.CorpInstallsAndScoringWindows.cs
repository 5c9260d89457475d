/*
 * Ranks the Corporation's possible installs for an AI player and offers static helpers that look
 * ahead in the game. GetRankedCorpInstallOptions builds one ordered list of labelled install
 * actions from the legal options. It draws on the strongest empty protected remote, the server
 * chosen for protection, the servers judged to be scoring servers, and whether the Corp's economy
 * is sufficient. GetScoringWindowValue turns server protection, HQ exposure, remaining clicks and
 * the credit balance into one number, which orders the agenda-into-scoring-server actions. The
 * static helpers replay a copy of the game session to see whether passing or taking an action
 * loses the game, and count trashable Runner cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using UnityEngine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Builds the list in this order: a high value target rescued from HQ during a run, assets
        /// for the strongest empty remote, ice, the best upgrade, high value targets into scoring
        /// servers, then more ice. Earlier entries rank higher. The flags only gate which groups
        /// are added.
        /// </summary>
        public List<LabelledAction> GetRankedCorpInstallOptions(CGameState gameState, List<AvailableActionModel> legalOptions, RankedInstallFlags rankedInstallFlags = default, Action<string> logFunc = null)
        {
            List<LabelledAction> toReturn = new List<LabelledAction>();
            RemoteServer strongestEmptyRemote = null;
            // The first entry is treated as the strongest remote, so the ranking depends on the
            // order GetEmptyProtectedRemotes returns.
            List<RemoteServer> emptyProtectedRemotes = GetEmptyProtectedRemotes(gameState);
            if (emptyProtectedRemotes.Count > 0)
            {
                strongestEmptyRemote = emptyProtectedRemotes[0];
            }
            // -1 marks "no remote" in the ServerId comparisons below.
            int strongestEmptyRemoteId = strongestEmptyRemote == null ? -1 : strongestEmptyRemote.InstanceID;

            // Highest value targets first, if hq is being run on and is mostly holding high value targets
            if (gameState.HACK_GetTimingEngine().GetRunState() != RunState.None && gameState.CurrentServer == gameState.HQ && GetCountHighValueTargetsInHand(gameState) >= gameState.HQ.Hand.Count - 1)
            {
                // Among high value targets still in HQ that can go into the strongest empty
                // remote, this takes the one with the most agenda points. The result is null when
                // there is none.
                var bestInHand = legalOptions.Where(lo => lo.Type == PlayerActionType.InstallCorp && lo.ServerId == strongestEmptyRemoteId && IsHighValueTarget(gameState, gameState.GetInstanceFromId(lo.Card1Id)) && gameState.HQ.Hand.Contains(gameState.GetInstanceFromId(lo.Card1Id))).OrderByDescending(lo => gameState.GetInstanceFromId(lo.Card1Id).Info.AgendaPoints).FirstOrDefault();
                if (bestInHand != null)
                {
                    toReturn.Add(new LabelledAction(bestInHand, "HVT out of danger"));
                }
            }

            // PriorityOnly always skips assets. Inhibit allows them only when the strongest empty
            // remote already has ice.
            if (!rankedInstallFlags.PriorityOnly && (!rankedInstallFlags.Inhibit || (strongestEmptyRemote != null && strongestEmptyRemote.Ice.Count > 0)))
            {
                var newProtection = new List<AvailableActionModel>();
                foreach (var option in legalOptions)
                {
                    if (option.Type == PlayerActionType.InstallCorp && option.ServerId == strongestEmptyRemoteId)
                    {
                        var card = gameState.GetInstanceFromId(option.Card1Id);
                        // Unique cards that already have an installed copy are left out.
                        if (card.Info.Type == CardType.Asset && !IsUniqueAndCopyInstalled(gameState, card.Info.Title))
                        {
                            newProtection.Add(option);
                        }
                    }
                }

                var bestActions = GetBestActions(gameState, newProtection);

                foreach (var action in bestActions)
                {
                    toReturn.Add(new LabelledAction(action, "GetRankedInstallOptions assets"));
                }
            }

            bool econSufficient = IsSufficientEconomy(gameState, PlayerSide.Corporation);

            var serverToProtect = GetServerToProtect(gameState, logFunc);
            // True when the server has no unrezzed ice and either its protection exceeds its
            // contents by less than 3 or PriorityOnly is off. For example, protection 5 and
            // contents 3 gives 2 < 3.
            bool onlyReturnIce = GetUnrezzedIce(serverToProtect).Count == 0 && (GetServerCurrentProtectionValue(gameState, serverToProtect) - GetServerContentsValue(gameState, serverToProtect) < 3 || !rankedInstallFlags.PriorityOnly);
            var iceOptions = GetIceInstallOptions(gameState, legalOptions, serverToProtect, rankedInstallFlags);

            // When the Corp is poor and the server already has rezzed ice, this flag alone no
            // longer adds ice.
            if (!econSufficient && GetRezzedIce(serverToProtect).Count > 0)
            {
                onlyReturnIce = false;
            }

            // Ice is added either through the flag or when the economy is sufficient and
            // PriorityOnly is off.
            if (onlyReturnIce || (econSufficient && !rankedInstallFlags.PriorityOnly))
            {
                toReturn = toReturn.Concat(iceOptions).ToList();
            }

            List<RemoteServer> scoringServers = GetScoringServers(gameState, emptyProtectedRemotes);

            List<LabelledAction> toAddScoringCombos = new List<LabelledAction>();
            // Now consider no protection at all, if a remote is a scoring server, put hvt in there with no ice
            foreach (AvailableActionModel option in legalOptions)
            {
                if (option.Type == PlayerActionType.InstallCorp)
                {
                    var card = gameState.GetInstanceFromId(option.Card1Id);
                    // Any high value target install into any scoring server qualifies, not only
                    // into the strongest remote.
                    if (IsHighValueTarget(gameState, card) && scoringServers.Contains(gameState.GetServerByID(option.ServerId)))
                    {
                        toAddScoringCombos.Add(new LabelledAction(option, "HVT into scoring server"));
                    }
                }
            }

            // The values line up with scoringServers by index, which the sort below relies on.
            List<double> scoringWindowValues = new List<double>();
            foreach (var scoringServer in scoringServers)
            {
                scoringWindowValues.Add(GetScoringWindowValue(gameState, scoringServer));
            }
            if (scoringWindowValues.Count > 0)
            {
                logFunc?.Invoke($"Scoring windows for empty protected servers: {string.Join(",", scoringWindowValues)}");
            }
            else
            {
                logFunc?.Invoke($"No suitable scoring servers at the moment");
            }
            // Sorts ascending by how far a card's advancement limit is from its server's window
            // value. For example, limit 3 against window 2.5 gives 0.5, which ranks ahead of limit
            // 5 at 2.5. Each combo's server is a scoring server, so its window value is always
            // found.
            toAddScoringCombos.Sort((a, b) =>
            {
                Server serverA = gameState.GetServerByID(a.Action.ServerId);
                Server serverB = gameState.GetServerByID(b.Action.ServerId);

                double limitA = GetAdvancementLimit(gameState, gameState.GetInstanceFromId(a.Action.Card1Id));
                double limitB = GetAdvancementLimit(gameState, gameState.GetInstanceFromId(b.Action.Card1Id));

                double scoreA = 0;
                double scoreB = 0;

                for (int i = 0; i < scoringServers.Count; i++)
                {
                    if (scoringServers[i] == serverA) scoreA = scoringWindowValues[i];
                    if (scoringServers[i] == serverB) scoreB = scoringWindowValues[i];
                }

                double adjustedLimitA = Math.Abs(limitA - scoreA);
                double adjustedLimitB = Math.Abs(limitB - scoreB);
            
                return adjustedLimitA.CompareTo(adjustedLimitB);
            });

            var upgradePriorities = new List<LabelledAction>();
            // Non-install actions pass through unfiltered. Installs of unique cards with an
            // installed copy are dropped.
            var testUpgrades = legalOptions.Where((aam) => aam.Type != PlayerActionType.InstallCorp || !IsUniqueAndCopyInstalled(gameState, gameState.GetInstanceFromId(aam.Card1Id).Info.Title)).ToList();
            var bestUpgrade = GetBestUpgradeAction(gameState, testUpgrades);
            if (bestUpgrade != null)
            {
                upgradePriorities.Add(new LabelledAction(bestUpgrade, "Returned by GetBestUpgradeAction"));
            }
            else
            {
                logFunc?.Invoke($"No suitable upgrade choices");
            }

            // Upgrades are added only when the economy is sufficient.
            if (econSufficient)
            {
                toReturn = toReturn.Concat(upgradePriorities).ToList();
            }
            else if (upgradePriorities.Count > 0)
            {
                logFunc?.Invoke($"Too poor to upgrade right now");
            }

            // Scoring combos are added whatever the economy.
            toReturn = toReturn.Concat(toAddScoringCombos).ToList();

            // protectingServer is serverToProtect only when an empty protected remote exists;
            // otherwise it stays null.
            Server protectingServer = null;
            if (emptyProtectedRemotes.Count > 0)
            {
                protectingServer = serverToProtect;
            }
            if (protectingServer != null || econSufficient)
            {
                var ice = new List<LabelledAction>();
                // The options are reused when the servers match, which includes both being null.
                if (protectingServer == serverToProtect)
                {
                    ice = iceOptions; // Already figured out stuff, don't try again
                }
                else
                {
                    // Reached only with a null protectingServer, which the log below reports as a
                    // new remote.
                    ice = GetIceInstallOptions(gameState, legalOptions, protectingServer, rankedInstallFlags);                    
                }

                var finalIceOptions = new List<LabelledAction>();
                foreach (var iceOption in ice)
                {
                    logFunc?.Invoke($"Considering {gameState.GetInstanceFromId(iceOption.Action.Card1Id).Info.Title} into {gameState.GetServerByID(iceOption.Action.ServerId)}");
                    // Keeps the action but relabels it for this group.
                    finalIceOptions.Add(new LabelledAction(iceOption.Action, "returned by GetIceInstallOptions for new server"));
                }
                if (finalIceOptions.Count > 0)
                {
                    logFunc?.Invoke($"Maybe ice protecting {protectingServer ?? (object) "new remote"}");
                    toReturn = toReturn.Concat(finalIceOptions).ToList();
                }
                else
                {
                    logFunc?.Invoke($"Don't want to install ICE right now");
                }
            }
            else if (!econSufficient && toReturn.Count == 0)
            {
                logFunc?.Invoke($"Economy maybe more important than more ice");
            }


            return toReturn;
        }

        /// <summary>
        /// Keeps the input order, so the window values built from this list match it index for
        /// index.
        /// </summary>
        public List<RemoteServer> GetScoringServers(CGameState gameState, List<RemoteServer> emptyProtectedRemotes)
        {
            List<RemoteServer> scoringServers = new List<RemoteServer>();
            foreach (RemoteServer emptyProtectedRemote in emptyProtectedRemotes)
            {
                if (IsScoringServer(gameState, emptyProtectedRemote))
                {
                    scoringServers.Add(emptyProtectedRemote);
                }
            }
            return scoringServers;
        }

        // return is negative if it is a scoring window value
        public double GetScoringWindowValue(CGameState gameState, Server server)
        {
            // Protection left over after the server's own contents are accounted for.
            double viewedProtectionValue = GetServerCurrentProtectionValue(gameState, server) - GetServerContentsValue(gameState, server);
            double hqProtectionValue = GetServerCurrentProtectionValue(gameState, gameState.HQ);

            // Need to see if the archives is a backdoor!
            double archivesProtectionValue = GetServerCurrentProtectionValue(gameState, gameState.Archives);
            // If Archives is weaker than HQ's protection weighted by this chance, the Runner is
            // assumed to reach HQ through Archives. For example, HQ 6 at chance 0.5 gives a
            // threshold of 3, so Archives at 2 replaces 6.
            double chanceArchivesIsBackdoorToHQ = GetChanceArchivesIsBackdoorToHQ(gameState);
            if (archivesProtectionValue < chanceArchivesIsBackdoorToHQ * hqProtectionValue) // The archives is a backdoor (weighted)
            {
                hqProtectionValue = archivesProtectionValue;
            }

            // Leftover protection of HQ, which is subtracted from the result below.
            double hqStuffValue = hqProtectionValue - GetServerContentsValue(gameState, gameState.HQ);
            double remainingClicks = gameState.GetRemainingClicks(PlayerSide.Corporation);

            var timingEngine = gameState.HACK_GetTimingEngine();
            // Applies on the Runner's turn once the turn-start states have passed and the Runner
            // has no clicks left.
            if (GetPlayerTurn(gameState) == PlayerSide.Runner && timingEngine.GetTurnState() != TurnState.RunnerPreTurnBeginsWindow && timingEngine.GetTurnState() != TurnState.RunnerTurnInitialize && timingEngine.GetTurnState() != TurnState.RunnerTurnBegins && gameState.GetRemainingClicks(PlayerSide.Runner) < 1)
            { // If its the runner's turn, they need to finish their clicks anyway (unless its a run), so its not a great scoring window
                // Unless the Runner is running this very server, the Corp's clicks are taken as 3.
                if (timingEngine.GetRunState() == RunState.None || gameState.CurrentServer != server)
                {
                    remainingClicks = 3; // IT'S STILL THE CORPS TURN BUT SLIGHTLY DE-ESTIMATED SCORING WINDOW
                }
            }
            
            // Each click adds 0.30, so 3 clicks add 0.9.
            double scoringWindowValue = 0.30 * remainingClicks; // The discounted value of the contents in the scoring server for future turns

            // Some consideration for economy
            double corpVsRunnerEconWeight = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) / (gameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) + 1.0);

            // The credit ratio uses +1 so a Runner with 0 credits cannot divide by zero. For
            // example, viewed 2, HQ margin 1, 3 clicks and credits 8 vs 3 give 2 - 1 + 0.9 + 2 - 1
            // = 2.9.
            return viewedProtectionValue - hqStuffValue + scoringWindowValue + corpVsRunnerEconWeight - 1;
        }

        /// <summary>
        /// Works on a session copy, so the real game is not changed. Returns true only when the
        /// copy ends within two passes or triggers with a winner other than playerSide.
        /// </summary>
        public static bool IsInactionGoingToLoseTheGame(CGameState gameState, PlayerSide playerSide, DecisionResponse initialResponse = null)
        {
            var copy = gameState.HACK_GetGameSession().CreateCopy();

            if (initialResponse != null)
            {
                // Applying the initial response first lets this method model taking an action
                // rather than passing.
                copy.SubmitResponse(initialResponse);
            }
            
            int maxActionsToCheck = 2; // Look at where we will end in 2 opponent actions
            int actionsChecked = 0;
            var decisionRequest = copy.GetCurrentRequest();
            while (actionsChecked < maxActionsToCheck)
            {
                // The look-ahead stops as soon as the request is not an action choice or offers
                // neither passing nor a trigger.
                if (decisionRequest is not AvailableActionsRequest availableActionsRequest ||
                    !(availableActionsRequest.Actions.Any(a => a.Type == PlayerActionType.PassPriority) ||
                    availableActionsRequest.Actions.Any(a => a.Type == PlayerActionType.SelectTrigger)))
                {
                    break; // Bail out if we aren't sure they will pass priority until ending up back in our court. SelectTrigger can defer priority, but isn't always
                }

                // A trigger is chosen in preference to passing when both are offered.
                if (availableActionsRequest.Actions.Any(a => a.Type == PlayerActionType.SelectTrigger))
                {
                    copy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = availableActionsRequest.Actions.First((a) => a.Type == PlayerActionType.SelectTrigger) });
                }
                else
                {
                    copy.SubmitResponse(new AvailableActionsResponse() { ChosenAction = availableActionsRequest.Actions.First((a) => a.Type == PlayerActionType.PassPriority) });
                }
                decisionRequest = copy.GetCurrentRequest();
                // A null request is taken as the end of the game.
                if (decisionRequest == null) // Game ended
                {
                    return copy.TimingEngine.GetMatchWinner() != playerSide;
                }

                actionsChecked++;
            }
            // No game end within the checked steps counts as not losing.
            return false;
        }

        public static bool IsActionGoingToLoseTheGame(CGameState gameState, PlayerSide playerSide, PlayerActionType actionType)
        {
            var request = gameState.HACK_GetGameSession().GetCurrentRequest();
            if (request is AvailableActionsRequest availableActionsRequest)
            {
                // Uses the first legal action of the requested type. First throws if there is
                // none.
                return IsInactionGoingToLoseTheGame(gameState, playerSide, new AvailableActionsResponse() { ChosenAction = availableActionsRequest.Actions.First((aam) => aam.Type == actionType) });
            }

            // Any other kind of pending request is rejected with an exception.
            throw new Exception($"IsActionGoingToLoseTheGame requires current request be AvailableActionsRequest, it is {request}");
        }

        /// <summary>
        /// Counts installed Runner cards that can be trashed and match the filters, where a null
        /// filter accepts all. The count is capped at maxToTrash, so 3 matches with the default cap
        /// give 1.
        /// </summary>
        public static int GetTrashTargetCount(CGameState gameState, int maxToTrash=1, List<CardType> cardTypes = null, List<Subtype> subTypes = null)
        {
            int trashTargetsAvailable = 0;

            foreach (var card in gameState.GetInstalledRunnerCards())
            {
                if (card != null)
                {
                    if (!card.StateEffects.Any(s => s is CannotTrashState))
                    {
                        bool validCardType = cardTypes == null || cardTypes.Contains(card.Info.Type);
                        // A card matches if it shares at least one final subtype with the list.
                        bool validSubType = subTypes == null || (subTypes.Intersect(card.GetFinalSubtypes()).Count() > 0);
                        if (validCardType && validSubType)
                        {
                            trashTargetsAvailable++;
                        }
                    }
                }
            }
            return Math.Min(maxToTrash, trashTargetsAvailable);
        }
    }
}
