using System;
using System.IO;
using System.IO.Compression;
using Common.Xml;
using CubeSphere;
using Explorer.Objects;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// Bodies from scene definitions (cube-sphere planets, terrain, proxies, sprites, prefabs, atmosphere)
	// and datasets from documents, with PNG textures made here.
	public class BodyTests
	{
		// Loads <scene> objects from the text (with $F the test folder's URL); on Dispose the objects and the cube map
		// bt_map go and the main camera returns to where it was.
		private class TestScene : IDisposable
		{
			public string dir, url;
			private string[] ids;
			private Vector3d cameraPosition;
			private Quaternion cameraRotation;

			public TestScene(params string[] ids)
			{
				TestProgram.Start();
				cameraPosition = Application.Get().mainCamera.position;
				cameraRotation = Application.Get().mainCamera.rotation;
				dir = TestProgram.NewFolder(out url);
				this.ids = ids;
			}

			public void Load(string scene)
			{
				Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene>" + scene.Replace("$F", url) + "</scene>", url + "/scene.xml", false));
			}

			public void Dispose()
			{
				foreach (string id in ids)
				{
					Application.Get().GetObjectById(id).Dispose();
				}
				Application.Get().cubemapLibrary.Remove("bt_map");
				Look(cameraPosition, cameraRotation);
			}

			// An RGBA PNG whose pixel (x, y) (y up, as Unity's) is colour(x, y).
			public void Png(string name, int width, int height, Func<int, int, byte[]> colour)
			{
				MemoryStream raw = new MemoryStream();
				using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				{
					for (int y = height - 1; y >= 0; y--)
					{
						z.WriteByte(0);
						for (int x = 0; x < width; x++)
						{
							z.Write(colour(x, y));
						}
					}
				}
				MemoryStream png = new MemoryStream();
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
				Chunk(png, "IHDR", Be(width), Be(height), new byte[] { 8, 6, 0, 0, 0 });
				Chunk(png, "IDAT", raw.ToArray());
				Chunk(png, "IEND");
				File.WriteAllBytes(Path.Combine(dir, name), png.ToArray());
			}

			private static byte[] Be(int v)
			{
				return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
			}

			private static void Chunk(Stream s, string type, params byte[][] parts)
			{
				MemoryStream body = new MemoryStream();
				body.Write(System.Text.Encoding.ASCII.GetBytes(type));
				foreach (byte[] part in parts)
				{
					body.Write(part);
				}
				byte[] b = body.ToArray();
				uint crc = 0xFFFFFFFF;
				foreach (byte x in b)
				{
					crc ^= x;
					for (int k = 0; k < 8; k++)
					{
						crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
					}
				}
				s.Write(Be(b.Length - 4));
				s.Write(b);
				s.Write(Be((int)~crc));
			}
		}

		private static SystemObject Get(string id)
		{
			return Application.Get().GetObjectById(id);
		}

		// Places the main camera and runs frames so that every object takes the new view.
		private static void Look(Vector3d position, Quaternion rotation)
		{
			Application.Get().mainCamera.SetPositionAndOrientation(position, rotation);
			TestProgram.Frames(3);
		}

		private static void LookAt(Vector3d position, Vector3d target)
		{
			Look(position, Quaternion.LookRotation((Vector3)(target - position)));
		}

		private static byte[] Grey(int v)
		{
			return new byte[] { (byte)v, (byte)v, (byte)v, 255 };
		}

		[Fact]
		public void SpheroidBodyIsItsEllipsoidTexturedFromItsCubeMap()
		{
			using (TestScene s = new TestScene("bt_planet", "bt_bare"))
			{
				for (int f = 0; f < 6; f++)
				{
					s.Png("face_" + f + ".png", 2, 2, (x, y) => Grey(40 * f));
				}
				s.Load(@"<cubemap id='bt_map'><textureSet baseUrl='$F/face'/></cubemap>
				<object id='bt_planet' objectRadius='1000' position='2e8,0,0'><spheroidBody segments='4' equatorialRadius='1000'
					polarRadius='900' downloadImmediately='true'><textureSet baseUrl='$F/face'/></spheroidBody></object>
				<object id='bt_shared' objectRadius='10' position='2e8,0,5000'><spheroidBody cubemap='bt_map' downloadImmediately='true'/></object>
				<object id='bt_bare' objectRadius='10' position='2e8,0,-5000'><spheroidBody segments='2' downloadImmediately='true'>
					<textureSet baseUrl='$F/none'/></spheroidBody></object>");
				SpheroidBody planet = Get("bt_planet").GetRealSpheroidBody(), shared = Get("bt_shared").GetRealSpheroidBody(), bare = Get("bt_bare").GetRealSpheroidBody();
				TestProgram.FramesUntil(() => planet.objectSet.meshRenderers[5].sharedMaterial.mainTexture != null
					&& shared.objectSet.meshRenderers[5].sharedMaterial.mainTexture != null && bare.isDownloadDone);

				Vector3 scale = planet.rootGameObject.transform.localScale * 1000f;
				for (int f = 0; f < 6; f++)
				{
					Assert.Equal(25, planet.objectSet.meshFilters[f].mesh.vertices.Length);
					foreach (Vector3 v in planet.objectSet.meshFilters[f].mesh.vertices)
					{
						Vector3 p = Vector3.Scale(v, scale);
						Assert.Equal(1.0, p.x * p.x / 1e6 + p.y * p.y / 81e4 + p.z * p.z / 1e6, 4);
					}
					Texture2D texture = (Texture2D)planet.objectSet.meshRenderers[f].sharedMaterial.mainTexture;
					Assert.Equal(40 * f, Mathf.RoundToInt(texture.GetPixel(1, 1).r * 255));
					Assert.NotNull(shared.objectSet.meshRenderers[f].sharedMaterial.mainTexture);
				}
				Assert.True(planet.activeCubeMap.isReady);
				Assert.True(bare.isDownloadDone);
				Assert.False(bare.activeCubeMap.isReady);
				Assert.True(bare.isVisible);

				// rendering switched off for some frames (as by a layer filter), then on: seen again
				Get("bt_bare").DisableComponentRender();
				TestProgram.Frames(3);
				Get("bt_bare").EnableComponentRender();
				TestProgram.Frames(2);
				Assert.True(bare.isVisible);
				// a body gone does not take the library's cube map with it
				Get("bt_shared").Dispose();
				Assert.False(Application.Get().cubemapLibrary["bt_map"].isDisposed);
			}
		}

		[Fact]
		public void ProgressiveCubeMapLoadsItsLevels()
		{
			int maxSize = ProgressiveTextureSet.maxSize;
			ProgressiveTextureSet.maxSize = 256;
			try
			{
				using (TestScene s = new TestScene("bt_progressive"))
				{
					// as the README says: <baseUrl>/<size>_<face>.png, a grey of size / 2 + face
					Directory.CreateDirectory(Path.Combine(s.dir, "prog"));
					foreach (int size in new[] { 128, 256 })
					{
						for (int f = 0; f < 6; f++)
						{
							s.Png("prog/" + size + "_" + f + ".png", 2, 2, (x, y) => Grey(size / 2 + f));
						}
					}
					s.Load(@"<object id='bt_progressive' objectRadius='10' position='2e8,0,-9000'><spheroidBody segments='2' downloadImmediately='true'>
						<textureSet source='progressive' baseUrl='$F/prog'/></spheroidBody></object>");
					SpheroidBody body = Get("bt_progressive").GetRealSpheroidBody();
					TestProgram.FramesUntil(() => body.isDownloadDone);
					TestProgram.Frames(1);
					for (int f = 0; f < 6; f++)
					{
						Assert.Equal(128 + f, Mathf.RoundToInt(((Texture2D)body.objectSet.meshRenderers[f].sharedMaterial.mainTexture).GetPixel(0, 0).r * 255));
					}
				}
			}
			finally
			{
				ProgressiveTextureSet.maxSize = maxSize;
			}
		}

		[Fact]
		public void IrregularBodyTakesItsHeightMapWithClosedSeams()
		{
			using (TestScene s = new TestScene("bt_rock"))
			{
				int[] heights = { 0, 255, 51, 102, 153, 204 };
				for (int f = 0; f < 6; f++)
				{
					s.Png("h_" + f + ".png", 2, 2, (x, y) => Grey(heights[f]));
				}
				s.Load(@"<object id='bt_rock' objectRadius='100' position='2e8,1e5,0'><irregularBody segments='4' minRadius='90'
					maxRadius='110'><heightMap baseUrl='$F/h'/></irregularBody></object>");
				// the meshes the body draws (reading MeshFilter.mesh would give a copy, as in Unity)
				MeshSet meshSet = (MeshSet)typeof(SpheroidBody).GetField("_meshSet", System.Reflection.BindingFlags.NonPublic
					| System.Reflection.BindingFlags.Instance).GetValue(Get("bt_rock").GetRealSpheroidBody());
				LookAt(Get("bt_rock").worldPosition + new Vector3d(0, 0, -1000), Get("bt_rock").worldPosition);
				TestProgram.FramesUntil(() => meshSet.meshes[0].vertices[12].magnitude < 0.95f);

				System.Collections.Generic.Dictionary<Vector3, Vector3> seams = new System.Collections.Generic.Dictionary<Vector3, Vector3>();
				for (int f = 0; f < 6; f++)
				{
					Vector3[] vertices = meshSet.meshes[f].vertices;
					Assert.Equal(0.9f + 0.2f * heights[f] / 255f, vertices[12].magnitude, 4);
					foreach (Vector3 v in vertices)
					{
						Vector3 direction = v.normalized;
						Vector3 key = new Vector3(Mathf.Round(direction.x * 1e4f), Mathf.Round(direction.y * 1e4f), Mathf.Round(direction.z * 1e4f));
						if (seams.ContainsKey(key))
						{
							Assert.True((seams[key] - v).magnitude < 1e-5f);
						}
						seams[key] = v;
					}
				}
				Assert.Equal(6 * 25 - 12 * 3 - 8 * 2, seams.Count);
			}
		}

		private static void AssertNear(Vector3d expected, Vector3d actual)
		{
			Assert.True((expected - actual).magnitude < 1e-6, expected + " != " + actual);
		}

		[Fact]
		public void LatLonAltMapsToTheSurfaceAndTheMousePicksIt()
		{
			using (TestScene s = new TestScene("bt_globe"))
			{
				s.Load(@"<object id='bt_globe' objectRadius='1000' position='2e8,2e5,0'><spheroidBody segments='4' equatorialRadius='1000'
					polarRadius='900'/></object>");
				SystemObject globe = Get("bt_globe");
				SpheroidBody body = globe.GetRealSpheroidBody();
				Common.Geometry.ReferenceEllipsoid ellipsoid = body.referenceEllipsoid;
				AssertNear(new Vector3d(0, 0, 1000), ellipsoid.CentricLatLonAltToCentricVector(new Vector3d(0, 0, 0)));
				AssertNear(new Vector3d(-1010, 0, 0), ellipsoid.CentricLatLonAltToCentricVector(new Vector3d(0, Math.PI / 2, 10)));
				AssertNear(new Vector3d(0, 900, 0), ellipsoid.CentricLatLonAltToCentricVector(new Vector3d(Math.PI / 2, 0, 0)));
				AssertNear(new Vector3d(0.4, 2.8, 5), ellipsoid.CentricVectorToCentricLatLonAlt(ellipsoid.CentricLatLonAltToCentricVector(new Vector3d(0.4, 2.8, 5))));

				// the mouse in the middle of a camera that looks at the surface point (0.4, 2.8)
				Vector3d surface = globe.worldPosition + body.CentricVectorToWorldVector(ellipsoid.CentricLatLonAltToCentricVector(new Vector3d(0.4, 2.8, 0)));
				LookAt(globe.worldPosition + (surface - globe.worldPosition) * 3, surface);
				Vector3 mouse = Input.mousePosition;
				Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
				TestProgram.Frames(2);
				Input.mousePosition = mouse;
				Assert.True(body.mouseOverLastFrame);
				Assert.Equal(0.4, body.mouseOverLatitude, 3);
				Assert.Equal(2.8, body.mouseOverLongitude, 3);
			}
		}

		[Fact]
		public void ProxiesBorrowThePooledMeshWhileVisible()
		{
			using (TestScene s = new TestScene("bt_moonA", "bt_moonB", "__proxyObject__"))
			{
				for (int f = 0; f < 6; f++)
				{
					s.Png("m_" + f + ".png", 2, 2, (x, y) => Grey(9));
				}
				s.Load(@"<object id='__proxyObject__'><proxySpheroidBodyTarget segments='4'/></object>
					<object id='bt_moonA' objectRadius='300' position='2e8,3e5,0'><proxySpheroidBody equatorialRadius='300'
						polarRadius='250'><textureSet baseUrl='$F/m'/></proxySpheroidBody></object>
					<object id='bt_moonB' objectRadius='300' position='2e8,3.05e5,0'><proxySpheroidBody/></object>");
				ProxySpheroidBody a = (ProxySpheroidBody)Get("bt_moonA").GetSpheroidBody(), b = (ProxySpheroidBody)Get("bt_moonB").GetSpheroidBody();
				Assert.Null(a.target);

				LookAt(Get("bt_moonA").worldPosition - new Vector3d(0, 0, 2000), Get("bt_moonA").worldPosition);
				ProxySpheroidBodyTarget target = a.target;
				Assert.NotNull(target);
				Assert.Same(Get("bt_moonA").transform, a.rootGameObject.transform.parent);
				Assert.Equal(new Vector3(1f, 250f / 300f, 1f), a.rootGameObject.transform.localScale);
				Assert.True(a.isVisible);
				TestProgram.FramesUntil(() => a.objectSet.meshRenderers[3].sharedMaterial.mainTexture != null);
				Assert.True(a.isDownloadDone);
				Assert.Equal(9, Mathf.RoundToInt(((Texture2D)a.objectSet.meshRenderers[3].sharedMaterial.mainTexture).GetPixel(0, 0).r * 255));

				// the one pooled mesh goes to the moon in view
				LookAt(Get("bt_moonB").worldPosition - new Vector3d(0, 0, 2000), Get("bt_moonB").worldPosition);
				Assert.Null(a.target);
				Assert.Same(target, b.target);
				Assert.Same(Get("bt_moonB").transform, b.rootGameObject.transform.parent);
				Assert.Same(b.defaultCubeMap.materialSet, b.objectSet.materialSet);
			}
		}

		[Fact]
		public void SpriteBodyIsATexturedQuadFacingTheCamera()
		{
			using (TestScene s = new TestScene("bt_sprite"))
			{
				s.Png("sprite.png", 4, 2, (x, y) => new byte[] { 200, 0, 0, 255 });
				s.Load(@"<object id='bt_sprite' objectRadius='10' position='2e8,4e5,0'><spriteBody textureUrl='$F/sprite.png'>
					<shader name='Unlit/Texture'/></spriteBody></object>");
				LookAt(Get("bt_sprite").worldPosition + new Vector3d(300, 0, -400), Get("bt_sprite").worldPosition);
				GameObject quad = GameObject.Find("bt_sprite Sprite Body");
				Material material = quad.GetComponent<MeshRenderer>().sharedMaterial;
				TestProgram.FramesUntil(() => material.mainTexture.width == 4);
				Assert.Equal(200, Mathf.RoundToInt(((Texture2D)material.mainTexture).GetPixel(3, 1).r * 255));
				Assert.Equal("Unlit/Texture", material.shader.name);
				Assert.Equal(4, quad.GetComponent<MeshFilter>().mesh.vertices.Length);
				Assert.Equal(6, quad.GetComponent<MeshFilter>().mesh.triangles.Length);
				Assert.True(Vector3.Dot(quad.transform.forward, -quad.transform.position.normalized) > 0.999f);
			}
		}

		[Fact]
		public void PrefabBodyPlacesItsPrefab()
		{
			using (TestScene s = new TestScene("bt_prefab"))
			{
				s.Load(@"<object id='bt_prefab' objectRadius='10' position='2e8,5e5,0'><prefabBody resource='Prefabs/meter_cube' scale='2'/></object>");
				TestProgram.Frames(1);
				Transform placed = null;
				foreach (Transform child in Get("bt_prefab").transform)
				{
					placed = child.name.StartsWith("meter_cube") ? child : placed;
				}
				Assert.Equal(Vector3.one * 2f, placed.localScale);
				Assert.Equal(Vector3.zero, placed.localPosition);
			}
		}

		[Fact]
		public void AtmosphereMaterialsFollowTheCameraDistance()
		{
			using (TestScene s = new TestScene("bt_air"))
			{
				s.Load(@"<object id='bt_air' objectRadius='1000' position='2e8,6e5,0'><spheroidBody segments='2' equatorialRadius='1000'
					polarRadius='1000'/><atmosphere atmosphereInnerRadius='1000' atmosphereOuterRadius='1100'/></object>");
				SystemObject air = Get("bt_air");
				GameObjectSet faces = air.GetRealSpheroidBody().objectSet;
				MaterialSet ground = faces.materialSet;
				Func<string, string> pass = (name) =>
				{
					if (name == "ground")
					{
						AtmosphereManager.Get().PrepareForGround();
					}
					else
					{
						AtmosphereManager.Get().PrepareForAtmosphere();
					}
					string shader = faces.meshRenderers[0].sharedMaterial.shader.name + " " + faces.rootGameObject.transform.localScale.x;
					AtmosphereManager.Get().Restore();
					Assert.Same(ground, faces.materialSet);
					Assert.Equal(Vector3.one, faces.rootGameObject.transform.localScale);
					return shader;
				};

				LookAt(air.worldPosition - new Vector3d(0, 0, 5000), air.worldPosition);
				Assert.Equal("Atmosphere/GroundFromSpace 1", pass("ground"));
				Assert.Equal("Atmosphere/SkyFromSpace 1.1", pass("sky"));
				LookAt(air.worldPosition - new Vector3d(0, 0, 1050), air.worldPosition);
				Assert.Equal("Atmosphere/SkyFromGround 1.1", pass("sky"));
			}
		}

		[Fact]
		public void DocumentDatasetSwapsTheCubeMapAndItsDataMapReadsUnderALatLon()
		{
			using (TestScene s = new TestScene("bt_earth"))
			{
				for (int f = 0; f < 6; f++)
				{
					s.Png("ds_" + f + ".png", 2, 2, (x, y) => Grey(77));
				}
				// the data: the value (v / 4) * 360 + u / 4 in green * 255 + blue
				s.Png("data.png", 1440, 720, (x, y) => new byte[] { 0, (byte)(((y / 4) * 360 + x / 4) / 255), (byte)(((y / 4) * 360 + x / 4) % 255), 255 });
				File.WriteAllText(Path.Combine(s.dir, "doc.xml"), @"<document onLoad='ds.ForceBackgroundDownload();'>
					<dataset id='ds' targetBody='bt_earth' dataTexUrl='$F/data.png'><textureSet baseUrl='$F/ds'/></dataset>
					<valueDefinition id='vd' formatString='0' units='km'/>
					<dataPatch id='bt_patch' targetBody='bt_earth' date='2012-03-04' upperLeft='10,20' lowerLeft='0,20' upperRight='10,30'
						lowerRight='0,30' texUrl='$F/ds_0.png' thumbnailUrl='$F/ds_0.png' title='Sea%20ice'/>
					<script id='apply'>ds.Apply(); bt_patch.NewGenerateMesh();</script>
				</document>".Replace("$F", s.url));
				s.Load("<object id='bt_earth' objectRadius='1000' position='2e8,7e5,0'><spheroidBody segments='2'/></object>");
				SpheroidBody earth = Get("bt_earth").GetRealSpheroidBody();
				LookAt(Get("bt_earth").worldPosition - new Vector3d(0, 0, 3000), Get("bt_earth").worldPosition);
				Explorer.Document.DocumentDescription description = new Explorer.Document.DocumentDescription("bt_doc", s.url + "/doc.xml", "");
				description.Launch();
				TestProgram.FramesUntil(() => description.document != null && description.document.isReady);
				Explorer.Document.Document document = description.document;
				Explorer.Document.Content.Dataset dataset = (Explorer.Document.Content.Dataset)document.GetIdentifier("ds");
				document.ExecuteScript("apply");
				Assert.True(dataset.isApplied);
				Assert.Same(dataset, earth.dataset);
				Assert.Same(dataset.cubeMap.materialSet, earth.objectSet.materialSet);
				Assert.Equal(77, Mathf.RoundToInt(((Texture2D)earth.objectSet.meshRenderers[2].sharedMaterial.mainTexture).GetPixel(0, 0).r * 255));

				// the value at 30.5 E 20.5 N, a colour of the reader's longitude (red, green) and latitude (blue, alpha) code
				TestProgram.FramesUntil(() => dataset.dataMap.dataTex != null && GameObject.Find("bt_patch") != null);
				DataReader reader = DataReader.Get();
				reader.isEnabled = true;
				Assert.True(reader.CheckForData());
				reader.vD = (Explorer.Document.Content.ValueDefinition)document.GetIdentifier("vd");
				reader.DataReadAt(new Color(21 / 255f, 176 / 255f, 157 / 255f, 40 / 255f));
				reader.isEnabled = reader.readingData = false;
				Assert.True(reader.dataFound);
				Assert.Equal((110 * 360 + 210) + " km", reader.valueString);

				Assert.Equal("Sea ice", ((Explorer.Document.Content.DataPatch)document.GetIdentifier("bt_patch")).title);
				Assert.Same(Get("bt_earth").transform, GameObject.Find("bt_patch").transform.parent);

				document.Dispose();
				Assert.False(dataset.isApplied);
				Assert.Same(earth.defaultCubeMap, earth.activeCubeMap);
				Assert.Same(earth.defaultCubeMap.materialSet, earth.objectSet.materialSet);
				Assert.Null(GameObject.Find("bt_patch"));
			}
		}
	}
}
