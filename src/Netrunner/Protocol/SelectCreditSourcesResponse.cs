/*
 * Carries the credit sources and amounts the player chose to pay with.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol
{
    public class SelectCreditSourcesResponse : DecisionResponse
    {
        public List<CreditSource> ChosenSources;
    }
}
