namespace Netrunner.Protocol
{
    /// <summary>
    /// Base type for everything the game asks of a player.
    /// </summary>
    public class RequestBase
    {
    }
}
