namespace Precise
{
    /// <summary>
    /// A UnityAssetBundle.
    /// </summary>
    public class UnityAssetBundle : UnityObject
    {
        /// <summary>
        /// True to ignore the PreciseHeaders, false to use them.
        /// </summary>
        public bool ignoreHeaders = false;
        /// <summary>
        /// The uri of the asset bundle
        /// </summary>
        private string uri;
        /// <summary>
        /// Gets the asset name.
        /// </summary>
        private string assetName;
        /// <summary>
        /// UnityAssetBundle constructor.
        /// </summary>
        /// <param name="uri">The uri of the asset bundle</param>
        /// <param name="assetName">The name of the asset in the asset bundle</param>
        /// <param name="name">The name of the object</param>
        /// <param name="frameName">The name of the frame the object is rotated into</param>
        /// <param name="poseName">The name of the pose the object is translated into</param>
        /// <returns>Returns this constructors for UnityAssetBundle</returns>
        public UnityAssetBundle(string uri, string assetName, string name, string frameName = "", string poseName = "")
            : base(name, frameName, poseName)
        {
            // The base constructor has already created an empty placeholder GameObject under this
            // name. The download callback destroys it and puts the loaded asset in its place.
            this.uri = uri;
            this.assetName = assetName;
            // request a dowload of the asset bundle from the given uri
            DownloadManager.Get().AddDownload(
                DownloadQueueLocation.Immediate,
                DownloadPriority.Urgent,
                this.uri,
                null,
                this.OnAssetBundleDownloadDone,
                null,
                3,
                false
            );
        }

        /// <summary>
        /// Returns a formatted string representation of this object
        /// </summary>
        /// <returns>Returns a string representation of this UnityAssetBundle</returns>
        public override string ToString()
        {
            return string.Format("UnityAssetBundle, uri = '{0:s}', name = '{1:s}', frame = '{2:s}', pose = '{3:s}'", uri, name, frameName, poseName);
        }
        /// <summary>
        /// Parse the XML node for an asset bundle
        /// </summary>
        /// <remarks>
        /// .. code-block:: xml
        /// 
        ///    &lt;unityAssetBundle uri="http://assets.example/models/bundle_windows.unity3d" assetName="bennu_collision" name="bennuCollisionModel" frame="j2000" pose="earthOrbit"&gt;
        /// </remarks>
        /// <param name="rootElem">The asset bundle node from XML</param>
        /// <returns>A UnityAssetBundle object constructed from the values parsed from the XML node</returns>
        public static UnityAssetBundle ParseConstruct(Common.Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                // Only the uri is expanded through UriReplace, and only at parse time, so matching
                // uriReplace entries must already be registered. Frame and pose default to j2000
                // and ssb.
                string uri = UriReplace.Apply(Common.Xml.XmlParser.ParseStringAttribute("uri", rootElem, System.String.Empty));
                string assetName = Common.Xml.XmlParser.ParseStringAttribute("assetName", rootElem, System.String.Empty);
                string name = Common.Xml.XmlParser.ParseStringAttribute("name", rootElem, System.String.Empty);
                // The object name falls back to assetName when the attribute is absent.
                if (name == System.String.Empty) name = assetName;
                string frameName = Common.Xml.XmlParser.ParseStringAttribute("frame", rootElem, "j2000");
                string poseName = Common.Xml.XmlParser.ParseStringAttribute("pose", rootElem, "ssb");
                // Both uri and assetName are required; otherwise no object is made and no download
                // is started.
                if (uri != System.String.Empty && assetName != System.String.Empty)
                {
                    UnityAssetBundle unityAssetBundle = new UnityAssetBundle(uri, assetName, name, frameName, poseName);
                    // ignoreHeaders set here is read by the download callback, not by the
                    // constructor. LoadPostProcess is not called here; the callback calls it once
                    // the loaded asset replaces the placeholder.
                    unityAssetBundle.ParseUpdate(rootElem);
                    return unityAssetBundle;
                }
            }
            return null;
        }
        public override void ParseUpdate(Common.Xml.XmlElement rootElem)
        {
            // Base parsing collects the operator sections first. If the attribute is absent,
            // ignoreHeaders keeps its current value.
            base.ParseUpdate(rootElem);
            if (rootElem != null)
            {
                this.ignoreHeaders = Common.Xml.XmlParser.ParseBoolAttribute("ignoreHeaders", rootElem, this.ignoreHeaders);
            }
        }
        /// <summary>
        /// Call back of the DownloadManager requested by the UnityAssetBundle constructor to load the asset bundle asynchronously
        /// </summary>
        /// <param name="download">The download of the asset bundle</param>
        /// <param name="webObject">The web request returning this callback</param>
        public void OnAssetBundleDownloadDone(Download download, UnityEngine.WWW webObject)
        {
            UnityEngine.AssetBundle assetBundle = webObject.assetBundle;
			// The placeholder created by the constructor is destroyed before the loaded asset
			// takes its place.
			UnityEngine.Object.Destroy(gameObject);

            try
            {
                // A missing asset name makes Load return null, and Instantiate throws
                // ArgumentException on null, which is handled below. The instantiated copy
                // survives the Unload(false) call below.
                this.gameObject = UnityEngine.Object.Instantiate(assetBundle.Load(this.assetName)) as UnityEngine.GameObject;
                this.gameObject.name = this.name;

                // Sets layer 14 on the whole loaded hierarchy, the same number as World's default
                // layer.
                Helper.RecursivelySetGameObjectLayer(this.gameObject, 14);
                // Headers are decoded before the post-process operators run, and may overwrite the
                // frameName and poseName given in XML.
                if (!ignoreHeaders) this.DecodePreciseHeaders(this.gameObject);
                // Post-process operators run here, on the loaded object rather than on the
                // placeholder.
                this.LoadPostProcess();
            }
            catch (System.ArgumentException)
            {
                Explorer.Console.Get().Write("ArgumentException: Check if an asset by the name of '" + this.assetName + "' actually exists in the asset bundle '" + webObject.url + "'.", true);
            }

            // Unload(false) frees the bundle's data but keeps objects already instantiated from
            // it. It also runs after a caught ArgumentException.
            assetBundle.Unload(false);
            assetBundle = null;
        }
        /// <summary>
        /// Set the fields and transform values of this instance's gameObject to the values indicated by the Precise headers of the new gameObject
        /// </summary>
        /// <param name="gameObject">The game object returned by asset bundle load in the asset bundle download</param>
        private void DecodePreciseHeaders(UnityEngine.GameObject gameObject)
        {
            PreciseHeaders headers = gameObject.GetComponent<PreciseHeaders>();
            if (headers != null)
            {
                // Keys and values pair by index, so mismatched lengths reject the whole header
                // set.
                if (headers.keys.Length != headers.values.Length)
                {
                    Explorer.Console.Get().Write("PreciseHeaders on '" + gameObject.name + "' do not have equal numbers of keys and values.");
                    return;
                }
                int size = headers.keys.Length;
                for (int i = 0; i < size; ++i)
                {
                    string key = headers.keys[i];
                    string value = headers.values[i];

                    // Keys are matched including their single quotes, and values have every single
                    // quote stripped, so "'j2000'" becomes j2000. A repeated key keeps its last
                    // value, and unknown keys are ignored.
                    if (key == "'frame'")
                    {
                        this.frameName = value.Replace("'", System.String.Empty);
                    }
                    else if (key == "'origin'")
                    {
                        this.poseName = value.Replace("'", System.String.Empty);
                    }
                    else if (key == "'x_sy'")
                    {
                        // yaw pitch roll headers are not supported
                        continue;
                    }
                    else if (key == "'mx_s_r'")
                    {
                        // orthogonal offset headers are not supported
                        continue;
                    }
                }
            }
        }
    }
}
