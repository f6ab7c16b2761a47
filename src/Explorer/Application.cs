using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Common.Xml;
using EcmaScript;
using Explorer.Objects;
using Explorer.Document;
using Explorer.Utility;
using CubeSphere;

namespace Explorer
{
	// The program's centre: holds the scene and its registry, the cameras, clock and settings, takes the launch
	// parameters (from ApplicationAgent), loads the scene definition and the interface document, and runs every part
	// each frame in Update (from ApplicationAgent.Update) and UpdateGui (from ApplicationAgent.OnGUI).
	public class Application
	{
		private static Application instance = null;

		public static Application Get()
		{
			if (instance == null)
			{
				instance = new Application();
			}
			return instance;
		}

		private Application()
		{
		}

		#region Launch parameters

		[ExposedMember]
		public string serverUrl = string.Empty;

		[ExposedMember]
		public string animationUrl = string.Empty;

		[ExposedMember]
		public string sceneDefinitionUrl = string.Empty;

		[ExposedMember]
		public string launchURL = string.Empty;

		[ExposedMember]
		public string referrer = string.Empty;

		[ExposedMember]
		public string browserAgent = string.Empty;

		// URL prefixes and what they stand for (SetLocation, AddNewLocation)
		private Dictionary<string, string> locations = new Dictionary<string, string>();

		// The interface document launched once the parameters are received
		[ExposedMember]
		public DocumentDescription documentToLoadLauncher
		{
			get { return DocumentManager.Get().launcher; }
		}

		public void SetServerUrl(string url)
		{
			serverUrl = url.TrimEnd('/');
		}

		public void SetAnimationUrl(string url)
		{
			animationUrl = ProcessUrl(url).TrimEnd('/');
		}

		public void SetSceneDefinition(string url)
		{
			sceneDefinitionUrl = url;
		}

		public void SetInterface(string url)
		{
			documentToLoadLauncher.url = url;
		}

		public void SetCurrentBrowserAgent(string agent)
		{
			browserAgent = agent;
		}

		public void AddNewLocation(string prefix, string location)
		{
			locations[prefix] = location;
		}

		// Replaces $SERVERURL and the registered location prefixes at the start of a URL.
		[ExposedFunction]
		public string ProcessUrl(string url)
		{
			if (url == null)
			{
				return null;
			}
			url = url.Replace("$SERVERURL", serverUrl);
			foreach (KeyValuePair<string, string> location in locations)
			{
				if (url.StartsWith(location.Key))
				{
					return location.Value + url.Substring(location.Key.Length);
				}
			}
			return url;
		}

		// All parameters are in: load the scene definition, then launch the interface document.
		public void ParametersReceived()
		{
			if (sceneDefinitionUrl != string.Empty)
			{
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, ProcessUrl(sceneDefinitionUrl),
					null, OnSceneDefinitionDone, OnSceneDefinitionFail, 3, false);
			}
			else
			{
				documentToLoadLauncher.Launch();
			}
		}

		private void OnSceneDefinitionDone(Download download, WWW webObject)
		{
			try
			{
				LoadSceneDefinition(XmlParser.Parse(webObject.text, DownloadManager.Get().GetURL(webObject), false));
			}
			catch (Exception e)
			{
				Console.Get().Write("Failed to load the scene definition '" + sceneDefinitionUrl + "': " + e.Message, true);
			}
			documentToLoadLauncher.Launch();
		}

		private void OnSceneDefinitionFail(Download download)
		{
			Console.Get().Write("Failed to download the scene definition '" + sceneDefinitionUrl + "'", true);
			documentToLoadLauncher.Launch();
		}

		// The scene definition: <scene> with its cube maps, objects, background stars and <precise> part.
		public void LoadSceneDefinition(XmlElement rootElem)
		{
			XmlElement sceneElem = rootElem.GetFirstElem("scene");
			if (sceneElem != null)
			{
				foreach (XmlElement elem in sceneElem.children)
				{
					switch (elem.tag)
					{
						case "cubemap":
							cubemapLibrary[XmlParser.ParseStringAttribute("id", elem, string.Empty)] = CubeMap.Parse(elem);
							break;
						case "object":
							SystemObject.Parse(elem, true);
							break;
						case "stars":
							stars = new Explorer.Environment.Stars(XmlParser.ParseStringAttribute("id", elem, "stars"), XmlParser.ParseUrlAttribute("url", elem, string.Empty));
							break;
						case "precise":
							break;
						default:
							Console.Get().Write("Unknown scene element <" + elem.tag + ">", true);
							break;
					}
				}
			}
			preciseApplication.ParseExplorerSceneDefinition(rootElem);
		}

		#endregion

		#region Application state

		// The state string is a run of parts, each a letter, its data and '!':
		// A the main camera (Camera.Encode), B the clock (TimeManager.Encode), C the layers (LayerManager.EncodeState),
		// D the settings (SettingsManager.EncodeState).
		[ExposedFunction]
		public void SetApplicationState(string encodedState)
		{
			while (encodedState.Length > 0)
			{
				switch (encodedState[0])
				{
					case 'A':
						encodedState = mainCamera.Decode(encodedState);
						break;
					case 'B':
						encodedState = clock.Decode(encodedState);
						break;
					case 'C':
						encodedState = LayerManager.Get().DecodeState(encodedState);
						break;
					case 'D':
						encodedState = settings.DecodeState(encodedState);
						break;
					default:
						Console.Get().Write("Unknown part in application state: " + encodedState, true);
						return;
				}
			}
		}

		// The state string that SetApplicationState reads: its parts A, B, C and D from their encoders.
		[ExposedMember]
		public string applicationState
		{
			get { return mainCamera.Encode() + clock.Encode() + LayerManager.Get().EncodeState() + settings.EncodeState(); }
		}

		#endregion

		#region Scene

		[ExposedMember]
		public SystemObject root = null;

		// Objects drawn alone while a layer filter is on (LayerManager)
		[ExposedMember]
		public SystemObject renderRoot = null;

		[ExposedMember]
		public SystemObject contextObject = null;

		public Dictionary<string, WeakSystemObject> systemObjectLibrary = new Dictionary<string, WeakSystemObject>();

		public Dictionary<string, CubeMap> cubemapLibrary = new Dictionary<string, CubeMap>();

		public AbstractObject[] abstractObjects = ArrayUtil<AbstractObject>.Create(0);

		[ExposedFunction]
		public SystemObject GetObjectById(string id)
		{
			WeakSystemObject weakObject;
			if (id != null && systemObjectLibrary.TryGetValue(id, out weakObject))
			{
				return weakObject;
			}
			return null;
		}

		public void SetObjectById(string id, SystemObject systemObject)
		{
			systemObjectLibrary[id] = systemObject;
		}

		#endregion

		#region Parts

		[ExposedMember]
		public Explorer.Camera.Camera mainCamera = null;

		public UnityEngine.Camera primaryCamera = null;

		public Light sunLight = null;

		public Light missionLight = null;

		[ExposedMember]
		public Precise.ExplorerApplication preciseApplication = null;

		[ExposedMember]
		public SettingsManager settings
		{
			get { return SettingsManager.Get(); }
		}

		[ExposedMember]
		public TimeManager clock
		{
			get { return TimeManager.Get(); }
		}

		private Dictionary<string, MetaDatabase> databases = new Dictionary<string, MetaDatabase>();

		// The meta databases the files ask for by name, made from their files on the content server.
		[ExposedFunction]
		public MetaDatabase GetDatabase(string name)
		{
			MetaDatabase database;
			if (!databases.TryGetValue(name, out database))
			{
				database = new MetaDatabase(name, serverUrl + "/content/databases/" + name + ".db");
				databases[name] = database;
			}
			return database;
		}

		#endregion

		#region Flags

		[ExposedMember]
		public bool forceStarUpdate = false;

		[ExposedMember]
		public bool triggerConstellationUpdate = false;

		[ExposedMember]
		public bool isGlobalForceDefaultCursor = false;

		[ExposedMember]
		public bool contentFetch = true;

		[ExposedMember]
		public bool shortcutIsReady = false;

		[ExposedMember]
		public string shortcutURI = string.Empty;

		// The analytics session: a script sets its baseURL (the event collector) and calls GetSession.
		[ExposedMember]
		public Analytics analytics = new Analytics();

		#endregion

		#region Services

		// Writes a text file (Camera.SaveMotion) in the working folder.
		public void OutputString(string text, string fileName)
		{
			File.WriteAllText(fileName, text);
		}

		private GameObject audioObject = null;

		public AudioSource AddAudioSource()
		{
			if (audioObject == null)
			{
				audioObject = new GameObject("Audio");
			}
			return audioObject.AddComponent<AudioSource>();
		}

		// The URL shortener's answer to EyesOnTheEarth.CreateShortcutURI
		public void ShortcutURIShorteningDone(Download download, WWW webObject)
		{
			shortcutURI = webObject.text.Trim();
			shortcutIsReady = true;
		}

		#endregion

		#region Frame

		private Explorer.Environment.Stars stars = null;

		public void Start()
		{
			root = new SystemObject(null, "root");

			sunLight = new GameObject("Sun Light").AddComponent<Light>();
			sunLight.type = LightType.Directional;
			missionLight = new GameObject("Mission Light").AddComponent<Light>();
			missionLight.enabled = false;
			AtmosphereManager.Get().SetSunlightTransform(sunLight.transform);

			primaryCamera = new GameObject("Primary Camera").AddComponent<UnityEngine.Camera>();

			mainCamera = CameraManager.Get().CreateCamera("main");
			CameraManager.Get().activeCamera = mainCamera;

			// the precise scene draws in Unity layers of its own, beside those of Explorer.Layers
			preciseApplication = new Precise.ExplorerApplication(this, 12, 13);
		}

		// The frame: input, time, objects and their animation, cameras, selection, each camera's pass over the
		// objects (visibility, picking, labels, the precise scene, rendering), then documents.
		public void Update()
		{
			InputManager.Get().Update();
			TimeManager.Get().Update();

			root.Update();
			AbstractObject[] abstracts = ArrayUtil<AbstractObject>.Copy(abstractObjects);
			foreach (AbstractObject abstractObject in abstracts)
			{
				if (!abstractObject.isDisposed)
				{
					abstractObject.Update();
				}
			}

			Explorer.Camera.Camera[] cameras = ArrayUtil<Explorer.Camera.Camera>.Copy(CameraManager.Get().cameraList);
			foreach (Explorer.Camera.Camera explorerCamera in cameras)
			{
				explorerCamera.Update();
			}

			preciseApplication.UpdateFramePoseDefinitions();
			preciseApplication.TransferExplorerAnimationFramePoseDatabase();

			foreach (Explorer.Camera.Camera explorerCamera in cameras)
			{
				explorerCamera.ClearVisibleList();
				root.PreCameraUpdate(explorerCamera);
				foreach (AbstractObject abstractObject in abstracts)
				{
					abstractObject.PreCameraUpdate(explorerCamera);
				}
				explorerCamera.SortVisibleList();
				explorerCamera.UpdateFarClip();

				explorerCamera.ResetObjectUnderMouse();
				explorerCamera.PrePostUpdate();
				LabelConflictManager.Get().PreUpdateLabels(explorerCamera);

				root.PostCameraUpdate(explorerCamera);
				foreach (AbstractObject abstractObject in abstracts)
				{
					abstractObject.PostCameraUpdate(explorerCamera);
				}
				LabelConflictManager.Get().UpdateLabels(explorerCamera);
				FarStarLikeSpotRenderer.Get().Update();
				if (stars != null)
				{
					stars.UpdatePositionsAndBrightnesses(explorerCamera);
					stars.UpdateSizes(explorerCamera);
				}

				explorerCamera.HideRepresentativeObjectBeforeRender();
				primaryCamera.transform.position = Vector3.zero;
				primaryCamera.transform.rotation = explorerCamera.rotation;
				primaryCamera.fieldOfView = explorerCamera.fieldOfView;
				primaryCamera.nearClipPlane = explorerCamera.nearClip;
				primaryCamera.farClipPlane = explorerCamera.farClip;
				primaryCamera.pixelRect = explorerCamera.pixelViewport;
				if (explorerCamera == CameraManager.Get().activeCamera)
				{
					// the ground pass, then the atmosphere pass
					AtmosphereManager.Get().PrepareForGround();
					primaryCamera.Render();
					AtmosphereManager.Get().Restore();
					AtmosphereManager.Get().PrepareForAtmosphere();
					primaryCamera.Render();
					AtmosphereManager.Get().Restore();
				}
				else
				{
					primaryCamera.Render();
				}
				if (explorerCamera == mainCamera)
				{
					preciseApplication.UpdateCameraPosition(explorerCamera);
					preciseApplication.Render(explorerCamera);
				}
				explorerCamera.ShowRepresentativeObjectAfterRender();

				root.PostRenderUpdate(explorerCamera);
				root.PostNearRenderUpdate(explorerCamera);
				foreach (AbstractObject abstractObject in abstracts)
				{
					abstractObject.PostRenderUpdate(explorerCamera);
					abstractObject.PostNearRenderUpdate(explorerCamera);
				}
			}

			UpdateSelection();

			rawcube.update_rawcube_textures();
			foreach (Explorer.Camera.Camera explorerCamera in cameras)
			{
				root.EndOfFrameUpdate(explorerCamera);
				foreach (AbstractObject abstractObject in abstracts)
				{
					abstractObject.EndOfFrameUpdate(explorerCamera);
				}
			}

			DocumentManager.Get().Update();
			Common.Recorder.Update();
		}

		// The object under the mouse in the main camera is hovered; clicks on it select it and reach the documents.
		private void UpdateSelection()
		{
			SystemObject hover = mainCamera.objectUnderMouse;
			InputManager input = InputManager.Get();
			if (hover != null)
			{
				SelectionManager.Get().SetHoverSelection(hover);
				if (input.mouseButtonDown[0])
				{
					bool wasSelected = SelectionManager.Get().selected == hover;
					bool isDoubleClick = SelectionManager.Get().Select(hover);
					DocumentManager.Get().OnObjectLeftClicked(hover, mainCamera);
					if (isDoubleClick)
					{
						DocumentManager.Get().OnObjectDoubleClicked(hover, mainCamera);
					}
					else if (wasSelected)
					{
						DocumentManager.Get().OnObjectClickedSecondTime(hover, mainCamera);
					}
				}
				if (input.mouseButtonUp[0] && input.mousePosition3 == input.positionAtLastMouseButtonDown[0])
				{
					DocumentManager.Get().OnObjectLeftClickedNotDragged(hover, mainCamera);
				}
				if (input.mouseButtonDown[1])
				{
					DocumentManager.Get().OnObjectRightClicked(hover, mainCamera);
				}
				if (input.mouseButtonUp[1] && input.mousePosition3 == input.positionAtLastMouseButtonDown[1])
				{
					DocumentManager.Get().OnObjectRightClickedNotDragged(hover, mainCamera);
				}
			}
			SelectionManager.Get().Update();
		}

		// OnGUI: the documents, the console (toggled with the back quote; Return submits, Tab completes,
		// the arrows walk the history), the tooltip and the cursor, the precise scene's debug view.
		public void UpdateGui()
		{
			Event current = Event.current;
			if (current != null && current.type == EventType.KeyDown)
			{
				Console console = Console.Get();
				if (current.keyCode == KeyCode.BackQuote)
				{
					console.ToggleVisibility();
					current.Use();
				}
				else if (console.isVisible)
				{
					switch (current.keyCode)
					{
						case KeyCode.Return:
							console.SubmitInput();
							current.Use();
							break;
						case KeyCode.Tab:
							console.AutoComplete();
							current.Use();
							break;
						case KeyCode.UpArrow:
							console.PreviousInCommandHistory();
							current.Use();
							break;
						case KeyCode.DownArrow:
							console.NextInCommandHistory();
							current.Use();
							break;
					}
				}
			}

			DocumentManager.Get().Render();
			Console.Get().Render();
			InterfaceManager.Get().UpdateTooltipAndRollover();
			InterfaceManager.Get().UpdateCursor();
			preciseApplication.DrawGUI();
		}

		// The player is closing: the documents and the scene are disposed.
		public void Quit()
		{
			analytics.EndSession();
			foreach (Explorer.Document.Document document in DocumentManager.Get().activeDocuments)
			{
				document.Dispose();
			}
			root.Dispose();
		}

		#endregion
	}
}
