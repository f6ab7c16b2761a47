/*
 * Single-line IMGUI text input. Parse reads the initial text, editability, maxLength, focus flag
 * and onChange handler. Each frame Render draws the field and stores the returned text only when
 * editable. It can force keyboard focus onto the field and runs onChange when the stored text
 * differs from the text before drawing.
 */
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Interface.Floating
{
	public class TextField : FloatingElement
	{
		/// <summary>
		/// Backing field for the exposed text property; TextArea reads and writes it directly.
		/// </summary>
		protected string _text = string.Empty;

		[ExposedMember]
		public bool isFocus = false;

		[ExposedMember]
		public bool isEditable = true;

		/// <summary>
		/// Zero or less means unlimited. A positive value selects the GUI.TextField overloads that
		/// cap the length.
		/// </summary>
		[ExposedMember]
		public int maxLength = 0;

		[ExposedMember]
		public string onChangeScriptId = string.Empty;


		public TextField(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}

		[ExposedMember]
		public override string text
		{
			get { return _text; }
			set { _text = value; }
		}

		public static TextField Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			TextField inputElement = new TextField(id, parentDocument, parentElement);
			inputElement.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(inputElement);
			return inputElement;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				_text = XmlParser.ParseStringAttribute("text", rootElem, _text);
				isEditable = XmlParser.ParseBoolAttribute("editable", rootElem, isEditable);
				maxLength = XmlParser.ParseIntAttribute("maxLength", rootElem, maxLength);
				isFocus = XmlParser.ParseBoolAttribute("focus", rootElem, isFocus);
				onChangeScriptId = Parser.ParseEvent("onChange", rootElem, parentDocument, onChangeScriptId);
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
				string oldText = _text;
				// The name set here is the one GUI.FocusControl targets below.
				GUI.SetNextControlName("myTextField");

				if (maxLength > 0)
				{
					if (style == null)
					{
						tempText = GUI.TextField(_rectComponent.rect, _text, maxLength);
					}
					else
					{
						tempText = GUI.TextField(_rectComponent.rect, _text, maxLength, style);
					}

				}
				else
				{
					if (style == null)
					{
						tempText = GUI.TextField(_rectComponent.rect, _text);
					}
					else
					{
						tempText = GUI.TextField(_rectComponent.rect, _text, style);
					}
				}
				if (isEditable)
				{
					_text = tempText;
					// While isFocus is set, focus is re-applied every frame, except while either
					// mouse button is held.
					if (!InputManager.Get().rightMouseHeld && !InputManager.Get().leftMouseHeld && isFocus)
					{
						GUI.FocusControl("myTextField");
					}
					// Compared with the text captured before drawing, so the script runs only on
					// frames where an edit was stored. Read-only fields never get here.
					if (_text != oldText)
					{
						Helper.ExecuteScriptWithVariable(onChangeScriptId, _parentDocument, "element", this);
					}
				}

			} // END if enabled
		} // END Render
	}
}
