/*
 * Animates a panel between a collapsed and an expanded height and lays out three child containers
 * inside it: a fixed title strip at the top, then an expanded section, then a permanent section.
 * The boolean state picks the target height, and Update drives a float transition toward it.
 * During Update the overridden height property reports each section's current height while that
 * section's children update. Render then draws the sections as nested GUI groups. Each group is
 * paired with a pushed offset on the InterfaceManager. The title is painted last, so it draws over
 * the sections.
 */
using EcmaScript;
using Common.Animation;
using Common.Xml;
using UnityEngine;

namespace Explorer.Document.Interface.Custom
{
    public class CollapsiblePanel : FloatingContentElement
    {
        /// <summary>
        /// Chooses the target height in Update: true aims for expanded plus permanent section
        /// heights, false for the permanent height alone.
        /// </summary>
        protected bool _state = false;
        protected TransitionController<float> _panelHeightController;
        protected ElementContainer _permanentElements;
        protected ElementContainer _expandedElements;
        protected ElementContainer _titleElements;
        /// <summary>
        /// Value returned by the height override; Update sets it to each section's height just
        /// before updating that section's children, then leaves it at the full panel height.
        /// </summary>
        private float temporaryHeight;

        /// <summary>
        /// Update passes 1 / transitionTime to TransitionTo, which is 4 for the default 0.25.
        /// </summary>
        [ExposedMember] public float transitionTime = 0.25f;
        [ExposedMember] public float expandedSectionHeight = 100;
        [ExposedMember] public float permanentSectionHeight = 100;
        [ExposedMember] public float titleHeight = 20;

        public CollapsiblePanel(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
        {
            // The height animation starts at 0, so the first Update begins a transition from zero
            // up to the target height.
            _panelHeightController = new TransitionController<float>(0, TransitionFunctions.TransitionFloat);
            _panelHeightController.easeLevel = 1;
            _permanentElements = new ElementContainer(this);
            _expandedElements = new ElementContainer(this);
            _titleElements = new ElementContainer(this);
        }

        #region ExposedMembers

        [ExposedMember]
        public override bool state
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Animated height of the expanded and permanent sections together, not counting the title
        /// strip.
        /// </summary>
        [ExposedMember]
        public float panelHeight
        {
            get { return _panelHeightController.GetValue(); }
        }

        #endregion

        #region ExposedFunctions

        /// <summary>
        /// Jumps straight to the collapsed height without animating; if state is still true, the
        /// next Update starts growing the panel again toward the expanded height.
        /// </summary>
        [ExposedFunction]
        public void ResetPanelHeight()
        {
            _panelHeightController.Set(permanentSectionHeight);
        }

        #endregion

        #region Getter Setter

        public ElementContainer permanentElements
        {
            get { return _permanentElements; }
        }

        public ElementContainer expandedElements
        {
            get { return _expandedElements; }
        }

        public ElementContainer titleElements
        {
            get { return _titleElements; }
        }

        [ExposedMember]
        public override float height
        {
            get { return temporaryHeight; }
        }

        /// <summary>
        /// A new controller fixed at 0 is built on every read, so the panel height is not driven
        /// through this property; panelHeight and the rect height set in Update carry it instead.
        /// </summary>
        [ExposedMember]
        public override TransitionController<float> heightControl
        {
            get { return new TransitionController<float>(0, TransitionFunctions.TransitionFloat); }
        }

        #endregion

        #region Parser

        /// <summary>
        /// Panels without an id are still built and returned, but only panels with a non-empty id
        /// are added to the document.
        /// </summary>
        public static CollapsiblePanel Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
        {
            string newId = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
            CollapsiblePanel result = new CollapsiblePanel(newId, parentDocument, parentElement);
            result.Parse(rootElem);
            if (newId != string.Empty)
            {
                parentDocument.AddToDocument(result);
            }
            return result;
        }

        /// <summary>
        /// Each optional section child may carry a height attribute that replaces that section's
        /// default before its children are parsed as floating elements; base.Parse runs last on the
        /// root element.
        /// </summary>
        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                _state = XmlParser.ParseBoolAttribute("state", rootElem, _state);

                if (rootElem.HasElem("permanentElements"))
                {
                    XmlElement permanentElements = rootElem.GetFirstElem("permanentElements");
                    permanentSectionHeight = XmlParser.ParseFloatAttribute("height", permanentElements, permanentSectionHeight);
                    _permanentElements.Parse(permanentElements, Parser.ParseFloatingElement);
                }
                if (rootElem.HasElem("expandedElements"))
                {
                    XmlElement expandedElements = rootElem.GetFirstElem("expandedElements");
                    expandedSectionHeight = XmlParser.ParseFloatAttribute("height", expandedElements, expandedSectionHeight);
                    _expandedElements.Parse(expandedElements, Parser.ParseFloatingElement);
                }
                if (rootElem.HasElem("titleElements"))
                {
                    XmlElement titleElements = rootElem.GetFirstElem("titleElements");
                    titleHeight = XmlParser.ParseFloatAttribute("height", titleElements, titleHeight);
                    _titleElements.Parse(titleElements, Parser.ParseFloatingElement);
                }
                base.Parse(rootElem);
            }
        }

        #endregion

        #region Update & Render

        public override void Update()
        {
            if (_state)
            {
                // A new transition starts only once the previous one has finished, so toggling
                // state mid-animation takes effect after the current animation completes.
                if (panelHeight != expandedSectionHeight + permanentSectionHeight && !_panelHeightController.isTransitioning)
                {
                    _panelHeightController.TransitionTo(expandedSectionHeight + permanentSectionHeight, 1 / transitionTime);
                }
            }
            else
            {
                if (panelHeight != permanentSectionHeight && !_panelHeightController.isTransitioning)
                {
                    _panelHeightController.TransitionTo(permanentSectionHeight, 1 / transitionTime);
                }
            }
            //Update Panel height
            _panelHeightController.Update();

            //Update Expanded Section
            temporaryHeight = Mathf.Max(panelHeight - permanentSectionHeight, 0);
            // The expanded section gets whatever exceeds the permanent height, never less than 0;
            // with permanent 100 and panelHeight 150 its children see a height of 50.
            _expandedElements.UpdateAll();

            //Update Permanent Section
            temporaryHeight = panelHeight - temporaryHeight;
            // The permanent section gets the remainder: 100 in the example above, or all of
            // panelHeight while the panel is still below the permanent height, such as 60 of 60
            // while opening.
            _permanentElements.UpdateAll();

            //Update Title
            temporaryHeight = titleHeight;
            _titleElements.UpdateAll();

            // Left at the full height, 150 + 20 = 170 in the example, so height read outside
            // Update matches the rect height.
            temporaryHeight = panelHeight + titleHeight;
            //Update Rect
            _rectComponent.height = temporaryHeight;

            base.Update();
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
                // Every offset pushed in Render is popped in reverse order, keeping the
                // InterfaceManager offset stack in step with the nested GUI groups.
                InterfaceManager.Get().PushOffset(_rectComponent.rectOrigin);


                //Render Expanded Section
                float sectionHeight = Mathf.Max(panelHeight - permanentSectionHeight, 0);
                if (sectionHeight > 0)
                {
                    GUI.BeginGroup(new Rect(0, titleHeight, width, sectionHeight));
                    InterfaceManager.Get().PushOffset(new Vector2(0, titleHeight));
                    _expandedElements.RenderAll();
                    InterfaceManager.Get().PopOffset();
                    GUI.EndGroup();
                }

                //Render Permanent Section
                sectionHeight = panelHeight - sectionHeight;

                if (sectionHeight > 0)
                {
                    GUI.BeginGroup(new Rect(0, titleHeight + (panelHeight - sectionHeight), width, sectionHeight));
                    InterfaceManager.Get().PushOffset(new Vector2(0, titleHeight + (panelHeight - sectionHeight)));
                    _permanentElements.RenderAll();
                    InterfaceManager.Get().PopOffset();
                    GUI.EndGroup();
                }

                //Render Title
                GUI.BeginGroup(new Rect(0, 0, width, titleHeight));
                // The title strip is drawn after both sections, so it is painted over them; its
                // offset is zero because it sits at the top of the panel.
                InterfaceManager.Get().PushOffset(new Vector2(0, 0));
                _titleElements.RenderAll();
                InterfaceManager.Get().PopOffset();
                GUI.EndGroup();

                InterfaceManager.Get().PopOffset();
                GUI.EndGroup();
            }
        }

        #endregion


        #region IDisposable Implementation

        /// <summary>
        /// Runs only on the first explicit dispose: it drops the height controller and disposes the
        /// three containers before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                _panelHeightController = null;
                _permanentElements.Dispose();
                _expandedElements.Dispose();
                _titleElements.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
