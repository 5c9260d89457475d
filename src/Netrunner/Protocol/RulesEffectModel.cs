/*
 * Carries an active rules effect's id, its text and its source id.
 */
namespace Netrunner.Protocol
{
    public class RulesEffectModel
    {
        public int EffectId;
        public string Text;
        public int Source;
    }
}
