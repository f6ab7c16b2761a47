/*
 * Holds the list of content descriptions and refills it from the server. Refresh disposes and
 * empties the list, then adds a high-priority download of a descriptor XML at the front of
 * DownloadManager's queue. When that download completes, the callback parses it and appends each
 * content entry that parses. The list stays empty between Refresh and the callback, and every
 * completed callback appends to whatever the list holds at that point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Common.Xml;
using EcmaScript;
using Explorer.Document;

namespace Explorer
{
	public class ContentManager : IEnumerable {

		[ExposedMember]
		public bool ignoreRSS;

		ContentManager()
		{
			_contentList = new List<DocumentDescription>();
		}
		
		static ContentManager instance = null;
		public static ContentManager Get()
		{
			if (instance == null)
				instance = new ContentManager();

		    return instance;
		}
		

		
		List<DocumentDescription> _contentList;
		public List<DocumentDescription> contentList {
			get {
				return _contentList;
			}
		}
		
		#region Enumerator

		public IEnumerator GetEnumerator() {
			return _contentList.GetEnumerator();
		}
		#endregion



		[ExposedFunction]
		public void Clear() {
			foreach (DocumentDescription item in _contentList) {
				// Each description is disposed before the list is emptied, so the list holds no
				// disposed entries.
				item.Dispose();
			}

			_contentList.Clear();
		}

		[ExposedFunction]
		public void Refresh() {
			Clear();

			DownloadContentDescriptor(Explorer.Application.Get().serverUrl + "/content/descriptions/tours_and_features.xml");
		}

		private void DownloadContentDescriptor(string url) {
		  DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, url, null, 
		                                    new DownloadDoneDelegate(OnContentDescriptorDownloadDone));
		}
		
		private void OnContentDescriptorDownloadDone(Download download, WWW webObject) {

			XmlElement rootElem = XmlParser.Parse(webObject.text, DownloadManager.Get().GetURL(webObject), false);

			// If the 'descriptions' or 'content' elements are missing, nothing is added and no
			// error is raised; entries whose Parse returns null are skipped.
			if (rootElem.HasElem("descriptions")) {
				XmlElement descriptionsElem = rootElem.GetFirstElem("descriptions");

				if (descriptionsElem["content"] != null) {
					foreach (XmlElement contentElem in descriptionsElem["content"]) {

						DocumentDescription docDesc = DocumentDescription.Parse(contentElem);
						if (docDesc != null)
							_contentList.Add(docDesc);
					}
				}
			}
		}
	}
}
