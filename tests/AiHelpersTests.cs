/*
 * Tests the AI helper routines on their own: the random pick and list extensions, the search for
 * minimal weighted combinations, subroutine scoring with its end-the-run certainty, the choice of
 * the best subroutine, and the knowledge stream's card probabilities. Tests that need a game build
 * a fresh one through NewGameState. In that game every title is unique, so the expected numbers
 * can be traced by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Ai;
using Netrunner.Engine;
using Xunit;
using static Netrunner.Ai.StrategySubroutineSelector;

public class AiHelpersTests
{
    [Fact]
    public void RandomPicksAndListsKeepTheirBoundsAndUniqueListsNeverRepeat()
    {
        // Six options, 10 through 15.
        var options = Enumerable.Range(10, 6).ToList();
        // The lists are random, so the bounds are checked over 200 draws rather than once.
        for (int i = 0; i < 200; i++)
        {
            // Between 2 and 4 entries. Each must come from the options and none may appear twice.
            var unique = options.RandomUniqueList(2, 4);
            Assert.InRange(unique.Count, 2, 4);
            Assert.Equal(unique.Count, unique.Distinct().Count());
            Assert.All(unique, entry => Assert.Contains(entry, options));

            // A maximum above the list's size is capped at the size.
            Assert.InRange(options.RandomUniqueList(5, 9).Count, 5, 6);

            // Seven or eight entries drawn from six options must repeat some, so only membership
            // is checked.
            var repeated = options.RandomNonUniqueList(7, 8);
            Assert.InRange(repeated.Count, 7, 8);
            Assert.All(repeated, entry => Assert.Contains(entry, options));
        }

        // 300 draws from RandomInclusive(2, 4) must produce exactly 2, 3 and 4, so both ends are
        // reachable and nothing falls outside them.
        var picks = Enumerable.Range(0, 300).Select(i => CapriceRandomExtensions.RandomInclusive(2, 4)).Distinct().OrderBy(n => n);
        Assert.Equal(new[] { 2, 3, 4 }, picks);
        // An empty list has no entry to return, and the call must throw rather than return a
        // default.
        Assert.Throws<ArgumentException>(() => new List<int>().RandomEntry());
    }

    [Fact]
    public void MinimalCombinationsReachTheMinimumWithoutSpareOptionsAndStayUnderTheMaximum()
    {
        // Options 1..4 weigh 1, 2, 3, 5. [1,3] sums 4 but still reaches 3 without option 1, and
        // [4] or [2,3] pass the maximum.
        var combinations = WeightAlgorithms.MinimalCombinations(3, 4, new List<int> { 1, 2, 3, 4 }, new List<int> { 1, 2, 3, 5 });

        // [1,2] weighs 1+2=3 and [3] weighs 3. Both reach the minimum, and removing any option
        // from either drops it below 3.
        Assert.Equal(new[] { "1,2", "3" }, combinations.Select(c => string.Join(",", c)).OrderBy(s => s));
    }

    /// <summary>
    /// Each side's identity and twenty cards, every title held once.
    /// </summary>
    private static CGameState NewGameState()
    {
        // Indices 0 to 20 give 21 cards per side. Card 0 is the identity and the other 20 are
        // events titled by side and index, so no title repeats.
        var decks = new[] { PlayerSide.Corporation, PlayerSide.Runner }.Select(side =>
            Enumerable.Range(0, 21).Select(i => new CardInfo { Side = side, Type = i == 0 ? CardType.Identity : CardType.Event, Title = side + " " + i }).ToList()).ToList();
        return new GameSession(decks[0], decks[1], 1).GameState;
    }

    [Fact]
    public void SubroutinesScoreTheirEffectsAndHowSurelyTheyEndTheRunAndTheBestOfACertaintyIsFound()
    {
        // The expected scores below depend on this fresh state, with five cards and five credits
        // on the runner's side.
        var gameState = NewGameState();
        // The runner holds five cards and five credits.
        Assert.Equal(2, GetAggregateSubroutineScore(gameState, "Do 2 net damage.").Score);
        // Six net damage against a five-card hand scores 16, where two damage scores only 2.
        Assert.Equal(16, GetAggregateSubroutineScore(gameState, "Do 6 net damage.").Score);
        Assert.Equal(2, GetAggregateSubroutineScore(gameState, "Do 1 brain damage.").Score);
        Assert.Equal(1, GetAggregateSubroutineScore(gameState, "Trace 3. If successful, do 2 meat damage.").Score);
        // Passing Uncertain as the certainty makes a plain end-the-run score 1.5.
        Assert.Equal(1.5, GetAggregateSubroutineScore(gameState, "End the run.", EtrCertainty.Uncertain).Score);
        Assert.Equal(2.5, GetAggregateSubroutineScore(gameState, "The Runner loses 9 [credit].").Score);

        // A plain end-the-run is Definite, an end-the-run behind a condition is Uncertain, and a
        // trace that only gives a tag is None.
        Assert.Equal(EtrCertainty.Definite, GetAggregateSubroutineScore(gameState, "End the run.").Etr);
        Assert.Equal(EtrCertainty.Uncertain, GetAggregateSubroutineScore(gameState, "Do 1 net damage. If the trashed card has an odd printed cost, end the run.").Etr);
        Assert.Equal(EtrCertainty.None, GetAggregateSubroutineScore(gameState, "Trace 3. If successful, give the Runner 1 tag.").Etr);

        // The runner has no program installed, so trashing one can do nothing now.
        var subroutines = new List<string> { "Trash 1 installed program.", "Give the Runner 1 tag.", "End the run unless the Runner pays 1 credit.", "End the run." };
        // With Definite asked for, index 3, the unconditional end-the-run, is the one chosen.
        Assert.Equal(3, ChooseBestSubroutineIndex(gameState, subroutines, EtrCertainty.Definite, true));
        // Without the plain end-the-run, Uncertain picks index 2, the end-the-run the runner can
        // pay to avoid.
        Assert.Equal(2, ChooseBestSubroutineIndex(gameState, subroutines.Take(3).ToList(), EtrCertainty.Uncertain, true));
        // With None, the tag at index 1 beats trashing a program the runner does not have.
        Assert.Equal(1, ChooseBestSubroutineIndex(gameState, subroutines, EtrCertainty.None, true));
        // Only the trash and the tag remain, and neither meets Definite with false passed, so the
        // result is -1.
        Assert.Equal(-1, ChooseBestSubroutineIndex(gameState, subroutines.Take(2).ToList(), EtrCertainty.Definite, false));
        // The trash alone is not chosen under None, giving -1.
        Assert.Equal(-1, ChooseBestSubroutineIndex(gameState, subroutines.Take(1).ToList(), EtrCertainty.None, true));
        // With Undefined and false, the single subroutine at index 0 is returned.
        Assert.Equal(0, ChooseBestSubroutineIndex(gameState, subroutines.Take(1).ToList(), EtrCertainty.Undefined, false));
    }

    [Fact]
    public void SeeingTheOnlyCopyOfATitleStrikesItFromTheOtherSlotsWhichStillSumToOne()
    {
        var gameState = NewGameState();
        var knowledge = new AiKnowledgeStream(gameState);
        var seen = gameState.HQ.Hand[0];

        // The card in HQ's first slot is reported seen at its own index in the zone.
        knowledge.CardSeen(seen, CardInstanceZoneType.HQ, gameState.HQ, seen.GetIndexInZone());

        // Because each title exists only once, no other HQ slot may still hold the seen card. The
        // remaining chances must still sum to 1 to three places.
        var possible = knowledge.GetPossibleCards(gameState.HQ.Hand[1], gameState);
        Assert.DoesNotContain(seen, possible.Keys);
        Assert.Equal(1f, possible.Values.Sum(), 3);
    }
}
