namespace Netrunner.Protocol
{
    /// <summary>
    /// Pick a number from Minimum to Maximum, e.g. credits to spend on a trace.
    /// </summary>
    public class NumericDecisionRequest : DecisionRequest
    {
        public int Minimum;
        public int Maximum;
        public int MaxRunnerLinkIfTracing;

        public override bool IsSatisfiedBy(DecisionResponse baseResponse, Netrunner.Engine.GameSession gameSession)
        {
            var response = baseResponse as NumericDecisionResponse;
            return response != null && response.Value >= Minimum && response.Value <= Maximum;
        }
    }
}
