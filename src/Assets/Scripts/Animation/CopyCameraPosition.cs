/*
 * An animation source that moves its object to the camera's position each Update. The world
 * position is converted to one relative to the object's parent. Dispose drops the camera
 * reference.
 */
using System;
using Explorer.Objects;

namespace Explorer.Animation
{
	// Places a camera's stand-in object where the camera is.
	public class CopyCameraPosition : AnimationSource
	{
		private Explorer.Camera.Camera camera;

		public CopyCameraPosition(SystemObject parentBody, Explorer.Camera.Camera camera) : base(parentBody)
		{
			this.camera = camera;
		}

		public override void Update()
		{
			if (parent == null)
				throw new ApplicationException("Animation source lost parent!");

			Vector3d position = camera.position;
			// localPosition is relative to the parent, so the parent's world position is
			// subtracted. For example, a camera at (5,0,0) with the parent at (2,0,0) gives
			// (3,0,0). Without a parent the world position is used as is.
			if (parent.parent != null)
				position -= parent.parent.worldPosition;
			parent.localPosition = position;
		}

		public override void LateUpdate()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
				camera = null;
			base.Dispose(disposing);
		}
	}
}
