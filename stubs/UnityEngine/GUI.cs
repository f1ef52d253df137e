// Engine stand-in: immediate-mode GUI drawn as text. Each control is written to the frame's text
// screen (a horizontal group on one line; [button], [*tinted button*], (disabled button),
// <text field>) and gets a rect of its own; typed input clicks, hovers and types into controls by
// their text. Own code, only the members the project calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }
    public class Event {
        public static Event current { get; internal set; } = new Event();
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; } = new Vector2(-1, -1);
    }

    public class GUIStyle {
        public string name { get; set; } = "";
        public static GUIStyle none { get; } = new GUIStyle();
    }
    public class GUISkin : ScriptableObject {
        public GUIStyle box = new GUIStyle { name = "box" }, button = new GUIStyle { name = "button" }, verticalScrollbar = new GUIStyle { name = "verticalscrollbar" };
        /// <summary>
        /// Only box, button and verticalscrollbar can be found here, whereas Unity's skin also
        /// searches its other built-in and custom styles.
        /// </summary>
        public GUIStyle FindStyle(string styleName) => Array.Find(new[] { box, button, verticalScrollbar }, s => s?.name == styleName);
    }
    public class GUIContent {
        public string text;
        public Texture image;
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }
    public sealed class GUILayoutOption { }

    public static class GUI {
        static GUISkin m_skin, defaultSkin;
        public static GUISkin skin {
            get => m_skin ? m_skin : defaultSkin ? defaultSkin : defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
            set => m_skin = value;
        }
        public static bool enabled { get; set; } = true;
        public static Color backgroundColor { get; set; } = Color.white;
        /// <summary>
        /// Draws nothing here, unlike Unity, which paints the texture into the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        static StringBuilder text = new StringBuilder();
        static Stack<bool> horizontal = new Stack<bool>();
        static bool lineOpen;
        static int controls;
        internal static Rect lastRect;

        internal static void BeginScreen() { text.Clear(); controls = 0; }
        internal static string EndScreen() => text.ToString().TrimEnd();
        internal static void BeginGUI() {
            enabled = true; backgroundColor = Color.white; m_skin = null;
            horizontal.Clear(); lineOpen = false;
        }
        internal static void Begin(bool isHorizontal) { horizontal.Push(isHorizontal); lineOpen = false; }
        internal static void End() { if (horizontal.Count > 0) horizontal.Pop(); lineOpen = false; }

        // A debug text in the world, for RuntimeDebugDraw.
        internal static void WriteLine(string s) { text.Append(s).Append('\n'); lineOpen = false; }

        internal static Rect Control(string shown, string label) {
            if (lineOpen) text.Append("  ");
            else if (text.Length > 0 && text[text.Length - 1] != '\n') text.Append('\n');
            text.Append(shown);
            lineOpen = horizontal.Count > 0 && horizontal.Peek();
            if (!lineOpen) text.Append('\n');
            // Every control gets a fixed 300 by 20 rect, the nth one at y 20·n, whereas Unity's
            // layout sizes rects from content and options.
            lastRect = new Rect(0, 20 * controls++, 300, 20);
            if (Input.hover != null && Matches(label, Input.hover)) {
                Event.current.mousePosition = lastRect.center;
                Input.hover = null;
            }
            return lastRect;
        }

        static bool Matches(string label, string typed) => label == typed || label.StartsWith(typed + " ");

        internal static bool Button(string label) {
            bool tinted = backgroundColor != Color.white;
            Control(!enabled ? "(" + label + ")" : tinted ? "[*" + label + "*]" : "[" + label + "]", label);
            if (!enabled || Input.click == null || !Matches(label, Input.click)) return false;
            Input.click = null;
            return true;
        }

        internal static string TextField(string value) {
            if (enabled && Input.typed != null) { value = Input.typed; Input.typed = null; }
            Control("<" + value + ">", value);
            return value;
        }
    }

    public static class GUILayout {
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Control(text, text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(text);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Button(content.text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.TextField(text);
        public static void FlexibleSpace() { }
        /// <summary>
        /// The scroll position comes back unchanged, so nothing scrolls, unlike Unity, which
        /// returns the position the user dragged to.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) {
            GUI.Begin(false);
            return scrollPosition;
        }
        public static void EndScrollView() => GUI.End();
        public static void BeginHorizontal(params GUILayoutOption[] options) => GUI.Begin(true);
        public static void EndHorizontal() => GUI.End();
        /// <summary>
        /// These options carry no size and no control reads them, whereas in Unity they set a
        /// control's width, height or stretching.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        public class HorizontalScope : IDisposable {
            public HorizontalScope(params GUILayoutOption[] options) { GUI.Begin(true); }
            public void Dispose() => GUI.End();
        }
        public class VerticalScope : IDisposable {
            public VerticalScope(params GUILayoutOption[] options) { GUI.Begin(false); }
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options) { GUI.Begin(false); }
            public void Dispose() => GUI.End();
        }
    }

    public static class GUILayoutUtility {
        public static Rect GetLastRect() => GUI.lastRect;
    }
}
