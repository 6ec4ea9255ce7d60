// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, Event). Nothing is
// rendered: each pass records what was drawn (GuiLog.Drawn), and the host's clicks and typing
// (GuiLog.Click, GuiLog.Type) are answered by the controls of the next pass.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's immediate-mode GUI without drawing anything: each control appends a line of
    /// its kind and tag-stripped text, which GuiLog.Pass publishes as Drawn when the pass ends.
    /// Buttons, toggles and text fields answer a pending click or typing by their plain text and by
    /// focus, through GuiLog.Clicked, SawLabel and Field. The host must therefore call Click or
    /// Type before the Pass that should see it.
    /// </summary>
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public sealed class Event
    {
        public static Event current { get; internal set; } = new Event { type = EventType.Repaint };
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public KeyCode keyCode { get; set; }
        public int button { get; set; }
        public void Use() => type = EventType.Used;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        public Texture2D background { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Unlike Unity, which copies every state, this copy leaves hover as a fresh default state.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; richText = other.richText; wordWrap = other.wordWrap; fontSize = other.fontSize;
            alignment = other.alignment; fontStyle = other.fontStyle; normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            padding = other.padding; margin = other.margin; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth;
        }
        public static GUIStyle none => new GUIStyle { name = "none" };
        public string name { get; set; } = "";
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset(4, 4, 2, 2);
        public RectOffset margin { get; set; } = new RectOffset(4, 4, 2, 2);
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        private float Size => fontSize > 0 ? fontSize : 13;
        /// <summary>
        /// Sizes come from a fixed estimate of 0.55 of the font size per character plus padding,
        /// with size 13 when fontSize is 0, not from font metrics as in Unity; five characters at
        /// size 10 with default padding give 27.5 + 8 = 35.5 wide and 14 + 4 = 18 high.
        /// </summary>
        public Vector2 CalcSize(GUIContent c) => new Vector2(GuiLog.Plain(c?.text).Length * Size * 0.55f + padding.horizontal, Size * 1.4f + padding.vertical);
        public float CalcHeight(GUIContent c, float width) => CalcSize(c).y * Math.Max(1, (int)Math.Ceiling(CalcSize(c).x / Math.Max(1, width)));
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
        public Font font { get; set; }
    }

    public sealed class GUIContent
    {
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public static GUIContent none => new GUIContent("");
    }

    public sealed class GUILayoutOption
    {
        internal readonly string Kind; internal readonly object Value;
        internal GUILayoutOption(string kind, object value) { Kind = kind; Value = value; }
    }

    // What one IMGUI pass drew, and the host's pending click and typing.
    public static class GuiLog
    {
        public static readonly List<string> Drawn = new List<string>();
        private static readonly List<string> _building = new List<string>();
        private static string _click, _typed, _focusLabel, _focusBefore;
        private static bool _focusNext, _typedUsed, _labelTook;
        public static bool ClickAnswered { get; private set; }
        /// <summary>Whether a text field took the last typing.</summary>
        public static bool TypeAnswered => _typedUsed;

        /// <summary>A click on the first enabled control whose text (without rich-text tags) is the label.
        /// Clicking a label's text puts the typing focus on the text field that follows it; a label takes
        /// the click only where no enabled button or toggle with that text is drawn in the same pass.</summary>
        public static void Click(string label) { _click = label; ClickAnswered = false; }
        /// <summary>Text typed into the focused text field (the first one, unless a label was clicked), on the next pass only.</summary>
        public static void Type(string text) { _typed = text; _typedUsed = false; }

        public static string Plain(string s) => s == null ? "" : Regex.Replace(s, "<[^>]+>", "");

        internal static void Begin() { _building.Clear(); _focusNext = false; }
        internal static void End()
        {
            Drawn.Clear();
            Drawn.AddRange(_building);
            if (_labelTook) { ClickAnswered = true; _click = null; _labelTook = false; }
            if (_click != null && !ClickAnswered) _click = null; // a click lands on one pass only
            _typed = null; // typing, too, lands on one pass only
        }

        internal static void Add(string kind, string text)
        {
            string line = kind + ": " + Plain(text) + (GUI.enabled ? "" : " (disabled)");
            _building.Add(line);
        }

        internal static bool Clicked(string text)
        {
            if (_click == null || ClickAnswered || !GUI.enabled) return false;
            if (Plain(text).Trim() != _click.Trim()) return false;
            ClickAnswered = true;
            _click = null;
            if (_labelTook) { _labelTook = false; _focusLabel = _focusBefore; } // the control wins over the label
            return true;
        }

        internal static void SawLabel(string text)
        {
            if (_click != null && !ClickAnswered && !_labelTook && Plain(text).Trim() == _click.Trim())
            {
                _labelTook = true; // taken at the end of the pass, unless a control of that text takes it first
                _focusBefore = _focusLabel;
                _focusLabel = Plain(text).Trim();
                _focusNext = true;
            }
            else _focusNext = _focusLabel != null && Plain(text).Trim() == _focusLabel;
        }

        internal static string Field(string value, int maxLength)
        {
            bool focused = _focusLabel == null ? !_typedUsed : _focusNext;
            _focusNext = false;
            if (_typed != null && focused && GUI.enabled && !_typedUsed)
            {
                _typedUsed = true;
                value = _typed.Length > maxLength ? _typed.Substring(0, maxLength) : _typed;
            }
            return value;
        }

        /// <summary>Runs one IMGUI pass (Layout then Repaint, as one) through the given drawing.</summary>
        public static void Pass(Action draw)
        {
            Begin();
            Event.current = new Event { type = EventType.Repaint, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) };
            GUI.enabled = true;
            GUI.color = Color.white;
            draw();
            End();
        }
    }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();
        public static bool changed { get; set; }

        public static void Label(Rect r, string text) => Label(r, text, skin.label);
        public static void Label(Rect r, string text, GUIStyle style) => GuiLog.Add("Label", text + " @" + Where(r));
        public static void Label(Rect r, GUIContent c, GUIStyle style) => Label(r, c.text, style);
        public static void Box(Rect r, string text) => Box(r, text, skin.box);
        public static void Box(Rect r, string text, GUIStyle style) => GuiLog.Add("Box", text + " @" + Where(r));
        public static void Box(Rect r, GUIContent c, GUIStyle style) => Box(r, c.text, style);
        public static void DrawTexture(Rect r, Texture t) => DrawTexture(r, t, ScaleMode.StretchToFill);
        public static void DrawTexture(Rect r, Texture t, ScaleMode mode) => GuiLog.Add("Texture", ColorUtility.ToHtmlStringRGBA(color) + " @" + Where(r));
        /// <summary>
        /// The click is matched by text alone; the rectangle and mouse position play no part here,
        /// unlike Unity.
        /// </summary>
        public static bool Button(Rect r, string text) { GuiLog.Add("Button", text); return GuiLog.Clicked(text); }
        public static Rect Window(int id, Rect r, GUI.WindowFunction func, string title)
        {
            GuiLog.Add("Window", title);
            func(id);
            return r;
        }
        /// <summary>
        /// DragWindow does nothing here and Window always returns the rectangle it was given, so a
        /// window never moves.
        /// </summary>
        public static void DragWindow() { }
        public static void DragWindow(Rect r) { }
        public delegate void WindowFunction(int id);

        internal static string Where(Rect r) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0},{1:0} {2:0}x{3:0}", r.x, r.y, r.width, r.height);
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
        public static int hotControl { get; set; }
    }

    public static class GUILayout
    {
        private static readonly Stack<int> _scroll = new Stack<int>();

        public static void Label(string text, params GUILayoutOption[] o) => Label(text, GUI.skin.label, o);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) { GuiLog.Add("Label", text); GuiLog.SawLabel(text); }
        public static void Label(GUIContent c, params GUILayoutOption[] o) => Label(c.text ?? "", o);
        public static void Label(Texture t, params GUILayoutOption[] o) => GuiLog.Add("Image", t != null ? t.name : "");
        public static void Label(GUIContent c, GUIStyle style, params GUILayoutOption[] o) => Label(c.text ?? "", style, o);
        public static bool Button(string text, params GUILayoutOption[] o) => Button(text, GUI.skin.button, o);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] o) { GuiLog.Add("Button", text); return GuiLog.Clicked(text); }
        public static bool Button(GUIContent c, params GUILayoutOption[] o) => Button(c, GUI.skin.button, o);
        public static bool Button(GUIContent c, GUIStyle style, params GUILayoutOption[] o)
        {
            string text = c.text ?? (c.image != null ? c.image.name : "");
            GuiLog.Add("Button", text);
            return GuiLog.Clicked(text);
        }
        public static bool Button(Texture t, params GUILayoutOption[] o) => Button(new GUIContent(t), o);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] o)
        {
            GuiLog.Add("Toggle", (value ? "[x] " : "[ ] ") + text);
            return GuiLog.Clicked(text) ? !value : value;
        }
        public static string TextField(string text, params GUILayoutOption[] o) => TextField(text, int.MaxValue, o);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] o)
        {
            string result = GuiLog.Field(text ?? "", maxLength);
            GuiLog.Add("TextField", result);
            return result;
        }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] o) => TextField(text, o);
        /// <summary>
        /// The value comes back as given, since nothing here can drag the slider.
        /// </summary>
        public static float HorizontalSlider(float value, float min, float max, params GUILayoutOption[] o)
        {
            GuiLog.Add("Slider", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return value;
        }

        /// <summary>
        /// Layout groups, areas and spaces do nothing and track no nesting, so unbalanced Begin and
        /// End calls go unreported here, where Unity reports them.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] o) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] o) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] o) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] o) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect r) { }
        public static void EndArea() { }
        /// <summary>
        /// The scroll position comes back unchanged.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 pos, params GUILayoutOption[] o) { _scroll.Push(0); return pos; }
        public static Vector2 BeginScrollView(Vector2 pos, GUIStyle style, params GUILayoutOption[] o) => BeginScrollView(pos, o);
        public static void EndScrollView() { if (_scroll.Count > 0) _scroll.Pop(); }
        public static void Space(float px) { }
        public static void FlexibleSpace() { }
        public static Rect Window(int id, Rect r, GUI.WindowFunction func, string title, params GUILayoutOption[] o) => GUI.Window(id, r, func, title);

        /// <summary>
        /// Options are built but every control here ignores them.
        /// </summary>
        public static GUILayoutOption Width(float w) => new GUILayoutOption("Width", w);
        public static GUILayoutOption Height(float h) => new GUILayoutOption("Height", h);
        public static GUILayoutOption MinWidth(float w) => new GUILayoutOption("MinWidth", w);
        public static GUILayoutOption MaxWidth(float w) => new GUILayoutOption("MaxWidth", w);
        public static GUILayoutOption MinHeight(float h) => new GUILayoutOption("MinHeight", h);
        public static GUILayoutOption ExpandWidth(bool e) => new GUILayoutOption("ExpandWidth", e);
        public static GUILayoutOption ExpandHeight(bool e) => new GUILayoutOption("ExpandHeight", e);
    }
}
