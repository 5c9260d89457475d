/*
 * Carries chosen subroutines as two parallel lists of card ids and subroutine indices. It also
 * builds such a response for a request that offers exactly one card.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol
{
    public class SelectSubroutinesResponse : DecisionResponse
    {
        public List<int> ChosenCards;
        public List<int> ChosenIndices;

        public static SelectSubroutinesResponse FromRequestAndSubList(DecisionRequest request, List<int> subIndices)
        {
            var req = request as SelectSubroutinesRequest;
            Asserts.NotNull(req);

            // Single throws unless the request holds exactly one card. For card 7 and indices [0,
            // 2], the result is ChosenCards [7, 7] and ChosenIndices [0, 2], a new list separate
            // from the argument.
            int cardId = req.Cards.Single();

            var resp = new SelectSubroutinesResponse();
            resp.ChosenCards = Enumerable.Repeat(cardId, subIndices.Count).ToList();
            resp.ChosenIndices = subIndices.ToList();

            return resp;
        }
    }
}
