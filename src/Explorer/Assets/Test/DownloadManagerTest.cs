using UnityEngine;
using Explorer;

#if UNITY_EDITOR
[AddComponentMenu("Test/Download Manager Test")]
public class DownloadManagerTest : MonoBehaviour
{
	DownloadQueueLocation currentDownloadQueueLocation;
	DownloadPriority currentDownloadPriority;
	public DownloadManagerTest() {
	}
	
	void OnGUI()
	{
		DownloadManager manager = DownloadManager.Get();
		
		int downloadIndex = 0;

		if (Input.GetKey("q")) {
			currentDownloadQueueLocation = DownloadQueueLocation.Immediate;
		}
		else if (Input.GetKey("w")) {
			currentDownloadQueueLocation = DownloadQueueLocation.Front;
		}
		else if (Input.GetKey("e")) {
			currentDownloadQueueLocation = DownloadQueueLocation.End;
		}
		
		if (Input.GetKey("1")) {
			currentDownloadPriority = DownloadPriority.Idle;
		}
		else if (Input.GetKey("2")) {
			currentDownloadPriority = DownloadPriority.Low;
		}
		else if (Input.GetKey("3")) {
			currentDownloadPriority = DownloadPriority.Medium;
		}
		else if (Input.GetKey("4")) {
			currentDownloadPriority = DownloadPriority.High;
		}
		else if (Input.GetKey("5")) {
			currentDownloadPriority = DownloadPriority.Urgent;
		}
		
		downloadIndex = 0;
		GUI.Label(new Rect(Screen.width - 170, 15 + downloadIndex*30, 380, 25), "Press 1/2/3/4/5 to set priority.");		
		GUI.Label(new Rect(Screen.width - 170, 15 + downloadIndex*30 + 15, 380, 25), "Current priority: " + currentDownloadPriority);
		
		downloadIndex=1;
		GUI.Label(new Rect(Screen.width - 170, 15 + downloadIndex*30, 380, 25), "Press q/w/e to set insert.");		
		GUI.Label(new Rect(Screen.width - 170, 15 + downloadIndex*30 + 15, 380, 25), "Current priority: " + currentDownloadQueueLocation);
		
		downloadIndex=2;
		
		if (GUI.Button(new Rect(Screen.width-170, 20 + downloadIndex*30, 150, 25), "1 GB")) {
			manager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, "http://download.thinkbroadband.com/1GB.zip", null, DoneDelegate,FailDelegate, 3, false);
		} downloadIndex++;
		
		if (GUI.Button(new Rect(Screen.width-170, 20 + downloadIndex*30, 150, 25), "512 MB")) {			
			manager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, "http://download.thinkbroadband.com/512MB.zip", null, DoneDelegate,FailDelegate, 3, false);
		} downloadIndex++;
		
		if (GUI.Button(new Rect(Screen.width-170, 20 + downloadIndex*30, 150, 25), "200 MB")) {
			manager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, "http://download.thinkbroadband.com/200MB.zip", null, DoneDelegate,FailDelegate, 3, false);
		} downloadIndex++;
	
		if (GUI.Button(new Rect(Screen.width-170, 20 + downloadIndex*30, 150, 25), "100 MB")) {
			manager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, "http://download.thinkbroadband.com/100MB.zip", null, DoneDelegate,FailDelegate, 3, false);
		} downloadIndex++;
		
		if (GUI.Button(new Rect(Screen.width-170, 20 + downloadIndex*30, 150, 25), "50 MB")) {
			manager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, "http://download.thinkbroadband.com/50MB.zip", null, DoneDelegate,FailDelegate, 3, false);
		} downloadIndex++;
		
		if (GUI.Button(new Rect(Screen.width-170, 20 + downloadIndex*30, 150, 25), "20 MB")) {
			manager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, "http://download.thinkbroadband.com/20MB.zip", null, DoneDelegate,FailDelegate, 3, false);
		} downloadIndex++;
		
		if (GUI.Button(new Rect(Screen.width-170, 20 + downloadIndex*30, 150, 25), "10 MB")) {
			manager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, "http://download.thinkbroadband.com/10MB.zip", null, DoneDelegate,FailDelegate, 3, false);
		} downloadIndex++;
	}
	
	public void DoneDelegate(Download download, WWW webObject) {
		Console.Log(webObject.bytes.Length);
	}

	public void FailDelegate(Download download) {
	}
}
#endif
