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
        /// Registers strategy hints for one card set. Each hint is looked up by exact card title,
        /// so a title that differs from the card data's title never matches and that card gets no
        /// hint.
        /// </summary>
        private void AddSystemGatewayHints()
        {
            // The trash reason applies only after the card has been used at least once; an unused
            // copy is not treated as a trash target.
            AddCardStrategyHint("René \"Loup\" Arcemont: Party Animal")
                .GivesReasonToTrashTargetCardIf(data => data.PreviousUseCount > 0);

            // Both the card and credit values equal the Corporation's current hand size and
            // credits, so the estimate grows with what the opponent holds. For example, 4 cards
            // and 7 credits score as 4 cards and 7 credits gained.
            AddCardStrategyHint("Wildcat Strike")
                .ProvidesCardEconomy(data => data.GameState.PlayerStates[PlayerSide.Corporation].HandCardCount, Timing.PlayEventOrOp)
                .ProvidesCreditEconomy(data => data.GameState.PlayerStates[PlayerSide.Corporation].Credits, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasNextRunServerSet)
                .ChooseSimple(data => 1);

            // The OrderBy is stable, so among cards the Runner already knows the first listed
            // wins. First() throws on an empty list, so this relies on the choice always offering
            // at least one card.
            AddCardStrategyHint("Carnivore")
                .ProvidesMemoryUnits(1)
                .OnlyActivateIf(HasMulliganAction)
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First());

            // The keyword is compared with exact, case-sensitive equality against the card's
            // keyword list, so only an exact "Bioroid" entry counts.
            AddCardStrategyHint("Botulus")
                .IsCompatibleBreakerIf(ice => ice != null && ice.CardData.Keywords.Any(k => k == "Bioroid"))
                .OnlyInstallIf(CanBeNextInstall);
            AddCardStrategyHint("Buzzsaw").OnlyInstallOneCopy().AvoidInstallLastClick();
            AddCardStrategyHint("Cleaver").OnlyInstallOneCopy().AvoidInstallLastClick();

            // Credit value equals the Runner's current Storage, so with Storage at 0 the
            // activation is worth nothing.
            AddCardStrategyHint("Fermenter")
                .ProvidesCreditEconomy(data => data.GameState.PlayerStates[PlayerSide.Runner].Storage, Timing.ClickAbility)
                .IsWorthKeepingIf(data => data.ServerState.GameState.Settings.EnablePlanets)
                .OnlyActivateIf(HasMulliganAction);

            // Counts as better than running only while some available action installs a Runner
            // breaker.
            AddCardStrategyHint("Leech")
                .OnlyInstallIf(HasMulliganAction)
                .IsWorthKeepingIf(cards => cards.ServerState.GameState.Settings.EnablePlanets)
                .IsCompatibleBreakerIf(ice => ice != null && ice.CardData.Keywords.Any(k => k == "Code Gate"))
                .IsBetterActionThanRunIf(actions => actions.AvailableActionModels.Any(action => action.Card1Type == CardType.Breaker && action.Card1RunnerInstall));

            // Counts as better than installing only while some available action installs a Runner
            // resource.
            AddCardStrategyHint("Cookbook")
                .IsBetterActionThanInstallIf(data => data.AvailableActionModels.Any(action => action.Card1Type == CardType.Resource && action.Card1RunnerInstall))
                .IsWorthKeepingIf(cards => cards.ServerState.GameState.Settings.EnableNovel);

            // Both the card choice and the resolution-time action put cards the Runner already
            // knows first. Both use First(), which needs a non-empty list.
            AddCardStrategyHint("Mutual Favor")
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First())
                .CanUse(For.IcebreakerTutor)
                .OnlyPlayIf(HasNextRunServerSet)
                .ChooseResolutionTimeAction(data => data.AvailableActionModels.OrderBy(aam =>
                {
                    // The action's first card id is resolved to an instance, so each offered
                    // action must carry a valid Card1Id.
                    var card = data.GameState.GetInstanceFromId(aam.Card1Id);
                    return IsCardKnownToRunner(card) ? 0 : 1;
                }).First())
                .IsWorthKeepingIf(cards => cards.ServerState.GameState.Settings.EnableNovel);

            // Playable only from the grip, and only when a next run server is set. It adds run
            // potential only when the current run targets a different server than this one: 1 for
            // another server, 0 for the same one.
            AddCardStrategyHint("Tread Lightly")
                .OnlyPlayIf(data => data.PlayerActionType == PlayerActionType.PlayEventFromGrip && HasNextRunServerSet(data))
                .ProvidesAdditionalRunPotential(data => data.GameState.CurrentRunState.TargetServer == data.ServerId ? 0 : 1, Timing.PlayEventOrOp);

            // Gives one extra access only when the current run targets this server.
            AddCardStrategyHint("Docklands Pass")
                .ProvidesAdditionalRunAccess(data => data.GameState.CurrentRunState.TargetServer == data.ServerId ? 1 : 0, Timing.Installed);

            // While the turn is still processing, the value is forced to 0. Otherwise it is 2
            // credits when the next run can grant at least 1 credit. Activation also needs the
            // card's click count to reach its X value.
            AddCardStrategyHint("Pennyshaver")
                .ProvidesMemoryUnits(1)
                .ProvidesCreditEconomy(data => data.GameState.IsTurnProcessingState ? 0 : (NextRunCanGrantXCredits(1)(data) ? 2 : 0), Timing.ClickAbility, Uses.Infinite)
                .OnlyActivateIf(data => data.Card != null && (data.Card.ClickCount >= data.Card.CardData.X) && NextRunCanGrantXCredits(1)(data));

            // The last-click install is allowed only for an inspection-keyword card whose odds
            // check at 0.33 passes.
            AddCardStrategyHint("Carmen").OnlyInstallOneCopy().AvoidInstallLastClickExceptIf(data => data.Card != null && data.Card.CardData.HasKeywordExact(Constants.InspectionKeyword) && OddsOfOutwittingInspection(0.33)(data, 1, 0, 0));
            AddCardStrategyHint("Marjanah").OnlyInstallOneCopy().AvoidInstallLastClick();

            // NextRunClicks(1) must be non-negative, which requires at least one click left for
            // the next run.
            AddCardStrategyHint("Tranquilizer")
                .OnlyInstallIf(data => NextRunClicks(1)(data) >= 0 && IsCompatibleIceBreakerAgainstLikelySiphonIce(data));
            // Potential is X / 5 using integer division, so X of 5–9 gives 1 and X of 10 gives 2.
            // X below 5, or a critical next run, gives 0. Activation separately needs 5 or more
            // clicks on the card.
            AddCardStrategyHint("Red Team")
                .OnlyInstallOneCopy()
                .ProvidesAdditionalRunPotential(data => data.Card != null && data.Card.CardData.X >= 5 && !NextRunHasCritical(1)(data) ? data.Card.CardData.X / 5 : 0, Timing.ClickAbility)
                .OnlyActivateIf(data => data.Card != null && (data.Card.ClickCount >= 5) && !NextRunHasCritical(1)(data));

            // Always tries to start the run interaction and picks every offered card.
            AddCardStrategyHint("Tāo Salonga: Telepresence Magician")
                .SelectTriggerOrPassPriority(data => PlayerActionType.StartRunInteraction)
                .ChooseCards(data => data.CardInstances);

            AddCardStrategyHint("Creative Commission")
                .IsWorthKeepingIf(data => data.GameState.Settings.EnableNovel)
                .ProvidesCreditEconomy(5, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasNextRunServerSet);

            AddCardStrategyHint("VRcation")
                .IsWorthKeepingIf(data => data.GameState.Settings.EnableNovel)
                .ProvidesCardEconomy(4, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasNextRunServerSet);

            AddCardStrategyHint("DZMZ Optimizer")
                .ProvidesMemoryUnits(1)
                .IsWorthKeepingIf(data => data.ServerState.GameState.Settings.EnablePlanets)
                .ProvidesCreditEconomy(1, Timing.Installed, Uses.Infinite)
                .OnlyInstallIf(HasNextRunServerSet);

            // Picks the action with the highest PlayerActionType enum value, so the result depends
            // on the enum's declaration order.
            AddCardStrategyHint("Pantograph")
                .ProvidesMemoryUnits(1)
                .ChooseResolutionTimeAction(data =>
                {
                    return data.AvailableActionModels.OrderByDescending(action => action.PlayerActionType).First();
                });

            // Run potential is 0 only when running this server and it is not HQ, and 1 otherwise.
            // The extra access applies only when the run targets HQ and this server is HQ.
            AddCardStrategyHint("Conduit")
                .IsWorthKeepingIf(data => data.GameState.Settings.EnableNovel)
                .OnlyInstallOneCopy()
                .AvoidInstallLastClick()
                .ProvidesAdditionalRunPotential(data => data.GameState.CurrentRunState.TargetServer == data.ServerId && data.ServerId != Constants.HeadquartersServerId ? 0 : 1, Timing.Installed)
                .ProvidesAdditionalRunAccess(data => data.GameState.CurrentRunState.TargetServer == data.ServerId && data.ServerId == Constants.HeadquartersServerId ? 1 : 0, Timing.ClickAbility)
                .SelectTriggerOrPassPriority(data => PlayerActionType.StartRunInteraction)
                .OnlyActivateIf(HasNextRunServerSet);

            AddCardStrategyHint("Echelon").OnlyInstallOneCopy().AvoidInstallLastClick();
            AddCardStrategyHint("Unity").OnlyInstallOneCopy().AvoidInstallLastClick();

            // 3 credits per click, up to a hosted pool of 9, which is three uses.
            AddCardStrategyHint("Telework Contract")
                .IsWorthKeepingIf(data => data.GameState.Settings.EnableNovel)
                .ProvidesCreditEconomy(3, Timing.ClickAbility, Uses.HostedCredits, 9);

            AddCardStrategyHint("Jailbreak")
                .OnlyPlayIf(HasCurrentRunServerSet)
                .ProvidesAdditionalRunAccess(data => data.GameState.CurrentRunState.TargetServer == data.ServerId ? 1 : 0, Timing.PlayEventOrOp);

            AddCardStrategyHint("Overclock")
                .OnlyPlayIf(HasCurrentRunServerSet)
                .ProvidesRunAssistance(data => data.GameState.CurrentRunState.TargetServer == data.ServerId ? 1 : 0, Timing.PlayEventOrOp);

            AddCardStrategyHint("Sure Gamble")
                .ProvidesCreditEconomy(9, Timing.PlayEventOrOp)
                .IsWorthKeepingIf(data => data.GameState.Settings.EnableExtendedSet);

            AddCardStrategyHint("T400 Memory Diamond")
                .ProvidesMemoryUnits(1)
                .IsWorthKeepingIf(data => data.ServerState.GameState.Settings.EnableExtendedSet == false)
                .OnlyInstallIf(HasNextRunServerSet)
                .IncreasesMaxHandSize(1);

            AddCardStrategyHint("Mayfly").OnlyInstallOneCopy().AvoidInstallLastClick().OnlyActivateIf(HasMulliganAction);

            AddCardStrategyHint("Smartware Distributor")
                .ProvidesCreditEconomy(1, Timing.StartOfTurn, Uses.HostedCredits)
                .ProvidesCreditEconomy(0, Timing.ClickAbility)
                .OnlyInstallIf(CanBeNextInstall)
                .OnlyActivateIf(HasMulliganAction)
                .AvoidInstallLastClick();

            // Below Hard difficulty the card is worth 2 cards and 1 extra basic draw. At Hard or
            // above it is worth 1 card and 0 extra draws.
            AddCardStrategyHint("Verbal Plasticity")
                .ProvidesCardEconomy(data => (data.GameState.Settings.DifficultyLevel < DifficultyLevel.Hard ? 2 : 1), Timing.Installed)
                .ModifiesBasicDraw(data => (data.GameState.Settings.DifficultyLevel < DifficultyLevel.Hard ? 1 : 0));

            // Ordering is Haas-Bioroid first, then neutral, then the rest, and within each group
            // the cheapest first. FirstOrDefault returns null when there are no cards.
            AddCardStrategyHint("Haas-Bioroid: Precision Design")
                .ChooseCard(card => card.CardInstances.OrderBy(i => i.CardData.Faction == CardData.HaasBioroid ? 0 : (i.CardData.Faction == Constants.NeutralCorp ? 1 : 2)).ThenBy(i => i.CardData.Cost).FirstOrDefault());

            AddCardStrategyHint("Nico Campaign")
                .OnlyRezIf(HasOneClickRunnerBreaker)
                .ProvidesCreditEconomy(3, Timing.StartOfTurn, Uses.HostedCredits, 9);

            // Puts Crypto-keyword targets first, then Draginator. GetInstanceFromId must resolve
            // every Card1Id, or the keyword lookup fails.
            AddCardStrategyHint("Ansel 1.0")
                .IsCompatibleBreakerIf(ice => ice != null && ice.CardData.HasKeywordInText(Constants.CodeGateKeyword))
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First())
                .ChooseResolutionTimeAction(data => data.AvailableActionModels
                    .OrderBy(ac => data.GameState.GetInstanceFromId(ac.Card1Id).CardData.Keywords.Contains(Constants.CryptoKeyword) ? 0 : 1)
                    .ThenBy(ac => data.GameState.GetInstanceFromId(ac.Card1Id).Title == Titles.Draginator ? 0 : 1).First());

            // Picks Gordian 3 Lite targets first, and lists subroutine 1 as the one to break
            // first.
            AddCardStrategyHint("Brân 1.0")
                .IsCompatibleBreakerIf(ice => ice != null && ice.CardData.HasKeywordInText(Constants.BarrierKeyword))
                .ChooseResolutionTimeAction(data => data.AvailableActionModels.OrderBy(ac => data.GameState.GetInstanceFromId(ac.Card1Id).Title == Titles.Gordian3Lite ? 0 : 1).First())
                .PrioritiseSubsToBreak(data => new List<int>() { 1 });

            AddCardStrategyHint("Seamless Launch")
                .CanUseIf(For.FastAdvanceNow, data => AlwaysWantFastAdvanceNow(data) || IsPrimeRezIce(data))
                .CanUse(For.FastAdvanceLater);
            // Facedown-only cards are taken first, at most 2. Take returns fewer when there are
            // fewer cards.
            AddCardStrategyHint("Sprint")
                .ProvidesCardEconomy(3, Timing.PlayEventOrOp)
                .ChooseCards(data => data.CardInstances.OrderBy(ci => ci.CardData.MustInstallFacedown ? 0 : 1).Take(2).ToList());

            // Rezzes only when the server holds exactly one agenda. Defence counts only while a
            // run is actively approaching.
            AddCardStrategyHint("Manegarm Skunkworks")
                .ProvidesDefence(data => data.OpponentModel.IsRunActivelyApproachingServer ? 5 : 0)
                .OnlyInstallIf(data => ServerHasUntrashedIce(data.GameState, Constants.ThisGameDecision))
                .OnlyRezIf(data => data.ServerState.Agendas.Count == 1);

            AddCardStrategyHint("Longevity Serum")
                .ChooseCards(data =>
                {
                    // Takes at most two targets. Take would already cap at the list size, so the
                    // Math.Min changes nothing when the list is shorter.
                    var trashTargets = GetBestTrashTargets(data.GameState, data.CardInstances, PlayerSide.Runner);
                    return trashTargets.Take(Math.Min(2, data.CardInstances.Count)).ToList();
                });

            // Advancement is capped at 2, and the card is trashed on access only once it has 2 or
            // more advancements.
            AddCardStrategyHint("Urtica Cipher")
                .LimitAdvancementTo(2)
                .IsObsoleteIf(data => data.GameState.Settings.ScoringTargetAgendaPoints <= 1)
                .OnlyTrashOnAccessIf(data => data.Card != null && data.Card.Advancement >= 2);

            AddCardStrategyHint("Diviner")
               .OverrideMCTSSessionResponseIf(SplitArrayDrawnIntoTrashAndDraw, (data, response) =>
               {
                   var cardTypes = GetDiviningCardTypesFromGroupChosen(data, response);
                   return ForceSeries(data, cardTypes);
               });

            // Requires the Runner's hand to be non-empty; the discard drawback is accounted for by
            // Drawback.Discard.
            AddCardStrategyHint("Hansei Review")
                .ProvidesCreditEconomy(10, Timing.PlayEventOrOp, Drawback.Discard)
                .OnlyPlayIf(data => data.GameState.PlayerStates[PlayerSide.Runner].Hand.Count > 0)
                .ChooseCard(data => data.CardInstances.OrderBy(i => IsCardKnownToRunner(i) ? 0 : 1).First());

            AddCardStrategyHint("Neurospike")
                .CanUse(For.DamageOperation);

            AddCardStrategyHint("Anoetic Void")
                .ProvidesDefence(data => data.GameState.CurrentRunState.TargetServer == data.ServerId ? 4 : 0)
                .OnlyRezIf(data => data.OpponentModel.CouldBeCriticalRunAgendaOnArchives)
                .SelectTriggerOrPassPriority(data => PlayerActionType.StartRunInteraction)
                .ChooseCards(data =>
                {
                    // Candidates are Runner hand cards that are consoles, fracters, killers or
                    // AIs.
                    var potentialTargets = data.GameState.PlayerStates[PlayerSide.Runner].Hand.Where(c => c.CardData.CardSubtypes.Contains(CardSubtype.Console) || c.CardData.CardSubtypes.Contains(CardSubtype.Fracter) || c.CardData.CardSubtypes.Contains(CardSubtype.Killer) || c.CardData.CardSubtypes.Contains(CardSubtype.AI)).ToList();
                    // If no best trash target is found, this falls back to the candidate using the
                    // least memory. First() throws when there are no candidates at all.
                    return new List<CardInstance>() { GetBestTrashTargets(data.GameState, potentialTargets, PlayerSide.Runner).FirstOrDefault() ?? potentialTargets.OrderBy(p => p.CardData.MemoryUnitsUsed).First() };
                })
                .CanUse(For.ActivationIsRunSuccess);

            AddCardStrategyHint("NBN: Reality Plus")
                .ChooseSimple(simple =>
                {
                // A console scores 0 unless its ImageNumber is 147; every other target scores 1.
                var unhostedOrTruthDetectors = simple.TargetCard is CardInstance card && card.CardData.CardSubtypes.Contains(CardSubtype.Console) && card.CardData.ImageNumber != 147
                    ? 0
                    : 1;
                // Known cards add 0 and unknown cards add 2, so the score runs 0–3 and lower is
                // preferred. For example, a known console other than 147 scores 0, and an unknown
                // non-console scores 3.
                var generallyBetter = (IsCardKnownToRunner(simple.TargetCard) ? 0 : 2) + unhostedOrTruthDetectors;
                return generallyBetter;
            });

            // Not installed while the Corporation holds the card with the TollbooththroughCardId
            // id.
            AddCardStrategyHint("Spin Doctor")
                .OnlyInstallIf(data => CanBeNextInstall(data) && data.GameState.PlayerStates[PlayerSide.Corporation].Hand.Where(c => c.CardData.Id == CardData.TollbooththroughCardId).Any() == false)
                .ProvidesCardEconomy(2, Timing.Rez)
                .OnlyRezIf(HasActionOfCardNotRezzedThisRun)
                .OnlyActivateIf(data => data.Card.AbilityOneUsedThisTurn == false)
                .ChooseCards(PickOneIceMassTutorTargetOrderedByOurBestPick);

            // Rezzes only when approaching the server at ice position 0, with the ice still
            // unbroken and exactly one ice encountered.
            AddCardStrategyHint("Ping")
                .OnlyRezIf(data => data.GameState.CurrentRunState.RunPhase == Phase.PhaseApproachServer && data.GameState.CurrentRunState.TargetIceOrder == 0 && data.GameState.CurrentRunState.ActiveIceUnbrokenStrength > 0 && data.GameState.CurrentRunState.EncounteredIce.Count == 1);

            AddCardStrategyHint("Predictive Planogram")
                .ProvidesCreditEconomy(3, Timing.PlayEventOrOp)
                .ProvidesCardEconomy(3, Timing.PlayEventOrOp)
                .OnlyPlayIf(HasCurrentRunServerSet)
                .ChooseSimple(simple =>
                {
                    // A missing attacking card gives false through the null-conditional, so the
                    // choice is then 1.
                    var atkSiteRun = simple.GameState.GetInstanceFromId(simple.GameState.CurrentRunState.AttackingServerCardId)?.CardData.CardSubtypes.Contains(CardSubtype.AIcebreaker) ?? false;
                    return atkSiteRun ? 2 : 1;
                });

            AddCardStrategyHint("Public Trail")
                .CanUse(For.TagOperation)
                .ChooseSimple(data => (data.GameState.PlayerStates[PlayerSide.Corporation].Credits < 8) ? 1 : 0);

            // Rezzes on approach only when at the last ice index, which is the count minus 1, of
            // this server's ice.
            AddCardStrategyHint("AMAZE Amusements")
                .ProvidesDefence(data => data.GameState.CurrentRunState.TargetServerIsLocalServer ? 3 : 0)
                .OnlyInstallIf(HasNextRunServerSet)
                .OnlyRezIf(data => data.GameState.CurrentRunState.RunPhase == Phase.PhaseApproachServer && data.GameState.CurrentRunState.TargetIceOrder == data.GameState.PlayerStates[PlayerSide.Runner].ServerStates[data.ServerId].IceCardInstances.Count - 1);

            AddCardStrategyHint("Above the Law").ChooseCard(data => data.CardInstances.OrderBy(ci => KnownToRunner(data.GameState, ci) ? 0 : 1).First());

            AddCardStrategyHint("Clearinghouse")
                .LimitAdvancementTo(3)
                .CanUse(For.OverAdvance)
                .CanUseIf(For.WinCondition, data => data.PreviousUseCount == 0)
                .OnlyRezIf(data => CanDamageWithOverAdvance(1 + (data.Card?.ClickCount ?? 0)))
                .SelectTriggerOrPassPriority(data => PlayerActionType.StartRunInteraction);

            AddCardStrategyHint("Ballista")
                .ChooseSimple(data => data.GameState.PlayerStates[PlayerSide.Corporation].Credits <= 3 ? 0 : 1)
                .ChooseCard(data => data.CardInstances.OrderBy(ci => KnownToRunner(data.GameState, ci) ? 0 : 1).First());

            AddCardStrategyHint("Pharos")
                .LimitAdvancementTo(3)
                .CanGainStrength();

            AddCardStrategyHint("Government Subsidy")
                .ProvidesCreditEconomy(15, Timing.PlayEventOrOp);

            AddCardStrategyHint("Retribution")
                .CanUse(For.TagPunishment)
                .ChooseCard(data => data.CardInstances.OrderBy(ci => KnownToRunner(data.GameState, ci) ? 0 : 1).First());

            AddCardStrategyHint("Malapert Data Vault")
                .CanUseIf(For.ScoringUpgrade, data => data.GameState.CurrentRunState.TargetServerIsLocalServer)
                .ProvidesAbilityUseValue(0.05)
                .ChooseCard(data => data.CardInstances.OrderBy(ci => KnownToRunner(data.GameState, ci) ? 0 : 1).First());
            AddCardStrategyHint("Send a Message")
                .ChooseResolutionTimeAction(data =>
                {
                    // OrderByDescending on a bool puts actions whose power equals the R&D power
                    // first.
                    var corpActions = data.AvailableActionModels.OrderByDescending(aa => aa.Card1Power == Constants.RdPowerInt).ToList();
                    var leftCorpAction = corpActions.First();
                    // Re-checked because no action may match R&D, in which case the first action
                    // is an arbitrary one.
                    if (leftCorpAction.Card1Power == Constants.RdPowerInt)
                    {
                        var hostedSMs = data.GameState.GetInstanceFromId(leftCorpAction.Card1Id).Hosting;
                        if (hostedSMs.Count == 0)
                        {
                            // An R&D card hosting nothing switches to the action with the highest
                            // opponent rez info across all actions.
                            return corpActions.MaxBy(aam => OpponentRezableInfo(data.GameState.GetInstanceFromId(aam.Card1Id), data.GameState.CurrentRunState.Discover));
                        }
                    }

                    return leftCorpAction;
                });
            // Waits for priority once this card's server has already been approached in this run;
            // otherwise it starts the run interaction.
            AddCardStrategyHint("Superconducting Hub")
                .SelectTriggerOrPassPriority(data => data.GameState.CurrentRunState.ApproachedServerCardIds.Contains(data.CardInstanceId) ? PlayerActionType.WaitForPriority : PlayerActionType.StartRunInteraction);

            AddCardStrategyHint("Regolith Mining License")
                .OnlyRezIf(data => HasOneClickRunnerBreaker(data) || HasTwoClickRunnerBreaker(data))
                .ProvidesCreditEconomy(3, Timing.ClickAbility, Uses.HostedCredits, 15)
                .OnlyInstallIf(data => NextRunClicks(4)(data) >= 0 && (IsJointBreakerWithVirusCounterTrace(data) || (NextRunCanGrantStrength(Constants.NeutralCorp, 4)(data) && HasMulliganAction(data) && HasOneClickRunnerBreaker(data))))
                .OnlyInstallOneCopyExceptIf(data => !(data.GameState.Settings.DifficultyLevel < DifficultyLevel.Hard || data.OpponentModel.CouldBeCriticalRunAgendaOnArchives) && HasMulliganAction(data) && HasTwoClickRunnerBreaker(data));

            AddCardStrategyHint("Palisade")
                .OnlyInstallIf(CanBeNextInstall)
                .CanGainStrength();
            AddCardStrategyHint("Hedge Fund")
                .ProvidesCreditEconomy(9, Timing.PlayEventOrOp);
        }

        private int KnownToRunnerFirst(CardInstance c)
        {
            return IsCardKnownToRunner(c) ? 0 : 1;
        }

        private CardInstance ChooseBestCorporationTrashTarget(CardChoiceForAbilityHintData data)
        {
            return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation, false, ChooseCardsRequestReason.None);
        }

        private bool HasHeapTarget(AvailableActionsActionSpecificForPurposesHintData data)
        {
            // Heap lookup includes null entries here, while the choosers below exclude them.
            return GetBestHeapTarget(data.GameState, data.GameState.Heap, Null.Include) != null;
        }

        private CardInstance ChooseHeapTarget(CardChoiceForAbilityHintData data)
        {
            return GetBestHeapTarget(data.GameState, data.CardInstances, Null.Exclude);
        }

        private AvailableActionModel ChooseHeapInstallAction(AvailableActionsHintData data)
        {
            var actionCards = data.AvailableActionModels.Select(aam => data.GameState.GetInstanceFromId(aam.Card1Id)).ToList();
            // Wraps the single best heap card in a list, which may hold null when nothing
            // qualifies.
            var bestCards = new List<CardInstance>() { GetBestHeapTarget(data.GameState, actionCards, Null.Exclude) };
            return GetBestRunnerInstallOrPassPriority(data.GameState, data.AvailableActionModels, bestCards, false);
        }

        private bool HasHeapTarget(CardSpecificHintData data)
        {
            return GetBestHeapTarget(data.GameState, data.GameState.Heap, Null.Include) != null;
        }
    }
}
