/*
 * Two setting scales; in both, Never is 0 and so the default.
 */
using Netrunner.Engine;

namespace Netrunner.Client
{
    public enum AutoTriggerType
    {
        Never,
        BestGuess,
        Always
    }

    public enum StopType
    {
        Never,
        Always,
        Bluff,
        IfPossible
    }
}
