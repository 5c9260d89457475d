using System.Collections.Generic;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Next Decision has arrived. Client should finish up animations related to earlier GameState(s),
    /// showing a settled game board and potentially briefly waiting before continuing.
    /// </summary>
    public class ServerToClientMessage
    {
        /// <summary>
        /// Acts as an envelope: any of the fields below may be filled in, and unused ones stay
        /// null.
        /// </summary>
        public int MessageId;

        /// <summary>
        /// A list, so one message can carry several states in a row for the client to play through.
        /// </summary>
        public List<GameStateModel> GameStates;
        public ServerToClientRequest Request;
        public List<GameLogEvent> GameLogEvents;

        public MatchCreatedMessage MatchCreatedMsg;
        public ConnectionInfoMessage ConnectionInfoMsg;
        public MatchEndedMessage MatchEndedMessage;
        public FriendMatchWaitingMessage FriendMatchWaitingMessage;
        public ErrorMessage ErrorMessage;
    }
}
