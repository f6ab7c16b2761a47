/*
 * Holds an element's child elements, which a caller-supplied factory builds from XML, and passes
 * per-frame update and render calls to them in list order. Disposal disposes each child before
 * dropping the list.
 */
using Common.Xml;

namespace Explorer.Document.Interface
{
	public class ElementContainer : ElementComponent
	{
		public Element[] childList;

		public ElementContainer (Element parentElement) : 
			base (parentElement)
		{
			childList = ArrayUtil<Element>.Create (0);
		}

		public void Parse (XmlElement rootElem, ElementParsingFunction elementParsingFunction)
		{
			if (rootElem != null && elementParsingFunction != null) {
				foreach (XmlElement childElement in rootElem.children) {
					// Each child is created with the owning element's document and the owning
					// element as its parent. A null result is skipped, so the list keeps only the
					// elements the factory produced.
					Element child = elementParsingFunction (childElement, parentElement.parentDocument, parentElement);
					if (child != null) {
						ArrayUtil<Element>.Add (ref childList, child);
					}
				}
			}
		}

		public void UpdateAll ()
		{
			foreach (Element child in childList) {
				child.TrappedUpdate ();
			}
		}

		public void RenderAll ()
		{
			// When the interface is hidden, only children flagged alwaysShow are drawn.
			var showOnlyAlwaysShowElements = !InterfaceManager.Get().isVisible;
			foreach (Element child in childList) {
				if (child.alwaysShow || !showOnlyAlwaysShowElements) {
					child.Render ();
				}
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (!disposed) {
				if (disposing) {
					foreach (Element child in childList)
						child.Dispose ();
					childList = null;
				}
			}
			base.Dispose (disposing);
		}
	}
}
