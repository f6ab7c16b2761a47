/*
 * Floating element that draws its content as a GUI label inside its rect. It uses the element's
 * style when one is set and the skin's default label style otherwise. The static Parse builds the
 * label from markup and registers it with the document only when it has an id.
 */
using System;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     A label with text by default, but contents are customisable.
    /// </summary>
    public class Label : FloatingContentElement
	{
        public Label(String id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
		}
		
		public static Label Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String labelId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			Label labelInstance = new Label(labelId, parentDocument, parentElement);
			labelInstance.Parse(rootElem);
			
			// A label without an id is still returned for placement in the tree, but it cannot be
			// found by id.
			if(labelId != String.Empty)
			{
				parentDocument.AddToDocument(labelInstance);
			}
			
			return labelInstance;
		}

        public override void Parse(Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                base.Parse(rootElem);
            }
		}

        public override void Render()
        {
			if(_isEnabled)
			{
                SetColor();

                if (style == null)
                {
                    GUI.Label(_rectComponent.rect, _contentComponent.content);
                }
                else
                {
                    GUI.Label(_rectComponent.rect, _contentComponent.content, style);
                }
			}
        }
    }
}
