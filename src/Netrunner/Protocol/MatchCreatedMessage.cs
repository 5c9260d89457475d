/*
 * Carries the new match's id and the side given to this player.
 */
using System;

namespace Netrunner.Protocol
{
    public class MatchCreatedMessage
    {
        public Guid MatchId;
        public PlayerSide AssignedSide;
    }
}
