/*
 * Checks a subroutine selection sent as two parallel lists, card ids and subroutine indices, which
 * are paired up by position before the count, duplicate, offer and set-limit checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Pick subroutines (by index) of the offered cards, between Minimum and Maximum in total; at
    /// most MaxBreaksFromSet of them may come from MaxBreakSet.
    /// </summary>
    public class SelectSubroutinesRequest : DecisionRequest
    {
        public List<int> Cards = new List<int>();
        public List<List<int>> OptionsPerCard = new List<List<int>>();
        public int Minimum;
        public int Maximum;
        public List<int> MaxBreakSet;
        public int MaxBreaksFromSet;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var response = baseResponse as SelectSubroutinesResponse;
            if (response?.ChosenCards == null || response.ChosenIndices == null || response.ChosenCards.Count != response.ChosenIndices.Count)
                return false;
            // Pairs the lists into tuples, so Distinct compares whole pairs: the same index on two
            // different cards is allowed.
            var picks = response.ChosenCards.Zip(response.ChosenIndices).ToList();
            if (picks.Count < Minimum || picks.Count > Maximum || picks.Distinct().Count() != picks.Count)
                return false;
            // Cards and OptionsPerCard are parallel, so a card's position in Cards selects its
            // list of allowed indices.
            if (!picks.All(p => Cards.Contains(p.First) && OptionsPerCard[Cards.IndexOf(p.First)].Contains(p.Second)))
                return false;
            // A null MaxBreakSet sets no limit. The set holds subroutine indices, not cards: with
            // set [0] and MaxBreaksFromSet 1, the picks (5, 0) and (7, 0) are rejected.
            return MaxBreakSet == null || picks.Count(p => MaxBreakSet.Contains(p.Second)) <= MaxBreaksFromSet;
        }
    }
}
