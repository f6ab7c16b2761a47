using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Explorer.Tests
{
	// The launch parameters, the socket's Set verbs, the clock and the application state.
	public class ApplicationTests
	{
		[Fact]
		public void ParametersLoadTheSceneAndTheInterface()
		{
			// The returned scene carries the Set messages, as the player would send them.
			Player.Scene scene = TestProgram.Start();
			string url;
			string folder = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(folder, "scene.xml"),
				"<scene><object id=\"appStar\" position=\"10, 0, 0\"><object id=\"appPlanet\" position=\"0, 5, 0\"/></object></scene>");
			File.WriteAllText(Path.Combine(folder, "ui.xml"), "<document onLoad=\"Print(&quot;ui up&quot;);\"/>");
			string serverUrl = Application.Get().serverUrl;
			try
			{
				// Makes $SERVERURL in the next two messages resolve to the temporary folder.
				scene.Send("SetServerUrl=" + url);
				scene.Send("SetSceneDefinition=$SERVERURL/scene.xml");
				scene.Send("SetInterface=$SERVERURL/ui.xml");
				scene.Send("InitializationDone");
				// Loading takes frames. The wait ends once the scene's child exists and the
				// launcher's document is active.
				TestProgram.FramesUntil(() => Application.Get().GetObjectById("appPlanet") != null
					&& System.Array.IndexOf(DocumentManager.Get().activeDocuments, DocumentManager.Get().launcher.document) >= 0);
			}
			finally
			{
				// Restored even if the wait fails, so later tests resolve $SERVERURL as before.
				scene.Send("SetServerUrl=" + serverUrl);
			}

			// The planet's world position is the star's (10, 0, 0) plus its own (0, 5, 0).
			Assert.Contains("appStar (10, 5, 0)", TestProgram.Exec("var p = Application.GetObjectById(\"appPlanet\"); Print(p.parent.id + \" \" + p.worldPosition)"));
			Assert.Contains(DocumentManager.Get().launcher.document, DocumentManager.Get().activeDocuments);
		}

		[Fact]
		public void LaunchStateAndStarBrightnessReadBackAsGiven()
		{
			// sent after the first frame, as the player sends its arguments: the camera (A, flying at 1000, 2000, 3000), the
			// clock (B, 5000 s at rate 2), the layers (C, Planets alone), the settings (D, labels off), then the star brightness
			Player.Scene scene = TestProgram.Start();
			// The layer and settings state is saved so the finally block can undo the state sent
			// below.
			string before = LayerManager.Get().EncodeState() + SettingsManager.Get().EncodeState();
			scene.Send("SetApplicationState=Anull,null,0,null,b,AAAAAABAj0A=AAAAAABAn0A=AAAAAABwp0A=,AAAAAA==AAAAAA==AAAAAA==AACAPw==,BAAAAA==null,BAAAAA==null!" +
				"BAAAAAACIs0A=AAAAAAAAAEA=!C,Planets!DAAQAAA==0111AACAPg==AACAPg==10!");
			scene.Send("SetMinimumStarBrightness=0.4");
			TestProgram.Frames(2);
			try
			{
				// The clock runs at rate 2 for the two frames, about 0.07 s, so the time is
				// floored before it is compared with 5000.
				Assert.EndsWith(";\n(1000, 2000, 3000)\n2\n5000\nC,Planets!\nDAAQAAA==0111AACAPg==zczMPg==10!\n", TestProgram.Exec("Print(Application.mainCamera.position); " +
					"Print(Application.clock.timeRate); Print(Math.Floor(Application.clock.time)); Print(LayerManager.EncodeState()); Print(Application.settings.EncodeState())"));
			}
			finally
			{
				Application.Get().SetApplicationState(before);
				TimeManager.Get().timeRate = 1;
				TimeManager.Get().time = Common.Time.TimeUtil.GetNowAsJ2000();
				Application.Get().mainCamera.ResetCamera();
			}
		}

		[Fact]
		public void SocketVerbsReachTheirSettings()
		{
			TestProgram.Start();
			InputManager input = InputManager.Get();
			float lookSpeed = input.lookSpeedSetting, scrollSpeed = input.scrollSpeedSetting;
			float starBrightness = SettingsManager.Get().minStarBrightnessMultiplier;
			using (TcpClient client = new TcpClient("127.0.0.1", TestProgram.port))
			{
				// Each line is a verb, a space and its argument. "x" is not a number, so the
				// scroll speed must stay unchanged.
				byte[] lines = Encoding.UTF8.GetBytes("SetMaxDownloads 5\nSetLookSpeed 2.5\nSetScrollSpeed x\nSetMinimumStarBrightness 0.25\n" +
					"SetLocation $APPTEST~file:///data\nAddDocumentGlobalVariable appTestVariable=a%20b\nSetWindowed 800,600\nSetFullScreen 800,600\n");
				client.GetStream().Write(lines, 0, lines.Length);
				// The wait watches the first line and the sixth; the later lines are checked after
				// it.
				TestProgram.FramesUntil(() => DownloadManager.Get().maxDownloads == 5 && DocumentManager.Get().launcher.environmentVariables.ContainsKey("appTestVariable"));
			}
			try
			{
				Assert.Equal(5, DownloadManager.Get().maxDownloads);
				Assert.Equal(2.5f, input.lookSpeedSetting);
				Assert.Equal(scrollSpeed, input.scrollSpeedSetting);
				Assert.Equal(0.25f, SettingsManager.Get().minStarBrightnessMultiplier);
				// SetLocation binds the name before "~" to the URL after it.
				Assert.Equal("file:///data/x.xml", Application.Get().ProcessUrl("$APPTEST/x.xml"));
				// The %20 in the value arrives as a space.
				Assert.Equal("a b", DocumentManager.Get().launcher.environmentVariables["appTestVariable"]);
				Assert.True(UnityEngine.Screen.fullScreen);
				Assert.Equal(800, UnityEngine.Screen.width);
			}
			finally
			{
				DownloadManager.Get().maxDownloads = 12;
				input.lookSpeedSetting = lookSpeed;
				SettingsManager.Get().minStarBrightnessMultiplier = starBrightness;
				DocumentManager.Get().launcher.environmentVariables.Remove("appTestVariable");
				SettingsManager.Get().SetWindowed(1024, 768);
			}
		}

		[Fact]
		public void ClockAdvancesByItsRateAndObeysScripts()
		{
			TestProgram.Start();
			TimeManager clock = TimeManager.Get();
			double rate = clock.timeRate;
			try
			{
				TestProgram.Exec("Application.clock.time = 1000; Application.clock.timeRate = 60;");
				TestProgram.Frames(30);
				// A frame adds 1/60 s at rate 1, so 30 frames at rate 60 add 30 s; going back, 60
				// frames at -60 take off 60 s, reaching 970.
				Assert.Equal(1000 + 30, clock.time, 3);

				TestProgram.Exec("Application.clock.timeRate = -60;");
				TestProgram.Frames(60);
				Assert.Equal(1030 - 60, clock.time, 3);
			}
			finally
			{
				clock.timeRate = rate;
				clock.time = Common.Time.TimeUtil.GetNowAsJ2000();
			}
		}

		[Fact]
		public void ApplicationStateRestoresCameraTimeLayersAndSettings()
		{
			TestProgram.Frames(1);
			Camera.Camera camera = Application.Get().mainCamera;
			TimeManager clock = TimeManager.Get();
			camera.SetPositionAndOrientation(new Vector3d(1000, 2000, 3000), UnityEngine.Quaternion.identity);
			TestProgram.Frames(2);
			clock.time = 5000;
			clock.timeRate = 2;
			LayerManager.Get().DisableLayer("Planets");
			SettingsManager.Get().doShowLabels = false;
			// the state's line is the last that the script prints
			string[] lines = TestProgram.Exec("Print(Application.applicationState)").Split('\n');
			// The printed text ends with a newline, so the split leaves an empty last element and
			// the state is the one before it.
			string state = lines[lines.Length - 2];
			try
			{
				camera.SetPositionAndOrientation(new Vector3d(-1, -1, -1), UnityEngine.Quaternion.identity);
				clock.time = 0;
				clock.timeRate = 1;
				LayerManager.Get().EnableLayer("Planets");
				SettingsManager.Get().doShowLabels = true;
				TestProgram.Frames(2);

				TestProgram.Exec("Application.SetApplicationState(\"" + state + "\")");
				TestProgram.Frames(2);

				Assert.Equal(1000, camera.position.x, 3);
				Assert.Equal(2, clock.timeRate);
				// A disabled layer reads -1.
				Assert.Equal(-1, LayerManager.Get().GetLayerState("Planets"));
				Assert.False(SettingsManager.Get().doShowLabels);
			}
			finally
			{
				clock.timeRate = 1;
				clock.time = Common.Time.TimeUtil.GetNowAsJ2000();
				SettingsManager.Get().doShowLabels = true;
				LayerManager.Get().EnableLayer("Planets");
				camera.ResetCamera();
			}
		}
	}
}
