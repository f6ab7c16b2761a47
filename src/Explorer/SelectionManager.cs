/*
 * Tracks the selected and hovered SystemObject as a singleton and turns them into DocumentManager
 * events. Input code calls SetHoverSelection during a frame. Update then fires mouse-over, enter
 * and exit events, handles background clicks and clears the hover, so the hover must be set again
 * each frame. Select changes the selection and reports double clicks from its timing state.
 */
using Explorer.Objects;
using UnityEngine;
using EcmaScript;

namespace Explorer
{
	public class SelectionManager
	{
		private static SelectionManager instance = null;

		private WeakSystemObject _selection;
		private WeakSystemObject _hoverSelection;
		/// <summary>
		/// Hover seen by the previous Update, compared against the current hover to fire enter and
		/// exit events.
		/// </summary>
		private WeakSystemObject _lastHoverSelection;
		
		private WeakSystemObject lastSelectedBody;
		private float lastSelectedTime;
		private int lastSelectedFrame;

		private SelectionManager()
		{
		}
		
		public static SelectionManager Get()
		{
			if (instance == null)
			{
				instance = new SelectionManager();
			}
			
			return instance;
		}
		
		private SystemObject selection
		{
			get
			{
				return _selection;
			}
			set
			{
				_selection = value;
			}
		}

		public SystemObject hoverSelection
		{
			get
			{
				return _hoverSelection;
			}
		}
		
		[ExposedMember]
		public SystemObject selected
		{
			get { return selection; }
		}
		
		public void Update() {
			if (hoverSelection != null)
			{ DocumentManager.Get().OnObjectMouseOver(hoverSelection); }
			if (hoverSelection != (SystemObject) _lastHoverSelection)
			{
				if ((SystemObject) _lastHoverSelection != null)
				{ DocumentManager.Get().OnObjectMouseExit(_lastHoverSelection); }
				if (hoverSelection != null)
				{ DocumentManager.Get().OnObjectMouseEnter(hoverSelection); }
			}
			_lastHoverSelection = hoverSelection;
			bool isGuiUnused = GUIUtility.hotControl == 0;
			// Background clicks count only when no GUI control is active, no object is hovered and
			// the interface reports no hover.
			if (isGuiUnused && hoverSelection == null && !InterfaceManager.Get().hasHover) { //Deselect on clicking on background
				if (InputManager.Get().mouseButtonDown[0])
				{ DocumentManager.Get().OnBackgroundLeftClicked(); }
				// Counts as a click without drag only when the mouse is exactly where it was when
				// the button went down.
				if (InputManager.Get().mouseButtonUp[0] &&
				    InputManager.Get().mousePosition3 == InputManager.Get().
				                    positionAtLastMouseButtonDown[0])
				{ DocumentManager.Get().OnBackgroundLeftClickedNotDragged(); }
				if (InputManager.Get().mouseButtonDown[1])
				{ DocumentManager.Get().OnBackgroundRightClicked(); }
				if (InputManager.Get().mouseButtonUp[1] &&
				    InputManager.Get().mousePosition3 == InputManager.Get().
				                    positionAtLastMouseButtonDown[1])
				{ DocumentManager.Get().OnBackgroundRightClickedNotDragged(); }
	 		}
			
			// Cleared so the hover does not carry into the next frame unless SetHoverSelection
			// runs again.
			_hoverSelection = null;
			
			if ((selection != null) && (selection.isSuppressedInMainCamera)) {
				selection = null;
			}
		}
		
		[ExposedFunction]
		public bool Select(SystemObject systemObject)
		{
			if (systemObject == null)
			{
				selection = null;
				return false;
			}
			
			bool shouldSelect = true;
			bool isDoubleClick = false;

			// Only the first Select in a frame takes effect; later calls in the same frame return
			// false and change nothing.
			bool isFrameSelectRepeated = 
				(lastSelectedFrame == Time.frameCount);
			if (isFrameSelectRepeated)
			{
				shouldSelect = false;
			}
			
			if (shouldSelect)
			{
				selection = systemObject;
				ToolsManager.Get().ActOnObjectSelection();
				bool isSameBodyAsPrevious =
					(systemObject == (SystemObject) lastSelectedBody);
				bool isTimeBetweenCloseEnough =
					Time.realtimeSinceStartup - lastSelectedTime <= 0.5f;
				bool isAnotherFrame =
					(Time.frameCount != lastSelectedFrame);
				
				// A double click needs the same object, a later frame, and no more than 0.5
				// seconds of real time. For example, selecting at 10.0s and again at 10.3s
				// qualifies.
				if (isSameBodyAsPrevious &&
					isTimeBetweenCloseEnough &&
					isAnotherFrame)
				{isDoubleClick = true;}
					
				lastSelectedBody = systemObject;
				lastSelectedTime = Time.realtimeSinceStartup;
				lastSelectedFrame = Time.frameCount;
			}
			
			return isDoubleClick;
		}
		
		public void SetHoverSelection(SystemObject systemObject) {
			_hoverSelection = systemObject;
		}
	}
}
