/*
 * Carries one card ability's id, text and unmodified cost string.
 */
namespace Netrunner.Protocol
{
    public class AbilityModel
    {
        public int AbilityId;
        public string Text;

        public string UnmodifiedCostString;
    }
}
