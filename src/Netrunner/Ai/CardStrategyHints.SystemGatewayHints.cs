/*
 * Registers AI strategy hints for a set of cards, each keyed by card title and configured through
 * a fluent chain. The chains attach predicates, value functions and choosers that decide when to
 * play, install, rez or activate a card and what to pick when it resolves. Several chains use the
 * private helpers at the bottom as method groups, and many use members of the shared HintRules
 * field. That field is created by its initializer before any constructor code, so it is ready
 * whenever this registration runs.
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
        /// Each AddCardStrategyHint call starts a hint for one title, and each chained call adds
        /// one rule or value to that hint. Lambdas run later with the hint data for the decision
        /// being made, not at registration.
        /// </summary>
        private void AddSystemGatewayHints()
        {
            // The trash reason applies only to the first card trashed on access this turn.
            AddCardStrategyHint("René \"Loup\" Arcemont: Party Animal")
                .GivesReasonToTrashTargetCardIf(mHintRules.IsFirstAccessTrash);

            // The card value is the Corporation's HQ hand size and the credit value is its credit
            // pool. For example, 5 cards in HQ and 7 credits give values of 5 and 7. The simple
            // choice returns option 1 for any data.
            AddCardStrategyHint("Wildcat Strike")
                .ProvidesCardEconomy(data => data.GameState.HQ.Hand.Count, Timing.PlayEventOrOp)
                .ProvidesCreditEconomy(data => data.GameState.CorpCredits, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasNextRunServerSet)
                .ChooseSimple(data => 1);

            // Candidates are ranked 0 if known to the Runner and 1 otherwise. OrderBy is stable,
            // so among equally ranked cards the first listed is taken. First throws on an empty
            // candidate list.
            AddCardStrategyHint("Carnivore")
                .ProvidesMemoryUnits(1)
                .OnlyActivateIf(ShouldTrashAccessedCard)
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First());

            // Only ice with the Bioroid subtype counts.
            AddCardStrategyHint("Botulus")
                .IsCompatibleBreakerIf(ice => ice != null && ice.IceCard.GetFinalSubtypes().Any(k => k == Subtype.Bioroid))
                .OnlyInstallIf(CanBeNextInstall);
            // Buzzsaw and Cleaver get the same two install restrictions as Carmen, Marjanah,
            // Echelon, Unity and Mayfly.
            AddCardStrategyHint("Buzzsaw").OnlyInstallOneCopy().AvoidInstallLastClick();
            AddCardStrategyHint("Cleaver").OnlyInstallOneCopy().AvoidInstallLastClick();

            // Credit value is twice the hosted virus counters, so with no counters the activation
            // is worth nothing.
            AddCardStrategyHint("Fermenter")
                .ProvidesCreditEconomy(mHintRules.DoubleVirusCounters, Timing.ClickAbility)
                .OnlyActivateIf(mHintRules.HasThreeVirusCounters);

            // Null ice is never compatible. The run comparison checks whether any ranked action
            // installs a Runner card with the Icebreaker subtype. The "?. ... == true" form treats
            // an id with no instance as not matching.
            AddCardStrategyHint("Leech")
                .OnlyInstallIf(mHintRules.HasSpareMemoryBesidesLeech)
                .IsCompatibleBreakerIf(ice => ice != null && ice.IceCard.GetFinalSubtypes().Any(k => k == Subtype.CodeGate))
                .IsBetterActionThanRunIf(actions => actions.RankedActionModels.Any(action => action.Type == PlayerActionType.InstallRunner && actions.GameState.GetInstanceFromId(action.Card1Id)?.GetFinalSubtypes().Contains(Subtype.Icebreaker) == true));

            // An action counts only if its Card1Id resolves to a Resource. A null instance makes
            // the comparison false, so that action does not count.
            AddCardStrategyHint("Cookbook")
                .IsBetterActionThanInstallIf(data => data.RankedActionModels.Any(action => action.Type == PlayerActionType.InstallRunner && data.GameState.GetInstanceFromId(action.Card1Id)?.Info.Type == CardType.Resource));

            // Both choosers use the same ranking: cards known to the Runner come first, and ties
            // keep their listed order.
            AddCardStrategyHint("Mutual Favor")
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First())
                .CanUse(For.IcebreakerTutor)
                .OnlyPlayIf(HasNextRunServerSet)
                .ChooseResolutionTimeAction(data => data.AvailableActionModels.OrderBy(aam =>
                {
                    // Each action is ranked by the card named by its Card1Id. The first action
                    // with a known card wins, or the first listed action if none is known.
                    var card = data.GameState.GetInstanceFromId(aam.Card1Id);
                    return IsCardKnownToRunner(card) ? 0 : 1;
                }).First());

            // Playing also requires that the action under consideration is the play-event action.
            // The potential is 0 for the server GetRunServer returns and 1 for any other server.
            // For example, with that server being HQ, HQ scores 0 and R&D scores 1.
            AddCardStrategyHint("Tread Lightly")
                .OnlyPlayIf(data => data.AvailableAction.Type == PlayerActionType.PlayEventOrOp && HasNextRunServerSet(data))
                .ProvidesAdditionalRunPotential(data => GetRunServer(data.GameState) == data.Server ? 0 : 1, Timing.PlayEventOrOp);

            // Gives one extra access only on HQ.
            AddCardStrategyHint("Docklands Pass")
                .ProvidesAdditionalRunAccess(mHintRules.HqWeight, Timing.Installed);

            // The value is the hosted credits plus one, and activation needs hosted credits.
            AddCardStrategyHint("Pennyshaver")
                .ProvidesMemoryUnits(1)
                .ProvidesCreditEconomy(mHintRules.PennyshaverCreditsPlusOne, Timing.ClickAbility, Uses.Infinite)
                .OnlyActivateIf(mHintRules.HasCredits);

            AddCardStrategyHint("Carmen").OnlyInstallOneCopy().AvoidInstallLastClick();
            AddCardStrategyHint("Marjanah").OnlyInstallOneCopy().AvoidInstallLastClick();

            // Installed only onto the highest-threat ice among those that disable hosted cards.
            AddCardStrategyHint("Tranquilizer")
                .OnlyInstallIf(IsTargetHighestThreatDisablerIce);
            // Potential comes only from central servers not yet run successfully this turn, and
            // activation needs credits still hosted on the card.
            AddCardStrategyHint("Red Team")
                .OnlyInstallOneCopy()
                .ProvidesAdditionalRunPotential(mHintRules.UnrunCentralServerWeight, Timing.ClickAbility)
                .OnlyActivateIf(mHintRules.HasCredits);

            // Triggers only when a pair of ice to swap is found, and picks that pair.
            AddCardStrategyHint("Tāo Salonga: Telepresence Magician")
                .SelectTriggerOrPassPriority(TaoSalongaTriggerPriority)
                .ChooseCards(ChooseTaoSalongaCards);

            // Worth a flat 5 credits, and played only after a next-run server is planned, like
            // VRcation, DZMZ Optimizer and T400 Memory Diamond.
            AddCardStrategyHint("Creative Commission")
                .ProvidesCreditEconomy(5, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasNextRunServerSet);

            AddCardStrategyHint("VRcation")
                .ProvidesCardEconomy(4, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasNextRunServerSet);

            AddCardStrategyHint("DZMZ Optimizer")
                .ProvidesMemoryUnits(1)
                .ProvidesCreditEconomy(1, Timing.Installed, Uses.Infinite)
                .OnlyInstallIf(HasNextRunServerSet);

            // Picks the action with the largest PlayerActionType. The enum sorts by its underlying
            // value, so the result depends on the enum's declared order.
            AddCardStrategyHint("Pantograph")
                .ProvidesMemoryUnits(1)
                .ChooseResolutionTimeAction(data =>
                {
                    // Ties on Type keep their listed order, and First throws if no action is
                    // offered.
                    return data.AvailableActionModels.OrderByDescending(action => action.Type).First();
                });

            // Run potential and extra accesses come only from R&D, grown by the virus counters.
            AddCardStrategyHint("Conduit")
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick()
                .ProvidesAdditionalRunPotential(mHintRules.RnDWeightByVirusCountersHalf, Timing.Installed)
                .ProvidesAdditionalRunAccess(mHintRules.RnDWeightByVirusCounters, Timing.ClickAbility)
                .SelectTriggerOrPassPriority(data => PlayerActionType.SelectTrigger)
                .OnlyActivateIf(HasNextRunServerSet);

            AddCardStrategyHint("Echelon").OnlyInstallOneCopy().AvoidInstallLastClick();
            AddCardStrategyHint("Unity").OnlyInstallOneCopy().AvoidInstallLastClick();

            AddCardStrategyHint("Telework Contract")
                .ProvidesCreditEconomy(3, Timing.ClickAbility, Uses.HostedCredits, 9);

            // HasCurrentRunServerSet only checks that a run is in progress, so Jailbreak is played
            // mid-run only.
            AddCardStrategyHint("Jailbreak")
                .OnlyPlayIf(HasCurrentRunServerSet)
                .ProvidesAdditionalRunAccess(JailbreakRunAccess, Timing.PlayEventOrOp);

            // Assistance is 1 for the server GetRunServer returns and 0 for every other server.
            AddCardStrategyHint("Overclock")
                .OnlyPlayIf(HasCurrentRunServerSet)
                .ProvidesRunAssistance(data => GetRunServer(data.GameState) == data.Server ? 1 : 0, Timing.PlayEventOrOp);

            AddCardStrategyHint("Sure Gamble")
                .ProvidesCreditEconomy(9, Timing.PlayEventOrOp);

            // One memory unit and one extra hand size, installed only once a next-run server is
            // planned.
            AddCardStrategyHint("T400 Memory Diamond")
                .ProvidesMemoryUnits(1)
                .OnlyInstallIf(HasNextRunServerSet)
                .IncreasesMaxHandSize(1);

            AddCardStrategyHint("Mayfly").OnlyInstallOneCopy().AvoidInstallLastClick().OnlyActivateIf(ShouldActivateMayfly);

            // Two credit-economy entries are registered: 1 credit at start of turn drawn from
            // hosted credits, and 0 for the click ability.
            AddCardStrategyHint("Smartware Distributor")
                .ProvidesCreditEconomy(1, Timing.StartOfTurn, Uses.HostedCredits)
                .ProvidesCreditEconomy(0, Timing.ClickAbility)
                .OnlyInstallIf(mHintRules.NoEmptySmartwareDistributor)
                .OnlyActivateIf(mHintRules.ShouldTakeCreditsBeforeSmartware)
                .AvoidInstallLastClick();

            // Worth 2 cards, and 1 extra basic draw until the Runner has taken the basic draw this
            // turn.
            AddCardStrategyHint("Verbal Plasticity")
                .ProvidesCardEconomy(2, Timing.Installed)
                .ModifiesBasicDraw(mHintRules.RunnerDrawBonus);

            // Ranks Haas-Bioroid cards 0, neutral Corporation cards 1 and all others 2, then by
            // cost ascending. For example, an HB card costing 5 beats a neutral card costing 1.
            // FirstOrDefault returns null when there are no candidates.
            AddCardStrategyHint("Haas-Bioroid: Precision Design")
                .ChooseCard(data => data.CardInstances.OrderBy(i => i.Info.Faction == Faction.HaasBioroid ? 0 : (i.Info.Faction == Faction.NeutralCorp ? 1 : 2)).ThenBy(i => i.Info.Cost).FirstOrDefault());

            AddCardStrategyHint("Nico Campaign")
                .OnlyRezIf(mHintRules.IsForCreditEconomy)
                .ProvidesCreditEconomy(3, Timing.StartOfTurn, Uses.HostedCredits, 9);

            // Installs from Archives first, then from HQ, else passes.
            AddCardStrategyHint("Ansel 1.0")
                .IsCompatibleBreakerIf(ice => ice != null && ice.IceCard.GetFinalSubtypes().Contains(Subtype.CodeGate))
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First())
                .ChooseResolutionTimeAction(ChooseInstallFromArchivesThenHQOrPass);

            // Installs from Archives first, then from HQ, and breaks the install subroutine first
            // only while the Corporation could install and rez ice with it.
            AddCardStrategyHint("Brân 1.0")
                .IsCompatibleBreakerIf(ice => ice != null && ice.IceCard.GetFinalSubtypes().Contains(Subtype.Barrier))
                .ChooseResolutionTimeAction(ChooseInstallFromArchivesThenHQOrPass)
                .PrioritiseSubsToBreak(PrioritiseBranSubsToBreak);

            // Fast advancing now needs HasCorpCardWorthOverAdvancing to hold, while the later
            // fast-advance purpose has no condition.
            AddCardStrategyHint("Seamless Launch")
                .CanUseIf(For.FastAdvanceNow, HasCorpCardWorthOverAdvancing)
                .CanUse(For.FastAdvanceLater);
            // Exactly two cards are shuffled from HQ back into R&D.
            AddCardStrategyHint("Sprint")
                .ProvidesCardEconomy(3, Timing.PlayEventOrOp)
                .ChooseCards(ChooseSprintCards);

            // Rezzes only when the server being approached holds an agenda. Defence counts only
            // while a run is approaching the server.
            AddCardStrategyHint("Manegarm Skunkworks")
                .ProvidesDefence(data => IsApproachingServer(data.GameState, data.Server) ? 5 : 0)
                .OnlyInstallIf(ShouldInstallManegarmSkunkworks)
                .OnlyRezIf(mHintRules.IsApproachingServerWithAgenda);

            AddCardStrategyHint("Longevity Serum")
                .ChooseCards(data =>
                {
                    // Requests at most two choices and never more than the candidate count. For
                    // example, 5 candidates ask for 2, 1 candidate asks for 1, and none asks for
                    // 0.
                    var trashTargets = GetBestTrashChoices(data.GameState, data.CardInstances, PlayerSide.Runner, Math.Min(2, data.CardInstances.Count));
                    // The same cap is applied again to the returned sequence, so the list never
                    // exceeds two cards or the candidate count.
                    return trashTargets.Take(Math.Min(2, data.CardInstances.Count)).ToList();
                });

            // The card is obsolete once the Corporation's winning total is 1 or less. Trashing on
            // access needs a non-null ThisCard with at least 2 advancement tokens, so a card with
            // 1 token is left.
            AddCardStrategyHint("Urtica Cipher")
                .LimitAdvancementTo(mHintRules.ReturnTwo)
                .IsObsoleteIf(data => data.GameState.GetWinningTotal(PlayerSide.Corporation) <= 1)
                .OnlyTrashOnAccessIf(data => data.ThisCard != null && data.ThisCard.AdvancementTokens >= 2);

            // The first rule decides whether to replace the MCTS session response; the second
            // supplies the replacement.
            AddCardStrategyHint("Diviner")
               .OverrideMCTSSessionResponseIf(mHintRules.ShouldRerollDivinerDamage, mHintRules.RerollDivinerDamage);

            // Worth 10 credits with a discard drawback, and played only while Grip holds at least
            // one card.
            AddCardStrategyHint("Hansei Review")
                .ProvidesCreditEconomy(10, Timing.PlayEventOrOp, Drawback.Discard)
                .OnlyPlayIf(data => data.GameState.Grip.Count > 0)
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First());

            AddCardStrategyHint("Neurospike")
                .CanUse(For.DamageOperation);

            // Defence is 4 on the server GetRunServer returns and 0 elsewhere. The trigger
            // priority lambda returns SelectTrigger for any data.
            AddCardStrategyHint("Anoetic Void")
                .ProvidesDefence(data => GetRunServer(data.GameState) == data.Server ? 4 : 0)
                .OnlyRezIf(IsApproachingCriticalServerForAction)
                .SelectTriggerOrPassPriority(data => PlayerActionType.SelectTrigger)
                .ChooseCards(data =>
                {
                    // Candidates are Grip cards with a Console, Fracter, Killer or AI subtype. A
                    // card with several of these subtypes still appears once.
                    var potentialTargets = data.GameState.Grip.Where(c => c.GetFinalSubtypes().Contains(Subtype.Console) || c.GetFinalSubtypes().Contains(Subtype.Fracter) || c.GetFinalSubtypes().Contains(Subtype.Killer) || c.GetFinalSubtypes().Contains(Subtype.AI)).ToList();
                    // With no candidates at all nothing is chosen. If no best trash target is found,
                    // this falls back to the candidate using the least memory.
                    if (potentialTargets.Count == 0)
                        return new List<CardInstance>();
                    // The fallback takes the lowest memory cost, and among equal costs the first
                    // listed. For example, candidates costing 2 and 1 memory yield the 1-memory
                    // card.
                    return new List<CardInstance>() { GetBestTrashChoiceOrNull(data.GameState, potentialTargets, PlayerSide.Runner) ?? potentialTargets.OrderBy(p => p.GetFinalMemoryCost()).First() };
                })
                .CanUse(For.ActivationIsRunSuccess);

            // The score computed below is returned as the simple choice, so the chosen value lies
            // between 0 and 3.
            AddCardStrategyHint("NBN: Reality Plus")
                .ChooseSimple(simple =>
                {
                // A console scores 0; every other card scores 1.
                var nonConsoleScore = simple.AbilityInvocationData.TargetCard is CardInstance card && card.GetFinalSubtypes().Contains(Subtype.Console)
                    ? 0
                    : 1;
                // Known cards add 0 and unknown cards add 2, so the score runs 0–3 and lower is
                // preferred. For example, a known console scores 0, and an unknown non-console
                // scores 3.
                var generallyBetter = (IsCardKnownToRunner(simple.AbilityInvocationData.TargetCard) ? 0 : 2) + nonConsoleScore;
                return generallyBetter;
            });

            // Activation is allowed only while no AbilityUsedRecord in TurnHistory names this
            // card's first paid ability. Rezzing is valued at 2 cards.
            AddCardStrategyHint("Spin Doctor")
                .OnlyInstallIf(CanBeNextInstall)
                .ProvidesCardEconomy(2, Timing.Rez)
                .OnlyActivateIf(data => !data.GameState.TurnHistory.Any((AbilityUsedRecord r) => r.AbilityUsed == data.ThisCard.GetFinalPaidAbilities().FirstOrDefault()))
                .ChooseCards(PickOneIceMassTutorTargetOrderedByOurBestPick);

            // Rezzes only when approaching the server with no ice left to pass.
            AddCardStrategyHint("Ping")
                .OnlyRezIf(data => IsApproachingServer(data.GameState));

            // Worth 3 credits and 3 cards, played only mid-run. The option is chosen by the shared
            // HintRules.
            AddCardStrategyHint("Predictive Planogram")
                .ProvidesCreditEconomy(3, Timing.PlayEventOrOp)
                .ProvidesCardEconomy(3, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasCurrentRunServerSet)
                .ChooseSimple(mHintRules.ChooseCorpCardEconomyOption);

            // Option 1 is chosen below 8 Corporation credits and option 0 otherwise. For example,
            // 7 credits give 1 and 8 give 0.
            AddCardStrategyHint("Public Trail")
                .CanUse(For.TagOperation)
                .ChooseSimple(data => (data.GameState.CorpCredits < 8) ? 1 : 0);

            // Defends remotes only, is installed only into a scoring or agenda-heavy server without
            // another copy, and rezzes on approach to its own server.
            AddCardStrategyHint("AMAZE Amusements")
                .ProvidesDefence(data => data.Server is RemoteServer ? 3 : 0)
                .OnlyInstallIf(ShouldInstallAmazeAmusements)
                .OnlyRezIf(mHintRules.IsApproachingThisCardServer);

            AddCardStrategyHint("Above the Law").ChooseCard(data => data.CardInstances.OrderBy(ci => IsCardKnownToRunner(ci) ? 0 : 1).First());

            // Advancement is limited by ReturnThree, as with Pharos. The trigger lambda returns
            // SelectTrigger for any data.
            AddCardStrategyHint("Clearinghouse")
                .LimitAdvancementTo(mHintRules.ReturnThree)
                .CanUse(For.OverAdvance)
                .CanUse(For.WinCondition)
                .OnlyRezIf(ShouldRezClearinghouse)
                .SelectTriggerOrPassPriority(data => PlayerActionType.SelectTrigger);

            // Option 0 at 3 or fewer Corporation credits, option 1 above that. For example, 3
            // credits give 0 and 4 give 1.
            AddCardStrategyHint("Ballista")
                .ChooseSimple(data => data.GameState.CorpCredits <= 3 ? 0 : 1)
                .ChooseCard(data => data.CardInstances.OrderBy(ci => IsCardKnownToRunner(ci) ? 0 : 1).First());

            AddCardStrategyHint("Pharos")
                .LimitAdvancementTo(mHintRules.ReturnThree)
                .CanGainStrength();

            AddCardStrategyHint("Government Subsidy")
                .ProvidesCreditEconomy(15, Timing.PlayEventOrOp);

            AddCardStrategyHint("Retribution")
                .CanUse(For.TagPunishment)
                .ChooseCard(data => data.CardInstances.OrderBy(ci => IsCardKnownToRunner(ci) ? 0 : 1).First());

            // Counts as a scoring upgrade only when GetRunServer returns a remote server, and adds
            // an ability-use value of 0.05.
            AddCardStrategyHint("Malapert Data Vault")
                .CanUseIf(For.ScoringUpgrade, data => GetRunServer(data.GameState) is RemoteServer)
                .ProvidesAbilityUseValue(0.05)
                .ChooseCard(data => data.CardInstances.OrderBy(ci => IsCardKnownToRunner(ci) ? 0 : 1).First());
            AddCardStrategyHint("Send a Message")
                .ChooseResolutionTimeAction(ChooseSendAMessageResolutionAction);
            // Passes priority while this card's server is being approached; otherwise it selects
            // the trigger.
            AddCardStrategyHint("Superconducting Hub")
                .SelectTriggerOrPassPriority(data => IsApproachingServer(data.GameState, data.ThisCard.Server) ? PlayerActionType.PassPriority : PlayerActionType.SelectTrigger);

            // Rezzes only for credit economy, yields 3 credits per click from hosted credits, and
            // limits installs to one copy once its install check passes.
            AddCardStrategyHint("Regolith Mining License")
                .OnlyRezIf(mHintRules.IsForCreditEconomy)
                .ProvidesCreditEconomy(3, Timing.ClickAbility, Uses.HostedCredits, 15)
                .OnlyInstallIf(ShouldInstallRegolithMiningLicense)
                .OnlyInstallOneCopy();

            AddCardStrategyHint("Palisade")
                .OnlyInstallIf(mHintRules.ShouldInstallOutsideRemote)
                .CanGainStrength();
            AddCardStrategyHint("Hedge Fund")
                .ProvidesCreditEconomy(9, Timing.PlayEventOrOp);
        }

        /// <summary>
        /// Readonly and shared by every hint that names one of its members as a rule or value
        /// function.
        /// </summary>
        private readonly HintRules mHintRules = new HintRules();

        /// <summary>
        /// True once the Runner has planned the server for its next run.
        /// </summary>
        private bool HasNextRunServerSet(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // The data argument is ignored. It is needed so the method fits the predicate
            // signature that OnlyPlayIf, OnlyInstallIf and OnlyActivateIf take above.
            return RunPlanning.Server != null;
        }

        private bool HasCurrentRunServerSet(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Despite the name, this tests whether a run is in progress rather than reading any
            // stored server.
            return IsMidRun(data.GameState);
        }

        private bool CanBeNextInstall(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Any action other than a Runner install passes. A Runner install passes only if the
            // basic wasteful-install check succeeds for this card against all offered actions.
            return data.AvailableActionModel.Type != PlayerActionType.InstallRunner || IsBasicWastefulInstallCheckPassed(data.GameState, data.ThisCard, data.AvailableActionModels, null);
        }

        private int KnownToRunnerFirst(CardInstance c)
        {
            // Gives the same 0-before-1 sort key that the inline ChooseCard lambdas compute.
            return IsCardKnownToRunner(c) ? 0 : 1;
        }

        private CardInstance ChooseBestCorporationTrashTarget(CardChoiceForAbilityHintData data)
        {
            // Chooses from the Corporation side, with false and ChooseCardsRequestReason.None
            // passed as the remaining options.
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation, false, ChooseCardsRequestReason.None);
        }

        private bool HasHeapTarget(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // True when the Heap holds a card the helper would choose with Null.Include.
            return GetBestCardToLoseAndAllowNull(data.GameState, data.GameState.Heap, Null.Include) != null;
        }

        private CardInstance ChooseHeapTarget(CardChoiceForAbilityHintData data)
        {
            // Picks from the offered cards with Null.Exclude.
            return GetBestCardToLoseAndAllowNull(data.GameState, data.CardInstances, Null.Exclude);
        }

        private AvailableActionModel ChooseHeapInstallAction(AvailableActionsHintData data)
        {
            // Maps each action to the card named by its Card1Id, in action order.
            var actionCards = data.AvailableActionModels.Select(aam => data.GameState.GetInstanceFromId(aam.Card1Id)).ToList();
            // The list always holds exactly one entry: the single best card to lose among those
            // cards.
            var bestCards = new List<CardInstance>() { GetBestCardToLoseAndAllowNull(data.GameState, actionCards, Null.Exclude) };
            return GetBestRunnerInstallOrPassPriority(data.GameState, data.AvailableActionModels, bestCards, false);
        }

        /// <summary>
        /// Same check as the other HasHeapTarget, taking CardSpecificHintData instead.
        /// </summary>
        private bool HasHeapTarget(CardSpecificHintData data)
        {
            return GetBestCardToLoseAndAllowNull(data.GameState, data.GameState.Heap, Null.Include) != null;
        }
    }
}
