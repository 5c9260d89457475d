/*
 * Carries the player's cards arranged as an ordered list of groups.
 */
namespace Netrunner.Protocol
{
    using System.Collections.Generic;

    public class GroupCardsResponse : DecisionResponse
    {
        public List<List<int>> OrderedGroups;
    }
}
