/*
 * Drives a camera's zoom each frame. Update reads mouse scroll and forward/backward keys, turns
 * them into a multiplicative change of targetZoomLevel, clamps that target, then eases zoomLevel
 * toward it. Two input modes exist: a free-motion mode that integrates a damped zoomVelocity, and
 * a direct mode that applies scroll input straight to the target while the mouse is inside the
 * camera viewport. Update snapshots the three zoom fields before it changes them, so Restore can
 * undo exactly one Update. SettleDuringTransition runs only the easing step, letting zoomLevel
 * catch up with a target that input no longer moves.
 */
using UnityEngine;
using Common.Time;
using EcmaScript;

namespace Explorer.Camera
{
	public class ZoomController {
		// Current zoom level of viewer in astronomical unit. The zoom level is a measure
		// between the camera and the screen, not the camera and the zoomed object. Examples
		// are 'focal length' and 'size of view plane'.
		
		[ExposedMember]
		public float zoomVelocity;
		/// <summary>
		/// Snapshot fields written at the start of every Update and read only by Restore.
		/// </summary>
		private float oldZoomVelocity;

		[ExposedMember]
		public float targetZoomLevel = 1.0f;
		private float oldTargetZoomLevel;

		[ExposedMember]
		public float zoomLevel = 1.0f;
		private float oldZoomLevel;

		[ExposedMember]
		public bool smooth = true;

		[ExposedMember]
		public float maxZoomLevel = float.PositiveInfinity;

		[ExposedMember]
		public float minZoomLevel = float.NegativeInfinity;

		public ZoomController(float zoomLevel) {
			this.targetZoomLevel = zoomLevel;
			this.zoomLevel = zoomLevel;
		}

		/// <summary>
		/// Reverts the three zoom fields to their values from just before the latest Update; if no
		/// Update has run yet, all three become 0, the snapshots' default.
		/// </summary>
		public void Restore() {
			zoomVelocity = oldZoomVelocity;
			targetZoomLevel = oldTargetZoomLevel;
			zoomLevel = oldZoomLevel;
		}
		
		public void Update(Explorer.Camera.Camera explorerCamera, bool ignoreUser)
		{
			float deltaTime = DeltaTimeManager.dt;

			// Save of current info
			oldZoomVelocity = zoomVelocity;
			oldTargetZoomLevel = targetZoomLevel;
			oldZoomLevel = zoomLevel;

			// Calculate Zoom Level
			if ((InputManager.Get().freeScrollKey && !ignoreUser) || InputManager.Get().isFreeMotionAlwaysOn)
			{
				float damping = InputManager.Get().freeDamping;

				float zoomAcc = (explorerCamera.isMouseControllable && !ignoreUser && !InterfaceManager.Get().hasHover) || InputManager.Get().forceAllowZooming ? InputManager.Get().zoomSpeed : 0.0f;
				float speed = InputManager.Get().scrollSpeedMultiplier;
				// In free mode, scroll is scaled by 8 and acts as an acceleration on zoomVelocity;
				// the keys add ±2 without deltaTime, because the integration step below multiplies
				// by deltaTime.
				float acc = -zoomAcc * speed * 8;
				if (explorerCamera.isKeyboardControllable && !ignoreUser)
				{
					if (InputManager.Get().forwardKey)
					{
						acc -= 2f;
					}

					if (InputManager.Get().backwardKey)
					{
						acc += 2f;
					}
				}

				// Explicit Euler step of dv/dt = acc - damping*v. Example: v=0, forward key
				// (acc=-2), damping=1, dt=0.1 gives v=-0.2.
				zoomVelocity = zoomVelocity + (acc + zoomVelocity * (-damping))*deltaTime;

				if (InputManager.Get().brakeKey && !ignoreUser)
				{
					float braking = InputManager.Get().freeBraking;
					zoomVelocity = zoomVelocity + zoomVelocity * (-braking)*deltaTime;
				}

				// Multiplicative, so the change is a fraction of the current level: with v=-0.2
				// and dt=0.1 the target shrinks by 2%.
				targetZoomLevel *= (1f + zoomVelocity * deltaTime);
			
			}
			else
			{
				if (explorerCamera.pixelViewport.Contains(InputManager.Get().mousePosition3))
				{
					float zoomAcc = (explorerCamera.isMouseControllable && !ignoreUser && !InterfaceManager.Get().hasHover) || InputManager.Get().forceAllowZooming ? InputManager.Get().zoomSpeed : 0.0f;
					float speed = InputManager.Get().scrollSpeedMultiplier;

					float acc = -zoomAcc * speed;

					if (explorerCamera.isKeyboardControllable && !ignoreUser)
					{
						if (InputManager.Get().forwardKey)
						{
							acc -= 2f * deltaTime;
						}

						if (InputManager.Get().backwardKey)
						{
							acc += 2f * deltaTime;
						}
					}

					// In direct mode, acc is itself the fractional change. Example: zoomSpeed 1
					// and multiplier 0.1 give acc=-0.1, so the target becomes 0.9 of its value.
					targetZoomLevel *= (1f + acc);
				}
			}

			// put a threshold on the zoom level
			targetZoomLevel = Mathf.Max(Mathf.Min(targetZoomLevel, maxZoomLevel), minZoomLevel);

			// Operate smoothly
			UpdateSmoothing();
		}

		public void SettleDuringTransition(Explorer.Camera.Camera explorerCamera) {
			UpdateSmoothing();
		}

		private void UpdateSmoothing() {
			if (smooth) {
				float deltaTime = DeltaTimeManager.dt;
				// The Lerp factor is clamped to 1, so at dt >= 0.1 zoomLevel snaps to the target;
				// at dt=0.02 it covers 20% of the remaining gap.
				zoomLevel = Mathf.Lerp(zoomLevel, targetZoomLevel, 10f * deltaTime);
			}
			else {
				zoomLevel = targetZoomLevel;
			}
		}
	}
}
