/*
 * Carries both deck lists for starting a new friend match.
 */
namespace Netrunner.Protocol
{
    public class RequestFriendMatchMessage
    {
        public string[] RunnerDeckList;
        public string[] CorpDeckList;
    }
}
