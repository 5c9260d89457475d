/*
 * Helpers for an AI player's decisions. They screen runner installs for obviously wasteful cases,
 * split a credit payment across sources, order access choices, fill card-choice prompts, sort ice
 * by affordability, pick a server for the corp to protect, and pick cards to advance or to move
 * from Archives to R&D. Most methods rank candidates with LINQ OrderBy/ThenBy chains and take the
 * first. GetServerToProtect and GetServerToProtectIgnoreArchives cache their pick in
 * CorpCachedServerToProtect, keyed by the archives flag, and each recalculation replaces
 * CorpCachedProtectionScores. GetBestCardToAdvance reads that cached pick, and hint-based choices
 * come from GetHintResults and mAiKnowledgeStream.
 */
using Netrunner.Engine;
using Netrunner.Protocol;
using System.Collections.Generic;
using System.Linq;
using System;

// ReSharper disable once CheckNamespace
namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Returns false when installing the card looks wasteful and true when it passes. The
        /// card-level checks come first, in order: unique copy already installed, resource while
        /// tagged, memory overflow, a second console, fracter, decoder or killer, and an AI breaker
        /// when the essential-breaker query returns an empty list. A null availableActionModel runs
        /// only these card-level checks.
        /// </summary>
        public bool IsBasicWastefulInstallCheckPassed(CGameState gameState, CardInstance cardToInstall, List<AvailableActionModel> installActions, AvailableActionModel availableActionModel)
        {
            if (IsUniqueCopyAlreadyInstalled(gameState, cardToInstall))
                return false;
            // Any tag at all rejects a resource install.
            if (cardToInstall.Info.Type == CardType.Resource && gameState.Tags > 0)
                return false;
            if (IsMemoryExceededByInstall(gameState, cardToInstall))
                return false;

            List<Subtype> cardSubtypes = cardToInstall.GetFinalSubtypes();
            // This just catches some really obviously bad cases
            if (cardSubtypes.Contains(Subtype.Console) && IsCardInstalledWithSubType(gameState, Subtype.Console))
                return false;
            if (cardSubtypes.Contains(Subtype.Fracter) && IsCardInstalledWithSubType(gameState, Subtype.Fracter))
                return false;
            if (cardSubtypes.Contains(Subtype.Decoder) && IsCardInstalledWithSubType(gameState, Subtype.Decoder))
                return false;
            if (cardSubtypes.Contains(Subtype.Killer) && IsCardInstalledWithSubType(gameState, Subtype.Killer))
                return false;
            // An AI is rejected only when GetEssentialBreakerSubtypesNotInGripOrExclusions, given
            // the installed runner cards, returns an empty list.
            if (cardSubtypes.Contains(Subtype.AI) && GetEssentialBreakerSubtypesNotInGripOrExclusions(gameState, gameState.GetInstalledRunnerCards()).Count == 0)
                return false;

            // Action-specific checks need an InstallRunner action; any other action type throws
            // instead of returning false.
            if (availableActionModel != null)
            {
                if (availableActionModel.Type != PlayerActionType.InstallRunner)
                    throw new Exception("Non-install action was sent to IsBasicWastefulInstallCheckPassed?");

                if (cardSubtypes.Contains(Subtype.Trojan))
                {
                    // Card2Id is read as the host the trojan goes onto, and a trojan is refused
                    // when that host already carries a trojan among its HostChildren.
                    if (gameState.GetInstanceFromId(availableActionModel.Card2Id).HostChildren.Any(c => c.GetFinalSubtypes().Contains(Subtype.Trojan)))
                        return false;
                }

                // Last, the install is checked against every purpose from GetAllPurposes, together
                // with the other install actions on offer.
                if (IsActionExcluded(gameState, installActions, availableActionModel, GetAllPurposes()))
                    return false;
            }
            return true;
        }

        public static int GetAmountHandIsOverfull(CGameState gameState, PlayerSide playerSide)
        {
            // Positive means excess cards. For example, a current over-draw of 7 against a maximum
            // of 5 gives 2, and a negative or zero result means the hand still has room.
            return GetCurrentOverDraw(gameState, playerSide) - GetMaxOverDraw(gameState, playerSide);
        }

        public static bool IsHandOverfull(CGameState gameState, PlayerSide playerSide)
        {
            return GetAmountHandIsOverfull(gameState, playerSide) > 0;
        }

        public static bool IsClicklessAction(CGameState gameState, AvailableActionModel action)
        {
            // Counts as clickless when the computed click cost is below one, so a zero-click
            // ability qualifies.
            return GetActionCosts(gameState, action).Clicks < 1;
        }

        /// <summary>
        /// Returns null when no BreakSubs hint applies. Otherwise it returns the IntList of the
        /// hint with the highest primary score, with ties broken by the secondary and then the
        /// tertiary score. Because OrderBy is stable, a full tie goes to the hint listed first.
        /// </summary>
        public List<int> GetBestSubBreakPrioritisation(CGameState gameState, CardInstance iceCard, List<int> subOptions)
        {
            var data = new BreakSubroutinesHintData(gameState, iceCard, subOptions);
            List<HintResult> hintResults = GetHintResults(data, CardStrategyHints.For.BreakSubs);

            if (hintResults.Count == 0)
                return null;

            var betterChoice = hintResults
                .OrderByDescending(adviceResult => adviceResult.PrimaryScore)
                .ThenByDescending(adviceResult => adviceResult.SecondaryScore)
                .ThenByDescending(adviceResult => adviceResult.TertiaryScore)
                .First();

            return betterChoice.IntList;
        }

        /// <summary>
        /// Splits AmountToPay across the legal sources greedily in a fixed preference order and
        /// never takes more than needed from a source.
        /// </summary>
        public static SelectCreditSourcesResponse GetBestSelectCreditSourcesResponse(CGameState gameState, SelectCreditSourcesRequest creds, Action<string> logFunc = null)
        {
            var toReturn = new SelectCreditSourcesResponse
            {
                ChosenSources = new List<CreditSource>()
            };
            int remainingToSpend = creds.AmountToPay;
            // Lower rank is spent earlier. Every source type and every card type that can appear
            // must be in these maps, because indexing a missing key throws.
            var creditSourceTypeRank = new Dictionary<CreditSourceType, int>
            {
                { CreditSourceType.Card, 0 },
                { CreditSourceType.Temp, 1 },
                { CreditSourceType.Pool, 2 }
            };
            var cardTypeRank = new Dictionary<CardType, int>
            {
                { CardType.Hardware, 0 },
                { CardType.Upgrade, 0 },
                { CardType.ICE, 0 },
                { CardType.Program, 1 },
                { CardType.Asset, 1 },
                { CardType.Identity, 1 },
                { CardType.Resource, 2 },
                { CardType.Agenda, 2 },
                { CardType.Event, 3 },
                { CardType.Operation, 3 },
            };
            // Order credit sources by:
            // - Type: cards first, then temporary credits, spend pool last
            // - Amount: largest first
            // - Card type: hardware, upgrades and ICE first, events and operations last
            var finalSources = new Queue<CreditSource>(creds.LegalSources
                .Where(src => src.Amount > 0)
                .OrderBy(src => creditSourceTypeRank[src.Type])
                .ThenByDescending(src => src.Amount)
                .ThenBy(src => src.Type == CreditSourceType.Card ? cardTypeRank[gameState.GetInstanceFromId(src.CardId).Info.Type] : 0));

            // Example: paying 5 with Pool 10, a hardware card holding 3 and Temp 2 gives the order
            // card 3, Temp 2, Pool 10. The loop takes 3 then 2 and never touches the pool.
            logFunc?.Invoke($"Spending {creds.AmountToPay} from sources in this order: " + string.Join(", ", finalSources.Select(src => 
                (src.Type == CreditSourceType.Card ? gameState.GetInstanceFromId(src.CardId).Info.Title : src.Type == CreditSourceType.Temp ? "Temp" : "Pool") + $" ({src.Amount})")));

            // Fill them up as much as possible until we've spent the required amount, or the sources are depleted
            while (remainingToSpend > 0 && finalSources.Count > 0)
            {
                // Only the first entry for a given card is used. Because entries are ordered by
                // amount, that is the card's largest offer, and later duplicates are skipped.
                CreditSource nextSource = finalSources.Dequeue();
                // If we're using a card, make sure we don't already have it in the list
                if (nextSource.Type == CreditSourceType.Card && 
                    toReturn.ChosenSources.Any(chosen => chosen.CardId == nextSource.CardId))
                    continue;

                // The last source used is only partly drawn, so the chosen amounts add up to
                // exactly the requested total.
                int amountNeededFromNextSource = Math.Min(remainingToSpend, nextSource.Amount);
                var src = new CreditSource
                {
                    Amount = amountNeededFromNextSource,
                    CardId = nextSource.CardId,
                    Type = nextSource.Type
                };
                toReturn.ChosenSources.Add(src);

                remainingToSpend -= amountNeededFromNextSource;
            }
            // The legal sources are expected to cover the whole payment, with nothing left unpaid.
            Asserts.True(remainingToSpend == 0, "");
            return toReturn;
        }

        /// <summary>
        /// Builds one candidate per known card for the KnownCard type and one placeholder with
        /// KnownCardId -1 for every other type. It then sorts the candidates and returns the first,
        /// so at least one available type is needed or First throws.
        /// </summary>
        public ChooseNextAccessResponse GetBestNextAccessResponse(CGameState gameState, ChooseNextAccessRequest nextAcc, bool useHistory = false, Action<string> logFunc = null)
        {
            var availableResponses = new List<ChooseNextAccessResponse>();
            foreach (NextAccessChoiceType ct in nextAcc.AvailableTypes)
            {
                if (ct == NextAccessChoiceType.KnownCard)
                {
                    foreach (int knownCardId in nextAcc.KnownCardIds)
                    {
                        availableResponses.Add(new ChooseNextAccessResponse
                        {
                            ChoiceType = ct,
                            KnownCardId = knownCardId
                        });
                    }
                    continue;
                }

                availableResponses.Add(new ChooseNextAccessResponse
                {
                    ChoiceType = ct,
                    KnownCardId = -1
                });
            }

            availableResponses = availableResponses
                // Unknown cards and other choices before cards known to the runner
                .OrderBy(r =>
                {
                    // Candidates with no card instance, or whose card the runner hasn't seen, sort
                    // ahead of cards the runner already knows.
                    var card = gameState.GetInstanceFromId(r.KnownCardId);
                    if (card == null) return 0;
                    if (!IsCardKnownToRunner(card)) return 0;
                    return 1;
                })
                // Prefer assets and agendas
                .ThenByDescending(r =>
                {
                    // The score is the estimated chance that the card is an agenda or an asset. A
                    // choice with no card instance scores a flat 0.5. For example, agenda 0.3 plus
                    // asset 0.2 ties with a no-card choice.
                    float toReturn = 0;
                    var card = gameState.GetInstanceFromId(r.KnownCardId);
                    if (card == null)
                        toReturn = 0.5f;
                    else
                    {
                        Dictionary<CardType, float> probs = mAiKnowledgeStream.GetCardTypeProbabilities(card);
                        if (probs.ContainsKey(CardType.Agenda))
                            toReturn += probs[CardType.Agenda];
                        if (probs.ContainsKey(CardType.Asset))
                            toReturn += probs[CardType.Asset];
                    }
                    return toReturn;
                })
                // Lastly, installed cards that were installed more recently first
                .ThenByDescending(r =>
                {
                    var card = gameState.GetInstanceFromId(r.KnownCardId);
                    if (card == null) return 0;
                    // Recency is used only when useHistory is set and the card is installed. A
                    // later install turn gives a larger value, so newer cards sort first.
                    if (!useHistory) return 0;
                    if (!card.IsInstalled()) return 0;
                    return GetTurnCorpCardWasInstalled(gameState, card);
                })
                .ToList();

            logFunc?.Invoke("Preferred access order: " +
                            string.Join(", ", availableResponses.Select(r =>
                            {
                                if (r.ChoiceType == NextAccessChoiceType.KnownCard)
                                {
                                    // The log hides titles of cards the runner can't know and
                                    // labels them UnknownCard.
                                    if (!IsCardKnownToRunner(gameState.GetInstanceFromId(r.KnownCardId))) return "UnknownCard";
                                    return gameState.GetInstanceFromId(r.KnownCardId)?.Info.Title;
                                }
                                return r.ChoiceType.ToString();
                            })));

            return availableResponses.First();
        }
        
        /// <summary>
        /// Returns null when the request has constraints or allows duplicates, or when the
        /// best-cards logic has no answer. Otherwise it picks up to MaxToChoose ids and asks again
        /// for more only while the total is below MinToChoose.
        /// </summary>
        public ChooseCardsResponse GetBestChooseCardsResponseOrNull(CGameState gameState, RulesStateMachine rulesStateMachine, ChooseCardsRequest ccr)
        {
            // Not supported yet by this logic
            if (ccr.Constraints != null && ccr.Constraints.Count > 0 || ccr.AllowDuplicates)
                return null;
            // Option ids with no card instance are dropped here and are never returned as choices.
            var availableCards = new List<CardInstance>();
            foreach (int instanceId in ccr.OptionIds)
            {
                CardInstance instance = gameState.GetInstanceFromId(instanceId);
                // Resetting server, for example, doesn't have the cards as options... so we just ignore them later
                if (instance != null)
                    availableCards.Add(instance);
            }

            var toReturn = new List<int>();

            // The invocation context comes from the running ability's data, or is built around the
            // pending action's first card. For any other state machine it stays null.
            AbilityInvocationData invocationData = null;
            if (rulesStateMachine is ExecutionContext ec)
                invocationData = ec.AbilityActivation?.Data;
            else if (rulesStateMachine is ActionProcedure ap)
                invocationData = new AbilityInvocationData(gameState, gameState.HACK_GetTimingEngine())
                {
                    SourceCard = ap.PendingAction.Card1
                };

            List<CardInstance> bestCards = GetBestCardsChoiceOrNull(gameState, availableCards, invocationData, ccr.DecidingPlayer, ccr.Reason);
            
            if (bestCards == null)
                return null;

            // Every returned card must be one of the offered ids, or this throws with both id
            // lists and the source card.
            if (bestCards.Any(bc => !ccr.OptionIds.Contains(bc.InstanceID)))
                throw new Exception($"Invalid card(s) returned for choice: [{string.Join(", ", bestCards.Select(bc => bc.InstanceID))}] from [{string.Join(", ", ccr.OptionIds)}] during {invocationData?.SourceCard}");

            // First, add as many cards as we can from the best choice list
            // We repeat this loop for as long as we need more cards to fill the min and max requirements
            while (bestCards != null &&
                   bestCards.Count > 0 && 
                   toReturn.Count < ccr.MaxToChoose)
            {
                // Example with Min 2 and Max 3: a first best list of [A] adds A. Since 1 is below
                // 2, the list is queried again without A and returns [B, C]. B and C are added,
                // the total reaches the maximum of 3, and the loop stops.
                while (toReturn.Count < ccr.MaxToChoose && bestCards.Count > 0)
                {
                    CardInstance bestChoice = bestCards[0];
                    toReturn.Add(bestChoice.InstanceID);
                    // The games make sure that duplicates can't be reselected as choices, so let's remove them
                    availableCards.Remove(bestChoice);
                    bestCards.RemoveAt(0);
                }

                // Now we fill the array if necessary
                if (toReturn.Count < ccr.MinToChoose)
                {
                    bestCards = GetBestCardsChoiceOrNull(gameState, availableCards, invocationData, ccr.DecidingPlayer, ccr.Reason);
                }
                // A null re-query abandons the whole choice rather than returning a partial pick.
                if (bestCards == null)
                    return null;
            }

            return new ChooseCardsResponse
            {
                ChosenCards = toReturn
            };
        }

        /// <summary>
        /// Keeps ice whose affordability matches the affordable flag. Affordability is judged
        /// against the corp's base credit pool once the existing cost of the target server is
        /// added. Non-ice cards are never returned.
        /// </summary>
        public static List<CardInstance> GetIceInCardsCommon(CGameState gameState, Server serverToInstallTo, bool affordable, List<CardInstance> cards = null)
        {
            // With no list supplied, a new list is filled from the HQ hand.
            if (cards == null)
            {
                cards = new List<CardInstance>();
                cards.AddRange(gameState.HQ.Hand);
            }
            int costOfExistingIceIfInstallingTo = 0;
            if (serverToInstallTo != null)
            {
                // If installed ice, add one credit of install cost per ice plus the rez cost of unrezzed ice in this server
                costOfExistingIceIfInstallingTo += serverToInstallTo.Ice.Count;
                List<CardInstance> unrezzedIce = GetUnrezzedIce(serverToInstallTo);
                // Example: a server with 2 ice, one of them unrezzed with rez cost 3, has an
                // existing cost of 2 + 3 = 5.
                costOfExistingIceIfInstallingTo += unrezzedIce.Sum(card => gameState.GetRezCost(card).Credits);
            }

            var toReturn = new List<CardInstance>();

            int corpBaseCreditPool = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
            foreach (CardInstance card in cards)
            {
                // When the existing cost already uses up the whole pool, no ice is returned for
                // either flag.
                if (!card.IsIce || costOfExistingIceIfInstallingTo >= corpBaseCreditPool)
                    continue;
                // Continuing the example with a pool of 8: an ice with rez cost 3 gives 3 + 5 = 8,
                // which is affordable, while rez cost 4 gives 9, which is not.
                bool isAffordable = gameState.GetRezCost(card).Credits + costOfExistingIceIfInstallingTo <= corpBaseCreditPool;
                if (affordable == isAffordable)
                    toReturn.Add(card);
            }
            return toReturn;
        }

        /// <summary>
        /// Wrapper that keeps the affordable ice; a null server means no existing-ice cost is
        /// added.
        /// </summary>
        public static List<CardInstance> GetAffordableIce(CGameState gameState, Server serverToInstallTo = null, List<CardInstance> cards = null)
        {
            if (cards == null)
            {
                cards = new List<CardInstance>();
                cards.AddRange(gameState.HQ.Hand);
            }

            return GetIceInCardsCommon(gameState, serverToInstallTo, true, cards);
        }

        /// <summary>
        /// Wrapper that keeps the ice which can't be afforded under the same cost rule.
        /// </summary>
        public static List<CardInstance> GetNotAffordableIce(CGameState gameState, Server serverToInstallTo = null, List<CardInstance> cards = null)
        {
            if (cards == null)
            {
                cards = new List<CardInstance>();
                cards.AddRange(gameState.HQ.Hand);
            }

            return GetIceInCardsCommon(gameState, serverToInstallTo, false, cards);
        }

        /// <summary>
        /// Adds up high-value targets over remote servers only, so central servers are not counted.
        /// </summary>
        public int GetCountHighValueTargetsInstalledAllServers(CGameState gameState)
        {
            int hvtCount = 0;
            foreach (RemoteServer server in gameState.RemoteServers)
            {
                hvtCount += GetCountHighValueTargetsInServer(gameState, server);
            }
            return hvtCount;
        }

        /// <summary>
        /// Returns the first remote, in RemoteServers order, whose root holds a high-value target,
        /// or null if there is none.
        /// </summary>
        public RemoteServer GetHighValueTargetServer(CGameState gameState)
        {
            foreach (RemoteServer server in gameState.RemoteServers)
            {
                foreach (CardInstance root in server.Root)
                {
                    if (IsHighValueTarget(gameState, root))
                        return server;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the server whose protection value minus contents value is lowest, meaning the
        /// weakest guard for what it holds. It writes every computed score into
        /// CorpCachedProtectionScores. Comparisons use a strict less-than, so a tie keeps the
        /// earlier candidate. A null result stands for a new remote server.
        /// </summary>
        private Server GetRecalculatedServerToProtect(CGameState gameState, bool ignoreArchives = false, Action<string> logFunc = null)
        {
            CorpCachedProtectionScores = new Dictionary<string, double>();

            // The starting pick is HQ, or R&D against a Shaper runner. HQ or a later server
            // replaces it only when its score is strictly lower.
            Server chosenServer = gameState.HQ;
            // If Shaper, prefer R&D
            if (gameState.RunnerId.Info.Faction == Faction.Shaper)
                chosenServer = gameState.RnD;
            
            double chosenServerProtectionScore = GetServerCurrentProtectionValue(gameState, chosenServer) - GetServerContentsValue(gameState, chosenServer);

            CorpCachedProtectionScores["HQ"] = GetServerCurrentProtectionValue(gameState, gameState.HQ) - GetServerContentsValue(gameState, gameState.HQ);
            if (CorpCachedProtectionScores["HQ"] < chosenServerProtectionScore)
            {
                chosenServer = gameState.HQ;
                chosenServerProtectionScore = CorpCachedProtectionScores["HQ"];
            }

            CorpCachedProtectionScores["RnD"] = GetServerCurrentProtectionValue(gameState, gameState.RnD) - GetServerContentsValue(gameState, gameState.RnD);
            if (CorpCachedProtectionScores["RnD"] < chosenServerProtectionScore)
            {
                chosenServer = gameState.RnD;
                chosenServerProtectionScore = CorpCachedProtectionScores["RnD"];
            }

            foreach (RemoteServer remote in gameState.RemoteServers)
            {
                string remoteName = remote.ToString();
                CorpCachedProtectionScores[remoteName] = GetServerCurrentProtectionValue(gameState, remote) - GetServerContentsValue(gameState, remote);
                if (IsScoringServer(gameState, remote))
                    CorpCachedProtectionScores[remoteName] -= GetCountHighValueTargetsInHand(gameState);
                if (CorpCachedProtectionScores[remoteName] < chosenServerProtectionScore)
                {
                    chosenServer = remote;
                    chosenServerProtectionScore = CorpCachedProtectionScores[remoteName];
                }
            }
            if (GetEmptyProtectedRemotes(gameState).Count == 0)
            {
                // Don't waste potential new remotes on average-ok servers
                CorpCachedProtectionScores["null"] = GetServerCurrentProtectionValue(gameState, null) - GetServerContentsValue(gameState, null);
                if (CorpCachedProtectionScores["null"] < chosenServerProtectionScore)
                {
                    chosenServer = null;
                    chosenServerProtectionScore = CorpCachedProtectionScores["null"];
                }
            }

            // Lastly, check if we have any important to protect cards installed
            if ((chosenServer == null || chosenServer is RemoteServer) && 
                GetCountHighValueTargetsInstalledAllServers(gameState) > 0 && GetCountHighValueTargetsInServer(gameState, chosenServer) == 0)
                chosenServer = GetHighValueTargetServer(gameState);

            // Check archives last, protect other content first
            if (!ignoreArchives)
            {
                // After any move to a high-value-target server, Archives can still take over if
                // its score is lower than the best score recorded so far.
                CorpCachedProtectionScores["Archives"] = GetServerCurrentProtectionValue(gameState, gameState.Archives) - GetServerContentsValue(gameState, gameState.Archives);
                if (CorpCachedProtectionScores["Archives"] < chosenServerProtectionScore)
                {
                    chosenServer = gameState.Archives;
                    chosenServerProtectionScore = CorpCachedProtectionScores["Archives"];
                }
            }

            // Logs every score under its key (HQ, RnD, each remote's name, null, Archives), with
            // two decimals.
            logFunc?.Invoke($"Server protection scores: {string.Join("; ", CorpCachedProtectionScores.Select(ps => $"{ps.Key}: {ps.Value:F2}"))}");

            return chosenServer;
        }

        /// <summary>
        /// Recomputes only when the cached entry for ignoreArchives=false is null. A null pick,
        /// meaning a new remote, is therefore recomputed on every call.
        /// </summary>
        public Server GetServerToProtect(CGameState gameState, Action<string> logFunc = null)
        {
            bool ignoreArchives = false;
            if (CorpCachedServerToProtect[ignoreArchives] == null)
                CorpCachedServerToProtect[ignoreArchives] = GetRecalculatedServerToProtect(gameState, ignoreArchives, logFunc);
            return CorpCachedServerToProtect[ignoreArchives];
        }

        /// <summary>
        /// Same caching as GetServerToProtect, under the ignoreArchives=true key, so Archives is
        /// never chosen.
        /// </summary>
        public Server GetServerToProtectIgnoreArchives(CGameState gameState, Action<string> logFunc = null)
        {
            bool ignoreArchives = true;
            if (CorpCachedServerToProtect[ignoreArchives] == null)
                CorpCachedServerToProtect[ignoreArchives] = GetRecalculatedServerToProtect(gameState, ignoreArchives, logFunc);
            return CorpCachedServerToProtect[ignoreArchives];
        }

        /// <summary>
        /// Returns the smallest of corp credits, available clicks and the limit. For example, 3
        /// clicks, 5 credits and no limit give min(5, 3, 20) = 3, or 2 when card is null.
        /// </summary>
        public static int GetPotentialAdvancement(CGameState gameState, CardInstance card, List<CardInstance> fastAdvanceCards = null, int limit = -1, bool thisTurn = true, int assumeClicks = -1)
        {
            if (fastAdvanceCards == null)
            {
                fastAdvanceCards = gameState.HQ.Hand.ToList();
            }

            // Twenty acts as the cap on clicks and on the limit whenever thisTurn is false or no
            // limit is given.
            int maxAdvancement = 20;
            int clicksAvailable = maxAdvancement;
            if (limit == -1)
                limit = maxAdvancement;
            if (thisTurn)
            {
                clicksAvailable = gameState.GetRemainingClicks(PlayerSide.Corporation);
                if (card == null)
                    clicksAvailable--; // Special rule for balancing AI decision making: If card is null (used in advance-or-install decision), remove click for install
                // assumeClicks replaces the remaining-click count outright, and with it the
                // reduction made for a null card.
                if (assumeClicks > -1)
                    clicksAvailable = assumeClicks;
            }

            // We can advance the card as long as we can afford the credit and click cost
            int corpCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);
            int potentialAdvancement = Math.Min(Math.Min(corpCredits, clicksAvailable), limit);

            return potentialAdvancement;
        }
        
        /// <summary>
        /// Sorts options by type (agendas, assets, upgrades, ICE, others), with over-advanceable
        /// agendas first among agendas. It returns the first card judged ready. If none is ready,
        /// it returns the top-priority option, which needs a non-empty list, or null when allowNull
        /// is set.
        /// </summary>
        public CardInstance GetBestCardToAdvance(CGameState gameState, List<CardInstance> optionCards, bool isFree, bool allowNull = false, Action<string> logFunc = null)
        {
            // Prioritise agendas, then assets, upgrades and ICE
            List<CardInstance> priorityOptions = optionCards
                .OrderBy(opt => opt.Info.Type == CardType.Agenda  ? 0 :
                                opt.Info.Type == CardType.Asset   ? 1 :
                                opt.Info.Type == CardType.Upgrade ? 2 :
                                opt.Info.Type == CardType.ICE     ? 3 : 4)
                .ThenBy(opt => (opt.Info.Type == CardType.Agenda && IsCardUsefulFor(gameState, opt, For.OverAdvance)) ? 0 : 1)
                .ToList();

            foreach (CardInstance card in priorityOptions)
            {
                Server cardServer = card.Server;

                // Obsolete cards and known non-ICE cards in the server being run are skipped.
                if (IsCardObsolete(gameState, card))
                    continue;
                // Don't advance known non-ICE cards in the server currently being run
                if (gameState.CurrentServer != null && cardServer == gameState.CurrentServer && (card.Info.Type != CardType.ICE && IsCardKnownToRunner(card)))
                    continue;

                // This reads the cached protect-server pick, so repeated calls don't recompute the
                // scores.
                Server bestServer = GetServerToProtect(gameState, logFunc: logFunc);
                bool isBestServer = false;
                // What counts as the best server depends on type. ICE counts when it is in the
                // protected server or the advance is free. Assets, upgrades and others count when
                // they are outside the protected server. Agendas use the comparison against HQ
                // below.
                if (card.Info.Type == CardType.Agenda)
                {
                    // We just double-check if the card might be an agenda for the weak-side-of-the-net rule
                    // We don't want to toss agendas around if it doesn't give us an advantage
                    double serverScore = GetServerCurrentProtectionValue(gameState, cardServer);
                    double hqScore = GetServerCurrentProtectionValue(gameState, gameState.HQ);

                    double archivesScore = GetServerCurrentProtectionValue(gameState, gameState.Archives);
                    // Archives stands in for HQ when its score is below the backdoor chance times
                    // HQ's score. For example, a chance of 0.5, HQ 4 and Archives 1 gives 1 < 2,
                    // so HQ's score becomes 1.
                    if (archivesScore < GetChanceArchivesIsBackdoorToHQ(gameState) * hqScore)
                        hqScore = archivesScore;

                    serverScore -= GetServerContentsValue(gameState, cardServer);
                    hqScore -= GetServerContentsValue(gameState, gameState.HQ);

                    // An agenda's server is fine when it isn't weak for the corp, or when its net
                    // score beats HQ's.
                    isBestServer = !IsServerProtectionWeak(gameState, cardServer, PlayerSide.Corporation) || serverScore > hqScore;
                }
                else if (card.Info.Type == CardType.ICE)
                    isBestServer = bestServer == cardServer || isFree;
                else
                    isBestServer = bestServer != cardServer;
                bool cardIsReady = false;
                int cardAdvancement = card.AdvancementTokens;
                int cardAdvancementLimit = GetAdvancementLimit(gameState, card);
                // A card that already has tokens counts as ready to continue.
                if (cardAdvancement > 0)
                {
                    cardIsReady = true;
                }
                else if (isBestServer)
                {
                    // With thisTurn false the click count is 20, so this mostly checks that
                    // credits reach the advancement limit. For example, 4 credits against a limit
                    // of 3 is ready.
                    if (isFree || GetPotentialAdvancement(gameState, card, thisTurn: false) >= cardAdvancementLimit)
                    {
                        cardIsReady = true;
                    }
                }

                // At or past the limit, readiness depends only on whether over-advancing the card
                // is useful, which overrides the checks above.
                if (cardAdvancement >= cardAdvancementLimit)
                    cardIsReady = IsCardUsefulFor(gameState, card, For.OverAdvance);
                
                if (cardIsReady)
                {
                    return card;
                }
            }
            
            if (!allowNull)
                return priorityOptions[0]; // Fall back on highest priority if we couldn't advance any cards

            return null;
        }
        /// <summary>
        /// Same choice as GetBestCardToAdvance, but returns null instead of falling back when no
        /// card is ready.
        /// </summary>
        public CardInstance GetBestCardToAdvanceOrNull(CGameState gameState, List<CardInstance> optionCards, bool isFree)
        {
            return GetBestCardToAdvance(gameState, optionCards, isFree, true);
        }
        
        /// <summary>
        /// An empty list throws unless allowNull is set. Otherwise the first agenda in list order
        /// wins without further checks, and only lists with no agenda go to the non-agenda picker,
        /// which may return null.
        /// </summary>
        public CardInstance GetBestCardToMoveFromArchivesToRnD(CGameState gameState, List<CardInstance> cardsToChooseFrom, bool allowNull = false, bool onlyTheBest = false)
        {
            if (cardsToChooseFrom.Count < 1)
            {
                if (!allowNull)
                    throw new Exception("GetBestCardToMoveFromArchivesToRnD called with empty list and allowNull=false?");
                return null;
            }

            // Move back any agendas even without advancement
            CardInstance agendaInArchives = cardsToChooseFrom.FirstOrDefault(c => c.Info.Type == CardType.Agenda);
            if (agendaInArchives != null)
                return agendaInArchives;

            return GetBestNonAgendaCardToMoveToHQOrNull(gameState, cardsToChooseFrom, onlyTheBest);
        }
        /// <summary>
        /// Same as GetBestCardToMoveFromArchivesToRnD with allowNull set, so an empty list returns
        /// null.
        /// </summary>
        public CardInstance GetBestCardToMoveFromArchivesToRnDOrNull(CGameState gameState, List<CardInstance> cardsToChooseFrom, bool onlyTheBest = false)
        {
            return GetBestCardToMoveFromArchivesToRnD(gameState, cardsToChooseFrom, true, onlyTheBest);
        }
    }
}
