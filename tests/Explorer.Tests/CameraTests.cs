using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Common.Xml;
using Explorer.Document;
using Explorer.Objects;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// The main camera's states, transitions, mouse and keys, constraints, motion recording, state string,
	// picking and stereo, driven by scripts and input as a user drives them.
	public class CameraTests
	{
		static Explorer.Camera.Camera main { get { return Application.Get().mainCamera; } }

		static SystemObject Get(string id)
		{
			return Application.Get().GetObjectById(id);
		}

		// camA (fly-to radius 2000), camB (object radius 500) and the planet camP; on Dispose the camera is reset, the
		// input released and the objects gone.
		class Scene : IDisposable
		{
			Vector3 mouse = UnityEngine.Input.mousePosition;

			public Scene()
			{
				TestProgram.Start();
				Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene>" +
					"<object id='camA' objectRadius='1000' flyToRadius='2000' position='1e6,0,0'/>" +
					"<object id='camB' objectRadius='500' position='0,0,1e6'/>" +
					"<object id='camP' objectRadius='3000' position='0,1e6,0'><spheroidBody/></object></scene>", "file:///camera.xml", false));
				UnityEngine.Input.mousePosition = new Vector3(512, 384, 0);
			}

			public void Dispose()
			{
				foreach (KeyCode key in new KeyCode[] { KeyCode.W, KeyCode.D, KeyCode.Mouse0 })
				{
					UnityEngine.Input.SetKey(key, false);
				}
				UnityEngine.Input.SetAxis("Mouse ScrollWheel", 0f);
				UnityEngine.Input.mousePosition = mouse;
				Camera("ResetCamera()");
				foreach (string id in new string[] { "camA", "camB", "camP" })
				{
					Get(id).Dispose();
				}
			}
		}

		// Runs a script on the main camera (O(x) is the object x), then frames until its transition is over.
		static void Camera(string script, int frames = 10)
		{
			TestProgram.Exec("Application.mainCamera." + Regex.Replace(script, @"O\((\w+)\)", "Application.GetObjectById(\"$1\")"));
			TestProgram.FramesUntil(() => !main.isTransitioning);
			TestProgram.Frames(frames);
		}

		static Vector3d From(string id)
		{
			return main.position - Get(id).worldPosition;
		}

		// Degrees between the view and the direction to the object
		static float Angle(string id)
		{
			return Vector3.Angle(main.rotation * Vector3.forward, -(Vector3)From(id));
		}

		static void Near(double expected, double actual, double tolerance)
		{
			Assert.True(Math.Abs(expected - actual) <= tolerance, "expected " + expected + ", got " + actual);
		}

		// Degrees between two orientations (their forward and up vectors)
		static float Turn(Quaternion a, Quaternion b)
		{
			return Math.Max(Vector3.Angle(a * Vector3.forward, b * Vector3.forward), Vector3.Angle(a * Vector3.up, b * Vector3.up));
		}

		static void Hold(KeyCode key, int frames)
		{
			UnityEngine.Input.SetKey(key, true);
			TestProgram.Frames(frames);
			UnityEngine.Input.SetKey(key, false);
		}

		[Fact]
		public void FlyToEndsAtFiveFlyToRadiiLookingAtTheObjectWhateverThePath()
		{
			using (new Scene())
			{
				// from high above the origin: the plain path keeps near the line to camA, the great circle about the
				// origin (at twice the speed) swings out wide; both end at 5 fly-to radii, looking at camA
				Vector3d start = new Vector3d(0, 1e10, 0);
				Vector3d[] ends = new Vector3d[2];
				int[] frames = new int[2];
				double[] widest = new double[2];
				string[] parameters = { "", "var p = CameraTransitionParameters.CreateCameraTransitionParameters(); " +
					"p.SetGreatCircleTransitionAround(Application.root); p.transitionSpeedMultiplier = 2; Application.mainCamera.cameraTransitionParameters = p;" };
				for (int i = 0; i < 2; i++)
				{
					main.SetPositionAndOrientation(start, Quaternion.Euler(90f, 0f, 0f));
					TestProgram.Frames(1);
					TestProgram.Exec(parameters[i] + "Application.mainCamera.FlyToObject(Application.GetObjectById(\"camA\"))");
					TestProgram.FramesUntil(() =>
					{
						frames[i]++;
						widest[i] = Math.Max(widest[i], main.position.x);
						return frames[i] > 1 && !main.isTransitioning;
					});
					TestProgram.Frames(5);
					ends[i] = main.position;
					Near(10000, From("camA").magnitude, 1e-3);
					Near(0, Angle("camA"), 0.05);
				}
				Near(0, (ends[0] - ends[1]).magnitude, 1e-3);
				Assert.InRange(widest[0], 0, 1.01e6);
				Assert.InRange(widest[1], 1e9, 1e10);
				Assert.InRange(frames[1], frames[0] / 3, frames[0] * 2 / 3);
			}
		}

		[Fact]
		public void TargetStatesPlaceTheCameraAroundTheirTarget()
		{
			using (new Scene())
			{
				// orbits: at distance x fly-to radius (else object radius), looking at the target
				Camera("OrbitToObjectAtDistance(O(camA), 4)");
				Near(8000, From("camA").magnitude, 0.1);
				Near(0, Angle("camA"), 0.05);
				Camera("OrbiterCameraToObjectAtDistance(O(camB), 4)");
				Near(2000, From("camB").magnitude, 0.1);
				Near(0, Angle("camB"), 0.05);
				Camera("FreeOrbiterCameraToObjectAtDistance(O(camB), 3)");
				Near(1500, From("camB").magnitude, 0.1);
				Near(0, Angle("camB"), 0.05);
				// matched up: the view's right stays level with the target's up
				Camera("MatchedUpCameraToObjectAtDistance(O(camA), 3)");
				Near(6000, From("camA").magnitude, 0.1);
				Near(0, Angle("camA"), 0.05);
				Near(0, Vector3.Dot(main.rotation * Vector3.right, Get("camA").transform.up), 1e-4);

				// over the shoulder: three radii behind the target and raised, the target below the middle of the view
				Camera("GoOverShoulderOfObject(O(camA))");
				double raise = 2000 * (1 - 0.25 * Math.Sin(Math.PI / 3));
				Near(Math.Sqrt(6000 * 6000 + raise * raise), From("camA").magnitude, 0.5);
				Vector3 seen = Quaternion.Inverse(main.rotation) * -(Vector3)From("camA");
				Near(0, seen.x, 1);
				Near(Math.Atan2(raise, 6000) * 180 / Math.PI, Angle("camA"), 0.05);
				Assert.True(seen.y < 0);
				// point of view: from the same shoulder, looking at the other object
				Camera("GoToPovOfObject(O(camA), O(camB))");
				Near(Math.Sqrt(6000 * 6000 + raise * raise), From("camA").magnitude, 0.5);
				Near(0, Angle("camB"), 0.05);
				// a point in the target's frame: stays where it is, looking at the target
				Vector3d here = main.position;
				Camera("SetLocalPointLimitedLookAtCamera(O(camA))");
				Near(0, (main.position - here).magnitude, 1e-3);
				Near(0, Angle("camA"), 0.05);

				// spin: about the look target at the same distance, at the angular velocity (radians a second)
				Camera("StartSpinCamera(0.5)", 1);
				Vector3d before = From("camA");
				TestProgram.Frames(60);
				Near(before.magnitude, From("camA").magnitude, 1e-3);
				Near(0, Angle("camA"), 0.05);
				Near(0.5 * 180 / Math.PI, Vector3.Angle((Vector3)before, (Vector3)From("camA")), 0.5);

				// locked on to an object that then goes: the view goes on
				ObjectTests.Load("<object id='camGone' objectRadius='100' position='1e6,5000,0'/>");
				Camera("LockOnToObject(O(camGone))");
				Get("camGone").Dispose();
				Assert.DoesNotContain("NullReference", TestProgram.Output(() => TestProgram.Frames(3)));
				// point of view at an object within the shoulder's radius: still a place
				Get("camB").localPosition = Get("camA").localPosition + new Vector3d(0, 0, 1000);
				Camera("GoToPovOfObject(O(camA), O(camB))");
				Assert.False(double.IsNaN(main.position.magnitude));
			}
		}

		[Fact]
		public void SurfaceFrameAndStillStatesPlaceTheCamera()
		{
			using (new Scene())
			{
				// fly over: 1.05 radii from the planet's centre, looking along its surface, up away from it
				Camera("FlyOverObject(O(camP))");
				Near(3150, From("camP").magnitude, 0.1);
				Near(90, Angle("camP"), 0.05);
				Near(0, Vector3.Angle(main.rotation * Vector3.up, (Vector3)From("camP")), 0.05);
				// telescope: on the ground at the latitude and longitude (radians), 2 km up, looking at the sky (pitch <= 0)
				Camera("TelescopeToObjectAtLatLon(O(camP), 0.5, 1)");
				Near(3002, From("camP").magnitude, 1e-6);
				Near(Math.Sin(0.5), From("camP").y / 3002, 1e-6);
				Near(-Math.Sin(1), From("camP").x / 3002 / Math.Cos(0.5), 1e-6);
				Assert.InRange(Angle("camP"), 89.9f, 180f);

				// fixed frame: at the offset in the object's frame, looking along the boresight
				TestProgram.Exec("var s = CameraStates.CreateFixedFrame(Application.mainCamera, Application.GetObjectById(\"camA\")); " +
					"s.offset = CreateVector3(0, 0, -5000); Application.mainCamera.SetNextStateImmediately(s)");
				TestProgram.Frames(2);
				Near(0, (From("camA") - new Vector3d(0, 0, -5000)).magnitude, 1e-6);
				Near(0, Angle("camA"), 0.05);

				// constant and dummy: stay; the follow dummy keeps its offset from the object it follows
				Vector3d here = main.position;
				Camera("SetConstantCamera()");
				Camera("SetDummyCamera()");
				Near(0, (main.position - here).magnitude, 1e-6);
				Camera("FollowObject(O(camB))");
				Camera("SetFreeFollowDummyCamera()");
				Vector3d offset = From("camB");
				Get("camB").localPosition += new Vector3d(500, 0, 0);
				TestProgram.Frames(2);
				Near(0, (From("camB") - offset).magnitude, 1e-6);

				// context: a second camera above the main camera's spot, looking down
				TestProgram.Exec("CameraManager.CreateCamera(\"camContext\").SetContextCamera(Application.mainCamera)");
				Explorer.Camera.Camera context = CameraManager.Get().GetCameraById("camContext");
				try
				{
					TestProgram.FramesUntil(() => !context.isTransitioning);
					TestProgram.Frames(1);
					Near(main.position.x, context.position.x, 1e-3);
					Near(main.position.z, context.position.z, 1e-3);
					Near(main.position.magnitude / Math.Tan(Math.PI / 6) * 1.25, context.position.y, 1);
					Near(0, Vector3.Angle(context.rotation * Vector3.forward, Vector3.down), 0.05);
				}
				finally
				{
					CameraManager.Get().DeleteCamera("camContext");
					context.Dispose();
				}
			}
		}

		[Fact]
		public void LeftDragTurnsTheOrbitScrollZoomsAndKeysFly()
		{
			using (new Scene())
			{
				// a left drag turns the view about the target, still looking at it at the same distance: 20 pixels (Mouse X
				// 0.1 a pixel) at the look speed times the look speed setting
				Camera("OrbitToObjectAtDistance(O(camA), 4)");
				Vector3d before = From("camA");
				UnityEngine.Input.SetMouseButton(0, true);
				for (int i = 0; i < 10; i++)
				{
					UnityEngine.Input.mousePosition += new Vector3(2, 0, 0);
					TestProgram.Frames(1);
				}
				UnityEngine.Input.SetMouseButton(0, false);
				TestProgram.Frames(60);
				Near(8000, From("camA").magnitude, 0.1);
				Near(0, Angle("camA"), 0.05);
				Near(2 * main.lookSpeed * InputManager.Get().lookSpeedSetting * 180 / Math.PI, Vector3.Angle((Vector3)before, (Vector3)From("camA")), 0.05);

				// the scroll wheel zooms in: 0.5 x the scroll speed setting 0.75 off the distance
				UnityEngine.Input.SetAxis("Mouse ScrollWheel", 0.5f);
				TestProgram.Frames(1);
				UnityEngine.Input.SetAxis("Mouse ScrollWheel", 0f);
				TestProgram.Frames(90);
				Near(8000 * (1 - 0.5 * 0.75), From("camA").magnitude, 1);

				// free flying: W moves forward, D to the right
				Camera("SetFreeFly()");
				Camera("SetFreeLook()");
				foreach (KeyCode key in new KeyCode[] { KeyCode.W, KeyCode.D })
				{
					Vector3d start = main.position;
					Vector3 way = main.rotation * (key == KeyCode.W ? Vector3.forward : Vector3.right);
					Hold(key, 20);
					TestProgram.Frames(60);
					Assert.InRange((main.position - start).magnitude, 100, 4000);
					Near(0, Vector3.Angle(way, (Vector3)(main.position - start)), 0.05);
				}
			}
		}

		[Fact]
		public void InputLinesDragScrollAndFly()
		{
			using (new Scene())
			{
				// a left drag of 20 pixels turns the orbit about camA, a scroll of 0.5 zooms in for its one frame, W flies
				Camera("OrbitToObjectAtDistance(O(camA), 4)");
				Vector3d before = From("camA");
				TestProgram.Lines("mouse 512 384", "press Mouse0", "mouse 532 384", "release Mouse0");
				TestProgram.Frames(60);
				Near(8000, From("camA").magnitude, 0.1);
				Assert.InRange(Vector3.Angle((Vector3)before, (Vector3)From("camA")), 1f, 90f);
				TestProgram.Lines("scroll 0.5");
				TestProgram.Frames(90);
				Near(5000, From("camA").magnitude, 1);

				Camera("SetFreeFly()");
				Vector3d start = main.position;
				TestProgram.Lines("press W");
				TestProgram.Frames(20);
				TestProgram.Lines("release W");
				Assert.InRange(Vector3.Angle(main.rotation * Vector3.forward, (Vector3)(main.position - start)), 0f, 1f);
				Assert.InRange((main.position - start).magnitude, 100, 4000);
			}
		}

		[Fact]
		public void RadialConstraintKeepsTheCameraOutside()
		{
			using (new Scene())
			{
				// flying down at camA with W from 30000 km, with a wall of 20000 km on this side (camB marks the side
				// where the camera may come in to 10000 km)
				main.SetPositionAndOrientation(Get("camA").worldPosition + new Vector3d(0, 30000, 0), Quaternion.Euler(90f, 0f, 0f));
				TestProgram.Frames(1);
				TestProgram.Exec("Application.mainCamera.AddRadialSigmoidConstraint(\"camWall\", Application.GetObjectById(\"camA\"), Application.GetObjectById(\"camB\"), 10000, 20000, 0.5)");
				double nearest = double.MaxValue;
				UnityEngine.Input.SetKey(KeyCode.W, true);
				for (int i = 0; i < 120; i++)
				{
					TestProgram.Frames(1);
					nearest = Math.Min(nearest, From("camA").magnitude);
				}
				Assert.InRange(nearest, 20000, 25000);

				// without it, W goes on in
				TestProgram.Exec("Application.mainCamera.RemoveConstraint(\"camWall\")");
				TestProgram.Frames(60);
				Assert.InRange(From("camA").magnitude, 0, 15000);
			}
		}

		[Fact]
		public void RecordedMotionPlaysBackAndSaves()
		{
			TimeManager clock = TimeManager.Get();
			string folder = TestProgram.NewFolder(out _);
			string workingFolder = System.Environment.CurrentDirectory;
			using (new Scene())
			{
				try
				{
					Camera("OrbitToObjectAtDistance(O(camA), 4)");
					Camera("StartSpinCamera(1)", 1);
					TestProgram.Exec("Application.mainCamera.StartRecordingMotion(false)");
					List<Vector3d> recorded = new List<Vector3d>();
					List<Quaternion> turns = new List<Quaternion>();
					for (int i = 0; i < 60; i++)
					{
						TestProgram.Frames(1);
						recorded.Add(main.position);
						turns.Add(main.rotation);
					}
					TestProgram.Exec("Application.mainCamera.StopRecordingMotion()");
					Camera("SetConstantCamera()");

					// the track camera goes through the recorded poses frame by frame (the timer ends at the last one)
					TestProgram.Exec("Application.mainCamera.PlayBackMotion()");
					for (int i = 0; i < 59; i++)
					{
						TestProgram.Frames(1);
						Assert.IsType<Explorer.Camera.TrackCamera>(main.currentState);
						Near(0, (main.position - recorded[i]).magnitude, 1e-6);
						Near(0, Turn(main.rotation, turns[i]), 0.05);
					}
					TestProgram.Exec("Application.mainCamera.StopMotionPlayBack()");
					TestProgram.Frames(1);
					Assert.False(main.isPlaying);
					Assert.IsType<Explorer.Camera.FlyLookCamera>(main.currentState);

					// the timer and the keyframes, as XML in the working folder
					System.Environment.CurrentDirectory = folder;
					TestProgram.Exec("Application.mainCamera.SaveMotion(\"camMotion\")");
					string xml = File.ReadAllText(Path.Combine(folder, "camMotion.xml"));
					Assert.Matches("<documentTimer id=\"camMotionTimer\" startingTime=\"0\" endingTime=\"1(\\.0*\\d*)?\"", xml);
					Assert.Equal(60, Regex.Matches(xml, "<transform type=\"OneBodyFrame\" body=\"camA\"/>").Count);
					Assert.Contains("<animationTrack id=\"camMotion\" spatialTrack=\"camMotionSpatialTrack\"", xml);

					// a movie: while recording, each frame lasts 1 / the frame rate and is counted
					TestProgram.Exec("CameraManager.StartRecording(10)");
					TestProgram.Frames(3);
					Near(0.1, Common.Time.DeltaTimeManager.dt, 1e-6);
					Assert.Equal(3, CameraManager.Get().recordingFrameCount);
				}
				finally
				{
					TestProgram.Exec("CameraManager.StopRecording()");
					System.Environment.CurrentDirectory = workingFolder;
					clock.timeRate = 1;
					clock.time = Common.Time.TimeUtil.GetNowAsJ2000();
				}
			}
		}

		[Fact]
		public void StateStringRestoresTheView()
		{
			using (new Scene())
			{
				foreach (string view in new string[] { "OrbitToObjectAtDistance(O(camA), 4)", "GoOverShoulderOfObject(O(camA))", "GoToPovOfObject(O(camA), O(camB))" })
				{
					Camera(view, 60);
					string state = main.Encode();
					Type type = main.currentState.GetType();
					Vector3d position = main.position;
					Quaternion rotation = main.rotation;
					main.SetPositionAndOrientation(new Vector3d(5, 5, 5), Quaternion.identity);
					TestProgram.Frames(2);

					TestProgram.Exec("Application.SetApplicationState(\"" + state + "\")");
					TestProgram.Frames(60);
					Assert.IsType(type, main.currentState);
					Near(0, (main.position - position).magnitude, 0.01);
					Near(0, Turn(main.rotation, rotation), 0.05);
				}

				// a state with no encoding of its own (constant) gives back the targets, and the parts after it are read
				TimeManager clock = TimeManager.Get();
				Camera("SetConstantCamera()");
				clock.timeRate = 3;
				string parts = main.Encode() + clock.Encode();
				clock.timeRate = 1;
				Camera("ResetCamera()");
				try
				{
					Assert.DoesNotContain("Error", TestProgram.Exec("Application.SetApplicationState(\"" + parts + "\")"));
					Assert.Same(Get("camA"), main.followTarget);
					Assert.Same(Get("camB"), main.lookTarget);
					Assert.Equal(3, clock.timeRate);
				}
				finally
				{
					clock.timeRate = 1;
					clock.time = Common.Time.TimeUtil.GetNowAsJ2000();
				}
			}
		}

		[Fact]
		public void TransitionRelativeToAnObjectEndsAtTheOffsetAndFollowsIt()
		{
			using (new Scene())
			{
				Vector3d offset = new Vector3d(0, 3000, 4000);
				int frames = 0;
				TestProgram.Exec("Application.mainCamera.TransitionCameraRelativeTo(Application.GetObjectById(\"camA\"), CreateVector3(0, 3000, 4000), "
					+ "CreateQuaternion(0, 0.70710678, 0, 0.70710678), 2)");
				TestProgram.FramesUntil(() => frames++ > 1 && !main.isTransitioning);
				Assert.InRange(frames, 100, 140);
				Near(0, (From("camA") - offset).magnitude, 1e-6);
				Near(0, Turn(main.rotation, Quaternion.Euler(0f, 90f, 0f)), 0.05);
				// it stays at the offset while the object moves
				Get("camA").localPosition += new Vector3d(500, 0, 0);
				TestProgram.Frames(2);
				Near(0, (From("camA") - offset).magnitude, 1e-6);
			}
		}

		[Fact]
		public void ClickOnAnObjectPicksSelectsItAndRunsTheDocumentsScript()
		{
			string url;
			string folder = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(folder, "camClicks.xml"), "<document onObjectLeftClicked='Print(\"clicked \" + clickedObject.id);' " +
				"onBackgroundLeftClicked='Print(\"background\");'/>");
			new DocumentDescription("camClicks", url + "/camClicks.xml", "").Launch();
			TestProgram.FramesUntil(() => Array.Exists(DocumentManager.Get().activeDocuments, d => d.id == "camClicks"));
			Explorer.Document.Document document = DocumentManager.Get().GetDocumentById("camClicks");
			using (new Scene())
			{
				try
				{
					// the planet a little left of the middle of the view
					main.SetPositionAndOrientation(Get("camP").worldPosition + new Vector3d(0, 0, -20000), Quaternion.Euler(0f, 5f, 0f));
					TestProgram.Frames(2);
					Vector3 point = Application.Get().primaryCamera.WorldToViewportPoint(Get("camP").transform.position);
					Vector3 hit;
					SystemObject picked;
					Assert.True(main.ViewportPick(point, out hit, out picked));
					Assert.Same(Get("camP"), picked);
					Assert.False(main.ViewportPick(new Vector3(0.9f, 0.5f, 0f), out hit, out picked));

					// a click there selects it and runs the document's script; one beside it is on the background
					UnityEngine.Input.mousePosition = new Vector3(point.x * Screen.width, point.y * Screen.height, 0f);
					TestProgram.Frames(1);
					UnityEngine.Input.SetMouseButton(0, true);
					Assert.Contains("clicked camP", TestProgram.Output(() => TestProgram.Frames(1)));
					UnityEngine.Input.SetMouseButton(0, false);
					TestProgram.Frames(1);
					Assert.Same(Get("camP"), SelectionManager.Get().selected);
					Assert.Same(Get("camP"), main.objectUnderMouse);

					UnityEngine.Input.mousePosition = new Vector3(0.9f * Screen.width, 0.5f * Screen.height, 0f);
					TestProgram.Frames(1);
					UnityEngine.Input.SetMouseButton(0, true);
					string output = TestProgram.Output(() => TestProgram.Frames(1));
					Assert.Contains("background", output);
					Assert.DoesNotContain("clicked", output);
				}
				finally
				{
					SelectionManager.Get().Select(null);
					document.isDone = true;
					TestProgram.Frames(1);
				}
			}
		}

		[Fact]
		public void InputLinesClickAnObject()
		{
			string url;
			string folder = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(folder, "camLineClick.xml"), "<document onObjectLeftClicked='Print(\"clicked \" + clickedObject.id);'/>");
			new DocumentDescription("camLineClick", url + "/camLineClick.xml", "").Launch();
			TestProgram.FramesUntil(() => Array.Exists(DocumentManager.Get().activeDocuments, d => d.id == "camLineClick"));
			using (new Scene())
			{
				try
				{
					// the planet in the middle of the view
					main.SetPositionAndOrientation(Get("camP").worldPosition + new Vector3d(0, 0, -20000), Quaternion.identity);
					TestProgram.Frames(2);
					Assert.Contains("clicked camP", TestProgram.Output(() => TestProgram.Lines("mouse 512 384", "press Mouse0", "release Mouse0")));
					Assert.Same(Get("camP"), SelectionManager.Get().selected);
				}
				finally
				{
					SelectionManager.Get().Select(null);
					DocumentManager.Get().GetDocumentById("camLineClick").isDone = true;
					TestProgram.Frames(1);
				}
			}
		}

		[Fact]
		public void StereoAndAnaglyphMakeTheRightEyeAndRemoveIt()
		{
			using (new Scene())
			{
				try
				{
					Camera("OrbitToObjectAtDistance(O(camA), 4)");
					foreach (string mode in new string[] { "isUsingStereoscopic", "isUsingAnaglyphic" })
					{
						TestProgram.Exec("Application.mainCamera." + mode + " = true");
						TestProgram.Frames(30);
						Explorer.Camera.Camera right = main.stereoPartner;
						Assert.NotNull(right);
						Assert.False(right.isLeftEye);
						Assert.Contains(right, CameraManager.Get().cameraList);
						// side by side (anaglyph: the same viewport), the eyes apart across the view
						Near(mode == "isUsingAnaglyphic" ? main.normalizedViewport.x : main.normalizedViewport.xMax, right.normalizedViewport.x, 1e-6);
						Vector3d apart = right.transformOrigin - main.transformOrigin;
						Assert.True(apart.magnitude > 0);
						Near(0, Vector3.Angle((Vector3)apart, main.rotation * Vector3.right), 0.05);

						TestProgram.Exec("Application.mainCamera." + mode + " = false");
						TestProgram.Frames(1);
						Assert.Null(main.stereoPartner);
						Assert.DoesNotContain(right, CameraManager.Get().cameraList);
					}
				}
				finally
				{
					main.isUsingAnaglyphic = false;
					main.isUsingStereoscopic = false;
				}
			}
		}
	}
}
