/*
 * Floating slider that edits a float between leftValue and rightValue and can be bound to a value
 * data source. Each Render first pulls the bound value into scrollPosition and draws the Unity
 * slider. When the user drags it to a new value, Render runs the onChange script and pushes the
 * new value back to the source. Update resolves the thumb style by id, so Render can pair a custom
 * thumb with the element style. When state is false, a blank box is drawn instead.
 */
using System;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     An element that brings a horizontal slider into the document.
    /// </summary>
    public class HorizontalSlider : FloatingElement
	{
        /// <summary>
        /// Optional binding; when it is null, scrollPosition alone holds the value.
        /// </summary>
        public Data.IValueDataSource dataSource;

        [ExposedMember] public override Boolean state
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

        [ExposedMember] public Single scrollPosition = 0.0f;
        [ExposedMember] public Single leftValue = 0.0f;
        /// <summary>
        /// Together with leftValue, this gives the slider's range, 0 to 1 by default.
        /// </summary>
        [ExposedMember] public Single rightValue = 1.0f;
		[ExposedMember] public String onChangeScriptId = String.Empty;
        [ExposedMember] public String thumbStyleId = String.Empty;

        /// <summary>
        /// Resolved in Update from thumbStyleId; if the id later stops resolving, the last found
        /// style is kept.
        /// </summary>
        protected GUIStyle thumbStyle = null;
        private Boolean _state = true;

        public HorizontalSlider(String id, Document parentDocument, Element parent) : base(id, parentDocument, parent)
		{
		}
		
		public static HorizontalSlider Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String sliderId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			HorizontalSlider sliderInstance = new HorizontalSlider(sliderId, parentDocument, parentElement);
			sliderInstance.Parse(rootElem);
			
			if(sliderId != String.Empty)
			{
				parentDocument.AddToDocument(sliderInstance);
			}
			
			return sliderInstance;
		}

        public override void Parse(Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                dataSource = Parser.ParseValueDataSourceAttribute(rootElem);

                scrollPosition = Xml.XmlParser.ParseFloatAttribute("scrollPosition", rootElem, scrollPosition);
                leftValue = Xml.XmlParser.ParseFloatAttribute("leftValue", rootElem, leftValue);
                rightValue = Xml.XmlParser.ParseFloatAttribute("rightValue", rootElem, rightValue);

                onChangeScriptId = Parser.ParseEvent("onChange", rootElem, parentDocument, onChangeScriptId);
				
				thumbStyleId = Xml.XmlParser.ParseStringAttribute("thumbStyle", rootElem, thumbStyleId);
				
                base.Parse(rootElem);
            }
		}

        public override void Update()
        {
			base.Update();

			if(_isEnabled)
			{
			    // The lookup runs on every update while the slider is enabled, so a style added to
			    // the document later takes effect.
			    Style thumbElementStyle = parentDocument.GetStyleById(thumbStyleId);

			    if (thumbElementStyle != null)
			    {
				    thumbStyle = thumbElementStyle.guiStyle;
			    }
            }
		}

        public override void Render()
        {
			if(_isEnabled)
			{
                SetColor();

                if (_state)
                {
                    if (dataSource != null)
                    {
                        // Reading the bound value before drawing lets external changes move the
                        // slider.
                        scrollPosition = dataSource.GetData(scrollPosition);
                    }

                    // Kept so a change the slider makes this frame can be detected after the draw.
                    Single originalScrollPosition = scrollPosition;

                    if (style == null && thumbStyle == null)
                    {
                        scrollPosition = GUI.HorizontalSlider(_rectComponent.rect, scrollPosition, leftValue, rightValue);
                    }
                    else
                    {
                        // The styled overload needs both styles, so a missing one falls back to
                        // the default skin's slider or thumb style.
                        scrollPosition = GUI.HorizontalSlider(_rectComponent.rect, scrollPosition, leftValue, rightValue, style ?? GUI.skin.horizontalSlider, thumbStyle ?? GUI.skin.horizontalSliderThumb);
                    }

                    // A new value counts only while the left button is held, so the script and the
                    // write-back happen during a drag.
                    if (Input.GetMouseButton(0))
                    {
                        if (scrollPosition != originalScrollPosition)
                        {
                            // "onChange"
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
                        GUI.Box(_rectComponent.rect, String.Empty);
                    }
                    else
                    {
                        GUI.Box(_rectComponent.rect, String.Empty, style);
                    }
                }
			}
        }

        protected override void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
				// The thumb style is cleared on both disposal paths; the data source is cleared
				// only on explicit disposal.
				thumbStyle = null;
				
				if(disposing)
				{
					dataSource = null;
				}
            }

            base.Dispose(disposing);
        }
    }
}
