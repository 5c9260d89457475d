/*
 * Carries the ids of the cards the player chose.
 */
using System.Collections.Generic;

namespace Netrunner.Protocol
{
    public class ChooseCardsResponse : DecisionResponse
    {
        public List<int> ChosenCards;
    }
}
