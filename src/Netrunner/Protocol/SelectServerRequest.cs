using System.Collections.Generic;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Pick one of the offered servers by id.
    /// </summary>
    public class SelectServerRequest : DecisionRequest
    {
        public List<int> OptionIds = new List<int>();

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var response = baseResponse as SelectServerResponse;
            return response != null && OptionIds.Contains(response.Choice);
        }
    }
}
