/*
 * Parse reads the text, image id and tooltip, then calls Update. Update looks the image up in the
 * parent document and rebuilds the encoded tooltip. Without a document, Update leaves the image
 * and tooltip unchanged.
 */
using Common.Xml;
using EcmaScript;
using UnityEngine;

namespace Explorer.Document.Interface
{
	// The text, image and tooltip an element shows. The tooltip is handed to the GUI as
	// "documentId#elementId#tooltip", which InterfaceManager decodes to find the hovered element.
	public class ElementContent : ElementComponent
	{
		public static GUIContent temp = new GUIContent();
		public static GUIContent empty = new GUIContent();

		private GUIContent _content = new GUIContent();

		[ExposedMember]
		public string imageId = string.Empty;

		[ExposedMember]
		public string tooltip = string.Empty;

		public ElementContent(Element parentElement) : base(parentElement)
		{
		}

		public GUIContent content
		{
			get { return _content; }
		}

		[ExposedMember]
		public string text
		{
			get { return _content.text; }
			set { _content.text = value; }
		}

		public void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// The attribute wins over the element's content: text="A" on an element whose
				// content is B shows A.
				_content.text = XmlParser.ParseStringAttribute("text", rootElem, rootElem.content);
				imageId = XmlParser.ParseStringAttribute("image", rootElem, imageId);
				tooltip = XmlParser.ParseStringAttribute("tooltip", rootElem, tooltip);
				Update();
			}
		}

		public void Update()
		{
			Document document = parentElement.parentDocument;
			if (document != null)
			{
				Explorer.Document.Content.Image image = imageId != string.Empty ? document.GetImageById(imageId) : null;
				// An empty or unknown image id clears the picture instead of keeping the previous
				// one.
				_content.image = image != null ? image.texture : null;
				// Document "main", element "ok" and tooltip "Close" give "main#ok#Close"; an empty
				// tooltip still gives "main#ok#".
				_content.tooltip = document.id + "#" + parentElement.id + "#" + tooltip;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_content = null;
			}
			base.Dispose(disposing);
		}
	}
}
