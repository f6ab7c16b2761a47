/*
 * Places a Label between two system objects each camera update. The label's world position is the
 * average of the objects' local positions. Its screen position is either the average of their
 * normalized screen coordinates for that camera, or the primary camera's projection of their world
 * midpoint.
 */
using UnityEngine;

using Explorer;
using Explorer.Camera;


namespace Explorer.Objects
{
	/*
	 * Label between objects is a Label placed at the midpoint between two system objects.
	 */
	public class LabelBetweenObjects : AbstractObject
	{
		private WeakSystemObject _systemObjectA;
		private WeakSystemObject _systemObjectB;

		/// <summary>
		/// The two modes can differ under perspective, because averaging two projected points is
		/// not the same as projecting their average.
		/// </summary>
		public bool useScreenSpaceMidPoint = false;

		public SystemObject systemObjectA
		{
			get { return _systemObjectA; }
			set { _systemObjectA = value; }
		}

		public SystemObject systemObjectB
		{
			get { return _systemObjectB; }
			set { _systemObjectB = value; }
		}

		public Color color = Color.white;
		private Label _label;

		public Label label
		{
			get { return _label; }
		}

		public LabelBetweenObjects(string name)
		{
			// Uses the Label constructor with no parent, so the label is hidden in the hierarchy.
			_label = new Label(name);
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Release managed resources.
					systemObjectA = null;
					systemObjectB = null;
					// The owned label is disposed only on managed disposal.
					_label.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if (systemObjectA != null && systemObjectB != null)
			{
				// Feeds the 3D text placement in Label.ManualUpdate.
				_label.position = (systemObjectA.localPosition + systemObjectB.localPosition) / 2;
	
                if (!doRender)
                    _label.DisableRender();

				if (_label.isActive)
				{
                    _label.EnableRender();

                    UnityEngine.Camera primaryCamera = Application.Get().primaryCamera;

					// Use gui space because this can't be parented to a solar system
	
					if (useScreenSpaceMidPoint)
					{
						// For example, points at (0.2, 0.4) and (0.6, 0.8) give (0.4, 0.6).
						_label.normalizedScreenPosition = (systemObjectA.normalizedScreenCoordinates[explorerCamera] + systemObjectB.normalizedScreenCoordinates[explorerCamera]) / 2;
					}
					else
					{
						Vector3 worldMidpoint = (systemObjectA.transform.position + systemObjectB.transform.position) / 2;
						_label.normalizedScreenPosition = primaryCamera.WorldToViewportPoint(worldMidpoint);
                    }
				}
			}
		}
	}
}
