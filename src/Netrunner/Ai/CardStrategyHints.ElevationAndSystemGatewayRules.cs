/*
 * Card-specific AI hints that decide whether to keep, install, rez, activate or play a card, and
 * which cards to pick when an ability asks for a choice. Almost every method reads the game state
 * and this card from its hint data object and hands the real evaluation to shared helpers of the
 * class, such as trash, move, install and memory evaluators. The Tao Salonga pair search holds the
 * most logic. It picks a strong known ice and a weaker ice in a different server, and the same
 * pair drives both the trigger decision and the card choice. The nested types at the end hold
 * ranking data for ice rez candidates and flags for ranked installs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Netrunner.Ai
{
public partial class CardStrategyHints
{
    /// <summary>
    /// Pairs the ice subtypes a strategy favours with the ETR certainty levels it accepts; the
    /// constructor removes duplicates from both lists and rejects null or empty input.
    /// </summary>
    public class SubroutineSynergy
    {
        public List<Subtype> FavouredSubtypes { get; }
        public List<StrategySubroutineSelector.EtrCertainty> AcceptableEtrs { get; }

        public SubroutineSynergy(IEnumerable<Subtype> favouredSubtypes, IEnumerable<StrategySubroutineSelector.EtrCertainty> acceptableEtrs)
        {
            // Distinct collapses repeated subtypes, so passing the same subtype twice leaves one
            // entry; a null argument leaves the list null and throws on the next line.
            var favouredSubtypesList = favouredSubtypes?.Distinct().ToList();
            if (favouredSubtypesList == null)
                throw new ArgumentException("Favoured subtypes must not be null or empty.");
            FavouredSubtypes = favouredSubtypesList;

            var acceptableEtrsList = acceptableEtrs?.Distinct().ToList();
            if (acceptableEtrsList == null)
                throw new ArgumentException("Acceptable ETR certainties must not be null or empty.");
            AcceptableEtrs = acceptableEtrsList;

            // Emptiness is checked only after both lists are built, so an empty list throws with
            // this shared message rather than the per-list one.
            if (FavouredSubtypes.Count == 0 || AcceptableEtrs.Count == 0)
                throw new ArgumentException("Both lists must contain at least one element.");
        }
    }

    /// <summary>
    /// Worth keeping when installing fits in memory and the stack holds an icebreaker not already
    /// in grip or installed, and then either a run succeeded this turn and the install is
    /// affordable, or no essential breaker subtype missing from the rig is in the grip; &amp;&amp;
    /// binds tighter than ||, so the successful-run and affordability checks form one branch.
    /// </summary>
    private bool IsScroungeWorthKeeping(CardSpecificHintData data)
    {
        return !IsMemoryExceededByInstall(data.GameState, data.ThisCard) && GetAnyIcebreakerFromListNotInGripOrInstalled(data.GameState, data.GameState.Stack) != null && (data.GameState.TurnHistory.SuccessfulRun() && data.GameState.CanPayCosts(data.ThisCard, data.GameState.GetInstallRunnerCardCost(data.ThisCard), SpendingType.Install, PlayerSide.Runner) || !GetEssentialBreakerSubtypesNotInList(data.GameState.GetInstalledRunnerCards(), null).Any(st => data.GameState.Grip.Any(c => c.GetFinalSubtypes().Contains(st))));
    }

    /// <summary>
    /// With n unrezzed ice, returns 0.1 × n when run potential is high or n &gt; 1, and Corp
    /// credits are below 5 + 5n + Runner credits; for example n = 2, Runner 3, Corp 10 gives 10
    /// &lt; 18, so 0.2; with n = 0 the result is 0 either way.
    /// </summary>
    private double CharmOffensiveRunPotential(CardSpecificAvailableActionsServerHintData data)
    {
        return (IsRunPotentialHigh() || GetUnrezzedIce(data.Server).Count > 1) && data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Corporation) < 5 + 5 * GetUnrezzedIce(data.Server).Count + data.GameState.GetBaseCreditPoolForPlayer(PlayerSide.Runner) ? 0.1d * GetUnrezzedIce(data.Server).Count : 0.0;
    }

    private bool ShouldPlayCharmOffensive(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // True only when the action's second card is the highest-threat ice among installed ice
        // known to disable hosted cards; the 4 is passed to the threat helper as given.
        return data.AvailableAction.Card2 == GetHighestThreatScoreIce(data.GameState, 4, data.GameState.GetInstalledCorpCards().Where(c => c.IsIce && IsKnownDisablerOfHostChildren(c)).ToList());
    }

    private PlayerActionType TaoSalongaTriggerPriority(CardSpecificAvailableActionsHintData data)
    {
        // Fires the trigger only when a full two-card pair was found, otherwise passes priority.
        return GetTaoSalongaIcePair(data).Count == 2 ? PlayerActionType.SelectTrigger : PlayerActionType.PassPriority;
    }

    private List<CardInstance> ChooseTaoSalongaCards(CardChoiceForAbilityHintData data)
    {
        return GetTaoSalongaIcePair(data);
    }

    /// <summary>
    /// Returns the list [poor, good], or an empty list when no pair forms; both the trigger
    /// priority and the card choice use it.
    /// </summary>
    private List<CardInstance> GetTaoSalongaIcePair(CardStrategyHintData data)
    {
        var logChoice = false;
        CardInstance goodIce = null;
        CardInstance poorIce = null;
        var iceList = new List<CardInstance>();
        var fromAbilityChoice = false;
        // For an ability choice the candidates are the offered cards, and the first one is a
        // fallback good ice even if no known ice scores above zero.
        if (data is CardChoiceForAbilityHintData chId)
        {
            iceList.AddRange(chId.CardInstances);
            fromAbilityChoice = true;
            goodIce = iceList[0];
        }
        else
        {
            iceList.AddRange(data.GameState.GetInstalledCorpCards().Where(c => c.IsIce).ToList());
        }

        // Obtain the highest one.
        var iceScore = 0.0;
        // Only ice known to the Runner can win on score; the comparison is strict and starts at
        // 0.0, so a score must be positive, and on a tie the earlier ice is kept.
        foreach (var ice in iceList)
        {
            var score = 0.0;
            if (IsCardKnownToRunner(ice))
            {
                score = GetIceComparisonScore(data.GameState, ice);
                if (logChoice) Utilities.Log(string.Format("ICS for {0} in {1}: {2}", ice, ice.Server, score));

                if (score > iceScore)
                {
                    iceScore = score;
                    goodIce = ice;
                }
            }
            else
            {
                if (logChoice) Utilities.Log(string.Format("ICS for {0} in {1}: [not known]", ice, ice.Server));
            }
        }

        if (goodIce != null)
        {
            if (fromAbilityChoice)
            {
                // For an ability choice the poor ice defaults to the first other offered card, so
                // a pair can still form when no ice in another server passes the threat test.
                poorIce = iceList.First(c => c != goodIce);
            }

            // Now find the lowest one but in a different server.
            iceScore = GetIceThreatScore(data.GameState, goodIce);
            iceList = iceList.Where(c => c.Server != goodIce.Server).ToList();
            foreach (var ice in iceList)
            {
                var candidateThreat = GetIceThreatScore(data.GameState, ice);
                if (candidateThreat <= iceScore)
                {
                    iceScore = candidateThreat;
                    poorIce = ice;
                }
            }
        }

        if (logChoice)
        {
            Utilities.Log("Tao choosing from " + string.Join(", ", data.GameState.GetInstalledCorpCards().Where(c => c.IsIce).ToList().Select(c => c.Info.Title + " (" + c.InstanceID + ") in " + c.Server + ": " + GetIceThreatScore(data.GameState, c)).ToList()));
            Utilities.Log(string.Format("Good: {0}", goodIce));
            Utilities.Log(string.Format("Poor: {0}", poorIce));
        }

        if (poorIce != null && goodIce != null)
        {
            return new List<CardInstance> { poorIce, goodIce };
        }

        return new List<CardInstance>();
    }

    private bool IsRunnerEconomyInsufficient(CardSpecificHintData data)
    {
        return IsRunnerCreditPoolLow(data.GameState);
    }

    private bool IsByteObsolete(CardSpecificHintData data)
    {
        // Obsolete when any program in the grip needs more memory than is currently free.
        return data.GameState.Grip.Any(c => c.Info.Type == CardType.Program && c.GetFinalMemoryCost() > data.GameState.GetTotalFreeMemory());
    }

    private AvailableActionModel ChooseRunnerInstallFromGripOrPass(AvailableActionsHintData data)
    {
        return GetBestRunnerInstallOrPassPriority(data.GameState, data.AvailableActionModels, GetGripPriorities(data.GameState));
    }

    private bool IsCachedRnDRunPossible(CardSpecificHintData data)
    {
        return IsCachedRunPossibleForServer(data.GameState, data.GameState.RnD);
    }

    private bool IsRunnerLowOnCredits(CardSpecificHintData data)
    {
        return IsRunnerCreditPoolLow(data.GameState);
    }

    private double JailbreakRunAccess(CardSpecificAvailableActionsServerHintData data)
    {
        // Scores 1.0 only for HQ or R&D whose protection is known, otherwise 0.0.
        return (data.Server is HQ || data.Server is RnD) && IsServerProtectionKnown(data.Server) ? 1.0 : 0.0;
    }

    private bool IsRunnerShortOfCredits(CardSpecificHintData data)
    {
        return IsRunnerCreditPoolLow(data.GameState);
    }

    private bool IsDevadattaDroneObsolete(CardSpecificHintData data)
    {
        // Obsolete once available memory for this card is 1 or less.
        return GetAvailableMemory(data.GameState, data.ThisCard) <= 1;
    }

    private bool ShouldInstallGourmand(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Install when available memory is 2 or less, or when the action costs no click.
        return GetAvailableMemory(data.GameState, data.ThisCard) <= 2 || IsClicklessAction(data.GameState, data.AvailableActionModel);
    }

    private bool ShouldActivateMayfly(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Another Mayfly in the grip is enough to justify activating this one.
        return IsRunPotentialHigh() || data.GameState.Grip.Any(c => c.Info.Title == "Mayfly") || IsInactionGoingToLoseTheGame(data.GameState, PlayerSide.Runner);
    }

    private CardInstance ChooseLeoConstructionCard(CardChoiceForAbilityHintData data)
    {
        return GetBestCardToMoveFromArchivesToHQ(data.GameState, data.CardInstances);
    }

    private bool IsKnownIceItsOwnBreaker(IcebreakerIceHintData data)
    {
        return IsCardKnownToRunner(data.IceCard) && data.IcebreakerCard == data.IceCard;
    }

    private CardInstance ChooseCorpTrashChoice(CardChoiceForAbilityHintData data)
    {
        return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation);
    }

    private AvailableActionModel ChooseInstallFromArchivesThenHQOrPass(AvailableActionsHintData data)
    {
        // Prefers an install from Archives, then one from HQ; the final First requires a pass
        // action in the list and throws InvalidOperationException if there is none.
        var fromArchives = GetBestInstallCorpFromZoneOrNull(data.GameState, data.AvailableActionModels, CardInstanceZoneType.Archives);
        if (fromArchives != null) return fromArchives;
        var fromHQ = GetBestInstallCorpFromZoneOrNull(data.GameState, data.AvailableActionModels, CardInstanceZoneType.HQ);
        if (fromHQ != null) return fromHQ;
        return data.AvailableActionModels.First(aam => aam.Type == PlayerActionType.PassPriority);
    }

    private bool IsBreakerTheKnownIceItself(IcebreakerIceHintData data)
    {
        return IsCardKnownToRunner(data.IceCard) && data.IcebreakerCard == data.IceCard;
    }

    /// <summary>
    /// Same order as ChooseInstallFromArchivesThenHQOrPass: Archives, then HQ, then pass.
    /// </summary>
    private AvailableActionModel ChooseArchivesOrHQInstallElsePass(AvailableActionsHintData data)
    {
        var fromArchives = GetBestInstallCorpFromZoneOrNull(data.GameState, data.AvailableActionModels, CardInstanceZoneType.Archives);
        if (fromArchives != null) return fromArchives;
        var fromHQ = GetBestInstallCorpFromZoneOrNull(data.GameState, data.AvailableActionModels, CardInstanceZoneType.HQ);
        if (fromHQ != null) return fromHQ;
        return data.AvailableActionModels.First(aam => aam.Type == PlayerActionType.PassPriority);
    }

    /// <summary>
    /// Puts subroutine 0 first only when some card in Archives or HQ could be an ice the Corp can
    /// afford to rez; otherwise index 0 is dropped. Other indices follow in their original order,
    /// so [0, 1, 2] becomes [0, 1, 2] or [1, 2].
    /// </summary>
    private List<int> PrioritiseBranSubsToBreak(BreakSubroutinesHintData data)
    {
        var list = new List<int>();
        foreach (var si in data.SubroutineIndices)
        {
            if (si == 0)
            {
                var rezzableIcePossible = false;
                foreach (var ci in data.GameState.Archives.Discard.Concat(data.GameState.HQ.Hand))
                {
                    // Each hidden card may map to several possible identities; one affordable ice
                    // among them is enough.
                    foreach (var ci2 in mAiKnowledgeStream.GetPossibleCards(ci, data.GameState).Keys)
                    {
                        if (ci2.Info.Type == CardType.ICE && data.GameState.CanPayCosts(ci2, data.GameState.GetRezCost(ci2), SpendingType.Rez, PlayerSide.Corporation))
                        {
                            rezzableIcePossible = true;
                            break;
                        }
                    }

                    if (rezzableIcePossible)
                    {
                        list.Add(0);
                        break;
                    }
                }
            }
        }

        foreach (var si in data.SubroutineIndices)
        {
            if (si != 0) list.Add(si);
        }

        return list;
    }

    private bool CanUseNanomanagementForFastAdvanceNow(CardSpecificHintData data)
    {
        // An installed agenda or hostile card qualifies when its limit minus its tokens exceeds 1,
        // for example limit 5 with 3 tokens; separately, any installed card that is useful for
        // over-advancing also qualifies.
        return data.GameState.GetInstalledCorpCards().Any(card => ((card.Info.Type == CardType.Agenda || card.GetFinalSubtypes().Contains(Subtype.Hostile)) && GetAdvancementLimit(data.GameState, card) - card.AdvancementTokens > 1) || IsCardUsefulFor(data.GameState, card, For.OverAdvance));
    }

    private List<CardInstance> ChooseSprintCards(CardChoiceForAbilityHintData data)
    {
        // Asks for two cards moved from HQ to R&D; the true and -1 arguments are passed as given.
        return GetBestCardsToMoveFromHQToRnD(data.GameState, data.CardInstances, true, 2, -1);
    }

    private bool ShouldInstallManegarmSkunkworks(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Installs only into a scoring server whose root does not already hold a Manegarm
        // Skunkworks.
        return IsScoringServer(data.GameState, data.AvailableAction.Server) && !data.AvailableAction.Server.Root.Any(c => c.Info.Title == "Manegarm Skunkworks");
    }

    private List<CardInstance> PickOneIceMassTutorTargetOrderedByOurBestPick(CardChoiceForAbilityHintData data)
    {
        // The zone of the first offered card picks the source; from HQ it moves at most 3, limited
        // to the excess over hand size, so 7 cards against a hand size of 5 gives 2.
        if (data.CardInstances.FirstOrDefault()?.Zone == CardInstanceZoneType.HQ)
        {
            return GetBestCardsToMoveFromHQToRnD(data.GameState, data.CardInstances, true, Math.Min(3, data.GameState.HQ.Hand.Count - data.GameState.GetHandSize(PlayerSide.Corporation)), 3);
        }

        if (data.CardInstances.FirstOrDefault()?.Zone == CardInstanceZoneType.Archives)
        {
            return GetBestCardsToMoveFromArchivesToRnD(data.GameState, data.CardInstances, 0, 3);
        }

        // Returns empty for any other zone or when nothing is offered.
        return new List<CardInstance>();
    }

    private bool DoesRunnerKnowThisCard(CardSpecificHintData data)
    {
        return IsCardKnownToRunner(data.ThisCard);
    }

    private CardInstance ChooseCardTheCorpTrashes(CardChoiceForAbilityHintData data)
    {
        return GetBestTrashChoice(data.GameState, data.CardInstances, trashingPlayer: PlayerSide.Corporation);
    }

    private bool ShouldRezBumi(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Rezzes only while its own server is being approached and that server is critical to
        // defend.
        return IsApproachingServer(data.GameState, data.ThisCard.Server) && IsServerCriticalToDefend(data.GameState, data.ThisCard.Server);
    }

    private List<CardInstance> ChooseLowTrashCostCardsForCorpToTrash(CardChoiceForAbilityHintData data)
    {
        // Keeps cards with trash cost 2 or less, then asks for Math.Min(1, count) choices: one if
        // any qualify, none otherwise.
        var withinTrashCost = data.CardInstances.Where(c => c.Info.TrashCost <= 2).ToList();
        return GetBestTrashChoices(data.GameState, withinTrashCost, PlayerSide.Corporation, Math.Min(1, withinTrashCost.Count));
    }

    /// <summary>
    /// True only for an installed card whose server root has no ambush card, that shares the server
    /// with at least one other card, while HQ holds two or more non-agendas; every other case
    /// returns false.
    /// </summary>
    internal static bool IsInAmbushFreeSharedServerWithHQNonAgendas(CGameState gameState, CardInstance thisCard)
    {
        if (!thisCard.IsInstalled()) return false;

        if (!thisCard.Server.Root.Any(c => c.GetFinalSubtypes().Contains(Subtype.Ambush)))
        {
            if (thisCard.Server.GetCardsInServerOrRoot().Any(c => c != thisCard)) return gameState.HQ.Hand.Count(c => c.Info.Type != CardType.Agenda) >= 2;
        }

        return false;
    }

    private bool ShouldInstallHumanoidResources(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Installs when Archives holds at least one card worth sending to R&D and the target is
        // not a scoring server.
        return GetBestCardsToMoveFromArchivesToRnD(data.GameState, data.GameState.Archives.Discard, 0, 2, true).Count > 0 && !IsScoringServer(data.GameState, data.AvailableAction.Server);
    }

    private bool ShouldActivateProprionegation(AvailableActionsActionSpecificForPurposesHintData data)
    {
        return IsApproachingServerOrCorpCardEconomyTurn(data);
    }

    private bool ShouldActivateOnApproachOrCardEconomy(AvailableActionsActionSpecificForPurposesHintData data)
    {
        return IsApproachingServerOrCorpCardEconomyTurn(data);
    }

    private List<CardInstance> ChooseUpToTwoArchivesCardsForRnD(CardChoiceForAbilityHintData data)
    {
        return GetBestCardsToMoveFromArchivesToRnD(data.GameState, data.CardInstances, 0, 2);
    }

    private bool IsApproachingServerOrCorpCardEconomyTurn(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Because && binds tighter, approaching Archives counts only when its discard is
        // non-empty, and the card-economy purpose counts only on the Corp's turn.
        return IsApproachingServer(data.GameState, data.ThisCard.Server) || IsApproachingServer(data.GameState, data.GameState.RnD) || IsApproachingServer(data.GameState, data.GameState.Archives) && data.GameState.Archives.Discard.Count > 0 || data.ForPurposes.Contains(For.CardEconomy) && GetPlayerTurn(data.GameState) == PlayerSide.Corporation;
    }

    private bool ShouldInstallAmazeAmusements(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Installs on a scoring server, or on a non-empty server where agendas are at least as
        // many as non-agendas (one agenda with one upgrade qualifies, one asset alone does not),
        // provided no AMAZE Amusements is already in its root.
        return (IsScoringServer(data.GameState, data.AvailableAction.Server) || data.AvailableAction.Server != null && data.AvailableAction.Server.GetCardsInServerOrRoot().Count > 0 && data.AvailableAction.Server.GetCardsInServerOrRoot().Count(c => c.Info.Type == CardType.Agenda) >= data.AvailableAction.Server.GetCardsInServerOrRoot().Count(c => c.Info.Type != CardType.Agenda)) && !data.AvailableAction.Server.Root.Any(c => c.Info.Title == "AMAZE Amusements");
    }

    private CardInstance ChooseBestCardForCorpToTrash(CardChoiceForAbilityHintData data)
    {
        return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation);
    }

    private bool IsThisCardAtAdvancementLimit(CardSpecificHintData data)
    {
        return data.ThisCard.AdvancementTokens >= GetAdvancementLimit(data.GameState, data.ThisCard);
    }

    private bool ShouldRezClearinghouse(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Rezzes only in the Corp pre-turn window when the card holds at least one advancement
        // token and is either at its limit or sits in a weakly protected server.
        return data.GameState.HACK_GetTimingEngine().GetTurnState() == TurnState.CorpPreTurnBeginsWindow && data.ThisCard.AdvancementTokens > 0 && (data.ThisCard.AdvancementTokens >= GetAdvancementLimit(data.GameState, data.ThisCard) || IsServerProtectionWeak(data.GameState, data.ThisCard.Server, PlayerSide.Corporation));
    }

    private CardInstance PickCorpTrashTarget(CardChoiceForAbilityHintData data)
    {
        return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation);
    }

    private CardInstance PickBestCorpTrashChoice(CardChoiceForAbilityHintData data)
    {
        return GetBestTrashChoice(data.GameState, data.CardInstances, PlayerSide.Corporation);
    }

    private bool HasRnDNonAgendaWorthMovingToHQ(CardSpecificHintData data)
    {
        // onlyTheBest false means any acceptable non-agenda in R&D is enough.
        return GetBestNonAgendaCardToMoveToHQOrNull(data.GameState, data.GameState.RnD.Deck, onlyTheBest: false) != null;
    }

    private CardInstance ChooseSyailendraCard(CardChoiceForAbilityHintData data)
    {
        return GetBestNonAgendaCardToMoveToHQOrNull(data.GameState, data.CardInstances);
    }

    private AvailableActionModel ChooseSendAMessageResolutionAction(AvailableActionsHintData data)
    {
        return GetBestICEToRez(data);
    }

    private bool ShouldInstallRegolithMiningLicense(AvailableActionsActionSpecificForPurposesHintData data)
    {
        // Installs for a credit-economy purpose, when Corp economy is insufficient, or when the
        // card is in Archives, but never into a reserved server.
        return (data.ForPurposes.Contains(For.CreditEconomyAction) || !IsSufficientEconomy(data.GameState, PlayerSide.Corporation) || data.ThisCard.Zone == CardInstanceZoneType.Archives) && !IsReservedServer(data.GameState, data.AvailableAction.Server);
    }

    /// <summary>
    /// Holds one ice rez candidate's inputs (costs, knowledge, position, ETR and synergy matches)
    /// together with its score parts, overall value and expense flag.
    /// </summary>
    private class RankableICEToRez
    {
        public CardInstance Card { get; set; }
        public int PrintedCost { get; set; }
        public int RezCost { get; set; }
        public bool KnownToRunner { get; set; }
        public bool IsInner { get; set; }
        public int MatchingEtrs { get; set; }
        public bool SynergyMatch { get; set; }

        public double ScoreValue { get; set; }

        public double CostValue { get; set; }
        public double ContentsValue { get; set; }

        public double Value { get; set; }
        public bool Expensive { get; set; }
    }

    /// <summary>
    /// The constructor defaults inhibit to true, but default(RankedInstallFlags) leaves both flags
    /// false.
    /// </summary>
    public struct RankedInstallFlags
    {
        public bool PriorityOnly { get; set; }
        public bool Inhibit { get; set; }

        public RankedInstallFlags(bool priorityOnly = false, bool inhibit = true)
        {
            PriorityOnly = priorityOnly;
            Inhibit = inhibit;
        }
    }

}
}
