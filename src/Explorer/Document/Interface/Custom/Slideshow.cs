/*
 * Shows one item of a list data source at a time and cross-fades to the next item every interval
 * seconds. Update runs the timer and the fade. When a fade ends, it advances frameIndex and resets
 * the alpha. Render enumerates the source and draws the current item at the fade alpha and the
 * next item at its complement. Both items are drawn through one shared item template, with the
 * item bound as a script variable. When no item is drawn, the nothing template is shown instead.
 */
using System.Collections;
using EcmaScript;
using Common.Animation;
using Common.Time;
using Common.Xml;
using Explorer.Document.Data;
using UnityEngine;

namespace Explorer.Document.Interface.Custom
{
    public class Slideshow : FloatingContentElement
    {
        /// <summary>
        /// Script run before each item is drawn, with this element passed as the element variable.
        /// </summary>
        [ExposedMember] public string preItemRenderScriptId = string.Empty;
        public ListDataSourceDescription dataSourceDescription;
        [ExposedMember] public float interval = 5f;
        /// <summary>
        /// Grows with each completed fade and is reduced modulo the item count in Render.
        /// </summary>
        [ExposedMember] public int frameIndex = 0;
        private int itemCount = 0;
        [ExposedMember] public float timer = 0;
        /// <summary>
        /// Opacity of the current item; the next item is drawn with 1 minus this value.
        /// </summary>
        [ExposedMember] public TransitionController<float> fadeAlpha;
        /// <summary>
        /// A single template that is updated and rendered once for each drawn item.
        /// </summary>
        protected ElementContainer _itemContainerComponent;
        protected ElementContainer _nothingContainerComponent;

        public Slideshow(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
        {
            fadeAlpha = new TransitionController<float>(0f, TransitionFunctions.TransitionFloat);
            _itemContainerComponent = new ElementContainer(this);
            _nothingContainerComponent = new ElementContainer(this);
        }

        #region ExposedMembers

        [ExposedMember]
        public override object dataSource
        {
            get { return dataSourceDescription; }
        }

        #endregion

        #region Getter Setter

        public ElementContainer itemContainerComponent
        {
            get { return _itemContainerComponent; }
        }

        public ElementContainer nothingContainerComponent
        {
            get { return _nothingContainerComponent; }
        }

        #endregion

        #region Parser

        public static Slideshow Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
        {
            string newId = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
            Slideshow result = new Slideshow(newId, parentDocument, parentElement);
            result.Parse(rootElem);
            if (newId != string.Empty)
            {
                parentDocument.AddToDocument(result);
            }
            return result;
        }

        /// <summary>
        /// The item and nothing child elements are parsed as floating element templates; the data
        /// child is optional.
        /// </summary>
        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                if (rootElem.HasElem("data"))
                {
                    dataSourceDescription = ListDataSourceDescription.Parse(rootElem.GetFirstElem("data"), (Document)_parentDocument);
                }
                preItemRenderScriptId = Parser.ParseEvent("preItemRender", rootElem, (Document)_parentDocument, string.Empty);
                interval = XmlParser.ParseFloatAttribute("interval", rootElem, interval);
                _itemContainerComponent.Parse(rootElem.GetFirstElem("item"), Parser.ParseFloatingElement);
                _nothingContainerComponent.Parse(rootElem.GetFirstElem("nothing"), Parser.ParseFloatingElement);
                base.Parse(rootElem);
            }
        }

        #endregion

        #region Update and Render

        public override void Update()
        {
            UpdateFrameIndex();
            base.Update();
        }

        /// <summary>
        /// No fade starts while the Console is visible; the timer keeps counting below 0 meanwhile,
        /// so the fade begins as soon as the Console is hidden. Fades move the alpha toward 0 at
        /// rate 4.
        /// </summary>
        public void UpdateFrameIndex()
        {
            float dt = DeltaTimeManager.dt;
            timer -= dt;
            if (timer <= 0 && !(Console.Get().isVisible))
            {
                timer = interval;
                fadeAlpha.TransitionTo(0, 4);
            }
            // Once fully faded, the next item becomes current and alpha snaps back to 1; the new
            // current item was just being drawn at 1 - 0 = 1, so the swap cannot be seen.
            if (fadeAlpha.GetValue() == 0 && !fadeAlpha.isTransitioning)
            {
                frameIndex++;
                fadeAlpha.Set(1f);
            }
            fadeAlpha.Update();
        }

        public override void Render()
        {
            if (_isEnabled)
            {
                SetColor();
                if (style == null)
                {
                    GUI.BeginGroup(_rectComponent.rect, _contentComponent.content);
                }
                else
                {
                    GUI.BeginGroup(_rectComponent.rect, _contentComponent.content, style);
                }
                bool flag = true;
                // The source is enumerated twice per render, once to count and once to draw, so
                // the count follows any change in its size.
                IEnumerable IEnumerable = dataSourceDescription != null ? dataSourceDescription.GetDataSource() : null;
                if (IEnumerable != null)
                {
                    UpdateItemCount(IEnumerable);
                    if (itemCount > 0)
                    {
                        float localFadeAlpha = fadeAlpha.GetValue();
                        // With 3 items and frameIndex 4, index is 1 and next is 2; at alpha 0.25,
                        // item 1 draws at 0.25 and item 2 at 0.75.
                        int index = frameIndex % itemCount;
                        int next = (frameIndex + 1) % itemCount;
                        // With a single item, index equals next, so it is drawn fully opaque and
                        // the next-item branch is skipped.
                        if (index == next)
                        {
                            localFadeAlpha = 1;
                        }
                        // Items are drawn in enumeration order, so on a wrap, such as index 2 and
                        // next 0 out of 3, the incoming item is drawn first and lies underneath.
                        int i = -1;
                        foreach (object item in IEnumerable)
                        {
                            i++;
                            if (i == index)
                            {
                                SetColor(localFadeAlpha);
                                // The item variable is bound while the template updates and
                                // renders, and removed right after drawing.
                                Helper.AddNotSoLocalVariable("item", item);
                                if (preItemRenderScriptId != string.Empty)
                                {
                                    Helper.ExecuteScriptWithVariable(preItemRenderScriptId, (Document)_parentDocument, "element", this);
                                }
                                _itemContainerComponent.UpdateAll();
                                _itemContainerComponent.RenderAll();
                                Helper.RemoveNotSoLocalVariable("item");
                                flag = false;
                            }
                            else if (i == next && localFadeAlpha != 1)
                            {
                                SetColor(1f - localFadeAlpha);
                                Helper.AddNotSoLocalVariable("item", item);
                                if (preItemRenderScriptId != string.Empty)
                                {
                                    Helper.ExecuteScriptWithVariable(preItemRenderScriptId, (Document)_parentDocument, "element", this);
                                }
                                _itemContainerComponent.UpdateAll();
                                _itemContainerComponent.RenderAll();
                                Helper.RemoveNotSoLocalVariable("item");
                                flag = false;
                            }
                        }
                    }
                }
                // Stays true when the source is missing or empty, so the nothing template is
                // shown.
                if (flag)
                {
                    _nothingContainerComponent.UpdateAll();
                    _nothingContainerComponent.RenderAll();
                }
                GUI.EndGroup();
            }
        }

        /// <summary>
        /// Counts by full enumeration, since a plain IEnumerable exposes no count.
        /// </summary>
        public void UpdateItemCount(IEnumerable dataSource)
        {
            itemCount = 0;
            foreach (object item in dataSource)
            {
                itemCount++;
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposes the data source description when one was parsed and drops the fade controller
        /// before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                if (dataSourceDescription != null) dataSourceDescription.Dispose();
                fadeAlpha = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
