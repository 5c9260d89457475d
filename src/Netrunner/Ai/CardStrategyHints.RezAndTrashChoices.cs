/*
 * Picks AI choices for rezzing ICE and for trashing cards. GetBestICEToRez takes the Rez actions
 * on ICE and sets aside any that IsActionExcluded rejects. It drops Trojan hosts, then scores each
 * candidate from its rez cost, its server's contents value, its subroutine scores and its position
 * relative to the ICE being encountered, and returns the matching action model.
 * IsGivenReasonToTrash asks every active and held card for a ReasonToTrash hint.
 * GetBestTrashChoice picks one card using rules that depend on the trashing side, and
 * GetBestTrashChoices calls it repeatedly to fill a min and max count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using static Netrunner.Ai.CardStrategyHints;
using System.Linq;
using System.Runtime.CompilerServices;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai {
    public partial class CardStrategyHints
    {
        // IgnoreAllCosts means we're in a No Wasted Clicks type situation.
        private AvailableActionModel GetBestICEToRez(AvailableActionsHintData data, SubroutineSynergy synergy = null)
        {
            int numAvailableRezActions = data.AvailableActions.Count(aa => aa.Type == PlayerActionType.Rez);

            var gameState = data.GameState;

            // Predicted-action queries use Exclude, so the method returns null when nothing fits.
            // Live queries use Include and fall back to excluded ICE or to the first available
            // action model.
            Null nullHandling = Null.Include;
            if (data is PredictedActionsHintData) nullHandling = Null.Exclude;

            bool allowRezPayForIgnoringAllCosts = false;
            var acceptableIce = new List<CardInstance>();
            var unacceptableIce = new List<CardInstance>();
            // Each tuple pairs the model that gets returned with the engine action it came from.
            // Only Rez actions whose card is ICE become candidates.
            foreach (var actionTuple in data.AvailableActionTuples)
            {
                AvailableActionModel actionModel = actionTuple.Item1;
                AvailableAction availableAction = actionTuple.Item2;
                if (availableAction.Type != PlayerActionType.Rez)
                {
                    continue;
                }

                CardInstance rezzableIce = availableAction.Card1;
                if (rezzableIce == null || rezzableIce.Info.Type != CardType.ICE)
                {
                    continue;
                }

                var noPurposes = new List<For>();

                // A candidate that is excluded goes to unacceptableIce rather than being dropped,
                // so it can still be used as a last resort below.
                var isExcluded = IsActionExcluded(
                    gameState,
                    data.AvailableActionModels,
                    actionModel,
                    noPurposes);
                (isExcluded ? unacceptableIce : acceptableIce).Add(rezzableIce);

                // One Rez action with IgnoreAllCosts is enough to switch the whole selection to
                // the cost-ignoring branch further down.
                if (availableAction.IgnoreAllCosts) allowRezPayForIgnoringAllCosts = true;
            }

            // If every candidate was excluded, a predicted query gives up. A live query ranks the
            // excluded ICE instead.
            if (acceptableIce.Count == 0)
            {
                if (nullHandling == Null.Exclude) return null;
                // "else", fall back to unacceptable ice. Better than nothing.
                acceptableIce = unacceptableIce;
            }

            int iceLen = acceptableIce.Count;

            // Remove Trojan hosts from consideration - might have to run it just to get the virus counters, but never
            // rez. Exception: The ICE in question disables a Trojan currently hosted on that ICE. Yes, this is specifically a
            // "Demolisher" thing.
            acceptableIce = acceptableIce
                .Where(ci => ci.HostChildren?.Any(c => c.GetFinalSubtypes().Contains(Subtype.Trojan)) != true || IsKnownDisablerOfHostChildren(ci))
                .ToList();

            // Scales the server's contents value into a credit discount. For example, contents
            // value 20 gives a discount of 2, so a cost of 5 becomes a CostValue of 3.
            double servProtectMult = 0.1; // assumes 10% chance of run
            int corpCredits = gameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation);

            // The ICE currently being encountered and its server are used further down to mark
            // candidates as inner.
            var encountered = gameState.GetEncounteredIce();
            var encServer = encountered is null ? null : gameState.GetServerByCardInstance(encountered);

            List<RankableICEToRez> rankableIceList = acceptableIce.Select(ci =>
            {
                int baseRezCost = gameState.GetRezCost(ci).Credits;

                int costModifier;
                // Only predicted data adds the matching Rez action's CreditCostModifier. A base
                // cost of 4 with a modifier of -2 gives a cost of 2, while live data keeps 4.
                if (data is PredictedActionsHintData)
                {
                    AvailableActionModel actionForCost = data.AvailableActionModels
                        .FirstOrDefault(a => a.Card1Id == ci.InstanceID && a.Type == PlayerActionType.Rez);
                    costModifier = actionForCost is null ? 0 : actionForCost.CreditCostModifier;
                }
                else
                {
                    costModifier = 0;
                }

                int cost = baseRezCost + costModifier;

                var serverContentsValue = GetServerContentsValue(gameState, gameState.GetServerByCardInstance(ci));
                // Each subroutine yields a tuple: Item1 is the score that gets summed, and Item2
                // is checked against the synergy's acceptable ETRs. With no synergy, every
                // subroutine counts, so MatchingEtrs equals the subroutine count.
                var subroutineScores = ci.GetFinalSubroutineTextList().Select(s => StrategySubroutineSelector.GetAggregateSubroutineScore(gameState, s)).ToList();
                var score = subroutineScores.Sum(s => s.Item1);
                var matchingEtrs = subroutineScores.Count(s => synergy == null || synergy.AcceptableEtrs.Contains(s.Item2));

                bool isInner = false;
                if (ci.IsInstalled())
                {
                    // A candidate is inner only when it sits on the same server as the encountered
                    // ICE at a lower index. With the encountered ICE at index 2, a candidate at
                    // index 0 is inner and one at index 3 is not.
                    if ((encServer?.Ice.Contains(ci) ?? false) && encServer.Ice.Contains(encountered))
                    {
                        var encIndex = encServer.Ice.IndexOf(encountered);
                        var cIndex = encServer.Ice.IndexOf(ci);
                        isInner = cIndex >= 0 && cIndex < encIndex;
                    }                  
                }

                bool synergyMatch = false;
                if (synergy != null)
                {
                    // A synergy match needs both a favoured subtype and at least one acceptable
                    // ETR subroutine.
                    bool hasSynergyType = ci.GetFinalSubtypes().Intersect(synergy.FavouredSubtypes).Any();
                    bool hasSynergySubsAndEtrs = subroutineScores.Any(s => synergy.AcceptableEtrs.Contains(s.Item2));
                    synergyMatch = hasSynergyType && hasSynergySubsAndEtrs;
                }

                double servDiscountPerContentVal = servProtectMult * serverContentsValue;

                double costAdjustedValue = cost - servDiscountPerContentVal;

                // Expensive means the cost is at least 30% of the Corp's credits plus one. With 10
                // credits the threshold is 3.3, so a cost of 4 is expensive and 3 is not. Value
                // mirrors CostValue.
                var rankableIce = new RankableICEToRez()
                {
                    Card = ci,
                    PrintedCost = ci.Info.Cost,
                    RezCost = cost,
                    KnownToRunner = IsCardKnownToRunner(ci),
                    IsInner = isInner,
                    MatchingEtrs = matchingEtrs,
                    SynergyMatch = synergyMatch,
                    ScoreValue = score - servDiscountPerContentVal,
                    CostValue = costAdjustedValue,
                    ContentsValue = serverContentsValue,

                    Value = costAdjustedValue, // Quick switch for debug
                    Expensive = cost >= 0.3 * (corpCredits + 1)
                };

                return rankableIce;
            }).ToList();

            IEnumerable<RankableICEToRez> bestIceToRez;
            // When costs are ignored, affordability is not checked. Only expensive ICE or ICE the
            // Runner already knows about is kept, highest Value first, and an empty result falls
            // through to the fallback at the end.
            if (allowRezPayForIgnoringAllCosts)
            {
                // We're in a No Wasted Clicks type situation. Find something at least somewhat reasonable.
                bestIceToRez = rankableIceList
                    .Where(x => x.Expensive || x.KnownToRunner)
                    .OrderByDescending(x => x.Value);
            }
            else
            {
                var affordableIceToRez = rankableIceList.Where(i =>
                {
                    // The engine's rez cost for the card has its credit part replaced by the
                    // adjusted RezCost before asking whether the Corp can pay it.
                    var costs = gameState.GetRezCost(i.Card);
                    costs.Credits = i.RezCost;
                    return gameState.CanPayCosts(i.Card, costs, SpendingType.Rez, PlayerSide.Corporation);
                }).ToList();

                // If nothing is affordable, a live query returns the first available action model,
                // which need not be a Rez action.
                if (!affordableIceToRez.Any())
                {
                    if (nullHandling != Null.Exclude) return data.AvailableActionModels.FirstOrDefault();
                    else return null;
                }

                // Predicted queries keep only inner ICE, or, when a synergy is given, ICE that is
                // inner or matches the synergy.
                if (nullHandling == Null.Exclude)
                {
                    int countBeforeFilter = affordableIceToRez.Count;
                    if (synergy == null)
                    {
                        affordableIceToRez = affordableIceToRez
                            .Where(i => i.IsInner)
                            .ToList();
                    }
                    else
                    {
                        affordableIceToRez = affordableIceToRez
                            .Where(i => i.IsInner || i.SynergyMatch)
                            .ToList();
                    }
                    int countAfterFilter = affordableIceToRez.Count;
                    if (!affordableIceToRez.Any())
                    {
                        if (nullHandling != Null.Exclude) return data.AvailableActionModels.FirstOrDefault();
                        else return null;
                    }
                }

                // Ranking priority is synergy match, then inner position, then matching ETR count,
                // then score net of the server discount, with the highest printed cost as the
                // final tie-break.
                bestIceToRez = affordableIceToRez
                    .OrderByDescending(x => x.SynergyMatch)
                    .ThenByDescending(x => x.IsInner)
                    .ThenByDescending(x => x.MatchingEtrs)
                    .ThenByDescending(x => x.ScoreValue)
                    .ThenByDescending(x => x.PrintedCost);
            }

            var bestIceToRezList = bestIceToRez.ToList();
            if (bestIceToRezList.Count > 0)
            {
                RankableICEToRez choice = bestIceToRezList.First();
                CardInstance bestCard = choice.Card;

                // If we're in here, this is real action available from the supplied action
                return data.AvailableActionModels
                    .First(a => a.Card1Id == bestCard.InstanceID && a.Type == PlayerActionType.Rez);
            }

            // Reached only from the cost-ignoring branch when no candidate was expensive or known
            // to the Runner.
            if (nullHandling != Null.Exclude) return data.AvailableActionModels.FirstOrDefault();
            return null;
        }

        /// <summary>
        /// Runner-only check that returns true as soon as any active card or any card in the grip
        /// reports a ReasonToTrash hint for the target. If no source card does, it returns false.
        /// </summary>
        public bool IsGivenReasonToTrash(CGameState gameState, CardInstance targetCard)
        {
            if (mPlayerSide == PlayerSide.Corporation)
            {
                throw new NotImplementedException("IsGivenReasonToTrash is not implemented for Corp");
            }

            var activeRunnerRigAndHeld = gameState.ActiveCardInstances.Concat(gameState.Grip).ToList();
            foreach (var sourceCard in activeRunnerRigAndHeld)
            {
                var analysisData = new TargetCardHintData(gameState, sourceCard, targetCard);

                bool hasReasonToTrash = GetSingleBoolValue(analysisData, CardStrategyHints.For.ReasonToTrash, false);
                if (hasReasonToTrash)
                {
                    return true;
                }
            }

            return false;
        }

        public CardInstance GetBestTrashChoice(CGameState gameState,
            List<CardInstance> cardInstances,
            PlayerSide trashingPlayer,
            bool allowNull = false,
            ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            // Working on a copy lets later branches remove entries while cardInstances stays
            // intact as the fallback.
            List<CardInstance> chosenFromCopy = new List<CardInstance>(cardInstances);

            // An empty list throws unless allowNull is set, in which case it returns null.
            if (chosenFromCopy.Count == 0)
            {
                if (!allowNull)
                {
                    throw new Exception("GetBestTrashChoice called with empty card instance list?");
                }
                return null;
            }

            CardInstance ret = null;

            // The side of the first card decides the branch for the whole list.
            if (trashingPlayer == PlayerSide.Corporation)
            {
                // device breakers first - most often used in the reason "run opponent's rig discard cost"
                if (chosenFromCopy[0].Info.Side == PlayerSide.Runner)
                {
                    // When the Corp trashes Runner cards, it prefers the card that breaks the most
                    // upcoming ICE, then higher cost, power counters, virus counters and credits.
                    // This branch always returns a card, even with allowNull.
                    ret = chosenFromCopy
                            .OrderByDescending(c => GetCountUpcomingIceCardIsCompatibleBreakerFor(gameState, c, PlayerSide.Corporation))
                            .ThenByDescending(c => c.Info.Cost)
                            .ThenByDescending(c => c.PowerCounters)
                            .ThenByDescending(c => c.VirusCounters)
                            .ThenByDescending(c => c.Credits)
                            .First();
                }
                else if (reason == ChooseCardsRequestReason.InstallTrash)
                {
                    // For install trashing, an obsolete card is taken first. Without allowNull it
                    // then falls back to the cheapest unrezzed card, and then to the cheapest
                    // card. With allowNull, only obsolete cards are chosen.
                    ret = chosenFromCopy.FirstOrDefault(c => IsCardObsolete(gameState, c));
                    if (ret == null && !allowNull)
                    {
                        ret = chosenFromCopy
                            .Where(card => !card.IsRezzed)
                            .OrderBy(card => card.Info.Cost)
                            .FirstOrDefault();
                    }
                    if (ret == null && !allowNull)
                    {
                        ret = chosenFromCopy
                            .OrderBy(card => card.Info.Cost)
                            .FirstOrDefault();
                    }
                }
                else
                {
                    // Any other Corp trash takes the first non-agenda card. If every card is an
                    // agenda, the result is null and is handled at the end.
                    ret = chosenFromCopy.FirstOrDefault(card => card.Info.Type != CardType.Agenda);
                }
            }
            else if (trashingPlayer == PlayerSide.Runner)
            {
                if (chosenFromCopy[0].Info.Side == PlayerSide.Corporation)
                {
                    // Scores are six per additional rez cost on rezzed cards, plus the card's
                    // cost, doubled when there is a reason to trash. A rezzed cost-3 card with one
                    // additional cost and a reason scores 6 + 6 = 12, beating an unrezzed cost-5
                    // card at 5.
                    ret = chosenFromCopy
                        .OrderByDescending(c => (c.IsRezzed ? 6 * gameState.GetAdditionalCosts(c, c.Server, SpendingType.Rez)?.Count ?? 0 : 0) + c.Info.Cost * (IsGivenReasonToTrash(gameState, c) ? 2f : 1f)) // Trashing one we have a reason for effectively gains us cash, so double its cost
                        .FirstOrDefault();
                }
                else
                {
                    // Obsolete cards are looked for only when every card is in the rig.
                    if (chosenFromCopy.All(card => card.Zone == CardInstanceZoneType.Rig))
                    {
                        ret = chosenFromCopy.FirstOrDefault(card => IsCardObsolete(gameState, card));
                    }
                    if (ret == null && !allowNull)
                    {
                        // Hand cards worth keeping are removed from the copy. If that removes
                        // everything, the original list is used instead.
                        foreach (var card in RunnerCachedCardsInHandWorthKeeping)
                        {
                            if (chosenFromCopy.Contains(card))
                            {
                                chosenFromCopy.Remove(card);
                            }
                        }

                        var chosenFromCleansed = cardInstances;
                        if (chosenFromCopy.Count > 0) chosenFromCleansed = chosenFromCopy;

                        // Picks the card whose title appears most often in the original list, so
                        // duplicates go first. Ties keep list order because OrderByDescending is
                        // stable.
                        ret = chosenFromCleansed
                            .OrderByDescending(dc => cardInstances.Count(c => c.Info.Title == dc.Info.Title))
                            .First();
                    }
                }
            }
            else
            {
                // A trashing side that is neither Corporation nor Runner throws.
                throw new Exception($"mPlayerSide should never be {mPlayerSide}");
            }

            // Without allowNull, a branch that found nothing falls back to the first card of the
            // original list.
            if (ret == null && !allowNull)
            {
                return cardInstances[0];
            }

            return ret;
        }

        /// <summary>
        /// Same choice with allowNull set, so branches that find nothing they prefer return null
        /// instead of a fallback card.
        /// </summary>
        public CardInstance GetBestTrashChoiceOrNull(CGameState gameState, List<CardInstance> cardInstances, PlayerSide trashingPlayer,
            ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            return GetBestTrashChoice(gameState, cardInstances, trashingPlayer, true, reason);
        }

        /// <summary>
        /// Returns between min and max cards. A negative max means exactly min, so min 2 with the
        /// default max gives exactly two cards.
        /// </summary>
        public List<CardInstance> GetBestTrashChoices(CGameState gameState, List<CardInstance> cardInstances, PlayerSide trashingPlayer, int min, int max = -1, ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            if (max < 0) max = min;
            if (max < min)
            {
                throw new Exception("GetBestTrashChoices requires max be equal to or greater than min");
            }

            var retCards = new List<CardInstance>();

            // A max of zero or less returns an empty list before the size check.
            if (max < 1)
            {
                return retCards;
            }

            List<CardInstance> chosenFromCopy = new List<CardInstance>(cardInstances);
            // Fewer candidates than min throws, but only after the max check, so a zero max never
            // throws here.
            if (chosenFromCopy.Count < min)
            {
                throw new Exception("GetBestTrashChoices called with insufficient card instance list?");
            }

            // The first min picks are forced, each removed from the copy so the next call cannot
            // pick it again.
            while (retCards.Count < min)
            {
                var ret = GetBestTrashChoice(gameState, chosenFromCopy, trashingPlayer, false, reason);
                chosenFromCopy.Remove(ret);
                retCards.Add(ret);
            }

            // Check for any more that are worth trashing
            var nextAttempt = GetBestTrashChoiceOrNull(gameState, chosenFromCopy, trashingPlayer, reason);
            // Extra picks continue only while the null-allowing choice still finds a card, up to
            // max. Because the Corp-trashing-Runner branch always returns a card, that case fills
            // all the way to max.
            while (nextAttempt != null && retCards.Count < max)
            {
                chosenFromCopy.Remove(nextAttempt);
                retCards.Add(nextAttempt);
                nextAttempt = GetBestTrashChoiceOrNull(gameState, chosenFromCopy, trashingPlayer, reason);
            }

            return retCards;
        }
    }
}
