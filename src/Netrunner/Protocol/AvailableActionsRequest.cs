/*
 * Accepts a response only when it is an AvailableActionsResponse whose ChosenAction is one of the
 * offered Actions, as List.Contains compares them.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Pick one of the offered actions.
    /// </summary>
    public class AvailableActionsRequest : DecisionRequest
    {
        public List<AvailableActionModel> Actions = new List<AvailableActionModel>();

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var response = baseResponse as AvailableActionsResponse;
            // A response of another type becomes null here, so it fails the check instead of
            // throwing.
            return response?.ChosenAction != null && Actions.Contains(response.ChosenAction);
        }
    }
}
