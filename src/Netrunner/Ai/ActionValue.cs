/*
 * Pairs an available action with a numeric value; the constructor sets both, and both fields stay
 * publicly writable.
 */
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    public class ActionValue
    {
        public AvailableActionModel Action;
        public double Value;

        public ActionValue(AvailableActionModel action, double value)
        {
            Action = action;
            Value = value;
        }
    }
}
