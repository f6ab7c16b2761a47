/*
 * Vertical slider that can be bound to a value data source. Each frame Render reads the value from
 * the source and draws GUI.VerticalSlider over the bottomValue and topValue range. If the value
 * changed while the left mouse button is held, it runs onChange and writes the value back. When
 * state is false an empty box is drawn instead. Update resolves thumbStyleId to a GUIStyle that
 * Render uses.
 */
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Explorer.Document.Data;

namespace Explorer.Document.Interface.Floating
{
	public class VerticalSlider : FloatingElement
	{
		/// <summary>
		/// Null-checked at every use; without one, the value lives only in scrollPosition.
		/// </summary>
		public IValueDataSource dataSource;

		[ExposedMember]
		public float scrollPosition = 0;

		[ExposedMember]
		public float bottomValue = 0;

		[ExposedMember]
		public float topValue = 1;

		private bool _state = true;

		[ExposedMember]
		public string thumbStyleId = string.Empty;
		/// <summary>
		/// Protected so VerticalJogDial can draw with the same resolved thumb style.
		/// </summary>
		protected GUIStyle thumbStyle;

		[ExposedMember]
		public string onChangeScriptId = string.Empty;

		public VerticalSlider(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
		}

		[ExposedMember]
		public override bool state
		{
			get { return _state; }
			set { _state = value; }
		}

		public static VerticalSlider Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			VerticalSlider verticalSlider = new VerticalSlider(id, parentDocument, parentElement);
			verticalSlider.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(verticalSlider);
			return verticalSlider;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				dataSource = Parser.ParseValueDataSourceAttribute(rootElem);
				scrollPosition = XmlParser.ParseFloatAttribute("scrollPosition", rootElem, scrollPosition);
				bottomValue = XmlParser.ParseFloatAttribute("bottomValue", rootElem, bottomValue);
				topValue = XmlParser.ParseFloatAttribute("topValue", rootElem, topValue);
				onChangeScriptId = Parser.ParseEvent("onChange", rootElem, parentDocument, onChangeScriptId);
				thumbStyleId = XmlParser.ParseStringAttribute("thumbStyle", rootElem, thumbStyleId);
				base.Parse(rootElem);
			}
		}
		public override void Update()
		{
			base.Update();
			if (_isEnabled)
			{
				// Looked up on every enabled frame. If the id does not resolve, the last resolved
				// style is kept.
				Style styleEle = parentDocument.GetStyleById(thumbStyleId);
				if (styleEle != null)
				{
					thumbStyle = styleEle.guiStyle;
				}
			}
		} // END Update
		//Method to draw GUI
		public override void Render()
		{
			if (_isEnabled)
			{
				SetColor();
				if (_state)
				{
					if (dataSource != null)
					{
						scrollPosition = dataSource.GetData(scrollPosition);
					}
					// Captured after the data-source read, so a change that comes from the source
					// itself does not trigger onChange.
					float oldScrollPosition = scrollPosition;
					// If only one of the two styles is set, the other falls back through ?? to the
					// matching part of the current skin.
					if (style == null && thumbStyle == null)
					{
						scrollPosition = GUI.VerticalSlider(_rectComponent.rect, scrollPosition, bottomValue, topValue);
					}
					else
					{
						scrollPosition = GUI.VerticalSlider(_rectComponent.rect, scrollPosition, bottomValue, topValue, style ?? GUI.skin.verticalSlider, thumbStyle ?? GUI.skin.verticalSliderThumb);
					}
					// Changes made without the left button held are neither reported nor written
					// back.
					if (Input.GetMouseButton(0))
					{
						if (scrollPosition != oldScrollPosition)
						{
							Helper.ExecuteScriptWithVariable(onChangeScriptId, _parentDocument, "element", this);
							if (dataSource != null)
							{
								dataSource.SetData(scrollPosition);
							}
						}
					}
				}
				else
				{
					if (style == null)
					{
						GUI.Box(_rectComponent.rect, string.Empty);
					}
					else
					{
						GUI.Box(_rectComponent.rect, string.Empty, style);
					}
				}
			} // END if enabled
		} // END Render
		protected override void Dispose(bool disposing)
		{
			// The thumb style is dropped on both dispose paths; the data source only when
			// disposing is true.
			if (!disposed)
			{
				thumbStyle = null;
				if (disposing)
				{
					dataSource = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
