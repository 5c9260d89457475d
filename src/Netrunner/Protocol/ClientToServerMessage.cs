/*
 * Wraps one client message. Each field holds a different kind of payload: a decision response, a
 * match request, a friend-match create or join, or a concession.
 */
namespace Netrunner.Protocol
{
    public class ClientToServerMessage
    {
        public ClientToServerResponse Response;

        public RequestMatchMessage RequestMatchMsg;
        public RequestFriendMatchMessage RequestFriendMatchMsg;
        public JoinFriendMatchMessage JoinFriendMatchMsg;

        public ConcedeMessage ConcedeMsg;
    }
}
