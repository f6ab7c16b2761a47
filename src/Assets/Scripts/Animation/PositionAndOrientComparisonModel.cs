/*
 * Places a comparison model next to whatever the main camera is looking at, while the camera is
 * transitioning. Parse registers the model with ComparisonManager. The chosen target, offset,
 * rotation and flags are static, so every instance shares them and they persist from one
 * transition to the next. Update calls Attach on each transitioning frame and resets the flags
 * once the transition ends, so the next transition starts fresh.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
	public class PositionAndOrientComparisonModel : AnimationSource
	{
        /// <summary>
        /// Static, so it is shared by all instances, and each constructor resets it to zero.
        /// </summary>
        [ExposedMember] public static Vector3d position = Vector3d.zero; 

		public PositionAndOrientComparisonModel(SystemObject parentBody) : base(parentBody)
		{
            position = Vector3d.zero;
        }

		// A comparison model (a car, a person...) from the scene definition, registered with ComparisonManager by its object's id.
		public static PositionAndOrientComparisonModel Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			// The parent must not be null, since its id is read to register it.
			PositionAndOrientComparisonModel source = new PositionAndOrientComparisonModel(parentSystemObject);
			source.Parse(rootElem);
			ComparisonManager.Get().AddComparisonObject(parentSystemObject.id, parentSystemObject);
			return source;
		}


        /// <summary>
        /// Set on the first Attach of a transition, so the target is chosen only once per
        /// transition.
        /// </summary>
        private static bool attachHasBeenInitialized = false;
        [ExposedMember]public static SystemObject targetObject = null;
        private static bool targetObjectIsDifferent = false;

        private static Vector3 offset = Vector3.zero;
        private static Quaternion rotation = Quaternion.identity;
 
		public override void Update()
        {
            if (parent == null)
                throw new System.ApplicationException("Animation source lost parent!");


            //Stop Flickering Issue
            if (Application.Get().mainCamera.isTransitioning)
            {
                Attach();
            }
            else
            {
                attachHasBeenInitialized = false;
                targetObjectIsDifferent = false;
            }

        }



		public void Attach()
		{
            Camera.Camera camera = Application.Get().mainCamera;
			Transform t = camera.transform;

            if (!attachHasBeenInitialized)
            {
                attachHasBeenInitialized = true;
                if (camera.lookTarget != null)
                {
                    // When the camera looks at the model itself, the model's current parent stays
                    // the target. Otherwise the camera's look target becomes the target and the
                    // model is reparented under it. In both cases the flag records whether the
                    // target differs from the previous one.
                    if ((object)camera.lookTarget == (object)parent)
                    {
                        targetObjectIsDifferent = (object)parent.parent != (object)targetObject;
                        targetObject = parent.parent;

                        parent.parent = targetObject;
                    }
                    else
                    {
                        targetObjectIsDifferent = (object)camera.lookTarget != (object)targetObject;
                        targetObject = camera.lookTarget;

                        parent.parent = targetObject;
                    }
                }

                // A target that is not comparable clears the comparison and ends this call. Later
                // frames of the same transition skip this check.
                if (targetObject != null && !targetObject.isComparable)
                {
                    ComparisonManager.Get().ClearCompareObject();
                    return;
                }
            }


            if (targetObject != null)
            {
                // Offset and facing are taken from the camera only when the target changed, so the
                // earlier placement is kept for the same target. The model sits to the camera's
                // right and slightly toward it, turned 180° about Y from the camera's rotation.
                if (targetObjectIsDifferent)
                {
                    offset = (t.right - t.forward * 0.5f).normalized;
                    rotation = t.rotation * Quaternion.Euler(0f, 180f, 0f);
                }

                parent.transform.localRotation = rotation;
                // Distance is the model's radius plus 1.1 times the target's, so radii 1 and 10
                // give 12.
                parent.localPosition = (Vector3d)offset * (parent.objectRadius + targetObject.objectRadius * 1.1f);
            }       
		}

		public override void LateUpdate()
        {

        }
    }
}
