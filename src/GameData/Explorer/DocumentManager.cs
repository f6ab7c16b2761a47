namespace Explorer {
	/// <summary>
	/// Document manager.
	/// </summary>
	public class DocumentManager : System.Collections.IEnumerable {
		/// <summary>
		/// Single shared instance, created on the first call to Get. documentsList and
		/// documentsById must always hold the same ids, because lookups search the sorted list
		/// before reading the hashtable.
		/// </summary>
		private static DocumentManager instance = null;
		
		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <returns>
		/// The instance.
		/// </returns>
		public static DocumentManager Get() {
			if(instance == null) {
				instance = new DocumentManager();
			}
			return instance;
		}	
		
		/// <summary>
		/// The list of handled documents. Ordered using string.CompareTo()
		/// </summary>
		private string[] documentsList;
		
		/// <summary>
		/// Document hashtable. keys are documents ids.
		/// </summary>
		private System.Collections.Hashtable documentsById;
		
		/// <summary>
		/// List of queued documents (order unimportant). Queued documents are not yet 
		/// fully loaded so it's not possible to use them.
		/// </summary>
		private Explorer.Document.Document[] _queuedDocuments;
		
		/// <summary>
		/// List of active documents (order unimportant). Active documents are
		/// updated and rendered every frame.
		/// </summary>
		private Explorer.Document.Document[] _activeDocuments;
		
		/// <summary>
		/// Gets the document by identifier.
		/// </summary>
		/// <returns>
		/// The document by identifier.
		/// </returns>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		[EcmaScript.ExposedFunction]
		public Explorer.Document.Document GetDocumentById(string id) {
			/// Get index
			int index = System.Array.BinarySearch<string>(this.documentsList, id);
			
			/// See if index is valid
			if(index >= 0) {
				// BinarySearch is only valid while documentsList stays sorted, which SortedAdd
				// keeps. An id found in the list but missing from the hashtable also returns null
				// here.
				return (Explorer.Document.Document)(this.documentsById[id]);
			}
			/// If id is not valid have "null" returned to indicate id does not exist
			else {
				return null;
			}
		}
		
		/// <summary>
		/// Gets the queued documents.
		/// </summary>
		/// <value>
		/// The queued documents.
		/// </value>
		public Explorer.Document.Document[] queuedDocuments {
			get {
				return this._queuedDocuments;	
			}
		}
		
		/// <summary>
		/// Gets the active documents.
		/// </summary>
		/// <value>
		/// The active documents.
		/// </value>
		public Explorer.Document.Document[] activeDocuments {
			get {
				return this._activeDocuments;	
			}	
		}
		
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		public System.Collections.IEnumerator GetEnumerator() {
			// Enumerates only active documents; queued ones are not included.
			return _activeDocuments.GetEnumerator();
		}
		
		/// <summary>
		/// Adds a new element to the collection
		/// </summary>
		/// <param name="document">
		/// The new element to be added.
		/// </param>
		/// <returns>
		/// Return false if element could not be added (i.e a second identical element is attempted added); success otherwise.
		/// </returns>
		public bool AddDocument(Explorer.Document.Document document) {
			if(document == null) {
				return false;	
			}
			
			// The id is registered before the duplicate checks, so re-adding a queued or active
			// document still writes its id and then returns false. A different document with an id
			// already in use replaces the earlier one in documentsById, while the earlier one
			// stays in its queued or active list.
			this.documentsById[document.id] = document;
			ArrayUtil<string>.SortedAdd(ref this.documentsList, document.id);
			
			if(ArrayUtil<Explorer.Document.Document>.Contains(this._queuedDocuments, document)) {
				return false;	
			}
			if(ArrayUtil<Explorer.Document.Document>.Contains(this._activeDocuments, document)) {
				return false;	
			}
			
			// New documents always start queued; only Update moves them to the active list.
			ArrayUtil<Explorer.Document.Document>.Add(ref this._queuedDocuments, document);
			
			return true;
		}
		
		/// <summary>
		/// Removes the document.
		/// </summary>
		/// <returns>
		/// <c>true</c>, if document was removed, <c>false</c> otherwise.
		/// </returns>
		/// <param name='document'>
		/// Document.
		/// </param>
		public bool RemoveDocument(Explorer.Document.Document document) {
			System.Collections.Generic.List<string> removalList = new System.Collections.Generic.List<string>();
			// Every id that maps to this document is collected first, because a Hashtable cannot
			// be modified while it is being enumerated.
			foreach(System.Collections.DictionaryEntry keyValuePair in this.documentsById) {
				if(keyValuePair.Value == document) {
					removalList.Add((string)(keyValuePair.Key));
				}
			}
			foreach(string documentId in removalList) {
				int index = System.Array.BinarySearch<string>(this.documentsList, documentId);
				if(index >= 0) {
					ArrayUtil<string>.RemoveAt(ref this.documentsList, index);
				}
				this.documentsById.Remove(documentId);
			}
			
			// The ids are dropped even when the document is in neither list, and false is returned
			// in that case. The document is not disposed here.
			if(ArrayUtil<Explorer.Document.Document>.Contains(this._queuedDocuments, document)) {
				ArrayUtil<Explorer.Document.Document>.Remove(ref this._queuedDocuments, document);
				return true;
			}
			if(ArrayUtil<Explorer.Document.Document>.Contains(this._activeDocuments, document)) {
				ArrayUtil<Explorer.Document.Document>.Remove(ref this._activeDocuments, document);
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		public void Update() {
			// For every queued document, update prelimiary checks until ready to be moved to 'activeDocuments'
			for(int q = 0; q < this._queuedDocuments.Length; q++) {
				Explorer.Document.Document queuedDocument = this._queuedDocuments[q];
				queuedDocument.PreReadyUpdate();
				
				// A document is promoted once its imports and asset bundle downloads have finished
				// and it is either ready or allowed to open before being ready.
				if(queuedDocument.isFinishedImportingDocuments && queuedDocument.isFinishedDownloadingAssetBundles) {
					if(queuedDocument.isReady || !queuedDocument.openOnlyWhenReady) {
						ArrayUtil<Explorer.Document.Document>.Add(ref this._activeDocuments, queuedDocument);
						ArrayUtil<Explorer.Document.Document>.Remove(ref this._queuedDocuments, queuedDocument);
						// The array has shrunk by one, so the index steps back to visit the
						// element now in this slot instead of skipping it.
						q--;
					}
				}
			}
			
			// For every active document, do a complete update
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				// This pass runs after the queued pass, so a document promoted in this call gets
				// its first full Update in the same call.
				Explorer.Document.Document activeDocument = this._activeDocuments[a];
				// A true return means the document has closed. It is disposed and dropped from the
				// active list only, and its id mapping is left as it is.
				bool closed = activeDocument.Update();
				if(closed) {
					activeDocument.Dispose();
					ArrayUtil<Explorer.Document.Document>.Remove(ref this._activeDocuments, activeDocument);
					// Same step back as in the queued loop, since the array has shrunk by one.
					a--;
				}
			}
		}
		
		/// <summary>
		/// Render this instance.
		/// </summary>
		public void Render() {
			// For every active document, render
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document activeDocument = this._activeDocuments[a];
				activeDocument.Render();
			}
			// Reset after all documents have drawn, so a color set by one document does not tint
			// later GUI drawing in the frame.
			UnityEngine.GUI.color = UnityEngine.Color.white;
		}
		
		/// <summary>
		/// Document launcher
		/// </summary>
		private Explorer.Document.DocumentDescription _launcher;
		[EcmaScript.ExposedMember]
		public Explorer.Document.DocumentDescription launcher {
			get {
				return this._launcher;	
			}	
		}
		
		private DocumentManager() {			
			// Zero-sized documentsList array
			this.documentsList = ArrayUtil<string>.Create(0);
			
			// Object hashtable
			this.documentsById = new System.Collections.Hashtable();
			
			// Zero-sized queued and active documents
			this._queuedDocuments = ArrayUtil<Explorer.Document.Document>.Create(0);
			this._activeDocuments = ArrayUtil<Explorer.Document.Document>.Create(0);
			
			// Document launcher
			this._launcher = new Explorer.Document.DocumentDescription(string.Empty, string.Empty, string.Empty);
		}
		
		/// <summary>
		/// Executes the on-object mouse over event. (Executes the corresponding on-object script)
		/// </summary>
		/// <param name='mouseOverObject'>
		/// The object the mouse is over.
		/// </param>
		public void OnObjectMouseOver(Explorer.Objects.SystemObject mouseOverObject) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				// Only documents whose modalElementId is empty receive object and background
				// events. A document with a modal element is skipped while the others still get
				// the event.
				if(document.modalElementId == string.Empty) {
					Explorer.Document.Helper.ExecuteScriptWithVariable(document.onObjectMouseOverScriptId, this._activeDocuments[a], "mouseOverObject", mouseOverObject);
				}
			}
		}
		
		/// <summary>
		/// Executes the on-object mouse enter event. (Executes the corresponding on-object script)
		/// </summary>
		/// <param name='mouseOverObject'>
		/// The object the mouse entered.
		/// </param>
		public void OnObjectMouseEnter(Explorer.Objects.SystemObject mouseOverObject) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					Explorer.Document.Helper.ExecuteScriptWithVariable(document.onObjectMouseEnterScriptId, this._activeDocuments[a], "mouseOverObject", mouseOverObject);
				}
			}
		}
		
		/// <summary>
		/// Executes the on-object mouse exit event. (Executes the corresponding on-object script)
		/// </summary>
		/// <param name='mouseOverObject'>
		/// The object the mouse exited.
		/// </param>
		public void OnObjectMouseExit(Explorer.Objects.SystemObject mouseOverObject) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					Explorer.Document.Helper.ExecuteScriptWithVariable(document.onObjectMouseExitScriptId, this._activeDocuments[a], "mouseOverObject", mouseOverObject);
				}
			}
		}

		/// <summary>
		/// Executes the on-background left clicked event.
		/// </summary>
		public void OnBackgroundLeftClicked() {
			// Execute background left clicked script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					Explorer.Document.Helper.ExecuteScript(document.onBackgroundLeftClickedScriptId, this._activeDocuments[a], null);
				}
			}
		}
		
		/// <summary>
		/// Executes the on-background right clicked event.
		/// </summary>
		public void OnBackgroundRightClicked() {
			// Execute background right clicked script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					Explorer.Document.Helper.ExecuteScript(document.onBackgroundRightClickedScriptId, this._activeDocuments[a], null);
				}
			}
		}
		
		/// <summary>
		/// Executes the on-background left clicked not dragged event.
		/// </summary>
		public void OnBackgroundLeftClickedNotDragged() {
			// Execute background left clicked not dragged script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					Explorer.Document.Helper.ExecuteScript(document.onBackgroundLeftClickedNotDraggedScriptId, this._activeDocuments[a], null);
				}
			}
		}
			
		/// <summary>
		/// Executes the on-background right clicked not dragged event.
		/// </summary>
		public void OnBackgroundRightClickedNotDragged() {
			// Execute background right clicked not dragged script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					Explorer.Document.Helper.ExecuteScript(document.onBackgroundRightClickedNotDraggedScriptId, this._activeDocuments[a], null);
				}
			}
		}
			
		/// <summary>
		/// Executes the on-object left clicked event.
		/// </summary>
		/// <param name='clickedObject'>
		/// The last object the mouse was over (and clicked on).
		/// </param>
		/// <param name='explorerCamera'>
		/// Responsible camera.
		/// </param>
		public void OnObjectLeftClicked(Explorer.Objects.SystemObject clickedObject, Explorer.Camera.Camera explorerCamera) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					// Both locals are added under the same script id before it runs. The Script
					// returned by the first call is the one passed to ExecuteScript.
					EcmaScript.Script args = Explorer.Document.Helper.AddLocalVariable(document.onObjectLeftClickedScriptId, this._activeDocuments[a], "camera", explorerCamera);
					Explorer.Document.Helper.AddLocalVariable(document.onObjectLeftClickedScriptId, this._activeDocuments[a], "clickedObject", clickedObject);
					Explorer.Document.Helper.ExecuteScript(document.onObjectLeftClickedScriptId, this._activeDocuments[a], args);
				}
			}
		}
		
		/// <summary>
		/// Executes the on-object left clicked not dragged event.
		/// </summary>
		/// <param name='clickedObject'>
		/// The last object the mouse was over (and clicked on).
		/// </param>
		/// <param name='explorerCamera'>
		/// Responsible camera.
		/// </param>
		public void OnObjectLeftClickedNotDragged(Explorer.Objects.SystemObject clickedObject, Explorer.Camera.Camera explorerCamera) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					EcmaScript.Script args = Explorer.Document.Helper.AddLocalVariable(document.onObjectLeftClickedNotDraggedScriptId, this._activeDocuments[a], "camera", explorerCamera);
					Explorer.Document.Helper.AddLocalVariable(document.onObjectLeftClickedNotDraggedScriptId, this._activeDocuments[a], "clickedObject", clickedObject);
					Explorer.Document.Helper.ExecuteScript(document.onObjectLeftClickedNotDraggedScriptId, this._activeDocuments[a], args);
				}
			}
		}
		
		/// <summary>
		/// Executes the on-object right clicked event.
		/// </summary>
		/// <param name='clickedObject'>
		/// The last object the mouse was over (and clicked on).
		/// </param>
		/// <param name='explorerCamera'>
		/// Responsible camera.
		/// </param>
		public void OnObjectRightClicked(Explorer.Objects.SystemObject clickedObject, Explorer.Camera.Camera explorerCamera) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					EcmaScript.Script args = Explorer.Document.Helper.AddLocalVariable(document.onObjectRightClickedScriptId, this._activeDocuments[a], "camera", explorerCamera);
					Explorer.Document.Helper.AddLocalVariable(document.onObjectRightClickedScriptId, this._activeDocuments[a], "clickedObject", clickedObject);
					Explorer.Document.Helper.ExecuteScript(document.onObjectRightClickedScriptId, this._activeDocuments[a], args);
				}
			}
		}
		
		/// <summary>
		/// Executes the on-object right clicked not dragged event.
		/// </summary>
		/// <param name='clickedObject'>
		/// The last object the mouse was over (and clicked on).
		/// </param>
		/// <param name='explorerCamera'>
		/// Responsible camera.
		/// </param>
		public void OnObjectRightClickedNotDragged(Explorer.Objects.SystemObject clickedObject, Explorer.Camera.Camera explorerCamera) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					EcmaScript.Script args = Explorer.Document.Helper.AddLocalVariable(document.onObjectRightClickedNotDraggedScriptId, this._activeDocuments[a], "camera", explorerCamera);
					Explorer.Document.Helper.AddLocalVariable(document.onObjectRightClickedNotDraggedScriptId, this._activeDocuments[a], "clickedObject", clickedObject);
					Explorer.Document.Helper.ExecuteScript(document.onObjectRightClickedNotDraggedScriptId, this._activeDocuments[a], args);
				}
			}
		}

		/// <summary>
		/// Executes the on-object clicked for second time event. (Executes the corresponding on-object script)
		/// </summary>
		/// <param name='clickedObject'>
		/// The last object the mouse was over (and clicked on).
		/// </param>
		/// <param name='explorerCamera'>
		/// Responsible camera.
		/// </param>
		public void OnObjectClickedSecondTime(Explorer.Objects.SystemObject clickedObject, Explorer.Camera.Camera explorerCamera) {
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					EcmaScript.Script args = Explorer.Document.Helper.AddLocalVariable(document.onObjectClickedSecondTimeScriptId, this._activeDocuments[a], "camera", explorerCamera);
					Explorer.Document.Helper.AddLocalVariable(document.onObjectClickedSecondTimeScriptId, this._activeDocuments[a], "clickedObject", clickedObject);
					Explorer.Document.Helper.ExecuteScript(document.onObjectClickedSecondTimeScriptId, this._activeDocuments[a], args);
				}
			}
		}

		/// <summary>
		/// Executes the on-object double clicked event. (Executes the corresponding on-object script)
		/// </summary>
		/// <param name='clickedObject'>
		/// The last object the mouse was over (and clicked on).
		/// </param>
		/// <param name='explorerCamera'>
		/// Responsible camera.
		/// </param>
		public void OnObjectDoubleClicked(Explorer.Objects.SystemObject clickedObject, Explorer.Camera.Camera explorerCamera) {
			// Execute over-object script
			for(int a = 0; a < this._activeDocuments.Length; a++) {
				Explorer.Document.Document document = this._activeDocuments[a];
				if(document.modalElementId == string.Empty) {
					EcmaScript.Script args = Explorer.Document.Helper.AddLocalVariable(document.onObjectDoubleClickedScriptId, this._activeDocuments[a], "camera", explorerCamera);
					Explorer.Document.Helper.AddLocalVariable(document.onObjectDoubleClickedScriptId, this._activeDocuments[a], "clickedObject", clickedObject);
					Explorer.Document.Helper.ExecuteScript(document.onObjectDoubleClickedScriptId, this._activeDocuments[a], args);
				}
			}
		}
	}	
}
