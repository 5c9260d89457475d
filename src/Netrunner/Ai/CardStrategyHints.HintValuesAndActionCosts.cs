/*
 * Builds the AI's answers to engine questions by computing hint values, card picks and action
 * costs. Most public methods do the same thing: they wrap the game state and the subject (a card,
 * a server, a player side, or a list of legal actions) in a hint-data object. They then ask one
 * shared lookup, such as GetSingleIntValue, GetSingleDoubleValue or GetBestActionValueOrNull, for
 * a `For` purpose. GetBestTrashChoices does its own search to pick which cards to trash to free
 * memory. The static helpers choose between credit and card economy, price an action model, and
 * turn an AvailableActionModel of ids into an AvailableAction holding live objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using UnityEngine;
using System.Runtime;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Trash requests with a "Free up memory" constraint are solved here; every other request
        /// goes to the list-based overload. The constraint's Weights are read by the same index as
        /// OptionIds, so weight i is the memory that option i frees. MinimumSum is the memory still
        /// to be freed.
        /// </summary>
        public List<CardInstance> GetBestTrashChoices(CGameState gameState, ChooseCardsRequest chooseCardsRequest)
        {
            if (chooseCardsRequest.Reason != ChooseCardsRequestReason.InstallTrash
                || chooseCardsRequest.Constraints == null
                || chooseCardsRequest.Constraints.Count == 0)
            {
                // Covers requests that are not install-trash, and install-trash requests with no
                // constraints. It only turns ids into instances and passes min/max and the reason
                // on.
                var chosenCardInstances = gameState.GetInstanceListFromIds(chooseCardsRequest.OptionIds);
                return GetBestTrashChoices(gameState, chosenCardInstances, chooseCardsRequest.DecidingPlayer, chooseCardsRequest.MinToChoose, chooseCardsRequest.MaxToChoose, chooseCardsRequest.Reason);
            }
            // From here on there is at least one constraint, so reading Constraints[0] in the
            // message cannot go out of range.
            if (chooseCardsRequest.Constraints.Count != 1 || chooseCardsRequest.AllowDuplicates || chooseCardsRequest.Constraints[0].Category != "Free up memory")
            {
                // We've only implemented Freeing up Memory constraint
                throw new NotImplementedException("Need to handle " + chooseCardsRequest.Constraints[0].Category);
            }

            // Cards are split into two groups. Obsolete cards are trashed at no extra thought.
            // Useful cards form the pool for an exhaustive search that covers whatever memory is
            // still needed.
            var freeUpMemoryConstraint = chooseCardsRequest.Constraints[0];
            int muToFree = chooseCardsRequest.Constraints[0].MinimumSum;

            (int instanceId, int cost, int memory)[] uselessCards = System.Array.Empty<(int instanceId, int cost, int memory)>();
            (int instanceId, int cost, int memory)[] usefulCards = System.Array.Empty<(int instanceId, int cost, int memory)>();
            // Options are visited in request order. This order decides which obsolete cards get
            // counted before the requirement is met.
            for (int i = 0; i < chooseCardsRequest.OptionIds.Count; i++)
            {
                CardInstance instance = gameState.GetInstanceFromId(chooseCardsRequest.OptionIds[i]);
                int memory = freeUpMemoryConstraint.Weights[i];
                (int instanceId, int cost, int memory) card = (instance.InstanceID, instance.Info.Cost, memory);

                // A card counts as useless only while memory is still owed. Once muToFree drops
                // below 1, a later obsolete card lands in usefulCards. That card can still be
                // picked by the search, but the search is skipped when nothing is owed.
                if (muToFree >= 1 && IsCardObsolete(gameState, instance))
                {
                    // muToFree can go negative when an obsolete card frees more than is left to
                    // free. The check below then skips the search entirely.
                    muToFree -= memory;
                    uselessCards = uselessCards.Append(card).ToArray();
                }
                else
                {
                    usefulCards = usefulCards.Append(card).ToArray();
                }
            }

            // Every subset of the useful cards is tried. A subset qualifies if its memory total
            // reaches the remainder. The winner has the lowest total cost, then the fewest cards,
            // then the most memory. Example: 2 MU owed, with A (cost 3, mem 1), B (cost 1, mem 2)
            // and C (cost 0, mem 1). Qualifying sets are {B} cost 1, {A,C} cost 3, {A,B} cost 4,
            // {B,C} cost 1 and {A,B,C} cost 4. {B} and {B,C} tie on cost 1, and {B} wins by having
            // fewer cards.
            if (muToFree > 0)
            {
                var cheapestCombination = Utilities.GetPowerSet(usefulCards).Select(combination => combination.ToList()).Where(combination => combination.Sum(card => card.memory) >= muToFree)
                    .OrderBy(combination => combination.Sum(card => card.cost))
                    .ThenBy(combination => combination.Count)
                    .ThenByDescending(combination => combination.Sum(card => card.memory))
                    .FirstOrDefault();
                // The answer is the obsolete cards plus the cheapest covering set, in that order.
                uselessCards = uselessCards.Concat(cheapestCombination.ToArray()).ToArray();
            }

            // Ids are turned back into instances only at the end, because the tuples carry just
            // the id, cost and memory.
            return uselessCards.Select(c => gameState.GetInstanceFromId(c.instanceId)).ToList();
        }

        /// <summary>
        /// Reason-driven requests are handled before anything else. End-of-turn discard and
        /// install-trash get a single-card answer from GetBestTrashChoice, even with no ability.
        /// Every other reason needs a source card from the ability and returns null without one.
        /// </summary>
        public List<CardInstance> GetBestCardsChoiceOrNull(CGameState gameState, List<CardInstance> cards, AbilityInvocationData abilityInvocationData, PlayerSide choosingPlayer, ChooseCardsRequestReason reason = ChooseCardsRequestReason.None)
        {
            CardInstance cardContainingAbility = null;
            if (abilityInvocationData != null)
            {
                cardContainingAbility = abilityInvocationData.SourceCard;
            }
            CardChoiceForAbilityHintData data = new CardChoiceForAbilityHintData(gameState, cards, abilityInvocationData);
            if (reason == ChooseCardsRequestReason.EotDiscard)
            {
                // The false/true flag is the only difference between the discard and install-trash
                // calls to GetBestTrashChoice.
                var bestDiscard = GetBestTrashChoice(gameState, cards, choosingPlayer, false, reason);
                return new List<CardInstance> { bestDiscard };
            }
            if (reason == ChooseCardsRequestReason.InstallTrash)
            {
                var bestTrash = GetBestTrashChoice(gameState, cards, choosingPlayer, true, reason);
                if (bestTrash != null)
                {
                    return new List<CardInstance> { bestTrash };
                }
                // For install-trash, a null pick turns into an empty list rather than a list with
                // a null in it.
                return new List<CardInstance>();
            }
            if (cardContainingAbility == null)
            {
                return null;
            }

            // The hint lookup receives the cards together with the ability invocation built into
            // `data` above.
            return GetBestCardInstancesOrNull(data);
        }

        /// <summary>
        /// Passes the server along with the card, so the answer is tied to that server.
        /// </summary>
        public double GetDefensiveUpgradeValue(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new CardSpecificServerHintData(gameState, card, server);
            return GetSingleDoubleValue(data, For.DefensiveValue, 0.0);
        }
        /// <summary>
        /// Gathers the lists returned for every active card into one list. AddRange does not remove
        /// duplicates, so a card named by two sources shows up twice.
        /// </summary>
        public List<CardInstance> GetCardsThatCouldBeProvidedOnDemand(CGameState gameState)
        {
            var result = new List<CardInstance>();
            foreach (var card in gameState.ActiveCardInstances)
            {
                CardSpecificHintData data = new CardSpecificHintData(gameState, card);
                result.AddRange(GetSingleCardInstancesList(data, For.CardsOnDemand));
            }
            return result;
        }
        public int GetMemoryUnitsCardCouldProvideIfInstalled(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, For.MemoryUnits, 0);
        }
        public double GetAbilityUseValue(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new CardSpecificServerHintData(gameState, card, server);
            return GetSingleDoubleValue(data, For.AbilityUseValue, 0);
        }
        /// <summary>
        /// Returns the highest chance that any card instance reports. Example: if the cards report
        /// 0.3 and 0.6, the result is 0.6. Once any card reaches 1.0, the loop stops and returns
        /// exactly 1.0. A value above 1.0 is capped this way.
        /// </summary>
        public double GetChanceArchivesIsBackdoorToHQ(CGameState gameState)
        {
            double chance = 0.0;
            foreach (var card in gameState.AllCardInstances)
            {
                CardSpecificHintData data = new CardSpecificHintData(gameState, card);
                var cardChance = GetSingleDoubleValue(data, For.BackdoorIntoHQFromArchives, 0.0);
                if (cardChance > chance)
                {
                    chance = cardChance;
                }
                if (chance >= 1.0)
                {
                    return 1.0;
                }
            }
            return chance;
        }

        public int GetCreditEconomyValue(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, For.CreditEconomyValue, 0);
        }
        public int GetInitialHostedCreditsValue(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, For.InitialHostedCredits, 0);
        }
        public int GetMaxHandSizeIncrease(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, For.MaxHandSize, 0);
        }
        public int GetTagRemoval(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, For.RemoveTags, 0);
        }
        /// <summary>
        /// Any `For` purpose can be asked here as a yes/no question about one card, with false
        /// passed as the final argument.
        /// </summary>
        public bool IsCardUsefulFor(CGameState gameState, CardInstance card, For forPurpose)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleBoolValue(data, forPurpose, false);
        }
        /// <summary>
        /// A card that can be advanced starts from its final advancement cost; any other card
        /// starts from 0. That starting value is the final argument to GetSingleIntValue, where the
        /// other lookups here pass 0.
        /// </summary>
        public int GetAdvancementLimit(CGameState gameState, CardInstance card)
        {
            int baseAdvancementLimit = 0;
            if (card.GetFinalCanBeAdvanced())
            {
                baseAdvancementLimit = card.GetFinalAdvancementCost();
            }
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleIntValue(data, For.AdvancementLimit, baseAdvancementLimit);
        }
        /// <summary>
        /// Action pickers wrap the legal options and return one of them for the given purpose. The
        /// ActionValue variants below return a scored result instead of a bare model.
        /// </summary>
        public AvailableActionModel GetBestTriggerAction(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            var data = new AvailableActionsHintData(gameState, legalOptions);
            return GetBestAvailableActionModelOrNull(data, For.SelectTrigger);
        }
        public AvailableActionModel GetBestUpgradeAction(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            var data = new AvailableActionsHintData(gameState, legalOptions);
            return GetBestAvailableActionModelOrNull(data, For.DefensiveAction);
        }
        public ActionValue GetBestAdditionalRunAccess(CGameState gameState, List<AvailableActionModel> legalOptions, Server server)
        {
            var data = new AvailableActionsServerHintData(gameState, legalOptions, server);
            return GetBestActionValueOrNull(data, For.AdditionalRunAccess);
        }
        /// <summary>
        /// Values one installed card, across the given legal actions and a server. It uses the same
        /// purpose as GetBestAdditionalRunAccess, which ranks actions instead.
        /// </summary>
        public double GetAdditionalRunAccessInstalledValue(CGameState gameState, List<AvailableActionModel> legalOptions, CardInstance card, Server server)
        {
            var data = new CardSpecificAvailableActionsServerHintData(gameState, legalOptions, card, server);
            return GetSingleDoubleValue(data, For.AdditionalRunAccess, 0);
        }
        public ActionValue GetBestAdditionalRunPotential(CGameState gameState, List<AvailableActionModel> legalOptions, Server serverToRun)
        {
            var data = new AvailableActionsServerHintData(gameState, legalOptions, serverToRun);
            return GetBestActionValueOrNull(data, For.AdditionalRunPotential);
        }

        public double GetAdditionalRunPotentialInstalledValue(CGameState gameState, List<AvailableActionModel> legalOptions, CardInstance card, Server server)
        {
            var data = new CardSpecificAvailableActionsServerHintData(gameState, legalOptions, card, server);
            return GetSingleDoubleValue(data, For.AdditionalRunPotential, 0);
        }

        public ActionValue GetBestRunAssistance(CGameState gameState, List<AvailableActionModel> legalOptions, Server server)
        {
            var data = new AvailableActionsServerHintData(gameState, legalOptions, server);
            return GetBestActionValueOrNull(data, For.RunAssistance);
        }

        /// <summary>
        /// Shared by the three InsteadOf wrappers below, which differ only in the `For` purpose.
        /// The ranked list gives the hint the actions already planned to compare against.
        /// </summary>
        public AvailableActionModel GetBestActionInsteadOf(CGameState gameState, List<AvailableActionModel> possibleNewActions, List<AvailableActionModel> rankedActions, For forAction)
        {
            var data = new AvailableActionsRankedActionsHintData(gameState, possibleNewActions, rankedActions);
            return GetBestAvailableActionModelOrNull(data, forAction);
        }
        public AvailableActionModel GetBestActionInsteadOfRun(CGameState gameState, List<AvailableActionModel> possibleNewActions, List<AvailableActionModel> rankedActions)
        {
            return GetBestActionInsteadOf(gameState, possibleNewActions, rankedActions, For.ActionInsteadOfRun);
        }
        public AvailableActionModel GetBestActionInsteadOfInstall(CGameState gameState, List<AvailableActionModel> possibleNewActions, List<AvailableActionModel> rankedActions)
        {
            return GetBestActionInsteadOf(gameState, possibleNewActions, rankedActions, For.ActionInsteadOfInstall);
        }
        public AvailableActionModel GetBestActionInsteadOfPlay(CGameState gameState, List<AvailableActionModel> possibleNewActions, List<AvailableActionModel> rankedActions)
        {
            return GetBestActionInsteadOf(gameState, possibleNewActions, rankedActions, For.ActionInsteadOfPlay);
        }

        public AvailableActionModel GetBestCreditEconomyActionOrNull(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            var data = new AvailableActionsHintData(gameState, legalOptions);
            return GetBestAvailableActionModelOrNull(data, For.CreditEconomyAction);
        }
        public ActionValue GetBestDrawEconomyAction(CGameState gameState, List<AvailableActionModel> legalOptions)
        {
            var data = new AvailableActionsHintData(gameState, legalOptions);
            return GetBestActionValueOrNull(data, For.CardEconomy);
        }
        public double GetCardEconomyValue(CGameState gameState, CardInstance card)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, card);
            return GetSingleDoubleValue(data, For.CardEconomy, 0d);
        }
        /// <summary>
        /// Returns one card's signed change to effective free memory. GetEffectiveFreeMemoryForCard
        /// adds these up.
        /// </summary>
        public int GetModificationToEffectiveFreeMemory(CGameState gameState, CardInstance modifyingCard)
        {
            CardSpecificHintData data = new CardSpecificHintData(gameState, modifyingCard);
            return GetSingleIntValue(data, For.ModifyEffectiveFreeMemory, 0);
        }
        /// <summary>
        /// Starts from the total free memory. When a program to install is given, it starts from
        /// the memory available to that program. Then it adds the modifier of each active card not
        /// in the ignore list. Example: 3 free, with active cards giving -1 and +2, gives 4. If the
        /// +2 card is ignored, the result is 2.
        /// </summary>
        public int GetEffectiveFreeMemoryForCard(CGameState gameState, CardInstance cardToInstall, List<CardInstance> cardsToIgnoreModificationFrom = null)
        {
            // A null ignore list becomes empty, so Contains can be called safely in the loop.
            if (cardsToIgnoreModificationFrom == null)
            {
                cardsToIgnoreModificationFrom = new List<CardInstance>();
            }
            int free = gameState.GetTotalFreeMemory();
            if (cardToInstall != null)
            {
                free = gameState.GetAvailableMemoryForProgram(cardToInstall);
            }
            foreach (var card in gameState.ActiveCardInstances)
            {
                if (cardsToIgnoreModificationFrom.Contains(card))
                {
                    continue;
                }
                int modifier = GetModificationToEffectiveFreeMemory(gameState, card);
                if (modifier != 0)
                {
                    free += modifier;
                }
            }
            return free;
        }

        /// <summary>
        /// Draw, overdraw, run-budget and breach-credit modifiers below each come from a single
        /// card. Callers add them up themselves.
        /// </summary>
        public int GetModificationToBasicDraw(CGameState gameState, CardInstance card, PlayerSide playerSide)
        {
            CardSpecificPlayerHintData data = new CardSpecificPlayerHintData(gameState, card, playerSide);
            return GetSingleIntValue(data, For.ModifyBasicDraw, 0);
        }
        public int GetModificationToMaxOverdraw(CGameState gameState, CardInstance card, PlayerSide playerSide)
        {
            CardSpecificPlayerHintData data = new CardSpecificPlayerHintData(gameState, card, playerSide);
            return GetSingleIntValue(data, For.ModifyMaxOverdraw, 0);
        }

        public int GetModificationToRunBudget(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new CardSpecificServerHintData(gameState, card, server);
            return GetSingleIntValue(data, For.ModifyRunBudget, 0);
        }
        public int GetModificationToRequiredExtraCreditsAtBreach(CGameState gameState, CardInstance card, Server server)
        {
            CardSpecificServerHintData data = new CardSpecificServerHintData(gameState, card, server);
            return GetSingleIntValue(data, For.ModifyRequiredExtraCreditsAtBreach, 0);
        }

        /// <summary>
        /// Returns -1 when the invocation has no source card, before any hint data is built.
        /// </summary>
        public int GetBestCardAbilitySimpleOptionIndex(CGameState gameState, AbilityInvocationData abilityInvocationData, List<(int choiceIndex, string legalOptions)> legalOptions)
        {
            CardInstance cardContainingAbility = null;
            if (abilityInvocationData != null)
            {
                cardContainingAbility = abilityInvocationData.SourceCard;
            }
            if (cardContainingAbility == null)
            {
                return -1;
            }
            var data = new SimpleChoiceForAbilityHintData(gameState, legalOptions, abilityInvocationData);
            return GetBestSimpleIndex(data);
        }

        /// <summary>
        /// Same -1 result as the simple-option choice when there is no source card. The link bound
        /// is only passed on for traces.
        /// </summary>
        public int GetBestCardAbilityNumericChoice(CGameState gameState, AbilityInvocationData abilityInvocationData, int minimum, int maximum, int maxRunnerLinkIfTracing)
        {
            CardInstance cardContainingAbility = null;
            if (abilityInvocationData != null)
            {
                cardContainingAbility = abilityInvocationData.SourceCard;
            }
            if (cardContainingAbility == null)
            {
                return -1;
            }
            var data = new NumericChoiceForAbilityHintData(gameState, minimum, maximum, maxRunnerLinkIfTracing, abilityInvocationData);
            return GetBestNumericChoice(data);
        }

        /// <summary>
        /// Returns null instead of -1 when there is no source card.
        /// </summary>
        public Server GetBestCardAbilityServer(CGameState gameState, AbilityInvocationData abilityInvocationData, List<Server> serverOptions)
        {
            CardInstance cardContainingAbility = null;
            if (abilityInvocationData != null)
            {
                cardContainingAbility = abilityInvocationData.SourceCard;
            }
            if (cardContainingAbility == null)
            {
                return null;
            }
            var data = new ServerChoiceForAbilityHintData(gameState, serverOptions, abilityInvocationData);
            return GetBestServer(data);
        }

        /// <summary>
        /// Decides between a credit action and a draw action. cardAdvantage is cards drawn minus
        /// cards discarded.
        /// </summary>
        public static For GetPreferenceCreditOrCardEconomy(CGameState gameState, PlayerSide playerSide, int baseGainAmount = 1, int drawAmount = 1, int discardAmount = 0, int clickCost = 0)
        {
            int cardAdvantage = drawAmount - discardAmount;
            int handExcess = GetAmountHandIsOverfull(gameState, playerSide);
            int currentCredits = gameState.GetBaseCreditPoolForPlayer(playerSide);
            int remainingClicks = gameState.GetRemainingClicks(playerSide);
            if (playerSide == PlayerSide.Corporation)
            {
                // When R&D holds fewer cards than the draw would take, the Corporation always
                // picks credits.
                if (gameState.RnD.Deck.Count < drawAmount)
                {
                    return For.CreditEconomyAction;
                }
                int cardsInHQ = gameState.HQ.Hand.Count;
                // Picks credits when the hand excess plus the cards gained is more than the clicks
                // left after this action's clickCost. Example: excess 1, advantage 1 and 3 clicks
                // with cost 1 gives 2 > 2, which is false, so the next check runs.
                if (handExcess + cardAdvantage > remainingClicks - clickCost) { return CardStrategyHints.For.CreditEconomyAction; }
                // Picks credits when the credit pool is below the HQ size plus (baseGainAmount −
                // cardAdvantage). Example: 4 credits, 5 cards in HQ, gain 1 and advantage 1 gives
                // 4 < 5, so credits win.
                if (currentCredits < cardsInHQ + (baseGainAmount - cardAdvantage)) { return For.CreditEconomyAction; }
                return For.CardEconomy;
            }
            // Runner rule: credits plus clicks plus (gain − advantage) are compared with 11 plus
            // the hand excess. Example: 5 credits, 4 clicks, the defaults and no excess gives 9 <
            // 11, so credits win.
            if (currentCredits + remainingClicks + (baseGainAmount - cardAdvantage) < 11 + handExcess) { return For.CreditEconomyAction; }
            return For.CardEconomy;
        }

        /// <summary>
        /// Returns what an action costs, by action type. An action type not listed here throws, so
        /// each new type needs its own branch.
        /// </summary>
        public static Costs GetActionCosts(CGameState gameState, AvailableActionModel action)
        {
            if (action.Type == PlayerActionType.Activate)
            {
                Ability ability = null;
                // The paid ability is matched by AbilityId on the card's final paid abilities. If
                // none matches, the result is an empty Costs rather than an exception.
                ability = gameState.GetInstanceFromId(action.Card1Id).GetFinalPaidAbilities().FirstOrDefault(aa => aa.AbilityId == action.AbilityId);
                if (ability != null)
                {
                    return gameState.GetModifiedCostForPaidAbility(ability, gameState.GetInstanceFromId(action.Card1Id));
                }
                else
                {
                    return new Costs();
                }

            }
            else if (action.Type == PlayerActionType.InstallRunner)
            {
                AvailableAction untuple = GetAvailableActionFromModel(gameState, action);
                Costs installCost = gameState.GetInstallRunnerCardActionCost(untuple);
                // An install started by an ability activation costs only the install cost. A
                // normal install action adds one click on top.
                if (untuple.AbilityActivationSource != null)
                {
                    return installCost;
                }
                else
                {
                    return Costs.Combine(Costs.ONE_CLICK, installCost);
                }
            }
            else if (action.Type == PlayerActionType.InstallCorp)
            {
                CardType type = gameState.GetInstanceFromId(action.Card1Id).Info.Type;
                Server server = gameState.GetServerByID(action.ServerId);
                AvailableAction untuple = GetAvailableActionFromModel(gameState, action);
                Costs clickCost = new Costs();
                // Same click rule as the Runner install. Corporation installs are then priced by
                // card type, and only ICE, assets and agendas are handled.
                if (untuple.AbilityActivationSource == null)
                {
                    clickCost = Costs.ONE_CLICK;
                }
                if (type == CardType.ICE)
                {
                    // ICE pricing depends on the target server, which the server id resolves here.
                    return Costs.Combine(clickCost, gameState.GetIceInstallActionCost(untuple, server));
                }
                else if (type == CardType.Asset || type == CardType.Agenda)
                {
                    return Costs.Combine(clickCost, gameState.GetAssetOrAgendaInstallActionCost(untuple, server));
                }
                else
                {
                    throw new NotImplementedException($"Install Corp card type {type} not supported");
                }
            }
            else if (action.Type == PlayerActionType.Rez)
            {
                AvailableAction untuple = GetAvailableActionFromModel(gameState, action);
                // Rezzing adds no click of its own; the cost comes wholly from GetRezActionCost.
                return gameState.GetRezActionCost(untuple);
            }
            else if (action.Type == PlayerActionType.PlayEventOrOp)
            {
                // Uses the play-cost variant that already includes the click. No click is added
                // here.
                return gameState.GetEventOrOpPlayCostWithClick(gameState.GetInstanceFromId(action.Card1Id));
            }
            else if (action.Type == PlayerActionType.ClickToDraw)
            {
                return Costs.ONE_CLICK;
            }
            else if (action.Type == PlayerActionType.ClickForCredit)
            {
                return Costs.ONE_CLICK;
            }
            else if (action.Type == PlayerActionType.PassPriority)
            {
                return new Costs();
            }
            else if (action.Type == PlayerActionType.TagTrash)
            {
                // The cost comes from the card's final tag-trash cost and adds no click here.
                return gameState.GetFinalTagTrashCost(gameState.GetInstanceFromId(action.Card1Id));
            }
            else if (action.Type == PlayerActionType.SelectTrigger)
            {
                return new Costs();
            }
            else
            {
                throw new NotImplementedException($"Action type {action.Type} not supported");
            }
        }

        /// <summary>
        /// Resolves the model's ids against the given state, so the result holds live objects from
        /// that state. The ability is looked up first among the card's final paid abilities. If
        /// none matches, it falls back to the card rules' paid interrupt abilities. A missing card1
        /// gives a null ability.
        /// </summary>
        public static AvailableAction GetAvailableActionFromModelForState(CGameState gameState, AvailableActionModel model)
        {
            var card1 = gameState.GetInstanceFromId(model.Card1Id);
            var card2 = gameState.GetInstanceFromId(model.Card2Id);
            var server = gameState.GetServerByID(model.ServerId);
            Ability ability = card1?.GetFinalPaidAbilities()?.FirstOrDefault(a => a.AbilityId == model.AbilityId) ?? card1?.CardRules?.GetPaidInterruptAbilities()?.FirstOrDefault(a => a.AbilityId == model.AbilityId);
            // An AbilityActivationSourceId of -1 means no source. Any other value takes whatever
            // activation the timing engine is running now; the id itself is not used to look it
            // up.
            var abilitySource = model.AbilityActivationSourceId != -1 ? gameState.HACK_GetTimingEngine().GetExecutingAbilityActivation() : null;
            AbilityActivation triggerActivation = null;
            if (model.TriggerId != -1)
            {
                // A TriggerId of -1 means no trigger. Otherwise it is looked up among
                // reaction-window instances while a reaction window is open, and among prevention
                // triggers at other times. First throws if the id is absent.
                triggerActivation = gameState.HACK_GetTimingEngine().InReactionWindow() ? gameState.HACK_GetTimingEngine().GetActivatableReactionWindowInstances().First(t => t.AbilityActivationId == model.TriggerId) : gameState.HACK_GetTimingEngine().GetPreventionTriggerInstances().First(t => t.AbilityActivationId == model.TriggerId);
            }
            // The cost-override flags and the destination index are copied from the model
            // unchanged.
            AvailableAction untuple = new AvailableAction()
            {
                Type = model.Type,
                Card1 = card1,
                Card2 = card2,
                Server = server,
                Ability = ability,
                AbilityActivationSource = abilitySource,
                DestinationIndex = model.DestinationIndex,
                PendingTrigger = triggerActivation,
                IgnoreAllCosts = model.IgnoreAllCosts,
                CreditCostModifier = model.CreditCostModifier,
                IgnoreCreditCosts = model.IgnoreCreditCosts,
                IgnoreInstallCosts = model.IgnoreInstallCosts,
                IgnoreAdditionalCosts = model.IgnoreAdditionalCosts
            };
            return untuple;
        }

        /// <summary>
        /// Private name used by GetActionCosts; it does exactly the same work as the public method.
        /// </summary>
        private static AvailableAction GetAvailableActionFromModel(CGameState gameState, AvailableActionModel model)
        {
            return GetAvailableActionFromModelForState(gameState, model);
        }

        /// <summary>
        /// Returns the model together with its resolved action, so callers keep both the id form
        /// and the object form.
        /// </summary>
        public static (AvailableActionModel, AvailableAction) GenerateAvailableActionTupleForState(CGameState gameState, AvailableActionModel model)
        {
            var untuple = GetAvailableActionFromModelForState(gameState, model);
            return (model, untuple);
        }
    }
}
