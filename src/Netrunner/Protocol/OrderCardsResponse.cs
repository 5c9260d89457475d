/*
 * Carries card ids in the order the player arranged them.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol
{
    public class OrderCardsResponse : DecisionResponse
    {
        public List<int> OrderedCardIds;
    }
}
