/*
 * Horizontal slider that springs back to a rest value. While the left mouse button is held, it
 * behaves like a slider and writes its position to the data source. Once the button is released,
 * it snaps back to neutralValue and writes that value. Unlike the base slider, its Render runs no
 * onChange script. The thumb style resolved by the base Update still applies.
 */
using System;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     An element that brings a horizontal jogdial into the document.
    /// </summary>
    public class HorizontalJogDial : HorizontalSlider
	{
		/// <summary>
		/// Rest position; it stays 0 when the neutralValue attribute is missing.
		/// </summary>
		[ExposedMember] public Single neutralValue;
        [ExposedMember]
        public override Boolean state
        {
            get
            {
                return _state;
            }
           set
           {
               _state = value;
           }
        }

        private Boolean _state = true;

        public HorizontalJogDial(String id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
		}
		
		public static HorizontalJogDial Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String jogDialId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			HorizontalJogDial jogDialInstance = new HorizontalJogDial(jogDialId, parentDocument, parentElement);
			jogDialInstance.Parse(rootElem);
			
			if(jogDialId != String.Empty)
			{
				parentDocument.AddToDocument(jogDialInstance);
			}
			
			return jogDialInstance;
		}

        public override void Parse(Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
				neutralValue = Xml.XmlParser.ParseFloatAttribute("neutralValue", rootElem, neutralValue);
                base.Parse(rootElem);
            }
		}

        public override void Render()
        {
			if(_isEnabled)
			{
                SetColor();

                if (_state)
                {
                    // Pulls the bound value first, so an external change to the data source moves
                    // the dial.
                    if (dataSource != null)
                    {
                        scrollPosition = dataSource.GetData(scrollPosition);
                    }

                    if (style == null && thumbStyle == null)
                    {
                        scrollPosition = GUI.HorizontalSlider(_rectComponent.rect, scrollPosition, leftValue, rightValue);
                    }
                    else
                    {
                        scrollPosition = GUI.HorizontalSlider(_rectComponent.rect, scrollPosition, leftValue, rightValue, style ?? GUI.skin.horizontalSlider, thumbStyle ?? GUI.skin.horizontalSliderThumb);
                    }

					// The mouse button is read globally, not per element, so holding the left
					// button anywhere keeps the dial from snapping back.
					if(Input.GetMouseButton(0))
					{
						// While the button is held, every frame away from neutral is written, even
						// when the position has not moved since the previous frame.
						if(scrollPosition != neutralValue && dataSource != null)
						{
	                        dataSource.SetData(scrollPosition);
						}
					}
					else
					{
						// Example: with neutralValue 0, releasing at 0.7 sets scrollPosition to 0
						// and writes 0 once; later frames find it already neutral and write
						// nothing.
						if(scrollPosition != neutralValue)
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
                    // When state is false, only an empty box is drawn, and the data source is
                    // neither read nor written.
                    if (style == null)
                    {
                        GUI.Box(_rectComponent.rect, String.Empty);
                    }
                    else
                    {
                        GUI.Box(_rectComponent.rect, String.Empty, style);
                    }
                }
			}
        }
    }
}
