using System.Collections.Generic;
using System.Linq;
using Netrunner.Ai;
using Xunit;

public class AiHelpersTests
{
    [Fact]
    public void RandomListsKeepTheirCountWithinBoundsAndUniqueListsNeverRepeat()
    {
        var options = Enumerable.Range(10, 6).ToList();
        for (int i = 0; i < 200; i++)
        {
            var unique = options.RandomUniqueList(2, 4);
            Assert.InRange(unique.Count, 2, 4);
            Assert.Equal(unique.Count, unique.Distinct().Count());
            Assert.All(unique, entry => Assert.Contains(entry, options));

            // A maximum above the list's size is capped at the size.
            Assert.InRange(options.RandomUniqueList(5, 9).Count, 5, 6);

            var repeated = options.RandomNonUniqueList(7, 8);
            Assert.InRange(repeated.Count, 7, 8);
            Assert.All(repeated, entry => Assert.Contains(entry, options));
        }
    }

    [Fact]
    public void MinimalCombinationsReachTheMinimumWithoutSpareOptionsAndStayUnderTheMaximum()
    {
        // Options 1..4 weigh 1, 2, 3, 5. [1,3] sums 4 but still reaches 3 without option 1, and
        // [4] or [2,3] pass the maximum.
        var combinations = WeightAlgorithms.MinimalCombinations(3, 4, new List<int> { 1, 2, 3, 4 }, new List<int> { 1, 2, 3, 5 });

        Assert.Equal(new[] { "1,2", "3" }, combinations.Select(c => string.Join(",", c)).OrderBy(s => s));
    }
}
