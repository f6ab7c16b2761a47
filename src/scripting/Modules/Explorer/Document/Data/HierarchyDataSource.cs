/*
 * Turns nested <node> elements into a tree of DynamicObjects and enumerates the top level.
 * ParseNodes is also called directly by other code that parses nodes inline. Dispose empties the
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Data
{
	// <hierarchyDataSource id="..."> with <node .../> children: each node becomes a DynamicObject holding its
	// attributes as strings, and its own nodes under "children". A list data source with source="id" reads it.
	public class HierarchyDataSource : Explorer.Document.Content.Content, IEnumerable
	{
		private List<DynamicObject> _nodes;

		public HierarchyDataSource(string id, Document parentDocument, List<DynamicObject> nodes) : base(id, parentDocument)
		{
			_nodes = nodes;
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates the live list, so after Dispose clears it, an enumeration yields nothing.
			return _nodes.GetEnumerator();
		}

		public static HierarchyDataSource Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			// An empty or absent id gives null, and the nodes are not parsed.
			return id != string.Empty ? new HierarchyDataSource(id, document, ParseNodes(rootElem)) : null;
		}

		public static List<DynamicObject> ParseNodes(XmlElement rootElem)
		{
			List<DynamicObject> nodes = new List<DynamicObject>();
			foreach (XmlElement child in rootElem.children)
			{
				// Children that are not node elements are skipped, together with everything under
				// them.
				if (child.tag == "node")
				{
					DynamicObject node = new DynamicObject();
					foreach (KeyValuePair<string, string> attribute in child.attributes)
					{
						// An attribute named children is overwritten below when the element has
						// child elements.
						node[attribute.Key] = attribute.Value;
					}
					// A leaf node gets no children key at all; an element whose children are all
					// non-node elements gets an empty list.
					if (child.children.Count > 0)
					{
						node["children"] = ParseNodes(child);
					}
					nodes.Add(node);
				}
			}
			return nodes;
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				// The list is cleared in place, and only on an explicit Dispose.
				_nodes.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
