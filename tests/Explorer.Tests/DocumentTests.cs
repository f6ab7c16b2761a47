using System;
using System.IO;
using Common.Xml;
using Explorer.Document;
using Explorer.Document.Content;
using Explorer.Document.Interface.Floating;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	using Document = Explorer.Document.Document;

	// Documents launched as the program launches them, run, laid out, clicked and typed into.
	public class DocumentTests
	{
		// Writes the document into a new folder, launches it through a DocumentDescription, runs frames until it is active.
		static Document Launch(string id, string xml)
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(path, id + ".xml"), xml);
			new DocumentDescription(id, url + "/" + id + ".xml", "").Launch();
			TestProgram.FramesUntil(() => Array.Exists(DocumentManager.Get().activeDocuments, d => d.id == id));
			return DocumentManager.Get().GetDocumentById(id);
		}

		static void Has(string text, string part)
		{
			Assert.True(text.Contains(part), "'" + part + "' not in:\n" + text);
		}

		static void Close(params Document[] documents)
		{
			foreach (Document document in documents)
			{
				document.isDone = true;
			}
			TestProgram.Frames(1);
		}

		[Fact]
		public void LoadRunsScriptsAndKeepsDocumentsApart()
		{
			Document first = null;
			string output = TestProgram.Output(() => first = Launch("docLoadA", "<document onLoad='loads = loads + 1; Print(\"loaded \" + document.id); while (steps &lt; 3) { yield; steps = steps + 1; }'>"
				+ "<int name='loads' value='0'/><int name='steps' value='0'/></document>"));
			Has(output, "loaded docLoadA");
			// the onLoad script yielded: it goes on one step a frame
			Assert.Equal(0, first.GetIdentifier("steps"));
			TestProgram.Frames(1);
			Assert.Equal(1, first.GetIdentifier("steps"));
			TestProgram.Frames(3);
			Assert.Equal(3, first.GetIdentifier("steps"));
			Assert.Equal(1, first.GetIdentifier("loads"));
			Has(TestProgram.Exec("var d = DocumentManager.GetDocumentById(\"docLoadA\"); Print(d.id + \" \" + d.GetIdentifier(\"loads\"))"), "docLoadA 1");

			Document second = Launch("docLoadB", "<document><script id='s'>x = 1;</script></document>");
			Assert.Same(first, DocumentManager.Get().GetDocumentById("docLoadA"));
			Assert.Contains(first, DocumentManager.Get().activeDocuments);
			Assert.Contains(second, DocumentManager.Get().activeDocuments);

			Document bad = null;
			output = TestProgram.Output(() => bad = Launch("docLoadBad", "<document><window id='w'></document>"));
			Has(output, "Document 'docLoadBad' (");
			Has(output, "is not well formed");
			Assert.Same(first, DocumentManager.Get().GetDocumentById("docLoadA"));
			Assert.Contains(first, DocumentManager.Get().activeDocuments);
			Close(first, second, bad);
			Assert.Null(DocumentManager.Get().GetDocumentById("docLoadA"));
		}

		[Fact]
		public void LayoutAnchorsTransitionsAndStyles()
		{
			Document doc = Launch("docLayout", "<document>"
				+ "<style id='title'><font name='Futura' size='20'/><normal textColor='1, 0, 0, 1'/>"
				+ "<internalPadding left='2' right='3' top='4' bottom='5'/><textAlignment horizontal='right' vertical='bottom'/></style>"
				+ "<window id='main' width='400' height='300' anchorPosition='0.5, 0.5' anchorLocation='0.5, 0.5'>"
				+ "<label id='corner' text='Hi there' width='100' height='20' anchorPosition='1, 1' anchorLocation='1, 1' offset='-10, -5' style='title'/>"
				+ "</window></document>");
			TestProgram.Frames(1);
			Label corner = (Label)doc.GetElementById("corner");
			Window main = (Window)doc.GetElementById("main");
			Assert.Equal(new Rect(312, 234, 400, 300), main.rectComponent.rect);
			Assert.Equal(new Rect(290, 275, 100, 20), corner.rectComponent.rect);

			GUIStyle style = corner.style;
			Assert.Equal("Futura 20", style.font.name);
			Assert.Equal(Color.red, style.normal.textColor);
			Assert.Equal(new[] { 2, 3, 4, 5 }, new[] { style.padding.left, style.padding.right, style.padding.top, style.padding.bottom });
			Assert.Equal(TextAnchor.LowerRight, style.alignment);
			// eight glyphs half the font size wide, a line 1.2 times its size high, and the padding
			Assert.Equal(new Vector2(85, 33), doc.GetStyleById("title").CalculateSize(corner));

			main.widthControl.TransitionTo(500, 2);
			TestProgram.Frames(10);
			Assert.InRange(main.width, 401f, 499f);
			TestProgram.Frames(30);
			Assert.Equal(new Rect(262, 234, 500, 300), main.rectComponent.rect);
			Assert.Equal(new Rect(390, 275, 100, 20), corner.rectComponent.rect);
			Close(doc);
		}

		[Fact]
		public void ScriptsDriveTransitionControllers()
		{
			Document doc = null;
			string output = TestProgram.Output(() => doc = Launch("docControl", "<document onLoad='grow.widthControl.TransitionTo(300, 2); "
				+ "Print(Application.mainCamera.fieldOfViewControl.GetValue());'><label id='grow' text='grows' width='100' height='20'/></document>"));
			Assert.EndsWith(Application.Get().mainCamera.fieldOfView + "\n", output);
			Label grow = (Label)doc.GetElementById("grow");
			TestProgram.Frames(10);
			Assert.InRange(grow.width, 101f, 299f);
			TestProgram.Frames(30);
			Assert.Equal(300f, grow.width);
			Close(doc);
		}

		// The mouse moves to a point of the GUI (y down), then clicks there (a click spans two frames).
		static void Click(float x, float y)
		{
			Input.mousePosition = new Vector3(x, Screen.height - y, 0);
			TestProgram.Frames(1);
			Input.SetMouseButton(0, true);
			TestProgram.Frames(1);
			Input.SetMouseButton(0, false);
			TestProgram.Frames(1);
		}

		[Fact]
		public void ControlsAnswerInput()
		{
			Document doc = Launch("docControls", "<document><int name='clicks' value='0'/><int name='flips' value='0'/><script id='flip'>flips = flips + 1;</script><string name='typed' value=''/>"
				+ "<window id='cw' width='400' height='300' offset='100, 100' isDraggable='false'>"
				+ "<button id='ok' text='OK' width='80' height='30' offset='10, 10' onClick='clicks = clicks + 1; Print(element.id);'/>"
				+ "<toggleButton id='tog' width='20' height='20' offset='10, 50' onClick='flip'/>"
				+ "<textField id='field' width='100' height='20' offset='10, 80' onChange='typed = element.text;'/>"
				+ "<horizontalSlider id='rate' width='100' height='20' offset='10, 110' leftValue='-10' rightValue='10' dataSource='timeRateLinearSlider'/>"
				+ "<textArea id='area' width='100' height='40' offset='10, 140' onChange='typed = element.text;'/>"
				+ "</window></document>");
			TestProgram.Frames(1);
			double timeRate = TimeManager.Get().timeRate;
			try
			{
				Assert.Equal("ok", TestProgram.Output(() => Click(115, 115)).Trim());
				Assert.Equal(1, doc.GetIdentifier("clicks"));
				Click(115, 155);
				Assert.True(doc.GetElementById("tog").state);
				Assert.Equal(1, doc.GetIdentifier("flips"));
				Click(115, 185);
				Input.Type("ab");
				TestProgram.Frames(1);
				Assert.Equal("ab", doc.GetIdentifier("typed"));
				Click(115, 255);
				Input.Type("cd");
				TestProgram.Frames(1);
				Assert.Equal("cd", doc.GetIdentifier("typed"));
				Click(185, 215);
				Assert.Equal(5.0, TimeManager.Get().timeRate, 3);
			}
			finally
			{
				Input.mousePosition = Vector3.zero;
				TimeManager.Get().timeRate = timeRate;
				Close(doc);
			}
		}

		[Fact]
		public void InputLinesPressAButtonAndDragASlider()
		{
			Document doc = Launch("docLines", "<document><window id='lw' width='300' height='100' offset='100, 100' isDraggable='false'>"
				+ "<button id='go' text='Go' width='80' height='30' offset='10, 10' onClick='Print(\"pressed \" + element.id);'/>"
				+ "<horizontalSlider id='rate' width='200' height='20' offset='10, 60' leftValue='-10' rightValue='10' dataSource='timeRateLinearSlider'/>"
				+ "</window></document>");
			double timeRate = TimeManager.Get().timeRate;
			try
			{
				// lines are in screen pixels, y up: the button at (150, 125) of the GUI, the slider dragged from its middle
				// (210, 170) to 9/10 of its width (290, 170)
				Has(TestProgram.Output(() => TestProgram.Lines("mouse 150 643", "press Mouse0", "release Mouse0")), "pressed go");
				TestProgram.Lines("mouse 210 598", "press Mouse0", "mouse 250 598", "mouse 290 598", "release Mouse0");
				Assert.Equal(8.0, TimeManager.Get().timeRate, 3);
			}
			finally
			{
				Input.mousePosition = Vector3.zero;
				TimeManager.Get().timeRate = timeRate;
				Close(doc);
			}
		}

		[Fact]
		public void ListViewRepeatsItsTemplateOverASearch()
		{
			TestProgram.Start();
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><object id='docListB' displayName='B'/><object id='docListA' displayName='A'/></scene>", "test", false));
			Document doc = Launch("docList", "<document><string name='names' value=''/>"
				+ "<listView id='list' width='200' height='100' offset='10, 10' preItemRender='itemLabel.text = item.objectId; names = names + item.objectId + \",\";'>"
				+ "<data type='search' search='docList' by='id' sort='name'/>"
				+ "<item height='20'><label id='itemLabel' width='100' height='20'/></item><spacer height='5'/>"
				+ "</listView></document>");
			TestProgram.Frames(1);
			doc.AddEnvironmentVariable("names", "");
			TestProgram.Frames(1);
			try
			{
				Assert.Equal("docListA,docListB,", doc.GetIdentifier("names"));
				Assert.Equal(45f, ((ListView)doc.GetElementById("list")).lastTotalHeight);
				Assert.Equal("docListB", doc.GetElementById("itemLabel").text);
			}
			finally
			{
				Close(doc);
				Application.Get().GetObjectById("docListA").Dispose();
				Application.Get().GetObjectById("docListB").Dispose();
			}
		}

		[Fact]
		public void ContentRunsTimersAddsObjectsAndListsDocuments()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			File.WriteAllText(Path.Combine(path, "feed.xml"), "<rss><channel><item><title>News</title><link>http://127.0.0.1/news</link><pubDate>today</pubDate></item></channel></rss>");
			TestProgram.Start();
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><object id='docContentParent'/></scene>", "test", false));
			Document doc = Launch("docContent", "<document onLoad='t.timer.Start();'><bool name='done' value='false'/>"
				+ "<documentTimer id='t' startingTime='0' endingTime='0.1' onFinish='done = true;'/>"
				+ "<object id='docContentObject' displayName='Injected' parent='docContentParent' position='1, 2, 3'/>"
				+ "<contentList id='contents'><content><name>Tour A</name><document id='tourA' url='" + url + "/a.xml'/></content>"
				+ "<rss url='" + url + "/feed.xml'/></contentList></document>");
			ContentList contents = (ContentList)doc.GetIdentifier("contents");
			try
			{
				Assert.Equal(false, doc.GetIdentifier("done"));
				TestProgram.FramesUntil(() => (bool)doc.GetIdentifier("done") && contents.count == 2);
				Assert.Equal(true, doc.GetIdentifier("done"));
				Assert.Equal(0.1, ((DocumentTimer)doc.GetIdentifier("t")).timer.time);

				Explorer.Objects.SystemObject injected = Application.Get().GetObjectById("docContentObject");
				Assert.Same(Application.Get().GetObjectById("docContentParent"), injected.parent);
				Assert.Equal("Injected", injected.displayName);

				Assert.Equal(new[] { "tourA Tour A " + url + "/a.xml", "http://127.0.0.1/news News today" },
					contents.contentList.ConvertAll(d => d.id + " " + d.name + " " + (d.url.EndsWith("link_opener.xml") ? d.description : d.url)).ToArray());
			}
			finally
			{
				Close(doc);
			}
			Assert.Null(Application.Get().GetObjectById("docContentObject"));
			Application.Get().GetObjectById("docContentParent").Dispose();
		}

		[Fact]
		public void ClickingAnObjectRunsTheDocumentsScript()
		{
			TestProgram.Frames(1);
			Explorer.Camera.Camera camera = Application.Get().mainCamera;
			Vector3d ahead = camera.position + (Vector3d)(camera.rotation * Vector3.forward) * 10000.0;
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><object id='docClickTarget' position='" + ahead.x + ", " + ahead.y + ", " + ahead.z
				+ "' objectRadius='1000'><spheroidBody equatorialRadius='1000' polarRadius='1000'/></object></scene>", "test", false));
			Document doc = Launch("docClick", "<document onObjectLeftClicked='clicked = clickedObject.id;' onObjectMouseEnter='entered = mouseOverObject.id;'"
				+ " onBackgroundLeftClicked='clicked = \"background\";'><string name='clicked' value=''/><string name='entered' value=''/>"
				+ "<button id='cover' text='Cover' tooltip='covers it' width='40' height='40' anchorPosition='0.5, 0.5' anchorLocation='0.5, 0.5'"
				+ " enabled='false' onClick='clicked = element.id;'/></document>");
			try
			{
				Click(Screen.width / 2, Screen.height / 2);
				Assert.Equal("docClickTarget", doc.GetIdentifier("entered"));
				Assert.Equal("docClickTarget", doc.GetIdentifier("clicked"));
				Assert.False(InterfaceManager.Get().hasHover);
				Click(10, 10);
				Assert.Equal("background", doc.GetIdentifier("clicked"));

				// a button over the object takes the hover and the click
				doc.GetElementById("cover").isEnabled = true;
				Click(Screen.width / 2, Screen.height / 2);
				Assert.Equal("cover", doc.GetIdentifier("clicked"));
				Assert.Equal(new[] { "docClick", "cover", "covers it" }, new[] { InterfaceManager.Get().hoverDocument, InterfaceManager.Get().hoverElement, InterfaceManager.Get().tooltip });
			}
			finally
			{
				Input.mousePosition = Vector3.zero;
				SelectionManager.Get().Select(null);
				Close(doc);
				Application.Get().GetObjectById("docClickTarget").Dispose();
			}
		}

		// A 1x1 PNG pic.png and a sound beep.wav.
		static void WritePictureAndSound(string path)
		{
			File.WriteAllBytes(Path.Combine(path, "pic.png"), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
			File.WriteAllBytes(Path.Combine(path, "beep.wav"), new byte[] { 82, 73, 70, 70 });
		}

		[Fact]
		public void ContentUrlsWrittenWithTheServerUrlLoad()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			WritePictureAndSound(path);
			File.WriteAllText(Path.Combine(path, "feed.xml"), "<rss><channel><item><title>News</title><link>http://127.0.0.1/news</link></item></channel></rss>");
			TestProgram.Start();
			string server = Application.Get().serverUrl;
			Application.Get().serverUrl = url;
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene><object id='docUrlBody' objectRadius='1000' position='-3e12, 0, 0'><spheroidBody/></object></scene>", "test", false));
			Document doc = Launch("docUrls", "<document><audio id='beep' url='$SERVERURL/beep.wav'/><audio id='gone' url='$SERVERURL/no-such.wav'/>"
				+ "<contentList id='contents'><content><name>Tour</name><thumbnail url='$SERVERURL/pic.png'/><document id='docUrlTour' url='$SERVERURL/a.xml'/></content>"
				+ "<rss url='$SERVERURL/feed.xml'/></contentList><object id='docUrlObject' parent='docUrlBody'><descriptions><thumbnail url='$SERVERURL/pic.png'/></descriptions></object>"
				+ "<dataset id='ds' targetBody='docUrlBody' dataTexUrl='$SERVERURL/pic.png'><textureSet baseUrl='$SERVERURL/ds'/></dataset>"
				+ "<dataPatch id='docUrlPatch' targetBody='docUrlBody' date='2012-03-04' upperLeft='10,20' lowerLeft='0,20' upperRight='10,30' lowerRight='0,30'"
				+ " texUrl='$SERVERURL/pic.png' thumbnailUrl='$SERVERURL/pic.png'/></document>");
			Audio beep = (Audio)doc.GetIdentifier("beep"), gone = (Audio)doc.GetIdentifier("gone");
			ContentList contents = (ContentList)doc.GetIdentifier("contents");
			Explorer.Objects.SystemObjectContent content = Application.Get().GetObjectById("docUrlObject").content;
			Dataset dataset = (Dataset)doc.GetIdentifier("ds");
			DataPatch patch = (DataPatch)doc.GetIdentifier("docUrlPatch");
			try
			{
				patch.NewGenerateMesh();
				TestProgram.FramesUntil(() => beep.isReady && !DownloadManager.Get().IsDownloadRequested(gone.url) && contents.count == 2
					&& contents.contentList[0].thumbnailImage != null && content.thumbnailImage != null && dataset.dataMap.dataTex != null
					&& patch.thumbnail != null && GameObject.Find("docUrlPatch") != null);
				Assert.True(beep.isReady);
				Assert.False(gone.isReady);
				Assert.Equal(url + "/a.xml", contents.contentList[0].url);
				Assert.Equal("News", contents.contentList[1].name);
				Assert.Equal(1, contents.contentList[0].thumbnailImage.width);
				Assert.Equal(1, content.thumbnailImage.width);
				Assert.Equal(1, dataset.dataMap.dataTex.width);
				Assert.Equal(1, patch.thumbnail.width);
				Assert.Equal(1, GameObject.Find("docUrlPatch").renderer.material.mainTexture.width);
			}
			finally
			{
				Application.Get().serverUrl = server;
				Close(doc);
				Application.Get().GetObjectById("docUrlBody").Dispose();
			}
		}

		[Fact]
		public void EveryElementAndContentTypeLoadsAndRuns()
		{
			string url;
			string path = TestProgram.NewFolder(out url);
			WritePictureAndSound(path);
			File.WriteAllText(Path.Combine(path, "part.xml"), "<document><label id='imported' text='part' width='10' height='10'/></document>");
			Document doc = null;
			TestProgram.Start();
			string output = TestProgram.Output(() =>
			{
				doc = Launch("docAll", "<document onLoad='snd.Play();'><image id='img' url='" + url + "/pic.png'/><audio id='snd' url='" + url + "/beep.wav'/>"
					+ "<import url='" + url + "/part.xml'/><style id='s'><font name='Futura' size='12'/><normal background='img'/></style>"
					+ "<window id='w' width='600' height='500' style='s'><group id='g' width='200' height='100'><box id='b' width='10' height='10' image='img'/></group>"
					+ "<scrollView id='sv' width='100' height='100' viewRect='0, 0, 100, 300'><label id='l' text='in' width='90' height='20'/></scrollView>"
					+ "<repeatButton id='rb' width='20' height='20'/><textArea id='ta' width='100' height='40'/><verticalSlider id='vs' width='20' height='100'/>"
					+ "<verticalJogDial id='vj' width='20' height='100' dataSource='timeLogRocker'/><horizontalJogDial id='hj' width='100' height='20' dataSource='zoomRocker'/>"
					+ "<horizontalListView id='hl' width='300' height='30'><data source='nodes'/><item width='30'><label width='30' height='30'/></item></horizontalListView>"
					+ "<proxyElement id='p' sourceElementId='l'/><externalProxyElement id='ep' sourceDocumentId='docAll' sourceElementId='b'/>"
					+ "<collapsiblePanel id='cp' width='200' state='true'><titleElements height='20'/><permanentElements height='30'/><expandedElements height='50'/></collapsiblePanel>"
					+ "<marquee id='mq' text='a long marquee' width='50' height='20' style='s'/><calendar id='cal' width='180' height='150'/>"
					+ "<slideshow id='ss' width='100' height='50'><data source='nodes'/><item><label width='100' height='20'/></item></slideshow>"
					+ "<listView id='lv0' width='100' height='30'><item height='20'/></listView><horizontalListView id='hl0' width='100' height='30'><item width='30'/></horizontalListView>"
					+ "<slideshow id='ss0' width='100' height='50'><item/></slideshow></window>"
					+ "<hierarchyDataSource id='nodes'><node t='1'/><node t='2'><node t='2a'/></node></hierarchyDataSource>"
					+ "<constantTimeStepArray id='cts' startTime='0' timeStep='10' buildImmediately='true'><data><node v='a'/><node v='b'/></data></constantTimeStepArray>"
					+ "<datasetAnimation id='anim' interval='0.5'/><valueDefinition id='vd' scalingFactor='0.5' units='K'><color value='1, 0, 0, 1'/></valueDefinition></document>");
				TestProgram.Frames(5);
			});
			try
			{
				// no warnings either: the calendar's placeholder skin has a blank style for each name it is asked
				Assert.Equal("", output);
				Assert.NotNull(doc.GetElementById("imported"));
				Texture2D texture = doc.GetImageById("img").texture;
				Assert.Equal(1, texture.width);
				Assert.Same(texture, ((Box)doc.GetElementById("b")).contentComponent.content.image);
				Assert.Same(texture, doc.GetStyleById("s").guiStyle.normal.background);
				Assert.Equal(60f, ((HorizontalListView)doc.GetElementById("hl")).lastTotalWidth);
				Assert.True(((Audio)doc.GetIdentifier("snd")).isPlaying);
			}
			finally
			{
				Close(doc);
			}
		}
	}
}
