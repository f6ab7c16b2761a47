/*
 * Renders an element that belongs to another document in place of this one. On each Render it
 * looks up the source document and element by id, moves the source element under this proxy's
 * parent, and can force it enabled. It then runs the element's update and render, and restores its
 * original enabled flag and parent. The saved state lives in fields between BoxSourceElement and
 * UnboxSourceElement, so the two calls must stay paired around the source element's work.
 */
using System;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface
{
	/// <summary>
	/// 	Component that temporarily extracts a selected element from another document, runs its update and render methods, then puts it back at its original document.
	///		This can be used to inject an element from another document into any document.
	/// </summary>
	public class ExternalProxyElement : Element
	{
        [ExposedMember] public String sourceDocumentId = String.Empty;
        [ExposedMember] public String sourceElementId = String.Empty;
        /// <summary>
        /// When true, the borrowed element renders even if it is disabled in its own document; the
        /// OR in BoxSourceElement never turns off an element that is already enabled.
        /// </summary>
        [ExposedMember] public Boolean forceEnable = true;

		/// <summary>
		/// Snapshots taken by BoxSourceElement and restored by UnboxSourceElement; they are
		/// meaningful only inside one Render call.
		/// </summary>
		private Boolean originalEnableState;
        private Element originalParentElement;

		protected ExternalProxyElement(String id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
		}

        public static ExternalProxyElement Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
        {
			String elementId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
            ExternalProxyElement elementInstance = new ExternalProxyElement(elementId, parentDocument, parentElement);
            elementInstance.Parse(rootElem);

			// An element without an id is still returned to the caller but is not registered, so
			// it cannot be looked up by id.
			if(elementId != String.Empty)
			{
				parentDocument.AddToDocument(elementInstance);
			}

            return elementInstance;
        }

        public override void Parse(Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                sourceDocumentId = Xml.XmlParser.ParseStringAttribute("sourceDocumentId", rootElem, sourceDocumentId);
                sourceElementId = Xml.XmlParser.ParseStringAttribute("sourceElementId", rootElem, sourceElementId);
                forceEnable = Xml.XmlParser.ParseBoolAttribute("forceEnable", rootElem, forceEnable);
                base.Parse(rootElem);
            }
        }

        private void BoxSourceElement(ref Element sourceElement)
        {
            this.originalEnableState = sourceElement._isEnabled;
            this.originalParentElement = sourceElement.parent;

            sourceElement._isEnabled = sourceElement._isEnabled | forceEnable;
            // Uses this proxy's parent rather than the proxy itself, so the borrowed element lays
            // out as if it stood where the proxy stands.
            sourceElement.SetParentInternally(parent);
        }

        private void UnboxSourceElement(ref Element sourceElement)
        {
            sourceElement._isEnabled = this.originalEnableState;
            sourceElement.SetParentInternally(originalParentElement);
        }

        public override void Render()
        {
            // Nothing happens while sourceElementId is empty; both lookups run on every Render, so
            // a source element that appears later is picked up on the next frame.
            if (_isEnabled && sourceElementId != String.Empty)
            {
                Document sourceDocument = DocumentManager.Get().GetDocumentById(sourceDocumentId);

                if (sourceDocument != null)
                {
                    Element sourceElement = sourceDocument.GetElementById(sourceElementId);

                    if (sourceElement != null)
                    {
                        BoxSourceElement(ref sourceElement);
                        sourceElement.TrappedUpdate();
                        sourceElement.Render();
                        UnboxSourceElement(ref sourceElement);
                    }
                }
            }
        }
	}
}
