namespace Precise
{
    /// <summary>
    /// The world is the set of interconnected last-modified definitions, their last-modified definitions and their state chain, connected successively over time.
    /// </summary>
    public class World
    {
        private int _unityLayer;

        private int _unityShadowLayer;

        /// <summary>
        /// Bit mask with both the layer and the shadow layer set; either setter rebuilds it.
        /// </summary>
        private int _unityLayerMask;

        private System.Collections.ArrayList _definitionList;
        /// <summary>
        /// Set whenever the list changes, so the definitions getter rebuilds its cached array on
        /// the next read.
        /// </summary>
        private bool _definitionListIsDirty;
        private IDefinition[] _definitionArray;

        private System.Collections.ArrayList _unityObjectList;
        private bool _unityObjectListIsDirty;
        private UnityObject[] _unityObjectArray = null;

        /// <summary>
        /// Construct a new Precise Client World.
        /// </summary>
        public World(int unityLayer = 14, int unityShadowLayer = 15)
        {
            // The first setter builds the mask while the shadow layer is still 0, and the second
            // rebuilds it with both values. The defaults 14 and 15 give 1<<14 | 1<<15 = 16384 +
            // 32768 = 49152.
            this.unityLayer = unityLayer;
            this.unityShadowLayer = unityShadowLayer;

            this._definitionList = new System.Collections.ArrayList();
            this._definitionListIsDirty = true;
            this._unityObjectList = new System.Collections.ArrayList();
            this._unityObjectListIsDirty = true;
        }

        /// <summary>
        /// Gets or sets the default Unity Layer for all GameObjects registered in this world.
        /// </summary>
        public int unityLayer
        {
            get { return this._unityLayer; }
            set
            {
                this._unityLayer = value;
                // Shift binds tighter than |, so each layer becomes one bit. C# uses only the low
                // five bits of an int shift count, so a layer of 32 sets bit 0.
                this._unityLayerMask = 1 << this._unityLayer | 1 << this._unityShadowLayer;
            }
        }

        /// <summary>
        /// Gets or sets the default Shadows-Only Unity Layer for all GameObjects registered in this world.
        /// </summary>
        public int unityShadowLayer
        {
            get { return this._unityShadowLayer; }
            set
            {
                this._unityShadowLayer = value;
                this._unityLayerMask = 1 << this._unityLayer | 1 << this._unityShadowLayer;
            }
        }

        /// <summary>
        /// Gets the unityLayerMask field.
        /// </summary>
        public int unityLayerMask
        {
            get { return this._unityLayerMask; }
        }

        /// <summary>
        /// Returns an array of all definitions associated with this World.
        /// </summary>
        public IDefinition[] definitions
        {
            get
            {
                if (this._definitionListIsDirty)
                {
                    // The array is rebuilt only after a change, so repeated reads return the same
                    // array instance.
                    this._definitionArray = this._definitionList.ToArray(typeof(IDefinition)) as IDefinition[];
                    this._definitionListIsDirty = false;
                }
                return this._definitionArray;
            }
        }

        /// <summary>
        /// Returns an array of all objects associated with this World.
        /// </summary>
        public UnityObject[] unityObjects
        {
            get
            {
                if (this._unityObjectListIsDirty)
                {
                    this._unityObjectArray = this._unityObjectList.ToArray(typeof(UnityObject)) as UnityObject[];
                    this._unityObjectListIsDirty = false;
                }
                return this._unityObjectArray;
            }
        }

        /// <summary>
        /// Register a UnityObject in the World.
        /// </summary>
        /// <param name="obj">The UnityObject to add to the World array.</param>
        public void AddObject(UnityObject obj)
        {
            // Only the main layer is set, on the whole hierarchy; the shadow layer is never
            // applied here. A null obj throws here, before anything is stored.
            Helper.RecursivelySetGameObjectLayer(obj.gameObject, this._unityLayer);
            // Nothing prevents the same object from being added twice.
            this._unityObjectList.Add(obj);
            this._unityObjectListIsDirty = true;
        }

        /// <summary>
        /// Remove a UnityObject from the World.
        /// </summary>
        /// <param name="obj">The UnityObject to remove from the World array.</param>
        /// <returns>Returns true if the world contained the UnityObject and if the object could be removed.</returns>
        public bool RemoveObject(UnityObject obj)
        {
            // This check supplies the return value, since ArrayList.Remove is silent when the item
            // is absent. Only the first occurrence of a duplicate is removed.
            if (!this._unityObjectList.Contains(obj))
            {
                return false;
            }
            this._unityObjectList.Remove(obj);
            this._unityObjectListIsDirty = true;
            return true;
        }

        /// <summary>
        /// Get a unity object in unityObjects by its name.
        /// </summary>
        /// <param name="name">Name of the unity object to return.</param>
        /// <returns>A unity object that exists, else null.</returns>
        [EcmaScript.ExposedFunction]
        public UnityObject GetObjectByName(string name)
        {
            // Returns the first match in registration order; names are not required to be unique.
            foreach (UnityObject obj in this.unityObjects)
            {
                if (obj.name == name) return obj;
            }
            return null;
        }

        /// <summary>
        /// Parse the given XML element and update based off the XML element.
        /// </summary>
        /// <param name="rootElem">The given XML element.</param>
        public void ParseUpdate(Common.Xml.XmlElement rootElem)
        {
            if (rootElem == null) return;

            // Children are handled in document order. A uriReplace must precede any element whose
            // uri uses its prefix, because asset bundle uris are expanded while they are parsed.
            // Unknown tags are skipped.
            foreach (Common.Xml.XmlElement innerElem in rootElem.children)
            {
                switch (innerElem.tag)
                {
                    case "uriReplace":
                        {
                            this.ParseUriReplace(innerElem);
                            break;
                        }
                    case "frame":
                        {
                            FrameDefinition frame = FrameDefinition.ParseConstruct(innerElem);
                            if (frame != null)
                            {
                                // Evaluated at time 0 so the definition has a state before the
                                // first UpdateDefinitions call. Purely static definitions keep
                                // this state, because UpdateDefinitions skips them.
                                frame.Evaluate(0);
                                this._definitionList.Add(frame);
                                this._definitionListIsDirty = true;
                            }
                            break;
                        }
                    case "pose":
                        {
                            PoseDefinition pose = PoseDefinition.ParseConstruct(innerElem);
                            if (pose != null)
                            {
                                pose.Evaluate(0);
                                this._definitionList.Add(pose);
                                this._definitionListIsDirty = true;
                            }
                            break;
                        }
                    case "camera":
                        {
                            this.ParseCamera(innerElem);
                            break;
                        }
                    case "unityObject":
                        {
                            UnityObject unityObject = UnityObject.ParseConstruct(innerElem);
                            if (unityObject != null)
                            {
                                this.AddObject(unityObject);
                            }
                            break;
                        }
                    case "unityAssetBundle":
                        {
                            UnityAssetBundle unityAssetBundle = UnityAssetBundle.ParseConstruct(innerElem);
                            if (unityAssetBundle != null)
                            {
                                this.AddObject(unityAssetBundle);
                            }
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Parse a uriReplace element and register its search and replace strings.
        /// </summary>
        /// <param name="rootElem">XML to parse.</param>
        public void ParseUriReplace(Common.Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                string search = Common.Xml.XmlParser.ParseStringAttribute("search", rootElem, System.String.Empty);
                string replace = Common.Xml.XmlParser.ParseStringAttribute("replace", rootElem, System.String.Empty);
                // An empty search string is skipped because string.Replace throws on an empty
                // search value. A repeated search overwrites the earlier replacement.
                if (search != System.String.Empty)
                {
                    string replaceString = UriReplace.Apply(replace);
                    UriReplace.uriReplace[search] = replaceString;
                }
            }
        }
        /// <summary>
        /// Parse a camera element; no camera settings are applied.
        /// </summary>
        /// <param name="rootElem">XML to parse.</param>
        public void ParseCamera(Common.Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
            }
        }
        /// <summary>
        /// Update the time of all the contained definitions explicit to this time.
        /// </summary>
        /// <param name="time">The time to update the definitions to evaluate.</param>
        public void UpdateDefinitions(double time)
        {
            // Walks the list itself rather than the cached array, so definitions added since the
            // last read of definitions are included.
            for (int i = 0; i < this._definitionList.Count; ++i)
            {
                IDefinition definition = this._definitionList[i] as IDefinition;
                // Purely static definitions keep the state they were given at parse time.
                if (!definition.isPurelyStatic)
                {
                    definition.Evaluate(time);
                }
            }
        }
    }
}
