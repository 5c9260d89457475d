/*
 * Carries the indices of the simple options the player picked.
 */
namespace Netrunner.Protocol
{
    using System.Collections.Generic;

    public class SelectSimpleOptionResponse : DecisionResponse
    {
        public List<int> ChosenIndices;
    }
}
