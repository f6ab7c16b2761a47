using System;
using Common.Xml;
using Explorer.Document.Content;
using Explorer.Document.Data;
using Explorer.Document.Interface;
using Explorer.Document.Interface.Custom;
using Explorer.Document.Interface.Floating;

namespace Explorer.Document
{
	// Reads document XML into a Document:
	// <document onLoad="..." onObjectLeftClicked="..." ...> holding, in any order,
	//   <script id="...">code</script>, <import url="..."/>, <assetBundle url="..."/>,
	//   <bool|int|double|string name="..." value="..."/> (document variables), <style>, <image>,
	//   the content tags (documentTimer, object, audio, dataset, dataPatch, datasetAnimation, constantTimeStepArray,
	//   contentList, hierarchyDataSource, valueDefinition) and interface elements (window, label, button...).
	// An event attribute names a script by id, or holds the script's code itself.
	public static class Parser
	{
		public static bool Parse(Document document, string text, string url)
		{
			XmlElement root;
			try
			{
				root = XmlParser.Parse(text, url, false);
			}
			catch (System.Xml.XmlException e)
			{
				Console.Get().Write("Document '" + document.id + "' (" + url + ") is not well formed: " + e.Message, true);
				return false;
			}
			XmlElement documentElem = root.GetFirstElem("document");
			if (documentElem == null)
			{
				Console.Get().Write("Document '" + document.id + "' (" + url + ") has no <document> element", true);
				return false;
			}
			ParseDocumentEvent("onLoad", documentElem, document, ref document.onLoadScriptId);
			ParseDocumentEvent("onObjectMouseOver", documentElem, document, ref document.onObjectMouseOverScriptId);
			ParseDocumentEvent("onObjectMouseEnter", documentElem, document, ref document.onObjectMouseEnterScriptId);
			ParseDocumentEvent("onObjectMouseExit", documentElem, document, ref document.onObjectMouseExitScriptId);
			ParseDocumentEvent("onBackgroundLeftClicked", documentElem, document, ref document.onBackgroundLeftClickedScriptId);
			ParseDocumentEvent("onBackgroundRightClicked", documentElem, document, ref document.onBackgroundRightClickedScriptId);
			ParseDocumentEvent("onBackgroundLeftClickedNotDragged", documentElem, document, ref document.onBackgroundLeftClickedNotDraggedScriptId);
			ParseDocumentEvent("onBackgroundRightClickedNotDragged", documentElem, document, ref document.onBackgroundRightClickedNotDraggedScriptId);
			ParseDocumentEvent("onObjectLeftClicked", documentElem, document, ref document.onObjectLeftClickedScriptId);
			ParseDocumentEvent("onObjectRightClicked", documentElem, document, ref document.onObjectRightClickedScriptId);
			ParseDocumentEvent("onObjectLeftClickedNotDragged", documentElem, document, ref document.onObjectLeftClickedNotDraggedScriptId);
			ParseDocumentEvent("onObjectRightClickedNotDragged", documentElem, document, ref document.onObjectRightClickedNotDraggedScriptId);
			ParseDocumentEvent("onObjectClickedSecondTime", documentElem, document, ref document.onObjectClickedSecondTimeScriptId);
			ParseDocumentEvent("onObjectDoubleClicked", documentElem, document, ref document.onObjectDoubleClickedScriptId);

			foreach (XmlElement elem in documentElem.children)
			{
				try
				{
					ParseDocumentElement(elem, document);
				}
				catch (Exception e)
				{
					Console.Get().Write("Document '" + document.id + "': failed to parse " + elem + ": " + e, true);
				}
			}
			return true;
		}

		// A document event from the <document> element, unless the document has one already (imports and additions
		// do not replace the main document's).
		private static void ParseDocumentEvent(string name, XmlElement documentElem, Document document, ref string scriptId)
		{
			if (scriptId == string.Empty)
			{
				scriptId = ParseEvent(name, documentElem, document, scriptId);
			}
		}

		private static void ParseDocumentElement(XmlElement elem, Document document)
		{
			string name = XmlParser.ParseStringAttribute("name", elem, string.Empty);
			switch (elem.tag)
			{
				case "script":
					document.AddScript(XmlParser.ParseStringAttribute("id", elem, string.Empty), elem.content, elem.line);
					break;
				case "import":
					document.Import(XmlParser.ParseUrlAttribute("url", elem, string.Empty));
					break;
				case "assetBundle":
					document.AddAssetBundle(XmlParser.ParseUrlAttribute("url", elem, string.Empty));
					break;
				case "bool":
					document.AddEnvironmentVariable(name, XmlParser.ParseBoolAttribute("value", elem, false));
					break;
				case "int":
					document.AddEnvironmentVariable(name, XmlParser.ParseIntAttribute("value", elem, 0));
					break;
				case "double":
					document.AddEnvironmentVariable(name, XmlParser.ParseDoubleAttribute("value", elem, 0.0));
					break;
				case "string":
					document.AddEnvironmentVariable(name, elem.content != string.Empty ? elem.content : XmlParser.ParseStringAttribute("value", elem, string.Empty));
					break;
				case "style":
					Style.Parse(elem, document);
					break;
				case "image":
					AddContent(document, Image.Parse(elem, document), elem);
					break;
				case "documentTimer":
					AddContent(document, DocumentTimer.Parse(elem, document), elem);
					break;
				case "object":
					AddContent(document, DocumentObject.Parse(elem, document), elem);
					break;
				case "audio":
					AddContent(document, Audio.Parse(elem, document), elem);
					break;
				case "dataset":
					AddContent(document, Dataset.Parse(elem, document), elem);
					break;
				case "dataPatch":
					AddContent(document, DataPatch.Parse(elem, document), elem);
					break;
				case "datasetAnimation":
					AddContent(document, DatasetAnimation.Parse(elem, document), elem);
					break;
				case "constantTimeStepArray":
					AddContent(document, ConstantTimeStepArray.Parse(elem, document), elem);
					break;
				case "contentList":
					AddContent(document, ContentList.Parse(elem, document), elem);
					break;
				case "hierarchyDataSource":
					AddContent(document, HierarchyDataSource.Parse(elem, document), elem);
					break;
				case "valueDefinition":
					AddContent(document, ValueDefinition.Parse(elem, document), elem);
					break;
				default:
					Element element = ParseFloatingElement(elem, document, ScreenElement.Get());
					if (element != null)
					{
						document.AddRootElement(element);
					}
					break;
			}
		}

		private static void AddContent(Document document, Component content, XmlElement elem)
		{
			if (content != null)
			{
				document.AddToDocument(content);
			}
			else
			{
				Console.Get().Write("Document '" + document.id + "': " + elem + " lacks its id or another required attribute", true);
			}
		}

		// The interface element of the tag, parsed with its children; null (reported) for an unknown tag.
		public static Element ParseFloatingElement(XmlElement rootElem, Document parentDocument, Element parent)
		{
			switch (rootElem.tag)
			{
				case "window": return Window.Parse(rootElem, parentDocument);
				case "group": return Group.Parse(rootElem, parentDocument, parent);
				case "scrollView": return ScrollView.Parse(rootElem, parentDocument, parent);
				case "box": return Box.Parse(rootElem, parentDocument, parent);
				case "label": return Label.Parse(rootElem, parentDocument, parent);
				case "button": return Button.Parse(rootElem, parentDocument, parent);
				case "repeatButton": return RepeatButton.Parse(rootElem, parentDocument, parent);
				case "toggleButton": return ToggleButton.Parse(rootElem, parentDocument, parent);
				case "textField": return TextField.Parse(rootElem, parentDocument, parent);
				case "textArea": return TextArea.Parse(rootElem, parentDocument, parent);
				case "horizontalSlider": return HorizontalSlider.Parse(rootElem, parentDocument, parent);
				case "verticalSlider": return VerticalSlider.Parse(rootElem, parentDocument, parent);
				case "horizontalJogDial": return HorizontalJogDial.Parse(rootElem, parentDocument, parent);
				case "verticalJogDial": return VerticalJogDial.Parse(rootElem, parentDocument, parent);
				case "listView": return ListView.Parse(rootElem, parentDocument, parent);
				case "horizontalListView": return HorizontalListView.Parse(rootElem, parentDocument, parent);
				case "proxyElement": return ProxyElement.Parse(rootElem, parentDocument, parent);
				case "externalProxyElement": return ExternalProxyElement.Parse(rootElem, parentDocument, parent);
				case "collapsiblePanel": return CollapsiblePanel.Parse(rootElem, parentDocument, parent);
				case "marquee": return Marquee.Parse(rootElem, parentDocument, parent);
				case "slideshow": return Slideshow.Parse(rootElem, parentDocument, parent);
				case "calendar": return Calendar.Parse(rootElem, parentDocument, parent);
			}
			Console.Get().Write("Document '" + parentDocument.id + "': unknown element " + rootElem, true);
			return null;
		}

		// The id of the script an event attribute names; code in the attribute becomes a script of its own.
		public static string ParseEvent(string name, XmlElement rootElem, Document document, string defaultScriptId)
		{
			if (!rootElem.HasAttr(name))
			{
				return defaultScriptId;
			}
			string value = rootElem.GetAttr(name).Trim();
			foreach (char c in value)
			{
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
				{
					string id = document.NewAnonymousScriptId(XmlParser.ParseStringAttribute("id", rootElem, rootElem.tag) + "." + name);
					document.AddScript(id, value, rootElem.line);
					return id;
				}
			}
			return value;
		}

		// The value data source named by the dataSource attribute of a slider or jog dial, or null.
		public static IValueDataSource ParseValueDataSourceAttribute(XmlElement rootElem)
		{
			string name = XmlParser.ParseStringAttribute("dataSource", rootElem, string.Empty);
			switch (name.ToLower())
			{
				case "": return null;
				case "camerafov": return new CameraFov();
				case "starbrightness": return new StarBrightness();
				case "timelinearrocker": return new TimeLinearRocker();
				case "timelogrocker": return new TimeLogRocker();
				case "timeratelinearslider": return new TimeRateLinearSlider();
				case "timeratelogslider": return new TimeRateLogSlider();
				case "zoomrocker": return new ZoomRocker();
			}
			Console.Get().Write("Unknown value data source '" + name + "' at " + rootElem, true);
			return null;
		}
	}
}
