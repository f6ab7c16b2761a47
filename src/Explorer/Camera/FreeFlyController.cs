/*
 * Moves a camera point with a velocity model and stores its position relative to an optional frame
 * parent, either as a plain offset or, with inherited rotation, in the parent's local axes.
 * Changing the parent or the rotation mode converts the stored vector so the world position stays
 * the same. Each Update snapshots the state for Restore, builds a target velocity from keys,
 * scroll and a distance-scaled speed, blends toward it, and integrates the position over the
 * frame's delta time. During transitions the existing velocity only decays while the point coasts.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{
    /// <summary>
    /// Free fly camera controller (velocity model).
    /// </summary>
    public class FreeFlyController : IDisposable
    {
        [ExposedMember]
        public Vector3d relativePosition
        {
            get { return _relativePosition; }
        }

        [ExposedMember]
        public Vector3d velocity
        {
            get { return _velocity; }
        }

        [ExposedMember]
        public Vector3d acceleration
        {
            get { return _acceleration; }
        }

        [ExposedMember]
        public SystemObject frameParent
        {
            get { return (SystemObject)_frameParent; }
        }

        [ExposedMember]
        public bool inheritRotation
        {
            get { return _inheritRotation; }
        }

        /// <summary>
        /// When this is positive it replaces the distance-based base speed.
        /// </summary>
        public double manual_speed;

        private Vector3d _relativePosition;
        private Vector3d _velocity;
        private Vector3d _acceleration;
        private WeakSystemObject _frameParent;
        private bool _inheritRotation;
        /// <summary>
        /// These old values are captured at the start of each Update and written back by Restore.
        /// </summary>
        private Vector3d oldVelocity;
        private Vector3d oldAccel;
        private Vector3d oldPos;
        private Vector3d oldFramePos;
        private bool disposed;

        public FreeFlyController(SystemObject frameDragObject, Vector3d worldPosition)
        {
            SetPosition(worldPosition);
            SetFrameParent(frameDragObject);
        }

        /// <summary>
        /// Gets the position of the camera in world space.
        /// </summary>
        /// <returns>The position.</returns>
        [ExposedFunction]
        public Vector3d GetPosition()
        {
            // With inherited rotation, the relative position is rotated from the parent's local
            // axes into world axes before the parent's position is added. Without inherited
            // rotation it is already a world-axis offset. With no parent it is the world position
            // itself.
            if (frameParent != null)
            {
                if (_inheritRotation)
                    return frameParent.worldPosition + Vector3d.TransformAsDirection(frameParent.transform, _relativePosition);
                return frameParent.worldPosition + _relativePosition;
            }
            return _relativePosition;
        }

        /// <summary>
        /// Sets the position of the camera in world space.
        /// </summary>
        /// <param name="worldPosition">World position.</param>
        [ExposedFunction]
        public void SetPosition(Vector3d worldPosition)
        {
            // Clearing the frame parent makes the stored vector a plain world position. Velocity
            // is zeroed so the old motion does not carry on.
            _relativePosition = worldPosition;
            _velocity = Vector3d.zero;
            _frameParent = null;
            _inheritRotation = false;
        }

        /// <summary>
        /// Sets the relative position of the camera with a specified frame parent.
        /// </summary>
        /// <param name="frameDragObject">Frame parent object.</param>
        /// <param name="relativePosition">Relative position.</param>
        [ExposedFunction]
        public void SetRelativePosition(SystemObject frameDragObject, Vector3d relativePosition)
        {
            _relativePosition = relativePosition;
            _velocity = Vector3d.zero;
            _frameParent = (WeakSystemObject)frameDragObject;
            _inheritRotation = false;
        }

        /// <summary>
        /// Sets the frame parent object.
        /// </summary>
        /// <param name="newFrameParent">New frame parent.</param>
        public void SetFrameParent(SystemObject newFrameParent)
        {
            // Casting to object forces a reference comparison. The conversion must run before the
            // field changes, because it reads the world position through the old frame.
            if ((object)frameParent != (object)newFrameParent)
                TransformRelativePosition(newFrameParent, _inheritRotation);
            _frameParent = (WeakSystemObject)newFrameParent;
        }

        /// <summary>
        /// Sets whether this camera should be rotated by the reference frame object or not.
        /// </summary>
        /// <param name="newInheritRotation">Inherits rotation?</param>
        public void SetInheritRotation(bool newInheritRotation)
        {
            // The same ordering applies: convert while the old mode is still in effect, then store
            // the new mode.
            if (_inheritRotation != newInheritRotation)
                TransformRelativePosition((SystemObject)_frameParent, newInheritRotation);
            _inheritRotation = newInheritRotation;
        }

        /// <summary>
        /// This method is called when SetFrameParent or SetInheritRotation changes the frame of reference from that
        /// whose relative position is recorded in _relativePosition.
       /// </summary>
        /// <param name="newFrameParent">New frame parent</param>
        /// <param name="newInheritRotation">New inherits rotation</param>
        private void TransformRelativePosition(SystemObject newFrameParent, bool newInheritRotation)
        {
            // Rebases the current world position into the new frame. Without rotation, a camera at
            // world (10,0,0) and a new parent at (4,0,0) give a stored offset of (6,0,0). With
            // rotation, that difference is also turned into the parent's local axes.
            if (newFrameParent != null)
            {
                if (newInheritRotation)
                {
                    _relativePosition = Vector3d.InverseTransformAsDirection(newFrameParent.transform, GetPosition() - newFrameParent.worldPosition);
                    return;
                }
                _relativePosition = GetPosition() - newFrameParent.worldPosition;
                return;
            }
            _relativePosition = GetPosition();
        }

        /// <summary>
        /// Update the specified explorerCamera, closestDistanceToObject, forward, right, up and ignoreUser.
        /// </summary>
        /// <param name="explorerCamera">Camera.</param>
        /// <param name="closestDistanceToObject">Closest distance to object.</param>
        /// <param name="forward">Forward.</param>
        /// <param name="right">Right.</param>
        /// <param name="up">Up.</param>
        /// <param name="ignoreUser">If set to <c>true</c> ignore user.</param>
        public void Update(Camera explorerCamera, double closestDistanceToObject, Vector3 forward, Vector3 right, Vector3 up, bool ignoreUser)
        {
			double deltaTime = Common.Time.DeltaTimeManager.dtAsDouble;

            // The parent's world position is saved as well, because Restore writes it back to the
            // parent object.
            if (frameParent != null)
                oldFramePos = frameParent.worldPosition;
            oldPos = _relativePosition;
            oldVelocity = _velocity;
            oldAccel = _acceleration;

            UpdateVelocity(explorerCamera, closestDistanceToObject, (Vector3d)forward, (Vector3d)right, (Vector3d)up, ignoreUser);

            // This is a world-axis copy of the velocity, and the code below uses only its
            // magnitude.
            Vector3d velocityToStore = _velocity;
            if (frameParent != null && _inheritRotation)
                velocityToStore = Vector3d.TransformAsDirection(frameParent.transform, velocityToStore);

            //Integrate position using a Riemann sum
            if (!ignoreUser)
                _relativePosition += _velocity * (double)deltaTime;
            else
            {
                // When user input is ignored, the point is instead pushed along the camera's
                // constraint escape vector, scaled by deltaTime and the current speed. With
                // inherited rotation, that vector is first brought into the parent's local axes to
                // match the stored position.
                if (frameParent != null && inheritRotation)
                    _relativePosition += Vector3d.InverseTransformAsDirection(frameParent.transform, explorerCamera.constraintEscapeVector) * (double)deltaTime * velocityToStore.magnitude;
                else
                    _relativePosition += explorerCamera.constraintEscapeVector * (double)deltaTime * velocityToStore.magnitude;
            }
        }

        public void Restore()
        {
            // Assigning worldPosition moves the parent object itself back to where it was at the
            // last Update.
            if (frameParent != null)
                frameParent.worldPosition = oldFramePos;
            _relativePosition = oldPos;
            _velocity = oldVelocity;
            _acceleration = oldAccel;
        }

        /// <summary>
        /// Updates during a transition.
        /// </summary>
        /// <param name="explorerCamera">Camera.</param>
        public void UpdateDuringTransition(Camera explorerCamera)
        {
			double deltaTime = Common.Time.DeltaTimeManager.dtAsDouble;
            // Velocity eases toward zero by accelerationSpeed times deltaTime each frame; a factor
            // of 0.1 keeps 90% of the velocity, and the point keeps coasting on what remains.
            _velocity = Vector3d.Lerp(_velocity, Vector3d.zero, explorerCamera.accelerationSpeed * (double)deltaTime);
            _relativePosition += _velocity * deltaTime;
        }

        /// <summary>
        /// Updates the velocity.
        /// </summary>
        /// <param name="explorerCamera">Camera.</param>
        /// <param name="closestDistanceToObject">Closest distance to object.</param>
        /// <param name="forward">Forward.</param>
        /// <param name="right">Right.</param>
        /// <param name="up">Up.</param>
        /// <param name="ignoreUser">If set to <c>true</c> ignore user.</param>
        private void UpdateVelocity(Camera explorerCamera, double closestDistanceToObject, Vector3d forward, Vector3d right, Vector3d up, bool ignoreUser)
        {
			double deltaTime = Common.Time.DeltaTimeManager.dtAsDouble;

            double flySpeedMultiplier = InputManager.Get().flySpeedMultiplier;

            // The base speed is the distance to the nearest surface, clamped to the camera's
            // minimum and maximum speeds, so movement slows near objects: with limits 10 and 1000,
            // a distance of 500 gives 500 and a distance of 2 gives 10. Both branches are scaled
            // by speedFactor and the input multiplier.
            var speed = manual_speed > 0f ? manual_speed * explorerCamera.speedFactor * flySpeedMultiplier :
                Math.Min(Math.Max(closestDistanceToObject, explorerCamera.minimumSpeed), explorerCamera.maximumSpeed) * explorerCamera.speedFactor * flySpeedMultiplier;

            // With inherited rotation the stored position is in the parent's local axes, so the
            // world look axes are converted into that frame before the velocity is built.
            if (frameParent != null && _inheritRotation)
            {
                forward = (Vector3d)frameParent.transform.InverseTransformDirection((Vector3)forward);
                right = (Vector3d)frameParent.transform.InverseTransformDirection((Vector3)right);
                up = (Vector3d)frameParent.transform.InverseTransformDirection((Vector3)up);
            }

            var final_vector = Vector3d.zero;

            // Keys and scroll count only while the mouse is over this camera's viewport; otherwise
            // the target vector stays zero.
            if (explorerCamera.pixelViewport.Contains(InputManager.Get().mousePosition3))
            {
                if (explorerCamera.isKeyboardControllable && !ignoreUser)
                {
                    // Opposing keys exclude each other: forward wins over backward, left over
                    // right, and down over up.
                    if (InputManager.Get().forwardKey)
                        final_vector += forward * speed;
                    else if (InputManager.Get().backwardKey)
                        final_vector -= forward * speed;

                    if (InputManager.Get().leftStrafeKey)
                        final_vector -= right * speed;
                    else if (InputManager.Get().rightStrafeKey)
                        final_vector += right * speed;

                    if (InputManager.Get().downStrafeKey)
                        final_vector -= up * speed;
                    else if (InputManager.Get().upStrafeKey)
                        final_vector += up * speed;

                    // The speed keys multiply minimumSpeed by 2 or 0.5 raised to deltaTime, so
                    // holding one for a second doubles or halves it. deltaTime is capped at 0.1,
                    // so a 0.2 s frame changes it by at most about 7%. The new value stays on the
                    // camera.
                    if (InputManager.Get().speedUpKey)
                    {
                        var factTime = deltaTime > 0.1 ? 0.1 : deltaTime;

                        double f = 2f;

                        double change = Math.Pow(f, factTime);

                        if (factTime > 0f)
                            explorerCamera.minimumSpeed = (float)(explorerCamera.minimumSpeed * change);
                    }
                    else if (InputManager.Get().speedDownKey)
                    {
                        var factTime = deltaTime > 0.1 ? 0.1 : deltaTime;

                        double f = 0.5f;

                        double change = Math.Pow(f, factTime);

                        if (factTime > 0f)
                            explorerCamera.minimumSpeed = (float)(explorerCamera.minimumSpeed * change);
                    }
                }
                if (explorerCamera.isMouseControllable && !ignoreUser)
                {
                    float scrol = (InputManager.Get().zoomSpeed + explorerCamera.forcedZoomSpeed) * explorerCamera.scrollSpeed * InputManager.Get().scrollSpeedMultiplier;
                    // Scroll moves the camera forward at ten times the scroll value times the base
                    // speed, so a value of 0.1 adds exactly one base speed.
                    final_vector += forward * speed * ((double)scrol * 10);
                }
            }

            // Free motion is a damped second-order model: acceleration eases toward the target
            // vector at ten times deltaTime, velocity integrates acceleration minus damping times
            // velocity, and the brake key adds further drag in proportion to velocity. Otherwise
            // the velocity itself eases straight toward the target vector.
            if ((InputManager.Get().freeMotionKey && !ignoreUser) || InputManager.Get().isFreeMotionAlwaysOn)
            {
                float damping = InputManager.Get().freeDamping;
                _acceleration = Vector3d.Lerp(_acceleration, final_vector, 10f * deltaTime);
                _velocity += ((_acceleration + _velocity * -damping) * deltaTime);
                if (InputManager.Get().brakeKey)
                {
                    float freeBraking = InputManager.Get().freeBraking;
                    _velocity += _velocity * -freeBraking * deltaTime;
                }
            }
            else
            {
                _velocity = Vector3d.Lerp(_velocity, final_vector, explorerCamera.accelerationSpeed * deltaTime);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the frame parent reference; after the first call, repeated calls do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                    _frameParent = null;
                disposed = true;
            }
        }
    }
}
