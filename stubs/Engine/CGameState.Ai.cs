// Stand-in for the game's rules engine and server: the costs of the plain game, read off the cards'
// printed costs and the state of the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    public partial class CGameState
    {
        /// <summary>
        /// The runner's basic draw action. A copy of the game copies it with the records of its use,
        /// so they still compare equal to it.
        /// </summary>
        public Ability BasicAction_RunnerDraw { get; } = new Ability { AbilityId = -1, DescriptionString = "Draw 1 card", ActivationCost = Costs.ONE_CLICK };

        public int GetBaseCreditPoolForPlayer(PlayerSide side)
        {
            return side == PlayerSide.Corporation ? CorpCredits : RunnerCredits;
        }

        /// <summary>
        /// The plain game spends credits from the player's pool only.
        /// </summary>
        public List<CreditSource> GetLegalCreditSources(PlayerSide side, SpendingType spendingType, CardInstance card)
        {
            return new List<CreditSource> { new CreditSource { Type = CreditSourceType.Pool, Amount = GetBaseCreditPoolForPlayer(side), CardId = -1 } };
        }

        public int GetTotalCreditsForExpenditure(PlayerSide side, SpendingType spendingType, CardInstance card = null)
        {
            return GetLegalCreditSources(side, spendingType, card).Sum(s => s.Amount);
        }

        public bool CanPayCosts(CardInstance card, Costs costs, SpendingType spendingType, PlayerSide side)
        {
            return costs.Clicks <= GetRemainingClicks(side) && costs.Credits <= GetTotalCreditsForExpenditure(side, spendingType, card);
        }

        public List<StateEffect> GetStateEffects()
        {
            return ActiveCardInstances.SelectMany(c => c.StateEffects).ToList();
        }

        /// <summary>
        /// The printed cost with every state effect's modifier, never below zero.
        /// </summary>
        public int GetModifiedBaseCreditCostForCard(CardInstance card)
        {
            return Math.Max(0, card.Info.Cost + GetStateEffects().Sum(e => e.GetCostModifier(card)));
        }

        public Costs GetRezCost(CardInstance card)
        {
            return new Costs { Credits = GetModifiedBaseCreditCostForCard(card) };
        }

        public Costs GetInstallRunnerCardCost(CardInstance card)
        {
            return new Costs { Credits = GetModifiedBaseCreditCostForCard(card) };
        }

        public List<AdditionalCost> GetAdditionalCosts(CardInstance card, Server server, SpendingType spendingType)
        {
            return new List<AdditionalCost>();
        }

        public Costs GetModifiedCostForPaidAbility(Ability ability, CardInstance card)
        {
            return Costs.Combine(ability.ActivationCost, new Costs());
        }

        /// <summary>
        /// Without the action's click, as are the other action costs below.
        /// </summary>
        public Costs GetInstallRunnerCardActionCost(AvailableAction action)
        {
            return ApplyActionModifiers(GetInstallRunnerCardCost(action.Card1), action, true);
        }

        /// <summary>
        /// The install tax: one credit for each ice already protecting the server.
        /// </summary>
        public Costs GetIceInstallActionCost(AvailableAction action, Server server)
        {
            return ApplyActionModifiers(new Costs { Credits = server?.Ice.Count ?? 0 }, action, true);
        }

        public Costs GetAssetOrAgendaInstallActionCost(AvailableAction action, Server server)
        {
            return ApplyActionModifiers(new Costs(), action, true);
        }

        public Costs GetRezActionCost(AvailableAction action)
        {
            return ApplyActionModifiers(GetRezCost(action.Card1), action, false);
        }

        public Costs GetEventOrOpPlayCostWithClick(CardInstance card)
        {
            return new Costs { Clicks = 1, Credits = GetModifiedBaseCreditCostForCard(card) };
        }

        /// <summary>
        /// The basic action: one click and two credits to trash a resource while the runner is tagged.
        /// </summary>
        public Costs GetFinalTagTrashCost(CardInstance card)
        {
            return new Costs { Clicks = 1, Credits = 2 };
        }

        public Costs GetFinalCardAccessTrashCosts(CardInstance card)
        {
            return new Costs { Credits = card.Info.TrashCost ?? 0 };
        }

        /// <summary>
        /// The full cost of an action, its click included.
        /// </summary>
        public Costs GetActionCost(AvailableAction action)
        {
            Costs click = action.AbilityActivationSource == null ? Costs.ONE_CLICK : new Costs();
            switch (action.Type)
            {
                case PlayerActionType.ClickToDraw:
                case PlayerActionType.ClickForCredit:
                case PlayerActionType.Run:
                    return Costs.ONE_CLICK;
                case PlayerActionType.Advance:
                    return new Costs { Clicks = 1, Credits = 1 };
                case PlayerActionType.InstallRunner:
                    return Costs.Combine(click, GetInstallRunnerCardActionCost(action));
                case PlayerActionType.InstallCorp:
                    return Costs.Combine(click, action.Card1.Info.Type == CardType.ICE ? GetIceInstallActionCost(action, action.Server) : GetAssetOrAgendaInstallActionCost(action, action.Server));
                case PlayerActionType.PlayEventOrOp:
                    return GetEventOrOpPlayCostWithClick(action.Card1);
                case PlayerActionType.Rez:
                    return GetRezActionCost(action);
                case PlayerActionType.TagTrash:
                    return GetFinalTagTrashCost(action.Card1);
                case PlayerActionType.BasicAccessTrash:
                    return GetFinalCardAccessTrashCosts(action.Card1);
                case PlayerActionType.Activate:
                    return GetModifiedCostForPaidAbility(action.Ability, action.Card1);
                default:
                    return new Costs();
            }
        }

        private static Costs ApplyActionModifiers(Costs costs, AvailableAction action, bool isInstall)
        {
            if (action.IgnoreAllCosts || action.IgnoreCreditCosts || (isInstall && action.IgnoreInstallCosts))
            {
                costs.Credits = 0;
            }
            else
            {
                costs.Credits = Math.Max(0, costs.Credits + action.CreditCostModifier);
            }
            return costs;
        }

        /// <summary>
        /// How many cards one access of the server reaches: one at random from HQ, the top of R&D,
        /// all of Archives, every card in a remote's root.
        /// </summary>
        public int CalculateRandomAccessLimit(Server server)
        {
            if (server is HQ || server is RnD)
                return 1;
            if (server is Archives archives)
                return archives.Discard.Count;
            return server.Root.Count;
        }

        public int GetAvailableMemoryForProgram(CardInstance card)
        {
            return GetTotalFreeMemory();
        }
    }
}
