/*
 * Binds a cube map, and optionally a data map, to a target body by id. Apply advances the cube map
 * and, once it is ready, switches on the body's Atmosphere and SpheroidBody components and makes
 * this the body's active dataset; Remove undoes that only while this dataset is still the active
 * one. isReady, Apply, Remove and ForceBackgroundDownload are the calls frame animation uses to
 * show and step through datasets.
 */
using System;

using Common;
using Common.Xml;
using UnityEngine;

using CubeSphere;
using Explorer.Document;
using Explorer.Objects;

namespace Explorer.Document.Content
{
	/// <summary>
	/// object that contains a map
	/// </summary>
	public class Dataset : Content, IDisposable, IDownloadProgress, IAnimatableContent
	{
		string _targetBodyId;
		CubeMap _cubeMap;
		bool _isApplied;
		DataMap _dataMap;
		DateTime _associatedDate;
		
		public Dataset(string id, Document parentDocument, string targetBodyId, CubeMap cubeMap) : base(id, parentDocument)
		{
			_cubeMap = cubeMap;
			// Every cube map given to a dataset is set to urgent download priority.
			_cubeMap.downloadPriority = DownloadPriority.Urgent;
			_targetBodyId = targetBodyId;
		}

		[EcmaScript.ExposedMember]
		public CubeMap cubeMap
		{
			get { return _cubeMap; }
		}

		public override bool isReady
		{
			// Readiness comes from the cube map alone; the data map is not considered.
			get { return _cubeMap.isReady; }
		}
		
		[EcmaScript.ExposedMember]
		public bool isApplied
		{
			get { return _isApplied; }
		}
		
		[EcmaScript.ExposedMember]
		public DataMap dataMap
		{
			get { return _dataMap; }
		}

		[EcmaScript.ExposedMember]
		public DateTime associatedDate
		{
			get { return _associatedDate; }
		}

		[EcmaScript.ExposedFunction]
		public void Apply()
		{
			// Update runs first so a map that is not ready can progress; if it is still not ready
			// nothing is applied and isApplied is unchanged.
			_cubeMap.Update();

			if (isReady)
			{
				SystemObject targetBody = Application.Get().GetObjectById(_targetBodyId);

				if (targetBody != null)
				{
					targetBody.SetActiveStateOfComponentsOfType(true, typeof(Atmosphere));
					targetBody.SetActiveStateOfComponentsOfType(true, typeof(SpheroidBody));

					BaseSpheroidBody baseSpheroidBody = targetBody.GetSpheroidBody();

					if (baseSpheroidBody != null)
					{
						baseSpheroidBody.ActivateDataset(this);
						_isApplied = true;
					}
				}
			}
		}

		[EcmaScript.ExposedFunction]
		public void Remove()
		{
			SystemObject targetBody = Application.Get().GetObjectById(_targetBodyId);

			if (targetBody != null)
			{
				BaseSpheroidBody baseSpheroidBody = targetBody.GetSpheroidBody();

				if (baseSpheroidBody != null)
				{
					// Only clears the body when this dataset is still the active one, so removing
					// a replaced dataset leaves its successor in place.
					if (baseSpheroidBody.dataset == this)
					{
						baseSpheroidBody.RemoveDataset();
						_isApplied = false;
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				// Detached from the body before its maps are disposed.
				Remove();
				if (_cubeMap != null) _cubeMap.Dispose();
				_cubeMap = null;
				if (_dataMap != null) _dataMap.Dispose();
				_dataMap = null;
			}

			base.Dispose(disposing);
		}
		
		public static Dataset Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			string targetBodyId = XmlParser.ParseUrlAttribute("targetBody", rootElem, string.Empty);
			
			CubeMap cubeMap = CubeMap.Parse(rootElem);

			DataMap dataMap = null;

			string dataMapUrl = XmlParser.ParseUrlAttribute("dataTexUrl", rootElem, string.Empty);
			if(dataMapUrl != string.Empty)
			{
				dataMap = new DataMap(dataMapUrl);
			}
			
			// An id, a target body and a parsed cube map are all required; otherwise null is
			// returned.
			if (id != string.Empty && targetBodyId != string.Empty && cubeMap != null)
			{
				Dataset dataset = new Dataset(id, document, targetBodyId, cubeMap);

				if(dataMap != null)
					dataset._dataMap = dataMap;

				DateTime associatedDate = DateTime.Today;
				// A missing or unparsable date falls back to today's local date.
				if (!DateTime.TryParse(XmlParser.ParseStringAttribute("associatedDate", rootElem, string.Empty), out associatedDate))
					associatedDate = DateTime.Today;
				dataset._associatedDate = associatedDate;
				
				return dataset;
			}

			return null;
		}

		[EcmaScript.ExposedFunction]
		public void ForceBackgroundDownload()
		{
			if(_cubeMap != null)
			{ 
				// The same Update that Apply calls, without applying, so a pending map can keep
				// downloading.
				_cubeMap.Update();
			}
		}
		
		#region IDownloadProgress implementation
		
		public bool isDownloadDone 
		{
			get { return _cubeMap.isDownloadDone; }
		}
		
		public float downloadProgress 
		{
			get
			{
				// Cube map weighted 6/7 and data map 1/7: cube 1.0 and data 0.5 give 0.857 + 0.071
				// ≈ 0.93; with no data map the total reaches at most 6/7.
				float theTotal = _cubeMap.downloadProgress * 6.0f / 7.0f;
				if (_dataMap != null)
				{
					theTotal += _dataMap.downloadProgress * 1.0f / 7.0f;
				}
				return theTotal;
			}
		}
		
		#endregion
	}
}
