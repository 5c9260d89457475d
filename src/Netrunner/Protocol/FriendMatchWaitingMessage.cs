/*
 * Carries the code that another player uses to join a friend match.
 */
namespace Netrunner.Protocol
{
    public class FriendMatchWaitingMessage
    {
        public string FriendMatchCode;
    }
}
