using System;
using System.IO;

// The disk cache that blob downloads are kept in (DownloadManager.cache).
public class CacheManager
{
	// The default cache folder; DownloadManager uses it only when it exists (SetCache chooses another).
	public static string GetCacheDirectory()
	{
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Explorer", "cache");
	}

	// Checks that the cache folder can be written to.
	public bool Init()
	{
		string cache = DownloadManager.Get().cache;
		try
		{
			string probe = Path.Combine(cache, ".probe");
			File.WriteAllText(probe, string.Empty);
			File.Delete(probe);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	// Nothing is held open between downloads.
	public void Close()
	{
	}
}
