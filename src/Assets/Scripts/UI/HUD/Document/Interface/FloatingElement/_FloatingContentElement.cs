/*
 * Adds an ElementContent component to a floating element; subclasses pass its content to their GUI
 * calls. Parsing, per-frame update and disposal are forwarded to it alongside the base rect
 * component.
 */
using Common.Xml;

namespace Explorer.Document.Interface
{
 	public abstract class FloatingContentElement : FloatingElement, IElementContent
	{
		protected ElementContent _contentComponent;

		protected FloatingContentElement(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
			_contentComponent = new ElementContent(this);
		}
		public ElementContent contentComponent
		{
			get { return _contentComponent; }
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// Content attributes are parsed before the rect and base attributes.
				_contentComponent.Parse(rootElem);
				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			base.Update();
			// Runs after base.Update and whether or not the element is enabled.
			_contentComponent.Update();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_contentComponent.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
