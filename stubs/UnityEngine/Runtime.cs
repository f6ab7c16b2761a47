// Part of the Unity engine stand-in: Application, Debug, Time, Screen, SystemInfo, Resources, asset bundles, audio.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Application
	{
		// Set by Quit(); the player then ends.
		internal static bool quitRequested;

		public static bool isEditor { get { return false; } }

		public static void Quit() { quitRequested = true; }
		public static void OpenURL(string url) { }
		// Nothing is drawn, so there is no screen to capture.
		public static void CaptureScreenshot(string filename) { }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	// The player advances the frame values; realtimeSinceStartup is the wall clock.
	public static class Time
	{
		static readonly Stopwatch _clock = Stopwatch.StartNew();

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get { return 1f / 3f; } }
		public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static bool fullScreen { get; private set; }
		public static bool showCursor { get; set; } = true;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		// The only display mode is the screen's present size.
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
	}

	// A machine with no graphics device, as Unity's -nographics mode reports it.
	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsPixelFillrate { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int supportedRenderTargetCount { get { return 0; } }
		public static bool supportsRenderTextures { get { return false; } }
		public static bool supportsVertexPrograms { get { return false; } }
	}

	// There are no art files: every asset asked for is a blank placeholder, one per path as Unity keeps them.
	public static class Resources
	{
		static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		// The untyped form gives what the callers cast to, by the path's folder.
		public static Object Load(string path)
		{
			Type type = path.StartsWith("Fonts/") ? typeof(Font)
				: path.StartsWith("Prefabs/") ? typeof(GameObject)
				: path.Contains("/Materials/") ? typeof(Material)
				: path.StartsWith("Common/Gui/") || path.EndsWith("Skin") ? typeof(GUISkin)
				: typeof(Texture2D);
			return Load(path, type);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object o;
			if (!_loaded.TryGetValue(key, out o) || o == null)
				_loaded[key] = o = Blank(systemTypeInstance, path.Substring(path.LastIndexOf('/') + 1));
			return o;
		}

		internal static Object Blank(Type type, string name)
		{
			Object o;
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				GameObject g = new GameObject(name);
				GameObject.all.Remove(g); // an asset, not part of the scene
				o = g;
			}
			else if (type == typeof(Texture2D) || type == typeof(Texture))
				o = new Texture2D(1, 1);
			else if (type == typeof(Material))
				o = new Material(Shader.Find("Diffuse"));
			else
				o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}
	}

	public sealed class AssetBundleRequest
	{
		internal AssetBundleRequest(Object asset) { this.asset = asset; }
		public Object asset { get; private set; }
		public bool isDone { get { return true; } }
	}

	// A blank bundle: each asset asked for is a blank placeholder of the asked type.
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

		public Object Load(string name) { return Load(name, typeof(GameObject)); }
		public Object Load(string name, Type type)
		{
			string key = type.FullName + ":" + name;
			Object o;
			if (!_assets.TryGetValue(key, out o) || o == null)
				_assets[key] = o = Resources.Blank(type, name);
			return o;
		}
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest(Load(name, type)); }
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object o in _assets.Values)
					Destroy(o);
			_assets.Clear();
			Destroy(this);
		}
	}

	public enum AudioType { UNKNOWN = 0, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
	public enum AudioRolloffMode { Logarithmic }

	// A blank clip: no samples; one from a download is ready once the download ended without error.
	public sealed class AudioClip : Object
	{
		internal WWW www;
		public bool isReadyToPlay { get { return www == null || (www.isDone && www.error == null); } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}

	public static class AudioListener
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}
