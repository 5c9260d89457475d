/*
 * Checks that one shared card database turns deck text into card lists and reports the lines it
 * cannot resolve. It also checks that the database's supported cards feed an image cache, and that
 * every card title written in the AI source files is in the database. The database is a static
 * field built once, and these tests only read from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class CardDatabaseTests
{
    /// <summary>
    /// Built once for the class; no test here changes it.
    /// </summary>
    private static readonly CardDatabase mDb = new CardDatabase();

    [Fact]
    public void DecksAreAssembledFromDeckText()
    {
        // The runner text has a misspelled line, an empty line and a correct line. The corp text
        // names its identity second.
        var settings = new TestGeneratorSettings
        {
            RunnerDeck = "Carmen\nSure Gambel\n\nSure Gamble",
            CorpDeck = "Brân 1.0\nHaas-Bioroid: Precision Design\n"
        };

        // The runner list opens with an identity the text never names, then Carmen and a single
        // Sure Gamble. The misspelled line and the empty line add nothing.
        List<CardInfo> runner = settings.GetRunnerDeckCards(mDb);
        Assert.Equal(new[] { "The Catalyst: Convention Breaker", "Carmen", "Sure Gamble", "The Maker's Eye" },
            runner.Take(4).Select(c => c.Title));
        Assert.Equal(45, runner.Count);

        List<CardInfo> corp = settings.GetCorpDeckCards(mDb);
        // The identity comes first even though the text lists it second.
        Assert.Equal(new[] { "Haas-Bioroid: Precision Design", "Brân 1.0", "Hedge Fund" },
            corp.Take(3).Select(c => c.Title));
        Assert.Equal(45, corp.Count);
        // Settings with neither deck text assigned are expected to give 49 corp cards rather than
        // 45.
        Assert.Equal(49, new TestGeneratorSettings().GetCorpDeckCards(mDb).Count);
    }

    [Fact]
    public void InvalidCardListsNameTheUnresolvedLines()
    {
        // Lines are split on both "\r\n" and "\n", the padded name is trimmed and empty lines are
        // skipped. Only lines that name no card are returned, spelled as written.
        var settings = new TestGeneratorSettings { RunnerDeck = "Sure Gamble\r\nSure Gambel\n", CorpDeck = " Hedge Fund \n\nIce Wal" };

        Assert.Equal(new[] { "Sure Gambel" }, settings.GetInvalidExtraRunnerCards(mDb));
        Assert.Equal(new[] { "Ice Wal" }, settings.GetInvalidExtraCorpCards(mDb));
    }

    [Fact]
    public void ImageCacheHoldsEveryCardAndThePlaceholders()
    {
        var dualFaced = new CardInfo { ID = 1, IdString = "dual", IsDualFaced = true };
        var devCard = new CardInfo { ID = 420000, IdString = "420000" };
        var unknown = new CardInfo { ID = 2, IdString = "unknown" };
        CardInfo sureGamble = mDb.GetCardInfoFromName("Sure Gamble");
        var cache = new ImageCache();
        // The cache is loaded with the supported cards plus dualFaced; devCard and unknown are
        // never passed in.
        cache.LoadImagesForCards(mDb.GetSupportedCards().Append(dualFaced).ToList());

        // For a card the cache never saw, the OrNull lookup returns null while the plain lookup
        // throws.
        Assert.Null(cache.GetCardImageOrNull(unknown));
        Assert.Throws<KeyNotFoundException>(() => cache.GetCardImage(unknown));
        // Sure Gamble was loaded, so its lookup does not throw even though the image it returns is
        // null.
        Assert.Null(cache.GetCardImage(sureGamble));
        Assert.Null(cache.GetSmallCardImageFlip(dualFaced));
        // The flip image has an entry only for the dual-faced card, so asking for one on a
        // single-faced card throws.
        Assert.Throws<KeyNotFoundException>(() => cache.GetCardImageFlip(sureGamble));
        // The card with ID 420000 was never loaded, yet its small image is non-null; the unloaded
        // unknown card throws instead.
        Assert.NotNull(cache.GetSmallCardImage(devCard));
        Assert.Throws<KeyNotFoundException>(() => cache.GetSmallCardImage(unknown));
        Assert.NotNull(cache.GetCardBackForSide(PlayerSide.Runner));
        // The full-size corp back is the CorpBack field, the small runner back is the same object
        // as RunnerBack, and the small corp back is CorpBackSmall.
        Assert.Same(cache.CorpBack, cache.GetCardBackForSide(PlayerSide.Corporation));
        Assert.Same(cache.RunnerBack, cache.GetSmallCardBackForSide(PlayerSide.Runner));
        Assert.Same(cache.CorpBackSmall, cache.GetSmallCardBackForSide(PlayerSide.Corporation));
        Assert.NotNull(cache.CorpBackSmall);
    }

    [Fact]
    public void EveryTitleTheAiNamesIsInTheDatabase()
    {
        // Walks up the parent folders from the test output folder until one contains
        // src/Netrunner/Ai. If none does, GetDirectoryName reaches null at the root and
        // Path.Combine throws.
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "src", "Netrunner", "Ai")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        // Captures the string literal after either AddCardStrategyHint( or Title == / Title !=,
        // allowing backslash escapes inside it. For example, Title != "Sure Gamble" captures Sure
        // Gamble, and Regex.Unescape turns sequences such as \" back into their characters.
        var named = new Regex(@"(?:AddCardStrategyHint\(|Title\s*[!=]=\s*)""((?:[^""\\]|\\.)*)""");
        List<string> titles = Directory.GetFiles(Path.Combine(dir, "src", "Netrunner", "Ai"), "*.cs")
            .SelectMany(f => named.Matches(File.ReadAllText(f)))
            .Select(m => Regex.Unescape(m.Groups[1].Value))
            .ToList();

        // Requiring more than 100 titles means a wrong folder or a pattern that matches nothing
        // fails here, instead of passing with an empty list.
        Assert.True(titles.Count > 100);
        Assert.DoesNotContain(titles, t => mDb.GetCardInfoFromName(t) == null);
    }
}
