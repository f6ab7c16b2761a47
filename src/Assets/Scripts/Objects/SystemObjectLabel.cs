using System.Collections.Generic;
using EcmaScript;
using Explorer.Camera;
using Common.Time;
using Common.Xml;
using UnityEngine;

namespace Explorer.Objects {
    /// <summary>
    /// System objects may have one of these. This basically wraps a Label
    /// in a convenient RAII kind of way, and adds a few extra wrinkles for 3d
    /// behavior in the labels. Creating instances of this outside of the constructor
    /// of SystemObject is a bad idea.
    /// </summary>
    public class SystemObjectLabel : Component {

        /// <summary>
        /// Display the system object label, despite display settings
        /// </summary>
        [ExposedMember]
        public bool forceDisplay = false;

        /// <summary>
        /// In places where we need to specify a default, use this.
        /// </summary>
        public static string defaultFont = "HelveticaNeueBold 14";

        /// <summary>
        /// Force ignoring occlusion checks.
        /// </summary>
        [ExposedMember]
        public bool ignoreOcclusion = false;

        /// <summary>
        /// Keep the label fully opaque whenever it is shown.
        /// </summary>
        [ExposedMember]
        public bool dontTouchMyAlpha = false;

        /// <summary>
        /// Keeps track of how transparent the label is. This is expressed as a DependentState
        /// because in environments with multiple cameras (like sphere mode) there could be
        /// contradictory opinions about whether we should be transparent.
        /// </summary>
        public DependentState<float> alpha;

        /// <summary>
        /// Text to be displayed in place of the system object's original name.
        /// </summary>
        [ExposedMember]
        public string displayText = string.Empty;

        /// <summary>
        /// If the system object gets this big, stop displaying
        /// its label.
        /// </summary>
        [ExposedMember]
        public float sizeLimit = 40;

        /// <summary>
        /// If not interactive, the mouse wont be allowed to target this label.
        /// </summary>
        [ExposedMember]
        public bool interactive = true;

        /// <summary>
        /// Master bit for highlighting this label
        /// </summary>
        [ExposedMember]
        public bool forceHighlight = false;

        /// <summary>
        /// Determines how the system object will behave in granting this label permission
        /// to display:
        /// normal: label is shown while the object is not bigger than sizeLimit.
        /// proxy: label is shown while the parent is suppressing its children.
        /// star: label is shown while the parent is suppressing its children.
        /// modulate: label is shown while the object is not bigger than sizeLimit,
        ///     with its opacity taken from the user settings.
        /// Moduloxy: label is shown while the parent is suppressing its children,
        ///     with its opacity taken from the user settings.
        /// spacecraft: label is always shown, and slides aside once the object exceeds sizeLimit.
        /// instrument: like spacecraft, but hidden unless the parent body is bigger than sizeLimit.
        /// </summary>
        [ExposedMember]
        public string behavior = "normal";

        /// <summary>
        /// Pixel offset of this label from the underlying system object.
        /// </summary>
        [ExposedMember]
        public Vector2 offset = new Vector2(6, 6);

        /// <summary>
        /// Multiplier applied to the label's resting opacity.
        /// </summary>
        [ExposedMember]
        public float alphaModifier = 1f;

        /// <summary>
        /// Controls for how fast that alpha gets lerped. Higher values -> faster
        /// </summary>
        [ExposedMember]
        public float fadeSpeed = 10f;

        /// <summary>
        /// The color to render this label.
        /// </summary>
        [ExposedMember]
        public Color color = Color.white;

        /// <summary>
        /// The actual render color of this label, including selection tint and alpha.
        /// </summary>
        Color actualColor = Color.white;

        /// <summary>
        /// The inner UI label that this class wraps around.
        /// </summary>
        Label _label;

        /// <summary>
        /// The underlying UI label.
        /// </summary>
        /// <value>The label.</value>
        [ExposedMember]
        public Label label { get { return _label; } }

        static Dictionary<string, int> cm;

        public override string TypeName() {
            return "SystemObjectLabel";
        }

        /// <summary>
        /// The lifetime of an individual label is contingent on the lifetime
        /// of the system object that it is attached to.
        /// </summary>
        /// <param name="parent">This is the system object that this will belong to.</param>
        public SystemObjectLabel(SystemObject parent, string id) : base(parent, id) {
            // Every camera's alpha starts at 0, so a newly created label fades in rather than
            // popping in.
            this.alpha = new DependentState<float>(0);

            this._label = new Label(this.parent.id + " On Screen Label");
            this._label.onMouseOverDelegate = this.OnMouseOver;
            // The label only changes when ManualUpdate is called, so every path in
            // PostCameraUpdate must end in ManualUpdate for changes to reach the screen.
            this._label.updateManuallyOnly = true;
            this._label.labelPriority = parent.objectPriority;
        }


        /// <summary>
        /// Font of the underlying label.
        /// </summary>
        [ExposedMember]
        public string font {
            get { return this._label.font; }
            set { this._label.font = value; }
        }

        /// <summary>
        /// We declare this static mostly to allow external client code
        /// to call this as a delegate. 
        /// </summary>
        /// <param name="rootElem">The first XML element in the chain,  containing a label tag with properties.</param>
        /// <param name="parentSystemObject">System object to use as the parent.</param>
        public static SystemObjectLabel Parse(XmlElement rootElem, SystemObject parentSystemObject) {
            // Without a parent no label is built and null is returned, so callers must handle
            // null.
            string lid = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
            if (parentSystemObject != null) {
                var newSOLabel = new SystemObjectLabel(parentSystemObject, lid);
                newSOLabel.Parse(rootElem);
                return newSOLabel;
            }
            return null;
        }

        /// <summary>
        /// Reads the label settings from the attributes of the element.
        /// </summary>
        /// <param name="rootElem">First XML element in the chain, containing a label tag with properties.</param>
        public override void Parse(XmlElement rootElem) {
            if (rootElem != null) {
                // Each attribute defaults to the current field value, so absent attributes keep
                // the field defaults or earlier parsed values.
                this.displayText  = XmlParser.ParseStringAttribute("displayText", rootElem, this.displayText);
                this.sizeLimit    = XmlParser.ParseFloatAttribute("sizeLimit", rootElem, this.sizeLimit);
                this.interactive  = XmlParser.ParseBoolAttribute("interactive", rootElem, this.interactive);
                // The XML attribute is named preserveAlpha, not dontTouchMyAlpha.
                this.dontTouchMyAlpha    = XmlParser.ParseBoolAttribute("preserveAlpha", rootElem, this.dontTouchMyAlpha);
                this.behavior     = XmlParser.ParseStringAttribute("behavior", rootElem, this.behavior);
                this.color        = XmlParser.ParseColorAttribute("color", rootElem, this.color);
                this.offset       = XmlParser.ParseVector2Attribute("offset", rootElem, this.offset);
                this.fadeSpeed    = XmlParser.ParseFloatAttribute("fadeSpeed", rootElem, this.fadeSpeed);
                this.ignoreOcclusion = XmlParser.ParseBoolAttribute("ignoreOcclusion", rootElem, this.ignoreOcclusion);
                // This defaults to defaultFont rather than the current font, so parsing again
                // without fontName resets the font.
                string fontStr    = XmlParser.ParseStringAttribute("fontName", rootElem, defaultFont);

                this._label.ChangeFont(fontStr);
                // Call base Parse method. This will execute any child nodes
                // added to this elem tag by user in xml file
                base.Parse(rootElem);
            }
        }

        protected override void Dispose(bool disposing) {
            // The disposed check keeps the inner label from being disposed twice. Once alpha is
            // null, UpdateAlpha would throw, so no camera update may run after disposal.
            if (!this.disposed && disposing) {
                this._label.Dispose();
                this.alpha = null;
            }
            base.Dispose(disposing);
        }

        public override void ForceHide() {
            this._label.isActive = false;
            // Clearing the text as well as deactivating keeps old text from showing if the label
            // is turned on again before its next update.
            this._label.guiText.text = System.String.Empty;
        }

        /// <summary>
        /// Update the underlying label to display on the screen. Some logic is
        /// involved in deciding if we should still display labels, etc.
        /// </summary>
        /// <param name="explorerCamera">The camera being updated.</param>
        public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera) {
            string viewMode = SettingsManager.Get().viewMode;
            // When in sphere or dome mode, the camera is inside an object.
            // Because of that, we need to make localized versions of these vectors for correct angle calculations.
            if (viewMode == "dome" || viewMode == "sphere") 
            {
                // Only the main camera is supported in these modes
                if (explorerCamera.id != "main") { return; }
                
                if (this.parent.parent != null) {
                    if (SettingsManager.Get().viewMode == "sphere") {
                        // In sphere mode positions are made relative to the grandparent's
                        // transform position. Origin and label position share that reference, so
                        // the angle between them is preserved.
                        this._label.originPosition = (Vector3d)((Vector3)this.parent.parent.worldPosition - this.parent.parent.transform.position);
                        this._label.originUp = (Vector3d)this.parent.parent.transform.up;
                        this._label.position = (Vector3d)((Vector3)this.parent.worldPosition - this.parent.parent.transform.position);
                    }
                    else if (SettingsManager.Get().viewMode == "dome") 
                    {
                        // In dome mode the label is mirrored and its origin is the camera itself.
                        this._label.flipX = true;
                        this._label.originPosition = explorerCamera.position;
                        this._label.originUp = (Vector3d)explorerCamera.transform.up;
                        this._label.position = this.parent.worldPosition;
                    }
                }
            }

            // Even when not rendering, ManualUpdate must run so the inactive state is applied.
            // Returning here also skips UpdateAlpha, so this camera's alpha keeps its last value.
            if (!doRender) {
                this._label.DisableRender();
                this._label.isActive = false;
                this._label.ManualUpdate(explorerCamera);
                return;
            }
            this._label.EnableRender();

            // In stereoscopic mode, use the left eye's camera
            var realCamera = (explorerCamera.isUsingStereoscopic && !explorerCamera.isLeftEye) ? explorerCamera.stereoPartner : explorerCamera;

            // Show labels if the camera settings allow it or display is forced.
            bool logicalShowLabel = explorerCamera.settings.doShowLabels || this.forceDisplay;

            // Logically analyze this label for state that will determine if it is currently supposed to show or not.
            Vector2 sizeOffset;
            logicalShowLabel = this.UpdateBehavior(logicalShowLabel, explorerCamera, out sizeOffset);

            bool notOccluded = true;
            // With ignoreOcclusion set, notOccluded stays true and no pick is done.
            if (!this.ignoreOcclusion) {
                notOccluded = this.UpdateOcclusion(logicalShowLabel, explorerCamera);
            }

            // Update the label component accordingly
            this.UpdateLabel(realCamera, sizeOffset, this.parent.normalizedScreenCoordinates[explorerCamera], logicalShowLabel, notOccluded);

            // Update the state that determines the color/opacity level
            this.UpdateAlpha(realCamera, logicalShowLabel);
        }

        /// <summary>
        /// First checkpoint for determining if we should show this label. Basically just checks
        /// some criteria based on the system object's screensize.
        /// </summary>
        /// <param name="doShowLabel">Basic logic telling us if we think its time to render.</param>
        /// <param name="explorerCamera">The camera we are testing against.</param>
        /// <param name="sizeOffset">Additional offset that moves the label aside from large objects.</param>
        /// <returns>The same boolean as was passed, but might be updated.</returns>
        bool UpdateBehavior(bool doShowLabel, Explorer.Camera.Camera explorerCamera, out Vector2 sizeOffset) {

            sizeOffset = Vector2.zero;

            // Suppression or inactive animation hides the label for every behavior. Because this
            // runs before the switch, the waiting-for-selection override below cannot bring it
            // back.
            if (this.parent.isSuppressed[explorerCamera] || !this.parent.animationIsActive) {
                doShowLabel = false;
            }

            if (doShowLabel) {
                // Matching is case sensitive. Any unknown value, including "Normal", falls through
                // to the default size check.
                switch (this.behavior) {
                    case "proxy":
                        // Show label if child is being suppressed.
                        if (!this.parent.isSuppressingChildren[explorerCamera]) {
                            doShowLabel = false;
                        }
                        break;
                    case "star":
                        // Show only while we are suppressing children
                        if (!this.parent.isSuppressingChildren[explorerCamera]) {
                            doShowLabel = false;
                        }
                        break;
                    case "modulate":
                        // Hide if this object is larger than its size limit
                        if (this.parent.objectScreenSize[explorerCamera] > this.sizeLimit) {
                            doShowLabel = false;
                        }
                        // Fade is adjustable via user settings
                        this.alphaModifier = SettingsManager.Get().alphaModifier;
                        break;
                    case "Moduloxy":
                        // Show only while we are suppressing children
                        if (!this.parent.isSuppressingChildren[explorerCamera]) {
                            doShowLabel = false;
                        }
                        this.alphaModifier = SettingsManager.Get().alphaModifier;
                        break;
                    case "spacecraft":
                        // Keep the label, but move it aside once the object exceeds sizeLimit pixels.
                        if (this.parent.objectScreenSize[explorerCamera] > this.sizeLimit) {
                            // The label slides by half the excess. Example: screen size 100,
                            // sizeLimit 40 gives sizeOffset.x 30, so the default offset (6,6)
                            // becomes (36,6).
                            sizeOffset.x = (this.parent.objectScreenSize[explorerCamera] - this.sizeLimit) / 2;
                        }
                        break;
                    case "instrument":
                        // Move the label aside when too big, and hide it unless the parent body is
                        // larger than sizeLimit.
                        if (this.parent.objectScreenSize[explorerCamera] > this.sizeLimit) {
                            sizeOffset.x = (this.parent.objectScreenSize[explorerCamera] - this.sizeLimit) / 2;
                        }
                        // A parent with no parent of its own is never hidden by this check. Equal
                        // to sizeLimit counts as too small.
                        if (this.parent.parent != null && this.parent.parent.objectScreenSize[explorerCamera] <= this.sizeLimit) {
                            doShowLabel = false;
                        }
                        break;
                    default:
                        // Show unless we are too big
                        if (this.parent.objectScreenSize[explorerCamera] > this.sizeLimit) {
                            doShowLabel = false;
                        }
                        break;
                }
                // While waiting for a selection, show every label except proxy labels
                doShowLabel = doShowLabel || (ToolsManager.Get().isWaitingForSelection && this.behavior != "proxy");
            }
            return doShowLabel;
        }

        /// <summary>
        /// Check if our calculated display distance is closer than whatever other system
        /// object is picked at the label's screen position.
        /// </summary>
        /// <param name="doShowLabel">Result of the behavior check.</param>
        /// <param name="explorerCamera">The camera we are testing against.</param>
        /// <returns>True if the label should show and is not occluded.</returns>
        bool UpdateOcclusion(bool doShowLabel, Explorer.Camera.Camera explorerCamera) {
            // Don't perform the normal, probably rather expensive occlusion check if
            // we already decided we can't see this label.
            if (doShowLabel) {
                var viewportPoint = this.parent.normalizedScreenCoordinates[explorerCamera];
                Vector3 pickPoint;
                SystemObject so;
                var pickedObject = explorerCamera.ViewportPick(viewportPoint, out pickPoint, out so);
                // Picking our own object, or nothing, never occludes the label.
                if (pickedObject && so != this.parent) {
                    // Equal distances count as visible. Only a hit strictly nearer than our
                    // display distance hides the label.
                    doShowLabel &= pickPoint.magnitude >= this.parent.displayDistance[explorerCamera]; // Show if our object's occlusion is closer
                }
            }
            return doShowLabel;
        }

        /// <summary>
        /// Actually display the system object label (via an internal proxy)
        /// </summary>
        /// <param name="explorerCamera">The camera the label is rendered for.</param>
        /// <param name="sizeOffset">Additional offset added to the label's offset.</param>
        /// <param name="normalizedScreenPosition">Screen position of the system object.</param>
        /// <param name="show">This is set to true if we are clearly supposed to be seeing this label.</param>
        /// <param name="notOccluded">True if the label is not occluded by another object.</param>
        void UpdateLabel(Explorer.Camera.Camera explorerCamera, Vector2 sizeOffset, Vector3 normalizedScreenPosition, bool show, bool notOccluded) {

            // The 3D label ignores occlusion except in dome mode, while isActive below always
            // respects it.
            this._label.is3DActive = show;
            if (SettingsManager.Get().viewMode == "dome") {
                this._label.is3DActive = this._label.is3DActive && notOccluded;
            }

            this._label.scale = 250;
            this._label.isActive = show && notOccluded;
            // An empty displayText falls back to the parent's display name.
            this._label.displayText = this.displayText == string.Empty ? this.parent.displayName : this.displayText;
            this._label.offset = this.offset + sizeOffset;
            this._label.normalizedScreenPosition = normalizedScreenPosition;
            // The hint is reset every frame, so it only shows while the conditions below hold.
            this._label.additionalText = null;

            // The zoom hint appears only on the selected, approachable, interactive object while
            // its screen size is under 20.
            if (this.interactive 
                && !this.parent.isUnapproachable 
                && this.parent == SelectionManager.Get().selected 
                && this.parent.objectScreenSize[explorerCamera] < 20) 
            {
                this._label.additionalText = " (click to zoom)";
            }

            this._label.ManualUpdate(explorerCamera);
        }

        void OnMouseOver(Explorer.Camera.Camera explorerCamera) {
            // Hover over other interface elements takes priority, and non-interactive or
            // unapproachable labels never claim the mouse.
            if (!InterfaceManager.Get().hasHover && interactive && !parent.isUnapproachable) {
                explorerCamera.TryToSetAsObjectUnderMouse(parent, parent.realDistance[explorerCamera]);
            }
        }

        /// <summary>
        /// Determine how opaque this label should be rendered and apply its color.
        /// </summary>
        /// <param name="explorerCamera">The camera the label is rendered for.</param>
        /// <param name="doShowLabel">Whether the label should currently be shown.</param>
        void UpdateAlpha(Explorer.Camera.Camera explorerCamera, bool doShowLabel) {

            // The fade step is fadeSpeed * dt, and Mathf.Lerp clamps it to 1. Example: fadeSpeed
            // 10, dt 0.016 gives 0.16, so from 0 toward 0.5 the first frame reaches 0.08. When
            // fadeSpeed * dt is 1 or more, the target is reached at once.
            float dt = DeltaTimeManager.dt;
            float realAlpha = this.alpha[explorerCamera];

            if (doShowLabel) {

                // Custom operations for manual alpha adjustment
                if (this.dontTouchMyAlpha || this.parent.isHighlighted[explorerCamera] || SelectionManager.Get().selected == this.parent || forceHighlight) {
                    // Preserved, highlighted, selected or force-highlighted labels jump straight
                    // to full opacity with no fade.
                    realAlpha = 1.0f;
                }
                else if (!interactive || this.parent.isUnapproachable) {
                    // Disabled labels settle at half the camera's disabledAlphaModifier. Example:
                    // a modifier of 0.6 settles at 0.3.
                    realAlpha = Mathf.Lerp(realAlpha, 0.5f * explorerCamera.settings.disabledAlphaModifier, this.fadeSpeed * dt);
                }
                else {
                    // Normal labels settle at half of alphaModifier, so the default 1 gives 0.5.
                    realAlpha = Mathf.Lerp(realAlpha, 0.5f * this.alphaModifier, this.fadeSpeed * dt);
                }
            }
            else {
                realAlpha = Mathf.Lerp(realAlpha, 0, this.fadeSpeed * dt);
            }

            if (SelectionManager.Get().selected == this.parent) {
                // The selection tint replaces the configured RGB, but opacity still scales by
                // color.a below.
                this.actualColor = Color.cyan;
            }
            else {
                this.actualColor = this.color;
            }

            // The final opacity is the faded value times the configured alpha. Example: 0.5 and
            // color.a 0.8 give 0.4.
            this.actualColor.a = realAlpha * this.color.a;

            this._label.color = this.actualColor;
            // Stored per camera so the next frame lerps on from here without disturbing other
            // cameras.
            this.alpha[explorerCamera] = realAlpha;
        }
    }
}
