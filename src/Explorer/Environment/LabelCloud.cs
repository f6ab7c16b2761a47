/*
 * Builds a cloud of on-screen text labels, one per record in a named metadata database, and drives
 * them from document scripts. The constructor queues a download, and its completion callback fills
 * labelAtoms; until then isReady is false and the methods that index labelAtoms must not be
 * called. Script-exposed methods show, hide, colour and filter the atoms, and ApplyFilters uses
 * the planet and star databases to decide which atoms stay visible. Each LabelCloudAtom refers
 * back to its LabelCloud and shares its state: newIndex, labelCloudAtomState, the mouse-button
 * flags and the colours. PostCameraUpdate handles render slicing, occlusion and positioning, and
 * OnMouseOver handles hover, click and right-click, which call named functions in the current
 * document.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Explorer;
using Explorer.Objects;
using Explorer.Document;
using Explorer.Camera;
using Explorer.Utility;
using Common;

namespace Explorer.Environment
{
	/// <summary>
	/// A script-visible group of labels with one shared GameObject, whose transform is the parent
	/// of every atom's Label.
	/// </summary>
	[EcmaScript.ExposedMember]
	public class LabelCloud : IIdentifiable
	{
		/// <summary>
		/// Names the GameObject and is returned by the id property.
		/// </summary>
		private string _id;

		/// <summary>
		/// Goes through 0, 1, … renderSlice and back to 0 as IncrementRenderCounter is called;
		/// PostCameraUpdate compares it with index % renderSlice.
		/// </summary>
		public int renderCounter;

		/// <summary>
		/// Set on a left press over an atom and cleared when the button is up; OnMouseOver pairs it
		/// with leftButtonReleased.
		/// </summary>
		public bool leftButtonPressed;
		
		/// <summary>
		/// Added to ApplyFilters' count as one extra match and passed to the document's
		/// enableKepler-16 script.
		/// </summary>
		public bool displayKepler16;
		
		/// <summary>
		/// Set by CorrectLabelPosition; while it is non-null, every atom takes its label origin and
		/// position from this object.
		/// </summary>
		private SystemObject objParent;
		
		/// <summary>
		/// The number of groups that atom indexes are split into for staggered rendering when
		/// RenderOnlyOnShow is on.
		/// </summary>
		public int renderSlice = 4;		
		
		/// <summary>
		/// Planet ids collected by the planet-based filters; this stays null until ApplyFilters
		/// runs, so IsThisWithinMatchedPlanets needs ApplyFilters called first.
		/// </summary>
		public List<string> matchedPlanets;

		/// <summary>
		/// Starts true, so the first press is taken; set false while the left button is held over
		/// an atom so that a press is counted only once.
		/// </summary>
		public bool leftButtonReleased = true;		
		
		/// <summary>
		/// Same edge detection for the right button: one right-click action per press.
		/// </summary>
		public bool rightButtonReleased = true;
		
		/// <summary>
		/// When false, OnMouseOver still highlights the atom under the mouse but skips all left-
		/// and right-button handling.
		/// </summary>
		public bool clickable = true;
		
		/// <summary>
		/// While true, OnMouseOver does not activate the atom under the mouse or call the
		/// mouse-over script.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool hoveringOverKepler16;
		
		/// <summary>
		/// Set true by OnMouseOver when the mouse is inside the measure box; nothing in this class
		/// sets it back to false.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool ignoreHovering = false;

		[EcmaScript.ExposedMember]
		public bool isRulerOn = false;
		
		/// <summary>
		/// The measure box is tested only when all four of its values are non-zero; X and Y are
		/// counted from the top-left of the screen.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float measureBoxX = 0;
			
		[EcmaScript.ExposedMember]
		public float measureBoxY = 0;
		
		[EcmaScript.ExposedMember]
		public float measureBoxWidth = 0;
					
		[EcmaScript.ExposedMember]
		public float measureBoxHeight = 0;
								
		/// <summary>
		/// Kept in 0..1 by SetLabelCloudAlpha and written into defaultColor's alpha on every
		/// PostCameraUpdate.
		/// </summary>
		public float alpha = 0.5f;
		
		/// <summary>
		/// -1 means no pending press; otherwise the atom index where the left button went down, and
		/// the click fires when it is released over that same index.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int indexOfLeftButtonPressed = -1;
				
		/// <summary>
		/// Shown as additionalText on the highlighted atom by ActivateCurrentLabelCloudAtom.
		/// </summary>
		[EcmaScript.ExposedMember]
		public string adText = string.Empty;
		
		[EcmaScript.ExposedMember]
		public bool isHidden = true;
		
		/// <summary>
		/// Set to 1 by OnMouseOver whenever hover handling runs.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int onLabel = -1;

		/// <summary>
		/// Name of the atom last right-clicked, the start of a distance measurement; a later left
		/// press clears it together with distanceTo when both are set.
		/// </summary>
		[EcmaScript.ExposedMember]
		public string distanceFrom = string.Empty;
		
		/// <summary>
		/// Rebuilt by ApplyFilters; each matching planet id is added as an attribute name with a
		/// null value.
		/// </summary>
		[EcmaScript.ExposedMember]
		public EcmaScript.DynamicObject listMatches;		
				
		/// <summary>
		/// Name of the document function that OnMouseOver runs when an atom becomes the hovered
		/// one.
		/// </summary>
		public string onMouseOverFunctionName = string.Empty;
		
		/// <summary>
		/// Name of the document function that PostCameraUpdate runs when the state leaves
		/// "hoverState".
		/// </summary>
		public string onMouseExitFunctionName = string.Empty;

		[EcmaScript.ExposedMember]
		public string distanceTo = string.Empty;
		
		/// <summary>
		/// Names the database that OnLabelCloudDownloadDone reads atoms from.
		/// </summary>
		private string _dbName;
		
		private Document.Document _currentDocument;
		
		/// <summary>
		/// Holds "hoverState", "exitState", "clickState" or empty; the change from hover to exit
		/// triggers the mouse-exit script.
		/// </summary>
		private string labelCloudAtomState = string.Empty;

		/// <summary>
		/// Colour of the atom at newIndex after ActivateCurrentLabelCloudAtom.
		/// </summary>
		private Color highlightColor = Color.cyan;
		
		/// <summary>
		/// Colour of all other atoms; its alpha is overwritten with alpha in PostCameraUpdate.
		/// </summary>
		private Color defaultColor;

		[EcmaScript.ExposedMember]
		public bool isPaused;
		
		/// <summary>
		/// When true, atoms render in slices chosen by renderCounter instead of all at once, unless
		/// renderAllThisUpdate is set.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool RenderOnlyOnShow = false;

		// I need this variable to decide whether I
		// should rerender everything or not
		[EcmaScript.ExposedMember]
		public bool renderAllThisUpdate = false;
		
		/// <summary>
		/// Copy of newIndex published for scripts at the end of each hover pass.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int indexOfLabelCloudAtomUnderMouse = -2;

		/// <summary>
		/// Index of the atom last found under the mouse; -2 means none yet, and this class only
		/// ever sets it to a valid index, never back to a negative value.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int newIndex = -2;
		
		private string _url;

		[EcmaScript.ExposedMember]
		public EcmaScript.Script onMouseOver;

		[EcmaScript.ExposedMember]
		public EcmaScript.Script onMouseClick;
    
   		[EcmaScript.ExposedMember]
		public LabelCloud.LabelCloudAtom[] labelAtoms;
    
		public GameObject gameObject;
		
		/// <summary>
		/// -1 until the download callback runs, then the number of atoms built.
		/// </summary>
		public int labelAtomCount = -1;
		
		private Transform gameObjectTransform;
		
		/// <summary>
		/// Stores the identifiers and document, creates the GameObject on layer 10, and queues the
		/// download whose callback builds the atoms.
		/// </summary>
		public LabelCloud(string id, string url, string dbName, Document.Document doc, bool canBeClicked)
		{
			clickable = canBeClicked;

			_id = id;
			_url = url;

			_dbName = dbName;
			_currentDocument = doc;
			
			// The GameObject takes the cloud id as its name, and its transform becomes the parent
			// of each atom's label.
			gameObject = new GameObject(_id);
			// set layer so reflection camera can see it
			gameObject.layer = 10;
			gameObjectTransform = gameObject.transform;
			
			// set colors
			defaultColor = new Color(0,1,0, 1);
	
			// The callback does not read the download and builds atoms from the database named
			// _dbName; labelAtoms stays null until it runs.
			DownloadManager.Get().AddDownload(
				DownloadQueueLocation.Immediate, 
				DownloadPriority.Urgent,
				url, 
				null,
				new DownloadDoneDelegate(OnLabelCloudDownloadDone),
				null,
				3,
				false);
		}
		
		/// <summary>
		/// With renderSlice 4 the counter runs 0,1,2,3,4,0; when it is 2, atoms with index 2, 6, 10
		/// … pass the slice check in PostCameraUpdate.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void IncrementRenderCounter()
		{
			if (renderCounter < renderSlice)
				renderCounter++;
			else
				renderCounter = 0;
		}
		
		/// <summary>
		/// Clamps out-of-range values, logs them and returns false; for example 1.3 stores 1 and
		/// returns false, 0.7 stores 0.7 and returns true, and the bounds 0 and 1 are accepted.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public bool SetLabelCloudAlpha(float a)
		{
			if(a < 0)
			{
				alpha = 0f;
			}
			else if(a > 1)
			{
				alpha = 1f;
			}
			else
			{
				alpha = a;
				return true;
			}
			Console.Get().Write("Alpha must be within (0,1). You passed " + a + " for alpha.", false);
			return false;
		}
		
		/// <summary>
		/// Only the RGB parts last, because PostCameraUpdate replaces the alpha with the alpha
		/// field.
		/// </summary>
		[EcmaScript.ExposedFunction]		
		public void SetLabelCloudDefaultColor(float r1, float g1, float b1, float a1)
		{
			defaultColor = new Color(r1, g1, b1, a1);
		}
		
		/// <summary>
		/// Resets one atom to defaultColor; indexes outside labelAtoms are ignored without a
		/// message.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void setLabelDefaultColor(int indexOfHighlightedStar)
		{
			if((indexOfHighlightedStar < this.labelAtoms.Length) && (indexOfHighlightedStar >=0))
			{
				this.labelAtoms[indexOfHighlightedStar].label.color = defaultColor;
			}
		}
		
		[EcmaScript.ExposedFunction]
		public void setOnMouseOverFunctionName(string fname)
		{
			this.onMouseOverFunctionName = fname;
		}
		
		[EcmaScript.ExposedFunction]
		public void setOnMouseExitFunctionName(string fname)
		{
			this.onMouseExitFunctionName = fname;
		}
				
		[EcmaScript.ExposedFunction]
		public void SetLabelCloudHighlightColor(float r1, float g1, float b1, float a1)
		{
			highlightColor = new Color(r1, g1, b1, a1);
		}

		[EcmaScript.ExposedFunction]
		public void setHighlightedLabelToDefaultColor(float r1, float g1, float b1, float a1)
		{
		}
		
		[EcmaScript.ExposedFunction]
		public bool IsThisWithinMatchedPlanets(string planetName)
		{
			return this.matchedPlanets.Contains(planetName);	
		}
		
		[EcmaScript.ExposedFunction]
		public float GetLabelCloudAlpha()
		{
			return alpha;
		}
	    
		/// <summary>
		/// For each atom, looks up the database id whose displayName equals the atom's name; when
		/// it equals obj.id, obj becomes objParent, so a later match replaces an earlier one.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void CorrectLabelPosition(SystemObject obj, MetaDatabase db, Camera.Camera explorerCamera)
		{
			for(int i=0; i<this.labelAtomCount; i++)
			{
				if(db.GetFieldValueBy("displayName", this.labelAtoms[i].name, "id") == obj.id)
				{
					if(obj != null)
					{
						objParent = obj;
					}					
				}
			}
		}
		
		/// <summary>
		/// Marks the hover state once an atom has been under the mouse; the next PostCameraUpdate
		/// of a shown atom then runs the mouse-exit script and switches to "exitState".
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void OnLabelCloudMouseState()
		{
			if(this.newIndex >= 0)
			{
				this.labelCloudAtomState = "hoverState";
			}
		}
		
		public string id
		{
			get
			{
				return _id;
			}
		}
	
		public string url
		{
			get
			{
				return _url;
			}
		}
		
		// We have to do this because we need to display our 
		// tooltip when that particular indexed atom is clicked
		[EcmaScript.ExposedFunction]
		public void SetAdditionalText(string currentText, bool boolItem)
		{
			// With boolItem false, every atom gets the text, but only after some atom has been
			// hovered; with boolItem true, only the atom at newIndex gets it, so newIndex must
			// already be a valid index.
			if(!boolItem)
			{
				if(this.newIndex >= 0)
				{
					foreach(LabelCloud.LabelCloudAtom atom in labelAtoms)
					{
						atom.label.additionalText = currentText;
					}
				}
			}
			else
			{
				labelAtoms[this.newIndex].label.additionalText = currentText;
			}
		}
		
		/// <summary>
		/// Returns the atom's display name, or null with a console message for a negative or
		/// too-large index.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public string GetLabelAtIndex(int index)
		{
			if(index < labelAtoms.Length && index >= 0)
			{
				return labelAtoms[index].name;
			}
			else
			{
				Console.Get().Write("Index "+index+" is out of range.", false);
				return null;
			}
		}
		
		/// <summary>
		/// Writes the count to the Unity log and returns nothing to the script.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void GetLabelCloudCount()
		{
			Debug.Log("Number of labels in this cloud: " + labelAtoms.Length);
		}
		
		/// <summary>
		/// Does nothing until an atom has been hovered; otherwise it resets every colour and extra
		/// text, then highlights only the newIndex atom and gives it adText.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void ActivateCurrentLabelCloudAtom()
		{
			if(this.newIndex >= 0)
			{
				int i = 0;
				for(i = 0; i<labelAtoms.Length; i++)
				{
					labelAtoms[i].label.color = defaultColor;
				}
				SetAdditionalText(string.Empty, false);
				labelAtoms[this.newIndex].label.color = highlightColor;
				labelAtoms[this.newIndex].label.additionalText = adText;
			}
		}
		
		/// <summary>
		/// Sets show on every atom; when RenderOnlyOnShow is on, renderAllThisUpdate makes the next
		/// update render every atom instead of one slice.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void ShowLabelCloud()
		{
			int i = 0;

			for(i=0; i<labelAtoms.Length; i++)
			{
				labelAtoms[i].show = true;
			}
			this.isHidden = false;
			if(RenderOnlyOnShow)
				renderAllThisUpdate = true;
		}
		
		/// <summary>
		/// Clears show on every atom, and like ShowLabelCloud forces a full render pass when
		/// slicing is on.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void HideLabelCloud()
		{
			int i = 0;
			
			for(i=0; i<labelAtoms.Length; i++)
			{
				labelAtoms[i].show = false;
			}
			this.isHidden = true;
			if(RenderOnlyOnShow)
				renderAllThisUpdate = true;
		}
		
		/// <summary>
		/// Matching ignores case through ToUpper, and every atom with that name is shown;
		/// individualShow makes PostCameraUpdate keep the cloud alpha for it.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void ShowIndividualLabel(string starName)
		{
			int i = 0;
			for(i=0; i<labelAtoms.Length;i++)
			{
				if(labelAtoms[i].name.ToUpper() == starName.ToUpper())
				{
					labelAtoms[i].show = true;
					labelAtoms[i].individualShow = true;
				}
			}
		}
		
		/// <summary>
		/// Hands the name to the document's onLabelCloudAtomCreateSystemObject function as
		/// currentStarFromLabelCloud.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void DynamicallyAddingSystemObject(string objectName)
		{
			Helper.ExecuteScriptWithVariable("onLabelCloudAtomCreateSystemObject", _currentDocument, "currentStarFromLabelCloud", objectName);
		}
		
		/// <summary>
		/// Hands the name to onLabelCloudAtomLeftClicked as starIDFromLabelCloud, the same call a
		/// completed left click makes.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void FlyToSystemObject(string objectName)
		{
			Helper.ExecuteScriptWithVariable("onLabelCloudAtomLeftClicked", _currentDocument, "starIDFromLabelCloud", objectName);
		}
		
		/// <summary>
		/// Checks the "Enable multiple selection" box in the cloud's own document, whatever
		/// arguments are passed.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void CurrentFilterChecked(string checkboxName, Document.Document doc)
		{
			Helper.ExecuteScriptWithVariable("checkCurrentFilter", _currentDocument, "currentFilter", "Enable multiple selection");
		}

		/// <summary>
		/// filterString is a comma-separated list of filter codes such as ",1,7,". Matches are
		/// reset, all atoms hidden, each atom tested against every code, and the passing atoms
		/// shown; the count returned includes one for Kepler-16 when displayKepler16 ends true, so
		/// 3 passing atoms with ",1," return 4.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public int ApplyFilters(string filterString, MetaDatabase currentPlanetDB, MetaDatabase currentStarDB)
		{
			listMatches = new EcmaScript.DynamicObject();
			int j = 0;
			matchedPlanets = new List<string>();
			List<int> atomsList = new List<int>();
			// The start position for this run: no atom stays visible from an earlier filter.
			HideLabelCloud();
			
			Helper.ExecuteScriptWithVariable("uncheckAllFilters", _currentDocument, "currentFilter", "Enable multiple selection");
			// Unchecking every box also clears multiple selection, so it is checked again when
			// code 10 is in the list.
			if(filterString.Contains(",10,"))
			{
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Enable multiple selection");
			}
			bool suitable = false;
			HideLabelCloud();
			// Exactly ",10," means multiple selection alone: no atom is tested or shown, and
			// Kepler-16 is not counted.
			if(filterString == ",10,")
			{
				displayKepler16 = false;
			}
			// With an empty labelAtoms this loop never runs, so displayKepler16 keeps its value
			// from the previous call.
			if(filterString != ",10,")
			{
				for(int i = 0; i<labelAtoms.Length; i++)
				{
					// The atom's display name is turned into its star id, which is the key both
					// for the planet "parent" index and for the star database.
					suitable = SuitableLabelCloudAtomForFilters(filterString, currentStarDB.GetFieldValueBy("displayName", labelAtoms[i].name, "id"), currentPlanetDB, currentStarDB);
					if(suitable)
					{
						atomsList.Add(i);				
					}
				}
			}
			foreach(int item in atomsList)
			{
				labelAtoms[item].show = true;
			}
			// Set even when no atom matched, as the cloud is now showing the filter result.
			this.isHidden = false;
			if(displayKepler16)
			{
				j = 1;
			}
			else
			{
				j = 0;
			}
			Helper.ExecuteScriptWithVariable("enableKepler-16", this._currentDocument, "shouldEnable", displayKepler16);			
			return atomsList.Count + j;
		}
		
		/// <summary>
		/// Splitting ",1,2," gives "", "1", "2", ""; empty parts are skipped. Each code first
		/// checks its checkbox, then the atom must pass every code other than 10; because of
		/// &amp;&amp;, once one code fails the later codes are not tested and add no planets to the
		/// match lists.
		/// </summary>
		private bool SuitableLabelCloudAtomForFilters(string filterString, string atomName, MetaDatabase currentPlanetDB, MetaDatabase currentStarDB)
		{
			string[] filters = filterString.Split(',');
			bool suitable = true;
			
			foreach(string t in filters)
			{
				switch(t){				
				case "0":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "All");
					break;
				case "1":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Transiting Planets");
					break;
				case "2":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Gas Giants");
					break;
				case "3":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Hot Jupiters");
					break;
				case "4":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Terrestrial");
					break;
				case "5":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Planets beyond 1000 LY");
					break;
				case "6":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Super-Earths");
					break;
				case "7":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Kepler Discoveries");
					break;
				case "8":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Stars with Multiple Planets");		
					break;
				case "9":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Stars Visible to the Naked Eye");					
					break;
				case "10":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Enable multiple selection");
					break;
				case "11":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "All Stars");
					break;
				case "12":
					Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Stars Visible to the Naked Eye ");
					break;
				}
				
				// Any code that contains "10" counts as multiple selection and does not filter.
				if((t.Length > 0) && (!t.Contains("10")))
				{
					suitable = suitable && SuitableLabelCloudAtom(t, atomName, currentPlanetDB, currentStarDB);
				}
			}
			// Depends only on the codes, so it has the same value for every atom of one
			// ApplyFilters run.
			displayKepler16 = CheckKepler16(filters);
			return suitable;
		}

		/// <summary>
		/// Returns true only when each non-empty code is 0, 1, 2, 7, 10 or 11; for example ",1,7,"
		/// gives true and ",1,3," gives false as soon as "3" is reached.
		/// </summary>
		private bool CheckKepler16(string[] filters)
		{
			foreach(string s in filters)
			{
				if(s.Length > 0)
				{
					switch(s){				
					case "0":
						displayKepler16 = true;
						break;
					case "1":
						displayKepler16 = true;
						break;
					case "2":
						displayKepler16 = true;
						break;
					case "7":				
						displayKepler16 = true;
						break;
					case "11":
					    displayKepler16 = true;
						break;
					case "10":
						break;
					default:
						return false;
					}
				}
			}
			return true;
		}
		
		//This will return a bool on whether or not the LabelCloudAtom
		//is supposed to be visible or not
		private bool SuitableLabelCloudAtom(string filter, string atomName, MetaDatabase currentPlanetDB, MetaDatabase currentStarDB)
		{
			// Each call first disables Kepler-16 in the document; ApplyFilters re-enables it at
			// the end when displayKepler16 is true.
			EcmaScript.DynamicObject tmpStar = new EcmaScript.DynamicObject();
			Helper.ExecuteScriptWithVariable("enableKepler-16", this._currentDocument, "shouldEnable", false);
			bool isVisible = false;
		
			switch(filter)
			{
			// Codes 0 and 11 accept every atom.
			case "0":
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "All");
				return true;
			case "11":
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "All Stars");
				return true;
			case "1":
				isVisible = false;
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Transiting Planets");
				// Planet-based codes read the planet database's "parent" index, a Hashtable from
				// star id to that star's planets. A star with no entry falls through to false, and
				// one with an entry is visible when any of its planets matches.
				if(currentPlanetDB.indiciesByName.Contains("parent") && ((Hashtable)currentPlanetDB.indiciesByName["parent"]).Contains(atomName))
				{
					List<EcmaScript.DynamicObject> tmpList = (List<EcmaScript.DynamicObject>)((Hashtable)currentPlanetDB.indiciesByName["parent"])[atomName];
					foreach(EcmaScript.DynamicObject tmpPlanet in tmpList)
					{
						// The transit attribute is compared as the exact string "True".
						if(tmpPlanet.HasAttribute("transit") && tmpPlanet.GetAttribute("transit").ToString() == "True")
						{	
							// Every matching planet is recorded, not just the first, so one star
							// can add several ids.
							listMatches.PutAttribute(tmpPlanet.GetAttribute("id").ToString(),null);
							matchedPlanets.Add(tmpPlanet.GetAttribute("id").ToString());
							isVisible = true;
						}
					}
					return isVisible;
				}
				break;
			case "2":
				isVisible = false;
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Gas Giants");
				if(currentPlanetDB.indiciesByName.Contains("parent") && ((Hashtable)currentPlanetDB.indiciesByName["parent"]).Contains(atomName))
				{
					List<EcmaScript.DynamicObject> tmpList = (List<EcmaScript.DynamicObject>)((Hashtable)currentPlanetDB.indiciesByName["parent"])[atomName];
					foreach(EcmaScript.DynamicObject tmpPlanet in tmpList)
					{
						// planetType must contain both "Gas" and "Giant".
						if(tmpPlanet.HasAttribute("planetType") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Gas") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Giant"))
						{	
							listMatches.PutAttribute(tmpPlanet.GetAttribute("id").ToString(),null);
							matchedPlanets.Add(tmpPlanet.GetAttribute("id").ToString());
							isVisible = true;
						}
					}
					return isVisible;
				}
				break;
			case "3":
				isVisible = false;
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Hot Jupiters");
				if(currentPlanetDB.indiciesByName.Contains("parent") && ((Hashtable)currentPlanetDB.indiciesByName["parent"]).Contains(atomName))
				{
					List<EcmaScript.DynamicObject> tmpList = (List<EcmaScript.DynamicObject>)((Hashtable)currentPlanetDB.indiciesByName["parent"])[atomName];
					foreach(EcmaScript.DynamicObject tmpPlanet in tmpList)
					{
						// planetType must contain both "Hot" and "Jupiter".
						if(tmpPlanet.HasAttribute("planetType") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Hot") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Jupiter"))
						{	
							listMatches.PutAttribute(tmpPlanet.GetAttribute("id").ToString(),null);
							matchedPlanets.Add(tmpPlanet.GetAttribute("id").ToString());
							isVisible = true;
						}
					}
					return isVisible;
				}
				break;
			case "4":
				isVisible = false;
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Terrestrial");
				if(currentPlanetDB.indiciesByName.Contains("parent") && ((Hashtable)currentPlanetDB.indiciesByName["parent"]).Contains(atomName))
				{
					List<EcmaScript.DynamicObject> tmpList = (List<EcmaScript.DynamicObject>)((Hashtable)currentPlanetDB.indiciesByName["parent"])[atomName];
					foreach(EcmaScript.DynamicObject tmpPlanet in tmpList)
					{
						// Any planetType containing "Terrestrial" matches, which also covers the
						// super-Earth types that code 6 selects.
						if(tmpPlanet.HasAttribute("planetType") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Terrestrial"))
						{	
							listMatches.PutAttribute(tmpPlanet.GetAttribute("id").ToString(),null);
							matchedPlanets.Add(tmpPlanet.GetAttribute("id").ToString());
							isVisible = true;
						}
					}
					return isVisible;
				}
				break;
			case "5":
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Planets beyond 1000 LY");
				// Star-based codes look up the star record itself; an unknown id hides the atom.
				tmpStar = currentStarDB.Get(atomName);
				if(tmpStar == null)
					return false;
				// The star's distance attribute must be greater than this fixed value.
				if(tmpStar.HasAttribute("distance") && System.Convert.ToDouble(tmpStar.GetAttribute("distance")) > 306.7484662576687)
					return true;
				break;
			case "6":
				isVisible = false;
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Super-Earths");
				if(currentPlanetDB.indiciesByName.Contains("parent") && ((Hashtable)currentPlanetDB.indiciesByName["parent"]).Contains(atomName))
				{
					List<EcmaScript.DynamicObject> tmpList = (List<EcmaScript.DynamicObject>)((Hashtable)currentPlanetDB.indiciesByName["parent"])[atomName];
					foreach(EcmaScript.DynamicObject tmpPlanet in tmpList)
					{
						// planetType must contain "Terrestrial", "Super" and "Earth".
						if(tmpPlanet.HasAttribute("planetType") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Terrestrial") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Super") && tmpPlanet.GetAttribute("planetType").ToString().Contains("Earth"))
						{	
							listMatches.PutAttribute(tmpPlanet.GetAttribute("id").ToString(),null);
							matchedPlanets.Add(tmpPlanet.GetAttribute("id").ToString());
							isVisible = true;
						}
					}
					return isVisible;
				}
				break;
			case "7":
				isVisible = false;
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Kepler Discoveries");
				if(currentPlanetDB.indiciesByName.Contains("parent") && ((Hashtable)currentPlanetDB.indiciesByName["parent"]).Contains(atomName))
				{
					string tmpParent = string.Empty;
					List<EcmaScript.DynamicObject> tmpList = (List<EcmaScript.DynamicObject>)((Hashtable)currentPlanetDB.indiciesByName["parent"])[atomName];
					foreach(EcmaScript.DynamicObject tmpPlanet in tmpList)
					{
						// A planet counts as a Kepler discovery when its parent name, in upper
						// case, contains "KEPLER".
						tmpParent = tmpPlanet.GetAttribute("parent").ToString();
						if(tmpPlanet.HasAttribute("parent") && tmpParent.ToUpper().Contains("KEPLER"))
						{
							listMatches.PutAttribute(tmpPlanet.GetAttribute("id").ToString(),null);
							matchedPlanets.Add(tmpPlanet.GetAttribute("id").ToString());
							isVisible = true;
						}
					}
					return isVisible;
				}
				break;
			case "8":
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Stars with Multiple Planets");
				tmpStar = currentStarDB.Get(atomName);
				if(tmpStar == null)
					return false;
				// planet_count must be at least 2.
				if(tmpStar.HasAttribute("planet_count") && System.Convert.ToInt32(tmpStar.GetAttribute("planet_count")) > 1)
					return true;
				break;
			case "9":
				Helper.ExecuteScriptWithVariable("checkCurrentFilter", this._currentDocument, "currentFilter", "Stars Visible to the Naked Eye");
				tmpStar = currentStarDB.Get(atomName);
				if(tmpStar == null)
					return false;
				// vis_naked is compared with lowercase "true", unlike the transit attribute.
				if(tmpStar.HasAttribute("vis_naked") && tmpStar.GetAttribute("vis_naked").ToString() == "true")
				{	
					return true;
				}
				if(tmpStar.HasAttribute("vis_naked"))
				{
					// When vis_naked is present but empty, the star counts when its integer
					// magnitude is strictly between 0 and 6: magnitude 4 passes, 0 and 6 fail.
					if(((tmpStar.GetAttribute("vis_naked").ToString() == string.Empty) && 
						(System.Convert.ToInt32(tmpStar.GetAttribute("magnitude")) < 6) &&
						(System.Convert.ToInt32(tmpStar.GetAttribute("magnitude")) > 0)))
					{
						return true;
					}
				}
				break;
			}
		
			// Reached by any other code, such as "12", and by cases whose test failed without
			// returning.
			return false;
		}
		
		/// <summary>
		/// Matches names with exact case, unlike ShowIndividualLabel.
		/// </summary>
		private void SetToVisible(string starName)
		{
			for(int i=0; i<this.labelAtoms.Length; i++)
			{
				if(this.labelAtoms[i].name == starName)
				{
					this.labelAtoms[i].show = true;
				}
			}
		}
		
		/// <summary>
		/// True once the download callback has built the atom array, possibly an empty one.
		/// </summary>
		public bool isReady
		{
			get {return labelAtoms != null;}
		}
		
		/// <summary>
		/// Builds one atom per database item, in the order the items enumerate, from its position
		/// and displayName. Indexes 0, 1, 2 … are given in that order, so atom.index always equals
		/// its slot in labelAtoms.
		/// </summary>
		public void OnLabelCloudDownloadDone(Download download, WWW webObject)
		{
			List<LabelCloud.LabelCloudAtom> tmpList = new List<LabelCloud.LabelCloudAtom>();
			MetaDatabase currentDB = Application.Get().GetDatabase(_dbName);
			
			labelAtomCount = 0;
			string stringDebug = string.Empty;
			foreach (DictionaryEntry item in currentDB.items)
			{
				EcmaScript.DynamicObject tmpDynamicObject = new EcmaScript.DynamicObject();
				tmpDynamicObject = (EcmaScript.DynamicObject)item.Value;
				// The stored Vector3d is cut down to single precision for the atom's position.
				Vector3d tmpVector = (Vector3d)tmpDynamicObject["position"];
				Vector3 tmpParsedVector = tmpVector.ToVector3();
				LabelCloudAtom atom = new LabelCloudAtom(tmpParsedVector, tmpDynamicObject.GetAttribute("displayName").ToString(), this.gameObjectTransform, this);
				atom.index = labelAtomCount;
				tmpList.Add(atom);
				stringDebug += "\nCloudLabelAtom["+atom.index+"]="+atom.name;
				labelAtomCount++;
			}
			// Publishing the array is the last step, so isReady turns true only when every atom
			// exists.
			labelAtoms = tmpList.ToArray();
			// Tells the application to refresh constellations now that the labels exist.
			Application.Get().triggerConstellationUpdate = true;
		}
		
		public void UpdatePositions(Camera.Camera explorerCamera)
		{
		}
		
		
		/// <summary>
		/// One label of the cloud, tied to its parent LabelCloud; PostCameraUpdate decides whether
		/// and where its Label draws, and the Label calls OnMouseOver.
		/// </summary>
		[EcmaScript.ExposedMember]
		public class LabelCloudAtom : AbstractObject
		{
			public bool isLabelCloudAtomPaused = false;
			
			/// <summary>
			/// Set by ShowIndividualLabel so that a shown atom keeps the cloud alpha.
			/// </summary>
			public bool individualShow;

			public Color currentColor = Color.white;

			/// <summary>
			/// When false, PostCameraUpdate blanks the label however show is set.
			/// </summary>
			public bool enabled = true;

			public string name = "Unknown";

			/// <summary>
			/// Slot in the parent's labelAtoms, used for render slicing and compared with newIndex.
			/// </summary>
			public int index = -1;

			/// <summary>
			/// Hidden atoms still update, but are drawn with zero alpha and rendering disabled, and
			/// GetLabelIndexUnderMouse does not pick them on its first test.
			/// </summary>
			public bool show = true;

			/// <summary>
			/// Single-precision world position, used for the occlusion ray and for the z comparison
			/// between overlapping labels.
			/// </summary>
			public Vector3 position = Vector3.zero;

			public Label label;
			
			public LabelCloud parent;
			
			private SearchSelection searchSelection;
			
			//this variable will compare the rect with previous rect
			//if they are not same then it can assume that the mouse
			//has changed positions, therefore, decide whether or not
			// to search for nearby labelcloudatom.
			private Rect prevRect = new Rect(0, 0, 0, 0);

			/// <summary>
			/// The Label is parented to the cloud's transform and refreshed only through
			/// ManualUpdate, which PostCameraUpdate calls on each path that goes on past the slice
			/// check.
			/// </summary>
			public LabelCloudAtom(Vector3 position, string name, Transform parentTransform, LabelCloud parent)
			{
				this.position = position;
				this.name = name;
				this.parent = parent;
				this.label = new Label(name, parentTransform);
				label.updateManuallyOnly = true;
			    label.ChangeFont("HelveticaNeueBold 14");
			    // The Label calls back into this atom for hover and click handling.
			    label.onMouseOverDelegate = new Label.OnMouseOverDelegate(OnMouseOver);
			}			
			
			[EcmaScript.ExposedFunction]
			public void LabelCloudAtomPause()
			{
				this.isLabelCloudAtomPaused = true;
			}
			
			[EcmaScript.ExposedFunction]
			public void LabelClooudAtomUnPause()
			{
				isLabelCloudAtomPaused = false;
			}

			/// <summary>
			/// Order matters: the slice check, the label-setting check and the occlusion test each
			/// return early, and only a label that passes all three gets its position, colour and
			/// screen point.
			/// </summary>
			public override void PostCameraUpdate(Camera.Camera explorerCamera)
			{
				// First check whether the scene can afford to render 
				// all of these at one time
				if(!parent.renderAllThisUpdate && parent.RenderOnlyOnShow && index % parent.renderSlice != parent.renderCounter  && index != parent.newIndex)
				{					
					// For example, with slicing on, renderSlice 4 and renderCounter 1, only atoms
					// 1, 5, 9 … and the hovered atom are drawn on this pass.
					label.DisableRender();
					return;
				}
				else
				{
					label.EnableRender();
				}
				// Do a preliminary check to see if it's disabled or
				// if labels are disabled
				if (!enabled || !explorerCamera.settings.doShowLabels)
				{
						// The text is cleared and pushed through ManualUpdate so that the old text
						// does not stay on screen while labels are off.
						label.DisableRender();
						    label.guiText.text = string.Empty;
					        label.ManualUpdate(explorerCamera);
							return;
				}
				else{
					label.EnableRender();
				}
				// this checks whether the label can be seen by the camera by
				// raycasting. If raycasting hits something before it hits the
				// star, then the label will not render
				Rect viewportClippingRect = explorerCamera.pixelViewport;
				UnityEngine.Camera primaryCamera = Explorer.Application.Get().primaryCamera;
						
				Vector3 rayOrigin;
				double layer;
				float scale, camDist;
				// Gives the render-space point for the star and the camera distance used by the
				// occlusion test.
				WorldTransform.Transform((Vector3d)position, explorerCamera.transformOrigin, out rayOrigin, out layer, out camDist, out scale);
						
				Vector3 rayOrigin2 = primaryCamera.WorldToViewportPoint(rayOrigin);
						
				// A point within 1.5 pixels of the viewport centre is snapped to the exact centre;
				// on a 1000-pixel-wide viewport that tolerance is 0.0015 in viewport units.
				if (Mathf.Abs(rayOrigin2.x - 0.5f) <= 1.5f / viewportClippingRect.width &&
					Mathf.Abs(rayOrigin2.y - 0.5f) <= 1.5f / viewportClippingRect.height)
				{
					rayOrigin2.x = 0.5f;
					rayOrigin2.y = 0.5f;
				}
						
				Vector3 collisionPosition;
				SystemObject sysObj;
						
				// When the pick hits something nearer than the star, the label is hidden and its
				// text cleared.
				if (explorerCamera.ViewportPick(rayOrigin2, out collisionPosition, out sysObj)
					&& collisionPosition.magnitude < camDist)
				{
					label.DisableRender();
							            label.guiText.text = string.Empty;
					            label.ManualUpdate(explorerCamera);
								return;
				}
				//Setting a parent, this will make sure that the positions are correct at all times
				if(parent.objParent!= null)
				{
					// In "sphere" view the label is placed at the object's world position minus
					// its transform position; in other modes it uses the world position directly.
					if(SettingsManager.Get().viewMode == "sphere")
					{
						this.label.originPosition = (Vector3d) ((Vector3) parent.objParent.worldPosition - parent.objParent.transform.position);
						this.label.originUp = (Vector3d)parent.objParent.transform.up;
						this.label.position = (Vector3d)((Vector3)parent.objParent.worldPosition - parent.objParent.transform.position);
					}
					else
					{
						this.label.originPosition = parent.objParent.worldPosition;
						this.label.originUp = (Vector3d)parent.objParent.transform.up;
						this.label.position = parent.objParent.worldPosition;
					}
				}
				// This writes into the parent's shared defaultColor, so the cloud alpha wins over
				// any alpha given to SetLabelCloudDefaultColor.
				parent.defaultColor.a = parent.alpha;
				label.isActive = true;
				label.displayText = name;
				label.color = parent.defaultColor;
				Color tmpColor = parent.defaultColor;
				tmpColor.a = parent.alpha;
				
				// The first shown atom to update after the hover state was set runs the exit
				// script; the state change stops the other atoms from running it again.
				if(parent.labelCloudAtomState == "hoverState" && show)
				{
					Helper.ExecuteScript(parent.onMouseExitFunctionName, parent._currentDocument, null);
					parent.labelCloudAtomState = "exitState";
				}
				if(!show)
				{
					tmpColor.a = 0f;
					label.color = tmpColor;
					label.DisableRender();			
				}
				// Individually shown labels keep the cloud alpha in tmpColor.
				if(show && individualShow)
				{
					tmpColor.a = parent.alpha;
					label.color = tmpColor;					
				}

				// The possibly snapped viewport point becomes the label's screen position before
				// the final manual update.
				label.normalizedScreenPosition = rayOrigin2;
                label.ManualUpdate(explorerCamera);
			}	
						
			/// <summary>
			/// Updates parent.newIndex to the atom under the mouse. Returns true whenever newIndex
			/// is non-negative, so after the first hit it stays true even when the mouse has left
			/// every label.
			/// </summary>
			public bool GetLabelIndexUnderMouse(Camera.Camera explorerCamera)
			{
				bool isUnderMouse = false;
				bool firstTimeThrough = true;
				
				if(parent.newIndex >= 0)
				{
					// prevRect starts as the current selection's rectangle, so the search below
					// runs only when this atom's rectangle differs from it.
					prevRect = parent.labelAtoms[parent.newIndex].label.getScreenRect(explorerCamera, true);
				}

				// The first shown atom whose rectangle contains the mouse becomes the selection at
				// once; an atom that fails that test but whose rectangle and the current
				// selection's rectangle both contain the mouse takes over when its z is at least
				// the selection's.
				if(prevRect != label.getScreenRect(explorerCamera, true))
				{	
					prevRect = label.getScreenRect(explorerCamera, true);				
					for(int i = 0; i<parent.labelAtoms.Length; i++)
					{
						Rect tmpRect = parent.labelAtoms[i].label.getScreenRect(explorerCamera, true);
					    if(tmpRect.Contains(Input.mousePosition) && firstTimeThrough && (parent.labelAtoms[i].show))
						{					
							firstTimeThrough = false;
							isUnderMouse = true;
							parent.newIndex = i;
							
							return isUnderMouse;
						}
						else if(parent.newIndex >= 0)
						{
							Rect newTmpRect = parent.labelAtoms[parent.newIndex].label.getScreenRect(explorerCamera, true);
							if((parent.newIndex >= 0) && (tmpRect.Contains(Input.mousePosition)) && (newTmpRect.Contains(Input.mousePosition)))
							{
								if(parent.labelAtoms[i].position.z >= parent.labelAtoms[parent.newIndex].position.z)
								{
									isUnderMouse = true;
									parent.newIndex = i;	
								}
							}
						}
					}
				}
				if(parent.newIndex >= 0)
				{
					isUnderMouse = true;
				}
				else
				{
					isUnderMouse = false;
				}
				return isUnderMouse;
			}
			
			//For right now, this is the way that I'm going to 
			//make mouseovers and right have an effect on labels
			public void OnMouseOver(Explorer.Camera.Camera explorerCamera)
			{
					// this is for the measuring tool. Want to make sure that the 
					// hovering does not overlap with the distance board
					if((parent.measureBoxX != 0) && (parent.measureBoxY != 0) && (parent.measureBoxWidth != 0) && (parent.measureBoxHeight != 0))
					{
						// Mouse y counts from the bottom, so the box is flipped: with
						// Screen.height 800, box Y 100 and height 50, the mouse must be between y
						// 650 and 700.
						if(Input.mousePosition.x > parent.measureBoxX)
						{
							if(Input.mousePosition.x  < (parent.measureBoxX + parent.measureBoxWidth))
							{
								if(Input.mousePosition.y > (Screen.height - parent.measureBoxY - parent.measureBoxHeight))
								{
									if(Input.mousePosition.y < (Screen.height - parent.measureBoxY))
									{	
										// Once set, every later hover call skips the code below,
										// because this class never clears it.
										parent.ignoreHovering = true;
									}
								}
							}
						}
						
					}
					
					if(!parent.ignoreHovering)
					{
		                // Clears the camera's star name before this pass works out the hover.
		                explorerCamera.starNameUnderMouse = string.Empty;
						
						parent.labelCloudAtomState = "exitState";	
						//Will not do anything if it's hovering, only when it stops
						if(parent.labelCloudAtomState != "hoverState")
						{
							
							string currentClassFromLabelCloud = string.Empty;

							// Hovering over Kepler-16 stops a cloud atom from being activated, but
							// the button handling below still runs.
							if(GetLabelIndexUnderMouse(explorerCamera) && (!parent.hoveringOverKepler16))
							{
								// Stays empty when no atom was found on this pass, which turns off
								// the script calls for clicks below.
								currentClassFromLabelCloud = parent.labelAtoms[parent.newIndex].name;
								parent.ActivateCurrentLabelCloudAtom();
								// A null function name skips the call; an empty one is still
								// passed on to the script helper.
								if(parent.onMouseOverFunctionName != null)
								{
									Helper.ExecuteScriptWithVariable(parent.onMouseOverFunctionName, parent._currentDocument, "currentClassFromLabelCloud", currentClassFromLabelCloud);
								}
							}
							if(parent.clickable)
							{
								// A click completes in steps: a press over atom 5 stores index 5
								// and clears leftButtonReleased; when the button comes up it is
								// set again; the next pass with newIndex still 5 runs the click
								// scripts.
								if((parent.leftButtonReleased) && (parent.newIndex == parent.indexOfLeftButtonPressed) )
								{
									parent.leftButtonPressed = false;
									parent.leftButtonReleased = true;
									parent.indexOfLeftButtonPressed = (-1);
									
									parent.labelCloudAtomState = "clickState";
									// A system object is created only when no distance measurement
									// has been started.
									if(parent.distanceFrom == string.Empty && currentClassFromLabelCloud != string.Empty)
									{
										Helper.ExecuteScriptWithVariable("onLabelCloudAtomCreateSystemObject", parent._currentDocument, "currentStarFromLabelCloud", currentClassFromLabelCloud);
									}
									if(currentClassFromLabelCloud != string.Empty)
									{
										Helper.ExecuteScriptWithVariable("onLabelCloudAtomLeftClicked", parent._currentDocument, "starIDFromLabelCloud", currentClassFromLabelCloud);
									}
								}
								if(parent.newIndex >= 0)
								{
									// Takes a press only once per hold, because leftButtonReleased
									// stays false until the button comes up.
									if(Input.GetMouseButton(0) && (parent.leftButtonReleased))
									{
										parent.leftButtonPressed = true;
										parent.leftButtonReleased = false;
										parent.indexOfLeftButtonPressed = parent.newIndex;
										
										// Starting a new left press clears a finished measurement
										// that has both ends set.
										if((parent.distanceFrom != string.Empty) && (parent.distanceTo != string.Empty))
										{
											parent.distanceFrom = string.Empty;
											parent.distanceTo = string.Empty;
										}
									}
								}
								// Releasing the button re-arms the press logic and lets a pending
								// click complete on the next pass.
								if(!Input.GetMouseButton(0))
								{
									parent.leftButtonPressed = false;
									parent.leftButtonReleased = true;
								}
								// A right press starts a measurement from this atom's own name and
								// tells the document which star is under the mouse.
								if(Input.GetMouseButton(1) && (parent.rightButtonReleased))
								{
									parent.rightButtonReleased = false;
											
									parent.distanceFrom = name;
									parent.distanceTo = string.Empty;
									if(currentClassFromLabelCloud != string.Empty)
									{
										Helper.ExecuteScriptWithVariable("onLabelCloudAtomRightClick", parent._currentDocument, "starIDFromLabelCloud", currentClassFromLabelCloud);
									}
								}
								// Re-arms right-click handling once the button comes up.
								if(!Input.GetMouseButton(1))
								{
									parent.rightButtonReleased = true;
								}
							}
	
							// Publishes the result of this pass for scripts.
							parent.onLabel = 1;
							parent.indexOfLabelCloudAtomUnderMouse = parent.newIndex;
							
						}
						else
						{
							parent.labelCloudAtomState = "exitState";
						}
					}
			}
			
			/// <summary>
			/// Screen rectangle of this atom's label, from the same call used for mouse hit tests.
			/// </summary>
			public Rect GetRectFromLabel(Camera.Camera explorerCamera)
			{
				Rect rec = label.getScreenRect(explorerCamera, true);
				return rec;
			}
			
			/// <summary>
			/// Values 0 to 9 follow the same order as filter codes 0 to 9 in
			/// SuitableLabelCloudAtomForFilters.
			/// </summary>
			private enum SearchSelection
		    {
				ShowAllStars = 0,
			    TransitingPlanets,
			    GasGiants,
			    HotJupiters,
			    Terrestrial,
			    PlanetsBeyond1000LY,
	            SuperEarths,
				KeplerDiscoveries,
				StarsWithMultiplePlanets,
				StarsVisibleToTheNakedEye
		    }
		}
	}
}
