using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common.Xml;
using EcmaScript;
using Explorer.Animation;
using Explorer.Document;
using Explorer.Document.Interface.Floating;
using Explorer.Environment;
using Explorer.Objects;
using Explorer.Utility;
using Xunit;

namespace Explorer.Tests
{
	// Meta databases, the label cloud, layers and filters, search, tours, exoplanet shaders, size comparison.
	public class DatabaseTests
	{
		private static string folder = null;

		// The test's "stars", "planets" and "halfstars" databases, written once in <folder>/content/databases/ and
		// made by Application.GetDatabase with that folder as the server, as the program keeps them for its run.
		private static string Databases()
		{
			if (folder == null)
			{
				string url;
				folder = TestProgram.NewFolder(out url);
				Directory.CreateDirectory(folder + "/content/databases");
				object[] starColumns = { 1, "displayName", 1, "commonName", 1, "alt_name", 8, "position", 0, "planet_count", 4, "distance", 11, "color", 2, "description" };
				WriteDatabase("stars", 0x45584F30, starColumns,
					new object[] { "KEPLER-11", "Kepler-11", "", "KOI-157", new Vector3d(0, 0, 1e14), 6, 613.0, new byte[] { 255, 200, 100 }, "A star with six planets." },
					new object[] { "KEPLER-7", "Kepler-7", "", "", new Vector3d(-1.5e13, 0, 1e14), 1, 555.0, new byte[] { 255, 255, 200 }, "" },
					new object[] { "KEPLER-22", "Kepler-22", "", "", new Vector3d(1.5e13, 0, 1e14), 1, 190.0, new byte[] { 255, 230, 150 }, "" });
				object[] planetColumns = { 1, "displayName", 1, "commonName", 1, "alt_name", -1, "parent", 1, "planetType", 12, "transit", 1, "pl_name" };
				WriteDatabase("planets", 0x45584F30, planetColumns,
					new object[] { "KEPLER-11_B", "Kepler-11 b", "", "", "KEPLER-11", "Super-Earth Terrestrial", true, "Kepler-11 b" },
					new object[] { "KEPLER-11_C", "Kepler-11 c", "", "", "KEPLER-11", "Hot Neptune", true, "Kepler-11 c" },
					new object[] { "KEPLER-7_B", "Kepler-7 b", "", "", "KEPLER-7", "Hot Jupiter", true, "Kepler-7 b" },
					new object[] { "KEPLER-22_B", "Kepler-22 b", "", "", "KEPLER-22", "Ice world with atmosphere", false, "Kepler-22 b" });
				WriteDatabase("halfstars", 0x45584F30, new object[] { 1, "displayName" },
					new object[] { "BIN_KEPLER-34-A", "Kepler-34 A" }, new object[] { "BIN_KEPLER-35-A", "Kepler-35 A" });
				WriteDatabase("metaBroken", 0x30584F45, new object[] { 1, "displayName" }, new object[] { "X", "X" });

				string server = Application.Get().serverUrl;
				Application.Get().serverUrl = url;
				foreach (string name in new[] { "stars", "planets", "halfstars" })
				{
					Application.Get().GetDatabase(name);
				}
				Application.Get().serverUrl = server;
				TestProgram.FramesUntil(() => Application.Get().GetDatabase("stars").entryCount == 3
					&& Application.Get().GetDatabase("planets").entryCount == 4 && Application.Get().GetDatabase("halfstars").entryCount == 2);
			}
			return folder;
		}

		// MetaDatabase's format: the magic (uint32), the column count (uint16), each column's kind (sbyte, negative when
		// the column is indexed) and name (byte length, UTF-8); then the rows: the id (byte length, UTF-8) and each
		// column's value (kinds used here: 0 int32, 1 string of byte length, 2 string of int32 length, 4 double,
		// 8 three doubles, 11 three colour bytes, 12 bool byte).
		private static void WriteDatabase(string name, uint magic, object[] columns, params object[][] rows)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Create(folder + "/content/databases/" + name + ".db")))
			{
				writer.Write(magic);
				writer.Write((ushort)(columns.Length / 2));
				for (int i = 0; i < columns.Length; i += 2)
				{
					writer.Write((sbyte)(int)columns[i]);
					WriteShortString(writer, (string)columns[i + 1]);
				}
				foreach (object[] row in rows)
				{
					WriteShortString(writer, (string)row[0]);
					for (int i = 0; i < columns.Length; i += 2)
					{
						object value = row[i / 2 + 1];
						switch (Math.Abs((int)columns[i]))
						{
							case 0: writer.Write((int)value); break;
							case 1: WriteShortString(writer, (string)value); break;
							case 2: writer.Write(Encoding.UTF8.GetByteCount((string)value)); writer.Write(Encoding.UTF8.GetBytes((string)value)); break;
							case 4: writer.Write((double)value); break;
							case 8: Vector3d v = (Vector3d)value; writer.Write(v.x); writer.Write(v.y); writer.Write(v.z); break;
							case 11: writer.Write((byte[])value); break;
							case 12: writer.Write((byte)((bool)value ? 1 : 0)); break;
						}
					}
				}
			}
		}

		private static void WriteShortString(BinaryWriter writer, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			writer.Write((byte)bytes.Length);
			writer.Write(bytes);
		}

		// The document whose scripts the databases and the label cloud call back.
		private static Explorer.Document.Document MetaDocument()
		{
			if (DocumentManager.Get().GetDocumentById("metaDoc") == null)
			{
				string url;
				string path = TestProgram.NewFolder(out url);
				File.WriteAllText(path + "/meta.xml", "<document><script id=\"checkCurrentFilter\">Print(\"checked \" + currentFilter);</script>"
					+ "<script id=\"uncheckAllFilters\">Print(\"filters unchecked\");</script>"
					+ "<script id=\"addPlanetList\">Print(\"planet \" + currentPlanetFromStar);</script><script id=\"launch\">parameter.Launch();</script></document>");
				new DocumentDescription("metaDoc", url + "/meta.xml", "").Launch();
				TestProgram.FramesUntil(() => DocumentManager.Get().GetDocumentById("metaDoc") != null);
			}
			return DocumentManager.Get().GetDocumentById("metaDoc");
		}

		private static void LoadScene(string objects)
		{
			TestProgram.Start();
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene>" + objects + "</scene>", "meta-test", false));
		}

		private static void RemoveObjects(params string[] ids)
		{
			foreach (string id in ids)
			{
				SystemObject systemObject = Application.Get().GetObjectById(id);
				if (systemObject != null)
				{
					systemObject.Dispose();
				}
			}
		}

		// Puts the main camera at a place, looking along +z, and back afterwards.
		private class CameraAt : IDisposable
		{
			private Explorer.Camera.Camera camera;
			private Vector3d position;
			private UnityEngine.Quaternion rotation;

			public CameraAt(Vector3d place)
			{
				TestProgram.Frames(1);
				camera = Application.Get().mainCamera;
				TestProgram.FramesUntil(() => !camera.isTransitioning);
				position = camera.position;
				rotation = camera.rotation;
				camera.SetPositionAndOrientation(place, UnityEngine.Quaternion.identity);
			}

			public void Dispose()
			{
				camera.SetPositionAndOrientation(position, rotation);
			}
		}

		// Runs frames until the console has written the text (at most about ten seconds); returns what it wrote.
		private static string FramesUntilOutput(string text)
		{
			TextWriter original = System.Console.Out;
			TestProgram.ThreadWriter output = new TestProgram.ThreadWriter(original);
			System.Console.SetOut(output);
			try
			{
				TestProgram.FramesUntil(() => output.ToString().Contains(text));
			}
			finally
			{
				System.Console.SetOut(original);
			}
			return output.ToString();
		}

		[Fact]
		public void DatabaseIsReadPrintedLookedUpAndSearched()
		{
			string path = Databases();
			MetaDatabase stars = Application.Get().GetDatabase("stars");

			Assert.Contains("databasestars.txt has been genetrated.", TestProgram.Exec("Application.GetDatabase(\"stars\").Print(\"" + path + "\")"));
			string printed = File.ReadAllText(path + "/databasestars.txt");
			Assert.Contains(" KEPLER-7 Length=8\n   ", printed);
			Assert.Contains("\n   displayName=Kepler-22", printed);
			Assert.Contains("\n   planet_count=6", printed);
			Assert.Contains("\n   description=A star with six planets.", printed);
			Assert.Contains("Max Length = 9", printed);

			// each column kind as read, looked up by id or display name in any case, or by another field's value
			Assert.Contains("\n6\n", TestProgram.Exec("Print(Application.GetDatabase(\"stars\").Get(\"kepler-11\").planet_count)"));
			DynamicObject kepler7 = stars.Get("KEPLER-7");
			Assert.Equal(new Vector3d(-1.5e13, 0, 1e14), kepler7["position"]);
			Assert.Equal(555.0, kepler7["distance"]);
			Assert.Equal(new UnityEngine.Color(1, 1, 200 / 255f), kepler7["color"]);
			Assert.Equal(true, Application.Get().GetDatabase("planets").Get("Kepler-11 b")["transit"]);
			Assert.Equal("Kepler-11", stars.GetFieldValueBy("alt_name", "koi-157", "displayName"));
			Assert.Equal("KEPLER-22", stars.GetFieldValueBy("displayName", "Kepler-22", "id"));
			Assert.Equal(string.Empty, stars.GetFieldValueBy("alt_name", "KOI-1", "displayName"));
			Assert.Null(stars.Get("Kepler-99"));
			Assert.InRange(double.Parse(stars.DistanceBetweenTwoDBEntries("KEPLER-11", "KEPLER-7")), 1.49e13, 1.51e13);

			// the indexed column: a document script runs for each planet of a star
			string listed = TestProgram.Exec("Application.GetDatabase(\"planets\").IndexedGet(\"parent\", \"KEPLER-11\", DocumentManager.GetDocumentById(\"" + MetaDocument().id + "\"))");
			Assert.Contains("planet KEPLER-11_B", listed);
			Assert.Contains("planet KEPLER-11_C", listed);
			Assert.DoesNotContain("KEPLER-7_B", listed);

			// a misspelt name finds the nearest names first, widening the edit distance until enough are found
			Assert.Equal(new List<string> { "Kepler-35 A" }, Application.Get().GetDatabase("halfstars").Search("Keplr-35 A", 1, null));
			Assert.Equal(new List<string> { "Kepler-35 A", "Kepler-34 A" }, Application.Get().GetDatabase("halfstars").Search("Keplr-35 A", 2, null));
			// asked for more than it holds: all it has
			Assert.Equal(new List<string> { "Kepler-35 A", "Kepler-34 A" }, Application.Get().GetDatabase("halfstars").Search("Keplr-35 A", 5, null));
			// a planet is there by its name, and a name it lacks is not
			Assert.True(Application.Get().GetDatabase("planets").DoesExist("Kepler-7 b"));
			Assert.False(Application.Get().GetDatabase("planets").DoesExist("Kepler-99 b"));

			// a file without the magic number is refused
			string server = Application.Get().serverUrl;
			Application.Get().serverUrl = "file://" + path;
			MetaDatabase broken = Application.Get().GetDatabase("metaBroken");
			Application.Get().serverUrl = server;
			Assert.Contains("Invalid MetaDatabase magic number", FramesUntilOutput("Invalid MetaDatabase magic number"));
			Assert.Equal(0, broken.ObjectCount());
		}
			// The names of the cloud's labels drawn this frame.
		private static string Drawn(LabelCloud cloud)
		{
			List<string> names = new List<string>();
			foreach (LabelCloud.LabelCloudAtom atom in cloud.labelAtoms)
			{
				if (atom.label.guiText.enabled && atom.label.guiText.text == atom.name)
				{
					names.Add(atom.name);
				}
			}
			names.Sort();
			return string.Join(",", names);
		}

		[Fact]
		public void LabelCloudShowsTheEntriesAndFiltersHideThoseTheyReject()
		{
			Databases();
			string doc = MetaDocument().id;
			LabelCloud cloud = null;
			CameraAt place = new CameraAt(new Vector3d(0, 0, 4e13));
			try
			{
				TestProgram.Exec("LabelCloudManager.CreateLabelCloud(\"metaCloud\", \"" + Application.Get().GetDatabase("stars").url + "\", \"stars\", DocumentManager.GetDocumentById(\"" + doc + "\"), true)");
				cloud = LabelCloudManager.Get().GetLabelCloudById("metaCloud");
				TestProgram.FramesUntil(() => cloud.isReady);
				TestProgram.Frames(3);
				Assert.Equal("Kepler-11,Kepler-22,Kepler-7", Drawn(cloud));

				// "stars with multiple planets" keeps Kepler-11, telling the document which filters are on
				string said = TestProgram.Exec("Print(LabelCloudManager.GetLabelCloudById(\"metaCloud\").ApplyFilters(\",8,\", Application.GetDatabase(\"planets\"), Application.GetDatabase(\"stars\")))");
				Assert.Contains("filters unchecked\n", said);
				Assert.Contains("checked Stars with Multiple Planets\n", said);
				Assert.EndsWith("\n1\n", said);
				TestProgram.Frames(2);
				Assert.Equal("Kepler-11", Drawn(cloud));

				// the layers' edit-distance filter searches the stars for a misspelt name, nearest first
				TestProgram.Exec("LayerManager.AddFilter(\"starDisplayName\", \"editdistance\", \"levenshtein\", true, \"Keplr-22\", false, 0, 0); LayerManager.ApplyEditDistanceFilters(LabelCloudManager.GetLabelCloudById(\"metaCloud\"))");
				Assert.Equal("Kepler-22", LayerManager.Get().starMatchesEditDistance[0]);
			}
			finally
			{
				LayerManager.Get().ClearFilters();
				if (cloud != null && cloud.isReady)
				{
					cloud.HideLabelCloud();
				}
				place.Dispose();
			}
		}

		[Fact]
		public void DisabledLayerHidesItsObjectsAndLayerStatesRoundTrip()
		{
			LoadScene("<object id=\"metaLayerPlanet\" layers=\"Planets\" objectRadius=\"1000\" position=\"2000, 0, 9e12\"/>"
				+ "<object id=\"metaLayerMoon\" layers=\"Major Moons\" objectRadius=\"1000\" position=\"-2000, 0, 9e12\"/>");
			SystemObject planet = Application.Get().GetObjectById("metaLayerPlanet"), moon = Application.Get().GetObjectById("metaLayerMoon");
			Explorer.Camera.Camera camera = Application.Get().mainCamera;
			LayerManager layers = LayerManager.Get();
			string original = layers.EncodeState();
			CameraAt place = new CameraAt(new Vector3d(0, 0, 9e12 - 10000));
			try
			{
				TestProgram.Frames(1);
				Assert.True(planet.isVisible[camera] && moon.isVisible[camera]);
				TestProgram.Exec("LayerManager.DisableLayer(\"Planets\")");
				TestProgram.Frames(1);
				Assert.False(planet.isVisible[camera]);
				Assert.True(moon.isVisible[camera]);
				Assert.Equal(-1, layers.GetLayerState("Planetary Bodies"));
				Assert.Equal(0, layers.GetLayerState("Moons"));

				// the state (part C of the application state) brings the layers back as they were
				string state = layers.EncodeState();
				Assert.StartsWith("C,Star Systems,", state);
				Assert.DoesNotContain(",Planets,", state);
				layers.EnableAllLayers();
				Application.Get().SetApplicationState(state);
				Assert.Equal(state, layers.EncodeState());
				TestProgram.Frames(1);
				Assert.False(planet.isVisible[camera]);

				// all layers off, and the rest of a state handed back for the next part
				layers.DisableAllLayers();
				Assert.Equal("C!", layers.EncodeState());
				layers.EnableAllLayers();
				Application.Get().SetApplicationState("C!");
				Assert.Equal("C!", layers.EncodeState());
				Assert.Equal("D1", layers.DecodeState("C,Planets!D1"));
				Assert.Equal("C,Planets!", layers.EncodeState());
			}
			finally
			{
				Application.Get().SetApplicationState(original);
				place.Dispose();
				RemoveObjects("metaLayerPlanet", "metaLayerMoon");
			}
		}

		[Fact]
		public void FilterByFieldValueShowsOnlyMatchingObjects()
		{
			LoadScene("<object id=\"metaGiant\"><descriptions><keyValues><string name=\"metaKind\" value=\"Gas Giant\"/></keyValues></descriptions></object>"
				+ "<object id=\"metaRock\"><descriptions><keyValues><string name=\"metaKind\" value=\"Rock\"/></keyValues></descriptions></object><object id=\"metaPlain\"/>");
			SystemObject giant = Application.Get().GetObjectById("metaGiant"), rock = Application.Get().GetObjectById("metaRock"), plain = Application.Get().GetObjectById("metaPlain");
			LayerManager layers = LayerManager.Get();
			try
			{
				string said = TestProgram.Exec("LayerManager.filterParents = false; LayerManager.AddFilter(\"metaKind\", \"string\", \"is\", true, \"Gas Giant\", false, 0, 0); LayerManager.ApplyFilters(); Print(LayerManager.matchCount)");
				Assert.EndsWith("\n1\n", said);
				Assert.True(giant.doRender);
				Assert.False(rock.doRender);
				Assert.False(plain.doRender);
				Assert.Equal(true, layers.matches.GetAttribute("metaGiant"));
				Assert.Equal(false, layers.matches.GetAttribute("metaRock"));

				Assert.Contains("Unknown data type: colour", TestProgram.Exec("LayerManager.AddFilter(\"metaKind\", \"colour\", \"is\", true, \"\", false, 0, 0)"));
				TestProgram.Exec("LayerManager.DisableFilters()");
				Assert.True(rock.doRender && plain.doRender);
			}
			finally
			{
				layers.filterParents = true;
				layers.ClearFilters();
				layers.DisableFilters();
				RemoveObjects("metaGiant", "metaRock", "metaPlain");
			}
		}
			// What a list view's search data source lists: "[category]" headers and the display names of its objects.
		private static string Listed(ListView list)
		{
			List<string> listed = new List<string>();
			foreach (DynamicObject item in ((Explorer.Document.Data.SearchDataSource)list.dataSource).GetDataSource())
			{
				listed.Add((string)item["type"] == "category" ? "[" + item["category"] + "]" : ((SystemObject)(WeakSystemObject)item["weakObject"]).displayName);
			}
			return string.Join(" ", listed);
		}

		[Fact]
		public void SearchListsMatchingObjectsSortedAndGroupedInAListView()
		{
			LoadScene("<object id=\"metaFindJupiter\" displayName=\"Jupiter\" layers=\"Planets\"><object id=\"metaFindIo\" displayName=\"Io\" layers=\"Major Moons\"/>"
				+ "<object id=\"metaFindEuropa\" displayName=\"Europa\" layers=\"Major Moons\"/></object><object id=\"metaLostGanymede\" displayName=\"Ganymede\" layers=\"Major Moons\"/>");
			string url;
			string path = TestProgram.NewFolder(out url);
			File.WriteAllText(path + "/search.xml", "<document><window id=\"metaSearchWindow\" width=\"200\" height=\"200\">"
				+ "<listView id=\"metaResults\" width=\"200\" height=\"200\" preItemRender=\"Print(&quot;row &quot; + item.type);\">"
				+ "<data type=\"search\" search=\"METAFIND\" by=\"id starts\" sort=\"first layer then display name\" insensitive=\"true\"/><item height=\"16\"/></listView></window></document>");
			new DocumentDescription("metaSearch", url + "/search.xml", "").Launch();
			TestProgram.FramesUntil(() => DocumentManager.Get().GetDocumentById("metaSearch") != null);
			Explorer.Document.Document document = DocumentManager.Get().GetDocumentById("metaSearch");
			try
			{
				ListView list = (ListView)document.GetElementById("metaResults");
				string listed = Listed(list);
				Assert.True(listed == "[Planets] Jupiter [Major Moons] Europa Io" || listed == "[Major Moons] Europa Io [Planets] Jupiter", listed);

				// the list view draws a row for each category and object, in that order
				string rows = string.Empty;
				foreach (DynamicObject item in list.dataSourceDescription.GetDataSource())
				{
					rows += "row " + item["type"] + "\n";
				}
				Assert.Contains(rows, FramesUntilOutput("row item"));

				// typing in the search lists anew
				TestProgram.Exec("DocumentManager.GetDocumentById(\"metaSearch\").GetElementById(\"metaResults\").dataSource.search = \"metafindi\"");
				Assert.Equal("[Major Moons] Io", Listed(list));
			}
			finally
			{
				DocumentManager.Get().RemoveDocument(document);
				document.Dispose();
				RemoveObjects("metaFindJupiter", "metaLostGanymede");
			}
		}

		[Fact]
		public void ToursAndFeaturesListLaunchesEachEntrysDocument()
		{
			TestProgram.Start();
			string url;
			string path = TestProgram.NewFolder(out url);
			Directory.CreateDirectory(path + "/content/descriptions");
			File.WriteAllText(path + "/content/descriptions/tours_and_features.xml", "<descriptions>"
				+ "<content><name>A tour</name><description>Flies along.</description><document id=\"metaTour\" url=\"" + url + "/tour.xml\"/></content>"
				+ "<content><name>A feature</name><document id=\"metaFeature\" url=\"" + url + "/feature.xml\"/></content>"
				+ "<content><name>No file</name><document id=\"metaNowhere\"/></content><content><document id=\"default\" url=\"x.xml\"/></content></descriptions>");
			File.WriteAllText(path + "/tour.xml", "<document onLoad=\"Print(&quot;tour loaded&quot;);\"/>");
			File.WriteAllText(path + "/feature.xml", "<document onLoad=\"Print(&quot;feature loaded&quot;);\"/>");
			string server = Application.Get().serverUrl;
			List<string> names = new List<string>();
			try
			{
				Application.Get().serverUrl = url;
				TestProgram.Exec("ContentManager.Refresh()");
				TestProgram.FramesUntil(() => ContentManager.Get().contentList.Count == 2);
				foreach (DocumentDescription entry in ContentManager.Get())
				{
					names.Add(entry.name + ": " + entry.description);
				}
				Assert.Equal(new List<string> { "A tour: Flies along.", "A feature: " }, names);
				TestProgram.Exec("Iterate(ContentManager, DocumentManager.GetDocumentById(\"" + MetaDocument().id + "\"), \"launch\")");
				TestProgram.FramesUntil(() => DocumentManager.Get().GetDocumentById("metaTour") != null && DocumentManager.Get().GetDocumentById("metaFeature") != null);
				Assert.NotNull(DocumentManager.Get().GetDocumentById("metaFeature"));

				// a new refresh replaces the list
				DocumentDescription first = ContentManager.Get().contentList[0];
				TestProgram.Exec("ContentManager.Refresh()");
				Assert.True(first.isDisposed);
				TestProgram.FramesUntil(() => ContentManager.Get().contentList.Count == 2);
				TestProgram.Frames(2);
				Assert.Equal(2, ContentManager.Get().contentList.Count);
			}
			finally
			{
				Application.Get().serverUrl = server;
				foreach (string id in new[] { "metaTour", "metaFeature" })
				{
					Explorer.Document.Document document = DocumentManager.Get().GetDocumentById(id);
					if (document != null)
					{
						DocumentManager.Get().RemoveDocument(document);
						document.Dispose();
					}
				}
				ContentManager.Get().Clear();
			}
		}

		[Fact]
		public void ShaderStringForAPlanetsRow()
		{
			Databases();
			MetaDatabase planets = Application.Get().GetDatabase("planets");
			string shader = planets.ReturnShaderString((string)planets.Get("Kepler-22 b")["planetType"], "KEPLER-22_B");
			XmlElement set = XmlParser.Parse("<set>" + shader + "</set>", "shader", false).GetFirstElem("set");
			Assert.Equal("Explorer/Exoplanet", set.GetFirstElem("shader").GetAttr("name"));
			Assert.Equal(9, set.GetFirstElem("shader").children.Count);
			List<string> textures = new List<string>();
			foreach (XmlElement texture in set["textureSet"])
			{
				textures.Add(texture.GetAttr("targetPropertyName") + " " + texture.GetAttr("baseUrl").Replace("$SERVERURL/content/common/textures/exoplanets/", ""));
			}
			// an icy world with an atmosphere: base1, norm1 and one or two of the four detail maps
			Assert.Equal("_BaseMap1 base1", textures[0]);
			Assert.Equal("_NormalMap1 norm1", textures[1]);
			Assert.InRange(textures.Count, 3, 4);
			Assert.StartsWith("_DetailMap1 detail", textures[2]);

			// the same for the same name, in every run; Kepler-7 b has its own maps
			Assert.Equal(shader, planets.ReturnShaderString("Ice world with atmosphere", "KEPLER-22_B"));
			Assert.Contains("<float name=\"_BaseMapCrossFade\" value=\"0.2871410806137794\" />", shader);
			Assert.Contains("kepler7bMap", TestProgram.Exec("Print(Application.GetDatabase(\"planets\").ReturnShaderString(\"Hot Jupiter\", \"KEPLER-7_B\"))"));
		}

		[Fact]
		public void SizeComparisonPlacesTheModelBesideTheTarget()
		{
			LoadScene("<object id=\"metaTarget\" objectRadius=\"1000\" isComparable=\"true\" position=\"0, 0, 8e12\"/>"
				+ "<object id=\"metaRock\" objectRadius=\"1000\" position=\"0, 0, 7e12\"/><object id=\"metaBus\" objectRadius=\"10\"/>");
			SystemObject target = Application.Get().GetObjectById("metaTarget"), bus = Application.Get().GetObjectById("metaBus");
			// a comparison model: moved by PositionAndOrientComparisonModel, known to the ComparisonManager
			bus.positionAnimationSources = new AnimationSource[] { new PositionAndOrientComparisonModel(bus) };
			ComparisonManager.Get().AddComparisonObject("metaBus", bus);
			CameraAt place = new CameraAt(new Vector3d(0, 0, 8e12 - 20000));
			try
			{
				TestProgram.Frames(1);
				TestProgram.Exec("ComparisonManager.AttachCompareObject(\"metaBus\", Application.GetObjectById(\"metaTarget\")); Application.mainCamera.OrbitToObjectAtDistance(Application.GetObjectById(\"metaBus\"), 5)");
				TestProgram.Frames(2);
				Assert.Same(bus, ComparisonManager.Get().activeCompareObject);
				Assert.Same(target, bus.parent);
				Assert.Equal(10 + 1000 * 1.1, bus.localPosition.magnitude, 2);

				// a target that is not comparable lets the model go
				place.Dispose();
				place = new CameraAt(new Vector3d(0, 0, 7e12 - 20000));
				TestProgram.Exec("ComparisonManager.AttachCompareObject(\"metaBus\", Application.GetObjectById(\"metaRock\")); Application.mainCamera.OrbitToObjectAtDistance(Application.GetObjectById(\"metaBus\"), 5)");
				TestProgram.Frames(2);
				Assert.False(ComparisonManager.Get().isCompareObjectAttached);
				Assert.Null(bus.parent);
			}
			finally
			{
				ComparisonManager.Get().ClearCompareObject();
				ComparisonManager.Get().RemoveComparisonObject("metaBus");
				place.Dispose();
				RemoveObjects("metaTarget", "metaRock", "metaBus");
			}
		}
	}
}
