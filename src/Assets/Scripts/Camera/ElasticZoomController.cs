using UnityEngine;
using Common.Time;
using EcmaScript;

namespace Explorer.Camera
{
	/// <summary>
	/// Zoom controller whose target is pulled back toward 1 every frame, so a scroll or key zoom
	/// fades out unless input keeps pushing it.
	/// </summary>
	public class ElasticZoomController {
		// Current zoom level of viewer in astronomical unit. The zoom level is a measure
		// between the camera and the screen, not the camera and the zoomed object. Examples
		// are 'focal length' and 'size of view plane'.
		
		[ExposedMember]
		public float zoomVelocity;

		[ExposedMember]
		public float targetZoomLevel = 1.0f;

		[ExposedMember]
		public float zoomLevel = 1.0f;

		[ExposedMember]
		public bool smooth = true;

		[ExposedMember]
		public float maxZoomLevel = float.PositiveInfinity;

		[ExposedMember]
		public float minZoomLevel = float.NegativeInfinity;

		[ExposedMember]
		public float elasticity = 1;

		public ElasticZoomController(float zoomLevel) {
			this.targetZoomLevel = zoomLevel;
			this.zoomLevel = zoomLevel;
		}


		public void Update(Explorer.Camera.Camera explorerCamera)
		{
			float deltaTime = DeltaTimeManager.dt;

			// Calculate Zoom Level
			if (explorerCamera.pixelViewport.Contains(InputManager.Get().mousePosition3))
			{
				float zoomAcc = (explorerCamera.isMouseControllable && !InterfaceManager.Get().hasHover) || InputManager.Get().forceAllowZooming ? InputManager.Get().zoomSpeed : 0.0f;
				float speed = InputManager.Get().scrollSpeedMultiplier;

				float acc = -zoomAcc * speed;

				if (explorerCamera.isKeyboardControllable )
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

				// The change is a ratio per step: acc = -0.1 shrinks the target by 10%. An acc of
				// -1 or less would make the target zero or negative.
				targetZoomLevel *= (1f + acc);
			}

			// Moves the target a fraction clamp01(elasticity*dt) of the way to 1. With elasticity
			// 1 and dt 0.02, a target of 3 becomes 2.96. When elasticity*dt is 1 or more, the
			// target snaps straight to 1.
			targetZoomLevel = targetZoomLevel + (1f - targetZoomLevel) * Mathf.Clamp01(elasticity * deltaTime);

			// put a threshold on the zoom level
			targetZoomLevel = Mathf.Max(Mathf.Min(targetZoomLevel, maxZoomLevel), minZoomLevel);

			// Operate smoothly
			UpdateSmoothing();
		}

		public void SettleDuringTransition(Explorer.Camera.Camera explorerCamera) {
			UpdateSmoothing();
		}

		void UpdateSmoothing() {
			if (smooth) {
				float deltaTime = DeltaTimeManager.dt;
				// Lerp clamps its t to [0,1], so with dt of 0.1 or more the zoom jumps straight to
				// the target.
				zoomLevel = Mathf.Lerp(zoomLevel, targetZoomLevel, 10f * deltaTime);
			}
			else {
				zoomLevel = targetZoomLevel;
			}
		}
	}
}
