/*
 * Loads each listed card's large and small textures from Resources into two dictionaries keyed by
 * card id string, along with the card backs and a dev placeholder. LoadImagesForCards must run
 * before any getter, and the getters then only read those dictionaries and fields.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ImageCache
{
    public Texture2D CorpBack { get; private set; }
    public Texture2D CorpBackSmall { get; private set; }
    public Texture2D RunnerBack { get; private set; }

    private Dictionary<string, Texture2D> mLargeImages = new Dictionary<string, Texture2D>();
    private Dictionary<string, Texture2D> mSmallImages = new Dictionary<string, Texture2D>();
    private Texture2D mDevCardImage;
    
    public void LoadImagesForCards(IReadOnlyList<CardInfo> cards)
    {
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        foreach (CardInfo c in cards)
        {
            // Add throws on a repeated id, so a list with duplicates or a second load call fails.
            // A missing resource is stored as null.
            mLargeImages.Add(c.IdString, Resources.Load<Texture2D>("Images/" + c.IdString));
            mSmallImages.Add(c.IdString, Resources.Load<Texture2D>("SmallImages/" + c.IdString));
            if (c.IsDualFaced)
            {
                // Dual-faced cards also store their other face under the id plus "_flip", which
                // the Flip getters read.
                mLargeImages.Add(c.IdString + "_flip", Resources.Load<Texture2D>("Images/" + c.IdString + "_flip"));
                mSmallImages.Add(c.IdString + "_flip", Resources.Load<Texture2D>("SmallImages/" + c.IdString + "_flip"));
            }
        }

        CorpBack = Resources.Load<Texture2D>("CorpBack");
        CorpBackSmall = Resources.Load<Texture2D>("CorpBackSmall");
        RunnerBack = Resources.Load<Texture2D>("RunnerBack");
        mDevCardImage = Resources.Load<Texture2D>("DevCard");
        stopwatch.Stop();

        Debug.Log($"Loaded images for {cards.Count} supported cards in " +
                  $"{stopwatch.ElapsedMilliseconds}ms");
    }

    public Texture2D GetCardBackForSide(PlayerSide side)
    {
        // Any side other than Runner gets the Corp back.
        return side == PlayerSide.Runner ? RunnerBack : CorpBack;
    }
    
    public Texture2D GetSmallCardBackForSide(PlayerSide side)
    {
        // There is no small Runner back, so the full-size one is returned.
        return side == PlayerSide.Runner ? RunnerBack : CorpBackSmall;
    }

    public Texture2D GetCardImageOrNull(CardInfo info)
    {
        // Returns null for ids that were never loaded, where GetCardImage would throw.
        return mLargeImages.GetValueOrDefault(info.IdString);
    }

    public Texture2D GetCardImage(CardInfo info)
    {
        return mLargeImages[info.IdString];
    }

    public Texture2D GetSmallCardImage(CardInfo info)
    {
        // IDs at or above 420000 get the shared dev image without a dictionary lookup.
        if (info.ID >= 420000)
        {
            return mDevCardImage;
        }
        return mSmallImages[info.IdString];
    }

    public Texture2D GetCardImageFlip(CardInfo info)
    {
        return mLargeImages[info.IdString + "_flip"];
    }
    
    public Texture2D GetSmallCardImageFlip(CardInfo info)
    {
        return mSmallImages[info.IdString + "_flip"];
    }
}
