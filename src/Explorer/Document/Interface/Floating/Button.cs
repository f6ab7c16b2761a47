/*
 * Floating button that runs document scripts when clicked. Parse reads the initial state and the
 * onClick and onDoubleClick script ids. While state is true, Render draws a clickable GUI.Button;
 * while it is false, it draws an inert GUI.Box with the same content. A click runs the click
 * script and, if it falls within half a second of the previous click, also the double-click
 * script, with lastClickTime carried between frames.
 */
using System;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     A button with or without contents.
    /// </summary>
    public class Button : FloatingContentElement
	{
        [ExposedMember] public String onClickScriptId = String.Empty;
        [ExposedMember] public String onDoubleClickScriptId = String.Empty;
        [ExposedMember] public override Boolean state
        {
            get
            {
                return _state;
            }
           set
           {
               _state = value;
           }
        }

        /// <summary>
        /// Real time of the last click in seconds since startup; it starts at 0, so a click within
        /// the first half second after startup also counts as a double click.
        /// </summary>
        private Single lastClickTime;
        /// <summary>
        /// Defaults to true, so a button without a state attribute is clickable.
        /// </summary>
        private Boolean _state = true;

        public Button(String id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}
		
		public static Button Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String buttonId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			Button buttonInstance = new Button(buttonId, parentDocument, parentElement);
			buttonInstance.Parse(rootElem);
			
			if(buttonId != String.Empty)
			{
				parentDocument.AddToDocument(buttonInstance);
			}
			
			return buttonInstance;
		}

        public override void Parse(Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                _state = Xml.XmlParser.ParseBoolAttribute("state", rootElem, _state);

                onClickScriptId = Parser.ParseEvent("onClick", rootElem, parentDocument, onClickScriptId);
                onDoubleClickScriptId = Parser.ParseEvent("onDoubleClick", rootElem, parentDocument, onDoubleClickScriptId);

                base.Parse(rootElem);
            }
        }

        public override void Render()
        {
			if(_isEnabled)
			{
                SetColor();

                Boolean result = false;

                // When state is false, result stays false, so no script runs and the hand cursor
                // is not requested.
                if (_state)
                {
                    if (style == null)
                    {
                        result = GUI.Button(_rectComponent.rect, _contentComponent.content);
                    }
                    else
                    {
                        result = GUI.Button(_rectComponent.rect, _contentComponent.content, style);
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

                if (_state)
                {
                    // Requests the hand cursor only while the pointer is over a clickable button.
                    if (InterfaceManager.Get().IsHoveringOverElement(this))
                    {
                        InterfaceManager.Get().forceHandCursor = true;
                    }

                    if (result)
                    {
                        // An empty id means the markup gave no onClick handler.
                        if(onClickScriptId != String.Empty)
                        {
                            Helper.ExecuteScriptWithVariable(onClickScriptId, _parentDocument, "element", this);
                        }

                        // Example: clicks at 10.0 s and 10.4 s differ by 0.4, so the second click
                        // runs both scripts; a third click at 10.8 s also counts, because each
                        // click restarts the window.
                        if (Time.realtimeSinceStartup - lastClickTime <= 0.5f)
                        {
                            if (onDoubleClickScriptId != String.Empty)
                            {
                                Helper.ExecuteScriptWithVariable(onDoubleClickScriptId, _parentDocument, "element", this);
                            }
                        }

                        lastClickTime = Time.realtimeSinceStartup;
                    }
                }
			}
        }
    }
}
