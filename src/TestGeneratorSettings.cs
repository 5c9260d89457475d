/*
 * Builds test decks from editable text, one card name per line, looking each name up in the card
 * database. AssembleDeck puts an identity first, falling back to a fixed one when the text names
 * none. It then pads the deck with filler cards in array order until the identity's minimum deck
 * size is met. The GetInvalid methods report names the database does not recognise.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class TestGeneratorSettings
{
    public bool EnableTestMode;

    /// <summary>
    /// Lists the names the database resolves to null. A bad name appears once for each line it is
    /// on.
    /// </summary>
    public List<string> GetInvalidExtraRunnerCards(CardDatabase db)
    {
        return Utilities.SplitTextIntoLines_NoBlanks(RunnerDeck)
            .Where(n => db.GetCardInfoFromName(n) == null)
            .ToList();
    }

    public List<string> GetInvalidExtraCorpCards(CardDatabase db)
    {
        return Utilities.SplitTextIntoLines_NoBlanks(CorpDeck)
            .Where(n => db.GetCardInfoFromName(n) == null)
            .ToList();
    }

    public List<CardInfo> GetRunnerDeckCards(CardDatabase db)
    {
        return AssembleDeck(db, RunnerDeck, "The Catalyst: Convention Breaker", mRunnerFillerCards);
    }

    public List<CardInfo> GetCorpDeckCards(CardDatabase db)
    {
        return AssembleDeck(db, CorpDeck, "The Syndicate: Profit over Principle", mFillerCorpCards);
    }

    private static List<CardInfo> AssembleDeck(CardDatabase db, string deckText, string fallbackIdName,
        string[] fillerCards)
    {
        List<CardInfo> deckCards = new List<CardInfo>();

        // Used when the text contains no identity card.
        CardInfo identityInfo = db.GetCardInfoFromName(fallbackIdName);

        foreach (string cardName in Utilities.SplitTextIntoLines_NoBlanks(deckText))
        {
            CardInfo info = db.GetCardInfoFromName(cardName);
            if (info == null)
            {
                Debug.LogError("Ignoring invalid card " + cardName);
                continue;
            }

            // Identity lines replace the current identity instead of joining the deck, so if there
            // are several, the last one wins.
            if (info.Type == CardType.Identity)
            {
                identityInfo = info;
                continue;
            }

            deckCards.Add(info);
        }

        // The identity counts toward the minimum size. With a minimum of 45 and 10 valid cards,
        // the list holds 11 entries and 34 fillers are appended.
        deckCards.Insert(0, identityInfo);

        int fillerIndex = 0;
        // Filler is taken from the start of the array on each call. If more is needed than the
        // array holds, indexing past its end throws.
        while (deckCards.Count < identityInfo.MinimumDeckSize)
        {
            deckCards.Add(db.GetCardInfoFromName(fillerCards[fillerIndex]));
            fillerIndex++;
        }

        return deckCards;
    }

    /// <summary>
    /// Deck text, one card name per line, blank lines dropped; each line adds one copy.
    /// </summary>
    public string CorpDeck = "";
    public string RunnerDeck = "";

    private string[] mRunnerFillerCards = new[]
    {
        "The Maker's Eye", "Sure Gamble", "Datasucker", "Akamatsu Mem Chip", "Datasucker",
        "Aesop's Pawnshop", "Inside Job", "Sure Gamble", "Inside Job", "Gordian Blade",
        "Magnum Opus", "Infiltration", "The Toolbox", "Sure Gamble", "Armitage Codebusting",
        "Infiltration", "Diesel", "Femme Fatale", "The Personal Touch", "Diesel", "Sacrificial Construct",
        "Aesop's Pawnshop", "The Toolbox", "Corroder", "Diesel", "Modded", "Akamatsu Mem Chip", "Modded",
        "The Personal Touch", "Modded", "Akamatsu Mem Chip", "The Maker's Eye", "Corroder",
        "Armitage Codebusting", "Sacrificial Construct", "The Toolbox", "The Maker's Eye",
        "Magnum Opus", "Tinkering", "Rabbit Hole", "Gordian Blade", "Armitage Codebusting", "Femme Fatale",
        "Aesop's Pawnshop", "Tinkering"
    };

    private string[] mFillerCorpCards = new[]
    {
        "Hedge Fund", "Ice Wall", "Shipment from Kaguya", "Beanstalk Royalties", "Hostile Takeover",
        "Melange Mining Corp.", "Heimdall 1.0", "PAD Campaign", "Priority Requisition", "Beanstalk Royalties",
        "Scorched Earth", "Data Raven", "Enigma", "Archer", "Hostile Takeover", "Shadow", "Hedge Fund",
        "Wall of Static", "Viktor 1.0", "Private Security Force", "Hadrian's Wall", "SEA Source",
        "Scorched Earth", "Enigma", "Aggressive Negotiation", "Ice Wall", "Posted Bounty", "Private Security Force",
        "Melange Mining Corp.", "Shadow", "Viktor 1.0", "Hadrian's Wall", "Priority Requisition", "Archer",
        "Wall of Static", "Hedge Fund", "Private Security Force", "PAD Campaign", "Shadow", "Ice Wall",
        "Hostile Takeover", "Scorched Earth", "Data Raven", "Wall of Static", "Enigma", "Beanstalk Royalties",
        "Priority Requisition", "Aggressive Negotiation", "Posted Bounty"
    };
}
