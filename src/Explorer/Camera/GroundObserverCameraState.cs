/*
 * Fixes a camera at a latitude, longitude and altitude on a target's reference ellipsoid and lets
 * a pitch/yaw controller look around from there, with its upper pitch limit set to zero. Each
 * update recomputes the surface point from the current target pose, builds a local frame whose up
 * is the radial direction, and offsets the target's world position by the surface vector. A lost
 * target makes the camera fall back to free fly.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{
    /// <summary>
    /// Free look ground observer camera view state.
    /// </summary>
    [System.Serializable]
    public class GroundObserverCamera : CameraState, IHasCameraLookTarget
    {
		[ExposedMember]
        public PitchYawLookController pitchYawLook;
		[ExposedMember]
        public ZoomController zoomController;
        private WeakSystemObject _target;
        private double _latitude;
        private double _longitude;
        private Vector3d _targetLocalPosition = Vector3d.zero;
        /// <summary>
        /// This value is passed to CentricLatLonAltToCentricVector with the latitude and longitude
        /// on every TryUpdate, so a new value takes effect on the next update.
        /// </summary>
        private double _altitude = 2.0;
        private Vector3d oldTargetLocalPosition;
        private Vector3d oldPosition;
        private Vector3d position = Vector3d.zero;
        private Quaternion transformOrientation = Quaternion.identity;

        [ExposedMember]
        public SystemObject target
        {
            get { return (SystemObject)_target; }
        }

        [ExposedMember]
        public double targetOrbitRadius
        {
            // flyToRadius overrides objectRadius unless it is zero.
            get { return target.flyToRadius == 0 ? target.objectRadius : target.flyToRadius; }
        }

        [ExposedMember]
        public double realDistanceFromTarget
        {
            get
            {
                return zoomController.zoomLevel * targetOrbitRadius;
            }
        }

        public GroundObserverCamera(Camera parent, SystemObject target, bool inheritRotation, double lat, double lon) :
            base(parent)
        {
            _target = (WeakSystemObject)target;
            _latitude = lat;
            _longitude = lon;
            if (this.target == null)
                throw new System.ApplicationException("Error: Cannot create a ground observer camera with a null target!");
            BaseSpheroidBody sb = this.target.GetSpheroidBody();
            // The ellipsoid gives a body-centred vector, which is converted to world axes and kept
            // as an offset from the target's centre.
            _targetLocalPosition = sb.CentricVectorToWorldVector(sb.referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d(_latitude, _longitude, _altitude)));
            position = this.target.worldPosition + _targetLocalPosition;
            // right is the outward radial direction, up is perpendicular to both the body's up
            // axis and the radial direction, and forward completes the set. Passing right as the
            // LookRotation up vector makes the camera's up point away from the body's centre.
            Vector3d right = _targetLocalPosition.normalized;
            Vector3d up = Vector3d.Cross((Vector3d)this.target.transform.up, right);
            Vector3d forward = Vector3d.Cross(up, right);
            transformOrientation = Quaternion.LookRotation((Vector3)forward, (Vector3)right);
            // As in the orbiter, the initial look is stored relative to the local frame, so
            // transformOrientation times it faces the target's centre from the camera's current
            // position.
            pitchYawLook = new PitchYawLookController(Quaternion.Inverse(transformOrientation) * Quaternion.LookRotation((Vector3)(target.worldPosition - parent.position)), true, true);
            pitchYawLook.upperPitchLimit = 0f;
            // The zoom starts at the surface vector's length divided by the orbit radius, bounded
            // by 1.05 and the maximum camera distance.
            zoomController = new ZoomController((float)(_targetLocalPosition.magnitude / targetOrbitRadius));
            zoomController.minZoomLevel = 1.05f;
            zoomController.maxZoomLevel = (float)(Camera.maxDistance / targetOrbitRadius);
        }

        public override Vector3d GetPosition()
        {
            return position;
        }

        [ExposedMember]
        public double altitude
        {
            get { return _altitude; }
            set { _altitude = value; }
        }

        public override Quaternion GetOrientation()
        {
            return transformOrientation * pitchYawLook.GetOrientation();
        }

        public override void TryUpdate(bool ignoreUser)
        {
            if (target == null)
            {
                Console.Get().Write("Warning: Ground camera lost target!");
                parent.SetFreeFly();
            }
            else
            {
                // Snapshot for Restore, taken before the controllers and the surface point are
                // recomputed.
                oldTargetLocalPosition = _targetLocalPosition;
                oldPosition = position;
                pitchYawLook.Update(parent, ignoreUser);
                pitchYawLook.SetFrameParent(null);
                zoomController.Update(parent, ignoreUser);
                // Recomputing from latitude, longitude and altitude every frame keeps the camera
                // on the same spot as the body moves and rotates.
                BaseSpheroidBody sb = target.GetSpheroidBody();
                _targetLocalPosition = sb.CentricVectorToWorldVector(sb.referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d(_latitude, _longitude, _altitude)));
                Vector3d right = _targetLocalPosition.normalized;
                Vector3d up = Vector3d.Cross((Vector3d)target.transform.up, right);
                Vector3d forward = Vector3d.Cross(up, right);
                transformOrientation = Quaternion.LookRotation((Vector3)forward, (Vector3)right);
                position = target.worldPosition + _targetLocalPosition;
            }
        }

        public override void Restore()
        {
            position = oldPosition;
            _targetLocalPosition = oldTargetLocalPosition;
            zoomController.Restore();
            pitchYawLook.Restore();
            TryUpdate(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                if (pitchYawLook != null)
                    pitchYawLook.Dispose();
                zoomController = null;
                _target = null;
            }
            base.Dispose(disposing);
        }
    }
}
