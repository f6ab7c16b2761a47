/*
 * Anchors text labels and image labels to points on the parent object's surface, then positions,
 * fades and hides them on each camera update. Placemarks can be added by latitude and longitude in
 * degrees, which are turned into a local vector in units of the parent's objectRadius. They can
 * also be added by that local vector directly. PostCameraUpdate turns each local point into a
 * world anchor and a viewport position through the primary Unity camera, and then lets each
 * placemark ease its own alpha. Activate and Deactivate switch every label, while DestroyPlacemark
 * and the lookups go by id across both lists. Clicking a placemark runs its script with
 * placemarkId set to its id.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Common.Xml;


using Explorer.Camera;

namespace Explorer.Objects
{
    public class PlacemarkContainer : Component
    {
        /// <summary>
        /// A screen text label anchored at localPos, a point in the parent's local frame in units
        /// of the parent's objectRadius, with a script to run on click.
        /// </summary>
        public class TextPlacemark : IDisposable
        {
            public Label            label;
            public UnityEngine.Vector3 localPos;
            /// <summary>
            /// When set, the container's next active camera update shifts this label right by half
            /// the image's pixel width and then clears the field, so each assignment shifts the
            /// label once.
            /// </summary>
            public ImagePlacemark   imagePlacemark;
            public Explorer.Document.WeakDocument parentDocument;
            public string           onClickScriptId;

            protected bool          disposed = false;

            /// <summary>
            /// Upper bound of the fade, which PostCameraUpdate eases toward while the label should
            /// be shown.
            /// </summary>
            public float maxAlpha = 1.0f;

            private string _id = string.Empty;
            public string id
            {
                get { return _id; }
            }

            public TextPlacemark(string id,
                                string text,
                                UnityEngine.Vector3 localPos,
                                Explorer.Document.Document inParentDocument,
                                string onClickScriptId)
            {
                this._id = id;
                label = new Label(text);
                label.displayText = text;
                // The label reports hovering through this delegate, and OnMouseOver then checks
                // the mouse button itself.
                label.onMouseOverDelegate = OnMouseOver;
                this.localPos = localPos;
                this.parentDocument = inParentDocument;

                this.onClickScriptId = onClickScriptId;
            }

            public void OnMouseOver(Explorer.Camera.Camera explorerCamera)
            {
                // Fires on every hover call made while button 0 is down, and the script sees
                // placemarkId as this placemark's id.
                if (InputManager.Get().mouseButtonDown[0] == true)
                    Document.Helper.ExecuteScriptWithVariable(onClickScriptId, parentDocument, "placemarkId", id);
            }

            public void PostCameraUpdate(Explorer.Camera.Camera explorerCamera, bool parentIsSuppressingChildren)
            {
                // Alpha and scale are driven only by the camera whose id is "main". Other cameras
                // get only ManualUpdate, with whatever alpha the main pass left.
                if (explorerCamera.id == "main")
                {
                    float deltaTime = Common.Time.DeltaTimeManager.dt;
                    // The label is shown only when the camera settings enable labels, the picked
                    // geometry does not cover the point, and the parent is not suppressing its
                    // children.
                    bool shouldBeOn = explorerCamera.settings.doShowLabels
                                    && PlacemarkContainer.IsNotOccluded(explorerCamera, label.normalizedScreenPosition)
                                    && (parentIsSuppressingChildren == false);

                    Color color = label.guiText.material.color;
                    float alpha = color.a;
                    // Mathf.Lerp clamps t to 0..1, so this eases alpha by a share of the gap that
                    // depends on frame time. With dt 0.02, t is 0.2 and alpha goes from 0 to 0.2
                    // of maxAlpha in one frame. At dt 0.1 or more it jumps straight to the target.
                    if (shouldBeOn)
                        alpha = Mathf.Lerp(alpha, maxAlpha, 10.0f * deltaTime);
                    else
                        alpha = Mathf.Lerp(alpha, 0.0f, 10.0f * deltaTime);

                    // Reset on every main-camera pass, so a scale set elsewhere does not last past
                    // this update.
                    label.scale = 250.0f;
                    label.color = new Color(color.r, color.g, color.b, alpha);
                }

                // Runs for every camera, including cameras other than "main".
                label.ManualUpdate(explorerCamera);
            }

            #region Construction And Destruction

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The flag makes repeat calls do nothing, and the label and document reference are
            /// released only on the Dispose() path.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if(!disposed)
                {
                    if(disposing)
                    {
                        label.Dispose();
                        parentDocument = null;
                    }

                    disposed=true;
                }
            }

            #endregion
        }

        /// <summary>
        /// The image counterpart of TextPlacemark. It has the same anchoring and click script, plus
        /// a pixel offset applied after projection, and it writes its alpha to the guiTexture
        /// directly.
        /// </summary>
        public class ImagePlacemark : IDisposable
        {
            private string  _id = string.Empty;
            public string id { get { return _id; } }

            private string _textureId = string.Empty;
            public string textureId
            {
                get { return _textureId; }
                set { _textureId = value; }
            }

            public ImageLabel imageLabel;
            /// <summary>
            /// Passes straight through to the image label. The container reads its x to push a
            /// linked text label beside the image.
            /// </summary>
            public UnityEngine.Vector2 pixelSize
            {
                get { return imageLabel.pixelSize; }
                set { imageLabel.pixelSize = value; }
            }
            public UnityEngine.Vector3 localPos;
            public Explorer.Document.WeakDocument parentDocument;
            public string onClickScriptId;

            protected bool          disposed = false;

            public float maxAlpha = 1.0f;

            /// <summary>
            /// A pixel offset that the container divides by screen size, so x 20 on a
            /// 1000-pixel-wide screen adds 0.02 in viewport units.
            /// </summary>
            public UnityEngine.Vector3 offset = UnityEngine.Vector3.zero;

            public ImagePlacemark(string id,
                                UnityEngine.Vector3 localPos,
                                Explorer.Document.Document inParentDocument,
                                string onClickScriptId)
            {
                this._id = id;
                this.imageLabel = new ImageLabel();
                this.localPos = localPos;
                this.imageLabel.onMouseOverDelegate = OnMouseOver;
                this.parentDocument = inParentDocument;

                this.onClickScriptId = onClickScriptId;
            }

            public void OnMouseOver(Explorer.Camera.Camera explorerCamera)
            {
                if (InputManager.Get().mouseButtonDown[0] == true)
                    Document.Helper.ExecuteScriptWithVariable(onClickScriptId, parentDocument, "placemarkId", id);
            }

            public void PostCameraUpdate(Explorer.Camera.Camera explorerCamera, bool parentIsSuppressingChildren)
            {
                // Unlike the text version, this fades on every camera that calls it, not only
                // "main".
                float deltaTime = Common.Time.DeltaTimeManager.dt;
                bool shouldBeOn = explorerCamera.settings.doShowLabels
                                && PlacemarkContainer.IsNotOccluded(explorerCamera, imageLabel.normalizedScreenPosition)
                                && (parentIsSuppressingChildren == false);

                Color color = imageLabel.guiTexture.color;
                float alpha = color.a;
                if (shouldBeOn)
                    alpha = Mathf.Lerp(alpha, maxAlpha, 10.0f * deltaTime);
                else
                    alpha = Mathf.Lerp(alpha, 0.0f, 10.0f * deltaTime);

                imageLabel.guiTexture.color = new Color(color.r, color.g, color.b, alpha);
            }

            #region Construction And Destruction

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        imageLabel.Dispose();
                        parentDocument = null;
                    }

                    disposed = true;
                }
            }

            #endregion
        }

        /// <summary>
        /// Holds the last state set by Activate or Deactivate, and PostCameraUpdate positions
        /// labels only while it is true.
        /// </summary>
        private bool    _isActive;

        List<TextPlacemark> textPlacemarks;
        public List<ImagePlacemark> imagePlacemarks;

        public PlacemarkContainer(SystemObject parent, string id) : base(parent, id)
        {
            this.textPlacemarks = new List<TextPlacemark>();
            this.imagePlacemarks = new List<ImagePlacemark>();
        }

        public override string TypeName()
        {
            return "PlacemarkContainer";
        }

        /// <summary>
        /// The setter goes through Activate or Deactivate so that every existing label follows the
        /// flag.
        /// </summary>
        public bool isActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (value)
                    Activate();
                else
                    Deactivate();
            }
        }

        public void Activate()
        {
            this._isActive = true;
            foreach (TextPlacemark textPlacemark in textPlacemarks)
            {
                // Text labels carry both a 2D and a 3D active flag, while image labels have only
                // one.
                textPlacemark.label.isActive = this._isActive;
                textPlacemark.label.is3DActive = this._isActive;
            }
            foreach (ImagePlacemark imagePlacemark in imagePlacemarks)
            {
                imagePlacemark.imageLabel.isActive = this._isActive;
            }
        }

        public void Deactivate()
        {
            this._isActive = false;
            foreach (TextPlacemark textPlacemark in textPlacemarks)
            {
                textPlacemark.label.isActive = this._isActive;
                textPlacemark.label.is3DActive = this._isActive;
            }
            foreach (ImagePlacemark imagePlacemark in imagePlacemarks)
            {
                imagePlacemark.imageLabel.isActive = this._isActive;
            }
        }

        /// <summary>
        /// location.x and location.y are degrees, turned into radians and passed with zero altitude
        /// to the parent's reference ellipsoid. Dividing by objectRadius stores the point in radius
        /// units, which PostCameraUpdate multiplies back. Returns null and adds nothing when the
        /// parent has no spheroid body.
        /// </summary>
        public TextPlacemark AddTextPlacemark(string id, Vector2 location, string text, Explorer.Document.Document parentDocument, string onClickScriptId)
        {
            BaseSpheroidBody spheroidBody = parent.GetSpheroidBody();
            if (spheroidBody != null)
            {
                UnityEngine.Vector3 location3 = (UnityEngine.Vector3)(spheroidBody.referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d((double)(location.x * Mathf.Deg2Rad), (double)(location.y * Mathf.Deg2Rad), 0.0)) / (double)parent.objectRadius);
                return AddTextPlacemark(id, location3, text, parentDocument, onClickScriptId);
            }
            else
                return null;
        }

        /// <summary>
        /// The filename argument becomes the label text. New text labels take the container's
        /// current active state.
        /// </summary>
        public TextPlacemark AddTextPlacemark(string id, UnityEngine.Vector3 location, string filename, Explorer.Document.Document parentDocument, string onClickScriptId)
        {
            TextPlacemark textPlacemark = new TextPlacemark(id, filename, location, parentDocument, onClickScriptId);
            textPlacemark.label.isActive = this._isActive;
            textPlacemarks.Add(textPlacemark);
            return textPlacemark;
        }

        public ImagePlacemark AddImagePlacemark(string id, Vector2 location, Explorer.Document.Document parentDocument, string onClickScriptId)
        {
            BaseSpheroidBody spheroidBody = parent.GetSpheroidBody();
            if (spheroidBody != null)
            {
                UnityEngine.Vector3 location3 = (UnityEngine.Vector3)(spheroidBody.referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d((double)(location.x * Mathf.Deg2Rad), (double)(location.y * Mathf.Deg2Rad), 0.0)) / (double)parent.objectRadius);
                return AddImagePlacemark(id, location3, parentDocument, onClickScriptId);
            }
            else
                return null;
        }

        public ImagePlacemark AddImagePlacemark(string id, UnityEngine.Vector3 location, Explorer.Document.Document parentDocument, string onClickScriptId)
        {
            ImagePlacemark imagePlacemark = new ImagePlacemark(id, location, parentDocument, onClickScriptId);
            // Image labels start inactive whatever the container's state, and the next
            // PostCameraUpdate with the container active turns them on.
            imagePlacemark.imageLabel.isActive = false;
            imagePlacemarks.Add(imagePlacemark);
            return imagePlacemark;
        }

        #region Visiblity

        /// <summary> Entry point when there is no camera update. </summary>
        public override void ForceHide()
        {
            // Only deactivates the labels, leaving _isActive and alpha untouched, so a later
            // active camera update shows them again. Logs once per text placemark.
            foreach (TextPlacemark textPlacemark in textPlacemarks)
            {
                textPlacemark.label.isActive = false;
                Console.Log("force hide!", false);
            }

            foreach (ImagePlacemark imagePlacemark in imagePlacemarks)
            {
                imagePlacemark.imageLabel.isActive = false;
            }
        }

        

        /// <summary>
        /// Runs per camera. With rendering off, labels are deactivated but still updated so their
        /// alpha keeps easing. With rendering on and the container active, each label is
        /// re-anchored and projected before its own update. Otherwise nothing is changed.
        /// </summary>
        public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
        {
            bool parentIsSuppressingChildren = parent.isSuppressingChildren[explorerCamera];

            if (!doRender)
            {
                foreach (TextPlacemark textPlacemark in textPlacemarks)
                {
                    textPlacemark.label.isActive = false;
                    textPlacemark.PostCameraUpdate(explorerCamera,parentIsSuppressingChildren);
                }
                foreach (ImagePlacemark imagePlacemark in imagePlacemarks)
                {
                    imagePlacemark.imageLabel.isActive = false;
                    imagePlacemark.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);
                }
            }
            else if (_isActive)
            {
                UnityEngine.Camera unityCamera = Application.Get().primaryCamera;
                foreach (TextPlacemark textPlacemark in textPlacemarks)
                {
                    textPlacemark.label.isActive = true;
                    textPlacemark.label.is3DActive = true;
                    // The world anchor is the parent's position plus localPos rotated by the
                    // parent's transform and scaled by objectRadius. For example, localPos (0,1,0)
                    // with radius 6371 sits 6371 units along the parent's rotated up axis.
                    textPlacemark.label.position = parent.worldPosition + (Vector3d)(parent.transform.TransformDirection(textPlacemark.localPos) * parent.objectRadius);
                    if (parent != null)
                    {
                        // In "sphere" view mode the label is oriented about the parent's centre
                        // and up. In any other mode it is flipped in X and oriented about the
                        // camera.
                        if(SettingsManager.Get().viewMode == "sphere")
                        {
                            textPlacemark.label.originPosition = parent.worldPosition;
                            textPlacemark.label.originUp = (Vector3d)parent.gameObject.transform.up;
                        }
                        else
                        {
                            textPlacemark.label.flipX = true;
                            textPlacemark.label.originPosition = (Vector3d)explorerCamera.position;
                            textPlacemark.label.originUp = (Vector3d)explorerCamera.transform.up;
                        }
                    }
                    // Projected through the primary Unity camera. The z of the result is depth in
                    // front of that camera, which IsNotOccluded compares with the pick hit.
                    textPlacemark.label.normalizedScreenPosition = unityCamera.WorldToViewportPoint(parent.transform.TransformPoint(textPlacemark.localPos));
                    if (textPlacemark.imagePlacemark != null)
                    {
                        // A one-time shift that makes room for the linked image. Clearing the link
                        // stops it from adding up every frame.
                        textPlacemark.label.offset = textPlacemark.label.offset + new UnityEngine.Vector2(textPlacemark.imagePlacemark.pixelSize.x / 2.0f, 0.0f);
                        textPlacemark.imagePlacemark = null;
                    }
                    textPlacemark.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);
                }
                foreach (ImagePlacemark imagePlacemark in imagePlacemarks)
                {
                    imagePlacemark.imageLabel.isActive = true;
                    imagePlacemark.imageLabel.normalizedScreenPosition = unityCamera.WorldToViewportPoint(parent.transform.TransformPoint(imagePlacemark.localPos));
                    // The pixel offset is added only to x and y, so the depth used for the
                    // occlusion test is unchanged.
                    imagePlacemark.imageLabel.normalizedScreenPosition = imagePlacemark.imageLabel.normalizedScreenPosition + new Vector3(imagePlacemark.offset.x / Screen.width, imagePlacemark.offset.y / Screen.height, 0.0f);
                    imagePlacemark.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);

                }
            }
        }

        /// <summary>
        /// One id can be present in both lists, and each match is removed and disposed. An unknown
        /// id does nothing.
        /// </summary>
        public void DestroyPlacemark(string id)
        {
            TextPlacemark textPlacemark = GetTextPlacemarkById(id);
            ImagePlacemark imagePlacemark = GetImagePlacemarkById(id);

            if (textPlacemark != null)
            {
                this.textPlacemarks.Remove(textPlacemark);
                textPlacemark.Dispose();
            }
            if (imagePlacemark != null)
            {
                this.imagePlacemarks.Remove(imagePlacemark);
                imagePlacemark.Dispose();
            }
        }

        /// <summary>
        /// Picks at the label's viewport position. With no hit the point counts as visible. With a
        /// hit it is visible only when the hit's magnitude exceeds the label's depth: a depth of
        /// 100 with a hit at 80 means something nearer covers it.
        /// </summary>
        protected static bool IsNotOccluded(Explorer.Camera.Camera explorerCamera, UnityEngine.Vector3 normalizedScreenPosition)
        {
            bool notOccluded = true;
            UnityEngine.Vector3 pickPosition;
            SystemObject systemObject;
            bool pick = explorerCamera.ViewportPick(normalizedScreenPosition, out pickPosition, out systemObject);
            if (pick)
                notOccluded = pickPosition.magnitude > normalizedScreenPosition.z;
            return notOccluded;
        }

        #endregion

        /// <summary>
        /// Disposes every placemark and then drops both lists. base.Dispose runs on every call,
        /// including repeat calls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                if(textPlacemarks != null)
                {
                    foreach(TextPlacemark textPlacemark in textPlacemarks)
                    {
                        textPlacemark.Dispose();
                    }
                }
                if (imagePlacemarks != null)
                {
                    foreach (ImagePlacemark imagePlacemark in imagePlacemarks)
                    {
                        imagePlacemark.Dispose();
                    }
                }

                textPlacemarks = null;
                imagePlacemarks = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A linear scan that returns the first match or null, so with duplicate ids the later
        /// entries are never found.
        /// </summary>
        public TextPlacemark GetTextPlacemarkById(string thisId)
        {
            for (int i = 0; i < textPlacemarks.Count; ++i)
                if (textPlacemarks[i].id == thisId)
                    return textPlacemarks[i];

            return null;
        }

        /// <summary>
        /// The same first-match linear scan, over the image placemarks.
        /// </summary>
        public ImagePlacemark GetImagePlacemarkById(string thisId)
        {
            for (int i = 0; i < imagePlacemarks.Count; ++i)
                if (imagePlacemarks[i].id == thisId)
                    return imagePlacemarks[i];

            return null;
        }

    }
}
