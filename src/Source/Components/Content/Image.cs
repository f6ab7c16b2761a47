/*
 * Holds an image's texture, either given directly or downloaded from a URL that the application
 * processes first. The URL constructor queues a high-priority download at once. Its callbacks then
 * either store the texture or empty the URL, and either outcome makes isReady true. Dispose
 * destroys any texture the image still holds.
 */
using Common.Xml;
using EcmaScript;
using UnityEngine;

namespace Explorer.Document.Content
{
	// <image id="..." url="..."/>: a texture downloaded for styles and element contents.
	public class Image : Content
	{
		private Texture2D _texture;
		private string _url = string.Empty;

		public Image(string id, Document parentDocument, Texture2D texture) : base(id, parentDocument)
		{
			_texture = texture;
		}

		public Image(string id, Document parentDocument, string url) : base(id, parentDocument)
		{
			_url = Application.Get().ProcessUrl(url);
			// The download starts in the constructor, so Parse alone begins the fetch, and the two
			// callbacks below settle isReady.
			DownloadManager.Get().AddDownload(DownloadQueueLocation.End, DownloadPriority.High, _url, null, OnImageDownloadDone, OnImageDownloadFail, 3, false);
		}

		/// <summary>
		/// Built on the first read of clear and then shared; it has no parent document.
		/// </summary>
		private static Image _clear = null;

		// A transparent 1x1 image.
		public static Image clear
		{
			get
			{
				if (_clear == null)
				{
					Texture2D texture = new Texture2D(1, 1);
					texture.SetPixel(0, 0, Color.clear);
					texture.Apply();
					_clear = new Image("clear", null, texture);
				}
				return _clear;
			}
		}

		[ExposedMember]
		public Texture2D texture
		{
			get { return _texture; }
		}

		public Texture2D GetBaseTexture()
		{
			return _texture;
		}

		[ExposedMember]
		public override bool isReady
		{
			// The texture constructor leaves _url empty, so that image is ready at once; after a
			// failed download the image is ready with a null texture.
			get { return _texture != null || _url == string.Empty; }
		}

		public static Image Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			string url = XmlParser.ParseUrlAttribute("url", rootElem, string.Empty);
			// Both attributes are required; if either is missing the result is null and no
			// download is queued.
			if (id != string.Empty && url != string.Empty)
			{
				return new Image(id, document, url);
			}
			return null;
		}

		private void OnImageDownloadDone(Download download, WWW webObject)
		{
			// A download that finishes after Dispose is dropped, so a disposed image keeps no
			// texture.
			if (!disposed)
			{
				_texture = webObject.texture;
			}
		}

		private void OnImageDownloadFail(Download download)
		{
			Console.Get().Write("Image '" + id + "' failed to download: " + _url, true);
			// Emptying the URL makes isReady true, so anything waiting on this image stops
			// waiting.
			_url = string.Empty;
		}

		protected override void Dispose(bool disposing)
		{
			// The texture is destroyed only on the first Dispose, whatever the value of disposing.
			if (!disposed && _texture != null)
			{
				Object.Destroy(_texture);
				_texture = null;
			}
			base.Dispose(disposing);
		}
	}
}
