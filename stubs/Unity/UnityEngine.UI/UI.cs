// Stand-in for Unity: the UI components (Selectable, Button, Graphic, Image, ScrollRect). Nothing is
// drawn; each holds the state the project sets. A click is onClick.Invoke(), which, as in Unity,
// does not itself check interactable.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent mOnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => mOnClick;

        /// <summary>
        /// A clone gets its own click event: listeners added at run time are not copied.
        /// </summary>
        internal override Component CloneTo(GameObject gameObject)
        {
            var copy = (Button)base.CloneTo(gameObject);
            copy.mOnClick = new ButtonClickedEvent();
            return copy;
        }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1)
        };
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 normalizedPosition { get; set; }
    }
}
