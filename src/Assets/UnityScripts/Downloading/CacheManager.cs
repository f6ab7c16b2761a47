using System;
using System.IO;

// The disk cache that blob downloads are kept in (DownloadManager.cache).
public class CacheManager
{
	private string directory = null;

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
			directory = cache;
			return true;
		}
		catch (Exception)
		{
			directory = null;
			return false;
		}
	}

	public void Close()
	{
		directory = null;
	}
}
