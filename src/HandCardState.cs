/// <summary>
/// States of a card in hand; Borrowed is 0, the default.
/// </summary>
public enum HandCardState
{
    Borrowed,
    TileToCard,
    Returning,
    InHand
}
