#region Header                                                                 
/**
 * MetaDatabase.cs
 *   Contains a database of metadata for all items in the universe with extra
 *   support for indexable entries.
 */
#endregion

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Globalization;

using UnityEngine;

using Ranger;
using EcmaScript;
using Explorer.Utility;
using Explorer.Objects;
using Explorer.Environment;

namespace Explorer.Utility {

    /// <summary>
    /// Contains a database of meta-data for all items in the universe with
    /// extra support for indexable entries.
    /// </summary>
    public class MetaDatabase : Common.IIdentifiable {
        // --- Constants ---

        private const int MAGIC = 0x45584F30;

        // --- Subtypes ---

        public struct Header {
            /// <summary>
            /// Header type code, read as a signed byte. A negative value on disk marks an indexed
            /// column and is stored here as its absolute value. It selects the decoding case for
            /// this column in OnDownloadDone.
            /// </summary>
            public int type;
            /// <summary>
            /// Attribute key under which this column's decoded value is stored on every loaded
            /// object.
            /// </summary>
            public string name;
            /// <summary>
            /// Null for unindexed columns. Otherwise it maps each decoded value to the list of
            /// objects holding that value, and it is the same Hashtable that is registered in
            /// indiciesByName.
            /// </summary>
            public Hashtable index;
        }

        // --- Properties ---
        [ExposedMember]
        public Document.Document databaseDoc = null;
        /// <summary>
        /// Starts at 10 and is overwritten by Print with the truncated integer average of all key
        /// lengths.
        /// </summary>
        private int avgLengthOfStarNames = 10;
        /// <summary>
        /// Column schema in file order. Each record's fields are read in exactly this sequence, so
        /// the order must match the data.
        /// </summary>
        public List<Header> headers = new List<Header>();
        /// <summary>
        /// Maps a header name to its per-value Hashtable of List&lt;DynamicObject&gt;. It is filled
        /// during loading and read by IndexedGet.
        /// </summary>
        public Hashtable indiciesByName = new Hashtable();
        /// <summary>
        /// Maps each id string to its DynamicObject. When several records share an id, only the
        /// first one read is kept.
        /// </summary>
        public Hashtable items = new Hashtable();
        /// <summary>
        /// Counts accepted records only, so it excludes skipped duplicates.
        /// </summary>
        public int entryCount = 0;

        string _id;
        /// <summary>
        /// Besides naming the database, the id switches special cases: "stars" enables the
        /// Kepler-16 handling and label display, "planets" stores matches on the label cloud, and
        /// "halfstars" skips the commonName and alt_name checks in search.
        /// </summary>
        public string id {
            get { return _id; }
        }

        string _url;
        public string url {
            get { return _url; }
        }

        // --- Initializer ---
        public MetaDatabase(string id, string url) {
            // The id and url are set before the download is queued, so the completion callback can
            // rely on them.
            _id = id;
            _url = url;

            // Loading is asynchronous: items stays empty until OnDownloadDone runs, so queries
            // made before then see an empty database.
            DownloadManager.Get().AddDownload(
                DownloadQueueLocation.Immediate, 
                DownloadPriority.Urgent, url, null, OnDownloadDone
            );
        }

        // --- ECMAScript Helpers ---
        [ExposedFunction]
        public int ObjectCount() {
            // Counts the loaded entries, which excludes duplicate ids skipped during loading.
            return items.Count;
        }

        /// <summary>
        /// Builds a text report of the database and writes it to disk. For each entry it writes a
        /// running number, the key, the key's length and every attribute as key=value. It then
        /// writes the longest key length and the integer average key length, and lists every key
        /// longer than that average. For example, keys "A" and "ABCD" give a total of 5 over 2
        /// entries, so the average is 2 and only "ABCD" is listed.
        /// </summary>
        [ExposedFunction]
        public void Print(string path) {
            // gather information such as number of stars/planets, average length of their names
            string resultString = this.id;                                             // 'stars' or 'planets'
            int entryIndex = 0;                                                 // the total # of entries of planets or stars
            int longestStarName = 0;                                            // the longest star name of all stars   
            int totalNameLengthForAverage = 0;                                  // if you add up all the entries, this will hold the sum

            // Gathering information about stars, which is written into a textfile below
            foreach (DictionaryEntry entry in this.items) {                           // go through each star entry
                // After the loop this equals the number of entries, which then serves as the
                // divisor for the average.
                entryIndex++; // gives the entries numbers starting with 1 for the first entry ...               
                resultString += "\n\n" + entryIndex + " " + entry.Key; // entry.Key gives the star's name

                string nameString = entry.Key.ToString();                       // returns the name of the entry
                resultString += " Length=" + nameString.Length;
                // Key lengths are summed here so the average can be computed after the loop
                // without a second pass.
                totalNameLengthForAverage += nameString.Length;                 // keeps a tally used for the average later on

                // determines which string in the stars' names is the longest of all the stars in the universe
                if (longestStarName < nameString.Length) {
                    longestStarName = nameString.Length;
                }

                // go through its (needed) attributes
                DynamicObject ecmaObejct = (DynamicObject)entry.Value;
                // Every attribute of the entry is listed, not only the ones used elsewhere in this
                // class.
                IDictionary dict = ecmaObejct.GetDictionary();
                foreach (DictionaryEntry attribute in dict) {
                    resultString += "\n   " + attribute.Key.ToString() + "="
                                  + attribute.Value.ToString();
                }
            }

            // print the avg length of the names
            avgLengthOfStarNames = totalNameLengthForAverage / entryIndex;
            // Integer division truncates, so lengths of 3, 4 and 4 give 11 / 3 = 3.
            resultString += "\n\nMax Length = " + longestStarName + " AVG(" + totalNameLengthForAverage + ", " + entryIndex + ") = " + avgLengthOfStarNames;

            // print the star name that is longer than the avarage
            foreach (DictionaryEntry item in this.items) {
                string starName = item.Key.ToString();
                // The comparison is strictly greater, so keys whose length equals the average are
                // not listed.
                if (starName.Length > avgLengthOfStarNames) {
                    resultString += "\n More than avarage=" + starName;
                }
            }

            // writes the gathered info into a textfile on the Desktop
            if (path == "jdoe" || path == string.Empty) {
                // An empty path, or that one special value, writes to a fixed desktop folder; any
                // other value is treated as a directory.
                System.IO.File.WriteAllText(@"/Users/jdoe/Desktop/database" + this.id + @".txt", resultString);
            }
            else {
                // The file is named database plus the id plus .txt inside the given directory.
                // WriteAllText replaces any existing file with that name.
                System.IO.File.WriteAllText(path + @"/database" + this.id + @".txt", resultString);
            }
            
            // Reports the generated file name on the in-game console without its directory.
            Console.Get().Write("database"+this.id+".txt" + " has been genetrated.",false);
    }
            

        /// <summary>
        /// Delegates to Get, so the indexer has the same case-insensitive match on displayName or
        /// id and the same Kepler-16 fallback.
        /// </summary>
        public DynamicObject this[string objectName] {
            get { return this.Get(objectName); }
        }
        /// <summary>
        /// Entry point for search completion. It returns names that are nearest by edit distance,
        /// then updates the label cloud for the stars and planets databases.
        /// </summary>
        [ExposedFunction]
        public List<string> Search(string searchEntry, int minResultCount,LabelCloud labelCloud ) {

            // Levenshtein allocates a table sized by the product of both lengths, so capping the
            // input at 25 characters bounds that cost for every compared name.
            if (searchEntry.Length > 25) {
                searchEntry = searchEntry.Substring(0,25);
            }
            
            // This list is shared by every recursive level of SearchWithDistance, so matches
            // accumulate across distances.
            List<string> results = new List<string>();
            List<string> deletedRedundacy = new List<string>();

            // The search starts at distance 0, which means exact matches ignoring case, and widens
            // one step at a time.
            deletedRedundacy = SearchWithDistance(searchEntry, 0, minResultCount, results, 0);
            if (this.id == "stars") {
                // Every label is hidden first, so afterwards only the matched stars stay visible.
                // Names containing KEPLER-16 get no individual label.
                labelCloud.HideLabelCloud();
                foreach (var starItem in deletedRedundacy) {
                    if (!starItem.ToUpper().Contains("KEPLER-16")) {
                        labelCloud.ShowIndividualLabel(starItem);
                    }
                }
            }
            if (this.id == "planets") {
                // For planets, the matches are handed to the label cloud as a list instead of
                // being shown as labels here.
                labelCloud.matchedPlanets = deletedRedundacy;
            }

            // The returned list is already free of duplicates.
            return deletedRedundacy;
        }

        /// <summary>
        /// The string distance search that is used for completing search
        /// </summary>
        /// <param name="searchEntry"></param>
        /// <param name="distance"></param>
        /// <param name="minResultCount"></param>
        /// <param name="results"></param>
        /// <param name="resultCount"></param>
        /// <returns></returns>
        private List<string> SearchWithDistance(string searchEntry, int distance, int minResultCount,
            List<string> results, int resultCount) {
                // Set once an entry matches on one of its names, so its remaining names are not
                // tested at the same distance. It is cleared at the end of each entry.
                bool reset = false; // this is used to reset the bool
                // Go trough all stars
                foreach (DictionaryEntry entry in this.items) {
                    // Every value in items is assumed to be a DynamicObject, and the cast throws
                    // otherwise.
                    DynamicObject DynamicEntryForEarth = (DynamicObject)entry.Value;
                  
                    // Get its ID
                    if (Levenshtein(entry.Key.ToString().ToUpper(), searchEntry.ToUpper())
                        == distance) {
                        resultCount++;
                        reset = true;
                        // If the string distance is valid add it to result list
                        if (DynamicEntryForEarth.GetAttribute("displayName").ToString() != string.Empty && DynamicEntryForEarth.GetAttribute("displayName") != null) {
                            results.Add(DynamicEntryForEarth.GetAttribute("displayName").ToString());
                        }
                        else {
                            results.Add(entry.Key.ToString());
                        }
                    }

                    // displayName is compared only when the key itself did not match at this
                    // distance.
                    if (!reset && DynamicEntryForEarth.GetAttribute("displayName").ToString() != null &&
                          DynamicEntryForEarth.GetAttribute("displayName").ToString() != string.Empty && Levenshtein(
                        DynamicEntryForEarth.GetAttribute("displayName").ToString().ToUpper(), searchEntry.ToUpper()) == distance) {
                        resultCount++;
                        reset = true;
                        if (DynamicEntryForEarth.GetAttribute("displayName").ToString() != string.Empty && DynamicEntryForEarth.GetAttribute("displayName") != null) {
                            results.Add(DynamicEntryForEarth.GetAttribute("displayName").ToString());
                        }
                        else {
                            results.Add(entry.Key.ToString());
                        }
                    }


                    // commonName is compared only when neither key nor displayName matched, and
                    // never for the "halfstars" database.
                    if (!reset && id != "halfstars" && DynamicEntryForEarth.GetAttribute("commonName").ToString() != null &&
                        DynamicEntryForEarth.GetAttribute("commonName").ToString() != string.Empty && Levenshtein(
                        DynamicEntryForEarth.GetAttribute("commonName").ToString().ToUpper(), searchEntry.ToUpper()) == distance){
                        resultCount++;
                        reset = true;
                        if (DynamicEntryForEarth.GetAttribute("displayName").ToString() != string.Empty && DynamicEntryForEarth.GetAttribute("displayName") != null) {
                            results.Add(DynamicEntryForEarth.GetAttribute("displayName").ToString());
                        }
                        else {
                            results.Add(entry.Key.ToString());
                        }
                    }

                    // alt_name holds a comma-separated list and each part is compared. Parts are
                    // not trimmed, so with "A, B" the second part is " B", which is distance 1
                    // from "B".
                    if (!reset && id != "halfstars" && DynamicEntryForEarth.GetAttribute("alt_name").ToString() != null &&
                        DynamicEntryForEarth.GetAttribute("alt_name").ToString() != string.Empty) {
                        string[] alts = DynamicEntryForEarth.GetAttribute("alt_name").ToString().Split(',');
                        foreach (string str in alts) {
                            if (Levenshtein(
                            str.ToUpper(), searchEntry.ToUpper()) == distance) {
                                resultCount++;
                                // reset is set inside the loop but not checked there, so several
                                // alt names of one entry can add it more than once;
                                // DeleteRedundantEntries removes those copies at the end.
                                reset = true;
                                if (DynamicEntryForEarth.GetAttribute("displayName").ToString() != string.Empty && DynamicEntryForEarth.GetAttribute("displayName") != null) {
                                    results.Add(DynamicEntryForEarth.GetAttribute("displayName").ToString());
                                }
                                else {
                                    results.Add(entry.Key.ToString());
                                }
                            }
                        }
                    }

                    // Cleared so the next entry starts with all of its names eligible.
                    reset = false;
                }

                // two entries in kepler system we need to add manually
                if (Levenshtein("KEPLER-16", searchEntry.ToUpper()) == distance && this.id == "stars") {
                    resultCount++;
                    results.Add("Kepler-16");
                }
                if (Levenshtein("KEPLER-16-A", searchEntry.ToUpper()) == distance && this.id == "stars") {
                    resultCount++;
                    results.Add("Kepler-16-A");
                }
                if (Levenshtein("KEPLER-16-B", searchEntry.ToUpper()) == distance && this.id == "stars") {
                    resultCount++;
                    results.Add("Kepler-16-B");
                }
                // If the database does not contain minResult
                // calculate distance again
                if (resultCount < minResultCount && distance < Math.Max(searchEntry.Length, LongestNameLength())) {
                   
                    // The list comes back unchanged, so the order stays by distance and then by
                    // items enumeration.
                    results = SortObjectNames(results);
                    // Recurses with the same accumulated list and count at the next distance.
                    return SearchWithDistance(searchEntry, distance + 1, 
                        minResultCount, results, resultCount);
                }

                // Else add results to result list and return it
                results = DeleteRedundantEntries(results);
                    return results;
        }

        /// <summary>
        /// Keeps the first occurrence of each string and preserves order. Each item does a linear
        /// Contains check, so the cost grows with the square of the list size.
        /// </summary>
        public List<string> DeleteRedundantEntries(List<string> list) {
            // we need to prune the SearchWithDistance search method since it returns
            // redundant entries at the moment
            List<string> listWithoutDuplicates = new List<string>();
            foreach (var item in list) {
                // The comparison is ordinal and case-sensitive, so "Kepler-16" and "KEPLER-16"
                // both survive.
                if (!listWithoutDuplicates.Contains(item)) {
                    listWithoutDuplicates.Add(item);    // add only the non-duplicate entries
                }
            }
            return listWithoutDuplicates;
        }

        [ExposedFunction]
        public bool DoesExist(string objName) {
            // First tries a direct key lookup, which is case-sensitive.
            if (this.items.Contains(objName)) {
                return true;
            }
            else {
                // Falls back to a linear scan comparing each entry's pl_name attribute exactly.
                foreach (DictionaryEntry entry in this.items) {
                    DynamicObject DynamicEntryForEarth = (DynamicObject)entry.Value;
                    if (DynamicEntryForEarth.GetAttribute("pl_name") != null && DynamicEntryForEarth.GetAttribute("pl_name").ToString() == objName) {
                        return true;
                    }
                }
            }
                return false;
            
            }
        
        // This is needed to find the Half-SAtars
        private List<string> SearchWithDistanceForHalfStars (string searchEntry, int distance, int minResultCount,
            List<string> results, int resultCount) { 
                // Go trough all stars
                foreach (DictionaryEntry entry in this.items) {
                    // Get its ID
                    if (Levenshtein(entry.Key.ToString().ToUpper(), searchEntry.ToUpper())
                        == distance) {
                        // Only the key is compared here; displayName and the other names are not
                        // tested at this distance.
                        resultCount++;
                        DynamicObject DynamicEntryForEarth = (DynamicObject)entry.Value;

                        // If the string distance is valid add it to result list
                        if (DynamicEntryForEarth.GetAttribute("displayName").ToString() != string.Empty 
                            && DynamicEntryForEarth.GetAttribute("displayName") != null
                            && !results.Contains(DynamicEntryForEarth.GetAttribute("displayName").ToString())) {
                            // Names are stored upper-cased, whether they come from displayName or
                            // from the key.
                            results.Add(DynamicEntryForEarth.GetAttribute("displayName").ToString().ToUpper());
                        }
                        else if (!results.Contains(DynamicEntryForEarth.GetAttribute("displayName").ToString())) {
                            results.Add(entry.Key.ToString().ToUpper());
                        }
                    }
                }
                // If the database does not contain minResult
                // calculate distance again
                if (resultCount < minResultCount) {
                 

                    // Larger distances are searched by SearchWithDistance, which also compares
                    // displayName, commonName and alt_name and applies the distance upper bound.
                    results = SortObjectNames(results);
                    return SearchWithDistance(searchEntry, distance + 1,
                        minResultCount, results, resultCount);
                }

                // Else add results to result list and return it

                    return results;
            }
      
        /// <summary>
        /// Returns its input unchanged; no ordering is applied.
        /// </summary>
        private List<string> SortObjectNames(List<string> listOfStrings) {
            return listOfStrings;
        }

        /// <summary>
        /// Gives the upper bound for the search distance. It starts at the length of "KEPLER-16-B"
        /// (11) so the three added Kepler names are covered. It then takes the maximum over every
        /// key and every displayName, commonName and alt_name, where alt_name counts the whole
        /// comma-separated string.
        /// </summary>
        private int LongestNameLength() {
            int longest = "KEPLER-16-B".Length;
            foreach (DictionaryEntry entry in this.items) {
                DynamicObject dyn = (DynamicObject)entry.Value;
                longest = Math.Max(longest, entry.Key.ToString().Length);
                foreach (string attr in new string[] { "displayName", "commonName", "alt_name" }) {
                    object value = dyn.GetAttribute(attr);
                    if (value != null) longest = Math.Max(longest, value.ToString().Length);
                }
            }
            return longest;
        }

       /// <summary>
       /// Computes the edit distance: the minimum number of single-character insertions, deletions
       /// and substitutions that turn a into b. The comparison is case-sensitive, so callers
       /// upper-case both sides. For example, "STAR" to "SCAR" is 1 and "SUN" to "SUNS" is 1.
       /// </summary>
       private int Levenshtein(string a, string b) {
            // if the strings are empty they have same lenght
           // this is for input deletion
            if (String.IsNullOrEmpty(a)) {
                // Turning an empty string into b takes b.Length insertions, and two empty or null
                // strings are at distance 0.
                if (!String.IsNullOrEmpty(b)) return b.Length;
                return 0;
            }
            if (String.IsNullOrEmpty(b)) {
                if (!String.IsNullOrEmpty(a)) return a.Length;
                return 0;
            }

            // Instantiate a table with size of a.lenght +1 and b.lenght +1
            int cost;
            // Cell [i, j] holds the distance between the first i characters of a and the first j
            // characters of b. Memory grows with the product of both lengths.
            int[,] table = new int[a.Length + 1, b.Length + 1];
            int min1, min2, min3;
            
            // Fill dummy data end of the edges of the table
            for (int i = 0; i <= table.GetUpperBound(0); i++) {
                // Turning i characters into an empty prefix takes i deletions.
                table[i, 0] = i;
            }

            for (int j = 0; j <= table.GetUpperBound(1); j++) {
                // Turning an empty prefix into j characters takes j insertions.
                table[0, j] = j;
            }

            // fill the table with the offsets between the stirngs
            for (int i = 1; i <= table.GetUpperBound(0); i++) {
                for (int j = 1; j <= table.GetUpperBound(1); j++) {
                    // The cost is 0 when the two characters are equal and 1 when they differ,
                    // which is the substitution cost.
                    cost = Convert.ToInt32(!(a[i - 1] == b[j - 1]));
                    // Deletion from a: the cell above plus one.
                    min1 = table[i - 1, j] + 1;
                    // Insertion into a: the cell to the left plus one.
                    min2 = table[i, j - 1] + 1;
                    // Substitution or a match: the diagonal cell plus the cost.
                    min3 = table[i - 1, j - 1] + cost;
                    table[i, j] = Math.Min(Math.Min(min1, min2), min3);
                }
            }

            // return the last value in the table, 
            // which is the string distance
            return table[table.GetUpperBound(0), table.GetUpperBound(1)];
        }

        // --- Accessors ---
        [ExposedFunction]
        public DynamicObject Get(string name) {
            // If the object name is empty return
            if (name == string.Empty) {
                // An empty name returns no object at all, not even a Kepler-16 fallback.
                return null;
            }

            // Go trough all stars
            foreach (DictionaryEntry entry in this.items) {
                // Linear scan over all entries, comparing the name case-insensitively against each
                // entry's displayName and id. The first match wins.
                DynamicObject DynamicEntryForEarth = (DynamicObject)entry.Value;
                // Parse its COMMONNAME
                if (name.ToUpper() == DynamicEntryForEarth.GetAttribute("displayName").ToString().ToUpper() || name.ToUpper() == DynamicEntryForEarth.GetAttribute("id").ToString().ToUpper()) {               
                    // change the white dwarfs to red stars
                    if (DynamicEntryForEarth.GetAttribute("starType") != null) {
                            // This changes the stored object itself, so entries with starType "L"
                            // keep the new starColor, has_constellation and letter for every later
                            // reader of items.
                            if (DynamicEntryForEarth.GetAttribute("starType").ToString() == "L") {
                                DynamicEntryForEarth.PutAttribute("starColor", "red star");
                                DynamicEntryForEarth.PutAttribute("has_constellation", false);
                                DynamicEntryForEarth.PutAttribute("letter", "M");
                            }                  
                        }


                    // Then return its DynamicObject
                    return DynamicEntryForEarth;
                }
            }

            // Handle Kepler 16 Binaries that cannot be in database because
            // there are no planets in the game
            if (name.Contains("KEPLER-16") && this.id == "stars") {
                // A fresh object is built on every call, so changes made by a caller do not
                // persist between lookups.
                DynamicObject entry = new DynamicObject();
                entry.GetDictionary().Add("commonName", string.Empty);
                entry.GetDictionary().Add("has_commonName", false);
                entry.GetDictionary().Add("has_type", true);
                entry.GetDictionary().Add("starColor", "orange star"); 
                // check which star entry we are looking for and apply the right mass
                if (name.Contains("KEPLER-16-B")) {
                    entry.GetDictionary().Add("st_mass", "0.20");
                }
                else {
                    entry.GetDictionary().Add("st_mass", "0.69");
                }

                entry.GetDictionary().Add("has_constellation", false);
                entry.GetDictionary().Add("constellation", string.Empty);
                entry.GetDictionary().Add("starType", "K");
                entry.GetDictionary().Add("badPlanet", false);
                entry.GetDictionary().Add("has_mass", true);
                entry.GetDictionary().Add("planet_count", "1");
                entry.GetDictionary().Add("has_magnitude", false);
                entry.GetDictionary().Add("magnitude", string.Empty);
                entry.GetDictionary().Add("letter", "K");
                entry.GetDictionary().Add("position", "(422221295450463.375000, 1794340926662407.25, 380777058109141.6875)");
                entry.GetDictionary().Add("system_radius", "2635916760.000000");

                // Only these exact names get an id, displayName, mass, radius and color. Any other
                // name containing KEPLER-16, such as "KEPLER-16-C", returns an object with just
                // the shared attributes above.
                switch (name) {
                    case "KEPLER-16":
                        entry.GetDictionary().Add("id", "KEPLER-16");
                        entry.GetDictionary().Add("alt_name", "Kepler-16");
                        entry.GetDictionary().Add("displayName", "Kepler-16");
                        entry.GetDictionary().Add("mass", "5655356059547401911133011968.000000");
                        entry.GetDictionary().Add("radius", "512776.794721");
                        entry.GetDictionary().Add("color", "RGBA(255, 255, 153, 0.4)");
                        break;
                    case "KEPLER-16-A": case "bin_KEPLER-16-A":
                        entry.GetDictionary().Add("id", "bin_KEPLER-16-A");
                        entry.GetDictionary().Add("alt_name", "KEPLER-16-A");
                        entry.GetDictionary().Add("displayName", "KEPLER-16-A");
                        entry.GetDictionary().Add("mass", "1.37175812e30");
                        entry.GetDictionary().Add("radius", "451309.95");
                        entry.GetDictionary().Add("color", "RGBA(186, 186, 186, 255, 0.4)");
                        break;
                    case "KEPLER-16-B": case "bin_KEPLER-16-B":
                        entry.GetDictionary().Add("id", "bin_KEPLER-16-B");
                        entry.GetDictionary().Add("alt_name", "KEPLER-16-B");
                        entry.GetDictionary().Add("displayName", "KEPLER-16-B");
                        entry.GetDictionary().Add("mass", "4.02855746e29");
                        entry.GetDictionary().Add("radius", "157342.965");
                        entry.GetDictionary().Add("color", "RGBA(186, 186, 186, 255, 0.4)");
                        break;
                }

                return entry;
            }
            else {
                return null;
            }

        }

        /// <summary>
        /// Returns the field value of the first entry whose criteria attribute equals
        /// criteriaValue, ignoring case. It returns an empty string when no entry has both
        /// attributes with a matching value.
        /// </summary>
        [ExposedFunction]
        public string GetFieldValueBy(string criteria, string criteriaValue, string field) {
            // When criteriaValue is already a key, the entry's displayName is returned directly.
            // If the entry has no displayName, the checks below run.
            if (criteria == "displayName" && field == "id" && items.Contains(criteriaValue)) {
                DynamicObject docID = (DynamicObject)items[criteriaValue];
                if (docID.HasAttribute("displayName")) {
                   return docID.GetAttribute("displayName").ToString();
                }
            }
            // Maps the Kepler-16 names to the ids Get assigns, for example "KEPLER-16-A" to
            // "bin_KEPLER-16-A". Any other string containing KEPLER-16 is returned unchanged.
            if (criteria == "displayName" && field == "id" && criteriaValue.Contains("KEPLER-16")) {
                switch (criteriaValue) {
                    case "KEPLER-16":
                        criteriaValue = "KEPLER-16";
                        break;
                    case "KEPLER-16-A": case "bin_KEPLER-16-A":
                        criteriaValue = "bin_KEPLER-16-A";
                        break;
                    case "KEPLER-16-B": case "bin_KEPLER-16-B":
                        criteriaValue = "bin_KEPLER-16-B";
                        break;
                }
                return criteriaValue;
            }
          
            // Go trough all entries
            foreach (DictionaryEntry entry in this.items) {
                // Get its COMMONNAME
                DynamicObject doc = (DynamicObject)entry.Value;
                // HasAttribute is checked for both attributes before they are read.
                if (doc.HasAttribute(criteria) && doc.GetAttribute(criteria).ToString().ToUpper() == criteriaValue.ToUpper() && doc.HasAttribute(field)) {
                    return doc.GetAttribute(field).ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks up the name as an exact key in the caller's library and casts the stored value. It
        /// returns null when the name is absent.
        /// </summary>
        [ExposedFunction]
        public SystemObject GetBinObject(string name, Dictionary<string, WeakSystemObject> systemObjectLibrary) {
            if (systemObjectLibrary.ContainsKey(name)) {
                    return (SystemObject)systemObjectLibrary[name];
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Both names must be keys in items. The position attribute is parsed as text such as "(x,
        /// y, z)" and the straight-line distance is returned as a string. For example, "(1, 2, 2)"
        /// and "(0,0,0)" give "3".
        /// </summary>
        [ExposedFunction]
        public string DistanceBetweenTwoDBEntries(string nameFrom, string nameTo) {
            DynamicObject doc = (DynamicObject)items[nameFrom];
            DynamicObject doc2 = (DynamicObject)items[nameTo];
           
            // Get it's POSITION
            string position = doc.GetAttribute("position").ToString();
            // Parentheses and spaces are removed so that a plain comma split leaves three numbers.
            position = position.Replace("(", string.Empty);
            position = position.Replace(")", string.Empty);
            position = position.Replace(" ", string.Empty);
            string[] x = position.Split(',');
            // Parsing with the invariant culture requires '.' as the decimal separator, regardless
            // of the system locale.
            UnityEngine.Vector3 a = new UnityEngine.Vector3(float.Parse(x[0], CultureInfo.InvariantCulture), float.Parse(x[1], CultureInfo.InvariantCulture), float.Parse(x[2], CultureInfo.InvariantCulture));
            // Get it's POSITION
            string position2 = doc2.GetAttribute("position").ToString();
            position2 = position2.Replace("(", string.Empty);
            position2 = position2.Replace(")", string.Empty);
            position2 = position2.Replace(" ", string.Empty);
            string[] y = position2.Split(',');
            UnityEngine.Vector3 b = new UnityEngine.Vector3(float.Parse(y[0], CultureInfo.InvariantCulture), float.Parse(y[1], CultureInfo.InvariantCulture), float.Parse(y[2], CultureInfo.InvariantCulture));

            // The coordinates are single-precision, so very large positions keep only about seven
            // significant digits.
            return UnityEngine.Vector3.Distance(a, b).ToString();
        }

        /// <summary>
        /// name selects an indexed column and idx a value within it. Index keys are the decoded
        /// values, so a string idx only finds columns whose values are strings; an int value 5 does
        /// not match "5". For each object with that value, the document's addPlanetList script runs
        /// with currentPlanetFromStar set to the object's id.
        /// </summary>
        [ExposedFunction]
        public void IndexedGet(string name, string idx, Document.Document doc) {
            // Make sure index and its table exist
            if (this.indiciesByName.Contains(name) && ((Hashtable)this.indiciesByName[name]).Contains(idx)) {
                // Loop thru the list of results
                foreach (DynamicObject dyn in ((List<DynamicObject>)((Hashtable)this.indiciesByName[name])[idx])) {
                    // adds planet to scrollview
                    Document.Helper.ExecuteScriptWithVariable("addPlanetList", doc, "currentPlanetFromStar", dyn.GetAttribute("id")
                        .ToString());
                }
            }
        }
        /// <summary>
        /// Returns a shader and texture markup string for a planet. A fixed string is used for one
        /// named planet, and ShaderStringBuilder handles all others based on keywords in
        /// objectType.
        /// </summary>
        [ExposedFunction]
        public string ReturnShaderString(string objectType, string objName) {
            // Lower-casing makes the keyword checks below case-insensitive. The objName check is
            // not lowered and remains case-sensitive.
            objectType = objectType.ToLower();
            // Kepler-7-b cannot be definied by its objectatype, becaue all planets are hot gas giants
            if (objName.Contains("KEPLER-7_B")) {
                string retString = "<shader name=\"Explorer/Exoplanet\" >" +
                    "<float name=\"_BaseMapCrossFade\" value=\"0.0361982761119484\" />" +
                    " <color name=\"_BaseRColor\" value=\"205, 69, 69, 255\" />" +
                    " <color name=\"_BaseGColor\" value=\"55, 197, 55, 255\" />" +
                    " <color name=\"_BaseBColor\" value=\"82, 82, 196, 255\" />" +
                    " <float name=\"_NormalMapCrossFade\" value=\"0.433149556365399\" />" +
                    " <float name=\"_NormalMapExaggeration\" value=\"-0.04678195\" />" +
                    " <color name=\"_DetailColor1\" value=\"113, 113, 144, 56\" />" +
                    " <color name=\"_DetailColor2\" value=\"105, 109, 55, 55\" />" +
                    " <color name=\"_DetailColor3\" value=\"225, 99, 140, 31\" />" +
                    " </shader> <textureSet targetPropertyName=\"_BaseMap1\" source=\"images\" " +
                    "baseUrl=\"$SERVERURL/content/common/textures/exoplanets/kepler7bMap\" " +
                    "urlExtension=\".png\" /> <textureSet targetPropertyName=\"_NormalMap1\" " +
                    "source=\"images\" baseUrl=\"$SERVERURL/content/common/textures/exoplanets/kepler7bMap\" " +
                    "urlExtension=\".png\" /> <textureSet targetPropertyName=\"_DetailMap1\" source=\"images\" " +
                    "baseUrl=\"$SERVERURL/content/common/textures/exoplanets/kepler7bMap\" urlExtension=\".png\" " +
                    "/> <textureSet targetPropertyName=\"_DetailMap2\" source=\"images\" " +
                    "baseUrl=\"$SERVERURL/content/common/textures/exoplanets/kepler7bMap\" urlExtension=\".png\" />";
                return retString;
            }
            else {
                // Stays "Unknown" when no keyword pair matches.
                string type = "Unknown";
                ShaderStringBuilder shaderBuilder = new ShaderStringBuilder(objName);

                // The checks run in order and a later match overrides an earlier one. For example,
                // "lava no atmosphere" first sets LavaAtmos and then LavaNoAtmos, and "hot jupiter
                // gas giant" ends as HotJupiter.
                if (objectType.Contains("gas") && objectType.Contains("giant"))
                    type = "GasGiant";
                if (objectType.Contains("hot") 
                    && objectType.Contains("jupiter"))
                    type = "HotJupiter";
                if (objectType.Contains("lava") 
                    && objectType.Contains("atmos"))
                    type = "LavaAtmos";
                if (objectType.Contains("lava") 
                    && objectType.Contains("no") 
                    && objectType.Contains("atmos"))
                    type = "LavaNoAtmos";
                if (objectType.Contains("ice") 
                    && objectType.Contains("atmos"))
                    type = "IceAtmos";
                if (objectType.Contains("desert") 
                    && objectType.Contains("atmos"))
                    type = "DesertAtmos";
                if (objectType.Contains("desert") 
                    && objectType.Contains("no") 
                    && objectType.Contains("atmos"))
                    type = "DesertNoAtmos";

                // The builder's output is read only after BuildShaderString has run.
                shaderBuilder.BuildShaderString(type);
                string shaderSetUp = shaderBuilder.output;
                return shaderSetUp;
            }
            
        }

        // --- Callbacks ---
        void OnDownloadDone(Download download, WWW webObject) {
            // Decodes the downloaded binary database. The layout is a 4-byte magic value, a UInt16
            // header count, then each header as a signed type byte followed by a length byte and a
            // UTF-8 name. After that come records until the end, each a length byte and a UTF-8 id
            // followed by one value per header in header order. BinaryReader reads multi-byte
            // values little-endian.
            var dataStream = new MemoryStream(webObject.bytes);
            var dataReader = new BinaryReader(dataStream);
            
            // On a mismatch nothing is loaded and the exception leaves items empty.
            if (dataReader.ReadUInt32() != MAGIC) {
                throw new System.ApplicationException(
                    "Invalid MetaDatabase magic number"
                );
            }
            
            int headerEntries = dataReader.ReadUInt16();
            // Runs exactly headerEntries times; a count of 0 gives records that contain only an
            // id.
            while (headerEntries-- != 0) {
                Header newheader = new Header();
                
                newheader.type = dataReader.ReadSByte();
                // The name length is a single byte, so names are limited to 255 bytes of UTF-8.
                newheader.name = Encoding.UTF8.GetString(
                    dataReader.ReadBytes(dataReader.ReadByte())
                );

                // Negation recovers the real type code, for example -1 becomes 1 for an indexed
                // short string. The index table is created once per column and shared with
                // indiciesByName.
                if (newheader.type < 0) {
                    newheader.type = -newheader.type;
                    newheader.index = new Hashtable();
                    indiciesByName[newheader.name] = newheader.index;
                }
                else {
                    newheader.index = null;
                }
                
                headers.Add(newheader);
            }

            // Records are read until PeekChar reports the end of the stream.
            while (dataReader.PeekChar() != -1) {
                var obj = new DynamicObject();
                int objsize;

                // The id length is a single byte, so ids are at most 255 bytes of UTF-8.
                obj["id"] = Encoding.UTF8.GetString(dataReader.ReadBytes(dataReader.ReadByte()));

                foreach (var header in headers) {
                    switch (header.type) {
                        case 0x00:
                            obj[header.name] = dataReader.ReadInt32();
                            break;
                        case 0x01:
                            // Type 1 is a string with a one-byte length, up to 255 bytes; a zero
                            // length stores an empty string.
                            objsize = (int)dataReader.ReadByte();
                            if (objsize < 1) {
                                obj[header.name] = string.Empty;
                            }
                            else {
                                obj[header.name] = Encoding.UTF8.GetString(dataReader.ReadBytes(objsize));
                            }
                            
                            break;
                        case 0x02:
                            // Type 2 is a string with an Int32 length; zero or negative lengths
                            // store an empty string and read no further bytes.
                            objsize = dataReader.ReadInt32();
                            if (objsize < 1) {
                                obj[header.name] = string.Empty;
                            }
                            else {
                                obj[header.name] = Encoding.UTF8.GetString(dataReader.ReadBytes(objsize));
                            }
                            
                            break;
                        case 0x03:
                            obj[header.name] = dataReader.ReadSingle();
                            break;
                        case 0x04:
                            obj[header.name] = dataReader.ReadDouble();
                            break;
                        case 0x05:
                            obj[header.name] = new UnityEngine.Vector2(
                                dataReader.ReadSingle(),
                                dataReader.ReadSingle()
                            );
                            break;
                        case 0x06:
                            obj[header.name] = new Ranger.Vector2(
                                dataReader.ReadDouble(),
                                dataReader.ReadDouble()
                            );
                            break;
                        case 0x07:
                            obj[header.name] = new UnityEngine.Vector3(
                                dataReader.ReadSingle(),
                                dataReader.ReadSingle(),
                                dataReader.ReadSingle()
                            );
                            break;
                        case 0x08:
                            obj[header.name] = new Vector3d(
                                dataReader.ReadDouble(),
                                dataReader.ReadDouble(),
                                dataReader.ReadDouble()
                            );
                            break;
                        case 0x09:
                            obj[header.name] = new Quaternion(
                                dataReader.ReadSingle(),
                                dataReader.ReadSingle(),
                                dataReader.ReadSingle(),
                                dataReader.ReadSingle()
                            );
                            break;
                        case 0x0A:
                            obj[header.name] = new RotationQuaternion(
                                dataReader.ReadDouble(),
                                dataReader.ReadDouble(),
                                dataReader.ReadDouble(),
                                dataReader.ReadDouble()
                            );
                            break;
                        case 0x0B:
                            // Each channel byte is scaled to 0..1, so 255 gives 1.0 and 128 gives
                            // about 0.502. The three-argument constructor leaves alpha at 1.
                            obj[header.name] = new Color(
                                (float)dataReader.ReadByte() / 255f,
                                (float)dataReader.ReadByte() / 255f,
                                (float)dataReader.ReadByte() / 255f
                            );
                            break;
                        case 0x0C:
                            // Any nonzero byte decodes as true.
                            obj[header.name] = (dataReader.ReadByte() == 0) ? false : true;
                            break;
                        default:
                            // An unknown type stops loading, but records already added to items
                            // remain.
                            throw new System.ApplicationException(
                                "Unsupported MetaDatabase header type: "+header.type
                            );
                    }

                    // The index is updated while fields are read, before the duplicate check
                    // below, so a skipped duplicate record still appears in the index lists.
                    if (header.index != null) {
                        // Boxed values are compared by their own equality, so equal numbers or
                        // strings share one list.
                        if (!header.index.Contains(obj[header.name]))
                            header.index[obj[header.name]] = new List<DynamicObject>();

                        ((List<DynamicObject>)header.index[obj[header.name]]).Add(obj);
                    }
                }

                // The first record with a given id is kept; later ones are reported by their
                // displayName and skipped.
                if (items.Contains(obj["id"])) {
                    Console.Get().Write(
                        "Duplicate ID detected, ignoring: " +
                        obj.GetAttribute("displayName"), false
                    );
                    continue;
                }
                else {
                    entryCount++;
                }
                
                items.Add(obj["id"], obj);
            }

            // The reader is closed first, then the stream it wraps.
            dataReader.Close();
            dataStream.Close();
        }
    }

}
