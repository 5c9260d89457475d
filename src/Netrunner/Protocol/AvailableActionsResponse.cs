namespace Netrunner.Protocol
{
    /// <summary>
    /// Carries the action the player picked from the offered actions.
    /// </summary>
    public class AvailableActionsResponse : DecisionResponse
    {
        public AvailableActionModel ChosenAction;
    }
}
