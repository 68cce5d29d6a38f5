/*
 * Stand-in for Unity's immediate-mode GUI. Nothing is laid out or drawn: on each repaint every
 * text the mod asks to draw is recorded with its screen rect (groups and scroll views translate
 * and clip), and controls answer the mouse and key events that the host injected. A click is a
 * mouse down then a mouse up inside the same control; a click on a text field focuses it; typed
 * characters go to the focused field; the wheel scrolls the innermost scroll view under the
 * pointer; a slider jumps to a press and follows the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    public class Event
    {
        public static Event current { get; internal set; } = new Event { type = EventType.Layout };
        public EventType type { get; set; }
        internal Vector2 screenMouse;
        public Vector2 mousePosition { get => screenMouse - GUIRecorder.Offset; set => screenMouse = value + GUIRecorder.Offset; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 delta { get; set; }
        public void Use() => type = EventType.Used;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// Format and mipChain are ignored; every texture just holds width times height colours.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; _pixels = new Color[width * height];
        }
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();
        public void SetPixel(int x, int y, Color c) => _pixels[y * width + x] = c;
        /// <summary>
        /// Empty here; Unity's Apply uploads the set pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Font : Object
    {
        /// <summary>
        /// No OS font is loaded and size is ignored; the font only takes the first requested name,
        /// or an empty one.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] names, int size) => new Font { name = names.FirstOrDefault() ?? "" };
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0, 0, 0);
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text;
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public float fixedHeight { get; set; }
        public float fixedWidth { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
            fixedHeight = other.fixedHeight; fixedWidth = other.fixedWidth;
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onHover = Copy(other.onHover);
        }
        static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);
        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        /// <summary>No font is rendered: a character is taken as 0.6 of the font size wide
        /// (a CJK one as wide as the size), plus the padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13;
            float w = 0;
            // Example: "Ab" at fontSize 10 with no padding measures 12 wide and 13 high, while
            // Unity measures the font's real glyphs and line height.
            foreach (char c in content?.text ?? "") w += c > 0x2E80 ? size : size * 0.6f;
            return new Vector2(w + padding.horizontal, size * 1.3f + padding.vertical);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle();
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle scrollView { get; set; } = new GUIStyle();
    }

    /// <summary>One text drawn in a repaint, with its screen rect (clipped to the visible area).</summary>
    public readonly struct DrawnText
    {
        public readonly string Text;
        public readonly Rect Rect;
        public DrawnText(string text, Rect rect) { Text = text; Rect = rect; }
        public override string ToString() => $"{Rect.x:F0},{Rect.y:F0} {Rect.width:F0}x{Rect.height:F0}  {Text}";
    }

    /// <summary>
    /// The recording side of the stand-in GUI: the host queues input events here, and reads what
    /// the last repaint drew.
    /// </summary>
    public static class GUIRecorder
    {
        sealed class Clip { public Rect Screen; public Vector2 Offset; }

        static readonly Queue<Event> Pending = new Queue<Event>();
        static readonly List<DrawnText> Current = new List<DrawnText>();
        static readonly Stack<Clip> Clips = new Stack<Clip>();
        static readonly Dictionary<string, int> NamedControls = new Dictionary<string, int>();
        static readonly Dictionary<int, string> ControlNames = new Dictionary<int, string>();
        internal static string NextControlName;
        internal static int ControlCounter;
        internal static int HotControl;
        internal static Vector2 Mouse;

        /// <summary>The texts drawn by the last finished repaint.</summary>
        public static IReadOnlyList<DrawnText> LastFrame { get; private set; } = new List<DrawnText>();

        internal static Vector2 Offset => Clips.Count == 0 ? Vector2.zero : Clips.Peek().Offset;
        internal static Rect Visible => Clips.Count == 0 ? new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height) : Clips.Peek().Screen;

        public static void MouseDown(Vector2 p, int button = 0) => Queue(EventType.MouseDown, p, button);
        public static void MouseDrag(Vector2 p) => Queue(EventType.MouseDrag, p, 0);
        public static void MouseUp(Vector2 p, int button = 0) => Queue(EventType.MouseUp, p, button);
        public static void Click(Vector2 p) { MouseDown(p); MouseUp(p); }
        public static void Scroll(Vector2 p, float notches) =>
            Pending.Enqueue(new Event { type = EventType.ScrollWheel, screenMouse = p, delta = new Vector2(0, notches * 3f) });
        public static void KeyDown(KeyCode key, char character = '\0') =>
            Pending.Enqueue(new Event { type = EventType.KeyDown, keyCode = key, character = character, screenMouse = Mouse });
        static void Queue(EventType type, Vector2 p, int button)
        {
            Mouse = p;
            Pending.Enqueue(new Event { type = type, screenMouse = p, button = button });
        }

        internal static List<Event> TakeEvents() { var l = Pending.ToList(); Pending.Clear(); return l; }

        internal static void BeginRepaint() => Current.Clear();

        internal static void BeginPass(Event e)
        {
            Clips.Clear();
            OpenViews.Clear();
            ControlCounter = 0;
            NextControlName = null;
            GUI.enabled = true;
            GUI.depth = 0;
            GUI.contentColor = Color.white;
            if (e.type == EventType.Repaint) e.screenMouse = Mouse;
            Event.current = e;
            if (e.type == EventType.Repaint) LastFrame = Current;
        }

        internal static int NewControl()
        {
            int id = ++ControlCounter;
            if (NextControlName != null) { NamedControls[NextControlName] = id; ControlNames[id] = NextControlName; NextControlName = null; }
            else ControlNames.Remove(id);
            return id;
        }

        internal static string NameOf(int id) => id != 0 && ControlNames.TryGetValue(id, out var n) ? n : "";
        internal static int IdOf(string name) => name != null && NamedControls.TryGetValue(name, out var id) ? id : 0;

        internal static Rect ToScreen(Rect r) => new Rect(r.x + Offset.x, r.y + Offset.y, r.width, r.height);

        /// <summary>True when the pointer of the current event is inside the local rect and
        /// inside the visible clip.</summary>
        internal static bool Under(Rect local) =>
            local.Contains(Event.current.mousePosition) && Visible.Contains(Event.current.screenMouse);

        internal static void Record(Rect local, string text)
        {
            if (Event.current.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            Rect s = ToScreen(local), v = Visible;
            float x0 = Math.Max(s.x, v.x), y0 = Math.Max(s.y, v.y), x1 = Math.Min(s.xMax, v.xMax), y1 = Math.Min(s.yMax, v.yMax);
            if (x1 <= x0 || y1 <= y0) return;
            Current.Add(new DrawnText(text, new Rect(x0, y0, x1 - x0, y1 - y0)));
        }

        internal static void PushClip(Rect local, Vector2 scroll)
        {
            Rect s = ToScreen(local), v = Visible;
            float x0 = Math.Max(s.x, v.x), y0 = Math.Max(s.y, v.y), x1 = Math.Min(s.xMax, v.xMax), y1 = Math.Min(s.yMax, v.yMax);
            Clips.Push(new Clip { Screen = new Rect(x0, y0, Math.Max(0, x1 - x0), Math.Max(0, y1 - y0)), Offset = new Vector2(s.x - scroll.x, s.y - scroll.y) });
        }

        internal static void PopClip() { if (Clips.Count > 0) Clips.Pop(); }

        /// <summary>A scroll view's state between passes, kept by control id as Unity does.</summary>
        internal sealed class ScrollView { public Rect Position; public Vector2 Max, Scroll; public bool Apply; }
        static readonly Dictionary<int, ScrollView> ScrollViews = new Dictionary<int, ScrollView>();
        internal static readonly Stack<ScrollView> OpenViews = new Stack<ScrollView>();
        internal static ScrollView ScrollState(int id)
        {
            if (!ScrollViews.TryGetValue(id, out var st)) ScrollViews[id] = st = new ScrollView();
            OpenViews.Push(st);
            return st;
        }
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
        public static int hotControl { get => GUIRecorder.HotControl; set => GUIRecorder.HotControl = value; }
        /// <summary>The clipboard; the host's <c>state</c> prints it.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GUI
    {
        static GUISkin _defaultSkin;
        public static GUISkin skin { get => _skin ??= (_defaultSkin ??= new GUISkin()); set => _skin = value; }
        static GUISkin _skin;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Color contentColor { get; set; } = Color.white;

        /// <summary>
        /// The style is ignored: a label only records its text and rect on a repaint.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style) => GUIRecorder.Record(r, text);
        public static void Label(Rect r, GUIContent content, GUIStyle style) => GUIRecorder.Record(r, content?.text);
        public static void Box(Rect r, string text) => GUIRecorder.Record(r, text);
        public static void Box(Rect r, GUIContent content, GUIStyle style) => GUIRecorder.Record(r, content?.text);
        /// <summary>
        /// Draws and records nothing, unlike Unity.
        /// </summary>
        public static void DrawTexture(Rect r, Texture image) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend) { }

        public static bool Button(Rect r, string text) => Button(r, new GUIContent(text), skin.button);
        public static bool Button(Rect r, string text, GUIStyle style) => Button(r, new GUIContent(text), style);
        public static bool Button(Rect r, GUIContent content, GUIStyle style)
        {
            int id = GUIRecorder.NewControl();
            GUIRecorder.Record(r, content?.text);
            return Clicked(id, r);
        }

        /// <summary>Mouse down on the control makes it hot; mouse up on it while hot is a click.</summary>
        static bool Clicked(int id, Rect r)
        {
            var e = Event.current;
            if (!enabled) return false;
            if (e.type == EventType.MouseDown && e.button == 0 && GUIRecorder.Under(r))
            {
                GUIUtility.hotControl = id;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
            {
                GUIUtility.hotControl = 0;
                e.Use();
                return GUIRecorder.Under(r);
            }
            return false;
        }


        public static int SelectionGrid(Rect r, int selected, string[] texts, int xCount) => SelectionGrid(r, selected, texts, xCount, skin.button);
        public static int SelectionGrid(Rect r, int selected, string[] texts, int xCount, GUIStyle style)
        {
            if (texts == null || texts.Length == 0) return selected;
            xCount = Math.Max(1, xCount);
            // Cells split the rect evenly with no gap, where Unity leaves the style's margins
            // between them. Example: five texts with xCount 2 give three rows, and text 3 lands in
            // column 1 of row 1.
            int rows = (texts.Length + xCount - 1) / xCount;
            float w = r.width / xCount, h = r.height / rows;
            for (int i = 0; i < texts.Length; i++)
            {
                var cell = new Rect(r.x + (i % xCount) * w, r.y + (i / xCount) * h, w, h);
                if (Button(cell, new GUIContent(texts[i]), style)) selected = i;
            }
            return selected;
        }

        static float SliderStart, SliderStartX;
        public static float HorizontalSlider(Rect r, float value, float left, float right) =>
            HorizontalSlider(r, value, left, right, skin.horizontalSlider, skin.horizontalSliderThumb);
        public static float HorizontalSlider(Rect r, float value, float left, float right, GUIStyle slider, GUIStyle thumb)
        {
            // The slider and thumb styles are ignored and the slider records no text.
            int id = GUIRecorder.NewControl();
            var e = Event.current;
            if (!enabled) return value;
            // As in Unity: a press jumps to the pointer and starts a drag; a drag moves the value by
            // the pointer's travel since the press; the release only lets go.
            float x = e.mousePosition.x - r.x, perPixel = r.width > 0 ? (right - left) / r.width : 0f;
            if (e.type == EventType.MouseDown && e.button == 0 && GUIRecorder.Under(r))
            {
                GUIUtility.hotControl = id;
                value = SliderStart = left + perPixel * x;
                SliderStartX = x;
                e.Use();
            }
            else if (e.type == EventType.MouseDrag && GUIUtility.hotControl == id)
            {
                value = Mathf.Clamp(SliderStart + perPixel * (x - SliderStartX), Math.Min(left, right), Math.Max(left, right));
                e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
            {
                GUIUtility.hotControl = 0;
                e.Use();
            }
            return value;
        }

        public static string TextField(Rect r, string text) => TextField(r, text, -1, skin.textField);
        public static string TextField(Rect r, string text, int maxLength) => TextField(r, text, maxLength, skin.textField);
        public static string TextField(Rect r, string text, GUIStyle style) => TextField(r, text, -1, style);
        public static string TextField(Rect r, string text, int maxLength, GUIStyle style)
        {
            int id = GUIRecorder.NewControl();
            text ??= "";
            GUIRecorder.Record(r, text);
            var e = Event.current;
            if (!enabled) return text;
            if (e.type == EventType.MouseDown && e.button == 0)
            {
                if (GUIRecorder.Under(r)) { GUIUtility.keyboardControl = id; e.Use(); }
                else if (GUIUtility.keyboardControl == id) GUIUtility.keyboardControl = 0;
            }
            else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                // Only Backspace and printable characters are handled, and only at the end of the
                // text. Unity's field also keeps a cursor and selection, so arrow keys and Delete
                // do nothing here.
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                else if (e.character >= ' ' && (maxLength < 0 || text.Length < maxLength)) { text += e.character; e.Use(); }
            }
            return text;
        }

        public static void SetNextControlName(string name) => GUIRecorder.NextControlName = name;
        public static string GetNameOfFocusedControl() => GUIRecorder.NameOf(GUIUtility.keyboardControl);
        public static void FocusControl(string name) => GUIUtility.keyboardControl = GUIRecorder.IdOf(name);

        public static void BeginGroup(Rect r) => GUIRecorder.PushClip(r, Vector2.zero);
        public static void EndGroup() => GUIRecorder.PopClip();

        public static Vector2 BeginScrollView(Rect r, Vector2 scroll, Rect view) => BeginScrollView(r, scroll, view, false, false);
        /// <summary>As in Unity, the wheel is taken in EndScrollView (so the innermost view under the
        /// pointer gets it first) and the new offset is returned by this view's next BeginScrollView.</summary>
        public static Vector2 BeginScrollView(Rect r, Vector2 scroll, Rect view, bool alwaysH, bool alwaysV)
        {
            var st = GUIRecorder.ScrollState(GUIRecorder.NewControl());
            if (st.Apply) { scroll = st.Scroll; st.Apply = false; }
            st.Position = r;
            // alwaysH and alwaysV are ignored and no room is taken for scrollbars, so the limit is
            // content size minus rect size: content 500 high in a 200-high rect scrolls 0 to 300.
            // Unity narrows the view for its scrollbars.
            st.Max = new Vector2(Math.Max(0, view.width - r.width), Math.Max(0, view.height - r.height));
            scroll = st.Scroll = new Vector2(Mathf.Clamp(scroll.x, 0, st.Max.x), Mathf.Clamp(scroll.y, 0, st.Max.y));
            GUIRecorder.PushClip(r, scroll);
            return scroll;
        }
        public static void EndScrollView()
        {
            GUIRecorder.PopClip();
            var st = GUIRecorder.OpenViews.Pop();
            var e = Event.current;
            if (e.type != EventType.ScrollWheel || !GUIRecorder.Under(st.Position)) return;
            // Only the vertical offset moves, unlike Unity, which also scrolls sideways. One notch
            // from GUIRecorder.Scroll has delta 3, so it moves 60 pixels, clamped to 0 through
            // Max.
            st.Scroll = new Vector2(st.Scroll.x, Mathf.Clamp(st.Scroll.y + e.delta.y * 20f, 0, st.Max.y));
            st.Apply = true;
            e.Use();
        }
    }
}
