using System;
using System.Collections.Generic;
using Common;
using EcmaScript;
using Explorer.Document.Content;
using Explorer.Document.Interface;
using UnityEngine;

namespace Explorer.Document
{
	// A loaded document: its scripts, styles, images, content and interface elements, and the script
	// environment they share (every component is an identifier there by its id, the document is "document").
	// DocumentManager moves it to the active documents once its imports and asset bundles are in, then
	// updates and renders it each frame until a script sets isDone.
	public class Document : IDisposable, IIdentifiable, IEquatable<Document>
	{
		private string _id;
		private IdentifierEnvironment _identifierEnvironment;
		private Dictionary<string, Script> _scripts = new Dictionary<string, Script>();
		private Dictionary<string, Component> _styles = new Dictionary<string, Component>();
		private Dictionary<string, Component> _images = new Dictionary<string, Component>();
		private Dictionary<string, Component> _elements = new Dictionary<string, Component>();
		private Dictionary<string, Component> _contents = new Dictionary<string, Component>();
		private List<Component> _components = new List<Component>();
		private ElementContainer _rootElements = new ElementContainer(ScreenElement.Get());
		private List<DocumentToImport> _imports = new List<DocumentToImport>();
		private List<AssetBundle> _assetBundles = new List<AssetBundle>();
		private int _pendingAssetBundles = 0;
		private bool _isLoaded = false;
		private int _anonymousScriptCount = 0;

		[ExposedMember]
		public bool openOnlyWhenReady = false;

		// Set by a script to close the document.
		[ExposedMember]
		public bool isDone = false;

		// While set, scene events do not reach the document's scripts.
		[ExposedMember]
		public string modalElementId = string.Empty;

		[ExposedMember]
		public string onLoadScriptId = string.Empty;
		[ExposedMember]
		public string onObjectMouseOverScriptId = string.Empty;
		[ExposedMember]
		public string onObjectMouseEnterScriptId = string.Empty;
		[ExposedMember]
		public string onObjectMouseExitScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundLeftClickedScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundRightClickedScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundLeftClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundRightClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectLeftClickedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectRightClickedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectLeftClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectRightClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectClickedSecondTimeScriptId = string.Empty;
		[ExposedMember]
		public string onObjectDoubleClickedScriptId = string.Empty;

		public Document(string id)
		{
			_id = id;
			_identifierEnvironment = new IdentifierEnvironment(id);
			_identifierEnvironment.parent = ExplorerEnvironment.Get().identifierEnvironment;
			_identifierEnvironment.PutIdentifier("document", this);
		}

		[ExposedMember]
		public string id
		{
			get { return _id; }
		}

		public IdentifierEnvironment identifierEnvironment
		{
			get { return _identifierEnvironment; }
		}

		[ExposedMember]
		public bool isReady
		{
			get
			{
				foreach (Component component in _components)
				{
					if (!component.isReady)
					{
						return false;
					}
				}
				return true;
			}
		}

		[ExposedMember]
		public bool isFinishedImportingDocuments
		{
			get { return _imports.Count == 0; }
		}

		[ExposedMember]
		public bool isFinishedDownloadingAssetBundles
		{
			get { return _pendingAssetBundles == 0; }
		}

		#region Scripts and identifiers

		public Script AddScript(string id, string contents, int line)
		{
			Script script = new Script(id, contents, _identifierEnvironment, line, 0);
			_scripts[id] = script;
			return script;
		}

		public string NewAnonymousScriptId(string name)
		{
			return name + "#" + (++_anonymousScriptCount);
		}

		[ExposedFunction]
		public Script GetScriptById(string id)
		{
			Script script;
			return _scripts.TryGetValue(id, out script) ? script : null;
		}

		[ExposedFunction]
		public void ExecuteScript(string scriptId)
		{
			Helper.ExecuteScript(scriptId, this);
		}

		// Runs the script with the identifier "parameter" set to the given value.
		[ExposedFunction]
		public void ExecuteScriptWithParameter(string scriptId, object parameter)
		{
			Helper.ExecuteScriptWithVariable(scriptId, this, "parameter", parameter);
		}

		// The value of an identifier of the document's environment, or null.
		[ExposedFunction]
		public object GetIdentifier(string name)
		{
			return _identifierEnvironment.HasIdentifier(name) ? _identifierEnvironment.GetIdentifier(name) : null;
		}

		[ExposedFunction]
		public void AddEnvironmentVariable(string name, object value)
		{
			_identifierEnvironment.PutIdentifier(name, value);
		}

		#endregion

		#region Components

		private Dictionary<string, Component> MapOf(Component component)
		{
			if (component is Style)
			{
				return _styles;
			}
			if (component is Image)
			{
				return _images;
			}
			if (component is Element)
			{
				return _elements;
			}
			return _contents;
		}

		// Registers a component by its id; one of the same kind and id is replaced (and disposed, unless an element).
		public void AddToDocument(Component component)
		{
			Dictionary<string, Component> map = MapOf(component);
			Component old;
			if (map.TryGetValue(component.id, out old) && old != component && !(old is Element))
			{
				_components.Remove(old);
				old.Dispose();
			}
			map[component.id] = component;
			if (!(component is Element) && !_components.Contains(component))
			{
				_components.Add(component);
			}
			_identifierEnvironment.PutIdentifier(component.id, component);
		}

		// Adds a top-level element (rendered on the screen).
		public void AddRootElement(Element element)
		{
			ArrayUtil<Element>.Add(ref _rootElements.childList, element);
		}

		[ExposedFunction]
		public void RemoveFromDocument(IAnimatableContent content)
		{
			Component component = content as Component;
			if (component != null)
			{
				Component found;
				if (_contents.TryGetValue(component.id, out found) && found == component)
				{
					_contents.Remove(component.id);
					_identifierEnvironment.RemoveIdentifier(component.id);
				}
				_components.Remove(component);
				component.Dispose();
			}
		}

		[ExposedFunction]
		public Style GetStyleById(string id)
		{
			return Find(_styles, id) as Style;
		}

		[ExposedFunction]
		public Image GetImageById(string id)
		{
			return Find(_images, id) as Image;
		}

		[ExposedFunction]
		public Element GetElementById(string id)
		{
			return Find(_elements, id) as Element;
		}

		[ExposedFunction]
		public IAnimatableContent GetAnimatableContentById(string id)
		{
			return Find(_contents, id) as IAnimatableContent;
		}

		private static Component Find(Dictionary<string, Component> map, string id)
		{
			Component component;
			return id != null && map.TryGetValue(id, out component) ? component : null;
		}

		// Parses more document XML (one or more elements, as in a document) into this document.
		[ExposedFunction]
		public void ParseAddition(string xml)
		{
			Parser.Parse(this, "<document>" + xml + "</document>", "addition to " + _id);
		}

		#endregion

		#region Imports and asset bundles

		public void Import(string url)
		{
			_imports.Add(new DocumentToImport(url));
		}

		public void AddAssetBundle(string url)
		{
			_pendingAssetBundles++;
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, Application.Get().ProcessUrl(url), null,
				(download, webObject) =>
				{
					_assetBundles.Add(webObject.assetBundle);
					_pendingAssetBundles--;
				},
				download =>
				{
					Console.Get().Write("Document '" + _id + "' failed to download asset bundle " + url, true);
					_pendingAssetBundles--;
				},
				3, false);
		}

		// Requests the imported documents not yet requested; each is parsed into this document when it arrives.
		public void PreReadyUpdate()
		{
			for (int i = 0; i < _imports.Count; i++)
			{
				DocumentToImport import = _imports[i];
				if (!import.alreadyRequested)
				{
					import.alreadyRequested = true;
					_imports[i] = import;
					string url = import.url;
					DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, Application.Get().ProcessUrl(url), null,
						(download, webObject) =>
						{
							Parser.Parse(this, webObject.text, DownloadManager.Get().GetURL(webObject));
							RemoveImport(url);
						},
						download =>
						{
							Console.Get().Write("Document '" + _id + "' failed to import " + url, true);
							RemoveImport(url);
						},
						3, false);
				}
			}
		}

		private void RemoveImport(string url)
		{
			_imports.RemoveAll(import => import.url == url);
		}

		#endregion

		#region Frame

		// Resumes the scripts that yielded on an earlier frame, runs the onLoad script the first time, then updates
		// content and elements; true once the document is done.
		public bool Update()
		{
			PreReadyUpdate();
			foreach (Script script in new List<Script>(_scripts.Values))
			{
				if (EcmaScript.Grammar.Statement.IsResuming(script))
				{
					Helper.ExecuteScript(script.id, this, script);
				}
			}
			if (!_isLoaded)
			{
				_isLoaded = true;
				Helper.ExecuteScript(onLoadScriptId, this);
			}
			foreach (Component component in _components.ToArray())
			{
				if (!component.isDisposed)
				{
					component.TrappedUpdate();
				}
			}
			_rootElements.UpdateAll();
			return isDone;
		}

		public void Render()
		{
			_rootElements.RenderAll();
		}

		#endregion

		#region Equality and dispose

		public bool Equals(Document other)
		{
			return ReferenceEquals(this, other);
		}

		private bool disposed = false;

		public bool isDisposed
		{
			get { return disposed; }
		}

		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;
				DocumentManager.Get().RemoveDocument(this);
				foreach (Component component in _components)
				{
					component.Dispose();
				}
				_rootElements.Dispose();
				foreach (AssetBundle assetBundle in _assetBundles)
				{
					if (assetBundle != null)
					{
						assetBundle.Unload(false);
					}
				}
				_components.Clear();
				_styles.Clear();
				_images.Clear();
				_elements.Clear();
				_contents.Clear();
				_scripts.Clear();
				_identifierEnvironment.ClearEnviornment();
				GC.SuppressFinalize(this);
			}
		}

		#endregion
	}
}
