/*
 * Carries the player's next access choice and a known card id.
 */
namespace Netrunner.Protocol
{
    public class ChooseNextAccessResponse : DecisionResponse
    {
        public NextAccessChoiceType ChoiceType;
        public int KnownCardId;
    }
}
