/*
 * Drives a free-moving camera whose position comes from a FreeFlyController and whose orientation
 * comes from a look controller chosen at construction: a FreeLookController when there is no look
 * target, or a FreeRollController that is re-aimed at the look target each frame. Each normal
 * update first advances the look controller, then feeds its target transform's forward, right and
 * up axes to the fly controller, and finally turns the view toward the look target from the new
 * position. Restore rolls the controllers back and re-runs the update with user input ignored.
 * Encode writes the pose and target ids as a comma-separated string, and Decode builds a new
 * instance from one.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{
    /// <summary>
    /// Free fly and free look camera state.
    /// </summary>
    public class FlyLookCamera : CameraState
    {
		[ExposedMember]
        public FreeFlyController freeFly;
		[ExposedMember]
        public FreeLookController freeLook;
		[ExposedMember]
        public FreeRollController freeRoll;
		[ExposedMember]
        public ZoomController zoomController;
        /// <summary>
        /// Holds whichever of freeLook or freeRoll the constructor created, so GetOrientation and
        /// the update paths work the same way for both.
        /// </summary>
        private IMouseLookController mouseLook;
		/// <summary>
		/// All three targets are stored as WeakSystemObject and converted to and from SystemObject
		/// by the properties below on every read and write.
		/// </summary>
		private WeakSystemObject _followTarget;
		private WeakSystemObject _lookTarget;
		private WeakSystemObject _lookTargetDuringTransition;

        private SystemObject followTarget {
			get {
				return (SystemObject)_followTarget;
			}
			set {
					_followTarget = (WeakSystemObject)value;
			}
		}
        private SystemObject lookTarget {
			get {
				return (SystemObject)_lookTarget;
			}
			set {
					_lookTarget = (WeakSystemObject)value;
			}
		}
        private SystemObject lookTargetDuringTransition {
			get {
				return (SystemObject)_lookTargetDuringTransition;
			}
			set {
					_lookTargetDuringTransition = (WeakSystemObject)value;
			}
		}

        public FlyLookCamera(Camera parent, SystemObject followTarget, SystemObject lookTarget) :
            base(parent)
        {
            freeFly = new FreeFlyController((this.followTarget == null) ? this.parent.frameDragObject : this.followTarget, parent.position);
            // A look target selects the roll controller, because TryUpdate re-aims its target
            // transform at the look target and then calls its PostPositioningUpdate; without a
            // look target, plain free look drives the view.
            if (lookTarget == null)
            {
                this.freeLook = new FreeLookController(parent.transform.rotation, false);
                this.mouseLook = freeLook;
            }
            else
            {
                this.freeRoll = new FreeRollController(parent.transform.rotation, false);
                this.mouseLook = freeRoll;
            }
            this.followTarget = followTarget;
            this.lookTarget = lookTarget;
        }

        /// <summary>
        /// Same as the first constructor, but it also stores a target the view turns toward while a
        /// transition runs; the first TryUpdate clears it.
        /// </summary>
        public FlyLookCamera(Camera parent, SystemObject followTarget, SystemObject lookTarget, SystemObject lookTargetDuringTransition) :
            base(parent)
        {
            freeFly = new FreeFlyController((this.followTarget == null) ? this.parent.frameDragObject : this.followTarget, parent.position);
            if (lookTarget == null)
            {
                this.freeLook = new FreeLookController(parent.transform.rotation, false);
                this.mouseLook = freeLook;
            }
            else
            {
                this.freeRoll = new FreeRollController(parent.transform.rotation, false);
                this.mouseLook = freeRoll;
            }
            this.followTarget = followTarget;
            this.lookTarget = lookTarget;
            this.lookTargetDuringTransition = lookTargetDuringTransition;
        }

        /// <summary>
        /// Starts from an explicit position and orientation instead of the camera's current ones;
        /// Decode uses this overload.
        /// </summary>
        public FlyLookCamera(Camera parent, SystemObject followTarget, SystemObject lookTarget, Vector3d position, Quaternion orientation) :
            base(parent)
        {
            freeFly = new FreeFlyController((this.followTarget == null) ? this.parent.frameDragObject : this.followTarget, position);
            if (lookTarget == null)
            {
                this.freeLook = new FreeLookController(orientation, false);
                this.mouseLook = freeLook;
            }
            else
            {
                this.freeRoll = new FreeRollController(orientation, false);
                this.mouseLook = freeRoll;
            }
            this.followTarget = followTarget;
            this.lookTarget = lookTarget;
        }

        public FlyLookCamera(Camera parent, SystemObject followTarget, SystemObject lookTarget, Vector3d position, Quaternion orientation, SystemObject lookTargetDuringTransition) :
            base(parent)
        {
            freeFly = new FreeFlyController((this.followTarget == null) ? this.parent.frameDragObject : this.followTarget, position);
            if (lookTarget == null)
            {
                this.freeLook = new FreeLookController(orientation, false);
                this.mouseLook = freeLook;
            }
            else
            {
                this.freeRoll = new FreeRollController(orientation, false);
                this.mouseLook = freeRoll;
            }
            this.followTarget = followTarget;
            this.lookTarget = lookTarget;
            this.lookTargetDuringTransition = lookTargetDuringTransition;
        }

        public override Vector3d GetPosition()
        {
            return freeFly.GetPosition();
        }

        public override Quaternion GetOrientation()
        {
            return mouseLook.GetOrientation();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                if (freeLook != null)
                    freeLook.Dispose();
                if (freeRoll != null)
                    freeRoll.Dispose();
                if (freeFly != null)
                    freeFly.Dispose();
                followTarget = null;
                lookTarget = null;
                lookTargetDuringTransition = null;
            }
            base.Dispose(disposing);
        }

        public override void TryUpdate(bool ignoreUser)
        {
            // The transition look target is honoured only until the first regular update, because
            // UpdateLookAtDuringTransition does nothing once it is null.
            lookTargetDuringTransition = null;

            if (lookTarget == null && freeLook != null)
                freeLook.SetFrameParent(null);

            if (!ignoreUser)
            {
                // The look controller must update first, because its target transform supplies the
                // axes along which the fly controller moves this frame.
                mouseLook.Update(parent, ignoreUser);
                Transform mouseLookTargetTransform = mouseLook.GetTargetTransform();
                // Movement is relative to the follow target if there is one, otherwise to the
                // camera's frameDragObject. Inherited rotation is switched off, so the stored
                // relative position is an offset along world axes.
                freeFly.SetFrameParent((followTarget == null) ? parent.frameDragObject : followTarget);
                freeFly.SetInheritRotation(false);
                freeFly.Update(parent, parent.distanceToClosestObjectSurface, mouseLookTargetTransform.forward, mouseLookTargetTransform.right, mouseLookTargetTransform.up, ignoreUser);
                // Aiming happens after the position update, so the camera-to-target direction is
                // measured from where the camera is now; that normalized vector goes to LookAt
                // together with the current up vector.
                if (lookTarget != null)
                {
                    Vector3d targetPosition = lookTarget.worldPosition;
                    Vector3 direction = (Vector3)(targetPosition - GetPosition()).normalized;
                    mouseLookTargetTransform.LookAt(direction, mouseLookTargetTransform.up);
                    freeRoll.PostPositioningUpdate();
                }
            }
            else
            {
                // With user input ignored, the camera is pushed along the normalized constraint
                // escape vector by deltaTime times the failure count: deltaTime 0.02 and 3
                // failures move it 0.06 units. SetPosition also zeroes the fly controller's
                // velocity and clears its frame parent.
                freeFly.SetPosition(GetPosition() + parent.constraintEscapeVector.normalized * (double)Time.deltaTime * (double)parent.constraintFailures);
            }
        }

        public override void Restore()
        {
            if (lookTarget != null)
                freeRoll.Restore();
            freeFly.Restore();
            mouseLook.Restore();
            TryUpdate(true);
        }

        /// <summary>
        /// The from and to transition updates do the same work: aim at the transition look target
        /// if there is one, let the look controller settle, and let the fly controller coast on its
        /// decaying velocity.
        /// </summary>
        public override void UpdateDuringTransitionFrom()
        {
            UpdateLookAtDuringTransition();
            mouseLook.SettleDuringTransition(parent);
            freeFly.SetFrameParent((followTarget == null) ? parent.frameDragObject : followTarget);
            freeFly.SetInheritRotation(false);
            freeFly.UpdateDuringTransition(parent);
        }

        public override void UpdateDuringTransitionTo()
        {
            UpdateLookAtDuringTransition();
            mouseLook.SettleDuringTransition(parent);
            freeFly.SetFrameParent((followTarget == null) ? parent.frameDragObject : followTarget);
            freeFly.SetInheritRotation(false);
            freeFly.UpdateDuringTransition(parent);
        }

        private void UpdateLookAtDuringTransition()
        {
            if (lookTargetDuringTransition != null)
            {
                Transform mouseLookTargetTransform = mouseLook.GetTargetTransform();
                Vector3d targetPosition = lookTargetDuringTransition.worldPosition;
                // Unlike TryUpdate, the direction here starts from the parent camera's own
                // position, and the transform's current up vector is kept.
                Vector3 direction = (Vector3)(targetPosition - parent.position).normalized;
                Vector3 up = mouseLookTargetTransform.up;
                mouseLookTargetTransform.LookAt(direction, up);
            }
        }

		/// <summary>
		/// Produces "b,position,orientation,follow id,look id", with each field passed through
		/// BasicTypeEncoding and a missing target written as the text null.
		/// </summary>
		public override string Encode()
		{
			string encodedCameraState = string.Empty;
			string cameraType = "b";

			encodedCameraState += cameraType + ",";
			encodedCameraState += Common.BasicTypeEncoding.Encode(GetPosition()) + ",";
			encodedCameraState += Common.BasicTypeEncoding.Encode(GetOrientation()) + ",";
			encodedCameraState += Common.BasicTypeEncoding.Encode(followTarget == null ? "null" : followTarget.id) + ",";
			encodedCameraState += Common.BasicTypeEncoding.Encode(lookTarget == null ? "null" : lookTarget.id);

			Console.Log(GetOrientation());
			return encodedCameraState;
		}

		/// <summary>
		/// Reads fields from index 0, so the string it receives must already lack the leading type
		/// tag that Encode writes. Ids are resolved with GetObjectById, and the explicit-pose
		/// constructor builds the result.
		/// </summary>
		public static CameraState Decode(string str, Camera parent)
		{
			Console.Log(str);
			string[] coreDataInStringList = str.Split(',');

			Vector3d position = Common.BasicTypeEncoding.DecodeToVector3d(coreDataInStringList[0]);
			Quaternion orientation = Common.BasicTypeEncoding.DecodeToQuaternion(coreDataInStringList[1]);
			SystemObject followTarget = Application.Get().GetObjectById(Common.BasicTypeEncoding.DecodeToString(coreDataInStringList[2]));
			SystemObject lookTarget = Application.Get().GetObjectById(Common.BasicTypeEncoding.DecodeToString(coreDataInStringList[3]));

			return new FlyLookCamera(parent, followTarget, lookTarget, position, orientation);
		}
    }
}
