/*
 * Supplies the small rule functions that card strategy hints evaluate against a hint data
 * snapshot, each returning a yes/no condition, a server weight, a choice index, an action type or
 * a chosen action. Many read only the game state's clicks, counters, zones or turn history. Others
 * share enclosing-class helpers such as the credit-or-card economy preference, the card-draw-need
 * test, the over-draw limits and the server-approach test. One pair works together: the first
 * decides whether a Runner pass during an encounter with a specific ice title should be replayed,
 * and the second replays it under altered random seeds. Small classes after the rules hold a
 * captured card, state or session copy so a predicate can match against it.
 */
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai;

public partial class CardStrategyHints
{
	private sealed partial class HintRules
	{
		/// <summary>
		/// Negated largest final memory cost among hosted cards: hosting programs that cost 1 and 3
		/// gives -3. The count check matters because Max throws on an empty sequence, so a card
		/// hosting nothing returns 0.
		/// </summary>
		internal int NegativeMaxHostedMemoryCost(CardSpecificHintData data)
		{
			if (data.ThisCard.HostChildren.Count >= 1)
			{
				return -data.ThisCard.HostChildren.Max((CardInstance hc) => hc.GetFinalMemoryCost());
			}
			return 0;
		}

		internal bool HasMoreThanSevenMemory(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.GameState.GetTotalMemory() > 7;
		}

		/// <summary>
		/// Weight 0 for any server other than R&amp;D, and also 0 for an installed card with no
		/// power counters. An uninstalled card, or one holding at least one counter, weighs 1
		/// toward R&amp;D.
		/// </summary>
		internal double RnDWeightWithPowerCounters(CardSpecificAvailableActionsServerHintData data)
		{
			if (!(data.Server is RnD) || (data.ThisCard.PowerCounters <= 0 && data.ThisCard.IsInstalled()))
			{
				return 0;
			}
			return 1;
		}

		internal bool HasNoPowerCounters(CardSpecificHintData data)
		{
			return data.ThisCard.PowerCounters < 1;
		}

		internal int ChooseFirstOption(SimpleChoiceForAbilityHintData data)
		{
			return 0;
		}

		internal bool CorpHasNoClicksLeft(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.GameState.GetRemainingClicks(PlayerSide.Corporation) < 1;
		}

		internal bool TargetServerHasIce(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// A null target server makes the lifted comparison null > 0, which is false, so a
			// server-less action counts as having no ice here. TargetServerHasNoIce returns true
			// for that same case.
			return data.AvailableAction.Server?.Ice.Count > 0;
		}

		/// <summary>
		/// True when the Corp has zero or one click remaining.
		/// </summary>
		internal bool CorpHasFewerThanTwoClicks(ActionReplacementHintData data)
		{
			return data.GameState.GetRemainingClicks(PlayerSide.Corporation) < 2;
		}

		internal bool CorpHasFewerThanTwoClicksForReplacement(ActionReplacementHintData data)
		{
			return data.GameState.GetRemainingClicks(PlayerSide.Corporation) < 2;
		}

		/// <summary>
		/// The click count is consulted only in the Corp action-phase timing window. In any other
		/// turn state the result is false.
		/// </summary>
		internal bool CorpHasThreeClicksInActionPhase(AvailableActionsActionSpecificForPurposesHintData data)
		{
			if (data.GameState.TurnState == TurnState.CorpActionPhaseTimingWindow)
			{
				return data.GameState.GetRemainingClicks(PlayerSide.Corporation) >= 3;
			}
			return false;
		}

		internal bool IsForCreditEconomy(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.CreditEconomyAction);
		}

		internal bool IsThisCardServerBeingRun(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ThisCard.Server == data.GameState.CurrentServer;
		}

		internal PlayerActionType AlwaysSelectTrigger(CardSpecificAvailableActionsHintData data)
		{
			return PlayerActionType.SelectTrigger;
		}

		/// <summary>
		/// An action with no server is treated as targeting a server without ice.
		/// </summary>
		internal bool TargetServerHasNoIce(AvailableActionsActionSpecificForPurposesHintData data)
		{
			if (data.AvailableAction.Server != null)
			{
				return data.AvailableAction.Server.Ice.Count < 1;
			}
			return true;
		}

		internal bool CorpPrefersCardEconomy(ActionReplacementHintData data)
		{
			return GetPreferenceCreditOrCardEconomy(data.GameState, PlayerSide.Corporation, 2, 1, 0, 0) == For.CardEconomy;
		}

		/// <summary>
		/// Applies only when the replaced action's first card is ICE and the Corp has exactly one
		/// click left. It then compares the old and new actions' servers with ==.
		/// </summary>
		internal bool IsLastClickIceInstallOnSameServer(ActionReplacementHintData data)
		{
			if (data.OldAction.Card1.Info.Type == CardType.ICE && data.GameState.GetRemainingClicks(PlayerSide.Corporation) == 1)
			{
				return data.OldAction.Server == data.NewAction.Server;
			}
			return false;
		}

		/// <summary>
		/// Returns 1 once HQ holds at least the Corp hand size minus one: with hand size 5, four or
		/// more cards give 1 and three or fewer give 0.
		/// </summary>
		internal int ChooseByHqHandSize(SimpleChoiceForAbilityHintData data)
		{
			if (data.GameState.HQ.Hand.Count >= data.GameState.GetHandSize(PlayerSide.Corporation) - 1)
			{
				return 1;
			}
			return 0;
		}

		internal bool CorpHasNoClicksForAction(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.GameState.GetRemainingClicks(PlayerSide.Corporation) < 1;
		}

		internal PlayerActionType SelectTriggerForAbility(CardSpecificAvailableActionsHintData data)
		{
			return PlayerActionType.SelectTrigger;
		}

		internal bool IsCorpPreEndOfTurn(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.GameState.TurnState == TurnState.CorpPreEndOfTurnWindow;
		}

		internal PlayerActionType SelectTriggerOnUse(CardSpecificAvailableActionsHintData data)
		{
			return PlayerActionType.SelectTrigger;
		}

		internal int ChooseMaximum(NumericChoiceForAbilityHintData data)
		{
			return data.Maximum;
		}

		internal (CardInstance, int) ChooseSubroutineToResolve(ResolveSubroutinesHintData data)
		{
			// The two lists are filled in step, so an index returned by the selector for a text
			// maps straight back to its (ice, index) pair.
			List<string> subroutineTexts = new List<string>();
			List<(CardInstance, int)> subroutines = new List<(CardInstance, int)>();
			foreach (var (ice, index) in data.Subroutines)
			{
				// Entries with a null ice, or an index outside that ice's final subroutine text
				// list, are dropped so the selector only sees texts that exist.
				List<string> finalSubroutineTextList = ice?.GetFinalSubroutineTextList();
				if (finalSubroutineTextList != null && index >= 0 && index < finalSubroutineTextList.Count)
				{
					subroutineTexts.Add(finalSubroutineTextList[index]);
					subroutines.Add((ice, index));
				}
			}
			// With no valid subroutine the sentinel (null, -1) is returned.
			if (subroutineTexts.Count == 0)
			{
				return (null, -1);
			}
			// The certainty-aware path runs only when the ice being encountered is the card that
			// invoked the ability.
			if (data.GameState.GetEncounteredIce() == data.AbilityInvocationData.SourceCard)
			{
				int bestIndex = -1;
				StrategySubroutineSelector.EtrCertainty certainty = StrategySubroutineSelector.EtrCertainty.Definite;
				// Certainty drops from Definite to None when an upcoming unbroken subroutine
				// carries this text and another code gate is judged to hold a definite subroutine
				// of that kind.
				if (IsUpcomingUnbrokenSubroutine(data.GameState, "resolve 1 subroutine on") && IsDefiniteEtrSubroutineOnOtherIce(data.GameState, data.AbilityInvocationData.SourceCard, Subtype.CodeGate))
				{
					certainty = StrategySubroutineSelector.EtrCertainty.None;
				}
				bestIndex = StrategySubroutineSelector.ChooseBestSubroutineIndex(data.GameState, subroutineTexts, certainty, preferAvailable: true);
				// A negative index means the selector found no match; control falls through to the
				// general selection below.
				if (bestIndex >= 0)
				{
					return subroutines[bestIndex];
				}
			}
			// Fallback pick with Undefined certainty and preferAvailable off. Its result indexes
			// the list directly.
			return subroutines[StrategySubroutineSelector.ChooseBestSubroutineIndex(data.GameState, subroutineTexts, StrategySubroutineSelector.EtrCertainty.Undefined, preferAvailable: false)];
		}

		internal bool IsBestConcealReplacement(ActionReplacementHintData data)
		{
			// Applies only when the old action has no server or a remote one and its first card is
			// not ICE. It asks whether the best card to conceal, chosen from HQ without the new
			// action's first card, is the new action's second card.
			if (data.OldAction.Server == null || data.OldAction.Server is RemoteServer)
			{
				if (data.OldAction.Card1.Info.Type != CardType.ICE)
				{
					return GetBestCardToConceal(data.GameState.HQ.Hand.Where((CardInstance c) => c != data.NewAction.Card1).ToList()) == data.NewAction.Card2;
				}
				return false;
			}
			return false;
		}

		internal bool IsForCreditEconomyAction(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.CreditEconomyAction);
		}

		internal int ReturnThree(CardSpecificHintData data)
		{
			return 3;
		}

		internal bool IsThisCardServerCurrent(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ThisCard.Server == data.GameState.CurrentServer;
		}

		internal bool IsFirstAccessTrash(TargetCardHintData data)
		{
			// True only for the card currently being accessed, and only while the turn history has
			// no trash record with reason Access.
			if (data.TargetCard == data.GameState.AccessedCard)
			{
				return data.GameState.TurnHistory.None((TrashRecord tr) => tr.Reason == TrashReason.Access);
			}
			return false;
		}

		internal int RunnerCreditEconomyValue(CardSpecificHintData data)
		{
			// Returns 4 only when the preference helper yields the For member whose underlying
			// value is 0; any other preference gives 0.
			if (GetPreferenceCreditOrCardEconomy(data.GameState, PlayerSide.Runner, 6, 4, 0, 0) != 0)
			{
				return 0;
			}
			return 4;
		}

		internal int RunnerCardEconomyValue(CardSpecificHintData data)
		{
			// Mirrors the credit value above: 6 when the same preference call yields CardEconomy,
			// otherwise 0.
			if (GetPreferenceCreditOrCardEconomy(data.GameState, PlayerSide.Runner, 6, 4, 0, 0) != For.CardEconomy)
			{
				return 0;
			}
			return 6;
		}

		internal bool RunnerCanOverDrawOne(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// False once one more draw would reach the limit: current over-draw 2 with a maximum
			// of 3 gives 3 >= 3, so false.
			if (GetCurrentOverDraw(data.GameState, PlayerSide.Runner) + 1 >= GetMaxOverDraw(data.GameState, PlayerSide.Runner))
			{
				return false;
			}
			return true;
		}

		internal int ChooseRunnerEconomyOption(SimpleChoiceForAbilityHintData data)
		{
			// Maps card economy to option 0 and anything else to option 1, the reverse of the Corp
			// choice further down.
			if (GetPreferenceCreditOrCardEconomy(data.GameState, PlayerSide.Runner, 6, 4, 0, 0) != For.CardEconomy)
			{
				return 1;
			}
			return 0;
		}

		internal int DoubleVirusCounters(CardSpecificHintData data)
		{
			return data.ThisCard.VirusCounters * 2;
		}

		internal bool HasThreeVirusCounters(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ThisCard.VirusCounters >= 3;
		}

		internal bool HasSpareMemoryBesidesLeech(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// Spare memory is total memory minus the count of installed cards with the literal
			// title, minus 3. Total 4 with one such card gives 0, which is not positive, so false.
			return data.GameState.GetTotalMemory() - data.GameState.GetInstalledRunnerCards().Where((CardInstance c) => c.Info.Title == "Leech").Count() - 3 > 0;
		}

		internal bool OldActionInstallsVirus(ActionReplacementHintData data)
		{
			return data.OldAction.Card1.GetFinalSubtypes().Contains(Subtype.Virus);
		}

		internal bool GripHasVirus(CardSpecificHintData data)
		{
			return data.GameState.Grip.Any((CardInstance c) => c.GetFinalSubtypes().Contains(Subtype.Virus));
		}

		internal AvailableActionModel FirstRunnerInstallAction(AvailableActionsHintData data)
		{
			return data.AvailableActionModels.FirstOrDefault((AvailableActionModel a) => a.Type == PlayerActionType.InstallRunner);
		}

		internal bool IsForAdditionalRunPotential(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.AdditionalRunPotential);
		}

		internal double HqWeight(CardSpecificAvailableActionsServerHintData data)
		{
			if (data.Server != data.GameState.HQ)
			{
				return 0;
			}
			return 1;
		}

		internal int PennyshaverCreditsPlusOne(CardSpecificHintData data)
		{
			// Uses the first rig card with the literal title. A card holding 2 credits yields 3;
			// with no such card the result is 1.
			if (data.GameState.Rig.FirstOrDefault((CardInstance c) => c.Info.Title == "Pennyshaver") != null)
			{
				return data.GameState.Rig.First((CardInstance c) => c.Info.Title == "Pennyshaver").Credits + 1;
			}
			return 1;
		}

		internal bool HasCredits(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ThisCard.Credits > 0;
		}

		internal bool HadSuccessfulRun(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.GameState.TurnHistory.SuccessfulRun();
		}

		internal double UnrunCentralServerWeight(CardSpecificAvailableActionsServerHintData data)
		{
			// Weight 0.5 only for a central server that the helper reports as not yet successfully
			// run this turn.
			if (data.Server is CentralServer && !HasServerBeenSuccessfullyRunThisTurn(data.GameState, data.Server))
			{
				return 0.5;
			}
			return 0;
		}

		internal bool IsForAdditionalRunPotentialAction(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.AdditionalRunPotential);
		}

		internal bool RunnerClicksNotTwo(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.GameState.GetRemainingClicks(PlayerSide.Runner) != 2;
		}

		internal bool NeedsCardDraw(CardSpecificHintData data)
		{
			return IsCardDrawNeeded(data.GameState);
		}

		internal bool RunnerCanOverDrawTwo(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// Always false when the Runner has exactly two clicks left. Otherwise true only if
			// current over-draw plus 2 stays strictly below the maximum.
			if (data.GameState.GetRemainingClicks(PlayerSide.Runner) != 2)
			{
				return GetCurrentOverDraw(data.GameState, PlayerSide.Runner) + 2 < GetMaxOverDraw(data.GameState, PlayerSide.Runner);
			}
			return false;
		}

		internal bool GripHasProgram(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.GameState.Grip.Any((CardInstance c) => c.Info.Type == CardType.Program);
		}

		internal double RnDWeightByVirusCountersHalf(CardSpecificAvailableActionsServerHintData data)
		{
			// With 2 virus counters, an R&D deck of 4 gives 3 < 4 and weight 0.5, while a deck of
			// 3 gives 0.
			if (data.Server is RnD && data.ThisCard.VirusCounters + 1 < data.GameState.RnD.Deck.Count)
			{
				return 0.5;
			}
			return 0;
		}

		internal double RnDWeightByVirusCounters(CardSpecificAvailableActionsServerHintData data)
		{
			if (!(data.Server is RnD))
			{
				return 0;
			}
			// For R&D the weight grows linearly with the card's virus counters.
			return data.ThisCard.VirusCounters;
		}

		internal PlayerActionType SelectTriggerOnRun(CardSpecificAvailableActionsHintData data)
		{
			return PlayerActionType.SelectTrigger;
		}

		internal bool IsForAdditionalRunAccess(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.AdditionalRunAccess);
		}

		internal bool IsForAdditionalRunAccessAction(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.AdditionalRunAccess);
		}

		internal bool IsForRunAssistance(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.RunAssistance);
		}

		internal double FullServerWeight(CardSpecificAvailableActionsServerHintData data)
		{
			return 1.0;
		}

		internal bool NoEmptySmartwareDistributor(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// False as soon as any rig card with the literal title holds no credits.
			return !data.GameState.Rig.Any((CardInstance c) => c.Info.Title == "Smartware Distributor" && c.Credits < 1);
		}

		internal bool ShouldTakeCreditsBeforeSmartware(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// Only for credit-economy purposes while this card holds fewer than 3 credits. It is
			// then true unless some rig card with the literal title holds fewer credits than this
			// card: this card at 2 and that card at 1 gives false.
			if (data.ForPurposes.Contains(For.CreditEconomyAction) && data.ThisCard.Credits < 3)
			{
				return !data.GameState.Rig.Any((CardInstance c) => c.Info.Title == "Smartware Distributor" && c.Credits < data.ThisCard.Credits);
			}
			return false;
		}

		internal int ReturnTwo(CardSpecificHintData data)
		{
			return 2;
		}

		internal int RunnerDrawBonus(CardSpecificPlayerHintData data)
		{
			// Returns 0 only when the player is the Runner and the Runner's basic draw action
			// already appears in the turn history; otherwise 1.
			if (data.PlayerSide != PlayerSide.Runner || !data.GameState.TurnHistory.Any((AbilityUsedRecord r) => r.AbilityUsed == data.GameState.BasicAction_RunnerDraw))
			{
				return 1;
			}
			return 0;
		}

		internal bool IsForCreditEconomyPurpose(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.CreditEconomyAction);
		}

		internal double FixedServerWeightFour(CardSpecificServerHintData data)
		{
			return 4.0;
		}

		internal bool IsApproachingThisCardServer(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return IsApproachingServer(data.GameState, data.GameState.GetServerByCardInstance(data.ThisCard));
		}

		internal int ReturnFour(CardSpecificHintData data)
		{
			return 4;
		}

		internal bool IsNotInstalled(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return !data.ThisCard.IsInstalled();
		}

		internal bool ShouldRerollDivinerDamage(GameSession session, DecisionResponse response)
		{
			// Only Runner decisions qualify.
			if (session.GetCurrentRequest().DecidingPlayer != PlayerSide.Runner)
			{
				return false;
			}
			CardInstance encounteredIce = session.TimingEngine.GetEncounteredIce();
			// Requires an encounter with ice of the literal title and a response that passes
			// priority.
			if (encounteredIce != null && encounteredIce.Info.Title == "Diviner" && response is AvailableActionsResponse availableActionsResponse && availableActionsResponse.ChosenAction.Type == PlayerActionType.PassPriority)
			{
				List<bool> brokenSubroutines = session.TimingEngine.GetBrokenSubroutines();
				// Exactly one tracked subroutine, still unbroken.
				if (brokenSubroutines.Count == 1 && !brokenSubroutines[0])
				{
					// A grip holding only one cost parity is excluded, since every card trashed
					// from it would then have the kept parity and a replay could not change the
					// outcome.
					if (!session.GameState.Grip.Any((CardInstance c) => c.Info.Cost % 2 == 0))
					{
						return false;
					}
					if (!session.GameState.Grip.Any((CardInstance c) => c.Info.Cost % 2 != 0))
					{
						return false;
					}
					return true;
				}
			}
			return false;
		}

		internal GameSession RerollDivinerDamage(GameSession session, DecisionResponse response)
		{
			// The copy is taken before the response is submitted, so every retry restarts from the
			// pre-response state.
			GameSession originalSession = session.CreateCopy();
			session.SubmitResponse(response);
			// Parity counts are taken from the grip after the response has been submitted once.
			// With equal counts the first result is returned unchanged.
			int oddCount = session.GameState.Grip.Count((CardInstance c) => c.Info.Cost % 2 != 0);
			int evenCount = session.GameState.Grip.Count((CardInstance c) => c.Info.Cost % 2 == 0);
			if (oddCount != evenCount)
			{
				// The majority parity is the one to keep: 3 odd-cost and 1 even-cost cards give
				// keptParity 1.
				int keptParity = ((oddCount > evenCount) ? 1 : 0);
				int attempt = 1;
				bool done = false;
				// attempt is incremented before each body runs, so the loop runs at most nine
				// times, with attempt values 2 through 10.
				while (attempt < 10 && !done)
				{
					attempt++;
					// A lone pass-priority option is submitted automatically so that the damage
					// can resolve before it is inspected.
					if (session.GetCurrentRequest() is AvailableActionsRequest availableActionsRequest && availableActionsRequest.Actions.Count == 1 && availableActionsRequest.Actions.First().Type == PlayerActionType.PassPriority)
					{
						session.SubmitResponse(new AvailableActionsResponse
						{
							ChosenAction = availableActionsRequest.Actions.First()
						});
					}
					DamageRecord damageRecord = session.GameState.TurnHistory.LastOfTypeOrNull<DamageRecord>();
					// The current session is kept when no damage record exists, when the record
					// does not trash exactly one card, or when the trashed card's parity differs
					// from the kept one.
					if (damageRecord == null || damageRecord.CardsTrashed.Count != 1 || damageRecord.CardsTrashed[0].Info.Cost % 2 != keptParity)
					{
						break;
					}
					// Otherwise play restarts from a fresh copy, the attempt number is added to
					// the copy's seed, and the state's seed and RNG are reset to match before the
					// response is resubmitted.
					session = originalSession.CreateCopy();
					session.RandomSeed += attempt;
					session.GameState.RandomSeed = session.RandomSeed;
					session.GameState.RNG = new System.Random(session.RandomSeed);
					session.SubmitResponse(response);
				}
				// If every attempt trashes a kept-parity card, the session from the last
				// resubmission is returned.
				return session;
			}
			return session;
		}

		internal bool HqHasOtherNonAgenda(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// A card alone in HQ counts as true. Otherwise some other HQ card must be a
			// non-agenda, so an empty HQ gives false.
			if (data.GameState.HQ.Hand.Count == 1 && data.GameState.HQ.Hand[0] == data.ThisCard)
			{
				return true;
			}
			return data.GameState.HQ.Hand.Exists((CardInstance card) => card != data.ThisCard && card.Info.Type != CardType.Agenda);
		}

		internal double CardDrawOrIcedRemoteWeight(CardSpecificServerHintData data)
		{
			// Weight 3 when card draw is needed or the server is a remote with at least one ice.
			if (IsCardDrawNeeded(data.GameState) || (data.Server != null && data.Server is RemoteServer && data.Server.Ice.Count > 0))
			{
				return 3;
			}
			return 0;
		}

		internal PlayerActionType TriggerWhenCardDrawNeeded(CardSpecificAvailableActionsHintData data)
		{
			if (!IsCardDrawNeeded(data.GameState))
			{
				return PlayerActionType.PassPriority;
			}
			return PlayerActionType.SelectTrigger;
		}

		internal int ChooseCorpCardEconomyOption(SimpleChoiceForAbilityHintData data)
		{
			// Card economy maps to option 1, anything else to option 0.
			if (GetPreferenceCreditOrCardEconomy(data.GameState, PlayerSide.Corporation, 2, 2, 0, 0) != For.CardEconomy)
			{
				return 0;
			}
			return 1;
		}

		internal bool IsThisCardServerRun(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ThisCard.Server == data.GameState.CurrentServer;
		}

		internal bool IsTaggedOrPreferredEconomy(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// A tagged Runner makes this true outright. Otherwise the purposes must include
			// whichever For value the preference helper picks.
			if (!data.GameState.IsRunnerTagged())
			{
				return data.ForPurposes.Contains(GetPreferenceCreditOrCardEconomy(data.GameState, PlayerSide.Corporation, 3, 3, 1, 1));
			}
			return true;
		}

		internal int ChooseCorpEconomyOfThree(SimpleChoiceForAbilityHintData data)
		{
			// With exactly three options, index 2 is chosen without consulting the economy
			// preference.
			if (data.SimpleOptions.Count == 3)
			{
				return 2;
			}
			if (GetPreferenceCreditOrCardEconomy(data.GameState, PlayerSide.Corporation, 3, 3, 0, 0) != For.CardEconomy)
			{
				return 0;
			}
			return 1;
		}

		internal int ChooseWhenNoCorpClicks(SimpleChoiceForAbilityHintData data)
		{
			if (data.GameState.GetRemainingClicks(PlayerSide.Corporation) <= 0)
			{
				return 1;
			}
			return 0;
		}

		internal double AgendaThreatWeight(CardSpecificServerHintData data)
		{
			// Takes the highest agenda points among the server's cards (none for a null server)
			// and HQ, with 0 when the set is empty. Weight 2 when that plus the Runner score stays
			// below the Runner's winning total: 3 + 3 < 7 gives 2.
			if (((data.Server != null) ? data.Server.GetCardsInServerOrRoot() : new List<CardInstance>()).Concat(data.GameState.HQ.Hand).Select((CardInstance c) => c.Info.AgendaPoints)
				.OrderBy((int points) => points)
				.LastOrDefault() + data.GameState.RunnerScore < data.GameState.GetWinningTotal(PlayerSide.Runner))
			{
				return 2;
			}
			return 0;
		}

		internal bool IsApproachingServerWithAgenda(AvailableActionsActionSpecificForPurposesHintData data)
		{
			if (IsApproachingServer(data.GameState, data.ThisCard.Server))
			{
				return data.ThisCard.Server.GetCardsInServerOrRoot().Any((CardInstance c) => c.Info.Type == CardType.Agenda);
			}
			return false;
		}

		internal int RunnerHandSizePlusOne(CardSpecificHintData data)
		{
			return data.GameState.GetHandSize(PlayerSide.Runner) + 1;
		}

		internal PlayerActionType SelectTriggerOnAccess(CardSpecificAvailableActionsHintData data)
		{
			return PlayerActionType.SelectTrigger;
		}

		internal int ChooseAccessOption(SimpleChoiceForAbilityHintData data)
		{
			// Returns 1 when the current server holds an agenda and any of these holds: no option
			// is keyed 0, the server is not central, or it holds no non-agenda card. A central
			// server with both an agenda and a non-agenda card, plus an option keyed 0, gives 0.
			if ((!data.SimpleOptions.Any(s => s.Item1 == 0) || !(data.GameState.CurrentServer is CentralServer) || !data.GameState.CurrentServer.GetCardsInServerOrRoot().Any((CardInstance c) => c.Info.Type != CardType.Agenda)) && data.GameState.CurrentServer.GetCardsInServerOrRoot().Any((CardInstance c) => c.Info.Type == CardType.Agenda))
			{
				return 1;
			}
			return 0;
		}

		internal int ReturnThreeValue(CardSpecificHintData data)
		{
			return 3;
		}

		internal PlayerActionType TriggerWhenRnDHasCards(CardSpecificAvailableActionsHintData data)
		{
			// Passes when R&D holds two or fewer cards.
			if (data.GameState.RnD.Deck.Count <= 2)
			{
				return PlayerActionType.PassPriority;
			}
			return PlayerActionType.SelectTrigger;
		}

		internal bool IsForCreditEconomyChoice(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ForPurposes.Contains(For.CreditEconomyAction);
		}

		internal bool IsInArchives(AvailableActionsActionSpecificForPurposesHintData data)
		{
			return data.ThisCard.Zone == CardInstanceZoneType.Archives;
		}

		internal bool ShouldInstallOutsideRemote(AvailableActionsActionSpecificForPurposesHintData data)
		{
			// A remote target is always true. Otherwise true only when no Corp install action with
			// a real card id (not -1) installs ICE whose title differs from the literal.
			if (!(data.AvailableAction.Server is RemoteServer))
			{
				return !data.AvailableActionModels.Where((AvailableActionModel aam) => aam.Card1Id != -1 && aam.Type == PlayerActionType.InstallCorp).Select((AvailableActionModel aam) => data.GameState.GetInstanceFromId(aam.Card1Id)).Any((CardInstance c) => c.Info.Type == CardType.ICE && c.Info.Title != "Palisade");
			}
			return true;
		}
	}

	/// <summary>
	/// Holds the game state for a predicate that accepts only unrezzed Upgrade cards whose rez cost
	/// the Corp can currently pay. gameState must be set before CanRezUpgrade is called.
	/// </summary>
	private sealed class UpgradeRezFilter
	{
		public CGameState gameState;

		internal bool CanRezUpgrade(CardInstance rootCard)
		{
			if (!rootCard.IsRezzed && rootCard.Info.Type == CardType.Upgrade)
			{
				return gameState.CanPayCosts(rootCard, gameState.GetRezCost(rootCard), SpendingType.Rez, PlayerSide.Corporation);
			}
			return false;
		}
	}

	/// <summary>
	/// Matches cards by title against the captured card, which must be set before use.
	/// </summary>
	private sealed class SameTitleFilter
	{
		public CardInstance card;

		internal bool HasSameTitle(CardInstance c)
		{
			return c.Info.Title == card.Info.Title;
		}
	}

	private sealed class SameTitleMatcher
	{
		public CardInstance card;

		internal bool HasSameTitle(CardInstance c)
		{
			return c.Info.Title == card.Info.Title;
		}
	}

	/// <summary>
	/// Resolves each action's Card1Id in the session copy's state. An id with no instance yields
	/// null, which does not equal a non-null title.
	/// </summary>
	private sealed class InstallTitleMatcher
	{
		public CardInstance card;

		public GameSession sessionCopy;

		internal bool IsActionForSameTitle(AvailableActionModel aam)
		{
			return sessionCopy.GameState.GetInstanceFromId(aam.Card1Id)?.Info.Title == card.Info.Title;
		}
	}

	/// <summary>
	/// Drawback kinds, with None as the default zero value.
	/// </summary>
	public enum Drawback
	{
		None,
		Discard
	}
}
