using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Explorer.Tests
{
	// The program, started once for all tests as the player starts it: the scene's components
	// (ApplicationAgent, DownloadManagerAgent, DownloadManagerDebug), then frames.
	public static class TestProgram
	{
		// the socket of the tests' program: a free port, beside the player's 44555 and other test runs
		public static readonly int port = FreePort();

		private static int FreePort()
		{
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int free = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return free;
		}

		private static Player.Scene scene = null;

		public static Player.Scene Start()
		{
			// Built once for the whole run, so state carries over between tests; parallelization
			// is off so no two tests frame it at once.
			if (scene == null)
			{
				// Set before the scene exists, so the program's socket opens on the tests' port.
				Explorer.NetworkManager.port = port;
				scene = new Player.Scene();
				scene.Build();
				// A fresh run's first Frames(2) therefore runs three frames.
				scene.Frame(1f / Player.Scene.frameRate);
			}
			return scene;
		}

		public static void Frames(int count)
		{
			Start();
			for (int i = 0; i < count; i++)
			{
				scene.Frame(1f / Player.Scene.frameRate);
			}
		}

		// Device input lines, as the player takes them from its standard input: one a frame.
		public static void Lines(params string[] lines)
		{
			Start();
			foreach (string line in lines)
			{
				// Queued just before its frame, so each frame takes exactly one line.
				scene.inputLines.Enqueue(line);
				scene.Frame(1f / Player.Scene.frameRate);
			}
		}

		// Runs frames until the condition holds (downloads finish in the background), at most about ten seconds.
		public static void FramesUntil(Func<bool> condition)
		{
			Start();
			DateTime end = DateTime.Now.AddSeconds(10);
			// The condition is checked before each frame, so one already true runs none; on
			// timeout this returns quietly and the caller's asserts fail.
			while (!condition() && DateTime.Now < end)
			{
				scene.Frame(1f / Player.Scene.frameRate);
				System.Threading.Thread.Sleep(1);
			}
		}

		// Runs a line as the socket's `exec` does and returns what the console wrote.
		public static string Exec(string line)
		{
			Start();
			return Output(() => Explorer.Console.Get().Remote(line));
		}

		// What the program writes to the console and its warnings while the action runs (its own thread's lines: the
		// lines that socket threads and finalizers write meanwhile go on to the real console).
		public static string Output(Action action)
		{
			TextWriter original = System.Console.Out, originalError = System.Console.Error;
			ThreadWriter output = new ThreadWriter(original);
			System.Console.SetOut(output);
			// Warnings go into the same writer, so they stay in order with the output.
			System.Console.SetError(output);
			try
			{
				action();
			}
			finally
			{
				// Restored even when the action throws, so later tests write to the real console.
				System.Console.SetOut(original);
				System.Console.SetError(originalError);
			}
			return output.ToString();
		}

		public sealed class ThreadWriter : StringWriter
		{
			/// <summary>
			/// The thread that calls Output, since the writer is made there.
			/// </summary>
			private readonly int thread = System.Environment.CurrentManagedThreadId;
			private readonly TextWriter other;

			public ThreadWriter(TextWriter other)
			{
				this.other = other;
			}

			private bool mine { get { return System.Environment.CurrentManagedThreadId == thread; } }

			public override void Write(char value) { if (mine) base.Write(value); else other.Write(value); }
			public override void Write(string value) { if (mine) base.Write(value); else other.Write(value); }
			public override void Write(char[] buffer, int index, int count) { if (mine) base.Write(buffer, index, count); else other.Write(buffer, index, count); }
			public override void WriteLine(string value) { if (mine) base.WriteLine(value); else other.WriteLine(value); }
		}

		// A new folder for a test's files, as a file:// URL base (no trailing slash) and its path.
		public static string NewFolder(out string url)
		{
			string path = Path.Combine(Path.GetTempPath(), "explorer-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			url = "file://" + path;
			return path;
		}
	}
}
