using UnityEngine;

[AddComponentMenu("Streaming/Download Manager Agent")]
public class DownloadManagerAgent : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		// Created here so the cache setup runs before the first Update.
		DownloadManager.Get();
	}
	
	// Update is called once per frame
	void Update()
	{
		P.G.Start("CheckDownloads");
		DownloadManager.Get().CheckDownloads();
		P.G.End();
	}
	
	void OnApplicationQuit()
	{
		// Gives cacheManager a chance to close when the application quits.
		DownloadManager.Get().cacheManager.Close();
	}
}
