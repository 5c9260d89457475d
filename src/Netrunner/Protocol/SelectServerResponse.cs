/*
 * Carries the id of the server the player chose.
 */
namespace Netrunner.Protocol
{
    public class SelectServerResponse : DecisionResponse
    {
        public int Choice;
    }
}
