using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Every supported card, loaded from the card data file that ships beside the program.
/// </summary>
public class CardDatabase
{
    private readonly List<CardInfo> mCards;
    private readonly Dictionary<string, CardInfo> mCardsByTitle;

    public CardDatabase()
    {
        mCards = JsonConvert.DeserializeObject<List<CardInfo>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Cards.json")));
        mCardsByTitle = mCards.ToDictionary(c => c.Title);
    }

    /// <summary>
    /// Null for a title the database lacks.
    /// </summary>
    public CardInfo GetCardInfoFromName(string name)
    {
        return mCardsByTitle.GetValueOrDefault(name.Trim());
    }

    public List<CardInfo> GetSupportedCards()
    {
        return mCards;
    }
}
