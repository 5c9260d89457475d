/*
 * Validates a choice of option positions: the count must lie from Minimum to Maximum, no position
 * may repeat, and each must name an enabled option.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Pick between Minimum and Maximum of the enabled options, by position.
    /// </summary>
    public class SelectSimpleOptionRequest : DecisionRequest
    {
        public List<string> Options = new List<string>();
        public List<bool> EnabledOptions = new List<bool>();
        public int Minimum = 1;
        public int Maximum = 1;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var chosen = (baseResponse as SelectSimpleOptionResponse)?.ChosenIndices;
            // An index past the end of EnabledOptions counts as enabled. For example, with 3
            // options and EnabledOptions [true, false], index 2 passes and index 1 fails.
            return chosen != null && chosen.Count >= Minimum && chosen.Count <= Maximum && chosen.Distinct().Count() == chosen.Count
                && chosen.All(i => i >= 0 && i < Options.Count && (i >= EnabledOptions.Count || EnabledOptions[i]));
        }
    }
}
