// Part of the Unity player stand-in: the app's one scene and the player's frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Player
{
	public class Scene
	{
		// The components the app's scene held on its one game object, by class name in the Explorer assembly.
		public static readonly string[] componentNames = { "ApplicationAgent", "DownloadManagerAgent", "DownloadManagerDebug" };

		public const float frameRate = 60f;

		readonly Stopwatch _clock = Stopwatch.StartNew();
		double _lastFrame = -1;

		public GameObject gameObject { get; private set; }

		// Device input lines waiting for their frame: each frame applies the first one (ApplyInputLine).
		public readonly ConcurrentQueue<string> inputLines = new ConcurrentQueue<string>();
		bool _scrolled;

		// Adds the components that compile into the Explorer assembly; Awake runs as each is added.
		public void Build()
		{
			Assembly explorer = Assembly.Load("Explorer");
			gameObject = new GameObject("Explorer");
			foreach (string name in componentNames)
			{
				Type type = explorer.GetType(name);
				if (type != null)
					gameObject.AddComponent(type);
			}
		}

		// "Method=value" calls the method of that name with the value, a bare "Method" with "" (or with nothing if it takes
		// nothing), on every component of the scene's game object that has one, as Unity's SendMessage did.
		public void Send(string arg)
		{
			int eq = arg.IndexOf('=');
			string methodName = eq < 0 ? arg : arg.Substring(0, eq);
			string value = eq < 0 ? "" : arg.Substring(eq + 1);
			bool received = false;
			foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
			{
				for (Type t = behaviour.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo method = Array.Find(t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
						m => m.Name == methodName && (m.GetParameters().Length == 0 || m.GetParameters()[0].ParameterType == typeof(string)));
					if (method == null)
						continue;
					ParameterInfo[] parameters = method.GetParameters();
					object[] values = new object[parameters.Length];
					if (values.Length > 0)
						values[0] = value;
					for (int i = 1; i < values.Length; i++)
						values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
					try
					{
						method.Invoke(behaviour, values);
					}
					catch (TargetInvocationException e)
					{
						UnityEngine.Debug.LogException(e.InnerException);
					}
					received = true;
					break;
				}
			}
			if (!received)
				UnityEngine.Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Every enabled behaviour on every active game object, in the order they were made.
		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in GameObject.all.ToArray())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).enabled)
							list.Add((MonoBehaviour)c);
			return list;
		}

		static bool Live(MonoBehaviour m) { return m != null && m.enabled && m.gameObject.activeInHierarchy; }

		// One frame lasting the time since the previous one.
		public void Frame()
		{
			double now = _clock.Elapsed.TotalSeconds;
			float seconds = _lastFrame < 0 ? 1f / frameRate : (float)Math.Min(now - _lastFrame, Time.maximumDeltaTime);
			_lastFrame = now;
			Frame(seconds);
		}

		// One frame of the given length in seconds: time advances, input edges advance, then Start (once), Update,
		// LateUpdate, and OnGUI for each input event of the frame and for a repaint.
		public void Frame(float seconds)
		{
			string line;
			if (inputLines.TryDequeue(out line))
				ApplyInputLine(line);
			Time.deltaTime = seconds * Time.timeScale;
			Time.smoothDeltaTime = Time.frameCount == 0 ? Time.deltaTime : Time.smoothDeltaTime * 0.8f + Time.deltaTime * 0.2f;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			List<UnityEngine.Event> events = Input.BeginFrame();

			foreach (MonoBehaviour m in Behaviours())
			{
				if (!Live(m))
					continue;
				if (!m.started)
				{
					m.AwakeOnce();
					m.started = true;
					m.SendMessage("Start");
				}
				if (Live(m))
					m.SendMessage("Update");
			}
			foreach (MonoBehaviour m in Behaviours())
				if (m.started)
					m.SendMessage("LateUpdate");

			events.Add(new UnityEngine.Event { type = EventType.Repaint, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) });
			foreach (UnityEngine.Event e in events)
			{
				UnityEngine.Event.current = e;
				foreach (MonoBehaviour m in Behaviours())
				{
					if (!m.started || MonoBehaviour.FindMessage(m.GetType(), "OnGUI") == null)
						continue;
					GUI.BeginOnGUI(m.GetInstanceID());
					m.SendMessage("OnGUI");
				}
			}
			Input.EndFrame();
			if (_scrolled)
				Input.SetAxis("Mouse ScrollWheel", 0f);
			_scrolled = false;
		}

		// Queues the reader's lines (the player's standard input) from a background thread until it ends.
		public void ReadInputLines(TextReader reader)
		{
			Thread thread = new Thread(() =>
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					inputLines.Enqueue(line);
			});
			thread.IsBackground = true;
			thread.Start();
		}

		// One device input line, as the Unity player took them from the mouse and keyboard: "mouse X Y" (screen pixels,
		// y up), "press KEY" / "release KEY" (a KeyCode name: W, Return, Mouse0 ...), "scroll V" (for this frame),
		// "type TEXT". Anything else is reported and skipped.
		public void ApplyInputLine(string line)
		{
			string[] words = line.Split(' ');
			float x, y;
			if (line.StartsWith("type "))
				Input.Type(line.Substring(5));
			else if (words.Length == 3 && words[0] == "mouse" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				Input.mousePosition = new Vector3(x, y, 0f);
			else if (words.Length == 2 && words[0] == "scroll" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
			{
				Input.SetAxis("Mouse ScrollWheel", x);
				_scrolled = true;
			}
			else if (words.Length == 2 && (words[0] == "press" || words[0] == "release") && Enum.IsDefined(typeof(KeyCode), words[1]))
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), words[0] == "press");
			else
				UnityEngine.Debug.LogError("Unknown input line: " + line);
		}

		public bool quitRequested { get { return UnityEngine.Application.quitRequested; } }

		// Sends OnApplicationQuit to every behaviour, as Unity does before it ends.
		public void Quit()
		{
			foreach (MonoBehaviour m in Behaviours())
				m.SendMessage("OnApplicationQuit");
		}

		// Frames at about 60 a second until UnityEngine.Application.Quit() is called.
		public void RunUntilQuit()
		{
			while (!quitRequested)
			{
				double start = _clock.Elapsed.TotalSeconds;
				Frame();
				double left = 1.0 / frameRate - (_clock.Elapsed.TotalSeconds - start);
				if (left > 0)
					Thread.Sleep(TimeSpan.FromSeconds(left));
			}
			Quit();
		}
	}
}
