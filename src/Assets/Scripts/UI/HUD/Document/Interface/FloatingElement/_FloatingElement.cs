/*
 * Root of the floating elements. Each one gets an ElementRect whose rect the subclasses draw into,
 * and parsing, per-frame update and disposal are forwarded to it.
 */
using Common.Xml;

namespace Explorer.Document.Interface
{
	public abstract class FloatingElement : Element, IElementRect, IElementSize
	{
		protected ElementRect _rectComponent;

		protected FloatingElement(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
			_rectComponent = new ElementRect(this);
		}
		/// <summary>
		/// Hides the base sizeComponent, so size queries reach the same ElementRect, which serves
		/// as the ElementSize.
		/// </summary>
		public new ElementSize sizeComponent
		{
			get { return _rectComponent; }
		}
		public ElementRect rectComponent
		{
			get { return _rectComponent; }
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// The rect is parsed before the base Element attributes.
				_rectComponent.Parse(rootElem);
				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			base.Update();
			// Runs after base.Update and regardless of the enabled state.
			_rectComponent.Update();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_rectComponent.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
