/*
 * Manages comparison models that can be placed beside a scene object. Models are registered by id
 * in a library. AttachCompareObject looks one up, detaches any previous model and makes the chosen
 * one a child of the target; ClearCompareObject hides and detaches it. The Eoe functions form a
 * separate path that uses objects fetched from Application by id, not from the library: they
 * parent a compare object under the "<activeId>_compare" object, remember its id, and on clearing
 * hand it back to the object with id "earth".
 */
using UnityEngine;
using System.Collections.Generic;
using EcmaScript;
using Explorer.Animation;
using Explorer.Objects;

namespace Explorer
{
	public class ComparisonManager {

		ComparisonManager()
		{
			systemComparisonObjectLibrary = new Dictionary<string, SystemObject>();
		}
		
		static ComparisonManager instance = null;
		public static ComparisonManager Get()
		{
			if(instance == null)
				instance = new ComparisonManager();
			
			return instance;
		}

		private Dictionary<string, SystemObject> systemComparisonObjectLibrary;

		/// <summary>
		/// Stored as a weak wrapper. The ReferenceEquals checks below test whether the wrapper
		/// itself is unset, while isCompareObjectAttached tests the SystemObject it converts to.
		/// </summary>
		WeakSystemObject _activeCompareObject;
		[ExposedMember]
		public bool isCompareObjectAttached {
			get {
				return activeCompareObject != null;
			}
		}
		
		[ExposedMember]
		public SystemObject activeCompareObject {
			get { return _activeCompareObject; }
		}
		
		public void AddComparisonObject(string id, SystemObject systemObject)
		{
			if (systemObject != null) {
				systemComparisonObjectLibrary[id] = systemObject;
			}
		}
		
		public void RemoveComparisonObject(string id)
		{
			if (systemComparisonObjectLibrary.ContainsKey(id)) {
				systemComparisonObjectLibrary.Remove(id);
			}
		}
		
		[ExposedFunction]
		public SystemObject GetComparisonObjectById(string id)
		{
			if (systemComparisonObjectLibrary.ContainsKey(id)) {
				return systemComparisonObjectLibrary[id];
			}
			return null;							
		}
		
		public void AttachCompareObject(string compareObjectId, string targetObjectId) {
			SystemObject targetObject = Application.Get().GetObjectById(targetObjectId);
			AttachCompareObject(compareObjectId, targetObject);
		}

		[ExposedFunction]
		public void AttachCompareObject(string compareObjectId, SystemObject targetObject) {
			// The indexer throws KeyNotFoundException for an unregistered id, before any current
			// attachment is touched.
			SystemObject compareObject = systemComparisonObjectLibrary[compareObjectId];
			
			// Either clears the current model, which hides and detaches it, or, when none is set,
			// resets PositionAndOrientComparisonModel's target.
			if(!ReferenceEquals(_activeCompareObject, null))
				ClearCompareObject();
			else
				PositionAndOrientComparisonModel.targetObject = null;
			
			// If either object is null, the previous model has still been cleared, so nothing is
			// attached afterwards.
			if (compareObject != null && targetObject != null) {
				_activeCompareObject = compareObject;
				activeCompareObject.parent = targetObject;
			}
		}
		
		[ExposedFunction]
		public void ClearCompareObject() {
			if (!ReferenceEquals(_activeCompareObject, null)) {
				activeCompareObject.ForceHide();
				activeCompareObject.parent = null;
				_activeCompareObject = null;
			}
		}

		#region Earth Ocean Experiment specific functions

		string currentEoeCompareObjectId = string.Empty;

		public string GetCurrentEoeCompareObjectId() {
			return currentEoeCompareObjectId;
		}

		[ExposedFunction]
		public void EoeCompareObject(string compareObjectId, string activeObjectId) {
			// An empty compare id means clear the current pairing.
			if (compareObjectId == string.Empty) {
				// Clear
				EoeClearCompareObject();
			}
			else {
				// Set
				
				//Clear old one
				if(currentEoeCompareObjectId != compareObjectId)
					EoeClearCompareObject();

				// Save last compareObject
				currentEoeCompareObjectId = compareObjectId;


				// Get both objects
				SystemObject activeObject = Application.Get().GetObjectById(activeObjectId+"_compare");
				// The active object is found with a "_compare" suffix; e.g. activeObjectId "moon"
				// uses the object whose id is "moon_compare".
				SystemObject compareObject = Application.Get().GetObjectById(compareObjectId);

				// Set the compare object as a child of current object
				if (activeObject != null && compareObject != null) {

					compareObject.parent = activeObject;

					// Both animations are set to inherit the parent's orientation, and the
					// orientation animation also follows a parent whose orientation changes over
					// time.
					ConstantPosition posAnim = compareObject.positionAnimationSource as ConstantPosition;
					ConstantOrientation oriAnim = compareObject.orientationAnimationSource as ConstantOrientation;
					posAnim.inheritOrientation = true;
					oriAnim.inheritOrientation = true;
					oriAnim.assumeParentOrientationIsConstant = false;
				}
				else {
					Console.Get().Write("One of the objects came out null");
				}
			}
		}

		[ExposedFunction]
		public void EoeUpdateCompareObject(string activeObjectId)
		{
			// Re-applies the remembered compare object under a new active object; the id does not
			// change, so EoeCompareObject skips the clear step.
			if (currentEoeCompareObjectId != string.Empty) {
				EoeCompareObject(currentEoeCompareObjectId, activeObjectId);
			}
		}

		[ExposedFunction]
		public void EoeClearCompareObject() {
			if (currentEoeCompareObjectId != string.Empty) {
				SystemObject compareObject = Application.Get().GetObjectById(currentEoeCompareObjectId);
				if (compareObject != null)
					compareObject.parent = Application.Get().GetObjectById("earth"); 
				// The id is reset even when the object is not found, so a second clear does
				// nothing.
				currentEoeCompareObjectId = string.Empty;
			}
		}
		#endregion
		
	}
}
