// Stand-in for the game's rules engine and server: the states the timing engine stacks up.
using Netrunner.Engine;

namespace Netrunner.Engine
{
    /// <summary>
    /// One state on the timing engine's stack.
    /// </summary>
    public class RulesStateMachine
    {
    }

    /// <summary>
    /// A basic action being carried out: its costs paid, then resolved.
    /// </summary>
    public class ActionProcedure : RulesStateMachine
    {
        public AvailableAction PendingAction { get; }
        public ActionProcedureState ActionProcedureState { get; set; }

        public ActionProcedure(AvailableAction pendingAction)
        {
            PendingAction = pendingAction;
        }
    }

    /// <summary>
    /// One player's turn, at the bottom of the state stack.
    /// </summary>
    public class Turn : RulesStateMachine
    {
        public PlayerSide ActivePlayer { get; }

        public Turn(PlayerSide activePlayer)
        {
            ActivePlayer = activePlayer;
        }
    }
}

namespace Netrunner
{
    /// <summary>
    /// An ability resolving. It is not in Netrunner.Engine, whose users also import System.Threading
    /// with its own ExecutionContext.
    /// </summary>
    public class ExecutionContext : RulesStateMachine
    {
        public AbilityActivation AbilityActivation { get; }

        public ExecutionContext(AbilityActivation abilityActivation)
        {
            AbilityActivation = abilityActivation;
        }
    }
}
