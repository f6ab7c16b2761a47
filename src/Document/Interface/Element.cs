/*
 * Parse reads an element's enabled flag, alwaysShow, style id and colour from XML. Update turns
 * the style id into a GUIStyle through the parent document each time it runs. Text, width, height
 * and the two transition controllers are passed on to the content or size component when the
 * subclass implements IElementContent or IElementSize. Without that interface they throw
 * ComponentNotImplementedException, as state and dataSource always do.
 */
using Common.Animation;
using Common.Xml;
using EcmaScript;
using UnityEngine;

namespace Explorer.Document.Interface
{
	public delegate Element ElementParsingFunction(XmlElement rootElem, Document parentDocument, Element parent);

	public interface IElementContent
	{
		ElementContent contentComponent { get; }
	}

	public interface IElementContainer
	{
		ElementContainer containerComponent { get; }
	}

	public interface IElementRect
	{
		ElementRect rectComponent { get; }
	}

	public interface IElementSize
	{
		ElementSize sizeComponent { get; }
	}

	// Marks elements drawn with GUILayout-style calls (Window).
	public interface IUsesGuiLayout
	{
	}

	// An interface element of a document: enabled state, style, colour and parent, and the members
	// its components (content, size, rect, container) answer.
	public abstract class Element : Component
	{
		protected internal bool _isEnabled = true;
		private Element _parent;

		[ExposedMember]
		public bool alwaysShow = false;

		[ExposedMember]
		public string styleId = string.Empty;
		/// <summary>
		/// Set from styleId on each Update; null when styleId is empty, there is no parent
		/// document, or the document has no such style.
		/// </summary>
		private GUIStyle _style;

		[ExposedMember]
		public Color color = Color.white;

		protected Element(string id, Document parentDocument, Element parent) : base(id, parentDocument)
		{
			_parent = parent;
		}

		[ExposedMember]
		public Element parent
		{
			get { return _parent; }
		}

		internal void SetParentInternally(Element parent)
		{
			_parent = parent;
		}

		[ExposedMember]
		public bool isEnabled
		{
			get { return _isEnabled; }
			set { _isEnabled = value; }
		}

		public GUIStyle style
		{
			get { return _style; }
		}

		public void SetColor()
		{
			GUI.color = color;
		}

		public void SetColor(float alpha)
		{
			// Only alpha is scaled: a colour alpha of 0.5 with alpha 0.4 gives 0.2.
			GUI.color = new Color(color.r, color.g, color.b, color.a * alpha);
		}

		/// <summary>
		/// Each attribute defaults to the current value, so an attribute missing from the XML keeps
		/// the value set by the constructor or an earlier Parse. A null element changes nothing.
		/// </summary>
		public virtual void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				_isEnabled = XmlParser.ParseBoolAttribute("enabled", rootElem, _isEnabled);
				alwaysShow = XmlParser.ParseBoolAttribute("alwaysShow", rootElem, alwaysShow);
				styleId = XmlParser.ParseStringAttribute("style", rootElem, styleId);
				color = XmlParser.ParseColorAttribute("color", rootElem, color);
			}
		}

		public override void Update()
		{
			// Because the lookup runs on every Update, a styleId set later from a script is picked
			// up on the next call.
			Style s = styleId != string.Empty && parentDocument != null ? parentDocument.GetStyleById(styleId) : null;
			_style = s != null ? s.guiStyle : null;
		}

		public virtual void Render()
		{
		}

		[ExposedMember]
		public virtual bool state
		{
			get { throw new ComponentNotImplementedException("state of " + id); }
			set { throw new ComponentNotImplementedException("state of " + id); }
		}

		[ExposedMember]
		public virtual string text
		{
			// Goes through Content(), so an element without a content component throws here.
			get { return Content().content.text; }
			set { Content().content.text = value; }
		}

		[ExposedMember]
		public virtual object dataSource
		{
			get { throw new ComponentNotImplementedException("dataSource of " + id); }
		}

		[ExposedMember]
		public virtual float width
		{
			get { return Size().width; }
			set { Size().width = value; }
		}

		[ExposedMember]
		public virtual float height
		{
			get { return Size().height; }
			set { Size().height = value; }
		}

		[ExposedMember]
		public virtual TransitionController<float> widthControl
		{
			get { return Size().widthControl; }
		}

		[ExposedMember]
		public virtual TransitionController<float> heightControl
		{
			get { return Size().heightControl; }
		}

		/// <summary>
		/// Checked on every access, so an element that does not implement IElementSize throws an
		/// exception naming its id.
		/// </summary>
		private ElementSize Size()
		{
			if (this is IElementSize)
			{
				return ((IElementSize)this).sizeComponent;
			}
			throw new ComponentNotImplementedException("size of " + id);
		}

		private ElementContent Content()
		{
			if (this is IElementContent)
			{
				return ((IElementContent)this).contentComponent;
			}
			throw new ComponentNotImplementedException("content of " + id);
		}

		/// <summary>
		/// Drops the parent and style references on the first explicit dispose, then lets Component
		/// finish.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_parent = null;
				_style = null;
			}
			base.Dispose(disposing);
		}
	}
}
