using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Xml;
using Explorer.Document;
using Explorer.Unique;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	using Document = Explorer.Document.Document;

	// Eyes on the Earth, MoonKAM, DSN sync, analytics, the profiler, the download overlay, the streaming
	// texture, the blob store and metaserver, each against the local replacements of stubs/.
	public class ServiceTests
	{
		// A replacement service of stubs/<name>/<name>.py on a free port of 127.0.0.1; keeps the lines it prints.
		internal sealed class Stub : IDisposable
		{
			public readonly string url;
			readonly List<string> lines = new List<string>();
			readonly Process process;

			public Stub(string name, params string[] args)
			{
				string root = AppContext.BaseDirectory;
				while (!Directory.Exists(Path.Combine(root, "stubs", name)))
				{
					root = Path.GetDirectoryName(root.TrimEnd('/'));
				}
				ProcessStartInfo info = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
				info.ArgumentList.Add(Path.Combine(root, "stubs", name, name + ".py"));
				foreach (string arg in args)
				{
					info.ArgumentList.Add(arg);
				}
				info.ArgumentList.Add("0");
				process = Process.Start(info);
				url = process.StandardOutput.ReadLine().Substring("listening on ".Length);
				new Thread(() =>
				{
					string line;
					while ((line = process.StandardOutput.ReadLine()) != null)
					{
						lock (lines) lines.Add(line);
					}
				}) { IsBackground = true }.Start();
			}

			public int Count(string text)
			{
				lock (lines) return lines.FindAll(l => l.Contains(text)).Count;
			}

			public string Find(string text)
			{
				lock (lines) return lines.Find(l => l.Contains(text));
			}

			public override string ToString()
			{
				lock (lines) return string.Join("\n", lines);
			}

			public void Dispose()
			{
				process.Kill();
				process.Dispose();
			}
		}

		static Document Launch(string id, string xml)
		{
			string url;
			File.WriteAllText(Path.Combine(TestProgram.NewFolder(out url), id + ".xml"), xml);
			new DocumentDescription(id, url + "/" + id + ".xml", "").Launch();
			TestProgram.FramesUntil(() => Array.Exists(DocumentManager.Get().activeDocuments, d => d.id == id));
			return DocumentManager.Get().GetDocumentById(id);
		}

		static void Close(Document document)
		{
			document.isDone = true;
			TestProgram.Frames(1);
		}

		static void SwapDocuments(Document a, Document b)
		{
			Document[] documents = DocumentManager.Get().activeDocuments;
			int i = Array.IndexOf(documents, a), j = Array.IndexOf(documents, b);
			documents[i] = b;
			documents[j] = a;
		}

		// A body of the tests' own, far from everyone else's objects; the test disposes it.
		static Objects.SystemObject Body(string id)
		{
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><object id=\"" + id + "\" objectRadius=\"1\" position=\"-1e13, 0, 0\"><spheroidBody/></object></scene>", "file:///svc.xml", false));
			return Application.Get().GetObjectById(id);
		}

		static string Sha256(string text)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		// A size x size 24-bit BMP, which the engine's image loader reads.
		static byte[] Bmp(int size)
		{
			int row = (size * 3 + 3) & ~3;
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + row * size); w.Write(0); w.Write(54);
			w.Write(40); w.Write(size); w.Write(size); w.Write((short)1); w.Write((short)24);
			w.Write(0); w.Write(row * size); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
			w.Write(new byte[row * size]);
			return stream.ToArray();
		}

		[Fact]
		public void MoonKamConvertsLatLonAndBoundsOrbitsPerSpacecraft()
		{
			string output = TestProgram.Exec("Print(MoonKAM.ConvertFormattedLatitudeToNumeric(\"12.50° S\") + \" \" + MoonKAM.ConvertFormattedLongitudeToNumeric(\"45.25 w\") + \" \""
				+ " + MoonKAM.ConvertNumericLatitudeToFormatted(-12.5) + \" \" + MoonKAM.ConvertNumericLongitudeToFormatted(45.25) + \" \""
				+ " + MoonKAM.ConvertNumericLatitudeToFormattedSansDegreeSymbol(3) + \" \" + MoonKAM.ConvertNumericLongitudeToFormattedSansDegreeSymbol(-3))");
			Assert.Contains("\n-12.5 -45.25 12.50° S 45.25° E 3.00 N 3.00 W\n", output);
			output = TestProgram.Exec("Print(MoonKAM.ValidLatLon(\"12.50° S\", \"45.25° W\") + \" \" + MoonKAM.ValidLatLon(\"95° N\", \"10° E\") + \" \""
				+ " + MoonKAM.ValidLatLon(\"10° N\", \"181° E\") + \" \" + MoonKAM.ValidLatLon(\"10° X\", \"10° E\") + \" \" + MoonKAM.ValidLatLon(\"N\", \"10 E\"))");
			Assert.Contains("\ntrue false false false false\n", output);

			// a week of orbit files from the server, 2012-03-08 on: GRAIL A on the first four days, GRAIL B after
			string url;
			string folder = Path.Combine(TestProgram.NewFolder(out url), "moonkam");
			Directory.CreateDirectory(folder);
			for (int day = 0; day < 7; day++)
			{
				string date = new DateTime(2012, 3, 8 + day).ToString("yyyy-MM-dd");
				File.WriteAllText(Path.Combine(folder, date + ".xml"), "<moonkam><orbits><orbit num=\"" + (100 + day) + "\" sc=\"GRAIL " + (day < 4 ? "A" : "B")
					+ "\" start_utc=\"" + date + "T01:00:00\" stop_utc=\"" + date + "T03:00:00\" day_start_utc=\"" + date + "T01:00:00\" night_start_utc=\"" + date
					+ "T02:00:00\" deadline=\"" + date + "T00:00:00\" camera_number=\"2\" camera_direction=\"fwd\" camera_lens_size=\"wide\"/></orbits></moonkam>");
			}
			string serverUrl = Application.Get().serverUrl;
			Application.Get().SetServerUrl(url);
			try
			{
				TestProgram.Exec("MoonKAM.PrepareTestData()");
			}
			finally
			{
				Application.Get().SetServerUrl(serverUrl);
			}
			TestProgram.FramesUntil(() => MoonKAM.Get().isDataReady);
			output = TestProgram.Exec("Print(MoonKAM.GetFirstValidOrbitForSpacecraft(\"A\") + \" \" + MoonKAM.GetLastValidOrbitForSpacecraft(\"A\") + \" \""
				+ " + MoonKAM.GetFirstValidOrbitForSpacecraft(\"B\") + \" \" + MoonKAM.GetLastValidOrbitForSpacecraft(\"B\") + \" \" + MoonKAM.GetFirstValidOrbitForSpacecraft(\"C\") + \" \""
				+ " + MoonKAM.GetOrbitInfo(105).cameraDirection + \" \" + MoonKAM.GetOrbitNumberAtSpacecraftAndTime(\"GRAIL A\", MoonKAM.GetOrbitInfo(101).startJ2000 + 60))");
			Assert.Contains("\n100 103 104 106 -1 fwd 101\n", output);
		}

		[Fact]
		public void EyesDatasetAnimationLoadsEachAvailableDateAndTheCalendarGetsTheMissingOnes()
		{
			TestProgram.Start();
			Objects.SystemObject earth = Body("svcEyesEarth");
			string url;
			string folder = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(folder, "data_inventory.txt"),
				"This file is automatically generated by data_inventory.py. Last generation: 2014-05-10\n2014-05-01-2014-05-04\n2014-05-03");
			foreach (string date in new string[] { "0501", "0502", "0504" })
			{
				for (int face = 0; face < 6; face++)
				{
					File.WriteAllBytes(Path.Combine(folder, "sst_" + date + "_" + face + ".png"), Bmp(2));
				}
			}
			Document document = Launch("svcEyes", "<document><datasetAnimation id=\"eyesAnim\" playFrameSynchronous=\"true\"/><calendar id=\"eyesCal\"/></document>");
			try
			{
				string inventory = url + "/data_inventory.txt";
				TestProgram.Exec("EyesOnTheEarth.UpdateDataInventory(\"" + inventory + "\")");
				TestProgram.FramesUntil(() => EyesOnTheEarth.Get().CheckIfDataInventoryExists(inventory));
				TestProgram.Exec("var d = DocumentManager.GetDocumentById(\"svcEyes\"); var anim = d.GetIdentifier(\"eyesAnim\");"
					+ " EyesOnTheEarth.LoadDailyDatasetsForAnimation(\"sst\", \"" + url + "\", d, CreateDateTime(2014, 4, 20, 0, 0, 0, 0, DateTimeKind.Utc),"
					+ " CreateDateTime(2014, 6, 1, 0, 0, 0, 0, DateTimeKind.Utc), EyesOnTheEarth.GetDataInventoryByUrl(\"" + inventory + "\"),"
					+ " \"<dataset id='${NAME}${YEAR}${MONTH}${DAY}' targetBody='svcEyesEarth'><textureSet baseUrl='${DATAFOLDER}/${NAME}_${MONTH}${DAY}'/></dataset>\", anim, \"${NAME}${YEAR}${MONTH}${DAY}\");"
					+ " EyesOnTheEarth.ApplyDataInventoryMissingDatesToCalendar(\"" + inventory + "\", d.GetElementById(\"eyesCal\")); anim.Play();");

				Explorer.Document.Content.DatasetAnimation animation = (Explorer.Document.Content.DatasetAnimation)document.GetIdentifier("eyesAnim");
				Assert.Equal(new string[] { "sst140501", "sst140502", "sst140504" }, animation.frameIds);
				TestProgram.FramesUntil(() => animation.currentFrameIndex == 2);
				Assert.Equal(2, animation.currentFrameIndex);
				Explorer.Document.Content.Dataset dataset = (Explorer.Document.Content.Dataset)document.GetAnimatableContentById("sst140504");
				Assert.True(dataset.isReady && dataset.isApplied);
				Assert.Same(dataset, earth.GetSpheroidBody().dataset);

				Explorer.Document.Interface.Custom.Calendar calendar = (Explorer.Document.Interface.Custom.Calendar)document.GetElementById("eyesCal");
				Assert.Equal(new DateTime(2014, 5, 1), calendar.validDateRangeStart);
				Assert.Equal(new DateTime(2014, 5, 4), calendar.validDateRangeEnd);
				// the calendar keeps its missing dates to itself (it draws them disabled)
				object missing = typeof(Explorer.Document.Interface.Custom.Calendar).GetField("missingDates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(calendar);
				Assert.Equal(new DateTime[] { new DateTime(2014, 5, 3) }, ((List<DateTime>)missing).ToArray());

				Assert.Contains("<node date=\"140502\"/>\n<node date=\"140504\"/>\n</hierarchyDataSource>", EyesOnTheEarth.Get().MakeImageGalleryHierarchy(inventory, 0, 2));
			}
			finally
			{
				Close(document);
				earth.Dispose();
			}
		}

		[Fact]
		public void EyesShortcutUriIsShortenedLocallyAndItsFlagsParse()
		{
			TestProgram.Start();
			Objects.SystemObject earth = Body("svcShortcutEarth");
			Document document = Launch("svcShortcut", "<document><string name=\"climateEventExlink\" value=\"\"/><bool name=\"currentlyOnImagePatch\" value=\"true\"/>"
				+ "<string name=\"currentIotdId\" value=\"iotd7\"/><string name=\"vitalSignExlink\" value=\"\"/><string name=\"activeDatasetGroupExlink\" value=\"\"/>"
				+ "<string name=\"activeDatasetExlink\" value=\"Wavelength!EYES sst\"/><string name=\"activeDatasetModeExlink\" value=\"\"/>"
				+ "<string name=\"datasetDateRangeStartExlink\" value=\"2014:05\"/><string name=\"datasetDateRangeEndExlink\" value=\"\"/>"
				+ "<bool name=\"topographyIsOn\" value=\"false\"/><script id=\"ToggleTopography\">topographyIsOn = !topographyIsOn;</script></document>");
			// Eyes on the Earth's interface is the program's first document
			Document first = DocumentManager.Get().activeDocuments[0];
			SwapDocuments(first, document);
			Camera.Camera camera = Application.Get().mainCamera;
			string cameraState = camera.Encode();
			string launchUrl = Application.Get().launchURL;
			EyesOnTheEarth eyes = EyesOnTheEarth.Get();
			string shortener = eyes.urlShortener;
			try
			{
				using (Stub stub = new Stub("shortener"))
				{
					// the camera's state with the body as its follow target
					camera.Decode("A" + earth.id + cameraState.Substring(cameraState.IndexOf(',')));
					TestProgram.Exec("Application.launchURL = \"http://eyes.test/earth\"; EyesOnTheEarth.urlShortener = \"" + stub.url + "v3/shorten?format=txt&longUrl=\";"
						+ " EyesOnTheEarth.ParseURIFlags(\"110\"); EyesOnTheEarth.CreateShortcutURI();");
					Assert.True(camera.isUsingAnaglyphic);
					Assert.Equal(true, document.GetIdentifier("topographyIsOn"));
					TestProgram.FramesUntil(() => Application.Get().shortcutIsReady);

					string line = stub.Find("shortened");
					Assert.StartsWith("http://eyes.test/earth?&utc=", line.Split(' ')[2]);
					Assert.Contains("&objectid=svcShortcutEarth&currentIotdId=iotd7&activeDatasetExlink=Wavelength!EYES%20sst&datasetDateRangeStartExlink=2014:05&flags=110", line);
					Assert.Equal(stub.url + line.Split(' ')[1], Application.Get().shortcutURI);
				}
			}
			finally
			{
				camera.isUsingAnaglyphic = false;
				camera.Decode(cameraState);
				Application.Get().launchURL = launchUrl;
				eyes.urlShortener = shortener;
				SwapDocuments(document, first);
				Close(document);
				earth.Dispose();
			}
		}

		[Fact]
		public void DsnStateChangesReachTheSyncPeerAndDsnLinesSetTheState()
		{
			TestProgram.Start();
			TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
			peer.Start();
			DsnSync dsn = DsnSync.Get();
			try
			{
				Task<TcpClient> accept = peer.AcceptTcpClientAsync();
				using (TcpClient launcher = new TcpClient("127.0.0.1", TestProgram.port))
				{
					NetworkStream program = launcher.GetStream();
					byte[] lines = Encoding.UTF8.GetBytes("AddSync 127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port + "\n"
						+ "exec DsnSync.activeSpacecraftId = \"VGR1\"; DsnSync.activeSiteName = \"mdscc\"; DsnSync.activeDishName = \"DSS63\"; DsnSync.activeViewIndex = 2;\n");
					program.Write(lines, 0, lines.Length);
					TestProgram.FramesUntil(() => accept.IsCompleted);
					NetworkStream stream = accept.Result.GetStream();
					StringBuilder received = new StringBuilder();
					byte[] buffer = new byte[4096];
					Func<string, bool> receivedLine = text =>
					{
						while (stream.DataAvailable)
						{
							received.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
						}
						return received.ToString().EndsWith(text + "\n");
					};
					TestProgram.FramesUntil(() => receivedLine("dsn VGR1 mdscc DSS63 2"));
					Assert.EndsWith("\ndsn VGR1 mdscc DSS63 2\n", received.ToString());

					// a sync line from a peer sets the state without sending it on
					lines = Encoding.UTF8.GetBytes("dsn MRO cdscc DSS43 1\n");
					program.Write(lines, 0, lines.Length);
					TestProgram.FramesUntil(() => dsn.activeViewIndex == 1);
					Assert.Equal("MRO cdscc DSS43", dsn.activeSpacecraftId + " " + dsn.activeSiteName + " " + dsn.activeDishName);
					TestProgram.Exec("DsnSync.activeViewIndex = 3");
					TestProgram.FramesUntil(() => receivedLine("dsn MRO cdscc DSS43 3"));
					Assert.EndsWith("\ndsn VGR1 mdscc DSS63 2\ndsn MRO cdscc DSS43 3\n", received.ToString());
					accept.Result.Dispose();
				}
			}
			finally
			{
				peer.Stop();
				dsn._activeSpacecraftId = dsn._activeSiteName = dsn._activeDishName = string.Empty;
				dsn._activeViewIndex = 0;
			}
		}

		[Fact]
		public void AnalyticsSessionAndTheOverlaysBenchmarkReachTheLocalCollector()
		{
			Player.Scene scene = TestProgram.Start();
			DownloadManagerDebug overlay = scene.gameObject.GetComponent<DownloadManagerDebug>();
			string baseUrl = new Explorer.Utility.Analytics().baseURL;
			using (Stub collector = new Stub("analytics"))
			using (TcpClient launcher = new TcpClient("127.0.0.1", TestProgram.port))
			{
				try
				{
					TestProgram.Exec("Application.analytics.baseURL = \"" + collector.url + "analytics/event\"; Application.analytics.GetSession();");
					TestProgram.FramesUntil(() => collector.Count("session") > 0);
					byte[] recv = Encoding.UTF8.GetBytes("recv\n");
					launcher.GetStream().Write(recv, 0, recv.Length);
					TestProgram.FramesUntil(() => NetworkManager.Get().hasRecievers);

					// KeypadPlus hides the overlay and shows it again; its counters run over every frame
					bool shown = overlay.isActive;
					for (int press = 0; press < 2; press++)
					{
						UnityEngine.Input.SetKey(KeyCode.KeypadPlus, true);
						TestProgram.Frames(1);
						UnityEngine.Input.SetKey(KeyCode.KeypadPlus, false);
						TestProgram.Frames(1);
						Assert.Equal(press == 0 ? !shown : shown, overlay.isActive);
					}
					DownloadManagerDebug.ResetCounter(0);
					TestProgram.Frames(30);
					Assert.Equal(30, DownloadManagerDebug._frames[0]);
					Assert.Equal(1f / Player.Scene.frameRate, DownloadManagerDebug._mins[0], 5);
					Assert.Equal(1f / Player.Scene.frameRate, DownloadManagerDebug._maxs[0], 5);
					TestProgram.Exec("Application.analytics.OnBenchmark(12.5, -77); Application.analytics.EndSession();");
					string counters = "30," + DownloadManagerDebug._avgs[0] + "," + DownloadManagerDebug._mins[0] + "," + DownloadManagerDebug._maxs[0];
					string[] events = { "'Platform: ", "'CPU: ", "'GPU: ", "'Caps: ", "'benchmarkHash_77' ", "'benchmarkStart' 12.5",
						"'benchmarkFrames' 30", "'benchmarkAvg' " + DownloadManagerDebug._avgs[0], "'benchmarkMax' " + DownloadManagerDebug._maxs[0], "'sessionEnd' " };
					StringBuilder received = new StringBuilder();
					byte[] buffer = new byte[4096];
					TestProgram.FramesUntil(() =>
					{
						while (launcher.GetStream().DataAvailable)
						{
							received.Append(Encoding.UTF8.GetString(buffer, 0, launcher.GetStream().Read(buffer, 0, buffer.Length)));
						}
						return received.ToString().Contains("\n") && Array.TrueForAll(events, e => collector.Count(e) > 0);
					});
					Assert.Contains("extcall/Benchmark/77,12.5," + counters + "\n", received.ToString());
					foreach (string sent in events)
					{
						Assert.True(collector.Count(sent) == 1, sent + " once in:\n" + collector);
					}
				}
				finally
				{
					TestProgram.Exec("Application.analytics.baseURL = \"" + baseUrl + "\"");
				}
			}
		}

		[Fact]
		public void ProfilingWritesTheSectionsTimingsToProfileOut()
		{
			TestProgram.Start();
			string url;
			string folder = TestProgram.NewFolder(out url);
			string workingFolder = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(folder);
			try
			{
				P.enabled = true;
				P.InitReceiver();
				TestProgram.Frames(3);
				P.Dump();
			}
			finally
			{
				P.enabled = false;
				Directory.SetCurrentDirectory(workingFolder);
			}

			// profile.out: the ids of __init, __end, __frame, __dump, __drop; each string once after __init with its id;
			// then each section's start and each __end with its time, __drop with a count
			BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(folder, "profile.out")));
			int init = reader.ReadInt32(), end = reader.ReadInt32(), frame = reader.ReadInt32(), dump = reader.ReadInt32(), drop = reader.ReadInt32();
			Dictionary<int, string> names = new Dictionary<int, string>();
			Stack<KeyValuePair<string, float>> open = new Stack<KeyValuePair<string, float>>();
			List<string> sections = new List<string>();
			for (int id = reader.ReadInt32(); id != init; id = reader.ReadInt32())
			{
				names[id] = ReadString(reader);
			}
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				int id = reader.ReadInt32();
				if (id == init)
				{
					string name = ReadString(reader);
					names[id = reader.ReadInt32()] = name;
				}
				else if (id == drop)
				{
					reader.ReadInt32();
					continue;
				}
				float time = reader.ReadSingle();
				if (id == end)
				{
					KeyValuePair<string, float> section = open.Pop();
					Assert.True(time >= section.Value);
					sections.Add(section.Key);
				}
				else if (id != frame && id != dump)
				{
					open.Push(new KeyValuePair<string, float>(names[id], time));
				}
			}
			reader.Dispose();
			Assert.Empty(open);
			Assert.Equal(3, sections.FindAll(s => s == "Network").Count);
			Assert.Equal(3, sections.FindAll(s => s == "Update").Count);
			Assert.Equal("Network", sections[sections.IndexOf("Update") - 1]);
			Assert.Contains("OnGUI", sections);
		}

		static string ReadString(BinaryReader reader)
		{
			StringBuilder text = new StringBuilder();
			for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
			{
				text.Append((char)b);
			}
			return text.ToString();
		}

		[Fact]
		public void BlobStoreFetchesThroughTheLocalStoreAndThenFromTheCache()
		{
			TestProgram.Start();
			string url;
			string store = TestProgram.NewFolder(out url);
			Directory.CreateDirectory(Path.Combine(store, "maps"));
			File.WriteAllText(Path.Combine(store, "maps", "earth.txt"), "blue marble");
			File.WriteAllText(Path.Combine(store, "maps", "mars.txt"), "red planet");
			string cache = TestProgram.NewFolder(out url);
			DownloadManager manager = DownloadManager.Get();
			string oldCache = manager.cache;
			using (Stub blobs = new Stub("blobstore", store))
			{
				try
				{
					ApplicationAgent.socketApplication.SetCache(cache);
					ApplicationAgent.socketApplication.SetBlob("http://blobtest.invalid/data/~" + blobs.url);
					ApplicationAgent.socketApplication.SetBlob(blobs.url.Replace("http://", "blob://") + "~" + blobs.url);

					// through get.py, then HEAD's x-amz-meta-blob; each blob is fetched by its id, kept in the cache, then read from there
					foreach (string file in new string[] { "http://blobtest.invalid/data/maps/earth.txt", blobs.url + "maps/mars.txt" })
					{
						string text = File.ReadAllText(Path.Combine(store, "maps", Path.GetFileName(file)));
						for (int fetch = 0; fetch < 2; fetch++)
						{
							WWW got = null;
							manager.AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, file, null, (download, webObject) => got = webObject, download => Assert.Fail("failed " + file));
							TestProgram.FramesUntil(() => got != null);
							Assert.Equal(text, got.text);
							Assert.Equal(fetch == 0 ? blobs.url + Sha256(text) : "file://" + Path.Combine(cache, Sha256(text)), got.url);
							TestProgram.FramesUntil(() => blobs.Count("blob " + Sha256(text)) > 0);
							Assert.Equal(1, blobs.Count("blob " + Sha256(text)));
						}
					}
					Assert.Equal(2, blobs.Count("get.py 1 paths"));
				}
				finally
				{
					// a folder that does not exist leaves the downloads without a cache again
					manager.cache = oldCache ?? Path.Combine(cache, "gone");
				}
			}
		}

		[Fact]
		public void MetaserverFetchesByContentAddressAndKeepsADiskCache()
		{
			TestProgram.Start();
			string url;
			string files = TestProgram.NewFolder(out url);
			string tile = "tile bytes", tileName = "sha256z" + Sha256("tile bytes");
			string manifest = "output-0-0-0.jpg,10," + tileName + "\n", manifestName = "sha256z" + Sha256(manifest);
			File.WriteAllText(Path.Combine(files, "tile.jpg"), tile);
			File.WriteAllText(Path.Combine(files, "manifest.txt"), manifest);
			string cache = Path.Combine(TestProgram.NewFolder(out url), "explorer.cache") + "/";
			string provider = metaserver.file_providers[0], cachePath = metaserver.cachepath;
			using (Stub store = new Stub("filestore", files))
			{
				try
				{
					TestProgram.Exec("SetIndex(metaserver.file_providers, \"" + store.url + "\", 0); metaserver.cachepath = \"" + cache + "\";");
					bool listed = false;
					metaserver.get_manifest(manifestName, () => listed = true, null);
					TestProgram.FramesUntil(() => listed);
					Assert.Equal(tileName, metaserver.get_manifest_file_natname(manifestName, "output-0-0-0.jpg"));

					for (int fetch = 0; fetch < 2; fetch++)
					{
						WWW got = null;
						metaserver.get_file(DownloadQueueLocation.Front, DownloadPriority.High, tileName, null, (download, webObject) => got = webObject, null);
						TestProgram.FramesUntil(() => got != null);
						Assert.Equal(tile, got.text);
						Assert.Equal(fetch == 0 ? store.url + tileName : "file://" + cache + tileName, got.url);
					}
					Assert.Equal(tile, File.ReadAllText(cache + tileName));
					Assert.Equal(1, store.Count("sent /file/" + tileName));
					// bytes that do not match their name fail and are not cached
					string wrongName = "sha256z" + Sha256("other bytes");
					File.WriteAllText(Path.Combine(files, wrongName), "changed bytes");
					bool failed = false;
					metaserver.get_file(DownloadQueueLocation.Front, DownloadPriority.High, "file://" + files + "/" + wrongName, null, null, download => failed = true);
					TestProgram.FramesUntil(() => failed);
					Assert.True(failed);
					Assert.False(File.Exists(cache + wrongName));
					// a manifest that failed to come is fetched again when asked for again
					string laterName = "sha256z" + Sha256(manifest + "\n"), later = "file://" + files + "/" + laterName;
					failed = false;
					metaserver.get_manifest(later, null, () => failed = true);
					TestProgram.FramesUntil(() => failed);
					File.WriteAllText(Path.Combine(files, laterName), manifest + "\n");
					listed = false;
					metaserver.get_manifest(later, () => listed = true, null);
					TestProgram.FramesUntil(() => listed);
					Assert.Equal(tileName, metaserver.get_manifest_file_natname(later, "output-0-0-0.jpg"));
				}
				finally
				{
					metaserver.file_providers[0] = provider;
					metaserver.cachepath = cachePath;
				}
			}
		}

		[Fact]
		public void ProgressiveStreamingTextureEndsWithItsFullResolutionLevel()
		{
			TestProgram.Start();
			string url;
			string folder = TestProgram.NewFolder(out url);
			File.WriteAllBytes(Path.Combine(folder, "small_earth.bmp"), Bmp(2));
			File.WriteAllBytes(Path.Combine(folder, "full_earth.bmp"), Bmp(4));
			GameObject gameObject = new GameObject("svcStreamingTexture");
			Material material = new Material(Shader.Find("Diffuse"));
			ProgressiveStreamingTexture streaming = gameObject.AddComponent<ProgressiveStreamingTexture>();
			streaming.baseUrl = url;
			streaming.textureLevelsCommaSeparated = "/small_,/full_";
			streaming.textureName = "earth.bmp";
			streaming.targetMaterial = material;
			try
			{
				TestProgram.FramesUntil(() => material.mainTexture != null);
				Assert.Equal(2, material.mainTexture.width);
				TestProgram.FramesUntil(() => gameObject.GetComponent<ProgressiveStreamingTexture>() == null);
				Assert.Equal(4, material.mainTexture.width);
				Assert.True(streaming.IsDone);
			}
			finally
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}
}
