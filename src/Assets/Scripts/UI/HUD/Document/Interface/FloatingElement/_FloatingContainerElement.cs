/*
 * Base for floating elements that hold children. It creates an ElementContainer in the constructor
 * and hands it parsing, per-frame update and render, and disposal.
 */
using Common.Xml;

namespace Explorer.Document.Interface
{
	public abstract class FloatingContainerElement : FloatingElement, IElementContainer
	{
		protected ElementContainer _containerComponent;

		protected FloatingContainerElement(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
			_containerComponent = new ElementContainer(this);
		}
		public ElementContainer containerComponent
		{
			get { return _containerComponent; }
		}

		private void Parse(XmlElement rootElem) { }
		/// <summary>
		/// Parses the children with the given function before the rect and base attributes;
		/// subclasses pass their own parsing function.
		/// </summary>
		public void Parse(XmlElement rootElem, ElementParsingFunction elementParsingFunction)
		{
			if (rootElem != null)
			{
				_containerComponent.Parse(rootElem, elementParsingFunction);
				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			base.Update();
			if (_isEnabled)
			{
				// Children are updated only while this element is enabled.
				_containerComponent.UpdateAll();
			}
		}

		/// <summary>
		/// Replaces the inherited Render; only the children are drawn here.
		/// </summary>
		public override void Render()
		{
			if (_isEnabled)
			{
				_containerComponent.RenderAll();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_containerComponent.Dispose();
				// Nulled after disposal, so any later Update or Render on this element would find
				// no container.
				_containerComponent = null;
			}
			base.Dispose(disposing);
		}
	}
}
