/*
 * A blob download that, before it can leave the wait list, sends a single asynchronous HEAD
 * request to its actual URL and reads the blob id from the x-amz-meta-blob header. CheckMove
 * starts that request once and then defers to the base check. The callback runs on another thread
 * and sets blobid, or noBlob and blobFailed, while holding a lock on the object that CheckMove
 * also takes.
 */
using System;
using System.Net;

using Explorer;

public class FetchBlobDownload : BlobDownload
{
	private HttpWebRequest blobIdRequest = null;
	private Boolean blobIdRequested = false;
	
	public FetchBlobDownload(string trimedurl, string trim, string cache, string store, int tries) : base(trimedurl, trim, cache, store, tries)
	{}
	
	public override bool CheckMove()
	{
		if (!blobIdRequested)
		{
			blobIdRequested = true;
			try
			{
				blobIdRequest = (HttpWebRequest)WebRequest.Create(actualUrl);
				blobIdRequest.Method = "HEAD";
				blobIdRequest.UserAgent = "Explorer " + Explorer.Version.version + Explorer.Version.rev + " " + Explorer.Version.date;
				blobIdRequest.BeginGetResponse(new AsyncCallback(ResponseCallback), this);
			}
			catch (Exception e)
			{
				Explorer.Console.Get().Write("Caught exception while trying to fetch blob info for `" + actualUrl + "': " + e, true);
				blobFailed = true;
				this.noBlob = true;
			}
			
		}
		lock (this)
		{
			return base.CheckMove();
		}
	}
	
	private static void ResponseCallback(IAsyncResult ar)
	{
		FetchBlobDownload cont = (FetchBlobDownload)ar.AsyncState;
		try
		{
			using (HttpWebResponse response = (HttpWebResponse)cont.blobIdRequest.EndGetResponse(ar))
			{
			
			// A non-OK status or an exception falls through and marks the blob as failed and
			// absent; an OK reply without the header sets only noBlob.
			if (response.StatusCode == HttpStatusCode.OK)
			{
				foreach (string key in response.Headers.AllKeys)
				{
					if (String.Compare(key, "x-amz-meta-blob") == 0)
					{
						lock (cont)
						{
							cont.blobid = response.Headers["x-amz-meta-blob"];
						}
						
						return;
					}
				}
				
				lock (cont)
				{
					cont.noBlob = true;
				}
				
				return;
			}
			}
		}
		catch (Exception e)
		{
			Explorer.Console.Get().Write_R("Caught exception while fetching blob info for `" + cont.actualUrl + "': " + e);
		}

		lock (cont)
		{
			cont.blobFailed = true;
			cont.noBlob = true;
		}
	}
}
