using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Looks up the blob ids of a batch of BlobDownloads in one request to the store's get.py:
// `get.py?path=<trimmed url>&path=...` answers one line per path, in order: its blob id, or an empty line.
public class BlobIdDownload : Download
{
	public List<BlobDownload> requests = new List<BlobDownload>();
	public float startTime;

	private bool urlBuilt = false;

	public BlobIdDownload(string url, int tries) : base(url, tries)
	{
		startTime = Time.realtimeSinceStartup;
		doneDelegates = OnDone;
		failDelegates = OnFail;
	}

	public override bool Check()
	{
		if (!urlBuilt)
		{
			StringBuilder query = new StringBuilder(url);
			for (int i = 0; i < requests.Count; i++)
			{
				query.Append(i == 0 ? "?path=" : "&path=").Append(WWW.EscapeURL(requests[i].trimmedUrl));
			}
			url = query.ToString();
			urlBuilt = true;
		}
		return base.Check();
	}

	private void OnDone(Download download, WWW webObject)
	{
		string[] lines = webObject.text.Split('\n');
		for (int i = 0; i < requests.Count; i++)
		{
			string blobid = i < lines.Length ? lines[i].Trim() : string.Empty;
			if (blobid == string.Empty)
			{
				requests[i].noBlob = true;
			}
			else
			{
				requests[i].blobid = blobid;
			}
		}
	}

	private void OnFail(Download download)
	{
		foreach (BlobDownload request in requests)
		{
			request.blobFailed = true;
		}
	}
}
