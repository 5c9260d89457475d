using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Pick between MinToChoose and MaxToChoose of the offered cards.
    /// </summary>
    public class ChooseCardsRequest : DecisionRequest
    {
        public ChooseCardsRequestReason Reason;
        public List<int> OptionIds = new List<int>();
        public int MinToChoose;
        public int MaxToChoose;
        public bool AllowDuplicates;
        public List<ChooseCardsConstraint> Constraints = new List<ChooseCardsConstraint>();

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var chosen = (baseResponse as ChooseCardsResponse)?.ChosenCards;
            if (chosen == null || chosen.Count < MinToChoose || chosen.Count > MaxToChoose)
                return false;
            if (!chosen.All(OptionIds.Contains) || (!AllowDuplicates && chosen.Distinct().Count() != chosen.Count))
                return false;
            // Each constraint weighs the chosen options; the weights sit at the options' positions.
            return Constraints.All(c =>
            {
                int sum = chosen.Sum(id => c.Weights[OptionIds.IndexOf(id)]);
                return sum >= c.MinimumSum && sum <= c.MaximumSum;
            });
        }
    }

    /// <summary>
    /// A bound on the summed weights of the chosen cards, e.g. memory to free up.
    /// </summary>
    public class ChooseCardsConstraint
    {
        public string Category;
        public List<int> Weights = new List<int>();
        public int MinimumSum;
        public int MaximumSum;
    }
}
