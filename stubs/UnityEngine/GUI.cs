// Stand-in for the engine's immediate-mode GUI (UnityEngine): each control drawn in a frame is recorded as a line of text.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, DragUpdated, DragPerform, Ignore, Used, repaint = Repaint }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public partial class GUILayoutOption
	{
		internal readonly char k;
		internal readonly float v;
		internal GUILayoutOption(char k, float v) { this.k = k; this.v = v; }
	}

	public partial class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		internal int horizontal { get { return left + right; } }
		internal int vertical { get { return top + bottom; } }
		internal RectOffset Copy() { return new RectOffset { left = left, right = right, top = top, bottom = bottom }; }
	}

	public partial class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = new Color(0, 0, 0, 1);
	}

	public partial class GUIStyle
	{
		internal static readonly GUIStyle none = new GUIStyle();
		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset border { get; set; } = new RectOffset();
		public Font font { get; set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool stretchWidth { get; set; } = true;
		public bool stretchHeight { get; set; }

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name; font = other.font; fontSize = other.fontSize; alignment = other.alignment;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			padding = other.padding.Copy(); border = other.border.Copy();
			wordWrap = other.wordWrap; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
		}

		// Monospace estimate: half the font size per character (8px at the default 16), one font size per line.
		internal Vector2 Size(GUIContent c, float room)
		{
			float cw = (fontSize > 0 ? fontSize : 16) * 0.5f, w = 0, h = 0;
			if (c.image != null) { w = c.image.width; h = c.image.height; }
			if (!string.IsNullOrEmpty(c.text))
			{
				float tw = 0, th = 0;
				room -= padding.horizontal + w;
				foreach (string line in c.text.Split('\n'))
				{
					float lw = line.Length * cw;
					int n = 1;
					if (wordWrap && room > cw && lw > room) { n = (int)Math.Ceiling(lw / room); lw = room; }
					tw = Math.Max(tw, lw); th += n * cw * 2;
				}
				w += tw; h = Math.Max(h, th);
			}
			return new Vector2(w + padding.horizontal, h + padding.vertical);
		}
	}

	public partial class GUISkin : ScriptableObject
	{
		public Font font { get; set; }
		public GUIStyle box { get; set; } = S("box", 4, true);
		public GUIStyle button { get; set; } = S("button", 4, false);
		public GUIStyle label { get; set; } = S("label", 2, true);
		public GUIStyle toggle { get; set; } = S("toggle", 2, false);
		public GUIStyle textField { get; set; } = S("textfield", 3, false);
		public GUIStyle textArea { get; set; } = S("textarea", 3, true);
		public GUIStyle window { get; set; } = Window();
		public GUIStyle horizontalSlider { get; set; } = S("horizontalslider", 0, false);
		public GUIStyle horizontalSliderThumb { get; set; } = S("horizontalsliderthumb", 0, false);
		public GUIStyle verticalSlider { get; set; } = S("verticalslider", 0, false);
		public GUIStyle verticalSliderThumb { get; set; } = S("verticalsliderthumb", 0, false);
		public GUIStyle horizontalScrollbar { get; set; } = S("horizontalscrollbar", 0, false);
		public GUIStyle horizontalScrollbarThumb { get; set; } = S("horizontalscrollbarthumb", 0, false);
		public GUIStyle horizontalScrollbarLeftButton { get; set; } = S("horizontalscrollbarleftbutton", 0, false);
		public GUIStyle horizontalScrollbarRightButton { get; set; } = S("horizontalscrollbarrightbutton", 0, false);
		public GUIStyle verticalScrollbar { get; set; } = S("verticalscrollbar", 0, false);
		public GUIStyle verticalScrollbarThumb { get; set; } = S("verticalscrollbarthumb", 0, false);
		public GUIStyle verticalScrollbarUpButton { get; set; } = S("verticalscrollbarupbutton", 0, false);
		public GUIStyle verticalScrollbarDownButton { get; set; } = S("verticalscrollbardownbutton", 0, false);
		public GUIStyle scrollView { get; set; } = S("scrollview", 0, false);
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		static GUIStyle S(string name, int pad, bool wrap)
		{
			return new GUIStyle { name = name, wordWrap = wrap, padding = new RectOffset { left = pad, right = pad, top = pad, bottom = pad }, normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1) } };
		}
		static GUIStyle Window()
		{
			GUIStyle s = S("window", 6, false);
			s.padding.top = 20; s.border = new RectOffset { left = 8, right = 8, top = 18, bottom = 8 };
			return s;
		}

		public GUIStyle FindStyle(string styleName)
		{
			GUIStyle[] builtIn = { box, button, label, toggle, textField, textArea, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb,
				horizontalScrollbar, horizontalScrollbarThumb, horizontalScrollbarLeftButton, horizontalScrollbarRightButton,
				verticalScrollbar, verticalScrollbarThumb, verticalScrollbarUpButton, verticalScrollbarDownButton, scrollView };
			foreach (GUIStyle[] list in new[] { customStyles, builtIn })
				foreach (GUIStyle s in list)
					if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}
		public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? GUIStyle.none; }
	}

	public partial class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }
		public string tooltip { get; set; } = "";

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }

		// What a button shows the host: its text, else its image's name, else its tooltip.
		internal string Name { get { return !string.IsNullOrEmpty(text) ? text : image != null && !string.IsNullOrEmpty(image.name) ? image.name : tooltip ?? ""; } }
		internal bool Is(string s) { return !string.IsNullOrEmpty(s) && (s == text || image != null && s == image.name || s == tooltip); }
	}

	public partial class Event
	{
		Vector2 mouse;
		public static Event current { get; set; }
		public EventType type { get; set; }
		public int button { get; set; }
		public KeyCode keyCode { get; set; }
		public bool shift { get; set; }
		public bool control { get; set; }
		// Kept in screen GUI coordinates, read relative to the current group, area, scroll view or window.
		public Vector2 mousePosition
		{
			get { GUILayoutUtility.Group g = GUILayoutUtility.Top; return new Vector2(mouse.x - g.sx, mouse.y - g.sy); }
			set { mouse = value; }
		}
		public void Use() { type = EventType.Used; }
	}

	public static partial class GUI
	{
		public delegate void WindowFunction(int id);
		static GUISkin s_Skin, s_Default;
		static int s_Control, s_Slider, s_Hot = -1;

		public static List<string> Drawn = new List<string>();
		// The name of each control shown, by its rect, so a box drawn over one (a highlight) can be told by what it covers.
		static Dictionary<Rect, string> s_Named = new Dictionary<Rect, string>();
		public static string PendingPress;
		public static int PendingSliderIndex = -1;
		public static float PendingSliderValue;

		public static GUISkin skin
		{
			get { return s_Skin ?? (s_Default ?? (s_Default = new GUISkin())); }
			set { s_Skin = value; }
		}
		public static Color color { get; set; } = new Color(1, 1, 1, 1);
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static string tooltip { get; set; } = "";

		internal static void RunFrame(Action callAllOnGUI)
		{
			Pass(callAllOnGUI, EventType.Layout, 0, KeyCode.None);
			for (int b = 0; b < 3; b++)
			{
				if (Input.GetMouseButtonDown(b)) Pass(callAllOnGUI, EventType.MouseDown, b, KeyCode.None);
				if (Input.GetMouseButtonUp(b)) Pass(callAllOnGUI, EventType.MouseUp, b, KeyCode.None);
			}
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
				if (k != KeyCode.None && !k.ToString().StartsWith("Mouse") && Input.GetKeyDown(k)) Pass(callAllOnGUI, EventType.KeyDown, 0, k);
			Pass(callAllOnGUI, EventType.Repaint, 0, KeyCode.None);
			Event.current = null;
		}

		static void Pass(Action callAllOnGUI, EventType type, int button, KeyCode key)
		{
			Vector3 m = Input.mousePosition;
			Event.current = new Event { type = type, button = button, keyCode = key, mousePosition = new Vector2(m.x, Screen.height - m.y),
				shift = Held("LeftShift") || Held("RightShift"), control = Held("LeftControl") || Held("RightControl") };
			s_Skin = null; matrix = Matrix4x4.identity; color = new Color(1, 1, 1, 1); enabled = true; depth = 0; tooltip = "";
			s_Control = 0; s_Slider = 0;
			GUILayoutUtility.Reset();
			if (type == EventType.Repaint) { Drawn = new List<string>(); s_Named.Clear(); }
			callAllOnGUI();
		}
		static bool Held(string key) { KeyCode k; return Enum.TryParse(key, out k) && Input.GetKey(k); }

		static bool Repainting { get { return Event.current != null && Event.current.type == EventType.Repaint; } }
		// Fully transparent controls (e.g. layout measured invisibly) are not on screen, so not recorded.
		static bool Shown { get { return Repainting && color.a > 0; } }
		static void Record(string kind, string text)
		{
			if (Shown) Drawn.Add(kind + (enabled ? "" : " (disabled)") + (text == null ? "" : ": " + text));
		}
		static bool Inside(Rect r) { return r.Contains(Event.current.mousePosition); }
		static void Hover(Rect r, GUIContent c)
		{
			if (Repainting && !string.IsNullOrEmpty(c.tooltip) && Inside(r)) tooltip = c.tooltip;
		}

		internal static void DoLabel(Rect r, GUIContent c, string kind)
		{
			Hover(r, c);
			if (!string.IsNullOrEmpty(c.text)) Record(kind, c.text);
			else if (c.image != null && !string.IsNullOrEmpty(c.image.name)) Record(kind, c.image.name);
		}
		internal static bool DoButton(Rect r, GUIContent c, string kind)
		{
			int id = ++s_Control;
			Event e = Event.current;
			Hover(r, c);
			if (e.type == EventType.MouseDown && enabled && Inside(r)) { s_Hot = id; e.Use(); }
			else if (e.type == EventType.MouseUp && s_Hot == id) { s_Hot = -1; e.Use(); return enabled && Inside(r); }
			else if (Shown)
			{
				if (c.Name != "") { Record(kind, c.Name); s_Named[r] = c.Name; }
				if (enabled && c.Is(PendingPress)) { PendingPress = null; return true; }
			}
			return false;
		}
		internal static bool DoToggle(Rect r, bool value, GUIContent c) { return DoButton(r, c, value ? "toggle [x]" : "toggle [ ]") ? !value : value; }
		internal static float DoSlider(Rect r, float value, float left, float right)
		{
			++s_Control;
			Event e = Event.current;
			float lo = Math.Min(left, right), hi = Math.Max(left, right);
			if (e.type == EventType.MouseDown && enabled && Inside(r) && r.width > 0)
			{
				value = Math.Max(lo, Math.Min(hi, left + (right - left) * (e.mousePosition.x - r.x) / r.width));
				e.Use();
			}
			if (Shown)
			{
				int i = s_Slider++;
				if (i == PendingSliderIndex && enabled) { value = Math.Max(lo, Math.Min(hi, PendingSliderValue)); PendingSliderIndex = -1; }
				Record("slider " + i, F(value) + " (" + F(left) + ".." + F(right) + ")");
			}
			return value;
		}
		static string F(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }
		internal static string DoTextField(string text) { Record("textfield", text ?? ""); return text; }
		internal static Rect DoWindow(int id, Rect rect, WindowFunction func, GUIContent title)
		{
			Record("window", title.Name == "" ? null : title.Name);
			Vector2 size = GUILayoutUtility.InWindow(rect, skin.window.padding, () => func(id));
			rect.width = Math.Max(rect.width, size.x); rect.height = Math.Max(rect.height, size.y);
			return rect;
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			string covered;
			if (string.IsNullOrEmpty(text) && s_Named.TryGetValue(position, out covered)) Record("highlight", covered);
			else DoLabel(position, new GUIContent(text), "label");
		}
		public static void Label(Rect position, Texture image) { DoLabel(position, new GUIContent(image), "label"); }
		public static void Box(Rect position, string text) { DoLabel(position, new GUIContent(text), "box"); }
		public static bool Button(Rect position, string text) { return DoButton(position, new GUIContent(text), "button"); }
		public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(position, new GUIContent(text), "button"); }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void BringWindowToFront(int windowID) { }
	}

	public static partial class GUILayout
	{
		static GUIContent C(string text) { return new GUIContent(text); }
		static GUIContent C(Texture image) { return new GUIContent(image); }
		static Rect L(GUIContent c, GUIStyle s, GUILayoutOption[] o) { return GUILayoutUtility.Layout(c, s, o); }

		public static void Label(string text, params GUILayoutOption[] options) { Label(C(text), GUI.skin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(C(text), style, options); }
		public static void Label(Texture image, params GUILayoutOption[] options) { Label(C(image), GUI.skin.label, options); }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { Label(C(image), style, options); }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { Label(content, GUI.skin.label, options); }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.DoLabel(L(content, style, options), content, "label"); }
		public static void Box(Texture image, params GUILayoutOption[] options) { GUI.DoLabel(L(C(image), GUI.skin.box, options), C(image), "box"); }

		public static bool Button(string text, params GUILayoutOption[] options) { return Button(C(text), GUI.skin.button, options); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(C(text), style, options); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return Button(C(image), GUI.skin.button, options); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return Button(content, GUI.skin.button, options); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(L(content, style, options), content, "button"); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			GUIContent c = C(text);
			return GUI.DoToggle(L(c, GUI.skin.toggle, options), value, c);
		}
		public static string TextField(string text, params GUILayoutOption[] options)
		{
			L(C(text), GUI.skin.textField, options);
			return GUI.DoTextField(text);
		}
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return GUI.DoSlider(GUILayoutUtility.Place(100, 12, options), value, leftValue, rightValue);
		}
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, Texture image, params GUILayoutOption[] options)
		{
			return GUI.DoWindow(id, screenRect, func, C(image));
		}

		public static void Space(float pixels) { GUILayoutUtility.Space(pixels); }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayoutUtility.Begin(false, GUIStyle.none, options); }
		public static void EndHorizontal() { GUILayoutUtility.End(); }
		public static void BeginVertical(params GUILayoutOption[] options) { GUILayoutUtility.Begin(true, GUIStyle.none, options); }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.Begin(true, style, options); }
		public static void EndVertical() { GUILayoutUtility.End(); }
		public static void BeginArea(Rect screenRect) { GUILayoutUtility.BeginArea(screenRect, GUIStyle.none); }
		public static void BeginArea(Rect screenRect, GUIStyle style) { GUILayoutUtility.BeginArea(screenRect, style); }
		public static void EndArea() { GUILayoutUtility.End(); }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			GUILayoutUtility.Begin(true, GUI.skin.scrollView, options, scrollPosition);
			return scrollPosition;
		}
		public static void EndScrollView() { GUILayoutUtility.End(); }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption('W', width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption('H', height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption('w', minWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption('h', minHeight); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption('M', maxWidth); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption('X', expand ? 1 : 0); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption('Y', expand ? 1 : 0); }
	}

	// A single-pass layout: each group stacks its entries (down for vertical, right for horizontal) and takes the
	// size of its content unless given one; expanding entries in a vertical group take the group's width.
	public static partial class GUILayoutUtility
	{
		internal sealed class Group
		{
			public bool vertical = true, clip;
			public float x, y, sx, sy, cw, ch, room, fw = -1, fh = -1, minW, minH, maxW = float.MaxValue;
			public RectOffset pad = new RectOffset();
		}
		static List<Group> s_Stack = new List<Group> { new Group { room = float.MaxValue } };
		static Rect s_Last = new Rect(0, 0, 1, 1);

		internal static Group Top { get { return s_Stack[s_Stack.Count - 1]; } }
		internal static void Reset()
		{
			s_Stack = new List<Group> { new Group { room = Screen.width } };
			s_Last = new Rect(0, 0, 1, 1);
		}
		public static Rect GetLastRect() { return s_Last; }

		static float Room(Group g) { return g.vertical ? g.room : g.room - g.cw; }
		static Rect Next(Group g, float w, float h)
		{
			return g.vertical ? new Rect(g.x + g.pad.left, g.y + g.pad.top + g.ch, w, h) : new Rect(g.x + g.pad.left + g.cw, g.y + g.pad.top, w, h);
		}
		static Rect Add(Group g, float w, float h)
		{
			Rect r = Next(g, w, h);
			if (g.vertical) { g.ch += h; g.cw = Math.Max(g.cw, w); }
			else { g.cw += w; g.ch = Math.Max(g.ch, h); }
			return s_Last = r;
		}
		static float Fixed(GUILayoutOption[] o, char k)
		{
			foreach (GUILayoutOption p in o) if (p.k == k) return p.v;
			return -1;
		}

		internal static Rect Layout(GUIContent c, GUIStyle s, GUILayoutOption[] o)
		{
			float fw = Fixed(o, 'W');
			Vector2 size = s.Size(c, fw >= 0 ? fw : Room(Top));
			return Place(size.x, size.y, o);
		}
		internal static Rect Place(float w, float h, GUILayoutOption[] o)
		{
			Group g = Top;
			foreach (GUILayoutOption p in o)
			{
				switch (p.k)
				{
					case 'W': w = p.v; break;
					case 'H': h = p.v; break;
					case 'w': w = Math.Max(w, p.v); break;
					case 'h': h = Math.Max(h, p.v); break;
					case 'M': w = Math.Min(w, p.v); break;
					case 'X': if (p.v != 0 && g.vertical && g.room < float.MaxValue) w = Math.Max(w, g.room); break;
				}
			}
			return Add(g, w, h);
		}
		internal static void Space(float pixels) { Add(Top, Top.vertical ? 0 : pixels, Top.vertical ? pixels : 0); }

		internal static void Begin(bool vertical, GUIStyle s, GUILayoutOption[] o, Vector2? scroll = null)
		{
			Group p = Top;
			Group g = new Group { vertical = vertical, pad = s.padding, sx = p.sx, sy = p.sy, fw = Fixed(o, 'W'), fh = Fixed(o, 'H'), minW = Math.Max(0, Fixed(o, 'w')), minH = Math.Max(0, Fixed(o, 'h')) };
			float max = Fixed(o, 'M');
			if (max >= 0) g.maxW = max;
			g.room = Math.Min(g.maxW, g.fw >= 0 ? g.fw : Room(p)) - g.pad.horizontal;
			Rect at = Next(p, 0, 0);
			g.x = at.x; g.y = at.y;
			if (scroll != null) { g.clip = true; g.sx += g.x - scroll.Value.x; g.sy += g.y - scroll.Value.y; g.x = g.y = 0; }
			s_Stack.Add(g);
		}
		internal static void BeginArea(Rect r, GUIStyle s)
		{
			Group p = Top;
			s_Stack.Add(new Group { clip = true, pad = s.padding, sx = p.sx + r.x, sy = p.sy + r.y, fw = -2, room = r.width - s.padding.horizontal });
		}
		static Vector2 Size(Group g)
		{
			return new Vector2(g.fw >= 0 ? g.fw : Math.Min(g.maxW, Math.Max(g.minW, g.cw + g.pad.horizontal)), g.fh >= 0 ? g.fh : Math.Max(g.minH, g.ch + g.pad.vertical));
		}
		internal static void End()
		{
			if (s_Stack.Count < 2) return;
			Group g = Top;
			s_Stack.RemoveAt(s_Stack.Count - 1);
			if (g.fw == -2) return;
			Vector2 size = Size(g);
			Add(Top, size.x, size.y);
		}
		// Runs a window's function in a layout of its own, placed at the window's screen rectangle; returns the content size.
		internal static Vector2 InWindow(Rect r, RectOffset pad, Action func)
		{
			List<Group> saved = s_Stack;
			Group g = new Group { clip = true, pad = pad, sx = r.x, sy = r.y, room = r.width - pad.horizontal };
			s_Stack = new List<Group> { g };
			try { func(); }
			finally { s_Stack = saved; }
			return Size(g);
		}
	}
}
