/*
 * Holds an element's width and height as animated float controllers that start at zero. The
 * properties read the current animated value and write by handing the target to the controller,
 * which moves toward it as Update is called each frame.
 */
using Common.Animation;
using Common.Xml;
using UnityEngine;

namespace Explorer.Document.Interface
{
	using EcmaScript;

	public class ElementSize : ElementComponent
	{
		private TransitionController<float> _widthControl;
		private TransitionController<float> _heightControl;

		public ElementSize (Element parentElement) : base (parentElement)
		{
			_widthControl = new TransitionController<float>(0.0f, TransitionFunctions.TransitionFloat);
			_heightControl = new TransitionController<float>(0.0f, TransitionFunctions.TransitionFloat);
		}

		[ExposedMember]
		public float width
		{
			get
			{
				return _widthControl.GetValue ();
			}
			set
			{
				_widthControl.Set (value);
			}
		}

		[ExposedMember]
		public float height
		{
			get
			{
				return _heightControl.GetValue ();
			}
			set
			{
				_heightControl.Set (value);	
			}
		}

		[ExposedMember]
		public TransitionController<float> widthControl { get { return _widthControl; } }

		[ExposedMember]
		public TransitionController<float> heightControl { get { return _heightControl; } }

		[ExposedMember]
		virtual public bool isTransitioning { get { return (_widthControl.isTransitioning || _heightControl.isTransitioning); } }

		virtual public void Parse (XmlElement rootElem)
		{
			if (rootElem != null) {
				// An absent attribute falls back to the current value, so Parse only changes what
				// the XML sets.
				this.width = XmlParser.ParseFloatAttribute ("width", rootElem, this.width);
				this.height = XmlParser.ParseFloatAttribute ("height", rootElem, this.height);
			}
		}

		virtual public void Update ()
		{
			// ElementRect calls this first so that its layout uses the advanced size.
			_widthControl.Update ();
			_heightControl.Update ();
		}

		override protected void Dispose (bool disposing)
		{
			if (!disposed) {
				if (disposing) {
					_widthControl = null;
					_heightControl = null;
				}
			}
			base.Dispose (disposing);
		}
	}
}
