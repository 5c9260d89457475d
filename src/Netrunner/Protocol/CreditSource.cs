namespace Netrunner.Protocol
{
    /// <summary>
    /// Credits that can be spent, or are chosen to be spent, from one source; CardId names the
    /// card for a Card source.
    /// </summary>
    public class CreditSource
    {
        public CreditSourceType Type;
        public int Amount;
        public int CardId = -1;
    }
}
