/*
 * Accepts a named card when the response is a SelectCardNameResponse whose name is not blank and
 * not in ProhibitedCardNames.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Name a card; None in CardTypeRestriction allows any type.
    /// </summary>
    public class SelectCardNameRequest : DecisionRequest
    {
        public CardType CardTypeRestriction;
        public List<string> ProhibitedCardNames = new List<string>();

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var response = baseResponse as SelectCardNameResponse;
            // A name of only whitespace counts as blank, and List.Contains compares names exactly,
            // case included.
            return !string.IsNullOrWhiteSpace(response?.Name) && !ProhibitedCardNames.Contains(response.Name);
        }
    }
}
