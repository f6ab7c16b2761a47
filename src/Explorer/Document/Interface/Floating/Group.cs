/*
 * Container that draws its child elements inside a Unity GUI group, so the children are clipped to
 * and positioned relative to the group's rect. While the children render, the group's origin is
 * pushed onto the InterfaceManager offset stack and popped afterwards. The onlyStart and onlyEnd
 * flags split the opening and closing of the GUI group, so one Group can open it and a later one
 * can close it.
 */
using System;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     Contains a set of elements, all of which are rendered relative to this object.
    ///     Adds a local context when rendering.
    /// </summary>
    public class Group : FloatingContentContainerElement
	{
		[ExposedMember] public Boolean onlyStart = false;
		[ExposedMember] public Boolean onlyEnd = false;
		
        public Group(String id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}
		
		public static Group Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String groupId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			Group groupInstance = new Group(groupId, parentDocument, parentElement);
			groupInstance.Parse(rootElem);
			
			if(groupId != String.Empty)
			{
				parentDocument.AddToDocument(groupInstance);
			}
			
			return groupInstance;
		}

        public override void Parse(Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
				onlyStart = Xml.XmlParser.ParseBoolAttribute("onlyStart", rootElem, onlyStart);
				onlyEnd = Xml.XmlParser.ParseBoolAttribute("onlyEnd", rootElem, onlyEnd);
				
			    // Children are read through the container overload using the floating element
			    // parser.
			    this.Parse(rootElem, Parser.ParseFloatingElement);
            }
		}

        public override void Render()
        {
			if(_isEnabled)
			{
				if(!onlyEnd)
				{
                    SetColor();
					
					if(style == null)
					{
			        	GUI.BeginGroup(_rectComponent.rect, _contentComponent.content);
				    }
					else
				    {
			        	GUI.BeginGroup(_rectComponent.rect, _contentComponent.content, style);
				    }

                    InterfaceManager.Get().PushOffset(_rectComponent.rectOrigin);
				
                    base.Render();
				
					InterfaceManager.Get().PopOffset();
				}
			
				// With onlyStart set, EndGroup is left to a later element; every BeginGroup must
				// be matched by exactly one EndGroup in the same GUI pass.
				if(!onlyStart)
				{
		        	GUI.EndGroup();
				}
			}
        }
    }
}
