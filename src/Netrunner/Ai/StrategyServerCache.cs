using Netrunner.Protocol;

namespace Netrunner.Ai
{
    /// <summary>
    /// What the runner worked out for one server this decision: how much a run there is worth,
    /// the action that starts it, the action type the run must end with and the extra accesses it
    /// brings.
    /// </summary>
    public class StrategyServerCache
    {
        public double Potential;
        public AvailableActionModel BestAction;
        public PlayerActionType RequiredFinalActionType;
        public int ExtraAccesses;
    }
}
