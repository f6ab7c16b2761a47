// Part of the Unity engine stand-in: IMGUI; controls draw nothing and answer Event.current as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
	public enum TextClipping { Overflow, Clip }

	public class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }
		public string tooltip { get; set; } = "";

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public GUIStyleState focused { get; set; } = new GUIStyleState();
		public GUIStyleState onNormal { get; set; } = new GUIStyleState();
		public GUIStyleState onHover { get; set; } = new GUIStyleState();
		public GUIStyleState onActive { get; set; } = new GUIStyleState();
		public GUIStyleState onFocused { get; set; } = new GUIStyleState();
		public RectOffset border { get; set; } = new RectOffset();
		public RectOffset margin { get; set; } = new RectOffset();
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset overflow { get; set; } = new RectOffset();
		public Font font { get; set; }
		public int fontSize { get; set; }
		public ImagePosition imagePosition { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public TextClipping clipping { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public bool stretchWidth { get; set; } = true;
		public bool stretchHeight { get; set; }

		public static GUIStyle none { get { return new GUIStyle(); } }

		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

		// Text is measured from the font size: glyphs half the size wide, lines 1.2 times the size high.
		int size { get { return fontSize > 0 ? fontSize : font != null && font.size > 0 ? font.size : 13; } }
		float lineHeight { get { return Mathf.Round(size * 1.2f); } }
		float charWidth { get { return size * 0.5f; } }

		/// <summary>
		/// Unity measures the font's real glyphs, but here a style with fontSize 0 and no font
		/// makes "Hello" 5 × 6.5 = 32.5 wide and Round(15.6) = 16 high before padding, and a set
		/// fixedWidth or fixedHeight replaces the sum outright.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			float w = 0f, h = 0f;
			if (imagePosition != ImagePosition.ImageOnly && !string.IsNullOrEmpty(content.text))
			{
				string[] lines = content.text.Split('\n');
				foreach (string line in lines)
					w = Mathf.Max(w, line.Length * charWidth);
				h = lines.Length * lineHeight;
			}
			if (content.image != null && imagePosition != ImagePosition.TextOnly)
			{
				if (imagePosition == ImagePosition.ImageAbove)
				{
					w = Mathf.Max(w, content.image.width);
					h += content.image.height;
				}
				else
				{
					w += content.image.width;
					h = Mathf.Max(h, content.image.height);
				}
			}
			return new Vector2(fixedWidth > 0f ? fixedWidth : w + padding.horizontal, fixedHeight > 0f ? fixedHeight : h + padding.vertical);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0f)
				return fixedHeight;
			if (!wordWrap)
				return CalcSize(content).y;
			// Wrapping counts characters, where Unity wraps by glyph widths: at width 100 with no
			// padding and size 13, perLine is (int)(100 / 6.5) = 15, so "aaaaaaaaaa bbbbbbbbbb"
			// needs 21, breaks before the second word and gives 2 lines, 32 high, while one
			// 40-character word splits into 15, 15 and 10, giving 3 lines.
			int perLine = Math.Max(1, (int)((width - padding.horizontal) / charWidth));
			int lines = 0;
			foreach (string paragraph in (content.text ?? "").Split('\n'))
			{
				int used = 0;
				lines++;
				foreach (string word in paragraph.Split(' '))
				{
					int need = used == 0 ? word.Length : used + 1 + word.Length;
					if (need > perLine && used > 0)
					{
						lines++;
						need = word.Length;
					}
					used = need;
					while (used > perLine)
					{
						lines++;
						used -= perLine;
					}
				}
			}
			float h = lines * lineHeight;
			if (content.image != null && imagePosition != ImagePosition.TextOnly)
				h = imagePosition == ImagePosition.ImageAbove ? h + content.image.height : Mathf.Max(h, content.image.height);
			return h + padding.vertical;
		}

		public override string ToString() { return "GUIStyle '" + name + "'"; }
	}

	public class GUISkin : Object
	{
		public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };
		public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };
		public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle { name = "horizontalscrollbarthumb" };
		public GUIStyle horizontalScrollbarLeftButton { get; set; } = new GUIStyle { name = "horizontalscrollbarleftbutton" };
		public GUIStyle horizontalScrollbarRightButton { get; set; } = new GUIStyle { name = "horizontalscrollbarrightbutton" };
		public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
		public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
		public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle { name = "verticalscrollbarthumb" };
		public GUIStyle verticalScrollbarUpButton { get; set; } = new GUIStyle { name = "verticalscrollbarupbutton" };
		public GUIStyle verticalScrollbarDownButton { get; set; } = new GUIStyle { name = "verticalscrollbardownbutton" };
		public GUIStyle verticalSlider { get; set; } = new GUIStyle { name = "verticalslider" };
		public GUIStyle verticalSliderThumb { get; set; } = new GUIStyle { name = "verticalsliderthumb" };
		readonly Dictionary<string, GUIStyle> _blank = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

		// A placeholder skin (no art): a blank style for each other name asked.
		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { scrollView, horizontalScrollbar, horizontalScrollbarThumb, horizontalScrollbarLeftButton, horizontalScrollbarRightButton,
				verticalScrollbar, verticalScrollbarThumb, verticalScrollbarUpButton, verticalScrollbarDownButton })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
					return s;
			// Any other name gets a blank style that is made once per name and matched without
			// case, unlike Unity, which warns that it cannot find the style and hands back its
			// error style.
			GUIStyle blank;
			if (!_blank.TryGetValue(styleName, out blank))
				_blank[styleName] = blank = new GUIStyle { name = styleName };
			return blank;
		}
	}

	// The layout draws nothing: an option holds nothing.
	public sealed class GUILayoutOption
	{
	}

	public static class GUIUtility
	{
		public static int hotControl { get; set; }
		public static int keyboardControl { get; set; }
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin _skin, _defaultSkin;
		static readonly Stack<Vector2> _offsets = new Stack<Vector2>();
		static Vector2 _offset;
		static int _idBase, _idCount;
		static string _nextName, _focusName;
		static readonly Dictionary<string, int> _named = new Dictionary<string, int>();

		public static GUISkin skin
		{
			get { return _skin ?? (_defaultSkin ?? (_defaultSkin = new GUISkin { name = "GameSkin" })); }
			set { _skin = value; }
		}
		public static Color color { get; set; } = Color.white;
		public static string tooltip { get; set; } = "";

		// Called by the player before each OnGUI call: control ids count afresh for each behaviour, and the skin,
		// colours and groups start afresh as Unity's do.
		internal static void BeginOnGUI(int owner)
		{
			_idBase = owner << 12;
			_idCount = 0;
			_offsets.Clear();
			_offset = Vector2.zero;
			_skin = null;
			color = Color.white;
			tooltip = "";
		}

		// A control under the mouse makes its content's tooltip GUI.tooltip (the last one drawn, the topmost, wins).
		static void Hover(Rect rect, GUIContent content)
		{
			if (!string.IsNullOrEmpty(content.tooltip) && rect.Contains(mouse))
				tooltip = content.tooltip;
		}

		static int NextId()
		{
			int id = _idBase + ++_idCount;
			if (_nextName != null)
			{
				_named[_nextName] = id;
				if (_nextName == _focusName)
				{
					GUIUtility.keyboardControl = id;
					_focusName = null;
				}
				_nextName = null;
			}
			return id;
		}

		static Vector2 mouse { get { return Event.current.mousePosition - _offset; } }
		static bool Is(EventType type) { return Event.current.type == type; }

		// Takes the mouse when it goes down inside the rect; true when it comes up again on the same control.
		static bool Click(Rect rect, int id)
		{
			if (Is(EventType.MouseDown) && rect.Contains(mouse))
			{
				GUIUtility.hotControl = id;
				Event.current.Use();
			}
			else if (Is(EventType.MouseUp) && GUIUtility.hotControl == id)
			{
				GUIUtility.hotControl = 0;
				Event.current.Use();
				return rect.Contains(mouse);
			}
			return false;
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { Hover(position, content); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Hover(position, content); }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, GUIContent content) { Hover(position, content); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Hover(position, content); }
		public static void DrawTexture(Rect position, Texture image) { }

		public static bool Button(Rect position, string text, GUIStyle style) { return Click(position, NextId()); }
		public static bool Button(Rect position, GUIContent content)
		{
			Hover(position, content);
			return Click(position, NextId());
		}
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Button(position, content); }

		// True while the mouse, gone down on it, is held over it.
		public static bool RepeatButton(Rect position, GUIContent content)
		{
			Hover(position, content);
			return Repeat(position, NextId());
		}
		public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style) { return RepeatButton(position, content); }

		static bool Repeat(Rect rect, int id)
		{
			Click(rect, id);
			return GUIUtility.hotControl == id && rect.Contains(mouse);
		}

		public static bool Toggle(Rect position, bool value, GUIContent content)
		{
			Hover(position, content);
			return Click(position, NextId()) ? !value : value;
		}
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return Toggle(position, value, content); }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return Slider(position, value, leftValue, rightValue, true);
		}
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			return Slider(position, value, leftValue, rightValue, true);
		}
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			return Slider(position, value, topValue, bottomValue, false);
		}
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb)
		{
			return Slider(position, value, topValue, bottomValue, false);
		}

		// Goes to the mouse while the mouse, gone down on it, drags.
		static float Slider(Rect rect, float value, float start, float end, bool horizontal)
		{
			int id = NextId();
			bool follow = false;
			if (Is(EventType.MouseDown) && rect.Contains(mouse))
			{
				GUIUtility.hotControl = id;
				follow = true;
			}
			else if ((Is(EventType.MouseDrag) || Is(EventType.MouseUp)) && GUIUtility.hotControl == id)
			{
				follow = true;
				if (Is(EventType.MouseUp))
					GUIUtility.hotControl = 0;
			}
			if (!follow)
				return value;
			float t = horizontal ? (mouse.x - rect.x) / rect.width : (mouse.y - rect.y) / rect.height;
			Event.current.Use();
			return start + (end - start) * Mathf.Clamp01(t);
		}

		public static string TextField(Rect position, string text) { return Edit(position, text, -1, false); }
		public static string TextField(Rect position, string text, int maxLength) { return Edit(position, text, maxLength, false); }
		public static string TextField(Rect position, string text, GUIStyle style) { return Edit(position, text, -1, false); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Edit(position, text, maxLength, false); }
		public static string TextArea(Rect position, string text) { return Edit(position, text, -1, true); }
		public static string TextArea(Rect position, string text, int maxLength) { return Edit(position, text, maxLength, true); }
		public static string TextArea(Rect position, string text, GUIStyle style) { return Edit(position, text, -1, true); }
		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) { return Edit(position, text, maxLength, true); }

		// Takes the keyboard when clicked; typed characters go to its end, backspace takes the last one.
		static string Edit(Rect rect, string text, int maxLength, bool multiline)
		{
			int id = NextId();
			Event e = Event.current;
			if (e.type == EventType.MouseDown && rect.Contains(mouse))
			{
				GUIUtility.keyboardControl = id;
				e.Use();
			}
			else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
			{
				if (e.keyCode == KeyCode.Backspace)
				{
					if (text.Length > 0)
						text = text.Substring(0, text.Length - 1);
				}
				else if (e.character == '\n' && !multiline || e.character == '\0' || e.character < ' ' && e.character != '\n')
					return text;
				else if (maxLength < 0 || text.Length < maxLength)
					text += e.character;
				e.Use();
			}
			return text;
		}

		public static void SetNextControlName(string name) { _nextName = name; }
		public static void FocusControl(string name)
		{
			int id;
			if (_named.TryGetValue(name, out id))
				GUIUtility.keyboardControl = id;
			else
				_focusName = name;
		}

		// Controls inside a group are placed from its corner.
		public static void BeginGroup(Rect position) { Push(position.x, position.y); }
		public static void BeginGroup(Rect position, GUIStyle style) { BeginGroup(position); }
		public static void BeginGroup(Rect position, GUIContent content)
		{
			Hover(position, content);
			BeginGroup(position);
		}
		public static void BeginGroup(Rect position, GUIContent content, GUIStyle style) { BeginGroup(position, content); }
		public static void EndGroup() { _offset = _offsets.Pop(); }

		static void Push(float x, float y)
		{
			_offsets.Push(_offset);
			_offset += new Vector2(x, y);
		}

		// The wheel scrolls it.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			// The wheel is taken here, before the view's own controls see the event, unlike Unity,
			// which scrolls in EndScrollView so inner views get it first; a delta.y of 3 moves 60
			// pixels, clamped between 0 and viewRect.height minus position.height.
			if (Is(EventType.ScrollWheel) && position.Contains(mouse))
			{
				scrollPosition.x = Mathf.Clamp(scrollPosition.x + Event.current.delta.x * 20f, 0f, Mathf.Max(0f, viewRect.width - position.width));
				scrollPosition.y = Mathf.Clamp(scrollPosition.y + Event.current.delta.y * 20f, 0f, Mathf.Max(0f, viewRect.height - position.height));
				Event.current.Use();
			}
			Push(position.x - scrollPosition.x + viewRect.x, position.y - scrollPosition.y + viewRect.y);
			return scrollPosition;
		}
		public static void EndScrollView() { EndGroup(); }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return Window(id, clientRect, func, content, GUIStyle.none); }
		/// <summary>
		/// Unlike Unity, which calls window functions after the OnGUI call and places windows on
		/// the screen, func runs at once inside the caller's current group offset, and with
		/// DragWindow doing nothing the rect comes back as given.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
		{
			Hover(clientRect, content);
			BeginGroup(clientRect);
			func(id);
			EndGroup();
			return clientRect;
		}
		public static void DragWindow() { }
	}

	// Layout is not computed: a text field fills its area (typed keys reach it once clicked); other layout controls
	// answer as unclicked ones.
	public static class GUILayout
	{
		static Rect _area;
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }

		public static void BeginArea(Rect screenRect)
		{
			_area = screenRect;
			GUI.BeginGroup(screenRect);
		}
		public static void EndArea() { GUI.EndGroup(); }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}
		public static void EndScrollView() { }
		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			// Unlike Unity's computed layout, the field takes the size of the latest BeginArea,
			// which is kept after EndArea, with its corner at the present group's origin; before
			// any BeginArea that size is zero.
			return GUI.TextField(new Rect(0f, 0f, _area.width, _area.height), text, style);
		}
	}
}
