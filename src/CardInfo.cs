using System.Collections.Generic;

/// <summary>
/// One card's printed facts, as the card data file holds them.
/// </summary>
public class CardInfo
{
    public int ID;
    public string IdString;
    public string Title;
    public PlayerSide Side;
    public CardType Type;
    public Faction Faction;
    public int Cost;
    public List<Subtype> SubTypes = new List<Subtype>();
    public bool IsUnique;
    public int AgendaPoints;
    public int AdvancementRequirement;
    public int Strength;
    /// <summary>
    /// Null for a card that cannot be trashed when accessed.
    /// </summary>
    public int? TrashCost;
    public int MemoryCost;
    public List<string> Subroutines = new List<string>();
    public int MinimumDeckSize;
    public bool IsDualFaced;

    public override string ToString()
    {
        return Title;
    }
}
