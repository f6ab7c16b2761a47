/*
 * Places a camera on a sphere around a target. A pitch/yaw controller gives the viewing direction
 * relative to a correction frame built from the target's velocity and its offset from its own
 * parent, and a zoom level times the target's radius gives the distance. Each update advances both
 * controllers and puts the camera on the side of the target opposite its viewing direction,
 * optionally shifted by a right-drag offset. A lost target makes the camera fall back to free fly.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{
    /// <summary>
    /// Free look camera state that orbits around its target.
    /// </summary>
    [System.Serializable]
    public class FreeOrbiterCamera : CameraState, IHasCameraLookTarget
    {
        [ExposedMember]
        public PitchYawLookController pitchYawLook;
		[ExposedMember]
        public ZoomController zoomController;
        private WeakSystemObject _target;
        /// <summary>
        /// Right-drag state: the start and previous mouse positions, the accumulated offset, and
        /// the offset when the drag began.
        /// </summary>
        public Vector3 rightClickDragStart = Vector3.zero;
        public Vector3 rightClickDragPrev = Vector3.zero;
        public Vector3 rightClickDragOffset = Vector3.zero;
        public Vector3 tempOffset = Vector3.zero;
        public bool rightClickDragStarted = false;

        [ExposedMember]
        public SystemObject target
        {
            get { return (SystemObject)_target; }
        }

        [ExposedMember]
        public double targetOrbitRadius
        {
            get
            {
                if (target == null)
                    return 0;
                // flyToRadius overrides objectRadius unless it is zero.
                return (target.flyToRadius == 0 ? target.objectRadius : target.flyToRadius);
            }
        }

        [ExposedMember]
        public double realDistanceFromTarget
        {
            get
            {
                // For example, zoom level 3 on a radius of 6000 puts the camera 18000 units from
                // the target's centre.
                return zoomController.zoomLevel * targetOrbitRadius;
            }
        }

        [ExposedMember]
        public Quaternion correctionRotation
        {
            get
            {
                if (target == null)
                    return Quaternion.identity;
                // Forward follows the target's local velocity and up points from the target's
                // parent to the target, so the orbit frame moves with the target along its path.
                return Quaternion.LookRotation((Vector3)target.localVelocity, (Vector3)(target.worldPosition - target.parent.worldPosition));
            }
        }

        private Vector3d oldPosition;
        private Vector3d position = Vector3d.zero;

        public FreeOrbiterCamera(Camera parent, SystemObject target, bool inheritRotation, Vector3d localPosition) :
            base(parent)
        {
            _target = (WeakSystemObject)target;
            if (this.target == null)
                throw new System.ApplicationException("Error: Orbiter camera can not be created with an invalid target");
            // The starting look is stored relative to the correction frame, so correctionRotation
            // times it, as GetOrientation returns, faces the target from the camera's current
            // position.
            pitchYawLook = new PitchYawLookController(Quaternion.Inverse(correctionRotation) * Quaternion.LookRotation((Vector3)(target.worldPosition - parent.position)), true, false);
            // The initial zoom keeps the given distance: a local position of length 12000 on a
            // radius of 6000 starts at zoom 2. The minimum of 1.05 keeps the camera just outside
            // the radius.
            zoomController = new ZoomController((float)(localPosition.magnitude / targetOrbitRadius));
            zoomController.minZoomLevel = 1.05f;
            zoomController.maxZoomLevel = (float)(Camera.maxDistance / targetOrbitRadius);
        }

        public override Vector3d GetPosition()
        {
            return position;
        }

        public override Quaternion GetOrientation()
        {
            return correctionRotation * pitchYawLook.GetOrientation();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                pitchYawLook.Dispose();
                zoomController = null;
                _target = null;
            }
            base.Dispose(disposing);
        }

        public override void TryUpdate(bool ignoreUser)
        {
            if (target == null)
            {
                Console.Get().Write("Warning: Orbiter camera lost target", false);
                parent.SetFreeFly();
            }
            else
            {
                // Saved for Restore, which then replays an update without user input.
                oldPosition = position;
                pitchYawLook.Update(parent, ignoreUser);
                pitchYawLook.SetFrameParent(null);
                zoomController.Update(parent, ignoreUser);
                UpdatePosition();
            }
        }

        public override void Restore()
        {
            position = oldPosition;
            zoomController.Restore();
            pitchYawLook.Restore();
            TryUpdate(true);
        }

        private void UpdatePosition()
        {
            float divisor = 300f;
            Quaternion rotation = correctionRotation * pitchYawLook.GetOrientation();

            // A fresh right-button press keeps the current offset as the base and records the
            // mouse position as both start and previous.
            if (Input.GetMouseButton(1) && !rightClickDragStarted)
            {
                rightClickDragStarted = true;
                tempOffset = rightClickDragOffset;

                rightClickDragStart.x = Input.mousePosition.x;
                rightClickDragStart.y = Input.mousePosition.y;
                rightClickDragStart.z = Input.mousePosition.z;

                rightClickDragPrev.x = Input.mousePosition.x;
                rightClickDragPrev.y = Input.mousePosition.y;
                rightClickDragPrev.z = Input.mousePosition.z;
            }

            // The middle button clears the offset and ends the drag.
            if (Input.GetMouseButton(2))
            {
                rightClickDragOffset.x = 0f;
                rightClickDragOffset.y = 0f;
                rightClickDragOffset.z = 0f;

                rightClickDragStarted = false;
            }

            if (Input.GetMouseButton(1))
            {
                // The offset is the base plus the drag from start to the previous frame's mouse
                // position, divided by 300 pixels per unit: start x 500 and previous x 560 give
                // -0.2. The previous position is updated afterwards, so this frame's movement
                // takes effect on the next frame.
                rightClickDragOffset.x = tempOffset.x + (rightClickDragStart.x - rightClickDragPrev.x) / divisor;
                rightClickDragOffset.y = tempOffset.y + (rightClickDragStart.y - rightClickDragPrev.y) / divisor;
                rightClickDragOffset.z = tempOffset.z + (rightClickDragStart.z - rightClickDragPrev.z) / divisor;

                rightClickDragPrev.x = Input.mousePosition.x;
                rightClickDragPrev.y = Input.mousePosition.y;
                rightClickDragPrev.z = Input.mousePosition.z;
            }
            else
            {
                rightClickDragStarted = false;
            }

            // The offset bends the forward vector, and the result is not renormalized, so the
            // offset also changes the distance.
            Vector3d orientationVector = (Vector3d)(rotation * (Vector3.forward - rightClickDragOffset));

            double distance = realDistanceFromTarget;
            Vector3d targetWorldPosition = target.worldPosition;
            Vector3d desiredPosition = -orientationVector * distance;
            position = targetWorldPosition + desiredPosition;
        }
    }
}
