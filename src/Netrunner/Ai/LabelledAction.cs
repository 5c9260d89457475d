using Netrunner.Protocol;

namespace Netrunner.Ai
{
    /// <summary>
    /// An action with the reason it was ranked where it is.
    /// </summary>
    public class LabelledAction
    {
        public AvailableActionModel Action;
        public string Label;

        public LabelledAction(AvailableActionModel action, string label)
        {
            Action = action;
            Label = label;
        }
    }
}
