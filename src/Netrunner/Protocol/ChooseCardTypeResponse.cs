/*
 * Carries the card type the player chose.
 */
namespace Netrunner.Protocol
{
    public class ChooseCardTypeResponse : DecisionResponse
    {
        public CardType Choice;
    }
}
