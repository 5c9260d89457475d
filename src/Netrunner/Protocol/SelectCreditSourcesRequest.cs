using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Resolve a paid ability that needs a player to pay additional credits.
    /// </summary>
    public class SelectCreditSourcesRequest : DecisionRequest {
        /// <summary>
        /// Validation accepts a response only if its chosen amounts add up to exactly this total,
        /// no more and no less.
        /// </summary>
        public int AmountToPay;
        public List<CreditSource> LegalSources;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var response = baseResponse as SelectCreditSourcesResponse;
            if(response == null)
                return false;
            
            // total credits should be AmountToPay
            if(response.ChosenSources.Sum(x => x.Amount) != AmountToPay)
                return false;

            // every credit source should be from LegalSources, and have the amount be within the limit of LegalSources
            foreach(var src in response.ChosenSources)
            {
                CreditSource limit;
                // Card sources are matched by both type and card id, and every other type by type
                // alone. So at most one non-card source of each type counts as a limit.
                if(src.Type == CreditSourceType.Card)
                    limit = LegalSources.FirstOrDefault(x => x.Type == src.Type && x.CardId == src.CardId);
                else
                    limit = LegalSources.FirstOrDefault(x => x.Type == src.Type);

                // The entries naming the same source are checked together against its limit. A
                // negative amount is always rejected.
                int sourceTotal = response.ChosenSources.Where(x => x.Type == src.Type && (src.Type != CreditSourceType.Card || x.CardId == src.CardId)).Sum(x => x.Amount);
                if(limit == null || (src.Amount < 0 || sourceTotal > limit.Amount))
                    return false;
            }
            return true;
        }
    }
}
