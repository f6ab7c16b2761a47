/*
 * Holds a document URL and an alreadyRequested flag that the constructor sets to false.
 */
namespace Explorer.Document
{
	public struct DocumentToImport
	{
		public string url;

		public bool alreadyRequested;

		public DocumentToImport(string url)
		{
			this.url = url;
			this.alreadyRequested = false;
		}
	}
}
