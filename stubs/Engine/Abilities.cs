// Stand-in for the game's rules engine and server: abilities and their activations. The plain game
// has no card's own abilities, so a card's lists stay empty unless the state gives it some.
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
    public class Ability
    {
        public int AbilityId { get; set; }
        public string DescriptionString { get; set; }
        public Costs ActivationCost { get; set; } = new Costs();
        public List<Instruction> Instructions { get; set; } = new List<Instruction>();
    }

    /// <summary>
    /// One step of an ability. ResolutionTimeActionsFunc gives the actions it offers
    /// ResolutionTimeActionsPlayer when it resolves.
    /// </summary>
    public class Instruction
    {
        public NestedCost NestedCost { get; set; }
        public PlayerSide ResolutionTimeActionsPlayer { get; set; }
        public Func<AbilityInvocationData, IEnumerable<AvailableAction>> ResolutionTimeActionsFunc { get; set; } = data => Enumerable.Empty<AvailableAction>();
    }

    /// <summary>
    /// The game an ability is used in, the card it comes from and the card it targets.
    /// </summary>
    public class AbilityInvocationData
    {
        public CGameState GameState { get; }
        public TimingEngine TimingEngine { get; }
        public CardInstance SourceCard { get; set; }
        public CardInstance TargetCard { get; set; }

        public AbilityInvocationData(CGameState gameState, TimingEngine timingEngine)
        {
            GameState = gameState;
            TimingEngine = timingEngine;
        }
    }

    /// <summary>
    /// One use of an ability: a triggered instance waiting in a window, or one that is resolving.
    /// </summary>
    public class AbilityActivation
    {
        public int AbilityActivationId { get; }
        public Ability Ability { get; }
        public AbilityInvocationData Data { get; }

        public AbilityActivation(int abilityActivationId, Ability ability, AbilityInvocationData data)
        {
            AbilityActivationId = abilityActivationId;
            Ability = ability;
            Data = data;
        }
    }

    /// <summary>
    /// An ability that holds while its card is active, through its state effect.
    /// </summary>
    public class StaticAbility
    {
        public StateEffect StateEffect { get; set; }
    }

    /// <summary>
    /// The abilities a card has by its rules.
    /// </summary>
    public class CardRules
    {
        internal readonly List<Ability> mPaidAbilities = new List<Ability>();
        private readonly List<Ability> mPaidInterruptAbilities = new List<Ability>();
        private readonly List<StaticAbility> mStaticAbilities = new List<StaticAbility>();

        public List<Ability> GetPaidInterruptAbilities()
        {
            return mPaidInterruptAbilities;
        }

        public List<StaticAbility> GetStaticAbilities()
        {
            return mStaticAbilities;
        }
    }

    /// <summary>
    /// Checks an action an ability proposes against the game and gives it as the player would be
    /// offered it.
    /// </summary>
    public static class LegalActions
    {
        /// <summary>
        /// Gives the action back as a model when the player can pay its costs, and nothing when not.
        /// </summary>
        public static IEnumerable<AvailableActionModel> ProcessProposedAction(PlayerSide player, AvailableAction action, CGameState gameState)
        {
            if (!gameState.CanPayCosts(action.Card1, gameState.GetActionCost(action), SpendingType.None, player))
            {
                yield break;
            }
            yield return new AvailableActionModel
            {
                Type = action.Type,
                Card1Id = action.Card1?.InstanceID ?? -1,
                Card2Id = action.Card2?.InstanceID ?? -1,
                ServerId = action.Server?.InstanceID ?? -1,
                AbilityId = action.Ability?.AbilityId ?? -1,
                AbilityActivationSourceId = action.AbilityActivationSource?.AbilityActivationId ?? -1,
                TriggerId = action.PendingTrigger?.AbilityActivationId ?? -1,
                IgnoreAllCosts = action.IgnoreAllCosts,
                IgnoreCreditCosts = action.IgnoreCreditCosts,
                IgnoreInstallCosts = action.IgnoreInstallCosts,
                IgnoreAdditionalCosts = action.IgnoreAdditionalCosts,
                CreditCostModifier = action.CreditCostModifier,
                DestinationIndex = action.DestinationIndex
            };
        }
    }
}
