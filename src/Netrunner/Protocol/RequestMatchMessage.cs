/*
 * Carries both deck lists for asking to be matched into a game.
 */
namespace Netrunner.Protocol
{
    public class RequestMatchMessage
    {
        public string[] RunnerDeckList;
        public string[] CorpDeckList;
    }
}
