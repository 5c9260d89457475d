/*
 * Runner-side hint handlers that decide whether to play, activate or install particular cards,
 * which cards to pick for an ability, and how much a card adds to or subtracts from a run's value
 * or budget. Each handler reads the CGameState and cached planning state (RunPlanning, grip
 * priorities, cached server actions) and passes most of the work to shared scoring helpers.
 * GetRezzedUntrashedCorpCards and GetKnownCardNamesInArchives feed the Archives-based valuations.
 * The two GetCachingActionsForMadaniTakenOverChildren overloads supply the card lists that the
 * Madani hints rank or check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public partial class CardStrategyHints
    {
        /// <summary>
        /// Picks in three tiers. The first tier is an affordable candidate that fits in memory and
        /// has a breaker subtype missing from the installed cards plus the grip. If that tier finds
        /// a card, or allowNull is Null.Include, its result is returned even when null. The second
        /// tier is any icebreaker not already in the grip or installed. The third tier is a
        /// duplication score.
        /// </summary>
        private CardInstance GetBestCardToLoseAndAllowNull(CGameState gameState, List<CardInstance> cardsToChooseFrom, Null allowNull)
        {
            // Let's try to accommodate some known icebreakers that we are running without the may have been installed/discarded etc
            var missingSubtypes = GetEssentialBreakerSubtypesNotInList(gameState.GetInstalledRunnerCards().Concat(gameState.Grip).ToList());
            // Every candidate must pass both the memory check and the install-cost check before
            // its subtypes are compared with the missing ones.
            var desiredBreaker = GetBestIcebreakerFromListNotInGripOrInstalled(gameState, cardsToChooseFrom.Where(c => !IsMemoryExceededByInstall(gameState, c) && gameState.CanPayCosts(c, gameState.GetInstallRunnerCardCost(c), SpendingType.Install, PlayerSide.Runner) && c.GetFinalSubtypes().Any(st => missingSubtypes.Contains(st))).ToList());
            if (desiredBreaker != null || allowNull == Null.Include)
                return desiredBreaker;
            var iceBreaker = GetBestIcebreakerFromListNotInGripOrInstalled(gameState, cardsToChooseFrom);
            if (iceBreaker != null)
                return iceBreaker;
            // At this point we've got nothing we're interested in keeping in our hand
            var bestToForgo = int.MinValue;
            CardInstance toReturn = null;
            foreach(var lostCard in cardsToChooseFrom)
            {
                // Example: a title with 2 copies among the candidates and 0 in the Stack scores 2,
                // while one with 1 copy and 3 in the Stack scores -2. The first card scores above
                // int.MinValue, so any non-empty list yields a card. Ties keep the earlier card
                // because the comparison is strict. An empty list returns null.
                var score = cardsToChooseFrom.Count(c => c.Info.Title == lostCard.Info.Title) - gameState.Stack.Count(c => c.Info.Title == lostCard.Info.Title); // elevate cards that we can't draw well and cards we can afford to lose (stack)
                if (score > bestToForgo)
                {
                    bestToForgo = score;
                    toReturn = lostCard;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// All four conditions must hold. The install must cost at least 2 credits, no cached
        /// worth-keeping card other than the one being installed may be in hand, the Runner must be
        /// overdrawing, and the economy must be insufficient.
        /// </summary>
        private bool IsTopanBetterThanInstall(ActionReplacementHintData data)
        {
            var installCost = data.GameState.GetInstallRunnerCardActionCost(data.OldAction).Credits;
            var notNeeded = !RunnerCachedCardsInHandWorthKeeping.Any(c => c != data.OldAction.Card1);
            var overDrawing = GetCurrentOverDraw(data.GameState, PlayerSide.Runner) > 0; // Don't want to miss out a draw another card would have provided (Distract et al)
            var economyInsufficient = !IsSufficientEconomy(data.GameState, PlayerSide.Runner); // Don't want to lose other prioritised cards
            var result = installCost >= 2 &&
                notNeeded &&
                overDrawing &&
                economyInsufficient;
            return result;
        }

        private AvailableActionModel AvailableActionsRunnerInstallOrPassHint(AvailableActionsHintData data)
        {
            return GetBestRunnerInstallOrPassPriority(data.GameState, data.AvailableActionModels, GetGripPriorities(data.GameState));
        }

        private double MaintenanceAccessRunAssistance(CardSpecificAvailableActionsServerHintData data)
        {
            // Scores only Archives runs whose protection is known. Example: the best matching card
            // costs 5, so the result is 0.5.
            if(data.Server is Archives && IsServerProtectionKnown(data.GameState.Archives))
            {
                return GetBestValuedRezzedRunnerTrashableCardCostOrZero(data.GameState) * 0.1;
            }
            return 0;
        }

        private CardInstance TrashUntrashableIceFromArchivesHint(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Runner, false, ChooseCardsRequestReason.None);
        }

        private bool CharmOffensiveGivesReasonToTrash(TargetCardHintData data)
        {
            // All three conditions must hold, and the last one needs a different installed card
            // with the same title as the target.
            return data.GameState.Grip.Contains(data.SourceCard) && // Only when in the grip
            !GetKnownCardNamesInArchives(data.GameState).Contains(data.TargetCard.Info.Title) && // Only when there's nothing worth pulling in archives already
            GetRezzedUntrashedCorpCards(data.GameState).Any(c => c != data.TargetCard && c.Info.Title == data.TargetCard.Info.Title); // BUT another rezzed, trashable copy of the card is installed
        }

        internal static List<CardInstance> GetRezzedUntrashedCorpCards(CGameState gameState)
        {
            // A card counts when it is rezzed and carries no CannotTrashState effect. Unrezzed
            // cards are excluded.
            return gameState.GetInstalledCorpCards().Where(ic => ic.IsRezzed && !ic.StateEffects.Any(s => s is CannotTrashState)).ToList();
        }

        private List<string> GetKnownCardNamesInArchives(CGameState gameState)
        {
            return gameState.Archives.GetCardsInServer().Where(ac => IsCardKnownToRunner(ac)).Select(c => c.Info.Title).ToList();
        }

        /// <summary>
        /// Returns the highest printed cost among rezzed, trashable Corp cards whose title matches
        /// a card the Runner knows is in Archives. Returns 0 when nothing matches, because Max on
        /// an empty list would throw.
        /// </summary>
        private int GetBestValuedRezzedRunnerTrashableCardCostOrZero(CGameState gameState)
        {
            var rezzedUntrashedCorpCards = GetRezzedUntrashedCorpCards(gameState);
            var knownCardNamesInArchives = GetKnownCardNamesInArchives(gameState);
            var options = rezzedUntrashedCorpCards.Where(rt => knownCardNamesInArchives.Contains(rt.Info.Title)).Select(c => c.Info.Cost).ToList();
            if (options.Count == 0)
                return 0;
            return options.Max();
        }

        private bool IsChromatophoresObsolete(CardSpecificHintData data)
        {
            // Obsolete when run potential is low or no virus counters remain.
            return !IsRunPotentialHigh() || data.ThisCard.VirusCounters < 1;
        }

        private bool IsTransferOfWealthBetterThanRun(ActionReplacementHintData data)
        {
            return !IsRunPotentialHigh();
        }

        /// <summary>
        /// Returns the complement of the cards recommended to move to HQ, so the chosen cards are
        /// the ones not moved.
        /// </summary>
        private List<CardInstance> ChooseEmpiricistCards(CardChoiceForAbilityHintData data)
        {
            var minToChoose = 0;
            var maxToChoose = Math.Min(3, data.GameState.HQ.Hand.Count);
            // A live ChooseCardsRequest overrides the default bounds of 0 to min(3, HQ size).
            var request = data.GameState.HACK_GetGameSession().GetCurrentRequest() as ChooseCardsRequest;
            if (request != null)
            {
                minToChoose = request.MinToChoose;
                maxToChoose = request.MaxToChoose;
            }
            // Turns the choose bounds into trash bounds. Example: with 5 cards in HQ, min 0 and
            // max 3, between 2 and 5 cards may be trashed.
            var minToTrash = data.GameState.HQ.Hand.Count - maxToChoose;
            var maxToTrash = data.GameState.HQ.Hand.Count - minToChoose;
            var recommendedCardsToMove = GetBestCardsToMoveFromArchivesToHQ(data.GameState, data.CardInstances, minToTrash, maxToTrash);
            var toReturn = new List<CardInstance>();
            foreach (var c in data.CardInstances)
            {
                if (!recommendedCardsToMove.Contains(c))
                    toReturn.Add(c);
            }
            return toReturn;
        }

        private List<AvailableActionModel> ChooseBarryWongResolutionActions(AvailableActionsHintData data)
        {
            return GetBestRunnerInstallsAndOrPassPriority(data.GameState, data.AvailableActionModels, GetGripPriorities(data.GameState));
        }

        private double CleanGetawayRunPotential(CardSpecificAvailableActionsServerHintData data)
        {
            // Gives a flat 0.5 based on the planned run server from RunPlanning, not on
            // data.Server.
            if (IsServerProtectionKnown(RunPlanning.Server))
                return 0.5;
            return 0;
        }

        private bool ActionReplacementAcceptanceHintIfCurrentActionProbablyStopsMove(ActionReplacementHintData data)
        {
            // Returns false unless the old action targets HQ, the Corp has at least 3 credits and
            // HQ's protection is known.
            if (!(data.OldAction.Server is HQ) || data.GameState.CorpCredits < 3 || !IsServerProtectionKnown(data.GameState.HQ))
                return false;
            // Example: click change 1, tag change 1, 0 tags and 3 remaining clicks give 1-1-0-1 =
            // -1 > -3, so this is true.
            var tagSafety = GetCachedRunnerClickChangeOrFallback(data.GameState.HQ) - GetCachedTagChangeOrFallback(data.GameState.HQ) - data.GameState.Tags - 1 > -data.GameState.GetRemainingClicks(PlayerSide.Runner);
            var highTags = data.GameState.Tags > 2;
            return tagSafety || highTags;
        }

        private bool ShouldActivateTopan(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Activates when extra run potential is requested or when 2 or less memory is
            // available.
            return data.ForPurposes.Contains(For.AdditionalRunPotential) ||
                !(GetAvailableMemory(data.GameState, data.ThisCard, null) > 2);
        }

        private bool ShouldInstallDetente(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Counts hosted agendas and adds the expected number of agendas in HQ from the
            // per-card type probabilities.
            float hostedAgendas = data.ThisCard.HostChildren.Count(c => c.Info.Type == CardType.Agenda);
            float agendasInHQ = 0f;
            foreach (var card in data.GameState.HQ.Hand)
            {
                var probabilities = mAiKnowledgeStream.GetCardTypeProbabilities(card);
                if (probabilities.ContainsKey(CardType.Agenda))
                    agendasInHQ += probabilities[CardType.Agenda];
            }
            // The divisor adds 2 to the HQ size. Example: 1 hosted agenda, 0.5 expected agendas in
            // HQ and 3 cards in HQ give 1.5/5 = 0.3.
            float agendaDensity = (hostedAgendas + agendasInHQ) / (2 + data.GameState.HQ.Hand.Count);
            // On the Corporation's turn the threshold becomes -0.33, which any non-negative
            // density meets. On the Runner's turn the example density above, 0.3, falls short of
            // 0.33.
            var sign = data.GameState.GetActivePlayer() == PlayerSide.Corporation ? -1f : 1f;
            return agendaDensity >= 0.33 * sign;
        }

        private List<CardInstance> ChooseCacophonyCards(CardChoiceForAbilityHintData data)
        {
            if (data.GameState.GetActivePlayer() == PlayerSide.Corporation)
            {
                var toReturn = new List < CardInstance>();
                var options = new List<CardInstance>(data.CardInstances);
                // Exactly two cards are picked, and each pick is removed from the working copy so
                // it cannot be chosen twice.
                while (toReturn.Count < 2)
                {
                    var card = GetBestCardToMoveFromArchivesToHQ(data.GameState, options);
                    toReturn.Add(card);
                    options.Remove(card);
                }
                return toReturn;
            }
            else
            {
                var toReturn = new List<CardInstance>();
                var options = new List<CardInstance>(data.CardInstances);
                while (toReturn.Count < 2)
                {
                    // The Runner branch takes agendas first and then falls back to the first
                    // remaining option.
                    var card = options.FirstOrDefault(c => c.Info.Type == CardType.Agenda); // Prefer agendas
                    if (card == null)
                        card = options[0];
                    toReturn.Add(card);
                    options.Remove(card);
                }
                return toReturn;
            }
        }

        private bool ShouldPlayMaintenanceAccess(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Requires both a cached possible run on HQ and a significant rezzed Corp card worth
            // trashing.
            return IsCachedRunPossibleForServer(data.GameState, data.GameState.HQ) &&
                CorpMayRezLikeWallOfThorn(data.GameState);
        }

        private PlayerActionType MaglectricRapidTriggerPriority(CardSpecificAvailableActionsHintData data)
        {
            // Chooses the trigger only when a costly rezzed Corp card is a worthwhile trash
            // target. Otherwise it passes priority.
            if (CorpMayRezLikeWallOfThorn(data.GameState))
                return PlayerActionType.SelectTrigger;
            return PlayerActionType.PassPriority;
        }

        private CardInstance TrashRezzedCardForPotentialCustBio(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Runner, false, ChooseCardsRequestReason.None);
        }

        /// <summary>
        /// A rezzed card counts as significant when it costs at least 4 or has any additional rez
        /// cost. The result is true when the trash scorer picks one of those cards.
        /// </summary>
        private bool CorpMayRezLikeWallOfThorn(CGameState gameState)
        {
            var validTrashableTargets = GetBestTrashChoiceOrNull(gameState
                , gameState.GetInstalledCorpCards().Where(c => c.IsRezzed && (c.Info.Cost >= 4 || (gameState.GetAdditionalCosts(c, c.Server, SpendingType.Rez)?.Count ?? 0) > 0)).ToList() // Ignore non significant rez costs
                , PlayerSide.Runner);
            return validTrashableTargets != null;
        }

        private bool ShouldActivateRentRioters(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Activates when run potential is high and the planned run is not a tax run.
            return IsRunPotentialHigh() && !RunPlanning.IsRunToTax;
        }

        private double IlluminationRunPotential(CardSpecificAvailableActionsServerHintData data)
        {
            // Scores only R&D runs whose protection is known.
            if (!(data.Server is RnD) || !IsServerProtectionKnown(data.GameState.RnD))
                return 0;
            // The result is half the number of install or pass actions chosen. The grip count
            // passed in is reduced by the extra cards needed at breach, and the credits are those
            // usable to install the first installable grip card.
            return 0.5 * GetBestRunnerInstallsAndOrPassPriority(data.GameState, data.AvailableActionModels, GetGripPriorities(data.GameState), data.GameState.Grip.Count - GetRequiredExtraCardsAtBreach(data.GameState, data.GameState.RnD), data.GameState.GetTotalCreditsForExpenditure(PlayerSide.Runner, SpendingType.Install, data.GameState.Grip.FirstOrDefault(c => c.RunnerInstallable)), -1).Count;
        }

        private int IlluminationExtraBreachCost(CardSpecificServerHintData data)
        {
            // Example: a top-priority installable card costing 3 gives 2, and one costing 0 is
            // floored to 0.
            return Math.Max(data.GameState.GetModifiedBaseCreditCostForCard(GetGripPriorities(data.GameState).FirstOrDefault(c => c.RunnerInstallable)) - 1, 0);
        }

        private AvailableActionModel ChooseIlluminationResolutionAction(AvailableActionsHintData data)
        {
            // Returns null when the grip holds no more cards than the breach requires.
            if (data.GameState.Grip.Count - GetRequiredExtraCardsAtBreach(data.GameState, data.GameState.RnD) <= 0)
                return null;
            return GetBestRunnerInstallOrPassPriority(data.GameState, data.AvailableActionModels, GetGripPriorities(data.GameState));
        }

        private bool IsMadaniBetterThanInstall(ActionReplacementHintData data)
        {
            // Only click-costing activations are compared. Any other new action is rejected.
            if (data.NewAction.Type == PlayerActionType.Activate && data.NewAction.Ability.ActivationCost.Clicks > 0)
            {
                var serverAction = GetCachedServerRunActionOrNull(RunPlanning.Server);
                if (serverAction == null)
                    return true;
                // Keep the old action if the planned server action is an install
                if (serverAction.Type == PlayerActionType.InstallRunner)
                    return false;
                // Otherwise we want this action if the old action installs a program madani would choose from its hosted cards
                var madani = data.NewAction.Card1;
                // Reruns the Madani selection over the grip's programs. Madani is replaced if the
                // old action installs one of those picks.
                var programsMadaniWouldPick = GetCachingActionsForMadaniTakenOverChildren(data.GameState, data.GameState.Grip.Where(c => c.Info.Type == CardType.Program).ToList(), madani);
                return programsMadaniWouldPick.Contains(data.OldAction.Card1);
            }
            return false;
        }

        private bool ShouldActivateMadani(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Activates for an install-replacement purpose, or when activation is free and at
            // least one hosted card qualifies; allowNone is true here, so an empty selection
            // counts as nothing.
            return data.ForPurposes.Contains(For.ActionInsteadOfInstall) ||
                (data.AvailableAction.Ability.ActivationCost.Clicks == 0 &&
                GetCachingActionsForMadaniTakenOverChildren(data.GameState, true).Count > 0);
        }

        private List<CardInstance> ChooseMadaniCards(CardChoiceForAbilityHintData data)
        {
            return GetCachingActionsForMadaniTakenOverChildren(data.GameState, data.CardInstances, data.AbilityInvocationData.SourceCard);
        }

        private bool IsMadaniCompatibleBreaker(IcebreakerIceHintData data)
        {
            var abilityDescription = "Install 1 hosted program.";
            // Finds the install ability by its exact description text and throws if no ability
            // carries that text.
            var installFromMadani = data.IcebreakerCard.GetFinalPaidAbilities().Where(a => a.DescriptionString == abilityDescription).FirstOrDefault();
            if (installFromMadani == null)
                throw new Exception("Madani seems to have an ability missing or has its description changed?");
            // Returns false only when some TurnHistory record used this ability and some hosted
            // child is a compatible breaker for the ice. The hosted-child check does not depend on
            // the record.
            return !data.GameState.TurnHistory.Any((AbilityUsedRecord aur) => aur.AbilityUsed == installFromMadani &&
                data.IcebreakerCard.HostChildren.Any(hc => IsCompatibleBreakerForIce(data.GameState, hc, data.IceCard)));
        }

        private int MadaniRunBudgetModifier(CardSpecificServerHintData data)
        {
            // Only hosted icebreakers and trojans affect the budget.
            var hostedPrograms = data.ThisCard.HostChildren.Where(hc => hc.GetFinalSubtypes().Any(st => st == Subtype.Icebreaker || st == Subtype.Trojan)).ToList();
            if (hostedPrograms.Count() < 1)
                return 0;
            var unknownIces = data.Server.Ice.Where(s => !IsCardKnownToRunner(s));
            // Adjust for the most expensive hosted program
            if (unknownIces.Any())
                return -hostedPrograms.Max(hc => data.GameState.GetModifiedBaseCreditCostForCard(hc));
            return 0;
        }

        private List<AvailableActionModel> ChooseMadaniResolutionActions(AvailableActionsHintData data)
        {
            // Gives no recommendation mid-run. Otherwise the Madani selection, with no empty
            // result allowed, is used as the priority list.
            if (IsMidRun(data.GameState))
                return null;
            return GetBestRunnerInstallsAndOrPassPriority(data.GameState, data.AvailableActionModels, GetCachingActionsForMadaniTakenOverChildren(data.GameState, false));
        }

        private List<CardInstance> GetCachingActionsForMadaniTakenOverChildren(CGameState gameState, List<CardInstance> cardOptions, CardInstance madani)
        {
            var toReturn = new List<CardInstance>();
            var fallback = cardOptions.FirstOrDefault();
            // Keeps the grip priority order but limits it to the offered cards.
            var priorities = GetGripPriorities(gameState).Where(c => cardOptions.Contains(c)).ToList();
            var currentInstalledPrograms = gameState.InstalledIcebreakers().Concat(madani.HostChildren).ToList();
            while (priorities.Count > 0)
            {
                var giripriority = priorities.First();
                priorities.RemoveAt(0);
                // Trojans are always added.
                if (giripriority.GetFinalSubtypes().Contains(Subtype.Trojan))
                    toReturn.Add(giripriority);
                // Only want one copy of any icebreaker in there
                else if (giripriority.GetFinalSubtypes().Contains(Subtype.Icebreaker) && !toReturn.Concat(currentInstalledPrograms).Any(cc => cc.Info.Title == giripriority.Info.Title))
                    toReturn.Add(giripriority);
            }
            // With no qualifying card, the first option is returned alone, and that element is
            // null when cardOptions is empty.
            if (toReturn.Count > 0)
                return toReturn;
            return new List<CardInstance> { fallback };

        }

        private List<CardInstance> GetCachingActionsForMadaniTakenOverChildren(CGameState gameState, bool allowNone)
        {
            var toReturn = new List<CardInstance>();
            // A card titled Madani must be in the rig, because First throws otherwise.
            var madani = gameState.Rig.First(c => c.Info.Title == "Madani");
            if (gameState.EncounteredIce != null)
            {
                // While ice is being encountered, compatible hosted breakers are offered only if
                // IsCompatibleBreakerInstalled, called with Madani in its list argument, reports
                // none installed.
                if (!IsCompatibleBreakerInstalled(gameState, gameState.EncounteredIce, new List<CardInstance> { madani }))
                    toReturn = madani.HostChildren.Where(hc => IsCompatibleBreakerForIce(gameState, hc, gameState.EncounteredIce)).ToList();
            }
            else if(gameState.TurnState == TurnState.CorpPreEndOfTurnWindow)
            {
                // In the Corp pre-end-of-turn window, the first hosted program qualifies if it is
                // neither an icebreaker nor a trojan and its memory cost fits.
                var noneIceProgramTest = new Func<CardInstance, bool>((hc) => hc.GetFinalMemoryCost() <= GetAvailableMemory(gameState, hc, new List<CardInstance> { madani }) && !hc.GetFinalSubtypes().Any(st => st == Subtype.Icebreaker || st == Subtype.Trojan));
                var cardToCache = madani.HostChildren.FirstOrDefault(noneIceProgramTest);
                if (cardToCache != null)
                    toReturn = new List<CardInstance> { cardToCache };
            }
            // When nothing qualifies and allowNone is false, the first hosted child is used. The
            // list stays empty if nothing is hosted.
            if(toReturn.Count < 1)
            {
                if(!allowNone)
                    toReturn = madani.HostChildren.Take(1).ToList();
            }
            return toReturn;
        }

        private int AzimatExtraBreachCost(CardSpecificServerHintData data)
        {
            // The budget is lowered by the smaller of the highest accessible trash cost and the
            // card's credits. Example: a trash cost of 4 with 2 credits gives -2.
            return - Math.Min(GetMaxTrashCreditCostThatCouldBeAccessed(data.GameState, data.Server), data.ThisCard.Credits);
        }

        private double AzimatRunPotential(CardSpecificAvailableActionsServerHintData data)
        {
            // Example: a highest accessible trash cost of 5 adds 0.5.
            return 0.1 * GetMaxTrashCreditCostThatCouldBeAccessed(data.GameState, data.Server);
        }
    }
}
