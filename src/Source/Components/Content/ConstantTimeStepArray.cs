/*
 * Holds DynamicObject samples spaced timeStep apart from startTime, built from a
 * DocumentListDataSource; each Update copies the sample for the current TimeManager time into
 * currentValue. Parse reads the timing and data source from XML and can build the array
 * immediately. Otherwise BuildArrayFromDataSource must be called before currentValue changes.
 */
using Common.Time;
using UnityEngine;
using Common.Xml;
using Common;
using System.Collections;
using System.Collections.Generic;
using Explorer.Document.Data;
using EcmaScript;
using Explorer.Document;

namespace Explorer.Document.Content
{
	public class ConstantTimeStepArray : Content
	{
		public DocumentListDataSource	dataSourceDescription;
		private DynamicObject[]			_array;
		private DynamicObject			_currentValue;

		[ExposedMember]
		public double	timeStep = 1.0;
		[ExposedMember]
		public double	startTime = 0.0;

		#region Constructors and Initialization Methods
		public ConstantTimeStepArray(string id, Document parentDocument) : base(id, parentDocument)
		{
		}

		#endregion
		
		#region Exposed Properties
		[ExposedMember]
		public DocumentListDataSource dataSource
		{
			get { return dataSourceDescription; }
		}

		[ExposedMember]
		public bool isDataBuilt
		{
			get
			{ 
				return _array != null;
			}
		}
		
		[ExposedMember]
		public double endTime
		{
			get
			{ 
				// Example: startTime 100, timeStep 10 and five samples give endTime 150; before
				// the array is built, endTime equals startTime.
				if(isDataBuilt)
					return startTime + (timeStep * (double)_array.Length);
				
				return startTime;
			}
		}
		
		[ExposedMember]
		public bool isActiveAtCurrentTime
		{
			get
			{ 
				double t = TimeManager.Get().time;

				return (t >= startTime && t <= endTime);
			}
		}
		
		[ExposedMember]
		public int lengthOfArray
		{
			get
			{ 
				if(isDataBuilt)
					return _array.Length;

				return 0;
			}
		}

		[ExposedMember]
		public DynamicObject currentValue
		{
			get { return _currentValue; }
		}
		#endregion

		#region Parse/Initialize Methods
		public static ConstantTimeStepArray Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			if(id!=string.Empty)
			{
				ConstantTimeStepArray result = new ConstantTimeStepArray(id, document);
				
				result.Parse(rootElem);
				
				return result;
			} 
			return null;
		}

		public void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				string startTimeUtc = XmlParser.ParseStringAttribute("startTimeUtc", rootElem, string.Empty);

				// startTimeUtc is converted first and then serves as the default, so an explicit
				// startTime attribute overrides it.
				if(startTimeUtc != string.Empty)
					startTime = TimeUtil.UtcToJ2000(startTimeUtc);

				startTime = XmlParser.ParseDoubleAttribute("startTime", rootElem, startTime);
				timeStep = XmlParser.ParseDoubleAttribute("timeStep", rootElem, timeStep);

				if (rootElem.HasElem("data"))
					dataSourceDescription = DocumentListDataSource.Parse(rootElem.GetFirstElem("data"), (Document)_parentDocument);

				bool buildImmediately = XmlParser.ParseBoolAttribute("buildImmediately", rootElem, false);
				if(buildImmediately)
				{
					BuildArrayFromDataSource();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				if(dataSourceDescription != null)
					dataSourceDescription.Dispose();
				_array = null;
			}
			base.Dispose(disposing);
		}

		public void Reset()
		{
			_array = null;
			_currentValue = null;
		}

		[ExposedFunction]
		public bool BuildArrayFromDataSource()
		{
			// Returns false and keeps any earlier array when there is no data source.
			IEnumerable dataSource = dataSourceDescription != null ? dataSourceDescription.GetDataSource() : null;
			if (dataSource != null)
			{
				List<DynamicObject> arrayList = new List<DynamicObject>();
				DynamicObject last = null;
				foreach (object o in dataSource)
				{
					DynamicObject curr = o as DynamicObject;
					// An item flagged empty repeats the last non-empty item, so gaps hold the
					// previous value; empty items before any real item add null.
					if(curr.HasAttribute("empty") && BoolUtil.Parse((string)curr["empty"]))
					{
						arrayList.Add(last);
					}
					else
					{
						arrayList.Add(curr);
						last = curr;
					}
				}
				_array = arrayList.ToArray();
				arrayList.Clear();
				return true;
			}
			return false;
		}
		#endregion

		#region Update Methods

		public override void Update()
		{
			if(_array != null)
			{
				double t = TimeManager.Get().time;
				
				// Outside the range, currentValue keeps its last value. Example with startTime
				// 100, timeStep 10 and five samples: t 123 gives index 2, and t 150 gives 5,
				// clamped to the last index 4.
				if(t >= startTime && t <= endTime)
				{
					int index = (int)((t - startTime)/timeStep);
					if(index >= _array.Length)
						index = _array.Length - 1;
					if(index >= 0)
						_currentValue = _array[index];
				}
			}
		}
		#endregion
	}
}
