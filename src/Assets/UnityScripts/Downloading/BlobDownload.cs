using System;
using System.IO;
using UnityEngine;

// A download whose URL is served by a blob store: once its blob id is known (looked up in a BlobIdDownload
// batch, or by FetchBlobDownload), it is read from the cache directory or fetched from the store and cached;
// without a blob id it falls back to its own URL.
public class BlobDownload : Download
{
	public bool immediate = false;
	public bool blobidAssigned = false;
	public bool fromCache = false;
	public bool blobFailed = false;
	public bool noBlob = false;

	public string store;
	public string actualUrl;
	public string trimmedUrl;
	public string blobid = null;

	private string cache;

	public BlobDownload(string trimmedUrl, string trim, string cache, string store, int tries) : base(trim + trimmedUrl, tries)
	{
		this.trimmedUrl = trimmedUrl;
		this.actualUrl = trim + trimmedUrl;
		this.cache = cache;
		this.store = store;
	}

	// True once the download can be queued: its blob id is known, or known to be missing.
	public virtual bool CheckMove()
	{
		if (blobid != null)
		{
			string cachePath = Path.Combine(cache, blobid);
			fromCache = File.Exists(cachePath);
			url = fromCache ? "file://" + cachePath : store + blobid;
			return true;
		}
		if (noBlob || blobFailed)
		{
			url = actualUrl;
			return true;
		}
		return false;
	}

	public override bool Check()
	{
		if (webObject != null && webObject.isDone && webObject.error == null && blobid != null && !fromCache)
		{
			string cachePath = Path.Combine(cache, blobid);
			if (!File.Exists(cachePath))
			{
				File.WriteAllBytes(cachePath, webObject.bytes);
			}
		}
		return base.Check();
	}
}
