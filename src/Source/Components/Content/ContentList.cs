/*
 * Collects DocumentDescription entries for a document, from content XML elements and from RSS
 * feeds fetched through the DownloadManager. Parse adds the content entries at once and queues one
 * download per rss url. OnRssDownloadDone later feeds each downloaded text to ParseRss, which
 * appends up to rssLimit items. Update and Dispose pass through to every entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Xml;
using Common;
using Common.Time;
using UnityEngine;
using EcmaScript;
using Explorer.Document;

namespace Explorer.Document.Content
{
	public class ContentList : Content, IEnumerable
	{
		private List<DocumentDescription>	_contentList;
		/// <summary>
		/// Maximum number of items taken per feed; zero or a negative value takes all items.
		/// </summary>
		[ExposedMember]
		public int rssLimit = 10;
		
		public ContentList(string id, Document parentDocument) : base(id, parentDocument)
		{
			_contentList = new List<DocumentDescription>();
		}
		
		public List<DocumentDescription> contentList
		{
			get { return _contentList; }
		}

		[ExposedMember]
		public int count
		{
			get { return _contentList.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return contentList.GetEnumerator();
		}
		
		public void OnRssDownloadDone(Download download, WWW webObject)
		{
            ParseRss( webObject.text, DownloadManager.Get().GetURL(webObject) );
		}

		#region Parse/Initialization Methods
		public static ContentList Parse(XmlElement rootElem, Document parentDocument)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			if(id!=string.Empty)
			{
				ContentList result = new ContentList(id, parentDocument);
				
				result.Parse(rootElem);
				
				return result;
			} 
			return null;
		}

		private void Parse(XmlElement rootElem)
		{
			rssLimit = XmlParser.ParseIntAttribute("rssLimit", rootElem, rssLimit);
			
			// Entries that DocumentDescription.Parse rejects by returning null are skipped.
			if(rootElem["content"] != null)
			{
				foreach(XmlElement contentElem in rootElem["content"])
				{
					DocumentDescription thisChild = DocumentDescription.Parse(contentElem);
					
					if(thisChild!=null)
					{
						_contentList.Add(thisChild);
					}
				}
			}

			if(rootElem["rss"] != null)
			{
				foreach(XmlElement rssElem in rootElem["rss"])
				{
					string url = XmlParser.ParseUrlAttribute("url", rssElem, string.Empty);
					
					if(url!=string.Empty)
					{
                        // Feed items are appended later, when each download's callback runs, after
                        // the content entries already in the list.
                        DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate,
                                                          DownloadPriority.Urgent,
                                                          url,
                                                          null,
                                                          OnRssDownloadDone,
                                                          null,
                                                          3,
                                                          false);
					}
				}
			}
		}
		
		public void ParseRss(string contents, string url)
		{
			string img = string.Empty;
			XmlElement rootElem = XmlParser.Parse(contents, url, false);
			
			if(rootElem.HasElem("rss"))
			{
				XmlElement rssElem = rootElem.GetFirstElem("rss");
				
				if(rssElem.HasElem("channel"))
				{
					XmlElement channelElem = rssElem.GetFirstElem("channel");
					if(channelElem["item"] != null)
					{
						int i = 0;
						foreach(XmlElement itemElem in channelElem["item"])
						{
							// Each item opens its link through the server's link_opener template;
							// pubDate becomes the description, title becomes the name, and the
							// link is also passed as the linkUrl environment variable.
							DocumentDescription thisChild = new DocumentDescription( itemElem.GetFirstElemContentSafe("link").Trim(), 
						                                                                 Application.Get().serverUrl + "/content/templates/link_opener.xml", 
						                                                                 string.Empty );
							thisChild.description = itemElem.GetFirstElemContentSafe("pubDate").Trim();
							thisChild.name = itemElem.GetFirstElemContentSafe("title").Trim();
							thisChild.AddEnvironmentVariable("linkUrl", itemElem.GetFirstElemContentSafe("link").Trim());
							img = itemElem.GetFirstElemContentSafe("description");
							// The thumbnail is the first <img src=" in the item's description
							// HTML, up to the next quote followed by a space: '<img src="pic.jpg"
							// alt="x">' gives pic.jpg. Without that pattern no thumbnail is set.
							int imgStart = img.IndexOf("<img src=");
							int imgEnd = imgStart >= 0 ? img.IndexOf("\" ", imgStart) : -1;
							if(imgEnd > imgStart)
							{
								img = img.Substring(imgStart, imgEnd-imgStart);
								thisChild.thumbnailUrl = img.Replace("<img src=\"","");
							}
							if(thisChild!=null)
							{
								_contentList.Add(thisChild);
							}
		
							i++;
							// The counter is per call, so the limit applies to each feed
							// separately; with rssLimit 3 the loop stops after the third item.
							if(i>=rssLimit && rssLimit>0)
								break;
						}
					}
				}
			}
		}
		
		public override void Update()
		{
			foreach(DocumentDescription d in _contentList)
			{
				d.Update();
			}
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				foreach(DocumentDescription d in _contentList)
				{
					d.Dispose();
				}
				_contentList = null;
			}
			base.Dispose(disposing);
		}
	}
}
