/*
 * Draws a repeat button and runs its onClick script while the button reports a press. When state
 * is false it draws an inert box with the same content instead, so no click can fire. Parse reads
 * state and onClick, then passes the element on to the content, rect and base parsers.
 */
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Interface.Floating
{
	public class RepeatButton : FloatingContentElement
	{
		/// <summary>
		/// True means interactive. It is parsed from the "state" attribute and defaults to true.
		/// </summary>
		private bool _state = true;

		[ExposedMember]
		public string onClickScriptId = string.Empty;

		public RepeatButton(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}

		[ExposedMember]
		public override bool state
		{
			get { return _state; }
			set { _state = value; }
		}

		public static RepeatButton Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			RepeatButton repeatButton = new RepeatButton(id, parentDocument, parentElement);
			repeatButton.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(repeatButton);
			return repeatButton;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				_state = XmlParser.ParseBoolAttribute("state", rootElem, _state);
				onClickScriptId = Parser.ParseEvent("onClick", rootElem, parentDocument, onClickScriptId);

				base.Parse(rootElem);
			}
		}
		//Method to draw GUI
		public override void Render()
		{
			if (_isEnabled)
			{
				SetColor();
				bool clicked = false;
				if (_state)
				{
					if (style == null)
					{
						// GUI.RepeatButton returns true on each frame the button is held down, so
						// one long press can run the script many times.
						clicked = GUI.RepeatButton(_rectComponent.rect, _contentComponent.content);
					}
					else
					{
						clicked = GUI.RepeatButton(_rectComponent.rect, _contentComponent.content, style);
					}

				}
				else
				{
					if (style == null)
					{
						GUI.Box(_rectComponent.rect, _contentComponent.content);
					}
					else
					{
						GUI.Box(_rectComponent.rect, _contentComponent.content, style);
					}
				}
				// Change the MouseCursor to a HandCursor on hover
				if (InterfaceManager.Get().IsHoveringOverElement(this))
					InterfaceManager.Get().forceHandCursor = true;

				// clicked can only be true from the interactive branch. An empty script id means
				// there is no handler to run.
				if (clicked && onClickScriptId != string.Empty)
				{
					Helper.ExecuteScriptWithVariable(onClickScriptId, _parentDocument, "element", this);
				}
			} // END if enabled

		} // END Render
	}
}
