using UnityEngine;

// A texture loader class
// Asynchronously loads an array of multi resolution textures.
// This script finishes when the final, full resolution texture level is loaded.
[AddComponentMenu("Streaming/Progressive Streaming Texture")]
public class ProgressiveStreamingTexture : MonoBehaviour
{
	public bool IsDone{
		get{
			return done;
		}
	}
	
	public string baseUrl; // Base Url of the textures to load.  Should NOT include a trailing '/'
	public string textureName;
	public string textureLevelsCommaSeparated;
	public Material targetMaterial; // Material to assign the final, full resolution, texture
	public bool doDownload = true;
	public DownloadQueueLocation downloadQueueLocation = DownloadQueueLocation.End;
	public DownloadPriority downloadPriority = DownloadPriority.Medium;
	public FilterMode filterMode = FilterMode.Bilinear;
	public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	public bool destroyOnDone = true;
	
	
	int currentTextureLevel = -1;
	
	bool done = false;
	
	
	private int numOfLevels;
	private string[] textureLevels;
	private string[] textureUrls;
	private bool[] levelDownloaded;
	
	
	// Use this for initialization
	void Start () {
		done = false;
		currentTextureLevel = -1;
		
		// Each level is text placed between baseUrl and textureName. For example, "base" + "/low/"
		// + "wall.png" gives "base/low/wall.png". An empty string gives one empty level.
		textureLevels = textureLevelsCommaSeparated.Split(',');
		numOfLevels = textureLevels.Length;
		
		textureUrls = new string[numOfLevels];
		levelDownloaded = new bool[numOfLevels];

		for(int i = 0; i < numOfLevels; i++){
			levelDownloaded[i] = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// Things we gotta do here....
		// 1. Start the download.
		// 		a. First make sure that we haven't started the download by checking the currentTextureLevel
		// 2. While the download hasn't completed.  We just need to sit here in this control loop and
		//		wait for the download to finish before switching to the next download.
		// 
		if(!done){
			// While doDownload is false, the level stays at -1 and nothing is requested.
			if(doDownload && currentTextureLevel == -1){ 
				currentTextureLevel = 0;
			}
			
			if(currentTextureLevel >= 0 && currentTextureLevel < numOfLevels){
				if(!levelDownloaded[currentTextureLevel]){	// We've just started this download or we're switching to a new level.
					
					textureUrls[currentTextureLevel] = baseUrl + textureLevels[currentTextureLevel] + textureName;
					
					DownloadManager dmgr = DownloadManager.Get();
					
					// Polled every frame until the done callback marks the level. The
					// IsDownloadRequested check keeps the same URL from being queued again each
					// frame.
					if(!dmgr.IsDownloadRequested(textureUrls[currentTextureLevel])){
						dmgr.AddDownload(this.downloadQueueLocation,											
						                 downloadPriority, 
										 textureUrls[currentTextureLevel],
										 null, 
										 OnTextureLevelDownloadDone, 
										 OnTextureLevelDownloadFail);
					}
										 
				}else{
					// Levels load strictly in order, and each one replaces the texture on the
					// material, so the last level listed ends up shown.
					currentTextureLevel++;
					if(currentTextureLevel == numOfLevels){
						done = true;
					}
				}
			}
		}else{	// We are done. We've downloaded all the texture levels we can
			if(destroyOnDone)
				Destroy(this); // We don't need this anymore
		}
	}
	
	
	void OnTextureLevelDownloadDone(Download download, WWW webObject){
		Texture2D tex = webObject.texture;
		tex.filterMode = this.filterMode;
		tex.wrapMode = this.wrapMode;
		
		if(targetMaterial == null){
			if(renderer != null){
				renderer.material.SetTexture("_MainTex", tex);
			}
		}else{
			targetMaterial.SetTexture("_MainTex", tex);
		}
		// Marks whichever level is current when the callback runs.
		levelDownloaded[currentTextureLevel] = true;
	}
	
	/// <summary>
	/// A failure stops the chain and leaves the last loaded level on the material. With
	/// destroyOnDone set, the component then removes itself.
	/// </summary>
	void OnTextureLevelDownloadFail(Download download){
		// Without the higher res texture, we just don't trigger the next one.
		done = true;
	}

}
