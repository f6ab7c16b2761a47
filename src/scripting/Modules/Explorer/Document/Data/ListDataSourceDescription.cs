using System;
using System.Collections;
using Common.Xml;

namespace Explorer.Document.Data
{
	// The items a list view or slideshow repeats its template over, from a <data> element:
	// type="search" searches the scene's objects (SearchDataSource), otherwise the items come from
	// the document (DocumentListDataSource).
	public abstract class ListDataSourceDescription : IDisposable
	{
		protected bool disposed = false;

		public static ListDataSourceDescription Parse(XmlElement rootElem, Document parentDocument)
		{
			if (XmlParser.ParseStringAttribute("type", rootElem, string.Empty).ToLower() == "search")
			{
				return SearchDataSource.Parse(rootElem, parentDocument);
			}
			return DocumentListDataSource.Parse(rootElem, parentDocument);
		}

		public abstract IEnumerable GetDataSource();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			disposed = true;
		}
	}
}
