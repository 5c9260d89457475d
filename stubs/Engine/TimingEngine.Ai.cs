// Stand-in for the game's rules engine and server: what the timing engine tells of its states,
// triggers and subroutines. The plain game has no triggered abilities, so no trigger ever waits.
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Engine
{
    public partial class TimingEngine
    {
        /// <summary>
        /// The current turn, at the bottom; empty before the first turn.
        /// </summary>
        public List<RulesStateMachine> DEBUG_GetStateStack()
        {
            var stack = new List<RulesStateMachine>();
            var turn = GetCurrentTurn();
            if (turn != null)
                stack.Add(turn);
            return stack;
        }

        public Turn GetCurrentTurn()
        {
            return mActivePlayer == PlayerSide.None ? null : new Turn(mActivePlayer);
        }

        public AbilityActivation GetExecutingAbilityActivation()
        {
            return DEBUG_GetStateStack().OfType<ExecutionContext>().LastOrDefault()?.AbilityActivation;
        }

        public List<AbilityActivation> GetActivatableReactionWindowInstances()
        {
            return new List<AbilityActivation>();
        }

        public List<AbilityActivation> GetPreventionTriggerInstances()
        {
            return new List<AbilityActivation>();
        }

        public bool InReactionWindow()
        {
            return GetActivatableReactionWindowInstances().Count > 0;
        }

        /// <summary>
        /// -1 while no subroutine of the encountered ice is resolving.
        /// </summary>
        public int GetResolvingSubroutineIndex()
        {
            return mResolvingSubroutineIndex;
        }

        /// <summary>
        /// One entry for each subroutine of the encountered ice, true where it is broken.
        /// </summary>
        public List<bool> GetBrokenSubroutines()
        {
            return mBrokenSubroutines.ToList();
        }
    }
}
