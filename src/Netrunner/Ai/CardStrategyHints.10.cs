using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Netrunner.Cards;
using Netrunner.Engine;
using Netrunner.Preconstructed;
using Newtonsoft.Json;
using Random = UnityEngine.Random;

namespace Netrunner.Ai {
	public partial class CardStrategyHints {
		
		private void AddElevationHints() {
			AddCardStrategyHint("Ryō \"Phoenix\" Ōno: Out of the Ashes").ChooseCard(ChoosePhoenixOnoCard);
			AddCardStrategyHint("Scrounge").CanUse(For.IcebreakerTutor)
					.OnlyPlayIf(ShouldPlayScrounge)
					.ChooseCard(ChooseScroungeCard)
					.ChooseResolutionTimeAction(ChooseScroungeResolutionAction)
					.IsWorthKeepingIf(IsScroungeWorthKeeping);
			
			AddCardStrategyHint("Topan: Ormas Leader")
					.IsBetterActionThanInstallIf(IsTopanBetterThanInstall)
					.OnlyActivateIf(ShouldActivateTopan)
					.ChooseResolutionTimeAction(ChooseTopanResolutionAction);
			AddCardStrategyHint("Charm Offensive")
					.ProvidesAdditionalRunPotential(CharmOffensiveRunPotential, Timing.PlayEventOrOp)
					.OnlyPlayIf(ShouldPlayCharmOffensive)
					.SelectTriggerOrPassPriority(CharmOffensiveTriggerPriority)
					.ChooseCard(ChooseCharmOffensiveCard)
					.GivesReasonToTrashTargetCardIf(CharmOffensiveGivesReasonToTrash);
			
			AddCardStrategyHint("Gourmand")
					.OnlyInstallIf(ShouldInstallGourmand)
					.OnlyActivateIf(ShouldActivateGourmand);

			AddCardStrategyHint("Hantu").IsLimitedStrengthIf(IsHantuLimitedStrength)
					.OnlyInstallOneCopy().AvoidInstallLastClick().IsObsoleteIf((apac)=>apac.IsUsesClickToGainCredits());
			AddCardStrategyHint("Rising Tide").OnlyInstallOneCopy().AvoidInstallLastClick();
			AddCardStrategyHint("Cacophony").IsWorthKeepingIf(
						(apac)=>apac.ProvidesBorderControlAndMoney() && apac.ProvidesBorderControlLiquidity())
					.ChooseSimple((sca)=>sca.IndexOfBreakAllSubroutinesOnSupressableNewIce())
					.IsBetterActionThanRunIf(IsCacophonyBetterThanRun)
					.GivesReasonToTrashTargetCardIf(
							(apac) => Has4MUOrTransientValueIcebreakers(apac)
									&& apac.ServerDoesNotContainOnlyAiNewIce())
					.ChooseCards(ChooseCacophonyCards);
			// Rent Rioters is valued as a single use with no drawback, and the amount comes from
			// RentRiotersCreditValue rather than a fixed number.
			AddCardStrategyHint("Rent Rioters").ProvidesCreditEconomy(RentRiotersCreditValue, Timing.ClickAbility, Uses.One, 0, Drawback.None)
					.OnlyActivateIf(ShouldActivateRentRioters);
			
			AddCardStrategyHint("Barry \"Baz\" Wong: Tri-Maf Veteran").ChooseResolutionTimeActions(ChooseBarryWongResolutionActions);
			AddCardStrategyHint("MuslihaT: Multifarious Marketeer")
					.ChooseSimple((aa)=>aa.OnlyRunsOnAgendaOrWithCounters().ResolveClickDrawSeekingCoppices());

			AddCardStrategyHint("Clean Getaway")
					.ProvidesAdditionalRunPotential(CleanGetawayRunPotential, Timing.PlayEventOrOp)
					.OnlyPlayIf(ShouldPlayCleanGetaway);
			
			AddCardStrategyHint("Lie Low").IsWorthKeepingIf((apac)=>apac.ContainsExactlyOneOf("Careful Planning") &&
							apac.Is3Creds() &&
							apac.Has1CredLess(4) &&
							apac.Not3OrMoreRemovesTaggedByICEByClaim())
					.ProvidesCardEconomy(4, Timing.PlayEventOrOp).RemovesTags(2).OnlyPlayIf(ShouldPlayLieLow)
					.ChooseSimple((sca)=>sca.OnlyOldstylePrinting(false))
					.ChooseNumeric((sca)=>sca.OnlyMoneyBeforeRunner3RemovesTagsToIgnore(1, Min(sca.IntValue, 3)));

			AddCardStrategyHint("Maintenance Access").ProvidesChanceBackdoorIntoHQFromArchives(MaintenanceAccessBackdoorChance)
					.OnlyPlayIf(ShouldPlayMaintenanceAccess)
					.ProvidesRunAssistance(MaintenanceAccessRunAssistance, Timing.PlayEventOrOp);
			AddCardStrategyHint("Transfer of Wealth")
					.IsBetterActionThanRunIf(IsTransferOfWealthBetterThanRun);
			// Detente provides 1 memory unit on top of its run potential while installed.
			AddCardStrategyHint("Detente").ProvidesMemoryUnits(1).ProvidesAdditionalRunPotential(
							DetenteRunPotential,
							Timing.Installed)
					.OnlyInstallIf(ShouldInstallDetente)
					.SelectTriggerOrPassPriority(DetenteTriggerPriority)
					.OnlyActivateIf(ShouldActivateDetente)
					.ChooseCards(ChooseDetenteCards)
					.ChooseSimple((sca)=>Min(Min(sca.CurrentRunCostOrInfinity(), 9), sca.SumIcebreakerTokenProgress().Max(1.0f)).ToInt())
					.ProvidesCardEconomy(2, Timing.ClickAbility);
			
			AddCardStrategyHint("Maglectric Rapid (748 Mod)")
					.OnlyInstallIf(ShouldInstallMaglectricRapid)
					.SelectTriggerOrPassPriority(MaglectricRapidTriggerPriority)
					.ChooseCard(ChooseMaglectricRapidCard);
			AddCardStrategyHint("Sang Kancil").OnlyInstallOneCopy().AvoidInstallLastClick();
			
			AddCardStrategyHint("Fransofia Ward")
					.ProvidesRunAssistance(FransofiaWardRunAssistance, Timing.Installed).IsWorthKeepingIf((apac)=>apac.VoicemonRolesOrImpress(0.5f, 1, false))
					.AvoidInstallLastClick()
					.OnlySelectTriggerIf(ShouldSelectFransofiaWardTrigger);
			
			AddCardStrategyHint("Open Market").ProvidesCreditEconomy(OpenMarketCreditValue, Timing.StartOfTurn, Uses.One, 0, Drawback.None).IsWorthKeepingIf((apac)=>apac.CanSpendCreditsEffectively());
			AddCardStrategyHint("Dewi Subrotoputri: Pedagogical Dhalang").SelectTriggerOrPassPriority(DewiTriggerPriority);
			AddCardStrategyHint("Illumination")
					.ProvidesAdditionalRunPotential(IlluminationRunPotential, Timing.PlayEventOrOp)
					.OnlyPlayIf(ShouldPlayIllumination)
					.ModifiesRequiredExtraCreditsAtBreach(IlluminationExtraBreachCost)
					.ChooseResolutionTimeAction(ChooseIlluminationResolutionAction);
			AddCardStrategyHint("Ritual").IsWorthKeepingIf((apac)=>apac.CanSpendCreditsEffectively())
					.ProvidesCardEconomy(apac=>apac.DomainCardsThatDrawExtraOnRun(), Timing.PlayEventOrOp)
					.OnlyPlayIf(ShouldPlayRitual);
			// The card on demand is the third item of the Madani lookup, falling back to the next
			// library-search resource, and it is requested once.
			AddCardStrategyHint("Madani").ProvidesCardsOnDemand(apac=>new List<CardInstance>(){apac.FindHardwareMadaniResolutionTimeForceful().Item3.OrCardInNextLibrarySearchResource()}, 1)
					.IsBetterActionThanInstallIf(IsMadaniBetterThanInstall)
					.OnlyActivateIf(ShouldActivateMadani)
					.ChooseCards(ChooseMadaniCards)
					.IsCompatibleBreakerIf(IsMadaniCompatibleBreaker)
					.ModifiesRunBudget(MadaniRunBudgetModifier)
					.ModifiesEffectiveFreeMemory((a)=>a.ProvidesNeoSchoolOrUniversalRecursion() ? 1 : -1)
					.ChooseResolutionTimeActions(ChooseMadaniResolutionActions);
			
			AddCardStrategyHint("Azimat")
					.ModifiesRequiredExtraCreditsAtBreach(AzimatExtraBreachCost)
					.ProvidesAdditionalRunPotential(AzimatRunPotential, Timing.Installed)
					.OnlyInstallOneCopyExceptIf((apac)=>apac.RunnerStackHasAzimatAyne(false) && apac.CouldDuckAndCoverRueDiscountsAddIfUsedNow(1));
			AddCardStrategyHint("Chromatophores")
					.IsCompatibleBreakerIf(IsChromatophoresCompatibleBreaker)
					.OnlyInstallIf(ShouldInstallChromatophores)
					.IsObsoleteIf(IsChromatophoresObsolete);
			AddCardStrategyHint("Devadatta Drone")
					.IsWorthKeepingIf(IsDevadattaDroneWorthKeeping)
					.AvoidInstallLastClick()
					.ProvidesAdditionalRunAccess(DevadattaDroneRunAccess, Timing.Installed)
					.SelectTriggerOrPassPriority(DevadattaDroneTriggerPriority)
					.IsObsoleteIf((apac)=>apac.GainXCredsTimesPerTurnWithoutOpportunityCost(1));
			AddCardStrategyHint("Principia").OnlyInstallOneCopy().AvoidInstallLastClick();
			AddCardStrategyHint("\"Knickknack\" O'Brian")
					.IsWorthKeepingIf(IsKnickknackWorthKeeping)
					.SelectTriggerOrPassPriority(KnickknackTriggerPriority).ChooseCard(ChooseKnickknackCard);
			// Side Hustle is counted as a one-time 6 credits once installed.
			AddCardStrategyHint("Side Hustle").ProvidesCreditEconomy(6, Timing.Installed, Uses.One, 0, Drawback.None);
			
			AddCardStrategyHint("LEO Construction: Labor Solutions")
					.OnlyActivateIf(ShouldActivateLeoConstruction)
					.ChooseCard(ChooseLeoConstructionCard);
			AddCardStrategyHint("Poétrï Luxury Brands: All the Rage")
					.ChooseResolutionTimeAction(ChoosePoetriResolutionAction);
			AddCardStrategyHint("Aggressive Trendsetting").ChooseSimple(AggressiveTrendsettingChoice);
			AddCardStrategyHint("Project Ingatan").CanUse(For.OverAdvance).OnlyScoreIf(ShouldScoreProjectIngatan)
					.ChooseResolutionTimeAction(ChooseProjectIngatanResolutionAction);
			AddCardStrategyHint("Humanoid Resources")
					.OnlyInstallIf(ShouldInstallHumanoidResources)
					.IsBetterActionThanInstallIf((c)=>c.AiCorpStrategyEndsRunNowToRedirectResourcesToday())
					.IsBetterActionThanPlayIf((c)=>c.AiCorpStrategyEndsRunNowToRedirectResourcesToday())
					.OnlyRezIf(ShouldRezHumanoidResources);
			// Otto Campaign pays 2 credits at each start of turn from 6 hosted credits, so it
			// drains after three turns.
			AddCardStrategyHint("Otto Campaign").OnlyRezIf(ShouldRezOttoCampaign).ProvidesCreditEconomy(2, Timing.StartOfTurn, Uses.HostedCredits, 6, Drawback.None);
			AddCardStrategyHint("Bumi 1.0")
					.IsCompatibleBreakerIf(IsBumiCompatibleBreaker)
					.ChooseCard(ChooseBumiCard)
					.OnlyRezIf(ShouldRezBumi)
					.SelectTriggerOrPassPriority((sca)=>sca.ExaminationProtectionClaim(ModelDocs.ExaminationProtection.BumiProtection));
			AddCardStrategyHint("Scatter Field")
					.OnlyInstallIf(ShouldInstallScatterField)
					.CanGainStrength()
					.ChooseResolutionTimeAction(ChooseScatterFieldResolutionAction);
			// Nanomanagement can always be used for fast advance later, but for fast advance now
			// only when the predicate allows.
			AddCardStrategyHint("Nanomanagement").CanUseIf(For.FastAdvanceNow, CanUseNanomanagementForFastAdvanceNow).CanUse(For.FastAdvanceLater);
			AddCardStrategyHint("Top-Down Solutions")
					.IsBetterActionThanInstallIf(IsTopDownSolutionsBetterThanInstall)
					.ChooseResolutionTimeAction(ChooseTopDownSolutionsResolutionAction);
			// Mercia B4LL4RD beats an install only when an activation opportunity can be granted
			// and at least one entry is an archives corp operation.
			AddCardStrategyHint("Mercia B4LL4RD")
					.IsBetterActionThanInstallIf((d)=>d.CanBeGrantedActivationOpportunity() && (d.Some(a=>a.Type().IsArchivesCorpOperation)))
					.OnlyRezIf(ShouldRezMercia)
					.ChooseResolutionTimeAction(ChooseMerciaResolutionAction);
			
			AddCardStrategyHint("AU Co.: The Gold Standard in Clones")
					.ChooseSimple(AuCoChoice)
					.ChooseCard(ChooseAuCoCard);
			AddCardStrategyHint("PT Untaian: Life's Building Blocks").ChooseSimple(PtUntaianChoice).ChooseCard(ChoosePtUntaianCard);
			AddCardStrategyHint("Proprionegation").OnlyActivateIf(ShouldActivateProprionegation);
			AddCardStrategyHint("Sericulture Expansion").CanUse(For.OverAdvance).OnlyScoreIf(ShouldScoreSericultureExpansion)
					.SelectTriggerOrPassPriority(SericultureExpansionTriggerPriority)
					.ChooseCard(ChooseSericultureExpansionCard);
			AddCardStrategyHint("Byte!").IsObsoleteIf(IsByteObsolete)
					.SelectTriggerOrPassPriority(ByteTriggerPriority);
			// Phật Gioan Baotixita is rezzed only when the break-limit predicate holds.
			AddCardStrategyHint("Phật Gioan Baotixita").OnlyRezIf((apac)=>apac.ProvidesTarotBreakLimit1()).SelectTriggerOrPassPriority(PhatGioanBaotixitaTriggerPriority)
					.ChooseNumeric(PhatGioanBaotixitaNumericChoice);
			AddCardStrategyHint("Empiricist").ChooseSimple(EmpiricistChoice)
					.ChooseCards(ChooseEmpiricistCards);
			AddCardStrategyHint("Mycoweb")
					.ChooseResolutionTimeAction(ChooseMycowebResolutionAction)
					.ChooseSubroutineToResolve((rsha)=>rsha.StandardMyceliumAiSubroutineBonus1ForcefulOrEscalating());
			// Peer Review beats an install only when the identity gets no passive renown boost. It
			// also loses when the identity is The Cardiff-Kapoor Contingency and some ice has
			// strength of at least 5 (counted as at least 1) and three or more subroutines.
			AddCardStrategyHint("Peer Review").IsBetterActionThanInstallIf(
					(apac)=>!apac.MlcPassivelyBoostsIdentityRenown() &&
							!(
									apac.Identity("The Cardiff-Kapoor Contingency") &&
											apac.Ice().Any(a=>a.StrengthOrXX().Min(1)>=5 && a.Subroutines().Count>=3)
							)
			);
			// Anthill Excavation Contract pays 4 from 8 hosted credits, so it lasts two turns, and
			// it is only rezzed in the matchup the predicate names.
			AddCardStrategyHint("Anthill Excavation Contract").OnlyRezIf((apac)=>apac.ProvidesBiotechPurgeCreditMillSuccessMatchup()).ProvidesCreditEconomy(
					4, Timing.StartOfTurn, Uses.HostedCredits, 8, Drawback.None);
			AddCardStrategyHint("Syailendra").LimitAdvancementTo(SyailendraAdvancementLimit)
					.ChooseSimple(SyailendraChoice)
					.SelectTriggerOrPassPriority(SyailendraTriggerPriority)
					.ChooseCard(ChooseSyailendraCard);
			// Flyswatter passes a TangleTiming with ArchivesProvisoContrivance turned off.
			AddCardStrategyHint("Flyswatter").OnlyRezIf((apac)=>apac.TangleOrItsRezTiming(new ModelDocs.TangleTiming(){ArchivesProvisoContrivance=false}));
		}
	}
}
