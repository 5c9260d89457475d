/*
 * Per-card AI hint callbacks for the partial CardStrategyHints class. Each takes a hint-data
 * object and returns a decision: a yes/no, a chosen card or cards, an action, a trigger priority
 * or a simple-choice index. Many delegate to shared scoring helpers such as GetBestTrashChoice,
 * GetBestCardToAdvance, GetBestInstallCorpFromHQOrPassPriority and IsCompatibleBreakerInstalled,
 * varying only the candidate list, player side and flags. Trigger-priority methods return
 * SelectTrigger when a helper finds a worthwhile target and PassPriority otherwise. A few ask
 * "what if" questions by building hypothetical actions, or by temporarily changing the ice's
 * subtypes and restoring them before returning.
 */
using System.Linq;
using static Newtonsoft.Json.JsonConvert;
using Netrunner.Engine;
using static Netrunner.Ai.StrategySubroutineSelector;
using System.Collections.Generic;
using Netrunner.Protocol;
using static Netrunner.Ai.CardStrategyHints.For;

namespace Netrunner.Ai {
    public partial class CardStrategyHints {

        /// <summary>
        /// Returns true only when the breaker list does not already match the ice as it stands, but
        /// would match if the ice also had the Barrier, Code Gate and Sentry subtypes. That is the
        /// gain from granting those subtypes.
        /// </summary>
        bool IsChromatophoresCompatibleBreaker(IcebreakerIceHintData data) {
            // Ice that disables its hosted cards is rejected outright, before any compatibility
            // work is done.
            if (IsKnownDisablerOfHostChildren(data.IceCard)) {
                return false;
            }

            // If the icebreaker is one that needs to have a host to install, only expect a breaker to match vs an allowed target corp card
            if (data.IcebreakerCard.IsInstalled() && data.IceCard != data.IcebreakerCard.HostParent) {
                return false;
            }

            // The search always includes the breaker itself. A non-ICE host is added as well, so
            // that breaking ability coming from the host is counted.
            var icebreakerListToSearch = new List<CardInstance>() { data.IcebreakerCard };

            // In the event the icebreaker is a hosted card but not an icebreaker, it should be added to the list to be searched. 
            if ((data.IcebreakerCard.HostParent != null && data.IcebreakerCard.HostParent.Info.Type != CardType.ICE)) {
                icebreakerListToSearch.Add(data.IcebreakerCard.HostParent);
            }
            // If a compatible breaker is already present, the method falls through to return
            // false, because the added subtypes would change nothing.
            if (!IsCompatibleBreakerInstalled(data.GameState, data.IceCard, icebreakerListToSearch, PlayerSide.Runner)) {
                // Only subtypes the ice actually lacked are recorded here. The cleanup loop then
                // removes just those and never strips a subtype the ice already had. Example: for
                // a Code Gate, Barrier and Sentry are added and later removed, and Code Gate is
                // kept.
                var subtypesAdded = new List<Subtype>();
                var subtypesToConsider = new List<Subtype>();
                subtypesToConsider.Add(Subtype.Barrier);
                subtypesToConsider.Add(Subtype.CodeGate);
                subtypesToConsider.Add(Subtype.Sentry);
                foreach (var subtype in subtypesToConsider) {
                    if (!data.IceCard.Info.SubTypes.Contains(subtype)) {
                        data.IceCard.Info.SubTypes.Add(subtype);
                        subtypesAdded.Add(subtype);
                    }

                }
                // The ice's own subtype list is changed in place. This check must therefore run
                // after the additions and before the removal loop, or it would see the wrong
                // subtypes.
                var compatBreakerInstalledIfICECouldbe = IsCompatibleBreakerInstalled(data.GameState, data.IceCard, icebreakerListToSearch, PlayerSide.Runner);
                foreach (var subtype in subtypesAdded) {
                    data.IceCard.Info.SubTypes.Remove(subtype);
                }
                return compatBreakerInstalledIfICECouldbe;
            }
            return false;
        }

        bool ShouldInstallChromatophores(AvailableActionsActionSpecificForPurposesHintData data) {
            // Card2 of the available action is the ice being checked against this card.
            return IsCompatibleBreakerForIce(data.GameState, data.ThisCard, data.AvailableAction.Card2, PlayerSide.Runner);
        }

        bool IsThisCardCompatibleBreakerForHost(CardSpecificHintData data) {
            // Treats this card as the only candidate breaker and checks it against the card it is
            // hosted on.
            return IsCompatibleBreakerInstalled(data.GameState, data.ThisCard.HostParent, new List<CardInstance>() { data.ThisCard }, PlayerSide.Runner);
        }

        bool IsCachedRunPossibleOnRnD(CardSpecificHintData data) {
            return IsCachedRunPossibleForServer(data.GameState, data.GameState.RnD);
        }

        PlayerActionType DevadattaDroneTriggerPriority(CardSpecificAvailableActionsHintData data) {
            // Asks how many extra R&D cards would be accessed, passing 1 to the helper. The drone
            // fires only when that count is at least one, so zero extra accesses means pass.
            return (GetCountExtraCardsThatWouldBeAccessed(data.GameState, data.GameState.RnD, 1)) > 0 ? PlayerActionType.SelectTrigger : PlayerActionType.PassPriority;
        }

        bool HasOtherInstalledRunnerCardWorthTrashing(CardSpecificHintData data) {
            // Candidates are every installed Runner card except this one. A null result from
            // GetBestTrashChoiceOrNull means nothing is worth trashing.
            return GetBestTrashChoiceOrNull(
                data.GameState,
                data.GameState.GetInstalledRunnerCards().Where(c => c != data.ThisCard).ToList(),
                PlayerSide.Runner,
                ChooseCardsRequestReason.None) != null;
        }

        PlayerActionType CharmOffensiveTriggerPriority(CardSpecificAvailableActionsHintData data) {
            // Uses the same query as HasOtherInstalledRunnerCardWorthTrashing and converts its
            // result into a trigger-or-pass decision.
            return GetBestTrashChoiceOrNull(
                data.GameState,
                data.GameState.GetInstalledRunnerCards().Where(c => c != data.ThisCard).ToList(),
                PlayerSide.Runner,
                ChooseCardsRequestReason.None) != null ? PlayerActionType.SelectTrigger : PlayerActionType.PassPriority;
        }

        CardInstance ChooseRunnerCardToTrash(CardChoiceForAbilityHintData data) {
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Runner, false, ChooseCardsRequestReason.None);
        }

        bool IsApproachingCriticalServerForAction(AvailableActionsActionSpecificForPurposesHintData data) {
            return IsApproachingCriticalServer(data.GameState);
        }

        CardInstance ChooseBumiCard(CardChoiceForAbilityHintData data) {
            // Scores the offered cards from the Corporation side, unlike the Runner-side trash
            // choosers in this class.
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation, false, ChooseCardsRequestReason.None);
        }

        AvailableActionModel ChooseScatterFieldResolutionAction(AvailableActionsHintData data) {
            // An install from R&D is preferred. HQ is tried only when no R&D install is found, and
            // passing is the final fallback.
            var instActionFromRnD = GetBestInstallCorpFromZoneOrNull(
                data.GameState,
                data.AvailableActionModels,
                CardInstanceZoneType.RnD);
            if (instActionFromRnD != null) { return instActionFromRnD; }

            return GetBestInstallCorpFromHQOrPassPriority(
                data.GameState,
                data.AvailableActionModels);
        }

        AvailableActionModel ChooseProjectIngatanResolutionAction(AvailableActionsHintData data) {
            // Only Archives installs are considered, with no pass fallback. A null result from the
            // helper is returned to the caller unchanged.
            return GetBestInstallCorpFromZoneOrNull(
                data.GameState,
                data.AvailableActionModels,
                CardInstanceZoneType.Archives);
        }

        bool IsBumiCompatibleBreaker(IcebreakerIceHintData data) {
            // Matches only when the card asked about as the breaker is the ice itself and the
            // Runner already knows that ice.
            return IsCardKnownToRunner(data.IceCard) && data.IcebreakerCard == data.IceCard;
        }

        CardInstance ChooseCorpCardToTrashForAbility(CardChoiceForAbilityHintData data) {
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation, false, ChooseCardsRequestReason.None);
        }

        AvailableActionModel ChooseInstallFromHQ(AvailableActionsHintData data) {
            return GetBestInstallCorpFromHQOrPassPriority(
                data.GameState,
                data.AvailableActionModels);
        }

        bool HasCorpCardWorthOverAdvancing(CardSpecificHintData data) {
            // Since && binds tighter than ||, a card qualifies if it is an agenda with more than
            // one advancement of room, or a Hostile card with more than one of room, or is useful
            // for over-advancing. Example: limit 5 with 3 tokens gives 2 and qualifies; with 4
            // tokens it gives 1 and does not.
            return data.GameState.GetInstalledCorpCards().Any(card =>
                card.Info.Type == CardType.Agenda && GetAdvancementLimit(data.GameState, card) - card.AdvancementTokens > 1 ||
                card.GetFinalSubtypes().Contains(Subtype.Hostile) && GetAdvancementLimit(data.GameState, card) - card.AdvancementTokens > 1 ||
                IsCardUsefulFor(data.GameState, card, For.OverAdvance)
            );
        }

        AvailableActionModel ChooseInstallFromHQOrPass(AvailableActionsHintData data) {
            return GetBestInstallCorpFromHQOrPassPriority(
                data.GameState,
                data.AvailableActionModels);
        }

        /// <summary>
        /// First case: the Corp identity has that exact title, this card sits on the server being
        /// run, the run is approaching a critical server, and the identity's ability has not been
        /// used this turn.
        /// </summary>
        bool ShouldActivateLeoConstruction(AvailableActionsActionSpecificForPurposesHintData data) {
            // this is a hacky edgecase
            if (data.GameState.CorpId.Info.Title == "LEO Construction: Labor Solutions" &&
                data.ThisCard.Server == GetRunServer(data.GameState) &&
                IsApproachingCriticalServer(data.GameState) &&
                !data.GameState.TurnHistory.Any((AbilityUsedRecord aur) => aur.Card == data.GameState.CorpId)) {
                return true;
            }
            // Second case applies only in the Corp action-phase timing window once the Corp has no
            // clicks left.
            if (data.GameState.TurnState == TurnState.CorpActionPhaseTimingWindow &&
                data.GameState.GetRemainingClicks(PlayerSide.Corporation) == 0) {
                // Builds hypothetical install actions, one per ICE in HQ, each with a credit
                // modifier of rez cost minus 1. Example: a rez cost of 3 gives a modifier of 2. A
                // pass action is appended, and each proposal is expanded into its legal forms.
                var listOfActions = data.GameState.HQ.Hand
                    .Where(ci => ci.Info.Type == CardType.ICE)
                    .Select(ci => new AvailableAction() {
                        Type = PlayerActionType.InstallCorp,
                        Card1 = ci,
                        CreditCostModifier = -1 + data.GameState.GetRezCost(data.ThisCard).Credits
                    })
                    .Append(new AvailableAction() {
                        Type = PlayerActionType.PassPriority
                    })
                    .SelectMany(aa => LegalActions.ProcessProposedAction(PlayerSide.Corporation, aa, data.GameState))
                    .ToList();
                var bestAction = GetBestInstallCorpFromHQOrPassPriority(data.GameState, listOfActions);
                // Activation is recommended only if the best of those hypothetical options is an
                // install rather than a pass.
                return bestAction.Type != PlayerActionType.PassPriority;
            }
            return false;
        }

        AvailableActionModel ChooseInstallFromHQOrPassAfterRez(AvailableActionsHintData data) {
            return GetBestInstallCorpFromHQOrPassPriority(
                data.GameState,
                data.AvailableActionModels);
        }

        CardInstance ChooseMaglectricRapidCard(CardChoiceForAbilityHintData data) {
            var cardList = new List<CardInstance>(data.CardInstances);
            // Narrows the candidates to the best one, which is the card returned. Expects a
            // non-empty list; First throws on empty input.
            if (cardList.Count > 1) {
                // The scoring helper is called only when there are several candidates. A single
                // candidate is returned without being scored.
                cardList = new List<CardInstance> { GetBestCardToMoveFromArchivesToHQ(data.GameState, cardList, null, false) };
            }
            return cardList.First();
        }

        int PtUntaianChoice(SimpleChoiceForAbilityHintData data) {
            // Looks only at advanceable cards that are not rezzed. Returns option 1 when none is
            // worth advancing and option 0 otherwise.
            return GetBestCardToAdvanceOrNull(
                data.GameState,
                data.GameState.GetAdvanceableCards().Where(c => !c.IsRezzed).ToList(), false) == null ? 1 : 0;
        }

        CardInstance ChooseCardToAdvance(CardChoiceForAbilityHintData data) {
            return GetBestCardToAdvance(data.GameState, data.CardInstances, false, false);
        }

        bool IsApproachingCriticalServerBeforeAction(AvailableActionsActionSpecificForPurposesHintData data) {
            return IsApproachingCriticalServer(data.GameState);
        }

        PlayerActionType SericultureExpansionTriggerPriority(CardSpecificAvailableActionsHintData data) {
            // Unlike the AuCo and Syailendra checks, this one scores every installed Corp card
            // rather than only the advanceable ones.
            return GetBestCardToAdvanceOrNull(data.GameState, data.GameState.GetInstalledCorpCards(), false) != null ?
                PlayerActionType.SelectTrigger : PlayerActionType.PassPriority;
        }

        CardInstance ChooseInstalledCardToAdvance(CardChoiceForAbilityHintData data) {
            return GetBestCardToAdvance(data.GameState, data.CardInstances, false, false);
        }

        bool IsThisCardKnownToRunner(CardSpecificHintData data) {
            return IsCardKnownToRunner(data.ThisCard);
        }

        int ChooseMoveFromHQToRnDOption(SimpleChoiceForAbilityHintData data) {
            // Asks for up to one card to decide whether moving anything is worthwhile. The actual
            // card choice below moves exactly one.
            return GetBestCardsToMoveFromHQToRnD(data.GameState, data.GameState.HQ.Hand, false, 0, 1).Count > 0 ? 0 : 1;
        }

        List<CardInstance> ChooseDetenteCards(CardChoiceForAbilityHintData data) {
            // Uses the same helper as the HQ-to-R&D option check, but passes 1 and -1 instead of 0
            // and 1 and offers only the cards given in the data.
            return GetBestCardsToMoveFromHQToRnD(data.GameState, data.CardInstances, false, 1, -1);
        }

        /// <summary>
        /// The ice types to favour come from the upcoming unbroken subroutines. Install actions are
        /// handled first, then rez actions, and passing is the fallback.
        /// </summary>
        AvailableActionModel ChooseMycowebResolutionAction(AvailableActionsHintData data) {
            var actions = data.AvailableActionModels;

            var actionTypes = actions.Select(a => a.Type).Distinct().ToList();

            var favouredSubtypes = new List<Subtype>();
            if (IsUpcomingUnbrokenSubroutine(data.GameState, "sentry")) {
                favouredSubtypes.Add(Subtype.Sentry);
            }
            if (IsUpcomingUnbrokenSubroutine(data.GameState, "code gate")) {
                favouredSubtypes.Add(Subtype.CodeGate);
            }

            var etrCertaintyLevels = new List<EtrCertainty>();
            if (IsUpcomingUnbrokenSubroutine(data.GameState, "end the run")) {
                etrCertaintyLevels.AddRange(new[] { EtrCertainty.Definite, EtrCertainty.Uncertain });
            }

            // A synergy is built only when there is both a favoured subtype and an upcoming
            // end-the-run subroutine; otherwise null is passed to the rez chooser.
            SubroutineSynergy synergy = favouredSubtypes.Any() && etrCertaintyLevels.Any()
                ? new SubroutineSynergy(favouredSubtypes, etrCertaintyLevels)
                : null;

            if (actionTypes.Contains(PlayerActionType.InstallCorp)) {
                var installActions = actions.Where(a => a.Type == PlayerActionType.InstallCorp).ToList();

                // Install actions are mapped to distinct card instances, and ids that do not
                // resolve are dropped. If none resolve, control falls through to the rez branch.
                var uniqueCards = installActions
                    .Select(a => data.GameState.GetInstanceFromId(a.Card1Id))
                    .Where(c => c != null)
                    .Distinct()
                    .ToList();

                if (uniqueCards.Count > 0) {
                    var ranked = uniqueCards
                        .Select(card => {
                            // Each card's subroutine texts are summed with Definite end-the-run
                            // certainty. Ranking then goes by subtype matches first, this score
                            // second and printed cost third.
                            var subroutineScore = card.GetFinalSubroutineTextList().Sum(s => StrategySubroutineSelector.GetAggregateSubroutineScore(data.GameState, s, EtrCertainty.Definite).Score);

                            var subtypeMatchCount = favouredSubtypes.Count > 0 ? card.GetFinalSubtypes().Intersect(favouredSubtypes).Count() : 0;

                            return (card, subroutineScore, subtypeMatchCount);
                        })
                        .OrderByDescending(x => x.subtypeMatchCount)   // 1) best subtype synergy
                        .ThenByDescending(x => x.subroutineScore)      // 2) best subroutine quality
                        .ThenByDescending(x => x.card.Info.Cost)       // 3) higher rez cost as tiebreaker
                        .ToList();

                    // ranked is never empty here, because uniqueCards has at least one entry.
                    var bestInstall = ranked.First().card;

                    // if rezzing the card immediately is the strongest response, do that.
                    if (IsUpcomingUnbrokenSubroutine(data.GameState, "rez")) {
                        // Sets up a hypothetical rez contest between the top install candidate and
                        // every unrezzed ice not blocked by ProhibitRezState. Each option gets a
                        // -2 credit modifier.
                        var listOfActions = new List<AvailableActionModel>() {
                        new AvailableActionModel() {
                            Type = PlayerActionType.Rez,
                            Card1Id = bestInstall.InstanceID,
                            CreditCostModifier = -2
                        }
                        };
                        foreach (var ice in data.GameState.GetUnrezzedIce().Where(i => !i.StateEffects.Any(se => se is ProhibitRezState))) {
                            if (ice.InstanceID != bestInstall.InstanceID) {
                                listOfActions.Add(new AvailableActionModel() {
                                    Type = PlayerActionType.Rez,
                                    Card1Id = ice.InstanceID,
                                    CreditCostModifier = -2
                                });
                            }
                        }
                        var listOfActionsHintData = new PredictedActionsHintData(data.GameState, listOfActions, new List<For>());
                        var bestRez = GetBestICEToRez(listOfActionsHintData, synergy);
                        // If the candidate wins the rez contest, an install action for it is
                        // returned. The best install from its current zone is preferred, otherwise
                        // its first install action is used.
                        if (bestRez?.Card1Id == bestInstall.InstanceID) {
                            var acts = installActions.Where(a => a.Card1Id == bestInstall.InstanceID).ToList();
                            var zone = bestInstall.Zone;
                            var best = GetBestInstallCorpFromZoneOrNull(data.GameState, acts, zone) ?? acts.First();
                            return best;
                        }
                    }

                    // Otherwise an Archives install is preferred over an HQ install. If neither
                    // zone yields an action, null is returned.
                    return GetBestInstallCorpFromZoneOrNull(data.GameState, actions, CardInstanceZoneType.Archives)
                        ?? GetBestInstallCorpFromZoneOrNull(data.GameState, actions, CardInstanceZoneType.HQ);
                }
            }

            if (actionTypes.Contains(PlayerActionType.Rez)) {
                // The rez chooser receives the synergy built above, which is null unless both a
                // favoured subtype and an end-the-run subroutine are upcoming.
                var preferredAction = GetBestICEToRez(new PredictedActionsHintData(data.GameState, actions, new List<For>()), synergy);
                if (preferredAction != null) {
                    var card = data.GameState.GetInstanceFromId(preferredAction.Card1Id);
                    return preferredAction;
                }

                // First throws if no PassPriority action is present in the list.
                return actions.First(a => a.Type == PlayerActionType.PassPriority);
            }

            return actions.First(a => a.Type == PlayerActionType.PassPriority);
        }

        int AuCoChoice(SimpleChoiceForAbilityHintData data) {
            // Passes true to the advancement helper, unlike the PT Untaian check. Returns option 0
            // when some advanceable card is worth advancing and 1 otherwise.
            return GetBestCardToAdvanceOrNull(data.GameState, data.GameState.GetAdvanceableCards(), true) != null ? 0 : 1;
        }

        PlayerActionType SyailendraTriggerPriority(CardSpecificAvailableActionsHintData data) {
            return GetBestCardToAdvanceOrNull(data.GameState, data.GameState.GetAdvanceableCards(), true) != null ?
                PlayerActionType.SelectTrigger : PlayerActionType.PassPriority;
        }

        CardInstance ChooseAuCoCard(CardChoiceForAbilityHintData data) {
            return GetBestCardToAdvance(data.GameState, data.CardInstances, true, false);
        }

        bool ShouldTrashAccessedCard(AvailableActionsActionSpecificForPurposesHintData data) {
            // Trashes when the access offered neither a basic trash nor a steal, and the grip
            // holds more than one card beyond those cached as worth keeping. Example: a grip of 4
            // with 2 worth keeping leaves 2 spare cards, so it trashes.
            if (!data.AvailableActions.Exists(aam => aam.Type == PlayerActionType.BasicAccessTrash || aam.Type == PlayerActionType.StealAccessedCard) &&
                data.GameState.Grip.Count - RunnerCachedCardsInHandWorthKeeping.Count > 1) {
                // corp didn't give the runner anything worth keeping in this access, but the runner has some trash fodder, so they should trash the card.
                return true;
            }
            // Also trashes when stealing is on offer but stealing would make the Runner lose the
            // game.
            if (data.AvailableActions.Exists(aam => aam.Type == PlayerActionType.StealAccessedCard) &&
                IsActionGoingToLoseTheGame(data.GameState, PlayerSide.Runner, PlayerActionType.StealAccessedCard)) {
                // corp would dump the runner if they stole
                return true;
            }

            return false;
        }

        CardInstance ChooseRunnerCardToTrashForAbility(CardChoiceForAbilityHintData data) {
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Runner, false, ChooseCardsRequestReason.None);
        }

        bool IsBreakerHostedOnIceOrUninstalled(IcebreakerIceHintData data) {
            // Matches a breaker hosted on this very ice or one still uninstalled, as long as the
            // ice does not disable hosted cards.
            return (data.IcebreakerCard.HostParent == data.IceCard || !data.IcebreakerCard.IsInstalled()) && !IsKnownDisablerOfHostChildren(data.IceCard);
        }

        bool IsTargetHighestThreatDisablerIce(AvailableActionsActionSpecificForPurposesHintData data) {
            // Candidates are installed ICE known to disable hosted cards. The target must be the
            // highest-threat card among them, as scored by the helper with arguments 0 and false.
            return data.AvailableAction.Card2 == GetHighestThreatScoreIce(data.GameState, 0, data.GameState.GetInstalledCorpCards()
                    .Where(c => c.IsIce && IsKnownDisablerOfHostChildren(c))
                    .ToList(), false);
        }

        bool IsRunnerCreditPoolLowHint(CardSpecificHintData data) {
            return IsRunnerCreditPoolLow(data.GameState);
        }

        bool IsHantuLimitedStrength(CardSpecificHintData data) {
            // Only other installed icebreakers, identified by a different title, are checked for
            // limited strength.
            return data.GameState.InstalledIcebreakers().Any(c => c.Info.Title != data.ThisCard.Info.Title && IsIcebreakerWithLimitedStrength(data.GameState, c));
        }

        bool HasCompatibleBreakerBelowIceStrength(IcebreakerIceHintData data) {
            // Requires that the Runner knows the ice and that some installed compatible breaker's
            // final strength is below the ice's final strength.
            return IsCardKnownToRunner(data.IceCard) && data.GameState.InstalledIcebreakers().Any(c => IsCompatibleBreakerForIce(data.GameState, c, data.IceCard, PlayerSide.Runner) && c.GetFinalStrength() < data.IceCard.GetFinalStrength());
        }

        bool IsCacophonyBetterThanRun(ActionReplacementHintData data) {
            // Cacophony is preferred only when the replaced run targets a central server and run
            // potential is not high.
            return data.OldAction.Server is CentralServer && !IsRunPotentialHigh();
        }

        CardInstance ChooseScroungeCard(CardChoiceForAbilityHintData data) {
            // Picks from the offered cards an icebreaker that is not already in the grip or
            // installed.
            return GetBestIcebreakerFromListNotInGripOrInstalled(data.GameState, data.CardInstances);
        }

        bool ShouldPlayScrounge(AvailableActionsActionSpecificForPurposesHintData data) {
            // return null is ok. we know that there is no icebreaker to search for, that's the hint.
            return GetAnyIcebreakerFromListNotInGripOrInstalled(data.GameState, data.GameState.Stack) != null;
        }

    }
}
