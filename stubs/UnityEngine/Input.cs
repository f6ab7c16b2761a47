// Part of the Unity engine stand-in: input state (no input unless a test sets it) and GUI events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _lastHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		static readonly Dictionary<string, KeyCode> _names = KeyNames();
		static Vector3 _lastMousePosition;
		static string _typed = "";

		// Screen coordinates, y up.
		public static Vector3 mousePosition { get; set; }

		// For tests: hold or release a key or mouse button (Mouse0 is the left button), type characters, turn an axis.
		public static void SetKey(KeyCode key, bool held)
		{
			if (held)
				_held.Add(key);
			else
				_held.Remove(key);
		}
		public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }
		public static void Type(string characters) { _typed += characters; }
		public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }

		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static bool GetKey(string name) { return _held.Contains(ToKeyCode(name)); }
		public static bool GetKeyDown(string name) { return _down.Contains(ToKeyCode(name)); }
		public static bool GetKeyUp(string name) { return _up.Contains(ToKeyCode(name)); }
		public static bool GetMouseButton(int button) { return _held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return _down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return _up.Contains(KeyCode.Mouse0 + button); }

		// "Mouse X" and "Mouse Y" follow the mouse's movement this frame; other axes are what a test set.
		public static float GetAxis(string axisName)
		{
			if (axisName == "Mouse X")
				return (mousePosition.x - _lastMousePosition.x) * 0.1f;
			if (axisName == "Mouse Y")
				return (mousePosition.y - _lastMousePosition.y) * 0.1f;
			float value;
			// An axis that no test has set gives 0 here; Unity throws an ArgumentException for an
			// axis that is not set up in its input manager.
			return _axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		static KeyCode ToKeyCode(string name)
		{
			KeyCode key;
			if (!_names.TryGetValue(name, out key))
				throw new ArgumentException("Input Key named: " + name + " is unknown");
			return key;
		}

		// Unity's key names: "a", "1", "[+]", "left shift", "page up", "f1", "mouse 0" ...
		static Dictionary<string, KeyCode> KeyNames()
		{
			Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>();
			string[] keypad = { ".", "/", "*", "-", "+" };
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
			{
				string s = k.ToString();
				if (k >= KeyCode.A && k <= KeyCode.Z)
					s = s.ToLowerInvariant();
				else if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9)
					s = s.Substring(5);
				else if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9)
					s = "[" + s.Substring(6) + "]";
				else if (k >= KeyCode.KeypadPeriod && k <= KeyCode.KeypadPlus)
					s = "[" + keypad[k - KeyCode.KeypadPeriod] + "]";
				else if (k == KeyCode.KeypadEnter)
					s = "enter";
				else if (k >= KeyCode.UpArrow && k <= KeyCode.LeftArrow)
					s = s.Substring(0, s.Length - 5).ToLowerInvariant();
				else if (k >= KeyCode.Mouse0)
					s = "mouse " + s.Substring(5);
				else
				{
					s = System.Text.RegularExpressions.Regex.Replace(s, "(?<=[a-z])([A-Z])", " $1").ToLowerInvariant();
					s = s.Replace("control", "ctrl");
				}
				names[s] = k;
			}
			return names;
		}

		// Called by the player at the start of each frame: the edges since the previous frame, and the GUI events
		// they make (mouse down/up/drag in GUI coordinates, key downs, typed characters, scroll wheel).
		internal static List<Event> BeginFrame()
		{
			List<Event> events = new List<Event>();
			_down.Clear();
			_up.Clear();
			foreach (KeyCode k in _held)
				if (!_lastHeld.Contains(k))
					_down.Add(k);
			foreach (KeyCode k in _lastHeld)
				if (!_held.Contains(k))
					_up.Add(k);
			Vector2 guiMouse = new Vector2(mousePosition.x, Screen.height - mousePosition.y);
			bool moved = mousePosition != _lastMousePosition;
			for (int b = 0; b < 7; b++)
			{
				KeyCode k = KeyCode.Mouse0 + b;
				if (_down.Contains(k))
					events.Add(new Event { type = EventType.MouseDown, button = b, mousePosition = guiMouse });
				else if (_up.Contains(k))
					events.Add(new Event { type = EventType.MouseUp, button = b, mousePosition = guiMouse });
				else if (moved && _held.Contains(k))
					events.Add(new Event { type = EventType.MouseDrag, button = b, mousePosition = guiMouse });
			}
			foreach (KeyCode k in _down)
				if (k < KeyCode.Mouse0)
					events.Add(new Event { type = EventType.KeyDown, keyCode = k, mousePosition = guiMouse });
			foreach (KeyCode k in _up)
				if (k < KeyCode.Mouse0)
					events.Add(new Event { type = EventType.KeyUp, keyCode = k, mousePosition = guiMouse });
			foreach (char c in _typed)
				events.Add(new Event { type = EventType.KeyDown, character = c, mousePosition = guiMouse });
			float scroll = GetAxis("Mouse ScrollWheel");
			if (scroll != 0f)
				events.Add(new Event { type = EventType.ScrollWheel, delta = new Vector2(0f, -scroll * 30f), mousePosition = guiMouse });
			_typed = "";
			_lastHeld.Clear();
			_lastHeld.UnionWith(_held);
			return events;
		}

		// Called by the player at the end of each frame, so the mouse axes measure one frame's movement.
		internal static void EndFrame() { _lastMousePosition = mousePosition; }
	}

	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Used = 12
	}

	public class Event
	{
		public EventType type { get; set; }
		// GUI coordinates, y down.
		public Vector2 mousePosition { get; set; }
		public Vector2 delta { get; set; }
		public int button { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }

		/// <summary>
		/// Outside OnGUI, Unity gives null here; this stub starts with a Repaint event instead.
		/// </summary>
		public static Event current { get; set; } = new Event { type = EventType.Repaint };

		public void Use() { type = EventType.Used; }
	}
}
