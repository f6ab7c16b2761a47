/*
 * Toggle button that flips a boolean state when clicked and runs scripts for clicks and double
 * clicks. A click is found by comparing the state before and after GUI.Toggle. A double click is a
 * click within 0.5 seconds of the previous one, measured with Time.realtimeSinceStartup.
 */
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Interface.Floating
{
	public class ToggleButton : FloatingContentElement
	{
		[ExposedMember]
		public string onClickScriptId = string.Empty;

		[ExposedMember]
		public string onDoubleClickScriptId = string.Empty;

		private bool _state = false;

		/// <summary>
		/// Real time of the last detected click. It starts at zero, so a click within the first 0.5
		/// s after startup also counts as a double click.
		/// </summary>
		private float lastClickTime;

		public ToggleButton(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}

		[ExposedMember]
		public override bool state
		{
			get { return _state; }
			set { _state = value; }
		}

		public static ToggleButton Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			ToggleButton toggleButton = new ToggleButton(id, parentDocument, parentElement);
			toggleButton.Parse(rootElem);
			if(id != string.Empty) parentDocument.AddToDocument(toggleButton);
			return toggleButton;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				_state = XmlParser.ParseBoolAttribute("state", rootElem, _state);
				onClickScriptId = Parser.ParseEvent("onClick", rootElem, parentDocument, onClickScriptId);
				onDoubleClickScriptId = Parser.ParseEvent("onDoubleClick", rootElem, parentDocument, onDoubleClickScriptId);
				base.Parse(rootElem);
			}
		}
		//Method to draw GUI
		public override void Render()
		{
			if (_isEnabled)
			{
				SetColor();
				bool tempState = _state;
				if (style == null)
				{
					_state = GUI.Toggle(_rectComponent.rect, _state, _contentComponent.content);
				}
				else
				{
					_state = GUI.Toggle(_rectComponent.rect, _state, _contentComponent.content, style);
				}

				// Change the MouseCursor to a HandCursor on hover
				if(InterfaceManager.Get().IsHoveringOverElement(this))
					InterfaceManager.Get().forceHandCursor = true;

				// tempState is captured in this same Render call, so a state set by a script
				// between frames is not treated as a click.
				bool click = _state != tempState;
				if (click)
				{
					if(onClickScriptId != string.Empty)
					{
						Helper.ExecuteScriptWithVariable(onClickScriptId, _parentDocument, "element", this);
					}

					// Example: clicks at 10.2 s and 10.6 s are 0.4 s apart, so the second click
					// runs both onClick and onDoubleClick. A third click at 10.9 s also qualifies,
					// because lastClickTime moves on every click.
					if (Time.realtimeSinceStartup - lastClickTime <= 0.5f)
					{
						if(onDoubleClickScriptId != string.Empty)
						{
							Helper.ExecuteScriptWithVariable(onDoubleClickScriptId, _parentDocument, "element", this);
						}
					}

					lastClickTime = Time.realtimeSinceStartup;
				}
			} // END if enabled
		} // END Render
	}
}
