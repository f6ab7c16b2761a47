/*
 * Floating element that draws a GUI box showing its content inside its rect. It uses the element's
 * style when one is set and the skin's default box style otherwise.
 */
using System;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     A box with or without contents.
    /// </summary>
    public class Box : FloatingContentElement
	{
        public Box(String id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}
		
		public static Box Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String box = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			Box boxInstance = new Box(box, parentDocument, parentElement);
			boxInstance.Parse(rootElem);
			
			// A box without an id is still returned and placed by the caller, but it is not
			// registered, so scripts cannot find it by id.
			if(box != String.Empty)
			{
				parentDocument.AddToDocument(boxInstance);
			}
			
			return boxInstance;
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

                // Picks the overload without a style when none is set, rather than passing a null
                // style to GUI.Box.
                if (style == null)
                {
                    GUI.Box(_rectComponent.rect, _contentComponent.content);
                }
                else
                {
                    GUI.Box(_rectComponent.rect, _contentComponent.content, style);
                }
			}
        }
    }
}
