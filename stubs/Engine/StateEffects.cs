// Stand-in for the game's rules engine and server: state effects, held by cards' static abilities.
namespace Netrunner.Engine
{
    /// <summary>
    /// An effect that holds while its owner is active.
    /// </summary>
    public class StateEffect
    {
        public CardInstance Owner { get; set; }

        public virtual bool ProhibitSubroutineBreak(CardInstance ice, CardInstance breaker, Ability subroutine)
        {
            return false;
        }

        /// <summary>
        /// Credits this effect adds to (or takes from) the cost of the given card.
        /// </summary>
        public virtual int GetCostModifier(CardInstance card)
        {
            return 0;
        }
    }

    public class CannotTrashState : StateEffect
    {
    }

    public class CannotStealState : StateEffect
    {
    }

    public class LoseAllAbilitiesState : StateEffect
    {
    }

    public class ProhibitRezState : StateEffect
    {
    }
}
