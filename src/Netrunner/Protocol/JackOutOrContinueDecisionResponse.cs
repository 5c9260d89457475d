/*
 * Carries the player's choice between jacking out and continuing.
 */
namespace Netrunner.Protocol
{
    public class JackOutOrContinueDecisionResponse : DecisionResponse
    {
        public JackOutDecision Choice;
    }
}
