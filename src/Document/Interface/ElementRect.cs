/*
 * Positions an element inside its parent from three animated values: an anchor point on the
 * parent, a pivot on the element itself and a pixel offset. These combine with the animated width
 * and height inherited from the size component. Each frame, Update advances every controller and
 * then recomputes the cached rectangle, so rect reflects the current frame's values. Setting rect
 * works the other way: it stores the size and solves for the offset that reproduces the given
 * position. The position math needs the owning element's parent; without one, the error is logged
 * and the previous x and y are kept.
 */
using System;
using Common.Animation;
using Common.Xml;
using UnityEngine;

namespace Explorer.Document.Interface
{
	using EcmaScript;

	public class ElementRect : ElementSize
	{
		private TransitionController<Vector2> _anchorPositionControl;
		private TransitionController<Vector2> _anchorLocationControl;
		private TransitionController<Vector2> _offsetControl;
		private Rect _rect;

		public ElementRect (Element parentElement) : 
			base (parentElement)
		{
			_anchorPositionControl = new TransitionController<Vector2> (new Vector2 (0, 0),
				TransitionFunctions.TransitionVector2);
			_anchorLocationControl = new TransitionController<Vector2> (new Vector2 (0, 0),
				TransitionFunctions.TransitionVector2);
			_offsetControl = new TransitionController<Vector2> (new Vector2 (0, 0),
				TransitionFunctions.TransitionVector2);
			_rect = new Rect (0, 0, 0, 0);

		}

		/// <summary>
		/// Setting any of the three vector properties recomputes the rectangle at once instead of
		/// waiting for the next Update.
		/// </summary>
		[ExposedMember]
		public Vector2 anchorPosition {
			get {
				return _anchorPositionControl.GetValue ();
			}
			set {
				_anchorPositionControl.Set (value);
				UpdateRect ();
			}
		}

		[ExposedMember]
		public Vector2 anchorLocation {
			get {
				return _anchorLocationControl.GetValue ();
			}
			set {
				_anchorLocationControl.Set (value);
				UpdateRect ();
			}
		}

		[ExposedMember]
		public Vector2 offset {
			get {
				return _offsetControl.GetValue ();
			}
			set {
				_offsetControl.Set (value);
				UpdateRect ();
			}
		}

		[ExposedMember]
		public Vector2 rectOrigin
		{
			get {
				return new Vector2 (_rect.x, _rect.y);
			}
		}

		[ExposedMember]
		public Rect rect
		{
			get {
				return _rect;
			}
			set

			{
				// The size goes to the width and height controllers, and the offset is the inverse
				// of UpdateRect. With parent width 800, anchorPosition.x 0.5, width 200 and
				// anchorLocation.x 0.5, a rect.x of 310 gives offset.x = 310 - (400 - 100) = 10.
				_rect = value;
				widthControl.Set (_rect.width);
				heightControl.Set (_rect.height);
				try {
					float offsetX = _rect.x - (this.parentElement.parent.width * anchorPosition.x - this.width * anchorLocation.x);
					float offsetY = _rect.y - (this.parentElement.parent.height * anchorPosition.y - this.height * anchorLocation.y);
					this._offsetControl.Set (new Vector2 (offsetX, offsetY));
				} catch (NullReferenceException e) {
					Console.Log ("id = " + this.parentElement.id + ", document id = " + this.parentElement.parentDocument.id + 
						": Could not obtain width/height from parent element for rectangle calculations because there" +
						" is no parent. This should not be happening, please contact the developers. Caught" + 
						" from exception NullReferenceException: " + e.Message, true);
				} catch (ComponentNotImplementedException e) {
					Console.Log ("id = " + this.parentElement.id + ", document id = " + this.parentElement.parentDocument.id + ", parent id = " + this.parentElement.parent.id + ": Could not obtain width/height from parent element for rectangle" +
						" calculations because they are not implemented. This should not be happening," + 
						" please contact the developers. Caught from exception ComponentNotImplemented: " + 
						e.Message, true);
				}

			}
		}

		[ExposedMember]
		public TransitionController<Vector2> anchorPositionControl { get { return _anchorPositionControl; } }

		[ExposedMember]
		public TransitionController<Vector2> anchorLocationControl { get { return _anchorLocationControl; } }

		[ExposedMember]
		public TransitionController<Vector2> offsetControl { get { return _offsetControl; } }

		[ExposedMember]
		override public bool isTransitioning {
			get {
				// True while any of the five controllers, including width and height from the
				// base, is still animating.
				return (base.isTransitioning ||
				_anchorPositionControl.isTransitioning ||
				_anchorLocationControl.isTransitioning ||
				_offsetControl.isTransitioning);
			}
		}

		override public void Parse (XmlElement rootElem)
		{
			if (rootElem != null) {
				// Each attribute defaults to the current value, so a missing attribute leaves that
				// setting unchanged. The anchors and offset are set before base.Parse fills in
				// width and height.
				anchorPosition = XmlParser.ParseVector2Attribute ("anchorPosition", rootElem, anchorPosition);
				anchorLocation = XmlParser.ParseVector2Attribute ("anchorLocation", rootElem, anchorLocation);
				offset = XmlParser.ParseVector2Attribute ("offset", rootElem, offset);
				base.Parse (rootElem);
			}
		}

		override public void Update ()
		{
			// Width and height advance first so that UpdateRect below uses this frame's size.
			base.Update ();
			_anchorPositionControl.Update ();
			_anchorLocationControl.Update ();
			_offsetControl.Update ();
			UpdateRect ();
		}

		private void UpdateRect ()
		{
			Vector2 anchorPosition = anchorPositionControl.GetValue ();
			Vector2 anchorLocation = anchorLocationControl.GetValue ();
			Vector2 offset = offsetControl.GetValue ();
			float width = this.width;
			float height = this.height;

			try {
				// The anchor is a fraction of the parent's size and the location is a fraction of
				// this element's size. With the numbers above, x = 800 * 0.5 - 200 * 0.5 + 10 =
				// 310.
				_rect.x = (this.parentElement.parent.width * anchorPosition.x) - (width * anchorLocation.x) + offset.x;
				_rect.y = (this.parentElement.parent.height * anchorPosition.y) - (height * anchorLocation.y) + offset.y;
			} catch (NullReferenceException e) {
				Console.Log ("id = " + this.parentElement.id + ", document id = " + this.parentElement.parentDocument.id + 
					": Could not obtain width/height from parent element for rectangle calculations because there" +
					" is no parent. This should not be happening, please contact the developers. Caught" + 
					" from exception NullReferenceException: " + e.Message, true);
			} catch (ComponentNotImplementedException e) {
				Console.Log ("id = " + this.parentElement.id + ", document id = " + this.parentElement.parentDocument.id + ", parent id = " + this.parentElement.parent.id + ": Could not obtain width/height from parent element for rectangle" +
					" calculations because they are not implemented. This should not be happening," + 
					" please contact the developers. Caught from exception ComponentNotImplemented: " + 
					e.Message, true);
			}

			// Width and height are copied even when the position could not be computed.
			_rect.width = width;
			_rect.height = height;
		}

		override protected void Dispose (bool disposing)
		{
			if (!disposed) {
				if (disposing) {
					_offsetControl = null;
					_anchorLocationControl = null;
					_anchorPositionControl = null;
				}
			}
			base.Dispose (disposing);

		}

	}


}
