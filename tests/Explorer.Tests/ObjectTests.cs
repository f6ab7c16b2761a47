using System;
using System.IO;
using System.Reflection;
using Common.Xml;
using Explorer.Document;
using Explorer.Objects;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// Scene objects loaded from the scene definition, their hierarchy, components and per-camera values.
	public class ObjectTests
	{
		// Loads <scene> elements as the program loads its scene definition; returns what the console wrote.
		public static string Load(string scene)
		{
			TestProgram.Start();
			return TestProgram.Output(() => Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene>" + scene + "</scene>", "test://scene.xml", false)));
		}

		public static SystemObject Get(string id)
		{
			return Application.Get().GetObjectById(id);
		}

		// The main camera at a place, looking along +z.
		public static Explorer.Camera.Camera Look(Vector3d position, int frames = 3)
		{
			TestProgram.Start();
			Explorer.Camera.Camera camera = Application.Get().mainCamera;
			camera.SetPositionAndOrientation(position, Quaternion.identity);
			TestProgram.Frames(frames);
			return camera;
		}

		public static void Dispose(params string[] ids)
		{
			foreach (string id in ids)
			{
				if (Get(id) != null)
				{
					Get(id).Dispose();
				}
			}
		}

		[Fact]
		public void SceneLoadsNestedObjectsWithTheirPositions()
		{
			Load("<object id='objA' displayName='A' position='1000, 0, 0'><object id='objB' position='0, 200, 0'>"
				+ "<object id='objC' position='0, 0, 30'/></object></object>");
			try
			{
				SystemObject a = Get("objA"), b = Get("objB"), c = Get("objC");
				Assert.Same(Application.Get().root, a.parent);
				Assert.Same(a, b.parent);
				Assert.Same(b, c.parent);
				Assert.Equal(new[] { c }, b.children);
				Assert.Equal("A", a.displayName);
				Assert.Equal("objC", c.displayName);
				Assert.Equal(new Vector3d(1000, 200, 30), c.worldPosition);
				Assert.Contains("objB\n", TestProgram.Exec("Print(Application.GetObjectById(\"objC\").parent.id)"));
			}
			finally
			{
				Dispose("objA");
			}
		}

		[Fact]
		public void ReparentingMovesAndDisposingUnregisters()
		{
			Load("<object id='rpA' position='10, 0, 0'><object id='rpB' position='0, 5, 0'/></object>"
				+ "<object id='rpD' position='-500, 0, 0'/><object id='rpE' parent='rpD' position='0, 0, 1'/>");
			try
			{
				Assert.Same(Get("rpD"), Get("rpE").parent);
				TestProgram.Exec("Application.GetObjectById(\"rpB\").parent = Application.GetObjectById(\"rpD\");");
				Assert.Equal(new Vector3d(-500, 5, 0), Get("rpB").worldPosition);
				Assert.Empty(Get("rpA").children);

				Get("rpA").Dispose();
				Assert.Null(Get("rpA"));
				Assert.NotNull(Get("rpB"));
				SystemObject d = Get("rpD");
				d.Dispose();
				Assert.Null(Get("rpB"));
				Assert.Null(Get("rpE"));
				Assert.True(d.isDisposed);
				Assert.DoesNotContain(d, Application.Get().root.children);
			}
			finally
			{
				Dispose("rpA", "rpD");
			}
		}

		// The object's components (it lists them to no caller).
		public static Explorer.Objects.Component[] Components(SystemObject systemObject)
		{
			FieldInfo field = typeof(SystemObject).GetField("_components", BindingFlags.NonPublic | BindingFlags.Instance);
			return (Explorer.Objects.Component[])field.GetValue(systemObject);
		}

		[Fact]
		public void EachComponentTagMakesItsComponent()
		{
			string output = Load("<object id='cmpT'/><object id='cmpP'><object id='cmpO' position='100, 0, 0'>"
				+ "<spheroidBody/><atmosphere/><prefabBody resource='Prefabs/x'/><star/><farStarLikeSpot/><ring/>"
				+ "<radialGrid step='10'/><orbitLine/><trail/><localFrameTrail/><cometTail/><connectingMesh target='cmpT'/>"
				+ "<radialGrid circularSegments='4'/><label/><bogus/><constantPosition position='1, 2, 3'/></object></object>");
			try
			{
				Assert.Contains("Unknown element <bogus> in object cmpO", output);
				Assert.Contains("Failed to load <radialGrid> in object cmpO: Invalid parameter", output);
				Type[] types = Array.ConvertAll(Components(Get("cmpO")), component => component.GetType());
				foreach (Type type in new[] { typeof(SpheroidBody), typeof(Atmosphere), typeof(PrefabBody), typeof(Star),
					typeof(FarStarLikeSpot), typeof(Ring), typeof(RadialGrid), typeof(OrbitLine), typeof(Trail), typeof(LocalFrameTrail),
					typeof(CometTail), typeof(ConnectingMesh), typeof(SystemObjectLabel), typeof(PlacemarkContainer) })
				{
					Assert.Contains(type, types);
				}
				Assert.IsType<Explorer.Animation.ConstantPosition>(Get("cmpO").positionAnimationSource);
				TestProgram.Frames(2);
				Assert.Equal(new Vector3d(1, 2, 3), Get("cmpO").localPosition);
				Assert.True(Get("cmpO").isAStar);
			}
			finally
			{
				Dispose("cmpT", "cmpP");
			}
		}

		[Fact]
		public void NearObjectsInFrontAreVisibleAndLarger()
		{
			Vector3d eye = new Vector3d(5e9, 0, 0);
			Load("<object id='pcNear' objectRadius='10' position='5e9, 0, 1000'/><object id='pcFar' objectRadius='10' position='5e9, 0, 100000'/>"
				+ "<object id='pcBehind' objectRadius='10' position='5e9, 0, -1000'/>");
			try
			{
				Explorer.Camera.Camera camera = Look(eye);
				SystemObject near = Get("pcNear"), far = Get("pcFar"), behind = Get("pcBehind");
				Assert.True(near.isVisible[camera]);
				Assert.True(far.isVisible[camera]);
				Assert.False(behind.isVisible[camera]);
				Assert.True(near.objectScreenSize[camera] > 50 * far.objectScreenSize[camera]);
				Assert.Equal(1000.0, near.realDistance[camera], 3);
				Assert.Equal(0.5f, near.normalizedScreenCoordinates[camera].x, 3);
				Assert.Contains(near, Array.ConvertAll(camera.visibleList, w => (SystemObject)w));
			}
			finally
			{
				Dispose("pcNear", "pcFar", "pcBehind");
			}
		}

		[Fact]
		public void DocumentObjectElementInjectsAndReplacesObjects()
		{
			Load("<object id='docHost' position='7, 0, 0'/>");
			string url;
			string path = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(path, "inject.xml"), "<document><object id='docNew' parent='docHost' position='0, 3, 0'>"
				+ "<object id='docKid'/></object></document>");
			File.WriteAllText(Path.Combine(path, "replace.xml"), "<document><object id='docNew' replace='true' displayName='New'/></document>");
			try
			{
				new DocumentDescription("objInject", url + "/inject.xml", "").Launch();
				TestProgram.FramesUntil(() => Get("docNew") != null);
				SystemObject injected = Get("docNew");
				Assert.Same(Get("docHost"), injected.parent);
				Assert.Equal(new Vector3d(7, 3, 0), injected.worldPosition);

				new DocumentDescription("objReplace", url + "/replace.xml", "").Launch();
				TestProgram.FramesUntil(() => Get("docNew") != injected);
				Assert.True(injected.isDisposed);
				Assert.Equal("New", Get("docNew").displayName);
				Assert.Same(Get("docHost"), Get("docNew").parent);
				Assert.Same(Get("docNew"), Get("docKid").parent);
			}
			finally
			{
				Dispose("docHost");
			}
		}
	}
}
