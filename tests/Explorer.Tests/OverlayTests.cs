using System;
using System.IO;
using Explorer.Objects;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// Orbit lines, trails, labels, stars, rings, grids, comet tails, sky tiles, content and data fins, made
	// from the scene definition and driven by the program's frames.
	public class OverlayTests
	{
		static SystemObject Get(string id)
		{
			return Application.Get().GetObjectById(id);
		}

		static string F(double value)
		{
			return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
		}

		static Vector3[] Vertices(string gameObjectName)
		{
			return GameObject.Find(gameObjectName).GetComponent<MeshFilter>().mesh.vertices;
		}

		// A vertex drawn for the camera, back in km from an object.
		static double Distance(Vector3 vertex, Explorer.Camera.Camera camera, SystemObject from)
		{
			return ((Vector3d)vertex + camera.transformOrigin - from.worldPosition).magnitude;
		}

		[Fact]
		public void OrbitLineIsTheConicOfTheStateVector()
		{
			// mu = G M = 6.673e4 km^3/s^2; at periapsis r = 10000 km the circular speed is sqrt(6.673) km/s
			double mu = 6.673e4, r = 10000, vc = Math.Sqrt(mu / r);
			ObjectTests.Load("<object id='olSun' objectMass='1e24' position='6e9, 0, 0'>"
				+ "<object id='olEllipse' objectMass='1' position='10000, 0, 0' velocity='0, " + F(1.2 * vc) + ", 0'><orbitLine/></object>"
				+ "<object id='olHyperbola' objectMass='1' position='-10000, 0, 0' velocity='0, " + F(-1.6 * vc) + ", 0'><orbitLine segments='40'/></object>"
				+ "</object>");
			try
			{
				Explorer.Camera.Camera camera = ObjectTests.Look(new Vector3d(6e9, 0, -50000));
				foreach (string id in new[] { "olEllipse", "olHyperbola" })
				{
					SystemObject satellite = Get(id);
					double v = satellite.localVelocity.magnitude, e = r * v * v / mu - 1, p = r * r * v * v / mu;
					Vector3[] vertices = Vertices(id + " Orbit Line");
					Vector3d periapsis = satellite.localPosition.normalized;
					int checkedPoints = 0;
					for (int n = 0; n < vertices.Length; n += 2)
					{
						Vector3d point = (Vector3d)((vertices[n] + vertices[n + 1]) * 0.5f) + camera.transformOrigin - Get("olSun").worldPosition;
						if (point.magnitude > 1e6)
						{
							continue;
						}
						Vector3d normal = Vector3d.Cross(satellite.localPosition, satellite.localVelocity).normalized;
						double nu = Math.Atan2(Vector3d.Dot(Vector3d.Cross(periapsis, point), normal), Vector3d.Dot(periapsis, point));
						Assert.Equal(p / (1 + e * Math.Cos(nu)), point.magnitude, p * 1e-4);
						Assert.Equal(0.0, point.z, 1e-3);
						checkedPoints++;
					}
					Assert.True(checkedPoints > 10, id + ": " + checkedPoints);
				}
			}
			finally
			{
				ObjectTests.Dispose("olSun");
			}
		}

		[Fact]
		public void RingsGridsCometTailsAndMeshesBuildTheirGeometry()
		{
			ObjectTests.Load("<object id='geoSun' position='7e9, 0, 1e6'><constantPosition position='7e9, 0, 1e6'/><star/></object><object id='geoB' position='7e9, 300, 5000'/>"
				+ "<object id='geoRing' position='7e9, 0, 5000'><ring segments='8' innerRadius='100' outerRadius='200'/>"
				+ "<radialGrid step='100' radialSegments='2' circularSegments='3' spokes='4' thickness='10'/>"
				+ "<connectingMesh target='geoB' size='2'/></object>"
				+ "<object id='geoComet' objectRadius='5' position='7e9, -300, 5000' velocity='0, 0, 10'><cometTail/></object>");
			try
			{
				Explorer.Camera.Camera camera = ObjectTests.Look(new Vector3d(7e9, 0, 0));
				SystemObject ring = Get("geoRing");
				Vector3[] vertices = Vertices("geoRing Ring");
				for (int i = 0; i < vertices.Length; i++)
				{
					Assert.Equal(i % 2 == 0 ? 100 : 200, Distance(vertices[i], camera, ring), 1e-2);
				}
				foreach (string mesh in new[] { "0", "1" })
				{
					double middle = mesh == "0" ? 100 : 200;
					foreach (Vector3 vertex in Vertices("geoRing Grid/" + mesh))
					{
						Assert.Equal(5, Math.Abs(Distance(vertex, camera, ring) - middle), 1e-2);
					}
				}
				vertices = Vertices("geoRing Grid/2");
				Assert.Equal(new[] { 95.0, 95.0, 205.0, 205.0 }, Array.ConvertAll(vertices, vertex => Math.Round(Distance(vertex, camera, ring), 2)));

				vertices = Vertices("_mesh obejct");
				Assert.Equal(ring.transform.position, (vertices[0] + vertices[1]) * 0.5f);
				Assert.Equal(Get("geoB").transform.position, (vertices[2] + vertices[3]) * 0.5f);
				Assert.Equal(2f, (vertices[0] - vertices[1]).magnitude, 3);

				Vector3 toSun = ((Vector3)(Get("geoSun").worldPosition - Get("geoComet").worldPosition)).normalized;
				GameObject ion = GameObject.Find("geoComet Ion Tail"), dust = GameObject.Find("geoComet Dust Tail");
				Particle[] particles = ion.particleEmitter.particles;
				Assert.Equal(-1f, Vector3.Dot((ion.transform.rotation * particles[255].position).normalized, toSun), 3);
				particles = dust.particleEmitter.particles;
				Assert.True(Vector3.Dot((dust.transform.rotation * particles[255].position).normalized, Vector3.forward) < -0.5f);
				// near the nucleus only the coma shows; the tails fade in with distance
				Assert.True(GameObject.Find("geoComet Coma").renderer.enabled && !dust.renderer.enabled);
			}
			finally
			{
				ObjectTests.Dispose("geoSun", "geoB", "geoRing", "geoComet");
			}
		}

		[Fact]
		public void LabelsShowNamesResolveConflictsAndHideWhenSuppressed()
		{
			Explorer.Camera.Camera camera = ObjectTests.Look(new Vector3d(8e9, 0, 0), 1);
			// km per pixel at 1000 km, and the labels' text height in pixels
			double km = 2000 * Math.Tan(camera.fieldOfView * Math.PI / 360) / camera.pixelViewport.height;
			float height = FontManager.Get().CalculateScreenSize(SystemObjectLabel.defaultFont, "Aaaa").y;
			Func<string, double, double, string> labelled = (name, x, y) => "<object id='lb" + name + "' displayName='" + name
				+ "' objectRadius='0.1' layers='" + (name == "Ffff" ? "Major Moons" : "Planets") + "' position='" + F(x * km) + ", " + F(y * km) + ", 1000'><label/></object>";
			ObjectTests.Load("<object id='lbRoot' position='8e9, 0, 0'>" + labelled("Ffff", 0, -200) + labelled("Eeee", 0, 200) + labelled("Aaaa", -300, 0)
				+ labelled("Bbbb", -300, 2) + labelled("Cccc", 300, 0) + labelled("Dddd", 300, 0.6 * height) + "</object>");
			Func<string, Label> label = name => ((SystemObjectLabel)Array.Find(ObjectTests.Components(Get("lb" + name)), c => c is SystemObjectLabel)).label;
			try
			{
				TestProgram.Frames(3);
				Label alone = label("Eeee");
				Assert.True(alone.guiText.enabled);
				Assert.Equal("Eeee", alone.guiText.text);
				Assert.Equal(Get("lbEeee").normalizedScreenCoordinates[camera], alone.normalizedScreenPosition);
				Assert.True(label("Aaaa").guiText.enabled && label("Bbbb").guiText.enabled);

				TestProgram.Exec("LabelConflictManager.manageConflicts = true;");
				TestProgram.Frames(2);
				Label a = label("Aaaa"), b = label("Bbbb"), c = label("Cccc"), d = label("Dddd");
				Assert.True(a.guiText.enabled != b.guiText.enabled, "one of two overlapping labels is hidden");
				Assert.EndsWith(" + 1", (a.guiText.enabled ? a : b).guiText.text);
				Assert.True(c.guiText.enabled && d.guiText.enabled);
				Assert.NotEqual(c.conflictoffset, d.conflictoffset);
				Assert.True(alone.guiText.enabled && label("Ffff").guiText.enabled);

				// a label fading out leaves the others as they were
				TestProgram.Exec("LayerManager.DisableLayer(\"Major Moons\");");
				TestProgram.Frames(40);
				Assert.False(label("Ffff").guiText.enabled);
				Assert.True(alone.guiText.enabled && c.guiText.enabled && d.guiText.enabled && a.guiText.enabled != b.guiText.enabled);

				TestProgram.Exec("LayerManager.DisableLayer(\"Planets\");");
				TestProgram.Frames(2);
				Assert.True(Get("lbEeee").isSuppressed[camera]);
				Assert.False(alone.guiText.enabled);
			}
			finally
			{
				TestProgram.Exec("LabelConflictManager.manageConflicts = false; LayerManager.EnableLayer(\"Planets\"); LayerManager.EnableLayer(\"Major Moons\");");
				ObjectTests.Dispose("lbRoot");
			}
		}

		// A 24-bit TGA image (the image decoder reads it as it reads PNG and JPG).
		static byte[] Tga(int width, int height)
		{
			byte[] image = new byte[18 + width * height * 3];
			image[2] = 2;
			image[12] = (byte)width;
			image[14] = (byte)height;
			image[16] = 24;
			return image;
		}

		static void Write(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		[Fact]
		public void StarFieldLoadsItsCatalogueAndStarsScaleWithDistance()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			double parsec = 3.0857e13;
			using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(path, "stars.bin"))))
			{
				w.Write(2);
				foreach (double distance in new[] { 10 * parsec, 100 * parsec })
				{
					w.Write(0f);
					w.Write(0f);
					w.Write(new byte[] { 255, 0, 0 });
					w.Write(0f);
					w.Write(0f);
					w.Write((float)distance);
				}
			}
			TestProgram.Start();
			GameObject spots = GameObject.Find("Far Spot Renderer");
			int first = spots.particleEmitter.particles.Length;
			Func<string, double, string, string> star = (id, z, component) => "<object id='" + id + "' objectRadius='1000' position='9e9, 0, " + F(z)
				+ "'><constantPosition position='9e9, 0, " + F(z) + "'/>" + component + "</object>";
			ObjectTests.Load("<stars id='testSky' url='" + url + "/stars.bin'/>" + star("stNear", 10 * parsec, "<star absoluteMagnitude='0'/>")
				+ star("stFar", 100 * parsec, "<star absoluteMagnitude='0'/>") + star("spNear", 1e5, "<farStarLikeSpot/>")
				+ star("spFar", 1e6, "<farStarLikeSpot/>"));
			try
			{
				TestProgram.FramesUntil(() => GameObject.Find("testSky").particleEmitter.particles.Length == 4);
				Explorer.Camera.Camera camera = ObjectTests.Look(new Vector3d(9e9, 0, 0), 20);
				Particle[] sky = GameObject.Find("testSky").particleEmitter.particles;
				Assert.Equal(new Color(1, 0, 0, sky[0].color.a), sky[0].color);
				Assert.True(Vector3.Distance(Vector3.forward, sky[2].position) < 1e-3f);
				Assert.Equal(Math.Exp(0.24773882 * 5), sky[0].size / sky[2].size, 3);

				// each star has a glow and a dot spot; their sizes on screen shrink with distance
				Particle[] glows = spots.particleEmitter.particles;
				Func<int, SystemObject, float> onScreen = (spot, o) => glows[first + 2 * spot].size / o.displayDistance[camera];
				Assert.True(onScreen(0, Get("stNear")) > 1.5f * onScreen(2, Get("stFar")));
				Assert.True(onScreen(1, Get("stNear")) > 1.5f * onScreen(3, Get("stFar")));
				// a far spot shows once its object is too small to see, not while the object is large on screen
				Assert.Equal(0f, glows[first + 8].color.a);
				Assert.True(glows[first + 10].color.a > 0.1f);
			}
			finally
			{
				ObjectTests.Dispose("stNear", "stFar", "spNear", "spFar");
			}
		}

		// One SPICE channel with one data file over 0..100 s: each point is start, end and its values.
		static void Channel(string dir, string prefix, bool singles, params double[][] points)
		{
			Directory.CreateDirectory(dir + "/" + prefix + "_info");
			Directory.CreateDirectory(dir + "/" + prefix + "_data");
			using (BinaryWriter w = new BinaryWriter(File.Create(dir + "/" + prefix + ".animdef")))
			{
				w.Write((ushort)1); w.Write(0.0); w.Write(100.0); w.Write((ushort)1); w.Write(1); w.Write(100.0); w.Write((ushort)1);
			}
			using (BinaryWriter w = new BinaryWriter(File.Create(dir + "/" + prefix + "_info/000.0000.animinfo")))
			{
				w.Write((ushort)1); w.Write((ushort)0); w.Write(0.0); w.Write(100.0);
				w.Write((ushort)1); w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)(points.Length - 1));
				for (int i = 0; i < points.Length - 1; i++)
				{
					w.Write((ushort)i);
				}
			}
			using (BinaryWriter w = new BinaryWriter(File.Create(dir + "/" + prefix + "_data/000.0001.animdata")))
			{
				w.Write(0.0); w.Write(100.0); w.Write(points.Length);
				foreach (double[] point in points)
				{
					for (int i = 0; i < point.Length; i++)
					{
						if (singles && i > 1) w.Write((float)point[i]); else w.Write(point[i]);
					}
				}
			}
		}

		[Fact]
		public void TrailsFollowSpicePositionsInTheirFrames()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			// the probe moves along (t^2, t, 0); the frame turns a quarter about y over 100 s; the rover stands still
			Channel(path + "/probe", "pos", false, Array.ConvertAll(new double[] { 0, 25, 50, 75, 100 }, t => new[] { t, t + 25, t * t, t, 0, 2 * t, 1, 0 }));
			Channel(path + "/rover", "pos", false, new double[] { 0, 100, 100, 0, 0, 0, 0, 0 }, new double[] { 100, 200, 100, 0, 0, 0, 0, 0 });
			Quaternion quarter = Quaternion.Euler(0, 90, 0);
			Channel(path + "/frame", "ori", true, new double[] { 0, 100, 0, 0, 0, 1 }, new double[] { 100, 200, quarter.x, quarter.y, quarter.z, quarter.w });
			ObjectTests.Load("<object id='trRoot' objectRadius='1000' position='1e10, 0, 0'><object id='trProbe'><spicePosition baseUrl='" + url + "/probe'/><trail/></object>"
				+ "<object id='trFrame' objectRadius='1000'><spheroidBody/><spiceOrientation baseUrl='" + url + "/frame'/>"
				+ "<object id='trRover'><spicePosition baseUrl='" + url + "/rover'/><localFrameTrail/></object></object></object>");
			TimeManager clock = TimeManager.Get();
			double time = clock.time, rate = clock.timeRate;
			try
			{
				clock.time = 10;
				clock.timeRate = 0;
				Explorer.Camera.Camera camera = ObjectTests.Look(new Vector3d(1e10, 0, -10000), 1);
				TestProgram.FramesUntil(() => Get("trProbe").localPosition.y > 9.9 && Get("trRover").localPosition.x > 99.9 && Get("trFrame").orientationAnimationSource.isReady);
				// points laid down before the frame's orientation came hold no frame: the rover's trail starts again
				foreach (Explorer.Objects.Component component in (Explorer.Objects.Component[])typeof(SystemObject).GetField("_components", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Get("trRover")))
					if (component is LocalFrameTrail)
						((LocalFrameTrail)component).ResetTrail();
				clock.timeRate = 30;
				TestProgram.Frames(80);
				Vector3[] vertices = Vertices("trProbe Trail");
				float least = float.MaxValue;
				foreach (Vector3 vertex in vertices)
				{
					Assert.Equal(vertex.y * vertex.y, vertex.x, 0.05 * (1 + vertex.x / 100));
					least = Mathf.Min(least, vertex.y);
				}
				Assert.True(least < 12 && vertices[0].y > clock.time - 1, least + " .. " + vertices[0].y + " at " + clock.time);

				// the still rover's trail turns back with its frame: every point at 100 km, spread over the frame's turn
				float widest = 0;
				foreach (Vector3 vertex in Vertices("trRover LocalFrameTrail"))
				{
					Assert.Equal(100f, vertex.magnitude, 1e-2);
					Assert.Equal(0f, vertex.y, 1e-3);
					widest = Mathf.Max(widest, Vector3.Angle(Vector3.right, vertex));
				}
				Assert.True(widest > 20, "the trail spans " + widest + " degrees");
			}
			finally
			{
				clock.time = time;
				clock.timeRate = rate;
				ObjectTests.Dispose("trRoot");
			}
		}

		[Fact]
		public void SkyTilesAreFetchedAtTheLevelTheirDistanceAsksFor()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			File.WriteAllBytes(path + "/hi.tga", Tga(4, 4));
			File.WriteAllBytes(path + "/lo.tga", Tga(2, 2));
			string hi = "", lo = "", color = "";
			for (int face = 0; face < 6; face++)
			{
				hi += "output-" + face + "-0-0.jpg,1," + url + "/hi.tga\n";
				lo += "output-" + face + "-0-0.jpg,1," + url + "/lo.tga\n";
				color += face + ",1," + url + "/lo.tga\n";
			}
			Write(path + "/hi.txt", hi);
			Write(path + "/lo.txt", lo);
			Write(path + "/color.txt", color);
			ObjectTests.Load("<object id='rcMars' position='1.1e10, 0, 0'><rawcube id='rcSky' frame='rcMars' origin='rcMars' p='1' q='2' eqradius='3396.2'"
				+ " npradius='3396.2' spradius='3396.2' himanifest='" + url + "/hi.txt' lomanifest='" + url + "/lo.txt' colortex='" + url + "/color.txt'/></object>");
			Converter<int, int> tile = face => GameObject.Find("rcSky_" + face + "00").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex").width;
			try
			{
				ObjectTests.Look(new Vector3d(1.1e10, 0, 1e6), 5);
				Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4, 5 }, tile));
				// near, in front of face 0 (explorer +z): that tile at full detail, the side tiles low, the far one empty
				ObjectTests.Look(new Vector3d(1.1e10, 0, 7000), 1);
				TestProgram.FramesUntil(() => tile(0) == 4 && Array.TrueForAll(new[] { 2, 3, 4, 5 }, face => tile(face) == 2));
				Assert.Equal(new[] { 4, 1, 2, 2, 2, 2 }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4, 5 }, tile));
			}
			finally
			{
				ObjectTests.Dispose("rcMars");
			}
		}

		[Fact]
		public void ContentLoadsDescriptionThumbnailAndPlacemarks()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			File.WriteAllBytes(path + "/thumb.tga", Tga(4, 4));
			File.WriteAllBytes(path + "/crater.tga", Tga(2, 2));
			Write(path + "/content/descriptions/ctBody.xml", "<descriptions><name>Body</name><description>About the body</description>"
				+ "<thumbnail url='" + url + "/thumb.tga'/><placemark latLon='10, 170'><name>Crater</name><thumbnail url='" + url + "/crater.tga'/>"
				+ "<document id='ctCrater' url='" + url + "/crater.xml'/></placemark><rss url='" + url + "/feed.xml'/></descriptions>");
			// a news item about the body (its name), then one with a short date and no picture
			Write(path + "/feed.xml", "<rss><channel><item><title>A</title><link>http://127.0.0.1/a</link><pubDate>Tue, 10 Jun 2003 04:00:00 GMT</pubDate>"
				+ "<description>&lt;img src=\"" + url + "/thumb.tga\" /&gt;</description><category>Body</category></item>"
				+ "<item><title>B</title><link>http://127.0.0.1/b</link><pubDate>today</pubDate></item></channel></rss>");
			ObjectTests.Load("<object id='ctBody' objectRadius='1000' position='1.2e10, 0, 5000'><spheroidBody/></object><object id='ctOther' position='1.2e10, 0, 9000'/>");
			string server = Application.Get().serverUrl;
			Application.Get().serverUrl = url;
			try
			{
				ObjectTests.Look(new Vector3d(1.2e10, 0, 0), 1);
				SystemObjectContent content = Get("ctBody").content;
				TestProgram.FramesUntil(() => content.thumbnailImage != null && content.placemarkedContentList.Length == 1
					&& content.placemarkedContentList[0].imagePlacemark.imageLabel.texture != null);
				Assert.Contains("About the body\n", TestProgram.Exec("Print(Application.GetObjectById(\"ctBody\").content.description)"));
				Assert.Equal(4, content.thumbnailImage.width);
				PlacemarkContainer.ImagePlacemark placemark = content.placemarkedContentList[0].imagePlacemark;
				Assert.Equal(2, placemark.imageLabel.texture.width);
				float lat = 10 * Mathf.Deg2Rad, lon = 170 * Mathf.Deg2Rad;
				Assert.True(Vector3.Distance(new Vector3(-Mathf.Cos(lat) * Mathf.Sin(lon), Mathf.Sin(lat), Mathf.Cos(lat) * Mathf.Cos(lon)), placemark.localPos) < 1e-4f);
				Transform body = Get("ctBody").transform;
				Vector3 expected = Application.Get().primaryCamera.WorldToViewportPoint(body.position + placemark.localPos * body.localScale.x);
				Assert.True(Vector3.Distance(expected, placemark.imageLabel.normalizedScreenPosition) < 1e-4f);
				Assert.True(placemark.imageLabel.isActive);

				// both items listed, the one naming the body once more as news about it; other objects get none
				TestProgram.FramesUntil(() => content.GetFilterItemCount("news") == 3);
				Assert.Equal(3, content.GetFilterItemCount("news"));
				Assert.Equal(0, Get("ctOther").content.GetFilterItemCount("news"));
			}
			finally
			{
				Application.Get().serverUrl = server;
				ObjectTests.Dispose("ctBody", "ctOther");
			}
		}

		[Fact]
		public void DataFinsAreBuiltFromTheDataFile()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			File.WriteAllBytes(path + "/fin.tga", Tga(2, 2));
			Write(path + "/fins.xml", "<dataset><hurricane id='finKatia' url='" + url + "/fin.tga' numOfSlicePoints='3' pt0Lat='0' pt0Lon='0'"
				+ " pt1Lat='10' pt1Lon='0' pt2Lat='20' pt2Lon='5'/></dataset>");
			SystemObject earth = Get("earth");
			ObjectTests.Load("<object id='earth' objectRadius='6378' position='1.3e10, 0, 0'><spheroidBody/></object>");
			SystemObject testEarth = Get("earth");
			try
			{
				TestProgram.Exec("DataFin.CreateDataFins(\"" + url + "/fins.xml\");");
				TestProgram.FramesUntil(() => GameObject.Find("finKatia") != null && GameObject.Find("finKatia").renderer != null);
				GameObject fin = GameObject.Find("finKatia");
				Vector3[] vertices = fin.GetComponent<MeshFilter>().mesh.vertices;
				Assert.Equal(6, vertices.Length);
				Assert.True(Vector3.Distance(new Vector3(0, Mathf.Sin(10 * Mathf.Deg2Rad), Mathf.Cos(10 * Mathf.Deg2Rad)), vertices[2]) < 1e-5f);
				Assert.Equal(1.05f, vertices[3].magnitude, 4);
				Assert.Equal(2, fin.renderer.material.mainTexture.width);
			}
			finally
			{
				testEarth.Dispose();
				if (earth != null)
				{
					Application.Get().SetObjectById("earth", earth);
				}
			}
		}
	}
}
