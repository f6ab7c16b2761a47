/*
 * An animation source that copies the camera's rotation onto its object each Update. LateUpdate
 * does nothing. Dispose drops the camera reference.
 */
using System;
using Explorer.Objects;

namespace Explorer.Animation
{
	// Turns a camera's stand-in object the way the camera looks.
	public class CopyCameraOrientation : AnimationSource
	{
		private Explorer.Camera.Camera camera;

		public CopyCameraOrientation(SystemObject parentBody, Explorer.Camera.Camera camera) : base(parentBody)
		{
			this.camera = camera;
		}

		public override void Update()
		{
			if (parent == null)
				throw new ApplicationException("Animation source lost parent!");

			// This sets the world rotation, whatever the object's parent is.
			parent.transform.rotation = camera.rotation;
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
