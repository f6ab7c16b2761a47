/*
 * Keeps a free-flying, free-looking camera attached to one target and inheriting its rotation, so
 * the camera turns with the object as well as moving with it. Both controllers use the target as
 * their frame parent. Each update advances the look controller, moves the fly controller along the
 * look axes, and then re-levels the view so that up points away from the target's centre.
 */
using System;
using UnityEngine;
using Explorer.Objects;

namespace Explorer.Camera
{
    /// <summary>
    /// Free fly and free look camera state that has a rotating reference frame.
    /// </summary>
    [System.Serializable]
    public class FlyOverCamera : CameraState
    {
        public FreeFlyController freeFly;
        public FreeLookController freeLook;
        private WeakSystemObject _target;

        private SystemObject target
        {
            set {
                _target = (WeakSystemObject)value;
            }

            get {
                return (SystemObject)_target;
            }
        }

        public FlyOverCamera(Camera parent, SystemObject target) :
            base(parent)
        {
            freeFly = new FreeFlyController(target, parent.position);
            freeLook = new FreeLookController(parent.transform.rotation, false);
            this.target = target;
            freeLook.SetFrameParent(this.target);
            freeFly.SetFrameParent(this.target);
        }

        public FlyOverCamera(Camera parent, SystemObject target, Vector3d worldPosition, Quaternion worldOrientation) :
            base(parent)
        {
            freeFly = new FreeFlyController(target, worldPosition);
            freeLook = new FreeLookController(worldOrientation, false);
            this.target = target;
            freeLook.SetFrameParent(this.target);
            freeFly.SetFrameParent(this.target);
        }

        public override Vector3d GetPosition()
        {
            return freeFly.GetPosition();
        }

        public override Quaternion GetOrientation()
        {
            return freeLook.GetOrientation();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                if (freeFly != null)
                    freeFly.Dispose();
                if (freeLook != null)
                    freeLook.Dispose();
                target = null;
            }
            base.Dispose(disposing);
        }

        public override void TryUpdate(bool ignoreUser)
        {
            freeLook.SetFrameParent(target);
            freeLook.Update(parent, ignoreUser);
            Transform freeLookTargetTransform = freeLook.GetTargetTransform();
            freeFly.SetFrameParent(target);
            // With inherited rotation the stored relative position is kept in the target's local
            // axes, so the camera is carried around as the target spins.
            freeFly.SetInheritRotation(true);
            freeFly.Update(parent, parent.distanceToClosestObjectSurface, freeLookTargetTransform.forward, freeLookTargetTransform.right, freeLookTargetTransform.up, ignoreUser);
            // After moving, the new up vector is the unit vector from the target's centre to the
            // camera. InverseTransformDirection turns it into the target's local axes, and LookAt
            // gets it together with the unchanged forward vector.
            Vector3 surfaceUp = (Vector3)(GetPosition() - target.worldPosition).normalized;
            Vector3 newForward = freeLookTargetTransform.forward;
            Vector3 newLocalUp = target.transform.InverseTransformDirection(surfaceUp);
            freeLookTargetTransform.LookAt(newForward, newLocalUp);
        }

        /// <summary>
        /// Rolls both controllers back, then replays an update without user input from the restored
        /// state.
        /// </summary>
        public override void Restore()
        {
            freeFly.Restore();
            freeLook.Restore();
            TryUpdate(true);
        }

        /// <summary>
        /// Uses the same frame setup as TryUpdate, but the look controller only settles and the fly
        /// controller only coasts.
        /// </summary>
        public override void UpdateDuringTransitionFrom()
        {
            freeLook.SetFrameParent(target);
            freeLook.SettleDuringTransition(parent);
            freeFly.SetFrameParent(target);
            freeFly.SetInheritRotation(true);
            freeFly.UpdateDuringTransition(parent);
        }

        public override void UpdateDuringTransitionTo()
        {
            freeLook.SetFrameParent(target);
            freeLook.SettleDuringTransition(parent);
            freeFly.SetFrameParent(target);
            freeFly.SetInheritRotation(true);
            freeFly.UpdateDuringTransition(parent);
        }
    }
}
