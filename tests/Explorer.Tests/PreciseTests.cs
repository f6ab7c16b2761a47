using System;
using System.Globalization;
using System.IO;
using System.Text;
using Common.Xml;
using Precise;
using Precise.UnityObjectOperators;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// The Precise frame/pose library and its scene (the <precise> part of the scene definition), its blobs,
	// its operators, and src/PoseDB.cs.
	public class PreciseTests
	{
		// A blob file: text lines, the header values, <beginblob>, then the points' doubles.
		public static byte[] Blob(double start, double end, int perPoint, params double[] values)
		{
			// InvariantCulture keeps a decimal point in the header numbers. data_point_count is
			// values.Length / perPoint, so values must hold a whole number of points.
			string header = string.Format(CultureInfo.InvariantCulture, "made by a test\n<begindata>\n'naif_id',-7\n'frame','J2000'\n" +
				"'data_point_count',{0}\n'start_time_j2000',{1}\n'end_time_j2000',{2}\n<beginblob>\n", values.Length / perPoint, start, end);
			MemoryStream stream = new MemoryStream();
			byte[] text = Encoding.ASCII.GetBytes(header);
			stream.Write(text, 0, text.Length);
			// The doubles follow the text directly in the same stream, in BinaryWriter's
			// little-endian layout.
			BinaryWriter writer = new BinaryWriter(stream);
			foreach (double value in values)
			{
				writer.Write(value);
			}
			return stream.ToArray();
		}

		private static void Near(double expected, double actual, double tolerance = 1e-9)
		{
			Assert.True(Math.Abs(expected - actual) <= tolerance, "expected " + expected + " but was " + actual);
		}

		/// <summary>
		/// sqrt(0.5) is both cos and sin of 45 degrees, so (s45, 0, 0, ±s45) is a 90-degree turn
		/// about z.
		/// </summary>
		private static double s45 = Math.Sqrt(0.5);

		[Fact]
		public void FramesAndPosesComposeAtTwoTimes()
		{
			string url;
			string folder = TestProgram.NewFolder(out url);
			// the craft stands at 0 at t=100 and reaches (100, 0, 0) at t=200, at rest at both ends
			File.WriteAllBytes(Path.Combine(folder, "craft.pv"), Blob(100, 200, 7, 100, 0, 0, 0, 0, 0, 0, 200, 100, 0, 0, 0, 0, 0));
			// its frame turns from the identity to 90 degrees about z (scalar first; q2m_rn gives the transposed matrix)
			File.WriteAllBytes(Path.Combine(folder, "craft.q"), Blob(100, 200, 5, 100, 1, 0, 0, 0, 200, s45, 0, 0, -s45));
			TestProgram.Start();
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><precise>" +
				"<uriReplace search=\"test://\" replace=\"" + url + "/\"/>" +
				"<frame s=\"j2000\" r=\"ptTurned\"><matrix3x3 order=\"row\">0,-1,0,1,0,0,0,0,1</matrix3x3></frame>" +
				"<pose x=\"ptBase\" s=\"j2000\" y=\"ssb\"><vector3>10,0,0</vector3></pose>" +
				"<pose x=\"ptArm\" s=\"ptTurned\" y=\"ssb\"><vector3>1,0,0</vector3></pose>" +
				"<pose x=\"ptCraft\" s=\"j2000\" y=\"ssb\"><animBlob dataPointType=\"positionvelocity\" uri=\"test://craft.pv\" prepareImmediately=\"true\"/></pose>" +
				"<frame s=\"j2000\" r=\"ptCraftFrame\"><animBlob dataPointType=\"quaternion\" uri=\"test://craft.q\" prepareImmediately=\"true\"/></frame>" +
				"</precise></scene>", url + "/scene.xml", false));
			Precise.PoseDB poses = Precise.PoseDB.Get();

			// constant nodes: the arm's (1, 0, 0) in the turned frame is (0, 1, 0) in j2000
			Ranger.Vector3 arm = (Ranger.Vector3)poses.GetChangeTransform("j2000", "ptBase", "j2000", "ptArm").GetColumn(3);
			// The arm's origin (0, 1, 0) less the base (10, 0, 0) gives (-10, 1, 0).
			Near(-10, arm.x); Near(1, arm.y); Near(0, arm.z);

			// Even blobs prepared at once arrive over several frames, so wait until both the pose
			// and the frame are in.
			TestProgram.FramesUntil(() => poses.Get("ptCraft").x != 0 && FrameDB.Get().Has("ptCraftFrame"));
			AnimationTests.AtTime(125, () =>
			{
				// Hermite between the points: 100 * (3 s^2 - 2 s^3) at s = 1/4; the frame is the identity's way to 22.5 degrees
				Ranger.Matrix4x4 m = poses.GetChangeTransform("ptCraftFrame", "ptCraft", "j2000", "ptBase");
				// At t = 125 the craft is at 15.625, so the base is 10 - 15.625 = -5.625 along x
				// from it, then turned 22.5 degrees into the craft's frame.
				double a = Math.PI / 8, x = 10 - 15.625;
				Near(Math.Cos(a), m[0], 1e-12); Near(Math.Sin(a), m[1], 1e-12); Near(-Math.Sin(a), m[4], 1e-12);
				Near(Math.Cos(a) * x, m[3], 1e-9); Near(-Math.Sin(a) * x, m[7], 1e-9); Near(0, m[11]);
			});
			AnimationTests.AtTime(200, () =>
			{
				Ranger.Matrix4x4 m = poses.GetChangeTransform("ptCraftFrame", "ptCraft", "ptTurned", "ptArm");
				// both frames turned 90 degrees: the change is the identity; the arm's tip (0, 1, 0) seen from (100, 0, 0)
				Near(1, m[0], 1e-12); Near(0, m[1], 1e-12); Near(1, m[5], 1e-12);
				Near(1, m[3], 1e-9); Near(100, m[7], 1e-9);
			});
		}

		[Fact]
		public void ALazyBlobIsFetchedWhenEvaluatedAndGivesTheMslVelocity()
		{
			string url;
			string folder = TestProgram.NewFolder(out url);
			// the descent stage moves at (6, 8, 0) m/s, from 0 at t=0 to (600, 800, 0) at t=100
			File.WriteAllBytes(Path.Combine(folder, "stage.pv"), Blob(0, 100, 7, 0, 0, 0, 0, 6, 8, 0, 100, 600, 800, 0, 6, 8, 0));
			TestProgram.Start();
			// Without prepareImmediately, the blob is fetched only once something evaluates the
			// pose.
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><precise><uriReplace search=\"test://\" replace=\"" + url + "/\"/>" +
				"<pose x=\"mars,descentstage_origin\" s=\"j2000\" y=\"ssb\"><animBlob dataPointType=\"positionvelocity\" uri=\"test://stage.pv\"/></pose>" +
				"</precise></scene>", url + "/scene.xml", false));
			ExplorerApplication precise = Application.Get().preciseApplication;
			// mslVelocity stays 0 until the blob arrives.
			TestProgram.FramesUntil(() => precise.mslVelocity != 0);
			AnimationTests.AtTime(100, () =>
			{
				// |(6, 8, 0)| = 10.
				Near(10, precise.mslVelocity);
				Ranger.Vector3 stage = Precise.PoseDB.Get().Get("mars,descentstage_origin");
				Near(600, stage.x); Near(800, stage.y); Near(0, stage.z);
			});
		}

		[Fact]
		public void BlobsGiveStoredValuesAtSamplesAndInterpolateBetween()
		{
			// Three points: at t = 0, (0, 0, 0) moving +x at 1; at t = 10, (10, 0, 0) moving +y at
			// 1; at t = 20, (10, 10, 0) moving +y at 1.
			Precise.Animation.PositionVelocityAnimationBlob pv = new Precise.Animation.PositionVelocityAnimationBlob(new MemoryStream(
				Blob(0, 20, 7, 0, 0, 0, 0, 1, 0, 0, 10, 10, 0, 0, 1, 0, 0, 20, 10, 10, 0, 0, 1, 0)));
			Assert.Equal(-7, pv.naifId);
			Assert.Equal(3, pv.dataPointCount);
			Assert.Equal(10, pv.GetPosition(10).x);
			Assert.Equal(10, pv.GetPosition(20).y);
			// Past the last sample, the position holds the last value.
			Assert.Equal(10, pv.GetPosition(99).y);
			// 0..10 at speed 1 is a straight line; 10..20 bends from x to y: h00 p0 + h10 v0 dt + h01 p1 + h11 v1 dt at 1/2
			Near(5, pv.GetPosition(5).x);
			// At s = 1/2, h00 = h01 = 1/2, h10 = 1/8 and h11 = -1/8: x = 5 + 1.25 + 5 = 11.25 and
			// y = 5 - 1.25 = 3.75.
			Near(0.5 * 10 + 0.125 * 10 + 0.5 * 10, pv.GetPosition(15).x);
			Near(0.5 * 10 - 0.125 * 10, pv.GetPosition(15).y);
			// The velocity here is the mean of the two stored velocities: (1 + 0)/2 in x and (0 +
			// 1)/2 in y.
			Near(0.5, pv.GetVelocity(15).x);
			Near(0.5, pv.GetVelocity(15).y);

			Precise.Animation.QuaternionAnimationBlob q = new Precise.Animation.QuaternionAnimationBlob(new MemoryStream(
				Blob(0, 20, 5, 0, 1, 0, 0, 0, 10, s45, 0, 0, -s45, 20, 0, 0, 0, 1)));
			Ranger.Matrix3x3 m = q.GetRotationMatrix(10);
			Near(0, m.GetColumn(0).x, 1e-12); Near(1, m.GetColumn(0).y, 1e-12);
			// slerp: a third of the way from 90 to 180 degrees about z is 120 degrees
			m = q.GetRotationMatrix(10 + 10.0 / 3);
			Near(Math.Cos(Math.PI * 2 / 3), m.GetColumn(0).x, 1e-12); Near(Math.Sin(Math.PI * 2 / 3), m.GetColumn(0).y, 1e-12);
			// Past the end the last quaternion holds; 180 degrees about z sends x to -x and keeps
			// z.
			Near(1, q.GetRotationMatrix(30).GetColumn(2).z, 1e-12);
			Near(-1, q.GetRotationMatrix(30).GetColumn(0).x, 1e-12);
		}

		[Fact]
		public void ExplorerObjectsAndThePreciseSceneShareFramesAndPoses()
		{
			AnimationTests.Load("<object id=\"xpShip\" position=\"1,2,3\"><constantOrientation eulerAngles=\"0,90,0\"/></object>" +
				"<object id=\"xpShadow\" neverSuppress=\"true\"><poseDBPosition r=\"j2000\" x=\"ssb\" unityObjectName=\"xpMarker\"/></object>" +
				"<precise><explorerPose x=\"xpShipPose\" s=\"j2000\" y=\"ssb\" systemObjectId=\"xpShip\"/>" +
				"<explorerFrame s=\"j2000\" r=\"xpShipFrame\" systemObjectId=\"xpShip\"/>" +
				"<unityObject name=\"xpMarker\" frame=\"xpShipFrame\" pose=\"xpShipPose\"/></precise>");
			TestProgram.Frames(2);
			// Explorer's (x, y, z) km is precise (-y, z, -x) m; the ship looks along Explorer's x, precise -z
			Ranger.Vector3 pose = Precise.PoseDB.Get().Get("xpShipPose");
			// (1, 2, 3) km becomes (-2000, 3000, -1000) m.
			Near(-2000, pose.x); Near(3000, pose.y); Near(-1000, pose.z);
			Ranger.Vector3 forward = FrameDB.Get().Get("xpShipFrame").GetColumn(0);
			Near(0, forward.x, 1e-6); Near(0, forward.y, 1e-6); Near(-1, forward.z, 1e-6);
			// and back: the shadow is placed at the marker's pose
			Vector3d shadow = Application.Get().GetObjectById("xpShadow").localPosition;
			Near(1, shadow.x); Near(2, shadow.y); Near(3, shadow.z);
			Application.Get().GetObjectById("xpShip").Dispose();
			Application.Get().GetObjectById("xpShadow").Dispose();
		}

		[Fact]
		public void ScriptsReadTheRoversPlaceFromThePreciseScene()
		{
			// the rover 1 km from the planet's centre, which stands for "mars" in its frame "iau_mars"
			AnimationTests.Load("<object id=\"psPlanet\"/><object id=\"psRover\" position=\"1,0,0\"/>" +
				"<precise><explorerPose x=\"mars\" s=\"j2000\" y=\"ssb\" systemObjectId=\"psPlanet\"/>" +
				"<explorerFrame s=\"j2000\" r=\"iau_mars\" systemObjectId=\"psPlanet\"/>" +
				"<explorerPose x=\"psRoverPose\" s=\"j2000\" y=\"ssb\" systemObjectId=\"psRover\"/>" +
				"<unityObject name=\"rover\" frame=\"j2000\" pose=\"psRoverPose\"/></precise>");
			try
			{
				TestProgram.Frames(2);
				// the altitude is the distance from the centre less the length of a fixed point near the landing site
				string output = TestProgram.Exec("Print(Application.preciseApplication.mslAltitude); Print(Application.preciseApplication.world.GetObjectByName(\"rover\").isEnabled)");
				// The printed values arrive on the second and third lines of the output.
				string[] lines = output.Split('\n');
				// The rover is 1 km, that is 1000 m, from the centre.
				Near(1000 - new Ranger.Vector3(-2488592.94375696, 2287501.90768004, -271645.948788953).magnitude, double.Parse(lines[1], CultureInfo.InvariantCulture), 1e-6);
				Assert.Equal("True", lines[2]);
			}
			finally
			{
				// The rover's unity object is also removed from the shared world, not only the two
				// explorer objects.
				World world = Application.Get().preciseApplication.world;
				world.RemoveObject(world.GetObjectByName("rover"));
				Application.Get().GetObjectById("psPlanet").Dispose();
				Application.Get().GetObjectById("psRover").Dispose();
			}
		}

		// A pose 'km' kilometres ahead of the main camera, in precise metres.
		private static void PoseAheadOfCamera(string pose, double km)
		{
			Explorer.Camera.Camera camera = Application.Get().mainCamera;
			// A point km kilometres along the camera's view direction, in Explorer km, converted
			// to precise metres for the pose database.
			Vector3d ahead = camera.position + (Vector3d)(camera.transform.rotation * UnityEngine.Vector3.forward) * km;
			Precise.PoseDB.Get().Set(pose, "j2000", "ssb", ExplorerApplication.ExplorerPositionToPrecisePosition(ahead));
		}

		[Fact]
		public void UnityObjectsArePlacedAndOperatedEachFrame()
		{
			TestProgram.Start();
			// a camera standing still, so that poses set ahead of it stay ahead of it through the frame
			Explorer.Camera.Camera camera = Application.Get().mainCamera;
			camera.SetPositionAndOrientation(camera.position, camera.rotation);
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><precise>" +
				"<unityObject name=\"ptProbe\" frame=\"ptProbeFrame\" pose=\"ptNear\">" +
				"<loadPostProcess><addUnitCube/><invertMeshNormals/><addMeshRenderer/></loadPostProcess>" +
				"<transformPreProcess><bifurcatedFramePoseDefinition bifurcationTime=\"1000\" frameA=\"ptProbeFrame\" poseA=\"ptNear\"" +
				" frameB=\"ptProbeFrame\" poseB=\"ptFar\"/></transformPreProcess>" +
				"<transformPostProcess><cameraDistanceDependentVisibility distance=\"5000\"/></transformPostProcess>" +
				"</unityObject><unityObject name=\"ptChained\" pose=\"ptNear,ptStep\"/></precise></scene>", "file:///precise.xml", false));
			UnityObject probe = Application.Get().preciseApplication.world.GetObjectByName("ptProbe");
			UnityObject chained = Application.Get().preciseApplication.world.GetObjectByName("ptChained");

			// load time: a unit cube, its normals turned inward, a white mesh renderer
			Mesh cube = probe.gameObject.GetComponent<MeshFilter>().mesh;
			// Four vertices per face, so each face carries its own normals.
			Assert.Equal(24, cube.vertices.Length);
			Assert.Equal(new UnityEngine.Vector3(-0.5f, 0.5f, 0.5f), cube.vertices[0]);
			// Vertex 0 is on the -x face, at x = -0.5; after inverting, its normal points +x, into
			// the cube.
			Assert.Equal(UnityEngine.Vector3.right, cube.normals[0]);
			Assert.Equal(Color.white, probe.gameObject.renderer.material.color);

			// each frame: in the camera's axes (x ahead) at its frame and pose; before 1000 s near, after it far and hidden
			AnimationTests.AtTime(999, () =>
			{
				// The probe's frame is set to the camera's rotation, so the probe sits unturned in
				// the camera's axes.
				FrameDB.Get().Set("j2000", "ptProbeFrame", ExplorerApplication.UnityQuaternionToRotationMatrix(Application.Get().mainCamera.transform.rotation));
				PoseAheadOfCamera("ptNear", 2);
				PoseAheadOfCamera("ptFar", 10);
				TestProgram.Frames(1);
				// Before bifurcationTime the A pose is used; at exactly 1000 it is already B.
				Assert.Equal("ptNear", probe.poseName);
				Assert.True((probe.gameObject.transform.localPosition - new UnityEngine.Vector3(2000, 0, 0)).magnitude < 0.01f);
				UnityEngine.Quaternion turn = probe.gameObject.transform.localRotation;
				Assert.True((turn * UnityEngine.Vector3.right - UnityEngine.Vector3.right).magnitude + (turn * UnityEngine.Vector3.up - UnityEngine.Vector3.up).magnitude < 1e-3f);
				// 2 km is within the 5000 m visibility distance; at 10 km the probe is hidden.
				Assert.True(probe.gameObject.activeInHierarchy);
				// a pose chain in the default frame j2000: at the pose it is chained to (ptStep is not set)
				Assert.True((chained.gameObject.transform.localPosition - new UnityEngine.Vector3(2000, 0, 0)).magnitude < 0.01f);
			});
			AnimationTests.AtTime(1000, () =>
			{
				Assert.Equal("ptFar", probe.poseName);
				Assert.True((probe.gameObject.transform.localPosition - new UnityEngine.Vector3(10000, 0, 0)).magnitude < 0.01f);
				Assert.False(probe.gameObject.activeInHierarchy);
			});
		}

		[Fact]
		public void MarkerAndBackShellOperatorsWorkOnTheirChildren()
		{
			TestProgram.Start();
			GameObject model = new GameObject("ptModel");
			GameObject marker = new GameObject("physicalmarker");
			GameObject hull = new GameObject("back_shell");
			marker.transform.parent = model.transform;
			hull.transform.parent = model.transform;
			// a marker with its corner at (1, 1, 1) and edges 4, 2 and 1 long along x, y and z: scale 1/4, exponent 0
			UnityEngine.Vector3 corner = UnityEngine.Vector3.one;
			// The x edge of 4 sets the scale to 1/4.
			marker.AddComponent<MeshFilter>().mesh.vertices = new UnityEngine.Vector3[] { corner, corner + new UnityEngine.Vector3(4, 0, 0),
				corner + new UnityEngine.Vector3(0, 2, 0), corner + new UnityEngine.Vector3(0, 0, 1) };
			Mesh hullMesh = hull.AddComponent<MeshFilter>().mesh;
			hullMesh.vertices = new UnityEngine.Vector3[] { new UnityEngine.Vector3(5, 3, 1) };
			hullMesh.normals = new UnityEngine.Vector3[] { UnityEngine.Vector3.up };
			hull.AddComponent<MeshRenderer>().material.SetColor("_SpecColor", new Color(0.8f, 0.6f, 0.4f, 1f));

			UnityObject unityObject = new UnityObject(model);
			unityObject.ParseUpdate(XmlParser.Parse("<unityObject><loadPostProcess><decodePhysicalMarker/></loadPostProcess>" +
				"<transformPostProcess><mslBackShellBehavior fadeInTime=\"1000\" burnInLength=\"100\"/></transformPostProcess></unityObject>",
				"file:///marker.xml", false).GetFirstElem("unityObject"));
			unityObject.LoadPostProcess();
			// the other meshes in the marker's axes and scale: (5, 3, 1) / 4 - (1, 1, 1) / 4
			Assert.Equal(new UnityEngine.Vector3(1f, 0.5f, 0f), hull.GetComponent<MeshFilter>().mesh.vertices[0]);

			World world = Application.Get().preciseApplication.world;
			world.AddObject(unityObject);
			try
			{
				Material shell = hull.GetComponent<MeshRenderer>().materials[0];
				// The colour keeps its full value before 1000. At 1050, halfway to 1100, each
				// channel is halved, and from 1100 it is clear.
				AnimationTests.AtTime(900, () => Assert.Equal(new Color(0.8f, 0.6f, 0.4f, 1f), shell.GetColor("_SpecColor")));
				AnimationTests.AtTime(1050, () => Assert.Equal(new Color(0.4f, 0.3f, 0.2f, 0.5f), shell.GetColor("_SpecColor")));
				AnimationTests.AtTime(1100, () => Assert.Equal(Color.clear, shell.GetColor("_SpecColor")));
			}
			finally
			{
				world.RemoveObject(unityObject);
			}
		}

		[Fact]
		public void PoseDBSelfTestPrintsSuccess()
		{
			// Output captures what the self-test prints.
			Assert.Equal("Success.\n", TestProgram.Output(() => global::PoseDB.posedb.Main()));
		}
	}
}
