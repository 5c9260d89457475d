namespace Netrunner.Protocol
{
    /// <summary>
    /// The runner jacks out of the run or continues it.
    /// </summary>
    public class JackOutOrContinueDecisionRequest : DecisionRequest
    {
        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var choice = (baseResponse as JackOutOrContinueDecisionResponse)?.Choice;
            return choice == JackOutDecision.JackOut || choice == JackOutDecision.Continue;
        }
    }
}
