using System.Collections.Generic;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Pick where the next access comes from: HQ, R&amp;D, or one of the known cards.
    /// </summary>
    public class ChooseNextAccessRequest : DecisionRequest
    {
        public List<NextAccessChoiceType> AvailableTypes = new List<NextAccessChoiceType>();
        public List<int> KnownCardIds = new List<int>();

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var response = baseResponse as ChooseNextAccessResponse;
            return response != null && AvailableTypes.Contains(response.ChoiceType)
                && (response.ChoiceType != NextAccessChoiceType.KnownCard || KnownCardIds.Contains(response.KnownCardId));
        }
    }
}
