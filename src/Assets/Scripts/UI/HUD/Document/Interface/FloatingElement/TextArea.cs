/*
 * Builds a multi-line text input from an XML element and registers it with the document when it
 * has an id. Each Render draws it with Unity's immediate-mode GUI and, if editable, keeps the
 * edited text and runs the change script.
 */
using UnityEngine;
using Common.Xml;

namespace Explorer.Document.Interface.Floating
{
	public class TextArea : TextField
	{
		public TextArea(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}

		/// <summary>
		/// Hides the inherited static Parse so that this tag yields a TextArea.
		/// </summary>
		public static new TextArea Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			TextArea inputElement = new TextArea(id, parentDocument, parentElement);
			inputElement.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(inputElement);
			return inputElement;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				base.Parse(rootElem);
			}
		}
		//Method to draw GUI
		public override void Render()
		{
			if (_isEnabled)
			{
				SetColor();
				string tempText;
				// A maxLength of zero or less passes no length limit to Unity.
				if (maxLength > 0)
				{
					if (style == null)
					{
						tempText = GUI.TextArea(_rectComponent.rect, _text, maxLength);
					}
					else
					{
						tempText = GUI.TextArea(_rectComponent.rect, _text, maxLength, style);
					}

				}
				else
				{
					if (style == null)
					{
						tempText = GUI.TextArea(_rectComponent.rect, _text);
					}
					else
					{
						tempText = GUI.TextArea(_rectComponent.rect, _text, style);
					}
				}
				// Unity returns the edited text every frame. When the area is not editable, the
				// edit is discarded and _text is drawn again next frame. The script runs only when
				// the text actually changed.
				if (isEditable && tempText != _text)
				{
					_text = tempText;
					Helper.ExecuteScriptWithVariable(onChangeScriptId, _parentDocument, "element", this);
				}
			} // END if enabled
		} // END Render
	}
}
