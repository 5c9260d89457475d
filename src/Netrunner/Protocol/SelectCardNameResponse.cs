/*
 * Carries the card name the player selected or typed.
 */
namespace Netrunner.Protocol
{
    public class SelectCardNameResponse : DecisionResponse
    {
        public string Name;
    }
}
