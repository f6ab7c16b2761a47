/*
 * Builds a browsable list of system objects from the application's systemObjectLibrary. GetResults
 * tests each live object against the search text in one SearchType mode. It groups the matches
 * into buckets: one unnamed bucket, the object's first layer, or a category assigned by a
 * membership script. It sorts inside each bucket per SortType and flattens the buckets into
 * results, putting a "category" header entry before each named bucket. Every exposed setter reruns
 * GetResults when its value actually changes, while Parse reads the options from XML attributes
 * and runs the search once.
 */
using Common.Xml;
using EcmaScript;
using Explorer.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Explorer.Document.Data
{
	public class SearchDataSource : ListDataSourceDescription
	{
		public enum SearchType
		{
			DisplayHas,
			DisplayStarts,
			DisplayEnds,
			IdHas,
			IdStarts,
			IdEnds,
			LayerHas,
			LayerStarts,
			LayerEnds,
			LayerIs,
			LayerIsNot
		}

		public enum SortType
		{
			None,
			Name,
			DisplayName,
			Priority,
			FirstLayer,
			FirstLayerThenName,
			FirstLayerThenDisplayName,
			FirstLayerThenPriority,
			Category,
			CategoryThenName,
			CategoryThenDisplayName,
			CategoryThenPriority
		}

		/// <summary>
		/// Held weakly; the parentDocument getter converts it back through WeakDocument, which
		/// yields null once the document is collected or disposed.
		/// </summary>
		private WeakDocument _parentDocument;

		private string _search;

		private bool _caseInsensitive;

		/// <summary>
		/// Starting value only; the constructor always overwrites it from its type argument.
		/// </summary>
		private SearchDataSource.SearchType _searchBy = SearchDataSource.SearchType.IdHas;

		private bool _reverseSort;

		private SearchDataSource.SortType _sortBy;

		/// <summary>
		/// Counts matched objects only, not the category header entries in results, so it can be
		/// smaller than the number of entries GetDataSource yields.
		/// </summary>
		private int _resultCount;

		/// <summary>
		/// Script run for each matched object in the Category sort modes to fill the entry's
		/// "category"; the other sort modes ignore it.
		/// </summary>
		[ExposedMember]
		public string membershipScriptId = string.Empty;

		/// <summary>
		/// Flattened output of the last GetResults call: category headers, each followed by their
		/// item entries.
		/// </summary>
		private List<DynamicObject> results = new List<DynamicObject>();

		/// <summary>
		/// Parses the mode strings but does not search, so results stays empty until GetResults
		/// runs; Parse makes that call. Both strings must be non-null, since the parsers call
		/// ToUpper on them.
		/// </summary>
		public SearchDataSource(Document parentDocument, string defaultSearch, string type, string sort)
		{
			this._parentDocument = parentDocument;
			this._search = defaultSearch;
			this._searchBy = SearchDataSource.ParseSearchType(type);
			this._sortBy = SearchDataSource.ParseSortType(sort);
		}

		[ExposedMember]
		public Document parentDocument
		{
			get
			{
				return this._parentDocument;
			}
		}

		[ExposedMember]
		public string search
		{
			get
			{
				return this._search;
			}
			set
			{
				// Equal values return early so an unchanged assignment does not rescan the whole
				// library; assigning null empties the results.
				if (value == this._search)
				{
					return;
				}
				this._search = value;
				this.GetResults();
			}
		}

		[ExposedMember]
		public bool caseInsensitive
		{
			get
			{
				return this._caseInsensitive;
			}
			set
			{
				if (this._caseInsensitive == value)
				{
					return;
				}
				this._caseInsensitive = value;
				this.GetResults();
			}
		}

		[ExposedMember]
		public SearchDataSource.SearchType searchBy
		{
			get
			{
				return this._searchBy;
			}
			set
			{
				if (value == this._searchBy)
				{
					return;
				}
				this._searchBy = value;
				this.GetResults();
			}
		}

		[ExposedFunction]
		private static SearchDataSource.SearchType ParseSearchType(string type)
		{
			// Uppercasing makes phrase matching case-insensitive; any unlisted phrase, such as "ID
			// HAS" or "NAME", falls through to IdHas.
			string text = type.ToUpper();
			switch (text)
			{
			// Here "DISPLAY NAME" alone means a contains search, while ParseSortType maps the same
			// phrase to DisplayName ordering.
			case "DISPLAY NAME":
			case "DISPLAY ID":
			case "DISPLAY NAME HAS":
			case "DISPLAY ID HAS":
			case "DISPLAY NAME CONTAINS":
			case "DISPLAY ID CONTAINS":
				return SearchDataSource.SearchType.DisplayHas;
			case "DISPLAY NAME STARTS":
			case "DISPLAY ID STARTS":
			case "DISPLAY NAME BEGINS":
			case "DISPLAY ID BEGINS":
			case "DISPLAY NAME STARTS WITH":
			case "DISPLAY ID STARTS WITH":
			case "DISPLAY NAME BEGINS WITH":
			case "DISPLAY ID BEGINS WITH":
				return SearchDataSource.SearchType.DisplayStarts;
			case "DISPLAY NAME ENDS":
			case "DISPLAY ID ENDS":
			case "DISPLAY NAME ENDS WITH":
			case "DISPLAY ID ENDS WITH":
				return SearchDataSource.SearchType.DisplayEnds;
			case "NAME STARTS":
			case "ID STARTS":
			case "NAME BEGINS":
			case "ID BEGINS":
			case "NAME STARTS WITH":
			case "ID STARTS WITH":
			case "NAME BEGINS WITH":
			case "ID BEGINS WITH":
				return SearchDataSource.SearchType.IdStarts;
			case "NAME ENDS":
			case "ID ENDS":
			case "NAME ENDS WITH":
			case "ID ENDS WITH":
				return SearchDataSource.SearchType.IdEnds;
			case "LAYER HAS":
			case "LAYER CONTAINS":
				return SearchDataSource.SearchType.LayerHas;
			case "LAYER STARTS":
			case "LAYER BEGINS":
			case "LAYER STARTS WITH":
			case "LAYER BEGINS WITH":
				return SearchDataSource.SearchType.LayerStarts;
			case "LAYER ENDS":
			case "LAYER ENDS WITH":
				return SearchDataSource.SearchType.LayerEnds;
			// LAYER and LAYERNAME need an exact layer match, unlike the HAS, STARTS and ENDS
			// forms.
			case "LAYERNAME":
			case "LAYER":
				return SearchDataSource.SearchType.LayerIs;
			case "NOT LAYER":
			case "NOT IN LAYER":
				return SearchDataSource.SearchType.LayerIsNot;
			default:
				return SearchDataSource.SearchType.IdHas;
			}
		}

		[ExposedFunction]
		public void SetSearchType(string type)
		{
			// Goes through the searchBy setter, so a changed mode reruns the search.
			this.searchBy = SearchDataSource.ParseSearchType(type);
		}

		[ExposedMember]
		public bool reverseSort
		{
			get
			{
				return this._reverseSort;
			}
			set
			{
				if (this._reverseSort == value)
				{
					return;
				}
				this._reverseSort = value;
				this.GetResults();
			}
		}

		[ExposedFunction]
		private static SearchDataSource.SortType ParseSortType(string type)
		{
			// Unlisted text, including the "none" default from Parse, yields SortType.None, which
			// keeps the library's enumeration order.
			string text = type.ToUpper();
			switch (text)
			{
			case "NAME":
			case "ID":
				return SearchDataSource.SortType.Name;
			case "DISPLAY NAME":
			case "DISPLAY ID":
				return SearchDataSource.SortType.DisplayName;
			case "PRIORITY":
				return SearchDataSource.SortType.Priority;
			case "LAYER":
			case "FIRST LAYER":
				return SearchDataSource.SortType.FirstLayer;
			case "LAYER THEN NAME":
			case "FIRST LAYER THEN NAME":
			case "LAYER THEN ID":
			case "FIRST LAYER THEN ID":
				return SearchDataSource.SortType.FirstLayerThenName;
			case "LAYER THEN DISPLAY NAME":
			case "FIRST LAYER THEN DISPLAY NAME":
			case "LAYER THEN DISPLAY ID":
			case "FIRST LAYER THEN DISPLAY ID":
				return SearchDataSource.SortType.FirstLayerThenDisplayName;
			case "LAYER THEN PRIORITY":
			case "FIRST LAYER THEN PRIORITY":
				return SearchDataSource.SortType.FirstLayerThenPriority;
			case "CATEGORY":
				return SearchDataSource.SortType.Category;
			case "CATEGORY THEN NAME":
			case "CATEGORY THEN ID":
				return SearchDataSource.SortType.CategoryThenName;
			case "CATEGORY THEN DISPLAY NAME":
			case "CATEGORY THEN DISPLAY ID":
				return SearchDataSource.SortType.CategoryThenDisplayName;
			case "CATEGORY THEN PRIORITY":
				return SearchDataSource.SortType.CategoryThenPriority;
			default:
				return SearchDataSource.SortType.None;
			}
		}

		[ExposedFunction]
		public void SetSortType(string type)
		{
			this.sortBy = SearchDataSource.ParseSortType(type);
		}

		[ExposedMember]
		public SearchDataSource.SortType sortBy
		{
			get
			{
				return this._sortBy;
			}
			set
			{
				if (value == this._sortBy)
				{
					return;
				}
				this._sortBy = value;
				this.GetResults();
			}
		}

		[ExposedFunction]
		public static SearchDataSource Parse(XmlElement rootElem, Document parentDocument)
		{
			string text = XmlParser.ParseStringAttribute("search", rootElem, string.Empty);
			string type = XmlParser.ParseStringAttribute("by", rootElem, "id");
			string sort = XmlParser.ParseStringAttribute("sort", rootElem, "none");
			string membershipScriptId = XmlParser.ParseStringAttribute("membershipScriptId", rootElem, string.Empty);
			bool reverseSort = XmlParser.ParseBoolAttribute("reverse", rootElem, false);
			bool caseInsensitive = XmlParser.ParseBoolAttribute("insensitive", rootElem, false);
			SearchDataSource searchDataSource = new SearchDataSource(parentDocument, text, type, sort);
			searchDataSource.membershipScriptId = membershipScriptId;
			// These fields are set directly rather than through the setters, each of which would
			// rerun GetResults; the single call below searches with every option in place.
			searchDataSource._reverseSort = reverseSort;
			searchDataSource._caseInsensitive = caseInsensitive;
			searchDataSource.GetResults();
			return searchDataSource;
		}

		public override IEnumerable GetDataSource()
		{
			// Deferred query that skips null entries; enumerating it after a later GetResults
			// reflects the rebuilt list.
			return from o in this.results
			where o != null
			select o;
		}

		[ExposedMember]
		public int resultCount
		{
			get
			{
				return this._resultCount;
			}
		}

		/// <summary>
		/// Orders by the "objectId" string, uppercased on both sides so case is ignored; every
		/// entry built in GetResults carries that key before sorting.
		/// </summary>
		private static int CompareNamesInsensitive(DynamicObject a, DynamicObject b)
		{
			return (a["objectId"] as string).ToUpper().CompareTo((b["objectId"] as string).ToUpper());
		}

		private static int CompareNames(DynamicObject a, DynamicObject b)
		{
			return (a["objectId"] as string).CompareTo(b["objectId"] as string);
		}

		private static int CompareDisplayNamesInsensitive(DynamicObject a, DynamicObject b)
		{
			// Resolves each entry's "weakObject" back to its SystemObject and compares the
			// uppercased display names.
			return ((SystemObject)(a["weakObject"] as WeakSystemObject)).displayName.ToUpper().CompareTo(((SystemObject)(b["weakObject"] as WeakSystemObject)).displayName.ToUpper());
		}

		private static int CompareDisplayNames(DynamicObject a, DynamicObject b)
		{
			return ((SystemObject)(a["weakObject"] as WeakSystemObject)).displayName.CompareTo(((SystemObject)(b["weakObject"] as WeakSystemObject)).displayName);
		}

		private static int ComparePriorities(DynamicObject a, DynamicObject b)
		{
			// Leaves the ordering to SystemObject's own CompareTo, so caseInsensitive has no
			// effect on this sort.
			return ((SystemObject)(a["weakObject"] as WeakSystemObject)).CompareTo((SystemObject)(b["weakObject"] as WeakSystemObject));
		}

		[ExposedFunction]
		public int GetResults()
		{
			// Previous output is discarded first, so a null search leaves an empty list and a
			// count of 0.
			this.results.Clear();
			this._resultCount = 0;
			if (this._search == null)
			{
				return 0;
			}
			// In case-insensitive mode, the query is uppercased once here and each candidate
			// string below, so both sides compare in upper case; e.g. "mar" finds "Mars" because
			// "MARS" contains "MAR".
			string text = this._caseInsensitive ? this._search.ToUpper() : this._search;
			// Maps a bucket key to its entries; output groups follow this dictionary's enumeration
			// order, and buckets are never sorted among themselves.
			Dictionary<string, List<DynamicObject>> dictionary = new Dictionary<string, List<DynamicObject>>();
			// Ungrouped sort modes put every match in one empty-key bucket. It is created up front
			// because the add below indexes it without a check, and its empty key also gets no
			// header.
			if (this._sortBy == SearchDataSource.SortType.None || this._sortBy == SearchDataSource.SortType.Priority || this._sortBy == SearchDataSource.SortType.Name || this._sortBy == SearchDataSource.SortType.DisplayName)
			{
				dictionary.Add(string.Empty, new List<DynamicObject>());
			}
			foreach (WeakSystemObject weakSystemObject in Application.Get().systemObjectLibrary.Values)
			{
				SystemObject systemObject = (SystemObject)weakSystemObject;
				// Library entries whose weak reference no longer resolves to a live object are
				// skipped.
				if (systemObject == null)
				{
					continue;
				}
				string text2 = this._caseInsensitive ? systemObject.displayName.ToUpper() : systemObject.displayName;
				string text3 = this._caseInsensitive ? systemObject.id.ToUpper() : systemObject.id;
				bool flag = false;
				// With an empty query, every Has, Starts and Ends mode matches every object, since
				// any string contains, starts with and ends with the empty string.
				switch (this._searchBy)
				{
				case SearchDataSource.SearchType.DisplayHas:
					if (text2.Contains(text))
					{
						flag = true;
					}
					break;
				case SearchDataSource.SearchType.DisplayStarts:
					if (text2.StartsWith(text))
					{
						flag = true;
					}
					break;
				case SearchDataSource.SearchType.DisplayEnds:
					if (text2.EndsWith(text))
					{
						flag = true;
					}
					break;
				case SearchDataSource.SearchType.IdHas:
					if (text3.Contains(text))
					{
						flag = true;
					}
					break;
				case SearchDataSource.SearchType.IdStarts:
					if (text3.StartsWith(text))
					{
						flag = true;
					}
					break;
				case SearchDataSource.SearchType.IdEnds:
					if (text3.EndsWith(text))
					{
						flag = true;
					}
					break;
				case SearchDataSource.SearchType.LayerHas:
					foreach (string text4 in systemObject.layers)
					{
						// The !flag test stops further matching once any layer has hit; an object
						// with no layers never matches the layer Has, Starts, Ends or Is modes.
						if (!flag && ((this._caseInsensitive && text4.ToUpper().Contains(text)) || (!this._caseInsensitive && text4.Contains(text))))
						{
							flag = true;
						}
					}
					break;
				case SearchDataSource.SearchType.LayerStarts:
					foreach (string text5 in systemObject.layers)
					{
						if (!flag && ((this._caseInsensitive && text5.ToUpper().StartsWith(text)) || (!this._caseInsensitive && text5.StartsWith(text))))
						{
							flag = true;
						}
					}
					break;
				case SearchDataSource.SearchType.LayerEnds:
					foreach (string text6 in systemObject.layers)
					{
						if (!flag && ((this._caseInsensitive && text6.ToUpper().EndsWith(text)) || (!this._caseInsensitive && text6.EndsWith(text))))
						{
							flag = true;
						}
					}
					break;
				case SearchDataSource.SearchType.LayerIs:
					foreach (string text7 in systemObject.layers)
					{
						if (!flag && ((this._caseInsensitive && text7.ToUpper() == text) || (!this._caseInsensitive && text7 == text)))
						{
							flag = true;
						}
					}
					break;
				case SearchDataSource.SearchType.LayerIsNot:
					// Inverse test: the object starts as a match and is cleared by any layer equal
					// to the query. Layers ["Moons", "Inner"] with query "Inner" are excluded, and
					// an object with no layers is included.
					flag = true;
					foreach (string layer in systemObject.layers)
					{
						if (flag && ((this._caseInsensitive && layer.ToUpper() == text) || (!this._caseInsensitive && layer == text)))
						{
							flag = false;
						}
					}
					break;
				}
				if (flag)
				{
					// Counted once per matched object; header entries are never counted.
					this._resultCount++;
					DynamicObject dynamicObject = new DynamicObject();
					dynamicObject["objectId"] = systemObject.id;
					dynamicObject["weakObject"] = systemObject.GetWeakReference();
					dynamicObject["type"] = "item";
					switch (this._sortBy)
					{
					case SearchDataSource.SortType.None:
					case SearchDataSource.SortType.Name:
					case SearchDataSource.SortType.DisplayName:
					case SearchDataSource.SortType.Priority:
						dictionary[string.Empty].Add(dynamicObject);
						break;
					case SearchDataSource.SortType.FirstLayer:
					case SearchDataSource.SortType.FirstLayerThenName:
					case SearchDataSource.SortType.FirstLayerThenDisplayName:
					case SearchDataSource.SortType.FirstLayerThenPriority:
						// The first layer is both stored as the entry's category and used as its
						// bucket key.
						dynamicObject["category"] = systemObject.firstLayer;
						if (!dictionary.ContainsKey(systemObject.firstLayer))
						{
							dictionary.Add(systemObject.firstLayer, new List<DynamicObject>());
						}
						dictionary[systemObject.firstLayer].Add(dynamicObject);
						break;
					case SearchDataSource.SortType.Category:
					case SearchDataSource.SortType.CategoryThenName:
					case SearchDataSource.SortType.CategoryThenDisplayName:
					case SearchDataSource.SortType.CategoryThenPriority:
					{
						// The membership script receives the entry as "item", and "category" is
						// read back from the entry afterwards; a missing or non-string value puts
						// the entry in an "Unknown" bucket.
						Helper.ExecuteScriptWithVariable(this.membershipScriptId, this._parentDocument, "item", dynamicObject);
						string text8 = dynamicObject["category"] as string;
						if (text8 == null)
						{
							text8 = "Unknown";
						}
						if (!dictionary.ContainsKey(text8))
						{
							dictionary.Add(text8, new List<DynamicObject>());
						}
						dictionary[text8].Add(dynamicObject);
						break;
					}
					}
				}
			}
			// Only Name and the Then-Name variants sort by id here. Plain FirstLayer and Category
			// keep scan order within each bucket, so reverseSort has no effect for them or for
			// None.
			if (this._sortBy == SearchDataSource.SortType.CategoryThenName || this._sortBy == SearchDataSource.SortType.FirstLayerThenName || this._sortBy == SearchDataSource.SortType.Name)
			{
				foreach (List<DynamicObject> list in dictionary.Values)
				{
					if (this._caseInsensitive)
					{
						list.Sort(new Comparison<DynamicObject>(SearchDataSource.CompareNamesInsensitive));
					}
					else
					{
						list.Sort(new Comparison<DynamicObject>(SearchDataSource.CompareNames));
					}
					if (this._reverseSort)
					{
						// Reversing after an ascending sort gives descending order within each
						// bucket; bucket order itself is unchanged.
						list.Reverse();
					}
				}
			}
			if (this._sortBy == SearchDataSource.SortType.CategoryThenDisplayName || this._sortBy == SearchDataSource.SortType.FirstLayerThenDisplayName || this._sortBy == SearchDataSource.SortType.DisplayName)
			{
				foreach (List<DynamicObject> list2 in dictionary.Values)
				{
					if (this._caseInsensitive)
					{
						list2.Sort(new Comparison<DynamicObject>(SearchDataSource.CompareDisplayNamesInsensitive));
					}
					else
					{
						list2.Sort(new Comparison<DynamicObject>(SearchDataSource.CompareDisplayNames));
					}
					if (this._reverseSort)
					{
						list2.Reverse();
					}
				}
			}
			if (this._sortBy == SearchDataSource.SortType.CategoryThenPriority || this._sortBy == SearchDataSource.SortType.FirstLayerThenPriority || this._sortBy == SearchDataSource.SortType.Priority)
			{
				foreach (List<DynamicObject> list3 in dictionary.Values)
				{
					list3.Sort(new Comparison<DynamicObject>(SearchDataSource.ComparePriorities));
					if (this._reverseSort)
					{
						list3.Reverse();
					}
				}
			}
			// Flattens the buckets. With first-layer sorting and matches in layers "A" and "B",
			// results become header A, A's items, header B, B's items. A bucket with an empty key,
			// whether pre-created or from an empty first layer or category, gets no header.
			foreach (string text9 in dictionary.Keys)
			{
				if (text9 != string.Empty)
				{
					DynamicObject dynamicObject2 = new DynamicObject();
					dynamicObject2["type"] = "category";
					dynamicObject2["category"] = text9;
					this.results.Add(dynamicObject2);
				}
				foreach (DynamicObject item in dictionary[text9])
				{
					this.results.Add(item);
				}
			}
			return this._resultCount;
		}

		protected override void Dispose(bool disposing)
		{
			// Releases the list once; afterwards results is null, so GetResults and GetDataSource
			// must not be called on a disposed source.
			if (!base.disposed && disposing)
			{
				this.results.Clear();
				this.results = null;
			}
			base.Dispose(disposing);
		}
	}
}
