/*
 * Spring-return slider. While the left mouse button is held it acts like VerticalSlider and writes
 * any value other than neutral to the data source. Once the button is released it snaps back to
 * neutralValue and writes that value. It reuses VerticalSlider's range, styles and data source but
 * never runs its onChange script.
 */
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Interface.Floating
{
	public class VerticalJogDial : VerticalSlider
	{
		[ExposedMember]
		public float neutralValue = 0;

		/// <summary>
		/// A separate field from VerticalSlider's private _state; the state property here reads and
		/// writes this one.
		/// </summary>
		private bool _state = true;

		public VerticalJogDial(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
		}

		[ExposedMember]
		public override bool state
		{
			get { return _state; }
			set { _state = value; }
		}

		public static VerticalJogDial Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			VerticalJogDial verticalJogDial = new VerticalJogDial(id, parentDocument, parentElement);
			verticalJogDial.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(verticalJogDial);
			return verticalJogDial;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				neutralValue = XmlParser.ParseFloatAttribute("neutralValue", rootElem, neutralValue);
				base.Parse(rootElem);
			}
		}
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
						// Reads from the data source before drawing, so outside changes to the
						// value show on the dial.
						scrollPosition = dataSource.GetData(scrollPosition);
					}

					if (style == null && thumbStyle == null)
					{
						scrollPosition = GUI.VerticalSlider(_rectComponent.rect, scrollPosition, bottomValue, topValue);
					}
					else
					{
						scrollPosition = GUI.VerticalSlider(_rectComponent.rect, scrollPosition, bottomValue, topValue, style ?? GUI.skin.verticalSlider, thumbStyle ?? GUI.skin.verticalSliderThumb);
					}

					// Input.GetMouseButton(0) is global input state, so holding the button
					// anywhere, not only on this dial, keeps the value from snapping back.
					if (Input.GetMouseButton(0))
					{
						if (scrollPosition != neutralValue && dataSource != null)
						{
							dataSource.SetData(scrollPosition);
						}
					}
					else
					{
						// Example: with neutralValue 0 and release at 0.7, scrollPosition becomes
						// 0 and SetData(0) is called. On later frames it already equals 0, so
						// nothing is written unless GetData returns something else.
						if (scrollPosition != neutralValue)
						{
							scrollPosition = neutralValue;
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

	}
}
