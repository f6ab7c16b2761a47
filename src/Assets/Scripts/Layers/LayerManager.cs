/*
 * Keeps a single tree of named display layers and a list of attribute filters, and uses the
 * filters to decide which scene objects are rendered. Layers are registered by name in a flat
 * dictionary when a root is added, so name lookups reach any depth while on/off changes walk down
 * the tree from the named node. A parent's state is derived from its leaves, and the encode and
 * list functions save and restore only those leaf or fully-on states. Filters are added one at a
 * time and run together by ApplyFilters, which first hides the whole scene and then re-enables
 * objects according to the exoFilters and filterParents modes. Results are left in the public
 * match fields, with the previous run's values kept alongside.
 */
using System;
using System.Collections.Generic;
using EcmaScript;
using Explorer.Utility;
using UnityEngine;

namespace Explorer
{
    /// <summary>
    /// Lazily created singleton; the private constructor builds the fixed layer tree, so every
    /// caller of Get shares one set of layers and filters.
    /// </summary>
    public class LayerManager
    {
        /// <summary>
        /// Created on the first call to Get and reused after that.
        /// </summary>
        private static LayerManager instance = null;

        /// <summary>
        /// Top-level layers in registration order; SetAllLayerStates walks only these and reaches
        /// every other layer through sublayers.
        /// </summary>
        private List<Layer> rootLayers;
        /// <summary>
        /// Every layer at any depth keyed by name, filled by AddLayer; all public name-based calls
        /// go through it, and names missing from it are ignored or reported as -1 or false.
        /// </summary>
        private Dictionary<string, Layer> layerDictionary;

        /// <summary>
        /// The first call runs the constructor, which registers the built-in layers before the
        /// instance is returned.
        /// </summary>
        public static LayerManager Get()
        {
            if (instance == null)
            {
                instance = new LayerManager();
            }
            return instance;
        }


        /// <exclude />
        [ExposedMember]
        public Boolean verboselyDebugFilters = false;

        
        /// <exclude />
        [ExposedFunction]
        public String GetListOfEnabledLayers()
        {
            // Builds a comma-separated list of every registered name, parents included, whose
            // derived state is fully on.
            String r = String.Empty;

            foreach (String key in layerDictionary.Keys)
            {
                // A state of 1 means the layer and all of its leaves are on; mixed parents (0),
                // off layers (-1) and unknown names are left out.
                if (this.GetLayerState(key) > 0)
                {
                    // The comma goes in only once something has already been appended, so turning
                    // on "Planets" and then "Comets" gives "Planets,Comets" with no leading comma.
                    r += (r.Length > 0 ? "," : String.Empty) + key;
                }
            }
            return r;
        }


        /// <exclude />
        [ExposedFunction]
        public void ReadListOfEnabledLayers(String listOfLayers)
        {
            // Starting from all off makes the list a full description: a layer missing from it
            // stays off.
            this.DisableAllLayers();
            // An empty input splits into one empty entry, which EnableLayer passes over unless a
            // layer has that exact name.
            String[] split = listOfLayers.Split(new Char[] {','});
            foreach (String s in split)
            {
                // Enabling a parent name turns on its whole subtree, so a list from
                // GetListOfEnabledLayers that holds both a parent and its children sets the same
                // layers twice with no other effect.
                this.EnableLayer(s);
            }
        }


        /// <exclude />
        [ExposedFunction]
        public String EncodeState()
        {
            // The output is "C", then ",name" for each leaf that is on, then "!"; with only
            // Planets and Comets on it reads "C,Planets,Comets!", in the dictionary's enumeration
            // order.
            String r = "C";

            foreach (Layer layer in layerDictionary.Values)
            {
                // Parents are left out because their state is derived from their leaves and
                // restoring the leaves restores them.
                if (layer.subLayers.Count == 0)
                {
                    if (layer.isOn)
                    {
                        r += "," + layer.name;
                    }
                }
            }

            // The "!" closes the layer section so DecodeState can find where it ends.
            r += "!";

            return r;
        }


        /// <exclude />
        [ExposedFunction]
        public String DecodeState(String encodedState)
        {
            // The input must be at least one character long, or this Substring throws; the first
            // character is the section prefix and is only logged.
            String prefix = encodedState.Substring(0, 1);
            encodedState = encodedState.Substring(1);

            Console.Log(prefix + " : " + encodedState, false);

            // Only the part before the first "!" is layer data; for ",Planets,Comets!xyz" fixedBit
            // is ",Planets,Comets".
            String[] split = encodedState.Split(new char[1] {'!'});
            String fixedBit = split[0];
            // Cutting fixedBit off the front leaves "!xyz", which still starts with the separator.
            encodedState = encodedState.Substring(fixedBit.Length);
            // The leading empty entry from the comma after the prefix is passed to EnableLayer
            // like any other name, and names that are not registered do nothing.
            this.DisableAllLayers();
            foreach (String s in fixedBit.Split(new Char[] {','}))
            {
                this.EnableLayer(s);
            }

            // Removes the "!" so the caller gets "xyz" back; if the input has no "!", encodedState
            // is empty at this point and Substring(0, 1) throws.
            prefix = encodedState.Substring(0, 1);
            encodedState = encodedState.Substring(1);

            Console.Log(prefix + " : " + encodedState, false);

            // Returns the unread remainder so a caller can go on decoding further sections after
            // the layer data.
            return encodedState;
        }


        /// <summary>
        /// Registers the whole subtree as it stands at call time, so sublayers should be attached
        /// before this call, as the constructor does.
        /// </summary>
        public void AddRootLayer(Layer rootLayer)
        {
            this.rootLayers.Add(rootLayer);
            this.AddLayer(rootLayer);
        }


        private void AddLayer(Layer layer)
        {
            // Dictionary.Add throws on a duplicate key, so each layer name must be unique across
            // the whole tree, not only among siblings.
            this.layerDictionary.Add(layer.name, layer);
            foreach (Layer lyr in layer.subLayers)
            {
                this.AddLayer(lyr);
            }
        }


        /// <exclude />
        [ExposedFunction]
        public Int32 GetLayerState(String layer)
        {
            // Returns 1 for fully on, -1 for fully off, 0 for mixed, and -1 again for a name that
            // is not registered.
            if (this.layerDictionary.ContainsKey(layer))
            {
                return this.GetLayerStateRecursively(this.layerDictionary[layer]);
            }
            else
            {
                return -1;
            }
        }


        /// <exclude />
        [ExposedFunction]
        public Boolean DoesLayerHaveSubLayers(String layer)
        {
            // Lets callers tell a leaf from a group; an unknown name reports false, the same as a
            // leaf.
            if (this.layerDictionary.ContainsKey(layer))
            {
                return this.layerDictionary[layer].subLayers.Count > 0;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// A leaf reports its own flag; a parent reports the shared state of all its children, or 0
        /// as soon as two children differ or any child is itself mixed.
        /// </summary>
        private Int32 GetLayerStateRecursively(Layer layer)
        {
            if (layer.subLayers.Count == 0)
            {
                return layer.isOn ? 1 : -1;
            }
            else
            {
                // The first child sets the expected value; with children on, off and on the second
                // child returns -1, which differs from 1, so the parent is 0.
                Int32 matchedState = this.GetLayerStateRecursively(layer.subLayers[0]);
                for (Int32 index = 1; index < layer.subLayers.Count; index++)
                {
                    Layer lyr = layer.subLayers[index];
                    Int32 state = this.GetLayerStateRecursively(lyr);
                    // The state == 0 test catches a mixed child even when the first child was
                    // mixed too, so a single 0 anywhere below always yields 0.
                    if (state != matchedState || state == 0)
                    {
                        return 0;
                    }
                }
                // All children agreed, so the parent takes their common value; a parent with one
                // child simply mirrors that child.
                return matchedState;
            }
        }


        /// <exclude />
        [ExposedFunction]
        public void EnableLayer(String layer)
        {
            this.SetLayerState(layer, true);
        }


        /// <exclude />
        [ExposedFunction]
        public void DisableLayer(String layer)
        {
            this.SetLayerState(layer, false);
        }


        /// <exclude />
        [ExposedFunction]
        public void SetLayerState(String layer, Boolean state)
        {
            // Names that are not registered are ignored without an error, which
            // ReadListOfEnabledLayers and DecodeState depend on for empty or stale entries.
            if (this.layerDictionary.ContainsKey(layer))
            {
                this.SetLayerStateRecursively(this.layerDictionary[layer], state);
            }
        }


        private void SetLayerStateRecursively(Layer layer, Boolean state)
        {
            // The parent's own flag is set together with its children's, so a later EncodeState or
            // GetLayerState sees a consistent subtree.
            layer.isOn = state;
            foreach (Layer lyr in layer.subLayers)
            {
                this.SetLayerStateRecursively(lyr, state);
            }
        }


        /// <exclude />
        [ExposedFunction]
        public void EnableAllLayers()
        {
            this.SetAllLayerStates(true);
        }


        /// <exclude />
        [ExposedFunction]
        public void DisableAllLayers()
        {
            this.SetAllLayerStates(false);
        }


        /// <exclude />
        [ExposedFunction]
        public void SetAllLayerStates(Boolean state)
        {
            // Walking from the roots reaches every registered layer, provided each one was added
            // through AddRootLayer.
            foreach (Layer lyr in this.rootLayers)
            {
                this.SetLayerStateRecursively(lyr, state);
            }
        }

        /// <exclude />
        [ExposedFunction]
        public void DumpFilters()
        {
            // Writes the mode header also used by verbose ApplyFilters, then one line per filter
            // with its field, type, comparison, direction and all three target values.
            Console.Get().Write("Filtering " + this.filters.Length + " filters in " + (_filterParents ? "parent mode" : "normal mode") + (_exoFilters ? ", anding results" : String.Empty), false);

            for (int i = 0; i < filters.Length; i++)
            {
                Filter filter = filters[i];
                Console.Get().Write("Filter " + i + ": Filter " + filter.name + ", a " + filter.type + ", by " + filter.compare + (filter.additive ? " additively against (STRING " : " subtractively against (STRING ") + filter.toString + ") (BOOL " + filter.toBool + ") (NUMBER " + filter.toNumber + "," + filter.toNumber2 + ")", false);
            }
        }
			
        /// <exclude />
        [ExposedFunction]
        public void ApplyFilters()
        {
            // Objects that are still candidates; in exoFilters mode each filter removes the
            // objects that fail it, so what remains at the end passed every filter.
            List<Explorer.Objects.SystemObject> workSet = new List<Explorer.Objects.SystemObject>();

            // The previous run's results are kept before the reset so callers can compare old and
            // new matches.
            lastMatches = matches;
            lastMatchCount = matchCount;
            lastExoMatchCount = exoMatchCount;
            // A fresh object each run; every candidate gets a false entry below, and only
            // survivors of exoFilters mode are set to true at the end.
            matches = new DynamicObject();
            matchCount = 0;
            exoMatchCount = 0;


            foreach (Explorer.Objects.SystemObject obj in Application.Get().systemObjectLibrary.Values)
            {
                // Candidates are taken from the objects rendering before this run, and this must
                // happen before the root render is disabled below.
                if ((obj != null) && (obj.doRender == true))
                {
                    workSet.Add(obj);
                    matches.PutAttribute(obj.id, false);
                }
            }

            if (verboselyDebugFilters)
            { 
                Console.Get().Write("Filtering " + this.filters.Length + " filters in " + (_filterParents ? "parent mode" : "normal mode") + (_exoFilters ? ", anding results" : String.Empty), false);
            }

            // Hides the whole scene first; from here objects become visible only through
            // EnableComponentRender on a match, a survivor or a survivor's parent.
            Application.Get().root.DisableComponentRender();
            foreach (Filter filter in this.filters)
            {
                if (verboselyDebugFilters)
                {
                    Console.Get().Write("Filtering " + workSet.Count + " items", false);
                }
                // Objects collected here are removed from workSet once this filter has run over
                // every candidate.
                List<Explorer.Objects.SystemObject> thisFilterList = new List<Explorer.Objects.SystemObject>();
                switch (filter.type)
                {
                    case Filter.DataType.BOOL:
                        {
                            // A bool can only be tested for equality, so other comparisons skip
                            // this filter, including the workSet pruning at the end of the loop
                            // body.
                            if (filter.compare != Filter.Comparison.EQUALS && filter.compare != Filter.Comparison.NOTEQUALS)
                            {
                                continue;
                            }

                            foreach (Explorer.Objects.SystemObject obj in workSet)
                            {
                                // A missing attribute counts as failing: with exoFilters on, an
                                // additive filter drops the object, while a subtractive one keeps
                                // it, since there is no match to exclude.
                                if ((obj == null) ||
                                    (obj.content.keyValues.HasAttribute(filter.name) == false))
                                {
                                    if (_exoFilters && filter.additive == true)
                                    {
                                        thisFilterList.Add(obj);
                                    }
                                    continue;
                                }
                                // The stored value is cast straight to Boolean, so the attribute
                                // must hold a bool whenever a bool filter names it.
                                if ((filter.compare == Filter.Comparison.EQUALS && ((Boolean)obj.content.keyValues[filter.name] == filter.toBool))
                                    ||
                                    (filter.compare == Filter.Comparison.NOTEQUALS && ((Boolean)obj.content.keyValues[filter.name] != filter.toBool)))
                                {
                                    if (verboselyDebugFilters)
                                    {
                                        Console.Get().Write(obj.id + " matched", false);
                                    }

                                    // In exoFilters mode a match to a subtractive filter drops the
                                    // object; rendering waits until all filters have run.
                                    if (_exoFilters)
                                    {
                                        if (!filter.additive)
                                        {
                                            thisFilterList.Add(obj);
                                        }
                                    }
                                    else
                                    {
                                        // Outside exoFilters mode each match acts at once,
                                        // additive filters showing the object and subtractive ones
                                        // hiding it, so a later filter can reverse an earlier one.
                                        if (filter.additive)
                                        {
                                            obj.EnableComponentRender();
                                        }
                                        else
                                        {
                                            obj.DisableComponentRender();
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed test drops the object only for additive filters,
                                    // which keep just the objects that pass.
                                    if (_exoFilters && filter.additive == true)
                                    {
                                        thisFilterList.Add(obj);
                                    }
                                }
                            }
                        }
                        break;
                    case Filter.DataType.NUMBER:
                        {
                            // String-only comparisons make no sense on numbers, so such filters
                            // are skipped, along with their workSet pruning.
                            if (filter.compare == Filter.Comparison.CONTAINS || filter.compare == Filter.Comparison.ENDS || filter.compare == Filter.Comparison.STARTS)
                            {
                                continue;
                            }

                            foreach (Explorer.Objects.SystemObject obj in workSet)
                            {
                                if ((obj == null) ||
                                    (obj.content.keyValues.HasAttribute(filter.name) == false))
                                {
                                    // Unlike the bool case, a missing numeric attribute removes
                                    // the object in both modes and for both directions.
                                    thisFilterList.Add(obj);
                                    continue;
                                }
                                // The stored value is cast straight to Double, so the attribute
                                // must hold a double for this cast to succeed.
                                Double comp = (Double)obj.content.keyValues[filter.name];
                                Boolean flag = false;
                                switch (filter.compare)
                                {
                                    case Filter.Comparison.EQUALS:
                                        flag = (Double)comp == filter.toNumber;
                                        break;
                                    case Filter.Comparison.NOTEQUALS:
                                        flag = (Double)comp != filter.toNumber;
                                        break;
                                    case Filter.Comparison.GREATER:
                                        flag = (Double)comp > filter.toNumber;
                                        break;
                                    case Filter.Comparison.GREATEROREQUAL:
                                        flag = (Double)comp >= filter.toNumber;
                                        break;
                                    case Filter.Comparison.LESS:
                                        flag = (Double)comp < filter.toNumber;
                                        break;
                                    case Filter.Comparison.LESSOREQUAL:
                                        flag = (Double)comp <= filter.toNumber;
                                        break;
                                    case Filter.Comparison.RANGE:
                                        // Both bounds are inclusive: with bounds 2 and 5, a value
                                        // of 5 matches and 5.1 does not.
                                        flag = (filter.toNumber <= (Double)comp) && ((Double)comp <= filter.toNumber2);
                                        break;
                                    case Filter.Comparison.NOTRANGE:
                                        // The exact complement of RANGE: with bounds 2 and 5, a
                                        // value of 5 does not match and 6 does.
                                        flag = (filter.toNumber > (Double)comp) || ((Double)comp > filter.toNumber2);
                                        break;
                                }

                                // Comparisons with no case above, such as LEVENSHTEIN, leave flag
                                // false and are treated as a failed test.
                                if (flag == true)
                                {
                                    if (verboselyDebugFilters)
                                    {
                                        Console.Get().Write(obj.id + " matched", false);
                                    }

                                    if (_exoFilters)
                                    {
                                        if (!filter.additive)
                                        {
                                            thisFilterList.Add(obj);
                                        }
                                    }
                                    else
                                    {
                                        if (filter.additive)
                                        {
                                            obj.EnableComponentRender();
                                        }
                                        else
                                        {
                                            obj.DisableComponentRender();
                                        }
                                    }
                                }
                                else
                                {
                                    if (_exoFilters && filter.additive == true)
                                    {
                                        thisFilterList.Add(obj);
                                    }
                                }
                            }
                        }
                        break;
                    case Filter.DataType.STRING:
                        {
                            // Only the five text comparisons are kept; any other comparison skips
                            // this filter and its pruning.
                            if (filter.compare != Filter.Comparison.CONTAINS && filter.compare != Filter.Comparison.ENDS && filter.compare != Filter.Comparison.EQUALS && filter.compare != Filter.Comparison.NOTEQUALS && filter.compare != Filter.Comparison.STARTS)
                            {
                                continue;
                            }

                            foreach (Explorer.Objects.SystemObject obj in workSet)
                            {
                                if ((obj == null) ||
                                    (obj.content.keyValues.HasAttribute(filter.name) == false))
                                {
                                    // As with numbers, an object without the attribute is removed
                                    // in both modes and for both directions.
                                    thisFilterList.Add(obj);
                                    continue;
                                }
                                String comp = (String)obj.content.keyValues[filter.name];
                                if (comp != null)
                                {
                                    // The value is lower-cased and AddFilter lower-cases the
                                    // query, so all text tests ignore case: "Mars" against "mar"
                                    // with STARTS matches.
                                    comp = comp.ToLower();
                                }
                                Boolean flag = false;
                                switch (filter.compare)
                                {
                                    case Filter.Comparison.CONTAINS:
                                        // A null attribute value fails CONTAINS, ENDS and STARTS
                                        // instead of throwing.
                                        flag = comp != null && comp.Contains(filter.toString);
                                        break;
                                    case Filter.Comparison.ENDS:
                                        flag = comp != null && comp.EndsWith(filter.toString);
                                        break;
                                    case Filter.Comparison.EQUALS:
                                        // Plain string equality; a null value equals the query
                                        // only if the query is null too, and NOTEQUALS is its
                                        // exact opposite.
                                        flag = comp == filter.toString;
                                        break;
                                    case Filter.Comparison.NOTEQUALS:
                                        flag = comp != filter.toString;
                                        break;
                                    case Filter.Comparison.STARTS:
                                        flag = comp != null && comp.StartsWith(filter.toString);
                                        break;
                                }
                                if (flag == true)
                                {
                                    if (verboselyDebugFilters)
                                    {
                                        Console.Get().Write(obj.id + " matched", false);
                                    }

                                    if (_exoFilters)
                                    {
                                        if (!filter.additive)
                                        {
                                            thisFilterList.Add(obj);
                                        }
                                    }
                                    else
                                    {
                                        if (filter.additive)
                                        {
                                            obj.EnableComponentRender();
                                        }
                                        else
                                        {
                                            obj.DisableComponentRender();
                                        }
                                    }
                                }
                                else
                                {
                                    if (_exoFilters && filter.additive == true)
                                    {
                                        thisFilterList.Add(obj);
                                    }
                                }
                            }
                        }
                        break;
                }
                // Removal waits until this filter has finished so the foreach over workSet above
                // is not changed while it runs.
                foreach (Explorer.Objects.SystemObject obj in thisFilterList)
                {
                    workSet.Remove(obj);
                }
            }
            // Only exoFilters mode renders survivors and records matches; in the other mode
            // rendering was already set per match, and matches stays all false with matchCount 0.
            if (_exoFilters)
            {
                if (verboselyDebugFilters)
                {
                    Console.Get().Write("Total: " + workSet.Count + " matched", false);
                }
                foreach (Explorer.Objects.SystemObject obj in workSet)
                {
                   
                    // In parent mode the survivor's parent is rendered instead of the survivor,
                    // and a survivor with no parent is left hidden though still counted as a
                    // match.
                    if (_filterParents)
                    {
                        if (obj.parent != null)
                        {
                            // Counts parents that report not rendering just before this call
                            // enables them.
                            if (!obj.parent.doRender) exoMatchCount++;
                            obj.parent.EnableComponentRender();
                        }
                    }
                    else
                    {
                        obj.EnableComponentRender();
                    }
                    // The match is recorded by the object's own id even when only its parent was
                    // rendered.
                    matches.PutAttribute(obj.id, true);
                    matchCount++;
                }
            }
        }


        /// <exclude />
        [ExposedMember]
        public List<String> starMatchesEditDistance = new List<string>();
        /// <exclude />
        [ExposedMember]
        public List<String> planetMatchesEditDistance = new List<string>();
        /// <exclude />
        [ExposedMember]
        public List<String> halfStarMatchesEditDistance = new List<string>();

        /// <exclude />
        [ExposedFunction]
        public Int32 ApplyEditDistanceFilters(Explorer.Environment.LabelCloud labelCloud)
        {
            // Passed to every database search as the largest edit distance allowed for a name to
            // count as a match.
            Int32 maxEditDistance = 5;    
            MetaDatabase starNames = Application.Get().GetDatabase("stars");
            MetaDatabase planetNames = Application.Get().GetDatabase("planets");
            MetaDatabase halfstarNames = Application.Get().GetDatabase("halfstars");
            // Only filters on the three display-name fields with EDITDISTANCE type, LEVENSHTEIN
            // comparison and a non-empty query trigger a search; ApplyFilters has no case for that
            // type.
            foreach (Filter filter in this.filters)
            {
                if (filter.name == "starDisplayName")
                {
                    if (filter.type == Filter.DataType.EDITDISTANCE && filter.compare == Filter.Comparison.LEVENSHTEIN && filter.toString.Length > 0)
                    { 
                        // Replaces the previous list; when no star filter qualifies, the list from
                        // an earlier call is kept as it was.
                        starMatchesEditDistance = starNames.Search(filter.toString, maxEditDistance, labelCloud);
                    }
                }
                else
                if (filter.name == "planetDisplayName")
                {
                    if (filter.type == Filter.DataType.EDITDISTANCE && filter.compare == Filter.Comparison.LEVENSHTEIN && filter.toString.Length > 0)
                    {
                        planetMatchesEditDistance = planetNames.Search(filter.toString, maxEditDistance, labelCloud);
                        // Planet matches are also handed to the label cloud itself, which the star
                        // and half-star matches are not.
                        labelCloud.matchedPlanets = planetMatchesEditDistance;
                    }
                }
                else
                if (filter.name == "halfStarDisplayName")
                {
                    if (filter.type == Filter.DataType.EDITDISTANCE && filter.compare == Filter.Comparison.LEVENSHTEIN && filter.toString.Length > 0)
                    {
                        halfStarMatchesEditDistance = halfstarNames.Search(filter.toString, maxEditDistance, labelCloud);
                    }
                }
            }
            // The count reported and returned comes from the star matches only, whatever the
            // planet and half-star searches found.
            matchCount = starMatchesEditDistance.Count;
            return matchCount;
        }


    	/// <exclude />
        [ExposedMember]
        public Boolean filterParents
        {
            get
            {
                return this._filterParents;
            }
            set
            {
                // Only stores the flag; the new mode takes effect the next time ApplyFilters runs.
                if (value != this._filterParents)
                {
                    this._filterParents = value;
                }
            }
        }


        /// <exclude />
        [ExposedMember]
        public Boolean exoFilters
        {
            get
            {
                return this._exoFilters;
            }
            set
            {
                // Only stores the flag; switching modes changes nothing until filters are applied
                // again.
                if (value != this._exoFilters)
                {
                    this._exoFilters = value;
                }
            }
        }



        /// <exclude />
        [ExposedMember]
        public DynamicObject lastMatches;
        /// <exclude />
        [ExposedMember]
        public DynamicObject matches;

        /// <exclude />
        [ExposedMember]
        public Int32 matchCount;
        /// <exclude />
        [ExposedMember]
        public Int32 lastMatchCount;

        /// <exclude />
        [ExposedMember]
        public Int32 exoMatchCount;
        /// <exclude />
        [ExposedMember]
        public Int32 lastExoMatchCount;


        /// <summary>
        /// Defaults to rendering a match's parent instead of the match, in exoFilters mode.
        /// </summary>
        private Boolean _filterParents = true;
        /// <summary>
        /// Defaults to intersecting filters, where objects must pass every filter before anything
        /// is shown.
        /// </summary>
        private Boolean _exoFilters = true;

        /// <summary>
        /// Starts empty; ApplyFilters runs the filters in the order they were added here.
        /// </summary>
        private Filter[] filters = ArrayUtil<Filter>.Create(0);

        /// <exclude />
        [ExposedFunction]
        public void ClearFilters()
        {
            // Removes all filters; the render state set by the last ApplyFilters stays as it is
            // until filters are applied or disabled.
            ArrayUtil<Filter>.Truncate(ref this.filters, 0);
        }            


        /// <exclude />
        [ExposedFunction]
        public void AddFilter(String contentItem, String type, String howToCompare, Boolean additive, String toString, Boolean toBool, Double toNumber, Double toNumberHigh)
        {
            // Whether the type and comparison fit together is not checked here; ApplyFilters skips
            // filters whose pairing it does not support.
            Filter newFilter = new Filter();

            newFilter.name = contentItem;
            newFilter.additive = additive;
            newFilter.toString = toString;
            newFilter.toBool = toBool;
            newFilter.toNumber = toNumber;
            newFilter.toNumber2 = toNumberHigh;

    		if (newFilter.toString != null)
    		{
    			// Lower-casing here, with the value lower-cased in ApplyFilters, makes text
    			// comparison case-insensitive.
    			newFilter.toString = newFilter.toString.ToLower();
			}
            Boolean typeParsed = true;
            // Aliases are matched after lower-casing, so "Float", "INT" and "number" all give
            // NUMBER; a null type string throws before this switch can run.
            switch (type.ToLower())
            {
                case "bool":
                case "boolean":
                case "flag":
                    newFilter.type = Filter.DataType.BOOL;
                    break;
                case "number":
                case "double":
                case "float":
                case "int":
                case "integer":
                    newFilter.type = Filter.DataType.NUMBER;
                    break;
                case "string":
                case "id":
                case "identifier":
                case "name":
                    newFilter.type = Filter.DataType.STRING;
                    break;
    
                case "editdistance":
                    newFilter.type = Filter.DataType.EDITDISTANCE;
                    break;
                default:
                    typeParsed = false;
                    break;
            }
            if (typeParsed == false)
            {
                // Throwing before the Add leaves the filter list unchanged when the type is not
                // recognised.
                throw new ArgumentException("Unknown data type: " + type);
            }
            Boolean howToCompareParsed = true;
            // For example, "In Range" becomes "in range" and selects RANGE, while "not in range"
            // is its own alias for NOTRANGE.
            switch (howToCompare.ToLower())
            {
                case "has":
                case "contains":
                case "with":
                    newFilter.compare = Filter.Comparison.CONTAINS;
                    break;
                case "ends":
                case "ends with":
                    newFilter.compare = Filter.Comparison.ENDS;
                    break;
                case "=":
                case "==":
                case "equals":
                case "eq":
                case "is":
                    newFilter.compare = Filter.Comparison.EQUALS;
                    break;
                case "levenshtein":
                    newFilter.compare = Filter.Comparison.LEVENSHTEIN;
                    break;
                case ">":
                case "g":
                case "gt":
                case "greater":
                case "greater than":
                    newFilter.compare = Filter.Comparison.GREATER;
                    break;
                case ">=":
                case "ge":
                case "geq":
                case "greater than or equal":
                case "greater than or equal to":
                    newFilter.compare = Filter.Comparison.GREATEROREQUAL;
                    break;
                case "<":
                case "l":
                case "lt":
                case "less":
                case "less than":
                    newFilter.compare = Filter.Comparison.LESS;
                    break;
                case "<=":
                case "le":
                case "leq":
                case "less than or equal":
                case "less than or equal to":
                    newFilter.compare = Filter.Comparison.LESSOREQUAL;
                    break;
    
                case "!=":
                case "~=":
                case "<>":
                case "not equal":
                case "ne":
                case "neq":
                case "is not":
                case "not":
                    newFilter.compare = Filter.Comparison.NOTEQUALS;
                    break;
                case "not in":
                case "not in range":
                case "outside":
                    newFilter.compare = Filter.Comparison.NOTRANGE;
                    break;
                case "in":
                case "in range":
                case "inside":
                case "range":
                    newFilter.compare = Filter.Comparison.RANGE;
                    break;
                case "starts":
                case "starts with":
                    newFilter.compare = Filter.Comparison.STARTS;
                    break;
                default:
                    howToCompareParsed = false;
                    break;
            }
            if (howToCompareParsed == false)
            {
                // Like the type check, this throws before the filter is stored, so a rejected call
                // adds nothing.
                throw new ArgumentException("Unknown comparison type: " + howToCompare);
            }
            ArrayUtil<Filter>.Add(ref this.filters, newFilter);        
        }


        /// <exclude />
        [ExposedFunction]
        public void DisableFilters()
        {
            // When a render root is set, this call only clears it and returns, so the full scene
            // is re-enabled on a second call once the root is null.
            if (Application.Get().renderRoot != null)
            {
                Application.Get().renderRoot = null; 
                return;
            }

            // Shows the whole scene again, undoing the hiding done at the start of ApplyFilters.
            Application.Get().root.EnableComponentRender();
        }
        /// <summary>
        /// One filter rule; the type chooses which target field is read, and the comparison selects
        /// the test made against it.
        /// </summary>
        private struct Filter
        {
            public String name;

            /// <summary>
            /// True keeps or shows objects that match; false removes or hides them.
            /// </summary>
            public Boolean additive;

            public DataType type;
            public Comparison compare;

            /// <summary>
            /// The text target, lower-cased by AddFilter; it is also the query for edit-distance
            /// searches.
            /// </summary>
            public String toString;
            public Boolean toBool;
            /// <summary>
            /// The number target, or the inclusive lower bound for RANGE and NOTRANGE, with
            /// toNumber2 as the upper bound.
            /// </summary>
            public Double toNumber;
            public Double toNumber2;

            public enum Comparison
            {
                EQUALS,

                NOTEQUALS,

                CONTAINS,
                STARTS,
                ENDS,

                LESS,
                GREATER,
                LESSOREQUAL,
                GREATEROREQUAL,
                RANGE,
                NOTRANGE,

                LEVENSHTEIN //  edit distance!
            }
            public enum DataType
            {
                BOOL,
                STRING,
                NUMBER,
                

                EDITDISTANCE //  edit distance!
            }
        }



        /// <summary>
        /// Builds the fixed layer tree; each group's sublayers are attached before AddRootLayer so
        /// that the group's children are registered by name too.
        /// </summary>
        private LayerManager()
        {
            this.rootLayers = new List<Layer>();
            this.layerDictionary = new Dictionary<String, Layer>();

            Layer root = new Layer("Stars", false);
            // core layers
            root.AddSubLayer(new Layer("Star Systems", true));
            // catalogued stars
            root.AddSubLayer(new Layer("Other Stars", false));
            // After this call "Stars", "Star Systems" and "Other Stars" can all be looked up by
            // name.
            this.AddRootLayer(root);

            root = new Layer("Planetary Bodies", false);
            // major planets
            root.AddSubLayer(new Layer("Planets", true));
            // minor planets
            root.AddSubLayer(new Layer("Dwarf Planets & TNOs", false));
            this.AddRootLayer(root);

            root = new Layer("Moons", false);
            // major moons
            root.AddSubLayer(new Layer("Major Moons", true));
            // minor moons
            root.AddSubLayer(new Layer("Minor Moons", false));
            this.AddRootLayer(root);

            root = new Layer("Small Bodies", false);
            // asteroids
            root.AddSubLayer(new Layer("Asteroids", false));
            // numberless asteroids
            root.AddSubLayer(new Layer("Undesignated Asteroids", false));
            root.AddSubLayer(new Layer("Comets", false));
            this.AddRootLayer(root);

            root = new Layer("Spacecraft", true);

            // space missions
            root.AddSubLayer(new Layer("Inner Planet Missions", true));
            root.AddSubLayer(new Layer("Earth Missions", true));
            root.AddSubLayer(new Layer("Moon Missions", true));
            root.AddSubLayer(new Layer("Mars Missions", true));
            root.AddSubLayer(new Layer("Outer Planet Missions", true));
            root.AddSubLayer(new Layer("Small Body Missions", true));
            root.AddSubLayer(new Layer("Solar Missions", true));

            this.AddRootLayer(root);

            // These roots have no sublayers, so each is a leaf whose state is its own flag and
            // which EncodeState writes directly.
            this.AddRootLayer(new Layer("Nebulae", false));
            this.AddRootLayer(new Layer("Galaxies", false));
        }
    }
}
