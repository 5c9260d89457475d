namespace Netrunner.Protocol
{
    /// <summary>
    /// One decision the game waits on; the session checks each response with IsSatisfiedBy before
    /// it applies it.
    /// </summary>
    public class DecisionRequest : RequestBase
    {
        public PlayerSide DecidingPlayer;

        public virtual bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            return baseResponse != null;
        }
    }
}
