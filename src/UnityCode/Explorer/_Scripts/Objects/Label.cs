/*
 * Label keeps one piece of text on screen in two forms. A GUIText sits at a normalized screen
 * position. In "dome" and "sphere" view modes there is also a free-standing TextMesh, placed in
 * world space and turned toward an origin point. Both constructors build the objects and then call
 * ResetFont, which creates the GUIText. Each camera pass runs PostCameraUpdate, then ManualUpdate,
 * which hides the GUIText, works out its screen rectangle and, if visible, adds it to
 * LabelConflictManager's renderedLabels. The text shows again only once enableDraw runs. The
 * conflict fields (conflictlabel, conflictWidth, conflictoffset, conflictGroup) are appended to
 * the text, added to the width and offset, and used to leave the group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Explorer;
using Explorer.Camera;

namespace Explorer.Objects
{
	/*
	 * A Label is a GUIText placed in normalized screen coordinates, with an optional
	 * 3D text mesh for dome and sphere views.
	 */
	public class Label : AbstractObject, IComparable
	{
		[EcmaScript.ExposedMember] public bool isActive = true;     // Whether this label should check for rendering or not

        /// <summary>
        /// Sets the active state of the 3D text object on each ManualUpdate in dome and sphere
        /// modes.
        /// </summary>
        public bool is3DActive = true;

		/// <summary>
		/// When true, PostCameraUpdate does nothing, so the owner must call ManualUpdate itself.
		/// </summary>
		public bool updateManuallyOnly = false;

		/// <summary>
		/// World position of the 3D text, passed to WorldTransform.Transform; the origin fields
		/// below only set which way the text faces.
		/// </summary>
		public Vector3d position = Vector3d.zero;
		public Vector3d originPosition = Vector3d.zero;
		public Vector3d originUp = new Vector3d(0.0, 1.0, 0.0);

		/// <summary>
		/// Size of the 3D text; dome mode overwrites it on every ManualUpdate from the
		/// world-transform scale.
		/// </summary>
		public float scale = 1.0f;

		[EcmaScript.ExposedMember] public float minOffset; // Minimum number of pixels this label must be offset from its object

		private string displayText_;
        private string additionalText_;

		public bool flipX = false;

		private float _maximumAlpha = 1.0f;       // The maximum amount of alpha to apply to the text.

		/// <summary>
		/// Set to half the size of an "M" in the current font, e.g. an "M" of 14x16 pixels gives
		/// (7, 8); it is zero in dome and sphere modes.
		/// </summary>
		private Vector2 baseOffset;               // The base offset of the label when drawing.  This is relative to the font size.
		public  Vector2 conflictoffset = Vector2.zero; // The offset from a conflict group if any.

		private Rect screenRect = new Rect(0,0,0,0);
		private string _font = "HelveticaNeueBold 14";

		// Return the displayed text
		[EcmaScript.ExposedMember]
		public string displayText
		{
			get { return displayText_; }

			set {
				displayText_ = value;

                // textMesh exists only when the label was built in dome or sphere mode, so it is
                // null otherwise.
                if (textMesh != null)
                {
                    // The mesh shows the same combined string as the GUIText: display text, then
                    // conflict text, then additional text.
                    textMesh.text = displayText_ + (conflictlabel ?? String.Empty) + (additionalText_ ?? String.Empty);
                }
			}
		}

        [EcmaScript.ExposedMember]
        public string additionalText
        {
            get { return additionalText_; }

            set 
            {
                additionalText_ = value;

                if (textMesh != null)
                {
                    textMesh.text = displayText_ + (conflictlabel ?? String.Empty) + (additionalText_ ?? String.Empty);
                }
            }
        }

		// Input normalized screen coordinates, from (0,0) at bottom left to (1,1) at top right
		[EcmaScript.ExposedMember]
		public Vector3 normalizedScreenPosition
		{
			get { return transform.localPosition; }
			
			set {
				transform.localPosition = new Vector3(value.x, value.y, value.z);
			}
		}

		// Base offset, as seen on the screen.  This does not include conflictoffset.
		[EcmaScript.ExposedMember]
		public Vector2 offset
		{
			get { return baseOffset; }

			set {
				baseOffset = value;
			}
		}

		// Get/set color
		[EcmaScript.ExposedMember]
		public Color color
		{
			// Reads the GUIText material, so the value follows ChangeFont, which resets it to
			// white.
			get { return guiText.material.color; }
			
			set {
			    if (SettingsManager.Get().viewMode == "dome" || SettingsManager.Get().viewMode == "sphere")
			    {
                    // Only the dome and sphere constructors create these components.
                    meshRenderer.material.color = value;
                    textMesh.font.material.color = value;
                }
				guiText.material.color = value;

				// Remembers the alpha set here; ChangeFont's white reset does not change it.
				_maximumAlpha = value.a;
			}
		}

		public float maximumAlpha
		{
			get { return _maximumAlpha; }
		}

		[EcmaScript.ExposedMember] public OnMouseOverDelegate onMouseOverDelegate;
		public delegate void OnMouseOverDelegate(Camera.Camera explorerCamera);

		// Gameobject to hold the GUIText
		private GameObject gameObject;

        private GameObject gameObject3d;

		// Transform component of the gameobject
		private Transform transform;

		// GUIText component of the game object
		public GUIText guiText;

        public TextMesh textMesh;
        public MeshRenderer meshRenderer;

		public string font
		{
			get { return _font; }
			set { ChangeFont(value); }
		}

		public Label(string name, Transform parent)
		{
			// This constructor parents the label under the given transform; the one-argument
			// version below leaves it unparented and hides it in the hierarchy.
			gameObject = new GameObject(name);
			gameObject.layer = (int)Layers.Label;

			transform = gameObject.transform;
			transform.parent = parent;
			transform.position = Vector3.zero;

            if (SettingsManager.Get().viewMode == "dome" || SettingsManager.Get().viewMode == "sphere")
            {
                gameObject3d = new GameObject(name + "3D");
                gameObject3d.layer = (int)Layers.Planets3D;

                textMesh = gameObject3d.AddComponent<TextMesh>();
                meshRenderer = gameObject3d.AddComponent<MeshRenderer>();

                gameObject3d.transform.parent = null; // Our parentage is by placement, not Unity's norms
            }

			// Must run after textMesh is created, because ChangeFont writes to textMesh in dome
			// and sphere modes, and this is what creates guiText.
			ResetFont();
		}

        public Label(string name)
        {
            gameObject = new GameObject(name);
            gameObject.layer = (int)Layers.Label;
            gameObject.hideFlags = HideFlags.HideInHierarchy;

            transform = gameObject.transform;
            transform.position = Vector3.zero;

            if (SettingsManager.Get().viewMode == "dome" || SettingsManager.Get().viewMode == "sphere")
            {
                gameObject3d = new GameObject(name + "3D");
                gameObject3d.layer = (int)Layers.Planets3D;

                textMesh = gameObject3d.AddComponent<TextMesh>();
                meshRenderer = gameObject3d.AddComponent<MeshRenderer>();

                gameObject3d.transform.parent = null; // Our parentage is by placement, not Unity's norms
            }

            ResetFont();
        }

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// Release unmanaged resources.

				transform = null;

				// The GameObject is always destroyed; the 3D objects are destroyed immediately,
				// and only if the current view mode is dome or sphere.
				UnityEngine.Object.Destroy(guiText);
				UnityEngine.Object.Destroy(gameObject);
				
				if (SettingsManager.Get().viewMode == "dome" || SettingsManager.Get().viewMode == "sphere")
				{
				    UnityEngine.Object.DestroyImmediate(textMesh);
                    UnityEngine.Object.DestroyImmediate(meshRenderer);
                    UnityEngine.Object.DestroyImmediate(gameObject3d);
                }


				// Managed cleanup only: drop the hover callback and leave any conflict group so
				// the conflict manager no longer holds this label.
				if (disposing)
				{
					// Release managed resources.
					onMouseOverDelegate = null;

					// Remove from conflict group
					if (conflictGroup != null)
						conflictGroup.Remove(this);
				}

			}
			// Runs whether or not the label was already disposed.
			base.Dispose(disposing);
		}

		[EcmaScript.ExposedFunction]
		public void ResetFont()
		{
			_font = "HelveticaNeueBold 14";
			// Font name "HelveticaNeueBold 14" is looked up through FontManager by this exact
			// string.
			ChangeFont(_font);
		}

		[EcmaScript.ExposedFunction]
		public void ChangeFont(string fontName)
		{
			// Blow away the old one
			GUIText oldtext = gameObject.GetComponent<GUIText>();
            // Removes the old component immediately so that AddComponent below leaves the object
            // with a single GUIText.
            if (oldtext != null)
                UnityEngine.Object.DestroyImmediate(oldtext);

			_font = fontName;
			GUIStyle matchingGUIStyle = FontManager.Get().GetFontStyleByName(_font);

			guiText = gameObject.AddComponent<GUIText>();
			guiText.font = matchingGUIStyle.font;
			guiText.fontSize = matchingGUIStyle.fontSize;
			guiText.material = guiText.font.material;
			// Color goes back to white on every font change.
			guiText.material.color = Color.white;
			// Halving the "M" size gives a default pixel offset of half a character from the
			// anchor point.
			baseOffset = Vector2.Scale(FontManager.Get().CalculateScreenSize(fontName, "M"), new Vector2(0.5f, 0.5f));


            if (SettingsManager.Get().viewMode == "dome" || SettingsManager.Get().viewMode == "sphere")
            {
                textMesh.font = matchingGUIStyle.font;
                textMesh.fontSize = matchingGUIStyle.fontSize;
                textMesh.text = displayText_ + (conflictlabel ?? String.Empty) + (additionalText_ ?? String.Empty);
                meshRenderer.material = textMesh.font.material;

                // The 3D text is placed by world position, so the screen pixel offset is cleared.
                baseOffset = new Vector2(0.0f, 0.0f);
            }
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if (!updateManuallyOnly)
				ManualUpdate(explorerCamera);
		}

		/// <summary>
		/// Sort key for CompareTo; a smaller value sorts first, e.g. 3 against 10 gives -7, and the
		/// default is the largest int.
		/// </summary>
		public int labelPriority = Int32.MaxValue;

		public int CompareTo(object obj)
		{
			if (obj as Label != null)
				return labelPriority - ((Label) obj).labelPriority;
			throw new Exception(String.Format("Attempted comparison between Label '{0}' and a '{1}'.", displayText, obj.GetType()));
		}

		public string conflictlabel = null;
		public float conflictWidth = 0f;
		public LabelConflictManager.ConflictGroup conflictGroup;

		public void ManualUpdate(Camera.Camera explorerCamera)
		{
			P.C.Start("Label manual update");

			// conflictoffset is added every frame, so a shift written by the conflict manager
			// takes effect on the next update.
			guiText.pixelOffset = baseOffset + conflictoffset; // Conflict offset gets set by conflict manager

			// Choose a threshold after which it essentially doesn't draw, alpha is too low
			float threshold = 0.004f;
		
			// Hidden and emptied at the start of each update; only enableDraw makes it visible
			// again.
			guiText.enabled = false;
			guiText.text = String.Empty;

            // A negative local z means the point is behind the camera; an alpha of 0.004 or below
            // counts as invisible.
            if (isActive && transform.localPosition.z >= 0 && color.a > threshold && doRender)
            {
                // It's in front of us, it's active, it's not transparent
                Rect rt = getScreenRect(explorerCamera);

                // A zero-area rectangle (for example, empty text) is skipped, and only the
                // left-eye camera registers, so in stereo each label is added once per frame.
                if (rt.height * rt.width > 0.0f && explorerCamera.isLeftEye)
                {
                    LabelConflictManager.Get().renderedLabels.Add(this);
                }
            }
            else
            {
                // It's behind us, it's turned off, or it's alpha is too low
                if (conflictGroup != null)
                    conflictGroup.Remove(this);
            }

            if (SettingsManager.Get().viewMode == "dome" || SettingsManager.Get().viewMode == "sphere")
            {
                gameObject3d.SetActive(is3DActive);

                // our text scale
                Vector3 wtScale = Vector3.zero;
                double wtOffset = 0.0;
                float wrtScale = 0.0f, dlWorld = 0.0f;
                
                // orient toward the origin
                if ((originPosition - position) != Vector3d.zero)
                {
                    Vector3d dir = (originPosition - position);
                    if (flipX) 
                        dir = -dir;

                    gameObject3d.transform.localRotation = Quaternion.LookRotation(dir.normalized, originUp);
                }
                else
                {
                    // reset if no origin
                    gameObject3d.transform.localRotation = Quaternion.identity;
                    gameObject3d.transform.localPosition = Vector3d.zero;
                }

                if (SettingsManager.Get().viewMode == "sphere")
                {
                    WorldTransform.Transform(position, explorerCamera.transformOrigin, out wtScale, out wtOffset, out wrtScale, out dlWorld);
                }
                else
                {
                    WorldTransform.Transform(position, explorerCamera.transformOrigin, out wtScale, out wtOffset, out wrtScale, out dlWorld);
                    // Dome-mode size comes from the world-transform scale, e.g. wrtScale 50 gives
                    // scale 1; sphere mode keeps the scale that was already set.
                    scale = wrtScale * 0.02f;
                }

                // base offset to position label
                Vector3 offset = new Vector3(0.25f, 1.0f, 0.0f);

                // shift the + so it sits centered
                if (displayText != null && displayText == "+")
                    offset.Set(-0.5f, 1.0f, 0.0f);

                // scale
                offset *= scale;
                
                gameObject3d.transform.localScale = new Vector3(scale, scale, 1.0f);
                // The anchor offset is scaled and then rotated with the text, e.g. scale 0.5 gives
                // (0.125, 0.5, 0) before rotation; a "+" uses (-0.5, 1, 0) instead.
                gameObject3d.transform.localPosition = wtScale + (gameObject3d.transform.localRotation * offset);
            }

			P.C.End();
		}

		public void enableDraw()
		{
			guiText.enabled = true;
			// Builds the same combined string that getScreenRect measures when correct is true.
			guiText.text = displayText + (conflictlabel ?? String.Empty) + (additionalText ?? String.Empty);
		}

		public Rect getScreenRect(Camera.Camera explorerCamera, bool correct = true)
		{
			Rect rt = new Rect();

			// With correct false, only displayText is measured, and conflictWidth and
			// conflictoffset are left out.
			Vector2 size = FontManager.Get().CalculateScreenSize(_font, correct ? displayText + (conflictlabel ?? String.Empty) + (additionalText ?? String.Empty) : displayText);

			rt.width = size.x + (correct ? conflictWidth : 0f);
			rt.height = size.y;

			Rect pixelViewport = explorerCamera.pixelViewport;

			// Turns the normalized position into pixels, e.g. x = 0.5 with a 1000-pixel viewport
			// at x 0 and offset.x 7 gives 509; offset here is the baseOffset property.
			rt.x = transform.localPosition.x * pixelViewport.width + 2 + pixelViewport.x + offset.x + (correct ? conflictoffset.x : 0f);
			// The rectangle hangs below the anchor, e.g. y = 0.5 with an 800-pixel viewport and a
			// 20-pixel-high text gives 400 - 2 - 20 = 378 before the offsets.
			rt.y = transform.localPosition.y * pixelViewport.height - 2 - rt.height + pixelViewport.y + offset.y + (correct ? conflictoffset.y : 0f);

			return rt;
		}

		public bool UpdateMouseOver(Camera.Camera explorerCamera)
		{
			if (isActive)
			{
				// The rectangle is cached in screenRect and compared against Input.mousePosition,
				// which is in the same bottom-left pixel space.
				screenRect = getScreenRect(explorerCamera);

				if (screenRect.Contains(Input.mousePosition))
				{
					CallOnMouseOverDelegate(explorerCamera);
					return true;
				}
			}

			// An inactive label never reports hover and never calls the delegate.
			return false;
		}

		void CallOnMouseOverDelegate(Camera.Camera explorerCamera)
		{
			if (onMouseOverDelegate != null)
				onMouseOverDelegate(explorerCamera);
		}
	}
}
