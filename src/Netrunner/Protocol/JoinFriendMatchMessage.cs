/*
 * Carries both deck lists and the code of the friend match to join.
 */
namespace Netrunner.Protocol
{
    public class JoinFriendMatchMessage
    {
        public string[] RunnerDeckList;
        public string[] CorpDeckList;
        public string FriendMatchCode;
    }
}
