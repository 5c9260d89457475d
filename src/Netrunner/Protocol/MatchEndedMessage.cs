/*
 * Carries the match winner, the reason it ended and any error text.
 */
namespace Netrunner.Protocol
{
    public class MatchEndedMessage
    {
        public PlayerSide Winner;

        public MatchEndReason Reason;

        public string Error;
    }
}
