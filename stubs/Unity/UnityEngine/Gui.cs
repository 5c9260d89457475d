// Stand-in for Unity: immediate-mode GUI (Event, GUI, GUILayout). Nothing is drawn and layout
// options carry no size; the host sets Event.current before each OnGUI call.
namespace UnityEngine
{
    public enum EventType
    {
        KeyDown = 4,
        Repaint = 7
    }

    public class Event
    {
        private static readonly Event mMasterEvent = new Event { type = EventType.Repaint };
        private static Event mCurrent = mMasterEvent;

        /// <summary>
        /// As in Unity, setting null falls back to the master event (here a blank repaint).
        /// </summary>
        public static Event current
        {
            get => mCurrent;
            set => mCurrent = value ?? mMasterEvent;
        }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
    }

    public static class GUI
    {
        private static string mNextControlName;
        private static string mFocusedControl;

        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text)
        {
        }

        public delegate void WindowFunction(int id);

        /// <summary>
        /// The window's function fills it at once; nothing moves the window, so its rect comes back.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            func(id);
            return clientRect;
        }

        public static void SetNextControlName(string name)
        {
            mNextControlName = name;
        }

        public static void FocusControl(string name)
        {
            mFocusedControl = name;
        }

        /// <summary>
        /// A text field takes the typed character of a key event while it has the focus.
        /// </summary>
        internal static string TextField(string text)
        {
            bool focused = mNextControlName != null && mNextControlName == mFocusedControl;
            mNextControlName = null;
            Event e = Event.current;
            return focused && e.type == EventType.KeyDown && e.character != '\0' ? text + e.character : text;
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption();

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GUI.TextField(text);
        }

        /// <summary>
        /// There is no content to scroll, so the position comes back as given.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void Space(float pixels)
        {
        }
    }
}
