using System.Collections.Generic;
using System.IO;
using Common.Xml;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// Downloads through DownloadManager (pumped by the scene's DownloadManagerAgent), XML, parameters.
	public class FoundationTests
	{
		[Fact]
		public void DownloadHandsItsBytesToTheDoneDelegate()
		{
			string url;
			string folder = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
			string received = null;
			DownloadManager.Get().AddDownload(DownloadQueueLocation.End, DownloadPriority.Medium, url + "/a.txt", null,
				(download, www) => received = www.text, null);

			TestProgram.FramesUntil(() => received != null);

			Assert.Equal("hello", received);
		}

		[Fact]
		public void MissingFileEndsInTheFailDelegateAfterItsTries()
		{
			string url;
			TestProgram.NewFolder(out url);
			int starts = 0;
			bool failed = false;
			DownloadManager.Get().AddDownload(DownloadQueueLocation.End, DownloadPriority.Medium, url + "/missing.txt",
				(download, www) => starts++, (download, www) => Assert.Fail("done"), download => failed = true, 3);

			TestProgram.FramesUntil(() => failed);

			Assert.True(failed);
			Assert.Equal(3, starts);
		}

		[Fact]
		public void FrontOfTheQueueIsFetchedFirst()
		{
			string url;
			string folder = TestProgram.NewFolder(out url);
			List<string> order = new List<string>();
			foreach (string name in new string[] { "low", "urgent", "front" })
			{
				File.WriteAllText(Path.Combine(folder, name), name);
			}
			int maxDownloads = DownloadManager.Get().maxDownloads;
			DownloadManager.Get().maxDownloads = 1;
			try
			{
				DownloadManager.Get().AddDownload(DownloadQueueLocation.End, DownloadPriority.Low, url + "/low", (d, w) => order.Add("low"), null);
				DownloadManager.Get().AddDownload(DownloadQueueLocation.End, DownloadPriority.Urgent, url + "/urgent", (d, w) => order.Add("urgent"), null);
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.Low, url + "/front", (d, w) => order.Add("front"), null);

				TestProgram.FramesUntil(() => order.Count == 3);
			}
			finally
			{
				DownloadManager.Get().maxDownloads = maxDownloads;
			}

			Assert.Equal(new string[] { "front", "urgent", "low" }, order.ToArray());
		}

		[Fact]
		public void XmlGivesElementsAndTypedAttributesWithDefaults()
		{
			XmlElement root = XmlParser.Parse(
				"<scene><object id=\"earth\" radius=\"6371.5\" count=\"3\" visible=\"false\" position=\"1, 2.5, -3\" color=\"1, 0.5, 0\" start=\"2000-01-01T11:58:55.816\">" +
				"<name>Earth</name><label/><label/></object></scene>", "file:///scene.xml", false);

			XmlElement earth = root.GetFirstElem("scene").GetFirstElem("object");
			Assert.Equal("earth", XmlParser.ParseStringAttribute("id", earth));
			Assert.Equal(6371.5, XmlParser.ParseDoubleAttribute("radius", earth, 0));
			Assert.Equal(3, XmlParser.ParseIntAttribute("count", earth, 0));
			Assert.False(XmlParser.ParseBoolAttribute("visible", earth, true));
			Assert.Equal(new Vector3d(1, 2.5, -3), XmlParser.ParseVector3dAttribute("position", earth, Vector3d.zero));
			Assert.Equal(new Color(1, 0.5f, 0, 1), XmlParser.ParseColorAttribute("color", earth, Color.black));
			Assert.Equal(0, XmlParser.ParseUtcAttribute("start", earth, -1), 3);
			Assert.Equal("Earth", XmlParser.ParseStringElement("name", earth, string.Empty));
			Assert.Equal(2, earth["label"].Count);
			Assert.Null(earth["moon"]);

			Assert.Equal(7f, XmlParser.ParseFloatAttribute("missing", earth, 7f));
			Assert.Equal(5, XmlParser.ParseIntAttribute("radius", earth, 5));
			Assert.Equal(Vector3.one, XmlParser.ParseVector3Attribute("id", earth, Vector3.one));
			Assert.Throws<System.Xml.XmlException>(() => XmlParser.Parse("<scene><object></scene>", "bad.xml", false));
		}

		[Fact]
		public void PlayerSendsParametersToTheSceneComponents()
		{
			Player.Scene scene = TestProgram.Start();

			scene.Send("SetMaxDownloads=7");
			Assert.Equal(7, DownloadManager.Get().maxDownloads);
			scene.Send("SetMaxDownloads=abc");
			Assert.Equal(7, DownloadManager.Get().maxDownloads);
			scene.Send("SetMaxDownloads=12");
		}
	}
}
