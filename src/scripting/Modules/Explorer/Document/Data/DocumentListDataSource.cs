using System.Collections;
using System.Collections.Generic;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Data
{
	// Items from the document: the <node> children of the <data> element itself, or, with source="id",
	// whatever list the document knows by that id (a hierarchyDataSource, a content list, a script variable).
	public class DocumentListDataSource : ListDataSourceDescription
	{
		private WeakDocument _parentDocument;
		private List<DynamicObject> _nodes;

		[ExposedMember]
		public string sourceId = string.Empty;

		public DocumentListDataSource(Document parentDocument)
		{
			_parentDocument = parentDocument;
		}

		public static new DocumentListDataSource Parse(XmlElement rootElem, Document parentDocument)
		{
			DocumentListDataSource result = new DocumentListDataSource(parentDocument);
			result.sourceId = XmlParser.ParseStringAttribute("source", rootElem, result.sourceId);
			result._nodes = HierarchyDataSource.ParseNodes(rootElem);
			return result;
		}

		public override IEnumerable GetDataSource()
		{
			if (sourceId == string.Empty)
			{
				return _nodes;
			}
			Document document = _parentDocument;
			return document != null ? document.GetIdentifier(sourceId) as IEnumerable : null;
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_nodes = null;
				_parentDocument = null;
			}
			base.Dispose(disposing);
		}
	}
}
