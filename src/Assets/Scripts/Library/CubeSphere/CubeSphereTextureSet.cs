/*
 * Downloads six cube-face textures through DownloadManager and publishes them only as a complete
 * array. TriggerDownload passes NextLevel's stem to LoadLevel, which queues one URL per face or
 * one bundle URL. Each arrival fills the loading array, and when the last one is in, that array
 * replaces textures, the previous textures are destroyed and the next level is loaded. The base
 * class has a single level, while ProgressiveTextureSet overrides NextLevel to step through sizes.
 * A failure stops the chain.
 */
using System;
using UnityEngine;
using Common.Xml;

namespace CubeSphere
{
	// Six face textures (index as BasisVectors' faces) for a material property, downloaded once triggered: six images
	// <stem>_<face><urlExtension>, or with urlExtension ".unity3d" one asset bundle <stem>.unity3d holding the textures
	// "0" to "5". The stem is baseUrl; a ProgressiveTextureSet loads several sizes one after another.
	public class TextureSet : IDisposable
	{
		public string targetPropertyName;
		protected string baseUrl;
		protected string urlExtension;

		private Texture2D[] _textures;
		/// <summary>
		/// The level being filled. It becomes _textures only once all its downloads are in.
		/// </summary>
		private Texture2D[] loading;
		/// <summary>
		/// URLs of the level in flight. It is null when no level is loading, which isDownloadDone
		/// reads as done once the set has been triggered.
		/// </summary>
		private string[] urls;
		/// <summary>
		/// Downloads of the current level still outstanding: 6 for images, 1 for a bundle.
		/// </summary>
		private int remaining;
		private bool triggered;
		private bool _failed;
		private bool disposed;
		/// <summary>
		/// Kept from TriggerDownload so that every later level is queued at the same priority.
		/// </summary>
		private DownloadPriority priority;

		public TextureSet(string targetPropertyName, string baseUrl, string urlExtension)
		{
			this.targetPropertyName = targetPropertyName;
			this.baseUrl = baseUrl;
			this.urlExtension = urlExtension;
		}

		// <textureSet targetPropertyName="_MainTex" source="images|assetBundle|progressive" baseUrl="..." urlExtension=".png"/>
		public static TextureSet Parse(XmlElement elem)
		{
			string baseUrl = XmlParser.ParseUrlAttribute("baseUrl", elem, string.Empty);
			// Without a baseUrl there is nothing to fetch, so the element yields no set.
			if (baseUrl == string.Empty)
			{
				return null;
			}
			string propertyName = XmlParser.ParseStringAttribute("targetPropertyName", elem, "_MainTex");
			string source = XmlParser.ParseStringAttribute("source", elem, "images");
			// An asset bundle defaults to ".unity3d", which is the extension LoadLevel treats as a
			// bundle. Every other source defaults to ".png".
			string urlExtension = XmlParser.ParseStringAttribute("urlExtension", elem, source == "assetBundle" ? ".unity3d" : ".png");
			if (source == "progressive")
			{
				return new ProgressiveTextureSet(propertyName, baseUrl, urlExtension);
			}
			return new TextureSet(propertyName, baseUrl, urlExtension);
		}

		// One asset bundle of the six textures.
		public static TextureSet FromAssetBundle(string url, int size)
		{
			// Splits at the last dot, so "a.b/tex.unity3d" gives the stem "a.b/tex" and the
			// extension ".unity3d".
			int dot = url.LastIndexOf('.');
			return new TextureSet("_MainTex", url.Substring(0, dot), url.Substring(dot));
		}

		// The latest complete set, null until the first arrives.
		public Texture2D[] textures
		{
			get { return _textures; }
		}

		public bool downloadHasBeenTriggered
		{
			get { return triggered; }
		}

		public bool isReady
		{
			get { return _textures != null; }
		}

		public bool failed
		{
			get { return _failed; }
		}

		public bool isDownloadDone
		{
			get { return _failed || (triggered && urls == null); }
		}

		public float downloadProgress
		{
			get
			{
				// A set that has finished or failed gives 1. A set that has not been triggered
				// still has urls null and gives 0.
				if (isDownloadDone || urls == null)
				{
					return isDownloadDone ? 1f : 0f;
				}
				float sum = 0f;
				foreach (string url in urls)
				{
					// A URL that DownloadManager no longer reports as requested counts as 1. For
					// example, four faces finished and two at 0.5 give 5/6.
					sum += DownloadManager.Get().IsDownloadRequested(url) ? DownloadManager.Get().GetDownloadProgress(url) : 1f;
				}
				return sum / urls.Length;
			}
		}

		public void TriggerDownload()
		{
			TriggerDownload(DownloadPriority.Medium);
		}

		public void TriggerDownload(DownloadPriority priority)
		{
			triggered = true;
			this.priority = priority;
			// Nothing has arrived yet, so NextLevel returns the first stem.
			LoadLevel(NextLevel());
		}

		// The stem of the next set to load, null when done.
		protected virtual string NextLevel()
		{
			return _textures == null ? baseUrl : null;
		}

		private void LoadLevel(string stem)
		{
			// Cleared first, so a null stem leaves the set counting as done.
			urls = null;
			if (stem == null)
			{
				return;
			}
			bool bundle = urlExtension == ".unity3d";
			// A fresh array for each level, so the published array is never written to and CubeMap
			// sees a new reference.
			loading = new Texture2D[6];
			urls = new string[bundle ? 1 : 6];
			remaining = urls.Length;
			for (int i = 0; i < urls.Length; i++)
			{
				// Copied for each iteration, because a lambda capturing the loop variable i would
				// see its final value.
				int face = i;
				// With the stem "s", images are "s_0.png" to "s_5.png", and a bundle is just
				// "s.unity3d".
				urls[i] = bundle ? stem + urlExtension : stem + "_" + i + urlExtension;
				DownloadManager.Get().AddDownload(DownloadQueueLocation.End, priority, urls[i], null,
					(download, webObject) => OnDownloadDone(face, bundle, webObject), OnDownloadFail, 3, false);
			}
		}

		private void OnDownloadDone(int face, bool bundle, WWW webObject)
		{
			// An arrival after Dispose is dropped, so nothing is published into a disposed set.
			if (disposed)
			{
				return;
			}
			if (bundle)
			{
				AssetBundle assetBundle = webObject.assetBundle;
				for (int i = 0; i < 6; i++)
				{
					// The bundle's textures are looked up by the names "0" to "5", one per face
					// index. Unload(false) keeps these loaded textures while freeing the bundle.
					loading[i] = assetBundle.Load(i.ToString(), typeof(Texture2D)) as Texture2D;
				}
				assetBundle.Unload(false);
			}
			else
			{
				loading[face] = webObject.texture;
			}
			// Only the last arrival of a level publishes it. After five of six image faces,
			// remaining is 1 and textures is unchanged.
			if (--remaining == 0)
			{
				foreach (Texture2D texture in loading)
				{
					texture.wrapMode = TextureWrapMode.Clamp;
				}
				// The old level's textures are destroyed before they are replaced, and nothing
				// refers to them afterwards.
				DestroyTextures();
				_textures = loading;
				// Starts the next level, or clears urls to mark the set as done.
				LoadLevel(NextLevel());
			}
		}

		private void OnDownloadFail(Download download)
		{
			// One failed URL fails the whole set. Textures from an earlier level stay published.
			_failed = true;
			urls = null;
		}

		private void DestroyTextures()
		{
			if (_textures != null)
			{
				foreach (Texture2D texture in _textures)
				{
					UnityEngine.Object.Destroy(texture);
				}
			}
		}

		public void Dispose()
		{
			if (!disposed)
			{
				DestroyTextures();
				_textures = null;
				disposed = true;
			}
		}
	}

	// Sizes from 128 up to maxSize (the texture quality setting), each a set with the stem <baseUrl>/<size>.
	public class ProgressiveTextureSet : TextureSet
	{
		public static int maxSize = 1024;

		private int size = 0;

		public ProgressiveTextureSet(string targetPropertyName, string baseUrl, string urlExtension)
			: base(targetPropertyName, baseUrl, urlExtension)
		{
		}

		protected override string NextLevel()
		{
			// The first call gives 128, and each later call doubles it: 256, 512, and so on.
			size = size == 0 ? 128 : size * 2;
			// 128 is loaded even when maxSize is smaller. With maxSize 1024 the stems are
			// baseUrl/128, /256, /512 and /1024, then null ends the chain.
			return size == 128 || size <= maxSize ? baseUrl + "/" + size : null;
		}
	}
}
