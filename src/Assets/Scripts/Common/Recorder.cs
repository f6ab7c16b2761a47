using Common.Time;

namespace Common
{
	// Records a movie as numbered screenshots: while recording, each frame lasts frameInterval (DeltaTimeManager) and is saved.
	public static class Recorder
	{
		public static bool isRecording { get; private set; }

		public static string path = string.Empty;

		public static int recordingFrameCounter;

		public static int recordingStartFrame;

		private static string prefix;

		public static void StartRecording(string prefix, float frameInterval)
		{
			Recorder.prefix = prefix;
			recordingFrameCounter = 0;
			DeltaTimeManager.forcedDeltaTime = frameInterval;
			DeltaTimeManager.isForcingDeltaTime = true;
			isRecording = true;
		}

		public static void StopRecording()
		{
			DeltaTimeManager.isForcingDeltaTime = false;
			isRecording = false;
		}

		// Called once a frame after rendering: saves the frame as path/prefix#####.png.
		public static void Update()
		{
			if (isRecording)
			{
				int frame = recordingStartFrame + recordingFrameCounter;
				UnityEngine.Application.CaptureScreenshot(System.IO.Path.Combine(path, prefix + frame.ToString("D5") + ".png"));
				recordingFrameCounter++;
			}
		}
	}
}
