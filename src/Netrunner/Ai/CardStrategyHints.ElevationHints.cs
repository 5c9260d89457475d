/*
 * Registers AI strategy hints for one group of cards, one per card title, by chaining builder
 * calls onto the object that AddCardStrategyHint returns. Each chain pairs a card with gating
 * predicates (play, install, rez, activate, score), choosers for prompts, and valuations of
 * economy, run potential or run assistance. Behaviour comes from method groups elsewhere in this
 * partial class, shared rules on mHintRules, or inline lambdas. Two small helpers at the end
 * supply the Maintenance Access backdoor chance and the memory test used by Cacophony's trash
 * reasoning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Newtonsoft.Json;
using Random = UnityEngine.Random;

namespace Netrunner.Ai {
	public partial class CardStrategyHints {
		
		/// <summary>
		/// Each statement starts a fresh hint for one title and configures it fully in a single
		/// chain, so every hint for that card is set up in one place.
		/// </summary>
		private void AddElevationHints() {
			// Only the card choice is customised; ChooseRunnerCardToTrash is the same chooser that
			// Charm Offensive and "Knickknack" O'Brian use.
			AddCardStrategyHint("Ryō \"Phoenix\" Ōno: Out of the Ashes").ChooseCard(ChooseRunnerCardToTrash);
			// Scrounge is offered as an icebreaker tutor, but it is played only when
			// ShouldPlayScrounge agrees, and its resolution step is limited to the runner's
			// install-or-pass choice.
			AddCardStrategyHint("Scrounge").CanUse(For.IcebreakerTutor)
					.OnlyPlayIf(ShouldPlayScrounge)
					.ChooseCard(ChooseScroungeCard)
					.ChooseResolutionTimeAction(AvailableActionsRunnerInstallOrPassHint)
					.IsWorthKeepingIf(IsScroungeWorthKeeping);
			
			// Topan uses the same install-or-pass resolution hint as Scrounge, and it can also
			// outrank an install action.
			AddCardStrategyHint("Topan: Ormas Leader")
					.IsBetterActionThanInstallIf(IsTopanBetterThanInstall)
					.OnlyActivateIf(ShouldActivateTopan)
					.ChooseResolutionTimeAction(AvailableActionsRunnerInstallOrPassHint);
			// Charm Offensive both adds run potential when played and can justify trashing a
			// target card; the trigger priority decides whether it fires or passes.
			AddCardStrategyHint("Charm Offensive")
					.ProvidesAdditionalRunPotential(CharmOffensiveRunPotential, Timing.PlayEventOrOp)
					.OnlyPlayIf(ShouldPlayCharmOffensive)
					.SelectTriggerOrPassPriority(CharmOffensiveTriggerPriority)
					.ChooseCard(ChooseRunnerCardToTrash)
					.GivesReasonToTrashTargetCardIf(CharmOffensiveGivesReasonToTrash);
			
			// Gourmand's install is gated by its own check, while its ability is used only while
			// the grip holds a program.
			AddCardStrategyHint("Gourmand")
					.OnlyInstallIf(ShouldInstallGourmand)
					.OnlyActivateIf(mHintRules.GripHasProgram);

			// Hantu, Rising Tide, Sang Kancil and Principia share the pattern of one copy only and
			// never on the last click; Hantu also counts as obsolete when the runner's credit pool
			// is low.
			AddCardStrategyHint("Hantu").IsLimitedStrengthIf(IsHantuLimitedStrength)
					.OnlyInstallOneCopy().AvoidInstallLastClick().IsObsoleteIf(IsRunnerCreditPoolLowHint);
			AddCardStrategyHint("Rising Tide").OnlyInstallOneCopy().AvoidInstallLastClick();
			// The trash reason holds when Has4MUOrTransientValueIcebreakers is true, unless the
			// target sits in a server whose ice is non-empty and entirely unknown to the runner.
			// For example, if a server has two ice and neither is known, there is no reason to
			// trash; if the target has no server, only the memory test counts.
			AddCardStrategyHint("Cacophony").IsWorthKeepingIf(IsRunnerCreditPoolLowHint)
					.ChooseSimple(mHintRules.ChooseAccessOption)
					.IsBetterActionThanRunIf(IsCacophonyBetterThanRun)
					.GivesReasonToTrashTargetCardIf(
							(apac) => Has4MUOrTransientValueIcebreakers(apac)
									&& !(apac.TargetCard.Server != null && apac.TargetCard.Server.Ice.Count > 0 && apac.TargetCard.Server.Ice.All(i => !IsCardKnownToRunner(i))))
					.ChooseCards(ChooseCacophonyCards);
			// Rent Rioters is valued as a single use with no drawback, and the amount comes from
			// the runner's credit-or-card preference rather than a fixed number.
			AddCardStrategyHint("Rent Rioters").ProvidesCreditEconomy(mHintRules.RunnerCreditEconomyValue, Timing.ClickAbility, Uses.One, 0, Drawback.None)
					.OnlyActivateIf(ShouldActivateRentRioters);
			
			// Barry Wong chooses several resolution-time actions at once rather than a single one.
			AddCardStrategyHint("Barry \"Baz\" Wong: Tri-Maf Veteran").ChooseResolutionTimeActions(ChooseBarryWongResolutionActions);
			AddCardStrategyHint("MuslihaT: Multifarious Marketeer")
					.ChooseSimple(mHintRules.ChooseRunnerEconomyOption);

			// Clean Getaway is played only after a successful run this turn.
			AddCardStrategyHint("Clean Getaway")
					.ProvidesAdditionalRunPotential(CleanGetawayRunPotential, Timing.PlayEventOrOp)
					.OnlyPlayIf(mHintRules.HadSuccessfulRun);
			
			// Lie Low counts as 4 cards of economy and removes 2 tags, and it is played only if
			// the runner can over-draw by two. The numeric choice is capped at 3: a maximum of 5
			// gives 3, and a maximum of 2 gives 2.
			AddCardStrategyHint("Lie Low").IsWorthKeepingIf(IsRunnerCreditPoolLowHint)
					.ProvidesCardEconomy(4, Timing.PlayEventOrOp).RemovesTags(2).OnlyPlayIf(mHintRules.RunnerCanOverDrawTwo)
					.ChooseSimple(mHintRules.ChooseFirstOption)
					.ChooseNumeric((sca)=>Math.Min(sca.Maximum, 3));

			// The backdoor chance comes from MaintenanceAccessBackdoorChance below, and it can
			// only be 0 or 1.
			AddCardStrategyHint("Maintenance Access").ProvidesChanceBackdoorIntoHQFromArchives(MaintenanceAccessBackdoorChance)
					.OnlyPlayIf(ShouldPlayMaintenanceAccess)
					.ProvidesRunAssistance(MaintenanceAccessRunAssistance, Timing.PlayEventOrOp);
			AddCardStrategyHint("Transfer of Wealth")
					.IsBetterActionThanRunIf(IsTransferOfWealthBetterThanRun);
			// Detente adds 1 memory and run potential weighted as a full server. Its triggers are
			// always taken, but its ability is activated only to provide additional run potential;
			// it also counts as 2 cards of click-ability economy.
			AddCardStrategyHint("Detente").ProvidesMemoryUnits(1).ProvidesAdditionalRunPotential(
							mHintRules.FullServerWeight,
							Timing.Installed)
					.OnlyInstallIf(ShouldInstallDetente)
					.SelectTriggerOrPassPriority(mHintRules.AlwaysSelectTrigger)
					.OnlyActivateIf(mHintRules.IsForAdditionalRunPotential)
					.ChooseCards(ChooseDetenteCards)
					.ChooseSimple(mHintRules.ChooseFirstOption)
					.ProvidesCardEconomy(2, Timing.ClickAbility);
			
			// Maglectric Rapid is installed only when the target server has ice.
			AddCardStrategyHint("Maglectric Rapid (748 Mod)")
					.OnlyInstallIf(mHintRules.TargetServerHasIce)
					.SelectTriggerOrPassPriority(MaglectricRapidTriggerPriority)
					.ChooseCard(ChooseMaglectricRapidCard);
			AddCardStrategyHint("Sang Kancil").OnlyInstallOneCopy().AvoidInstallLastClick();
			
			// Fransofia Ward gives full-server run assistance while installed, but triggers are
			// taken only when they serve run assistance; it is kept while a cached run on R&D is
			// possible.
			AddCardStrategyHint("Fransofia Ward")
					.ProvidesRunAssistance(mHintRules.FullServerWeight, Timing.Installed).IsWorthKeepingIf(IsCachedRunPossibleOnRnD)
					.AvoidInstallLastClick()
					.OnlySelectTriggerIf(mHintRules.IsForRunAssistance);
			
			// Open Market gives 4 credits at the start of turn, used once with no drawback.
			AddCardStrategyHint("Open Market").ProvidesCreditEconomy(mHintRules.ReturnFour, Timing.StartOfTurn, Uses.One, 0, Drawback.None).IsWorthKeepingIf(IsRunnerCreditPoolLowHint);
			AddCardStrategyHint("Dewi Subrotoputri: Pedagogical Dhalang").SelectTriggerOrPassPriority(mHintRules.TriggerWhenCardDrawNeeded);
			// Illumination changes the extra credits required at breach and is played only for run
			// potential.
			AddCardStrategyHint("Illumination")
					.ProvidesAdditionalRunPotential(IlluminationRunPotential, Timing.PlayEventOrOp)
					.OnlyPlayIf(mHintRules.IsForAdditionalRunPotential)
					.ModifiesRequiredExtraCreditsAtBreach(IlluminationExtraBreachCost)
					.ChooseResolutionTimeAction(ChooseIlluminationResolutionAction);
			// Ritual's card value follows the runner's card-economy value, and it is played only
			// if the runner can over-draw by one.
			AddCardStrategyHint("Ritual").IsWorthKeepingIf(IsRunnerCreditPoolLowHint)
					.ProvidesCardEconomy(mHintRules.RunnerCardEconomyValue, Timing.PlayEventOrOp)
					.OnlyPlayIf(mHintRules.RunnerCanOverDrawOne);
			// The cards on demand are the hosted programs Madani would install, and they are
			// requested once.
			AddCardStrategyHint("Madani").ProvidesCardsOnDemand(apac=>apac.ThisCard.HostChildren.Count > 0 ? GetCachingActionsForMadaniTakenOverChildren(apac.GameState, apac.ThisCard.HostChildren, apac.ThisCard) : new List<CardInstance>(), 1)
					.IsBetterActionThanInstallIf(IsMadaniBetterThanInstall)
					.OnlyActivateIf(ShouldActivateMadani)
					.ChooseCards(ChooseMadaniCards)
					.IsCompatibleBreakerIf(IsMadaniCompatibleBreaker)
					.ModifiesRunBudget(MadaniRunBudgetModifier)
					.ModifiesEffectiveFreeMemory(mHintRules.NegativeMaxHostedMemoryCost)
					.ChooseResolutionTimeActions(ChooseMadaniResolutionActions);
			
			// Azimat is limited to one copy unless the runner has more than seven memory.
			AddCardStrategyHint("Azimat")
					.ModifiesRequiredExtraCreditsAtBreach(AzimatExtraBreachCost)
					.ProvidesAdditionalRunPotential(AzimatRunPotential, Timing.Installed)
					.OnlyInstallOneCopyExceptIf(mHintRules.HasMoreThanSevenMemory);
			// Chromatophores has its own install gate, breaker-compatibility test and obsolescence
			// test.
			AddCardStrategyHint("Chromatophores")
					.IsCompatibleBreakerIf(IsChromatophoresCompatibleBreaker)
					.OnlyInstallIf(ShouldInstallChromatophores)
					.IsObsoleteIf(IsChromatophoresObsolete);
			// Devadatta Drone's extra access is weighted by R&D together with power counters, and
			// it is kept while a cached run on R&D is possible.
			AddCardStrategyHint("Devadatta Drone")
					.IsWorthKeepingIf(IsCachedRunPossibleOnRnD)
					.AvoidInstallLastClick()
					.ProvidesAdditionalRunAccess(mHintRules.RnDWeightWithPowerCounters, Timing.Installed)
					.SelectTriggerOrPassPriority(DevadattaDroneTriggerPriority)
					.IsObsoleteIf(IsDevadattaDroneObsolete);
			AddCardStrategyHint("Principia").OnlyInstallOneCopy().AvoidInstallLastClick();
			AddCardStrategyHint("\"Knickknack\" O'Brian")
					.IsWorthKeepingIf(mHintRules.NeedsCardDraw)
					.SelectTriggerOrPassPriority(mHintRules.AlwaysSelectTrigger).ChooseCard(ChooseRunnerCardToTrash);
			// Side Hustle is valued as a single use of 6 credits while installed.
			AddCardStrategyHint("Side Hustle").ProvidesCreditEconomy(6, Timing.Installed, Uses.One, 0, Drawback.None);
			
			AddCardStrategyHint("LEO Construction: Labor Solutions")
					.OnlyActivateIf(ShouldActivateLeoConstruction)
					.ChooseCard(ChooseLeoConstructionCard);
			AddCardStrategyHint("Poétrï Luxury Brands: All the Rage")
					.ChooseResolutionTimeAction(ChooseInstallFromHQ);
			AddCardStrategyHint("Aggressive Trendsetting").ChooseSimple(mHintRules.ChooseCorpEconomyOfThree);
			// Project Ingatan is an over-advance target, scored only when the Corp has three
			// clicks in its action phase.
			AddCardStrategyHint("Project Ingatan").CanUse(For.OverAdvance).OnlyScoreIf(mHintRules.CorpHasThreeClicksInActionPhase)
					.ChooseResolutionTimeAction(ChooseProjectIngatanResolutionAction);
			// Humanoid Resources beats both installing and playing when the Corp prefers card
			// economy, and it is rezzed only if the runner is tagged or the economy is preferred.
			AddCardStrategyHint("Humanoid Resources")
					.OnlyInstallIf(ShouldInstallHumanoidResources)
					.IsBetterActionThanInstallIf(mHintRules.CorpPrefersCardEconomy)
					.IsBetterActionThanPlayIf(mHintRules.CorpPrefersCardEconomy)
					.OnlyRezIf(mHintRules.IsTaggedOrPreferredEconomy);
			// Otto Campaign pays 2 a turn from 6 hosted credits, so it lasts three turns; it is
			// rezzed only for credit economy.
			AddCardStrategyHint("Otto Campaign").OnlyRezIf(mHintRules.IsForCreditEconomy).ProvidesCreditEconomy(2, Timing.StartOfTurn, Uses.HostedCredits, 6, Drawback.None);
			AddCardStrategyHint("Bumi 1.0")
					.IsCompatibleBreakerIf(IsBumiCompatibleBreaker)
					.ChooseCard(ChooseBumiCard)
					.OnlyRezIf(ShouldRezBumi)
					.SelectTriggerOrPassPriority(mHintRules.AlwaysSelectTrigger);
			AddCardStrategyHint("Scatter Field")
					.OnlyInstallIf(mHintRules.TargetServerHasNoIce)
					.CanGainStrength()
					.ChooseResolutionTimeAction(ChooseScatterFieldResolutionAction);
			// Fast advance this turn depends on a check, while fast advance on a later turn is
			// always allowed.
			AddCardStrategyHint("Nanomanagement").CanUseIf(For.FastAdvanceNow, CanUseNanomanagementForFastAdvanceNow).CanUse(For.FastAdvanceLater);
			AddCardStrategyHint("Top-Down Solutions")
					.IsBetterActionThanInstallIf(mHintRules.CorpHasFewerThanTwoClicks)
					.ChooseResolutionTimeAction(ChooseInstallFromHQ);
			AddCardStrategyHint("Mercia B4LL4RD")
					.IsBetterActionThanInstallIf(mHintRules.IsLastClickIceInstallOnSameServer)
					.OnlyRezIf(IsApproachingCriticalServerForAction)
					.ChooseResolutionTimeAction(ChooseInstallFromHQ);
			
			AddCardStrategyHint("AU Co.: The Gold Standard in Clones")
					.ChooseSimple(AuCoChoice)
					.ChooseCard(ChooseAuCoCard);
			AddCardStrategyHint("PT Untaian: Life's Building Blocks").ChooseSimple(PtUntaianChoice).ChooseCard(ChooseCardToAdvance);
			AddCardStrategyHint("Proprionegation").OnlyActivateIf(ShouldActivateProprionegation);
			// Sericulture Expansion is scored only just before the Corp's end of turn.
			AddCardStrategyHint("Sericulture Expansion").CanUse(For.OverAdvance).OnlyScoreIf(mHintRules.IsCorpPreEndOfTurn)
					.SelectTriggerOrPassPriority(SericultureExpansionTriggerPriority)
					.ChooseCard(ChooseCardToAdvance);
			// Byte! triggers only while R&D has cards.
			AddCardStrategyHint("Byte!").IsObsoleteIf(IsByteObsolete)
					.SelectTriggerOrPassPriority(mHintRules.TriggerWhenRnDHasCards);
			// Phật Gioan Baotixita is rezzed only while its server is being run.
			AddCardStrategyHint("Phật Gioan Baotixita").OnlyRezIf(mHintRules.IsThisCardServerBeingRun).SelectTriggerOrPassPriority(mHintRules.AlwaysSelectTrigger)
					.ChooseNumeric(mHintRules.ChooseMaximum);
			AddCardStrategyHint("Empiricist").ChooseSimple(mHintRules.ChooseByHqHandSize)
					.ChooseCards(ChooseEmpiricistCards);
			AddCardStrategyHint("Mycoweb")
					.ChooseResolutionTimeAction(ChooseMycowebResolutionAction)
					.ChooseSubroutineToResolve(mHintRules.ChooseSubroutineToResolve);
			// Peer Review loses to an install when the identity is The Cardiff-Kapoor Contingency
			// and some ice has strength of at least 5 (counted as at least 1) and three or more
			// subroutines.
			AddCardStrategyHint("Peer Review").IsBetterActionThanInstallIf(
					(apac)=>!(
									apac.GameState.CorpId.Info.Title == "The Cardiff-Kapoor Contingency" &&
											apac.GameState.GetInstalledCorpCards().Where(c => c.IsIce).Any(a=>Math.Max(a.GetFinalStrength(), 1)>=5 && a.GetFinalSubroutineTextList().Count>=3)
							)
			);
			// Anthill Excavation Contract pays 4 from 8 hosted credits, so it lasts two turns, and
			// it is only rezzed for credit economy.
			AddCardStrategyHint("Anthill Excavation Contract").OnlyRezIf(mHintRules.IsForCreditEconomy).ProvidesCreditEconomy(
					4, Timing.StartOfTurn, Uses.HostedCredits, 8, Drawback.None);
			// Syailendra's advancement is capped at two, and its simple choice depends on the Corp
			// having no clicks left.
			AddCardStrategyHint("Syailendra").LimitAdvancementTo(mHintRules.ReturnTwo)
					.ChooseSimple(mHintRules.ChooseWhenNoCorpClicks)
					.SelectTriggerOrPassPriority(SyailendraTriggerPriority)
					.ChooseCard(ChooseSyailendraCard);
			// Like Phật Gioan Baotixita, Flyswatter is rezzed only while its own server is being
			// run.
			AddCardStrategyHint("Flyswatter").OnlyRezIf(mHintRules.IsThisCardServerBeingRun);
		}

		/// <summary>
		/// Chance that a run on Archives gets through to breach HQ instead: certain when a run on
		/// Archives is possible with the cached protection, none otherwise.
		/// </summary>
		private double MaintenanceAccessBackdoorChance(CardSpecificHintData data) {
			// The test runs against Archives, even though the chance is used for breaching HQ.
			return IsCachedRunPossibleForServer(data.GameState, data.GameState.Archives) ? 1.0 : 0.0;
		}

		/// <summary>
		/// True with at least 4 memory, or with an installed icebreaker whose value passes with the
		/// run (one hosted on another card).
		/// </summary>
		private bool Has4MUOrTransientValueIcebreakers(TargetCardHintData data) {
			// A hosted icebreaker satisfies the test whatever the memory, so 3 memory with no
			// hosted breaker gives false, while 3 memory with one hosted breaker gives true.
			return data.GameState.GetTotalMemory() >= 4 || data.GameState.InstalledIcebreakers().Any(c => c.HostParent != null);
		}
	}
}
