/*
 * Abstract base for document content components, adding nothing to Component beyond its
 * constructor.
 */
using Common.Xml;
using EcmaScript;
using Explorer.Document;

namespace Explorer.Document.Content
{
	public abstract class Content : Component
	{
		protected Content(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
