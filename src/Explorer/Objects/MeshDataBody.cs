/*
 * Loads one mesh out of a downloaded asset bundle and renders it under the parent object with a
 * cube map's materials. Update drives a staged sequence: while Waiting it starts the download once
 * the parent is unsuppressed, visible and animating. The download callbacks move it to Loading or
 * back to Waiting. In Loading it polls the asynchronous asset request and applies the mesh, and in
 * Done it keeps the cube map updating. StartDownload is also exposed to scripts, and the data map
 * is held only weakly.
 */
using System;

using UnityEngine;

using Common.Xml;

using CubeSphere;

using EcmaScript;

using Explorer.Camera;
using Explorer.Document;
using Explorer.Document.Content;

namespace Explorer.Objects
{
    public class MeshDataBody : Component
    {
        /// <summary>
        /// Update moves forward through these stages, and only a failed download moves back, to
        /// Waiting.
        /// </summary>
        public enum Stage
        {
            /// <summary>
            /// Initial state immediately after construction. Waiting to start a mesh load.
            /// </summary>
            Waiting,
            /// <summary>
            /// Waiting on DownloadManager to retrieve an AssetBundle needed by the mesh.
            /// </summary>
            Downloading,
            /// <summary>
            /// Waiting for an asynchronous asset load.
            /// </summary>
            Loading,
            /// <summary>
            /// Done.
            /// </summary>
            Done
        }

        private string _assetBundleUrl;
        [ExposedMember]
        public string assetBundleUrl
        {
            get { return _assetBundleUrl; }
        }

        private string _assetName;
        [ExposedMember]
        public string assetName
        {
            get { return _assetName; }
        }

        /// <summary>
        /// When set, the Done stage rescales the mesh object by 1/objectRadius every frame.
        /// </summary>
        [ExposedMember]
        public bool dontNormalizeUnits;

        private MeshDataBody.Stage _stage;
        public MeshDataBody.Stage stage
        {
            get { return _stage; }
        }

        private AssetBundle assetBundle;
        private AssetBundleRequest assetRequest;

        private GameObject gameObject;
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;

        private WeakCubeMap cubeMap;

        /// <summary>
        /// Held weakly so this body does not keep the data map alive. The getter returns null once
        /// the map is collected or disposed.
        /// </summary>
        private System.WeakReference _dataMap;
        public DataMap dataMap
        {
            get
            {
                if (_dataMap == null || (!_dataMap.IsAlive) || _dataMap.Target == null || ((DataMap)_dataMap.Target).isDisposed)
                    return null;

                return (DataMap)_dataMap.Target;
            }
        }

        #region Construction and Destruction

        public MeshDataBody(SystemObject parent,
                            string id,
                            string assetBundleUrl,
                            string assetName,
                            CubeMap cubeMap,
                            DataMap dataMap)
            : base(parent, id)
        {
            this._assetBundleUrl = assetBundleUrl;
            this._assetName = assetName;
            this._dataMap = new System.WeakReference(dataMap);

            this.cubeMap = cubeMap;

            // Built in the constructor so that Hide, Show and isVisible have a renderer before any
            // mesh arrives.
            BuildGameObject();
        }

        public override string TypeName()
        {
            return "MeshDataBody";
        }

        private void BuildGameObject()
        {
            gameObject = new GameObject(parent.id + " Mesh Data Body");
            // A child of the parent with an identity local transform, so mesh vertices are placed
            // in the parent's frame.
            gameObject.transform.parent = parent.transform;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.transform.localScale = Vector3.one;

            meshFilter = gameObject.AddComponent<MeshFilter>();
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        protected override void Dispose(bool disposing)
        {
            // Unity objects are destroyed on the first call whatever the value of disposing.
            // Managed references are cleared only when disposing.
            if (!disposed)
            {
                UnityEngine.Object.Destroy(meshRenderer);
                UnityEngine.Object.Destroy(meshFilter);
                UnityEngine.Object.Destroy(gameObject);
                if (assetBundle != null)
                    UnityEngine.Object.Destroy(assetBundle);

                assetRequest = null;

                if (disposing)
                {
                    _dataMap = null;
                    cubeMap = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion



        #region Visibility

        public override void Hide()
        {
            meshRenderer.enabled = false;
        }

        public override void Show()
        {
            meshRenderer.enabled = true;
        }

        public override bool isVisible
        {
            get { return meshRenderer.enabled; }
        }

        #endregion



        #region Update

        public override void Update()
        {
            switch (_stage)
            {
                case Stage.Waiting:
                    {
                        // Checked every frame while Waiting, so a download that failed is retried
                        // here once the parent's conditions hold.
                        if ((!parent.isSuppressedAtAll) && parent.isVisibleAtAll && parent.animationIsActive)
                            StartDownload();
                    }
                    break;
                // Nothing to do here, because the download callbacks move the stage on.
                case Stage.Downloading:
                    {
                    }
                    break;
                case Stage.Loading:
                    {
                        // Polls the asynchronous load started in OnBundleDownloadDone.
                        if (assetRequest.isDone)
                            ApplyMesh();
                    }
                    break;
                // The cube map keeps updating every frame. With dontNormalizeUnits set, a parent
                // radius of 4 gives a local scale of 0.25.
                case Stage.Done:
                    {
                        ((CubeMap)cubeMap).Update();

                        if (dontNormalizeUnits)
                            gameObject.transform.localScale = Vector3.one / parent.objectRadius;
                    }
                    break;

                default:
                    break;
            }
        }

        [ExposedFunction]
        public void StartDownload()
        {
            // The guard and the stage change mean repeated calls queue at most one download until
            // a failure resets the stage to Waiting.
            if (stage == Stage.Waiting)
            {
                DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.Urgent, _assetBundleUrl, null, OnBundleDownloadDone, OnBundleDownloadFail, 3, false);
                _stage = Stage.Downloading;
            }
        }

        private void OnBundleDownloadDone(Download download, WWW webObject)
        {
            assetBundle = webObject.assetBundle;
            // Requests the asset named assetName as a Mesh, and Update polls the request while
            // Loading.
            assetRequest = assetBundle.LoadAsync(assetName, typeof(Mesh));

            _stage = Stage.Loading;
        }

        private void OnBundleDownloadFail(Download download)
        {
            // Back to Waiting, so Update can start the download again.
            _stage = Stage.Waiting;
        }

        private void ApplyMesh()
        {
            Mesh newMesh = assetRequest.asset as Mesh;

            // If the asset is missing or not a Mesh, neither mesh nor materials are applied, but
            // the stage still reaches Done.
            if (newMesh != null)
            {
                // Only once a mesh exists is the cube map switched to urgent texture downloads,
                // and its material set becomes the renderer's materials.
                meshFilter.mesh = newMesh;
                
                ((CubeMap)cubeMap).downloadPriority = DownloadPriority.Urgent;
                ((CubeMap)cubeMap).doDownloadTextures = true;

                meshRenderer.materials = ((CubeMap)cubeMap).materialSet.materials;
            }

            // Unload(false) releases the bundle but keeps the loaded mesh. Clearing the field
            // stops Dispose from destroying the bundle a second time.
            assetBundle.Unload(false);
            assetBundle = null;
            assetRequest = null;

            _stage = Stage.Done;
        }

#endregion

#region Special Effect API Methods

        [ExposedFunction]
        public void ChangeShaderDefinition(string shader)
        {
        }

#endregion
    }
}
