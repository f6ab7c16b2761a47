/*
 * Draws another element of the same document in this element's place. At render time it looks up
 * the element named by sourceElementId and temporarily moves it under this element's parent. If
 * forceEnable is set it also enables it. It then runs that element's TrappedUpdate and Render and
 * puts back its saved enabled flag and parent. The saved flag and parent sit in fields between
 * BoxSourceElement and UnboxSourceElement, so the two calls must stay paired around the source's
 * update and render.
 */
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Interface
{
	public class ProxyElement : Element
	{
		[ExposedMember]
		public string sourceElementId = string.Empty;

		[ExposedMember]
		public bool forceEnable = true;

		/// <summary>
		/// Set by BoxSourceElement and read back by UnboxSourceElement within the same Render call;
		/// it has no meaning outside that window.
		/// </summary>
		private bool originalEnableState;
		private Element originalParentElement;

		protected ProxyElement(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent){}

		public static ProxyElement Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			ProxyElement proxyElement = new ProxyElement(id, parentDocument, parentElement);
			proxyElement.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(proxyElement);
			return proxyElement;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				sourceElementId = XmlParser.ParseStringAttribute("sourceElementId", rootElem, sourceElementId);
				forceEnable = XmlParser.ParseBoolAttribute("forceEnable", rootElem, forceEnable);
				base.Parse(rootElem);
			}
		}

		private void BoxSourceElement(ref Element sourceElement)
		{
			this.originalEnableState = sourceElement._isEnabled;
			this.originalParentElement = sourceElement.parent;
			// A source that is already enabled stays enabled. forceEnable can only turn a disabled
			// source on, never off.
			sourceElement._isEnabled = originalEnableState || forceEnable;
			sourceElement.SetParentInternally(parent);
		}

		private void UnboxSourceElement(ref Element sourceElement)
		{
			sourceElement._isEnabled = this.originalEnableState;
			sourceElement.SetParentInternally(this.originalParentElement);
		}

		public override void Render()
		{
			if (_isEnabled && sourceElementId != string.Empty)
			{
				// Looked up on every render, so if no element has this id yet, nothing is drawn
				// this frame and no state is changed.
				Element sourceElement = parentDocument.GetElementById(sourceElementId);
				if (sourceElement != null)
				{
					BoxSourceElement(ref sourceElement);
					sourceElement.TrappedUpdate();
					sourceElement.Render();
					UnboxSourceElement(ref sourceElement);
				}


			} // END if enabled
		} // END Render

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				// Only drops the reference; the borrowed element itself is not disposed here.
				originalParentElement = null;
			}
			base.Dispose(disposing);
		}
	}
}
