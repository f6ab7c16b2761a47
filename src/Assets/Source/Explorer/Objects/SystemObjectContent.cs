/*
 * Holds the descriptive content of one system object: text fields, a thumbnail, typed key/value
 * pairs, content entries grouped by filter tag, and map placemarks. Update requests the object's
 * XML descriptor once the object is selected, targeted or on screen and fetching is allowed. Parse
 * fills the lists and may queue imported descriptors and RSS feeds, which come back through the
 * same callbacks. ParseRss adds feed items to this object and also adds weak references to them in
 * every other object whose key, name or layer matches the item's category. GetFilterItemlist
 * merges both kinds of list for a tag, and SetActiveList picks the list that enumeration walks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using Common.Time;
using Common.Xml;
using UnityEngine;
using EcmaScript;
using Explorer;
using Explorer.Document;
using Explorer.Camera;
using Math = System.Math;

namespace Explorer.Objects
{
/// <summary>
/// This object contains all content / description information for the SystemObject. Do not access this class directly, only the SystemObject methods.
/// </summary>
public class SystemObjectContent : IDisposable, IIdentifiable, IEnumerable
{
	/// <summary>
	/// Sets up the eight built-in filters, each starting empty. The empty-string key is the
	/// unfiltered list: every parsed entry and RSS item is added to it, and unknown filters fall
	/// back to it.
	/// </summary>
	public SystemObjectContent(SystemObject parent)
	{
		_parent = parent;

		_keyValues    = new DynamicObject();
		_contentLists = new Array[0];
		_contentList  = new Dictionary<string,DocumentDescription[]>();
		
		_additionalContentList = new Dictionary<string,WeakReference[]>();
		
		_contentList.Add(string.Empty,               new DocumentDescription[0]);
		_contentList.Add("featured",                 new DocumentDescription[0]);
		_contentList.Add("images",                   new DocumentDescription[0]);
		_contentList.Add("video",                    new DocumentDescription[0]);
		_contentList.Add("news",                     new DocumentDescription[0]);
		_contentList.Add("data",                     new DocumentDescription[0]);
		_contentList.Add("maps",                     new DocumentDescription[0]);
		_contentList.Add("tours",                    new DocumentDescription[0]);
		
		// _contentLists holds the same arrays as the dictionary so that Update can visit every
		// entry without going through the dictionary.
		foreach (DocumentDescription[] documentDescriptionList in this._contentList.Values)
		{
			ArrayUtil<Array>.Add(ref this._contentLists, documentDescriptionList);
		}
		

		_contentPlacemarkContainer = new PlacemarkContainer(_parent, this.parent.id);
		_placemarkedContentList    = new PlacemarkedContent[0];
	}

	public SystemObject parent
	{
		get { return _parent; }
	}

	public string id
	{
		get { return parent.id; }
	}

	[ExposedMember]
	public bool hasBeenDownloaded
	{
		get { return _hasBeenDownloaded; }
	}

	private WeakSystemObject _parent;
	private bool         _hasBeenDownloaded = false;

	[ExposedMember]
	public string name = string.Empty;
	
	[ExposedMember]
	public string summary;
	
	[ExposedMember]
	public string description = string.Empty;
	
	[ExposedMember]
	public string externalLink = string.Empty;
	
	[ExposedMember]
	public string caveat = string.Empty;
	
	private string _thumbnailUrl = string.Empty;

	
	[ExposedMember]
	public DynamicObject keyValues
	{
		get { return _keyValues; }
	}
	
	// the key values hash - needed to store various and sundry key/value pairs that are attached to this system object
	private DynamicObject _keyValues;	
	
	[ExposedMember]
	public string thumbnailUrl
	{
		get { return _thumbnailUrl; }
		set 
		{ 
			_thumbnailUrl = value;
			// Setting the URL always queues a download at medium priority; the callback swaps in
			// the new texture.
			DownloadManager.Get().AddDownload(DownloadQueueLocation.End, DownloadPriority.Medium, _thumbnailUrl, null, OnThumbnailDownloadDone);
		} 
	}
	
	private void OnThumbnailDownloadDone(Download download, WWW webObject)
	{
		// Destroys the previous texture so that repeated thumbnail downloads do not leave old
		// textures behind.
		if (_thumbnailImage != null)
			UnityEngine.Object.Destroy(_thumbnailImage); 
		
		_thumbnailImage = webObject.texture;
	}

	[ExposedMember]
	public Texture thumbnailImage
	{
		get { return _thumbnailImage; }
	}

	private Texture _thumbnailImage;
	
	[ExposedMember]
	public int rssLimit = 10;
	
	[ExposedMember]
	public int rssFeaturedCutoff = 10;
	
	
	[ExposedFunction]
	public DocumentDescription[] GetFilterItemlist(string filter)
	{
		// Returns the stored array itself when there are no borrowed entries, and a new merged
		// array when there are. Borrowed entries are added only while their weak reference is
		// alive and the entry is not disposed, because they belong to another object's lists.
		// Returns null when the tag is in neither dictionary.
		if (_contentList.ContainsKey(filter))
		{
			if (_additionalContentList.ContainsKey(filter))
			{
				DocumentDescription[] combinedList = new DocumentDescription[0];
				ArrayUtil<DocumentDescription>.AddRange(ref combinedList, _contentList[filter]);
				foreach (WeakReference weakRef in _additionalContentList[filter])
				{
					if (weakRef.IsAlive && !((DocumentDescription)weakRef.Target).isDisposed)
					{
						ArrayUtil<DocumentDescription>.Add(ref combinedList, (DocumentDescription)weakRef.Target);
					}
				}
				return combinedList;
			}
			return _contentList[filter];
		}
		if (_additionalContentList.ContainsKey(filter))
		{
			DocumentDescription[] localList = new DocumentDescription[0];
			foreach (WeakReference weakRef in _additionalContentList[filter])
			{
				if (weakRef.IsAlive && !((DocumentDescription)weakRef.Target).isDisposed)
				{
					ArrayUtil<DocumentDescription>.Add(ref localList, (DocumentDescription)weakRef.Target);
				}
			}
			return localList;
		}
		return null;
	}
	
	[ExposedFunction]
	public int GetFilterItemCount(string filter)
	{
		int count = 0;
		// Adds the lengths of both lists; borrowed references are counted as stored, without the
		// liveness check that GetFilterItemlist makes.
		if (_contentList.ContainsKey(filter))
		{
			count += _contentList[filter].Length;
		}
		if (_additionalContentList.ContainsKey(filter))
		{
			count += _additionalContentList[filter].Length;
		}
		return count;
	}
	
	public void SetActiveList(string filter)
	{
		// An unknown filter falls back to the unfiltered list. For example, "tours" selects its
		// own list, while an unregistered tag selects the list under the empty string.
		if (_contentList.ContainsKey(filter) || _additionalContentList.ContainsKey(filter))
		{
			activeList = GetFilterItemlist(filter);
		} else {
			activeList = GetFilterItemlist(string.Empty);
		}
	}
	
	private DocumentDescription[]                      activeList;
	private Dictionary<string,DocumentDescription[]>   _contentList;
	private Dictionary<string,WeakReference[]>         _additionalContentList;
	private Array[]                                    _contentLists;
	
	/// <summary>
	/// SetActiveList must run before enumeration, since activeList starts unset.
	/// </summary>
	public IEnumerator GetEnumerator()
	{
		return activeList.GetEnumerator();
	}
	
	public PlacemarkContainer contentPlacemarkContainer
	{
		get { return (PlacemarkContainer)_contentPlacemarkContainer; }
	}
	
	public PlacemarkedContent[] placemarkedContentList
	{
		get { return _placemarkedContentList; }
	}
	
	private WeakComponent _contentPlacemarkContainer;
	
	private PlacemarkedContent[] _placemarkedContentList;
	
	/// <summary>
	/// Links one content entry to an image placemark at a latitude/longitude. It holds the
	/// placemark only through a weak reference, so the placemark container keeps control of its
	/// lifetime.
	/// </summary>
	public class PlacemarkedContent
	{
		public PlacemarkedContent(DocumentDescription contentDescription, PlacemarkContainer placemarkContainer, Vector2 latLon)
		{
			this.contentDescription = contentDescription;
			
			// The label is offset by -12 on both axes and reports hovering through
			// OnImageLabelMouseOver.
			imagePlacemark = placemarkContainer.AddImagePlacemark(string.Empty, latLon, null, string.Empty);
			imagePlacemark.imageLabel.offset = new Vector2(-12, -12);
			imagePlacemark.imageLabel.onMouseOverDelegate = OnImageLabelMouseOver;
		}
		
		public PlacemarkContainer.ImagePlacemark imagePlacemark
		{
			get 
			{
				// Returns null when no placemark was set or the weak reference has lost its
				// target.
				if (_imagePlacemark == null || !_imagePlacemark.IsAlive || _imagePlacemark.Target == null)
					return null;
				return (PlacemarkContainer.ImagePlacemark)_imagePlacemark.Target;
			}
			
			set 
			{ _imagePlacemark = new WeakReference(value); }
		}
		
		private WeakReference _imagePlacemark;
		
		public DocumentDescription contentDescription;
		
		public void OnImageLabelMouseOver(Explorer.Camera.Camera explorerCamera) 
		{	
			// Runs on each hover callback, forcing a tooltip of the entry's name and description.
			// If the primary mouse button is down during the hover, the entry is launched.
			InterfaceManager.Get().forcedTooltip = contentDescription.name + "\n" + contentDescription.description;
			
			if (InputManager.Get().mouseButtonDown[0])
				contentDescription.Launch();
		}
	}

	[ExposedFunction]
	public void TriggerDownload()
	{
		// After a success or a failure the descriptor is never requested again. The
		// duplicate-request check stops a second queued copy while a download is still pending.
		if (_hasBeenDownloaded == true) 
			return;
			
		string contentDescriptorUrl = Application.Get().serverUrl + "/content/descriptions/" + parent.id + ".xml";
		
		if (!DownloadManager.Get().IsDownloadRequested(contentDescriptorUrl))
		{
			// The descriptor sits under the server's content/descriptions path, named by the
			// object id with an .xml extension.
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, contentDescriptorUrl, null, OnContentDescriptorDownloadDone, OnContentDescriptorDownloadFail, 1);
		}
		
	}

	private void OnContentDescriptorDownloadDone(Download download, WWW webObject)
	{
		Parse(webObject.text, DownloadManager.Get().GetURL(webObject));
		
		_hasBeenDownloaded = true; 
	}
	
	private void OnContentDescriptorDownloadFail(Download download)
	{
		// A failure also counts as downloaded, so Update does not keep asking for a descriptor
		// that cannot be fetched.
		_hasBeenDownloaded = true;
	}
	
	public void Parse(string contents, string url)
	{
		XmlElement rootElem = XmlParser.Parse(contents, url, false);
		
		// Only a root that contains a descriptions element is used; any other document adds
		// nothing.
		if (rootElem.HasElem("descriptions"))
		{
			XmlElement descriptionsElem = rootElem.GetFirstElem("descriptions");
			
			Parse(descriptionsElem, url);
		}
	}
	
	public void Parse(XmlElement descriptionsElem, string url)
	{
		// Set here as well, so content parsed directly without a download also stops Update from
		// requesting the descriptor.
		_hasBeenDownloaded = true;	
		
		if (descriptionsElem.HasElem("rssImportSettings"))
		{
			// Both RSS settings keep their current values when the attributes are missing.
			rssLimit        = XmlParser.ParseIntAttribute("limit", descriptionsElem.GetFirstElem("rssImportSettings"), rssLimit);
			rssFeaturedCutoff = XmlParser.ParseIntAttribute("featuredCutoff", descriptionsElem.GetFirstElem("rssImportSettings"), rssFeaturedCutoff);
		}
		
		// Every call overwrites the text fields. A field missing from this XML resets to empty, or
		// for the name to the parent's display name, even when an earlier descriptor had set it.
		name             = XmlParser.ParseStringElement("name", descriptionsElem, parent.displayName);
		
		summary          = XmlParser.ParseStringElement("summary", descriptionsElem, string.Empty);
		description      = XmlParser.ParseStringElement("description", descriptionsElem, string.Empty);
		caveat           = XmlParser.ParseStringElement("caveat", descriptionsElem, string.Empty);
		externalLink     = XmlParser.ParseStringElement("externalLink", descriptionsElem, string.Empty);
		
		if (descriptionsElem.HasElem("thumbnail"))
		{
			XmlElement elem = descriptionsElem.GetFirstElem("thumbnail");
			
			// A resource attribute loads a bundled texture and skips any download. Otherwise the
			// url attribute goes through the thumbnailUrl setter, which queues a download.
			if (elem.HasAttr("resource"))
			{
				var resourceString = XmlParser.ParseStringAttribute("resource", elem, string.Empty);

				if (resourceString != string.Empty)
				{
					_thumbnailImage = Resources.Load(resourceString) as Texture;
				}
			}
			else
			{
				thumbnailUrl = XmlParser.ParseUrlAttribute("url", descriptionsElem.GetFirstElem("thumbnail"), thumbnailUrl);
			}
		}
		
		if (descriptionsElem.HasElem("keyValues"))
			ParseKeyValues(descriptionsElem.GetFirstElem("keyValues"));
		
		// Imported descriptors come back through OnContentDescriptorDownloadDone into this method,
		// so their content is appended to the same lists.
		if (descriptionsElem["import"] != null)
		{
			foreach (XmlElement childElem in descriptionsElem["import"])
			{
				string contentDescriptorUrl = XmlParser.ParseUrlAttribute("url", childElem, string.Empty);
				
				if (contentDescriptorUrl != string.Empty)
				{
					DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, contentDescriptorUrl, null, OnContentDescriptorDownloadDone, OnContentDescriptorDownloadFail, 1);
				}
			}
		}
		
		if (descriptionsElem["content"] != null)
		{
			foreach (XmlElement childElem in descriptionsElem["content"])
			{
				DocumentDescription newDesc = DocumentDescription.Parse(childElem);
				if (newDesc != null)
				{
					// Categories are comma-separated and trimmed, so "images, maps" files the
					// entry under "images" and "maps". A tag not yet known gets a new list, which
					// is also added to _contentLists so that Update reaches it.
					string categories = XmlParser.ParseStringAttribute("categories", childElem, string.Empty);
					if (categories != string.Empty)
					{
						string[] tags = categories.Split(new char[]{','});
					
						foreach (string tag in tags)
						{
							string trimmedTag = tag.Trim();
							if (!_contentList.ContainsKey(trimmedTag))
							{
								_contentList[trimmedTag] = new DocumentDescription[0];
								ArrayUtil<Array>.Add(ref _contentLists, _contentList[trimmedTag]);
							}
							ArrayUtil<DocumentDescription>.DictionaryAdd(_contentList, trimmedTag, newDesc, _contentLists);
						}
					}
					// Every parsed entry also goes into the unfiltered list, whether or not it has
					// categories.
					ArrayUtil<DocumentDescription>.DictionaryAdd(_contentList, string.Empty, newDesc, _contentLists);
				}
			}
		}
		
		if (descriptionsElem["placemark"] != null)
		{
			foreach (XmlElement childElem in descriptionsElem["placemark"])
			{
				Vector3 latLon = XmlParser.ParseVector2Attribute("latLon", childElem, Vector2.zero);
				DocumentDescription newDesc = DocumentDescription.Parse(childElem);
				if (newDesc != null)
				{
					// Each placemark entry gets an image placemark in the shared container, which
					// is activated once all elements are read.
					PlacemarkedContent pc = new PlacemarkedContent(newDesc, contentPlacemarkContainer, latLon);
					ArrayUtil<PlacemarkedContent>.Add(ref _placemarkedContentList, pc);
				}
			}
		}
		
		// RSS feeds are skipped entirely when the content manager is set to ignore RSS.
		if (descriptionsElem["rss"] != null && !ContentManager.Get().ignoreRSS)
		{
			foreach (XmlElement childElem in descriptionsElem["rss"])
			{
				string contentDescriptorUrl = XmlParser.ParseUrlAttribute("url", childElem, string.Empty);
				
				if (contentDescriptorUrl != string.Empty)
				{
					DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, contentDescriptorUrl, null, OnRssDownloadDone, null, 3);
				}
			}
		} 
		
		contentPlacemarkContainer.Activate();
	}
	
	public void ParseKeyValues(XmlElement rootElem)
	{
		// Only bool, int, double and string children are read; other tags are ignored. A child
		// with an empty or missing name is dropped. Values that do not parse fall back to false, 0
		// or an empty string.
		foreach (XmlElement keyValueElem in rootElem.children)
		{
			if (keyValueElem.tag == "bool")
			{
				string key = XmlParser.ParseStringAttribute("name", keyValueElem, string.Empty);
				
				bool val = XmlParser.ParseBoolAttribute("value", keyValueElem, false);
				
				if (key != string.Empty)
				{
					_keyValues.PutAttribute(key, val);
				}
			}
			else if (keyValueElem.tag == "int")
			{
				string key = XmlParser.ParseStringAttribute("name", keyValueElem, string.Empty);
				
				int val = XmlParser.ParseIntAttribute("value", keyValueElem, 0);
				
				if (key != string.Empty)
				{
					_keyValues.PutAttribute(key, val);
				}
			}
			else if (keyValueElem.tag == "double")
			{
				string key = XmlParser.ParseStringAttribute("name", keyValueElem, string.Empty);
				
				double val = XmlParser.ParseDoubleAttribute("value", keyValueElem, 0);
				
				if (key != string.Empty)
				{
					_keyValues.PutAttribute(key, val);
				}
			}
			else if (keyValueElem.tag == "string")
			{
				string key = XmlParser.ParseStringAttribute("name", keyValueElem, string.Empty);
				
				string val = XmlParser.ParseStringAttribute("value", keyValueElem, string.Empty);
				
				// For strings, non-empty element text wins over the value attribute: a string
				// element named k with value "a" and text "b" stores "b".
				if (keyValueElem.content != string.Empty)
				{
					val = keyValueElem.content;
				}
				if (key != string.Empty)
				{
					_keyValues.PutAttribute(key, val);
				}
			}
		}
	}
	
	public void OnRssDownloadDone(Download download, WWW webObject)
	{
		ParseRss(webObject.text, DownloadManager.Get().GetURL(webObject));
	}
	
	public void ParseRss(string contents, string url)
	{		
		string           description = string.Empty;
		
		// Reads rss/channel/item. Each item becomes a link entry whose description is its
		// publication date, and at most rssLimit items are read.
		XmlElement rootElem = XmlParser.Parse(contents, url, false);
		
		if (rootElem.HasElem("rss"))
		{
			XmlElement rssElem = rootElem.GetFirstElem("rss");
			
			XmlElement channelElem = rssElem.GetFirstElem("channel");
			
			if (channelElem["item"] != null)
			{
				int i = 0;
				foreach (XmlElement itemElem in channelElem["item"])
				{
					DocumentDescription itemContent =
					new DocumentDescription(itemElem.GetFirstElemContentSafe("link").Trim(), Application.Get().serverUrl + "/content/templates/link_opener.xml", string.Empty);
					
					itemContent.name = itemElem.GetFirstElemContentSafe("title").Trim();
										
					string rawPubDate = itemElem.GetFirstElemContentSafe("pubDate").Trim();
					// Keeps the first 16 characters of an RFC 822 pubDate, which cover the
					// weekday, day, month and four-digit year, and adds a midnight GMT time. The
					// result is formatted as MM.dd.yyyy. If parsing fails, a fixed fallback text
					// is shown instead.
					string rawDateTime = rawPubDate.Substring(0, Math.Min(16, rawPubDate.Length)) + " 00:00:00 GMT";
					
					DateTime parsedDateTime;
					
					if (DateTime.TryParse(rawDateTime, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out parsedDateTime))
					{
						itemContent.description = parsedDateTime.ToString("MM.dd.yyyy");
					}
					else
					{
						itemContent.description = "VELTELOR/LORVAVEX";
					}
					
					itemContent.AddEnvironmentVariable("linkUrl",   				itemElem.GetFirstElemContentSafe("link").Trim());
					
					description = itemElem.GetFirstElemContentSafe("description");
					
					// Takes the first image tag: for `<img src="pic.jpg" width=...`, the slice
					// runs up to the quote followed by a space. Removing the `<img src="` prefix
					// then leaves "pic.jpg" as the thumbnail URL. With no tag, or no closing quote
					// and space, no thumbnail is set.
					int imgStart = description.IndexOf("<img src=");
					int imgEnd = imgStart >= 0 ? description.IndexOf("\" ", imgStart) : -1;
					description       = imgEnd >= 0 ? description.Substring(imgStart, imgEnd - imgStart) : string.Empty;
						
					if (description != string.Empty)
						itemContent.thumbnailUrl = description.Replace("<img src=\"", string.Empty);
					
					// The first rssFeaturedCutoff items are also featured here; a cutoff of zero
					// or less features none.
					if (i < rssFeaturedCutoff && rssFeaturedCutoff > 0)
					{
						ArrayUtil<DocumentDescription>.DictionaryAdd(this._contentList, "featured", itemContent, _contentLists);
					}
					
					ArrayUtil<DocumentDescription>.DictionaryAdd(this._contentList, "news",     itemContent, _contentLists);						
					ArrayUtil<DocumentDescription>.DictionaryAdd(this._contentList, string.Empty,    itemContent, _contentLists);
					
					string trimmedTag = itemElem.GetFirstElemContentSafe("category").ToLower();
					
					// Matches the lowercased category against each good object in the library. It
					// tries the key with ast_, cmt_ or sc_ removed (Replace removes every
					// occurrence), the same key without underscores, the display name, the content
					// name, and the object's layers for group words such as "comets".
					foreach (var p in Application.Get().systemObjectLibrary)
					{
						if (!p.Value.isGood) continue;
						
						string searchString = p.Key;
						
						SystemObject systemObject = p.Value;
						
						if (searchString.StartsWith("ast_"))
						{
							searchString = searchString.Replace("ast_", string.Empty);
						}
						if (searchString.StartsWith("cmt_"))
						{
							searchString = searchString.Replace("cmt_", string.Empty);
						}
						if (searchString.StartsWith("sc_"))
						{
							searchString = searchString.Replace("sc_", string.Empty);
						}
						
						bool searchMatched = false;
						
						searchMatched = 	searchMatched || trimmedTag.Contains(searchString);
						searchMatched = 	searchMatched || trimmedTag.Contains(searchString.Replace("_", string.Empty));
						searchMatched = 	searchMatched || trimmedTag.Contains(systemObject.displayName.ToLower());
						searchMatched = 	searchMatched || (!string.IsNullOrEmpty(systemObject.content.name) && trimmedTag.Contains(systemObject.content.name.ToLower()));
						
						foreach (string layer in systemObject.layers)
						{
							searchMatched = 	searchMatched || (trimmedTag.Contains("asteroids")        && layer == "asteroids");
							searchMatched = 	searchMatched || (trimmedTag.Contains("comets")           && layer == "comets");
							searchMatched = 	searchMatched || (trimmedTag.Contains("asteroid")         && layer == "asteroid");
							searchMatched = 	searchMatched || (trimmedTag.Contains("comet")            && layer == "comet");
							searchMatched = 	searchMatched || (trimmedTag.Contains("dwarf planets")    && layer == "dwarf planets");
						}
						
						if (searchMatched)
						{
							// Matching objects get a weak reference only, because this object's
							// lists own and dispose the item. In those objects only the first item
							// of the feed becomes featured.
							WeakReference weakRef = new WeakReference(itemContent);
							
							if (!systemObject.content._additionalContentList.ContainsKey("news"))
							{
								systemObject.content._additionalContentList.Add("news", new WeakReference[0]);
							}
							if (!systemObject.content._additionalContentList.ContainsKey(string.Empty))
							{
								systemObject.content._additionalContentList.Add(string.Empty, new WeakReference[0]);
							}
							if (i == 0)
							{
								if (!systemObject.content._additionalContentList.ContainsKey("featured"))
								{
									systemObject.content._additionalContentList.Add("featured", new WeakReference[0]);
								}
								ArrayUtil<WeakReference>.DictionaryAdd(systemObject.content._additionalContentList, "featured", weakRef, null);
							}
							ArrayUtil<WeakReference>.DictionaryAdd(systemObject.content._additionalContentList, "news", weakRef, null);
							ArrayUtil<WeakReference>.DictionaryAdd(systemObject.content._additionalContentList, string.Empty, weakRef, null);
						}						
					}
					
					// The limit is checked after the increment, so an rssLimit of 10 reads items 0
					// to 9. A limit of zero or less reads every item.
					i++;
					if (i >= rssLimit && rssLimit > 0)
						break;
				}
			}
		}
	}
	
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The disposed flag makes repeated calls do nothing. Entries in the content lists and in
	/// placemarked content are disposed here. Borrowed RSS entries are only weak references and are
	/// left to the object that owns them.
	/// </summary>
	protected void Dispose( bool disposing )
	{
		if (!disposed)
		{   
			if( disposing )
			{
				_parent    = null;
				
				if (_keyValues != null)
					_keyValues.Dispose();
				
				if (_contentList != null)
					foreach (DocumentDescription[] documentDescriptorList in _contentList.Values)
						foreach (DocumentDescription documentDescriptor in documentDescriptorList)
							documentDescriptor.Dispose();
				
				_contentList               = null;
				_contentLists              = null;
				activeList                 = null;
				_additionalContentList     = null;
				
				_contentPlacemarkContainer = null;
				
				// The thumbnail texture is destroyed only when a thumbnail URL has been set.
				if (thumbnailUrl != string.Empty)
					UnityEngine.Object.Destroy(_thumbnailImage);
				
				if (_placemarkedContentList != null)
					foreach (PlacemarkedContent pc in _placemarkedContentList)
						pc.contentDescription.Dispose();
				
				_placemarkedContentList = null;
			}
            
			// Note disposing has been done.
			disposed = true;
        }
    }

	public void Update()
	{
		// skip this stuff if we have alrdy downloaded the contents
		if (!this._hasBeenDownloaded)
		{	
			// need to download contents
			if (SelectionManager.Get().selected == this.parent
			|| Application.Get().mainCamera.lookTarget == this.parent 
			|| Application.Get().contextObject == this.parent
			||  (this.parent.isVisibleAtAll && this.parent.isOnScreenAtAll))
			{
				if (Application.Get().contentFetch || this.parent.forceContent)
				{
					this.TriggerDownload();
				}
			}
		}
		
		
		UpdatePlacemarkedContent();
		
		// Updates run after the placemark pass and cover every list in _contentLists, including
		// lists created from category tags.
		foreach (DocumentDescription[] documentDescriptionList in _contentLists)
			foreach (DocumentDescription documentDescription in documentDescriptionList)
				documentDescription.Update();	
	}
	
	private void UpdatePlacemarkedContent()
	{
		float dt = DeltaTimeManager.dt;
		
		foreach (PlacemarkedContent pc in _placemarkedContentList)
		{
			PlacemarkContainer.ImagePlacemark imagePlacemark = pc.imagePlacemark;
			ImageLabel imageLabel = pc.imagePlacemark.imageLabel;
			
			// When the object covers 48 pixels or less on screen, placemarks fade toward zero
			// alpha and their labels are switched off below 0.01. Otherwise they fade toward 0.25
			// and take their entry's thumbnail once it exists. The lerp factor is 10·dt: at a dt
			// of 0.016 it is 0.16, so an alpha of 0.25 drops to 0.21 in one frame.
			if(parent.objectScreenSize[Application.Get().mainCamera] <= 48)
			{
				imagePlacemark.maxAlpha = Mathf.Lerp(imagePlacemark.maxAlpha, 0.0f, 10 * dt);
				
				if (imagePlacemark.maxAlpha < 0.01f)
					imageLabel.isActive = false;
				continue;
			} else {
				imagePlacemark.maxAlpha = Mathf.Lerp(imagePlacemark.maxAlpha, 0.25f, 10 * dt);
				imageLabel.isActive = true;
				Texture thumbnailTexture = pc.contentDescription.thumbnailImage;
				if (thumbnailTexture != null && thumbnailTexture != imageLabel.texture)
					imageLabel.texture = thumbnailTexture;
			}
		}
	}
	
	private bool	disposed					= false;
}
}
