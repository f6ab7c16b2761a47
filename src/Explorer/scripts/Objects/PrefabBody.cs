/*
 * Places a prefab instance under its parent object. It builds the instance right away from a named
 * local prefab, or downloads an asset bundle and loads a named asset from it. Bundle loads run as
 * a stage machine driven by Update: Waiting starts a download once the parent is active, visible
 * and on screen; the download callbacks move the stage to Loading or back to Waiting; Loading ends
 * by instantiating the asset, which sets Done. From then on, the renderers found in the instance
 * take over visibility handling. Each frame also reapplies the parsed scale and rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EcmaScript;
using Common;
using Common.Xml;


namespace Explorer.Objects
{
	public class PrefabBody : Component, IDownloadProgress
	{
		#region Stage Enumeration

		public enum Stage
		{
			Waiting,
			Downloading,
			Loading,
			Done
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Builds the instance at once, so the object starts in Done and never downloads. The
		/// resource name is also what bundleUrl reports.
		/// </summary>
		public PrefabBody(SystemObject parent, string id, string resource) : base(parent, id)
		{
			_bundleUrl = resource;
			InstantiatePrefab(PrefabManager.Get().GetPrefabByName(resource));
		}
		/// <summary>
		/// Leaves the stage at Waiting; nothing is fetched until Update or StartDownload runs.
		/// </summary>
		public PrefabBody (SystemObject parent, string id, string bundleUrl, string assetName) : base(parent, id)
		{
			_bundleUrl = bundleUrl;
			_assetName = assetName;
		}
		#endregion

		public override string TypeName()
		{
			return "PrefabBody";
		}
		
		#region Attributes

		string _bundleUrl;
		[ExposedMember]
		public string bundleUrl
		{
			get { return _bundleUrl; }
		}
		
		string _assetName;
		[ExposedMember]
		public string assetName
		{
			get { return _assetName; }
		}
		
		[ExposedMember]
		public bool dontNormalizeUnits = false;

		[ExposedMember]
		public Quaternion rotation = Quaternion.identity;
		
		[ExposedMember]
		public float scale = 1.0f;
		[ExposedMember]
		public bool forceToBothLayer = false;
		
		Stage _stage = Stage.Waiting;
		public Stage stage
		{
			get { return _stage; }
		}


		/// <summary>
		/// Also true for an inactive object, so code waiting on downloads is not held up by bodies
		/// that will never load.
		/// </summary>
		[ExposedMember]
		public bool isDownloadDone
		{
			get { return !isActive || _stage == Stage.Done; }
		}
		
		/// <summary>
		/// Reads 0 when inactive and 1 when Done. In every other stage, including Waiting and
		/// Loading, it reports the download manager's figure for the bundle URL.
		/// </summary>
		[ExposedMember]
		public float downloadProgress
		{
			get
			{
				if (!isActive)
					return 0.0f;
				
				if (_stage == Stage.Done)
					return 1.0f;
				return DownloadManager.Get().GetDownloadProgress(_bundleUrl);
			}
		}
			
		AssetBundle assetBundle;
		AssetBundleRequest assetRequest;
		GameObject gameObject;
		Renderer[] attachedRenderers;

		/// <summary>
		/// Once renderers are known, the body counts as visible only when every one is enabled. An
		/// empty renderer list counts as visible.
		/// </summary>
		public override bool isVisible
		{
			get {
				if (attachedRenderers == null)
				{
					return base.isVisible;
				} else
				{
					foreach (Renderer renderer in attachedRenderers)
					{
						if (!renderer.enabled)
						{
							return false;
						}
					}
				}
				return true;
			}
		}
		#endregion
		#region Parsing
		/// <summary>
		/// Returns null without a parent or without a source, which is either a resource or both a
		/// processed bundle URL and an asset name. When a resource is given, it wins over the
		/// bundle attributes.
		/// </summary>
		public static PrefabBody Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			
			string resource = XmlParser.ParseStringAttribute("resource", rootElem, string.Empty);
			string bundleUrl = Application.Get()
				.ProcessUrl(XmlParser.ParseStringAttribute("bundleUrl", rootElem, string.Empty));
			string assetName = XmlParser.ParseStringAttribute("assetName", rootElem, string.Empty);
			
			if (parentSystemObject != null && (resource != string.Empty || bundleUrl != string.Empty && assetName != string.Empty))
			{
				PrefabBody obj = null;
				if (resource != String.Empty)
				{
					// Every "#" is replaced by the same digit from 0 to 8, because the integer
					// Random.Range excludes its upper bound. For example, "rock#" may become
					// "rock3".
					resource = resource.Replace("#", UnityEngine.Random.Range(0, 9).ToString());
					obj = new PrefabBody(parentSystemObject, id, resource);
				} else
				{
					obj = new PrefabBody(parentSystemObject, id, bundleUrl, assetName);
				}
				obj.Parse(rootElem);
				return obj;
			}
			return null;
		}
		
		public override void Parse(XmlElement rootElem) {
			if (rootElem != null) {
				dontNormalizeUnits = XmlParser.ParseBoolAttribute("dontNormalizeUnits", rootElem, dontNormalizeUnits);
				
				rotation = XmlParser.ParseEulerAnglesAttribute("eulerAngles", rootElem, rotation);
				// Read after eulerAngles, with the euler result as its fallback.
				rotation = XmlParser.ParseQuaternionAttribute("quaternion", rootElem, rotation);

				scale = XmlParser.ParseFloatAttribute("scale", rootElem, scale);

				forceToBothLayer = XmlParser.ParseBoolAttribute("forceToBothLayer", rootElem, forceToBothLayer);
				
				base.Parse(rootElem);
			}
		}
		#endregion
		#region Construction and Destruction 
		/// <summary>
		/// Releases all resource used by the <see cref="Explorer.Objects.PrefabBody"/> object.
		/// </summary>
		/// <remarks>
		/// Call <see cref="Dispose"/> when you are finished using the <see cref="Explorer.Objects.PrefabBody"/>. The
		/// <see cref="Dispose"/> method leaves the <see cref="Explorer.Objects.PrefabBody"/> in an unusable state. After
		/// calling <see cref="Dispose"/>, you must release all references to the
		/// <see cref="Explorer.Objects.PrefabBody"/> so the garbage collector can reclaim the memory that the
		/// <see cref="Explorer.Objects.PrefabBody"/> was occupying.</remarks>
		protected override void Dispose (bool disposing)
		{
			// Destroys the instance, the bundle and each collected renderer only on the first
			// call, whichever disposing flag is passed.
			if (!disposed)
			{
				GameObject.Destroy(gameObject);
				if (assetBundle != null)
				{
					AssetBundle.Destroy(assetBundle);
				}
				if (attachedRenderers != null)
				{
					foreach (Renderer renderer in attachedRenderers)
					{
						Renderer.Destroy(renderer);
					}
				}
				assetRequest = null;
				if (disposing)
				{
				}
			}
			base.Dispose (disposing);
		}
		#endregion
		#region Visibility
		public override void Hide()
		{
			if (attachedRenderers == null)
			{
				base.Hide();
			} else
			{
				foreach (Renderer renderer in attachedRenderers)
				{
					renderer.enabled = false;
				}
			}
		}
		
		public override void Show()
		 {
			if (attachedRenderers == null)
			{
				 base.Show();
			} else
			{
				foreach (Renderer renderer in attachedRenderers)
				{
					renderer.enabled = true;
				}
			}
		}
		#endregion
		#region Event Functions
		public override void Update() {
			switch (_stage)
			{
			case (Stage.Waiting):
				// Retries every frame while these parent conditions hold, including after a failed
				// download has reset the stage to Waiting.
				if(!parent.isSuppressedCompletely && parent.isVisibleAtAll && parent.isOnScreenAtAll && parent.animationIsActive)
					StartDownload();
				break;
				
			case (Stage.Downloading):
				// Wait, OnBundleDownloadDone will change this to Loading.
				break;

			case (Stage.Loading):
				if (assetRequest.isDone)
				{
					InstantiatePrefab(assetRequest.asset);
				}
				break;

			case (Stage.Done):
				// Unload(false) frees the bundle's data but keeps the objects already instantiated
				// from it. Clearing the fields makes this run only once.
				if (assetBundle != null)
				{
					assetBundle.Unload(false);
					assetBundle = null;
					assetRequest = null;
				}
				
				// Reapplied every frame, so script changes to scale or rotation take effect.
				// Example: scale 2 with dontNormalizeUnits and an objectRadius of 4 gives a local
				// scale of 0.5 on each axis.
				gameObject.transform.localScale = Vector3.one * scale;
				if (dontNormalizeUnits)
					gameObject.transform.localScale/= parent.objectRadius;
				gameObject.transform.localRotation = rotation;
				break;
			}
		}
		#endregion
		#region Agent Interface
		[ExposedFunction]
		public void StartDownload()
		{
			// The stage check keeps repeated calls, or calls made mid-load, from queuing a second
			// download.
			if (_stage == Stage.Waiting)
			{
				metaserver.get_file(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, _bundleUrl,
					null, OnBundleDownloadDone, OnBundleDownloadFail);
				
				_stage = Stage.Downloading;
			}
		}
		#endregion
		#region Events

		void OnBundleDownloadDone(Download download, WWW webObject)
		{
			assetBundle = webObject.assetBundle;
			
			// Loads asynchronously; Update polls this request and instantiates the asset once it
			// is done.
			assetRequest = assetBundle.LoadAsync(assetName, typeof(GameObject));
			_stage = Stage.Loading;
		}

		void OnBundleDownloadFail(Download download)
		{
			// Sending the stage back to Waiting lets Update start the download again on a later
			// frame.
			_stage = Stage.Waiting;
		}
		#endregion
		#region Utility
		void InstantiatePrefab(UnityEngine.Object prefabObject)
		{
			gameObject = UnityEngine.Object.Instantiate(prefabObject) as GameObject;

			// Save the settings we have already made
			Quaternion originalRotation = gameObject.transform.localRotation;
			Vector3 originalScale = gameObject.transform.localScale;

			// Reset
			gameObject.transform.parent = parent.transform;
			gameObject.transform.localPosition = Vector3.zero;
			// Restore settings
			gameObject.transform.localRotation = originalRotation;
			gameObject.transform.localScale = originalScale;

			// The renderer list is built before the stage reaches Done, so Hide, Show and
			// isVisible switch to it.
			GenerateRendererList();

			_stage = Stage.Done;
		}
		
		private void GenerateRendererList()
		{
			List<Renderer> rendererList = new List<Renderer>();
			
			// Walks the whole hierarchy depth first, starting with the root itself.
			this.AddAttachedRenderers(gameObject.transform, ref rendererList);
			
			attachedRenderers = rendererList.ToArray();
			rendererList.Clear();
		}
		
		private void AddAttachedRenderers(Transform node, ref List<Renderer> rendererList)
		{
			// With forceToBothLayer set, every node in the hierarchy not on layer 20 is moved to
			// layer 10.
			if (forceToBothLayer && node.gameObject.layer != 20)
			{
				node.gameObject.layer = 10;
			}

			if (node.renderer != null)
			{
				// Each renderer gets new Material objects copied from its materials. A material
				// whose shader is named "Foil" is swapped for the material loaded from Resources
				// instead.
				Material[] sharedMaterials = node.renderer.materials;
				Material[] newMaterials = new Material[sharedMaterials.Length];
				for (int j = 0; j < sharedMaterials.Length; j++)
				{	
					Material templateMaterial = sharedMaterials[j];
					Material returnMaterial = new Material(sharedMaterials[j]);
					
					if (templateMaterial.shader.name == "Foil")
					{
						returnMaterial = Resources.Load("Common/Materials/Old Foil Surf") as Material;
					}
					else if (templateMaterial.shader.name == "NormalFoil")
					{	
					}
					newMaterials[j] = returnMaterial;
				}
				node.renderer.materials = newMaterials;
				rendererList.Add(node.renderer);
			}
			
			// Iterating a Transform yields only its direct children; the recursion covers deeper
			// levels.
			IEnumerator children = node.GetEnumerator();
			while(children.MoveNext())
			{
				AddAttachedRenderers((Transform)children.Current, ref rendererList);
			}
		}
		#region TEST FUNCTIONS
		
		/// <summary>
		/// Only writes a line to the console.
		/// </summary>
		public static void CopyTextures()
		{
			Console.Log("COPY TEXTURES", false);
		}

		#endregion 
		#endregion
	}
}
