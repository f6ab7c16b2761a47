/*
 * Describes one launchable document read from XML: its id, primary and alternate URLs, display
 * text, thumbnail, and the text replacements and typed variables handed to the document once it
 * loads. Parse builds the description. Launch then downloads the document text, and
 * OnDocumentDownloadDone applies the replacements, creates and parses a Document, registers it
 * with DocumentManager, and only after that copies the variables in. Setting thumbnailUrl queues a
 * separate texture download whose result replaces any earlier texture. Dispose destroys the
 * thumbnail texture and empties both maps.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Animation;
using Common.Xml;
using EcmaScript;
using UnityEngine;

namespace Explorer.Document
{
  public class DocumentDescription : IDisposable
  {
    #region Var

    [ExposedMember]
    public bool notRightLabel = false;

    [ExposedMember]
    public bool openOnlyWhenReady = false;

    [ExposedMember]
    public string id = string.Empty;

    [ExposedMember]
    public string url = string.Empty;

    [ExposedMember]
    public string eyesUrl = string.Empty;

    [ExposedMember]
    public string urlAD14 = string.Empty;

    [ExposedMember]
    public string urlQE2 = string.Empty;

    [ExposedMember]
    public string name = string.Empty;

    [ExposedMember]
    public string description = string.Empty;

    [ExposedMember]
    public string startWithTourLink = "Tour";

    [ExposedMember]
    public string startWithFeatureLink = string.Empty;

    WeakDocument _document = null;
    [ExposedMember]
    public Document document
    {
      get
      {
        return _document;
      }
    }

    [ExposedMember]
    public bool isLoaded
    {
      get
      {
        // With no document yet, nothing counts as loaded.
        if (document == null)
        {
          return false;
        }

        // Loaded means the document reports ready and is not yet done, so a document that is still
        // parsing or has finished both read as not loaded.
        return (this.document.isReady && !this.document.isDone);
      }
    }

    string _thumbnailUrl = string.Empty;

    [ExposedMember]
    public string thumbnailUrl
    {
      get
      {
        return _thumbnailUrl;
      }
      set
      {
        _thumbnailUrl = value;

        // Every assignment queues a new download at the back of the queue, even for an unchanged
        // or empty value. The texture arrives later through OnThumbnailDownloadDone.
        DownloadManager.Get().AddDownload(DownloadQueueLocation.End, DownloadPriority.Medium,
          _thumbnailUrl, null, OnThumbnailDownloadDone, null, 0, false);
      }
    }

    Texture _thumbnailImage = null;

    [ExposedMember]
    public Texture thumbnailImage
    {
      get
      {
        return _thumbnailImage;
      }
    }

    [ExposedMember]
    public double tooltipTimer = 0.0;

    [ExposedMember]
    public float alpha
    {
      get
      {
        return _alphaControl.GetValue();
      }
    }

    public TransitionController<float> _alphaControl = null;
    [ExposedMember]
    public TransitionController<float> alphaControl
    {
      get { return _alphaControl; }
    }

    public Dictionary<string, string> environmentReplaces = null;
    public Dictionary<string, object> environmentVariables = null;

    #endregion

    #region Constructor

    public DocumentDescription(string id, string url, string eyesUrl)
    {
      this.id = id;
      this.url = url;
      this.eyesUrl = eyesUrl;

      this._alphaControl =
        new TransitionController<float>(0f, TransitionFunctions.TransitionFloat);

      // Both maps exist from construction, so Parse and the Add methods can write to them without
      // null checks.
      this.environmentReplaces = new Dictionary<string, string>();
      this.environmentVariables = new Dictionary<string, object>();
    }

    #endregion

    #region Cleanup pattern

    bool disposed = false;
    public void Dispose()
    {
      // Dispose of unmanaged resources.
      Dispose(true);
      // Suppress finalization.
      System.GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
      // Check to see if Dispose has already been called.
      if (!this.disposed)
      {
        // Destroy texture
        if ((UnityEngine.Object)_thumbnailImage != (UnityEngine.Object)null)
        {
          // This runs whether or not disposing is true. The UnityEngine.Object casts use Unity's
          // overloaded comparison, so a texture that was already destroyed compares as null and is
          // skipped.
          GameObject.Destroy(_thumbnailImage);
        }

        // If disposing equals true, dispose all managed 
        // and unmanaged resources.
        if (disposing)
        {
          // The maps are left empty but non-null, while the alpha controller and the document link
          // are dropped.
          this.environmentReplaces.Clear();

          this.environmentVariables.Clear();

          this._alphaControl = null;

          this._document = null;
        }

        this.disposed = true;
      }
    }

    public bool isDisposed
    {
      get { return disposed; }
    }

    #endregion
    #region Func.XML

    /// <summary>
    /// Returns null unless the document element supplies an id other than empty or "default" and at
    /// least one of url or eyesUrl. Every other element is optional and keeps its default value
    /// when absent.
    /// </summary>
    public static DocumentDescription Parse(XmlElement rootElem)
    {
      string id = string.Empty;
      string url = string.Empty;
      string eyesUrl = string.Empty;

      // id, url and eyesUrl come only from attributes on the first document child. Without that
      // child all three stay empty, and the id check returns null.
      if (rootElem.HasElem("document"))
      {
        XmlElement docRoot = rootElem.GetFirstElem("document");
        id = XmlParser.ParseStringAttribute("id", docRoot, id);
        url = XmlParser.ParseUrlAttribute("url", docRoot, url);
        eyesUrl = XmlParser.ParseStringAttribute("eyesUrl", docRoot, eyesUrl);
      }
      
      if (id == string.Empty || id == "default")
      {
        return null;
      }

      // Example: a document element with an id and only eyesUrl passes this check, and Launch
      // later opens eyesUrl externally because url is empty.
      if (url == string.Empty && eyesUrl == string.Empty)
      {
        return null;
      }

      var item = new DocumentDescription(id, url, eyesUrl);

      item.name = XmlParser.ParseStringElement("name", rootElem, item.name);
      item.description = XmlParser.ParseStringElement("description", rootElem, item.description);
      //adding alternate document urls
      if (item.name.ToString().Contains("Asteroid") && (item.name.ToString().Contains("Flybys")))
      {
        // Only names containing both substrings get alternates: urlAD14 comes from the
        // documentExtra element's url attribute and urlQE2 from the document element's, each
        // falling back to the primary url.
        item.urlAD14 = XmlParser.ParseUrlAttribute("url", rootElem.GetFirstElem("documentExtra"), url);
        item.urlQE2 = XmlParser.ParseUrlAttribute("url", rootElem.GetFirstElem("document"), url);
      }

      if (rootElem.HasElem("thumbnail"))
      {
        // Assigning through the property starts the thumbnail download right away.
        item.thumbnailUrl = XmlParser.ParseUrlAttribute("url", rootElem.GetFirstElem("thumbnail"), item.thumbnailUrl);
      }
      if (rootElem.HasElem("document"))
      {
        XmlElement documentRoot = rootElem.GetFirstElem("document");

        item.openOnlyWhenReady = XmlParser.ParseBoolAttribute("openOnlyWhenReady", documentRoot, item.openOnlyWhenReady);

        // loop through each element and add replace or argument
        foreach (var elem in documentRoot.children)
        {
          // Child tags other than these five are ignored. A replace entry is keyed by its key
          // attribute, and the typed variables are keyed by name. Entries with an empty key are
          // dropped, and a repeated key overwrites the earlier value because the Add methods
          // assign through the indexer.
          if (elem.tag == "replace")
          {
            var key = XmlParser.ParseStringAttribute("key", elem, string.Empty);
            var value = XmlParser.ParseStringAttribute("value", elem, string.Empty);

            if (key != string.Empty)
            {
              item.AddEnvironmentReplace(key, value);
            }
          }
          else if (elem.tag == "bool")
          {
            var key = XmlParser.ParseStringAttribute("name", elem, string.Empty);
            var value = XmlParser.ParseBoolAttribute("value", elem, false);

            if (key != string.Empty)
            {
              item.AddEnvironmentVariable(key, value);
            }
          }
          else if (elem.tag == "int")
          {
            var key = XmlParser.ParseStringAttribute("name", elem, string.Empty);
            // Example: an int child with name "level" and value "3" stores a boxed 3 under
            // "level".
            var value = XmlParser.ParseIntAttribute("value", elem, 0);

            if (key != string.Empty)
            {
              item.AddEnvironmentVariable(key, value);
            }
          }
          else if (elem.tag == "double")
          {
            var key = XmlParser.ParseStringAttribute("name", elem, string.Empty);
            var value = XmlParser.ParseDoubleAttribute("value", elem, 0);

            if (key != string.Empty)
            {
              item.AddEnvironmentVariable(key, value);
            }
          }
          else if (elem.tag == "string")
          {
            var key = XmlParser.ParseStringAttribute("name", elem, string.Empty);
            var value = XmlParser.ParseStringAttribute("value", elem, string.Empty);

            // Non-empty element text takes precedence over the value attribute for string
            // variables.
            if (elem.content != string.Empty)
            {
              value = elem.content;
            }

            if (key != string.Empty)
            {
              item.AddEnvironmentVariable(key, value);
            }
          }
        }
      }

      //if the tutorial link exist then overwrite the startwithtourlink variable from the document.xml
      if (rootElem.HasElem("startWithTourLink"))
      {
        // startWithTourLink keeps "Tour" unless this element is present, in which case the
        // element's content replaces it.
        item.startWithTourLink = rootElem.GetFirstElemContentSafe("startWithTourLink");
      }

      //if there is a document that has a starting .htm page already set.
      if (rootElem.HasElem("startWithFeatureLink"))
      {
        item.startWithFeatureLink = rootElem.GetFirstElemContentSafe("startWithFeatureLink");
      }


      return item;
    }

    #endregion

    #region Func

    [ExposedFunction]
    public void ClearEnvironmentReplaces()
    {
      this.environmentReplaces.Clear();
    }
    [ExposedFunction]
    public void AddEnvironmentReplace(string key, string replace)
    {
      // Assigning through the indexer means an existing key has its value replaced rather than
      // throwing.
      this.environmentReplaces[key] = replace;
    }

    [ExposedFunction]
    public void ClearEnvironmentVariables()
    {
      this.environmentVariables.Clear();
    }

    [ExposedFunction]
    public void AddEnvironmentVariable(string key, object value)
    {
      this.environmentVariables[key] = value;
    }

    public void Update()
    {
      // The alpha controller is advanced only through this call.
      _alphaControl.Update();
    }

    [ExposedFunction]
    public void SetSideOfLabelToRight(bool outcome)
    {
        // Stores outcome in notRightLabel, which Launch uses to choose urlAD14 when true and
        // urlQE2 when false.
        notRightLabel = outcome;
    }

    [ExposedFunction]
    public void Launch()
    {
      // A non-empty url downloads and builds the document in the app. Otherwise eyesUrl is opened
      // through Unity's external URL handler.
      if (url != string.Empty)
      {
        // The chosen alternate overwrites url itself, so url keeps that value for later launches
        // and for the failure message.
        if (name.ToString().Contains("Asteroid") && (name.ToString().Contains("Flybys")))
        {
            if(notRightLabel)
            {
                url = urlAD14;
            }
            else
            {
                url = urlQE2;
            }
        }

        // A previously built document is removed from DocumentManager before it is disposed, so
        // the manager lets go of it before disposal.
        if (document != null)
        {
          // Dispose of current document object
          Document documentToDispose = document;

          // Remove document from document manager
          DocumentManager.Get().RemoveDocument(documentToDispose);

          // Dispose of document from memory
          documentToDispose.Dispose();
        }

        // Download document
        // NOTE:	Download priority is highest because it needs to bump everything down 
        //			in the queue to ensure it gets loaded before other documents.
        DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High,
          Application.Get().ProcessUrl(url), null, OnDocumentDownloadDone, OnDocumentDownloadFail, 0, false);
      }
      else
      {
        UnityEngine.Application.OpenURL(eyesUrl);
      }
    }



    private void OnDocumentDownloadDone(Download download, WWW webObject)
    {
      string text = webObject.text;

      //apply environment replaces
      foreach (string rKey in environmentReplaces.Keys)
      {
        // Replacements run one after another on the running text, so text produced by an earlier
        // replacement can be matched by a later key. Their order is the dictionary's enumeration
        // order.
        string rReplace = environmentReplaces[rKey];
        text = text.Replace(rKey, rReplace);
      }

      Document document = new Document(id);
      // The description points at the new document before parsing, so document is already non-null
      // while parsing runs, and isLoaded then depends on the document's ready state.
      this._document = document;

      Parser.Parse(document, text, DownloadManager.Get().GetURL(webObject));
      //Set the document's openOnlyWhenReady to the this object's

      document.openOnlyWhenReady = this.openOnlyWhenReady;

      {
        // Environment variables are copied only when the manager accepts the document. If
        // AddDocument returns false, the document stays referenced here but receives no variables.
        bool added = DocumentManager.Get().AddDocument(document);
        if (added)
        {
          foreach (string key in environmentVariables.Keys)
          {
            object value = environmentVariables[key];

            document.AddEnvironmentVariable(key, value);
          }
        }
      }
    }

    private void OnDocumentDownloadFail(Download download)
    {
      // Logs the current url, which may already be an alternate that Launch swapped in.
      Console.Get().Write("Document failed to download: " + url, false);
    }

    private void OnThumbnailDownloadDone(Download download, WWW webObject)
    {
      // The previous texture is destroyed first, so repeated thumbnailUrl assignments leave no old
      // textures alive. The last download to finish wins.
      if (_thumbnailImage != null)
      {
        GameObject.Destroy(_thumbnailImage);
      }

      this._thumbnailImage = webObject.texture;
    }
    #endregion
  }
}
