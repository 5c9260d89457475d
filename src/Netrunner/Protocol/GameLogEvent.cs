/*
 * Carries one game log line with its text, a verbosity level and a category. It also names the
 * side that caused the line and the side allowed to see it.
 */
namespace Netrunner.Protocol
{
    public class GameLogEvent
    {
        public enum EventVerbosity
        {
            Verbose,
            Standard
        }
        public enum EventCategory
        {
            Unknown,
            PlayerAction,
            ResolutionChoice,
            Rules,
            Effect,
            DevTool
        }

        public EventVerbosity Verbosity;
        public EventCategory Category;
        public PlayerSide SourcePlayer;
        public PlayerSide VisibleToPlayer;
        public string Text;
    }
}
