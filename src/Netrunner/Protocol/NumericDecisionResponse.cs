/*
 * Carries one whole number that the player entered or picked.
 */
namespace Netrunner.Protocol
{

    public class NumericDecisionResponse : DecisionResponse
    {
        public int Value;
    }
}
