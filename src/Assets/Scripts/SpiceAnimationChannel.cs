/*
 * Streams time-tagged animation data for one body from baseUrl through three tiers: a definition
 * file listing coverages (time windows), info files that map buckets of a coverage to overlaps,
 * and data files holding the data points those overlaps index. Update runs each frame with a time
 * and walks coverage, bucket, info file, overlap, data file and data point in turn. For each
 * missing file it queues a download and returns early with the readiness flags false. Once
 * everything is present it passes the two bracketing points and the fraction between them to
 * applyFunc. Neighbouring files are prefetched or cleared depending on memory pressure. A body id
 * that is empty or "none" makes the channel unlinked and permanently ready.
 */
using System;
using System.Reflection;
using UnityEngine;
using Common;
using Common.Time;

namespace Explorer.Animation.Spice
{
	[Serializable]
	public class AnimationChannel : System.IDisposable, ITouchable
	{
		private string _bodyId;

		/// <summary>
		/// The constructor reads this type's public static field named prefix by reflection, so
		/// every data point type passed in must declare one.
		/// </summary>
		private Type    _dataPointType;
		private string  _dataPointPrefix;

		private bool _isDefinitionFileReady = false;
		private bool _isCurrentInfoFileReady = false;
		private bool _isCurrentDataFileReady = false;

		/// <summary>
		/// True once the current info and data files are loaded, even if the data point lookup
		/// later fails.
		/// </summary>
		private bool _isReady = false;
		private bool _isValidInTime = false;
		/// <summary>
		/// True only after a full Update that reached applyFunc, or always when unlinked.
		/// </summary>
		private bool _isActive = false;


		//
		// Data properties
		//
		
		[EcmaScript.ExposedMember]
		public int bufferCount = 1; // 1 extra item preloaded before and after current index during playback
		/// <summary>
		/// When set, Update maps the current time into the first coverage's interval so the data
		/// repeats.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool loopData = false;
		[EcmaScript.ExposedMember]
		public string baseUrl = "";
		[EcmaScript.ExposedMember]
		public bool neverCache = false;

		// We change this dynamically depending on whether the data is requested for
		// current playback (Url will be INSERTed in the front of the queue) or is a buffer (Url will be ADDed 
		// (without INSERT) near the end of the queue.
		[EcmaScript.ExposedMember]
		public DownloadQueueLocation currentDownloadQueueLocation = DownloadQueueLocation.Front;
		[EcmaScript.ExposedMember]
		public DownloadPriority currentDownloadPriority = DownloadPriority.Urgent;
		[EcmaScript.ExposedMember]
		public DownloadQueueLocation bufferDownloadQueueLocation = DownloadQueueLocation.End;
		[EcmaScript.ExposedMember]
		public DownloadPriority bufferDownloadPriority = DownloadPriority.Low;
		[EcmaScript.ExposedMember]
		public bool isWatched = false;

		/// <summary>
		/// Read from the definition file; it bounds every loop over _coverageList.
		/// </summary>
		private int numOfCoverages;
		private AnimationCoverage[] _coverageList;

		//
		// Last update values (readonly)
		//

		private int _lastCoverageIndex = 0; // Index of available time window (coverage, from definition file)
		private int _lastBucketIndex = 0; // Index of available time slot (data point in time, buckets, IRIS sample)
		private int _lastInfoFileIndex = 0; // Index of available info file (holds info for specified number of buckets/data points)
		private int _lastDataFileIndex = 0; // Index of available data file (holds specified number of buckets/data points)
		private int _lastDataPointIndex = 0;

		private AnimationCoverage  _lastCoverage = null;
		private AnimationInfoFile  _lastInfoFile = null;
		private AnimationOverlap   _lastOverlap = null;
		private AnimationDataFile  _lastDataFile = null;
		private AnimationDataPoint _lastStartDataPoint = null;
		private AnimationDataPoint _lastEndDataPoint = null;

		// Tracks the time of the last Update call which does not skip to this extent
		private int _lastTouchFrame = 0;
		private float _lastTouchTime = 0f;



        //
        // Link flag; can optionally disable this channel from download or playback
        //
        
		private bool _isLinked = true;
		
		/// <summary>
		/// The buffer priority set here is Medium, replacing the Low field initializer.
		/// </summary>
		public AnimationChannel(string bodyId, Type dataPointType)
        {
            this.currentDownloadQueueLocation = DownloadQueueLocation.Front;
            this.currentDownloadPriority = DownloadPriority.Urgent;
            this.bufferDownloadQueueLocation = DownloadQueueLocation.End;
            this.bufferDownloadPriority = DownloadPriority.Medium;

            this._bodyId = bodyId;
            // baseUrl is built from the body id only here, so changing bodyId afterwards does not
            // change the download location.
            this.baseUrl = Application.Get().animationUrl + "/spice/" + _bodyId;

			_dataPointType = dataPointType;
			// GetField returns null when the type has no public static prefix field.
			FieldInfo dataPointPrefixInfo = _dataPointType.GetField("prefix", BindingFlags.Static | BindingFlags.Public);
			_dataPointPrefix = (string) dataPointPrefixInfo.GetValue(null);

			_isLinked = true;

			_isDefinitionFileReady = false;
			_isCurrentInfoFileReady = false;
			_isCurrentDataFileReady = false;

			_isReady = false;
			_isValidInTime = false;
			_isActive = false;

            // An empty or "none" id turns the channel off: nothing is downloaded and all readiness
            // flags report true.
            if (_bodyId == string.Empty || _bodyId == "none")
            {
                _isLinked = false;

                _isDefinitionFileReady = true;
                _isCurrentInfoFileReady = true;
                _isCurrentDataFileReady = true;

				_isReady = true;
            }
		}

		//
		// Public getters
		//

		// NOTE: Not really readonly! Set body Id through this first
		[EcmaScript.ExposedMember]
		public string bodyId
        { get { return _bodyId; } set { _bodyId = value; } }

		[EcmaScript.ExposedMember]
		public Type dataPointType
        { get { return _dataPointType; } }

		[EcmaScript.ExposedMember]
		public string dataPointPrefix
        { get { return _dataPointPrefix; } }

		[EcmaScript.ExposedMember]
		public bool isLinked
        { get { return _isLinked; } }

		[EcmaScript.ExposedMember]
		public bool isDefinitionFileReady
        { get { return _isDefinitionFileReady; } }

		[EcmaScript.ExposedMember]
		public bool isCurrentInfoFileReady
        { get { return _isCurrentInfoFileReady; } }

		[EcmaScript.ExposedMember]
		public bool isCurrentDataFileReady
        { get { return _isCurrentDataFileReady; } }

		[EcmaScript.ExposedMember]
		public bool isReady
        { get { return _isReady; } }

		[EcmaScript.ExposedMember]
		public bool isValidInTime
        { get { return _isValidInTime; } }

		[EcmaScript.ExposedMember]
		public bool isActive
        { get { return _isActive; } }

		[EcmaScript.ExposedMember]
		public AnimationCoverage[] coverageList
        { get { return _coverageList; } }

		[EcmaScript.ExposedMember]
		public int numberOfCoverages
        { get { return numOfCoverages; } }

		/// <summary>
		/// Only valid after the definition file has loaded at least one coverage.
		/// </summary>
		[EcmaScript.ExposedMember]
		public double earliestCoverageTime
        { get { return _coverageList[0].interval.start; } }

		// Returns the indexes of the current valid coverage
		public int lastCoverageIndex
        { get { return _lastCoverageIndex; } }
		// Returns the indexes of the current valid bucket
		public int lastBucketIndex
        { get { return _lastBucketIndex; } }
		// Returns the indexes of the current valid info file
		public int lastInfoFileIndex
        { get { return _lastInfoFileIndex; } }
		// Returns the indexes of the current valid data file
		public int lastDataFileIndex
        { get { return _lastDataFileIndex; } }
		// Returns the indexes of the current valid data point index within the data file
		public int lastDataPointIndex
        { get { return _lastDataPointIndex; } }

		// Returns the current valid data objects
		// (temporary pointers that should NOT be cached!)
		public AnimationCoverage  lastCoverage
        { get { return _lastCoverage; } }
		public AnimationInfoFile  lastInfoFile
        { get { return _lastInfoFile; } }
		public AnimationOverlap   lastOverlap
        { get { return _lastOverlap; } }
		public AnimationDataFile  lastDataFile
        { get { return _lastDataFile; } }
		public AnimationDataPoint lastStartDataPoint
        { get { return _lastStartDataPoint; } }
		public AnimationDataPoint lastEndDataPoint
        { get { return _lastEndDataPoint; } }

        public int lastTouchFrame
        { get { return _lastTouchFrame; } }

        public float lastTouchTime
        { get { return _lastTouchTime; } }

        /// <summary>
        /// Records the frame and real time of the last non-skipped Update, so other code can see
        /// how recently this channel was used.
        /// </summary>
        public void Touch()
        {
            this._lastTouchFrame = Time.frameCount;
            this._lastTouchTime = Time.realtimeSinceStartup;
        }


		//
		// IDisposable
		//

		private bool disposed = false; // storage slot for current dispose state

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes each coverage, which in turn disposes its info and data files, then drops all
        /// references.
        /// </summary>
        protected void Dispose(bool disposing)
        {
			if (!disposed)
			{
				if (disposing)
				{
                    if (_coverageList != null)
					{
						for (int i = 0; i < numOfCoverages; i++)
						{
							_coverageList[i].Dispose();
						}
					}
					_coverageList = null;

					_dataPointType = null;

					_lastCoverage = null;
					_lastInfoFile = null;
					_lastOverlap = null;
					_lastDataFile = null;
					_lastStartDataPoint = null;
					_lastEndDataPoint = null;
				}
				
				disposed = true;
			}
		}

		private void Log(string message)
		{
		}

		/// <summary>
		/// Resetting the last-update values first means that after any early return they read as
		/// zero or null rather than as values from a previous call.
		/// </summary>
		public void Update(bool definitionOnly, double time, double timeRate, ApplyAnimationDataFunc applyFunc)
		{
			DownloadManager downloadManager = DownloadManager.Get();

			_lastCoverageIndex = 0;
			_lastBucketIndex = 0;
			_lastInfoFileIndex = 0;
			_lastDataFileIndex = 0;
			_lastDataPointIndex = 0;
			_lastCoverage = null;
			_lastInfoFile = null;
			_lastOverlap = null;
			_lastDataFile = null;
			_lastStartDataPoint = null;
			_lastEndDataPoint = null;

			// Quit immediately if animation is not enabled
			if (!_isLinked)
            {
                _isDefinitionFileReady = true;
                _isCurrentInfoFileReady = true;
                _isCurrentDataFileReady = true;

				_isReady = true;
				_isValidInTime = true;
				_isActive = true;

				return;
			}

            // Track this animation data as a normal update (not skipped)
            this.Touch();

			//
			// Check for the definition file of the animation data
			//
			if (!_isDefinitionFileReady)
            {
				string url = baseUrl + "/" + _dataPointPrefix + ".animdef";

				// Update runs every frame while the file is missing, so this check stops the same
				// URL from being queued again each frame.
				if (!downloadManager.IsDownloadRequested(url))
				{
                    if (isWatched) Console.Log(String.Format("'{0}' Watch: Definition download initiated: {1}", _bodyId, url), false);
					downloadManager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, url, null, OnDefinitionDownloadDone, OnDefinitionDownloadFail, 3, neverCache);
				}

                _isReady = false;
				_isValidInTime = false;
				_isActive = false;

                return;
			}

			// Uses the manager's current time rather than the time argument. With start 100 and
			// end 200, a time of 350 gives r = 2.5 and a wrapped time of 150.
			if (loopData)
			{
                double start = _coverageList[0].interval.start;
                double end = _coverageList[0].interval.end;
                double len = end - start;
                double r = (TimeManager.Get().time - start) / len;
                double fixedTime = (r - Math.Floor(r)) * len + start;

				time = fixedTime;
			}

			//
			// Run through coverages to find valid time range
			//
			_isValidInTime = false;

			// The first coverage whose interval contains the time wins.
			int coverageIndex = -1;
			for (int iC = 0; iC < numOfCoverages; ++iC)
			{
				if (_coverageList[iC].interval.Contains(time))
				{
					coverageIndex = iC;
					_isValidInTime = true;

                    break;
				}
			}

			if (!_isValidInTime)
			{
				_isActive = false;
				return;
			}
			else if (definitionOnly)
			{
				_lastCoverageIndex = coverageIndex;
				_lastCoverage = _coverageList[coverageIndex];
				_isActive = false;
				return;
			}


			//
			// Check for the required info at the valid time
			//
			AnimationCoverage currentCoverage = _coverageList[coverageIndex];
			// The cast truncates. With coverage start 0, step 60 and time 150 the bucket is 2, and
			// with 10 buckets per info file it falls in info file 0.
			int bucketIndex = (int)((time - currentCoverage.interval.start) / currentCoverage.bucketStepSize);
			int infoFileIndex = bucketIndex / currentCoverage.bucketsPerInfoFile;

			if (infoFileIndex < 0 || infoFileIndex >= currentCoverage.numOfInfoFiles)
			{
				Log("ERROR: Info file index out of range! " + infoFileIndex + " not in [0, " + currentCoverage.numOfInfoFiles + ")! (" + _bodyId + ")");
				_isReady = false;
				_isActive = false;

                return;
			}

			AnimationInfoFile currentInfoFile = currentCoverage.infoFileArray[infoFileIndex];
			_isCurrentInfoFileReady = currentInfoFile.isReady;
            // The info file is touched before the readiness check, so it counts as recently used
            // even while it is still loading.
            currentInfoFile.Touch(); // Touch the info file, so we can track what to remove from the memory cache

			if (!_isCurrentInfoFileReady)
			{
                string url = baseUrl + "/" + _dataPointPrefix + "_info" + "/" + currentInfoFile.fileName;

				if (!downloadManager.IsDownloadRequested(url))
				{
                    if (isWatched) Console.Log(String.Format("'{0}' Watch': Info download initiated: {1}", _bodyId, url), false);
					downloadManager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, url, null, currentInfoFile.OnInfoDownloadDone, currentInfoFile.OnInfoDownloadFail, 3, neverCache);
				}

				_isReady = false;
				_isActive = false;

                return;
			}

			//
			// Preload buffered info files (ahead or behind, depending on time rate)
			//
            
			int rateSign = Math.Sign(timeRate);

			// Remove from queue and unload all but current
			if (MemoryManager.Get().isFull)
			{
				// The rate sign (-1, 0 or +1) sets the direction. Indexes are clamped to the valid
				// range, and the current index is skipped, so a zero rate or a position near an
				// end touches fewer files. With info file 5 of 7, bufferCount 2 and a positive
				// rate, both iterations land on 6. Under memory pressure these neighbours are
				// cleared instead of fetched.
				for (int iB = 1; iB <= bufferCount; ++iB)
				{
					int nearInfoIndex = Mathf.Max(Mathf.Min(infoFileIndex + iB * rateSign, currentCoverage.numOfInfoFiles - 1), 0);

					if (nearInfoIndex != infoFileIndex)
					{
						AnimationInfoFile nearInfo = currentCoverage.infoFileArray[nearInfoIndex];

						// Clear old ones
						if (nearInfo.isReady)
						{
							MemoryManager.Get().ClearFile(nearInfo);
						}
					}
				}
			}
			// Add to queue and download all next
			else
			{
				// With memory available, unloaded neighbours are queued using the buffer queue
				// location and priority, so they come after the current-file requests.
				for (int iB = 1; iB <= bufferCount; ++iB)
				{
					int nearInfoIndex = Mathf.Max(Mathf.Min(infoFileIndex + iB * rateSign, currentCoverage.numOfInfoFiles - 1), 0);

					if (nearInfoIndex != infoFileIndex)
					{
						AnimationInfoFile nearInfo = currentCoverage.infoFileArray[nearInfoIndex];
						
						// Fetch new ones
						if (!nearInfo.isReady)
						{
                            string url = baseUrl + "/" + _dataPointPrefix + "_info" + "/" + nearInfo.fileName;

							if (!downloadManager.IsDownloadRequested(url))
							{
								downloadManager.AddDownload(bufferDownloadQueueLocation, bufferDownloadPriority, url, null, nearInfo.OnInfoDownloadDone, nearInfo.OnInfoDownloadFail, 3, neverCache);
							}
						}
					}
				}
			}


			//
			// Check for the required data file at the valid time
			//
			int subBucketIndex = bucketIndex - infoFileIndex * currentCoverage.bucketsPerInfoFile;
			// The sub-bucket is the bucket's position inside its info file: bucket 23 with 10 per
			// file gives info file 2 and sub-bucket 3.
			AnimationOverlap[] perspectives = currentInfoFile.GetOverlaps(subBucketIndex);

			AnimationOverlap currentPerspective = null;
            int dataFileIndex = -1;
			// The first overlap whose data file interval contains the time is chosen.
			foreach (AnimationOverlap perspective in perspectives)
			{
				if (currentCoverage.dataFileArray[perspective.fileIndex].interval.Contains(time))
				{
                    dataFileIndex = perspective.fileIndex;
					currentPerspective = perspective;
					break;
				}
			}

			if (currentPerspective == null)
			{
				Log("ERROR: Could not find animation overlap! (" + _bodyId + ")");
				_isReady = false;
				_isActive = false;

                return;
			}

			if (dataFileIndex < 0 || dataFileIndex >= currentCoverage.numOfDataFiles)
			{
				Log("ERROR: Data file index out of range! " + dataFileIndex + " not in [0, " + currentCoverage.numOfDataFiles + ")! (" + _bodyId + ")");
				_isReady = false;
				_isActive = false;

                return;
			}

			AnimationDataFile currentDataFile = currentCoverage.dataFileArray[dataFileIndex];
			_isCurrentDataFileReady = currentDataFile.isReady;
            currentDataFile.Touch(); // Touch the data file, so we know which to remove we a memory shortage

			if (!_isCurrentDataFileReady)
			{
				string url = baseUrl + "/" + _dataPointPrefix + "_data/" + currentDataFile.fileName;

				if (!downloadManager.IsDownloadRequested(url))
				{
                    if (isWatched) Console.Log(String.Format("'{0}' Watch: Data download initiated: {1}", _bodyId, url), false);
					downloadManager.AddDownload(currentDownloadQueueLocation, currentDownloadPriority, url, null, currentDataFile.OnDataDownloadDone, currentDataFile.OnDataDownloadFail, 3, neverCache);
				}
				
				_isReady = false;
				_isActive = false;

                return;
			}

			// The data file is ready here, but the data point search below can still leave the
			// channel inactive.
			_isReady = true;


			//
			// Preload buffered data (ahead or behind, depending on sign of time rate)
			//
		
			// Remove from queue and unload all but current
			if (MemoryManager.Get().isFull)
			{
				// Data files follow the same clear-or-prefetch rule as info files above, keyed on
				// the current data file index.
				for (int iB = 1; iB <= bufferCount; ++iB)
				{
					int nearDataIndex = Mathf.Max(Mathf.Min(dataFileIndex + iB * rateSign, currentCoverage.numOfDataFiles - 1), 0);

					if (nearDataIndex != dataFileIndex)
					{
						AnimationDataFile nearData = currentCoverage.dataFileArray[nearDataIndex];

						// Clear old ones
						if (nearData.isReady)
						{
							MemoryManager.Get().ClearFile(nearData);
						}
					}

				}
			}
			// Add to queue and download all next
			else
			{
				for (int iB = 1; iB <= bufferCount; ++iB)
				{
					int nearDataIndex = Mathf.Max(Mathf.Min(dataFileIndex + iB * rateSign, currentCoverage.numOfDataFiles - 1), 0);

					if (nearDataIndex != dataFileIndex)
					{
						AnimationDataFile nearData = currentCoverage.dataFileArray[nearDataIndex];

						// Fetch new ones
						if (!nearData.isReady)
						{
							string url = baseUrl + "/" + _dataPointPrefix + "_data/" + nearData.fileName;

							if (!downloadManager.IsDownloadRequested(url))
							{
								downloadManager.AddDownload(bufferDownloadQueueLocation, bufferDownloadPriority, url, null, nearData.OnDataDownloadDone, nearData.OnDataDownloadFail, 3, neverCache);
							}
						}
					}
					
				}
			}


			//
			// Check for the required data *point* at the valid time
			//
			AnimationDataPoint pBefore = null;
			AnimationDataPoint pAfter = null;
			
            int dataPointIndex = -1;
			// Each candidate index from the overlap is tried in order. The point containing the
			// time becomes pBefore and the next array element becomes pAfter. A bad index is
			// logged and the search moves on to the next candidate.
			foreach (int index in currentPerspective.dataPointIndexList)
			{
                try
                {
    				if (currentDataFile.dataPointArray[index].interval.Contains(time))
    				{
    					pBefore = currentDataFile.dataPointArray[index];
    					pAfter = currentDataFile.dataPointArray[index+1];
                        dataPointIndex = index;
    					break;
    				}
                }
                catch (IndexOutOfRangeException)
                {
					Log("ERROR: Data point index out of range! " + index + " not in [0, " + currentDataFile.dataPointArray.Length + ")! (" + _bodyId + ")");
                }
                catch (NullReferenceException) {
					Log("ERROR: Data point index out of range! " + index + " not in [0, " + currentDataFile.dataPointArray.Length + ")! (" + _bodyId + ")");
                }
			}

			if (pBefore == null)
			{
				Log("ERROR: Could not find animation data point! (" + _bodyId + ", time = " + time + ", coverage index = " + coverageIndex + ", info index = " + infoFileIndex + ", data index = " + dataFileIndex + ")");
				_isActive = false;

                return;
			}

			if (pAfter == null)
			{
				Log("ERROR: Could not find next animation data point! (" + _bodyId + ", time = " + time + ", coverage index = " + coverageIndex + ", info index = " + infoFileIndex + ", data index = " + dataFileIndex + ")");
				_isActive = false;

                return;
			}


			//
			// Apply animation
			//
            double dataP = (time - pBefore.interval.start) / pBefore.interval.length;

            // The fraction comes from the line above: a point starting at 100 with length 10 and
            // time 104 gives 0.4. The last-update values are stored only on this success path.
            _isActive = true;
            _lastCoverageIndex = coverageIndex;
            _lastBucketIndex = bucketIndex;
            _lastInfoFileIndex = infoFileIndex;
            _lastDataFileIndex = dataFileIndex;
            _lastDataPointIndex = dataPointIndex;
            _lastCoverage = currentCoverage;
            _lastInfoFile = currentInfoFile;
            _lastOverlap = currentPerspective;
            _lastDataFile = currentDataFile;
            _lastStartDataPoint = pBefore;
            _lastEndDataPoint = pAfter;

			if (applyFunc != null) {
                applyFunc(pBefore, pAfter, dataP);
			}
	
		}

		/// <summary>
		/// Binary layout: a UInt16 coverage count, then per coverage a start and end double, a
		/// UInt16 data file count, an Int32 bucket count, a double bucket step and a UInt16 buckets
		/// per info file.
		/// </summary>
		private void OnDefinitionDownloadDone(Download download, WWW webObject)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream(webObject.bytes);
            System.IO.BinaryReader dataReader = new System.IO.BinaryReader(ms);

            try
            {
    			numOfCoverages = dataReader.ReadUInt16();
    			_coverageList = new AnimationCoverage[numOfCoverages];

                for (int iC = 0; iC < numOfCoverages; ++iC)
                {
    				AnimationCoverage coverage = new AnimationCoverage(this);
    				coverage.coverageIndex = iC;

    				coverage.interval = new TimeInterval();
    				coverage.interval.start = dataReader.ReadDouble();
    				coverage.interval.end = dataReader.ReadDouble();

    				coverage.numOfDataFiles = dataReader.ReadUInt16();
    				coverage.dataFileArray = new AnimationDataFile[coverage.numOfDataFiles];
    				
    				for (int iD = 0; iD < coverage.numOfDataFiles; ++iD)
    				{
						// The coverage number is written as three digits and the data file number
						// as four, counting from 1, so coverage 2 and iD 6 give
						// "002.0007.animdata".
						string dataFileName = String.Format("{0:000}", iC) + "." + String.Format("{0:0000}", iD + 1) + ".animdata";
    					AnimationDataFile dataFile = new AnimationDataFile(coverage, iD, _dataPointType, dataFileName);

    					coverage.dataFileArray[iD] = dataFile;
    				}
    				
    				coverage.numOfBuckets = dataReader.ReadInt32();
    				coverage.bucketStepSize = dataReader.ReadDouble();
    				coverage.bucketsPerInfoFile = dataReader.ReadUInt16();
    				// Rounds up so trailing buckets get a file: 25 buckets at 10 per file give 3
    				// info files.
    				coverage.numOfInfoFiles = (int)Mathf.Ceil((float)coverage.numOfBuckets / (float)coverage.bucketsPerInfoFile);
    				coverage.infoFileArray = new AnimationInfoFile[coverage.numOfInfoFiles];
    				
    				for (int iI = 0; iI < coverage.numOfInfoFiles; ++iI)
    				{
    					// Info file numbers start at 0, unlike data file numbers.
    					string infoFileName = String.Format("{0:000}", iC) + "." + String.Format("{0:0000}", iI) + ".animinfo";
		                TimeInterval infoTime = new TimeInterval();
                        infoTime.start = iI * coverage.bucketStepSize;
                        infoTime.end = (iI + 1) * coverage.bucketStepSize;
    					
    					coverage.infoFileArray[iI] = new AnimationInfoFile(coverage, iI, infoFileName, infoTime);
    				}
    				
    				_coverageList[iC] = coverage;
                }
            }
            catch (System.IO.EndOfStreamException e)
            {
                // A partially filled _coverageList stays assigned. Unlinking makes Update report
                // ready without touching it.
                Log("ERROR: EndOfStreamException caught! Data probably corrupt. Resetting download status. message = '" + e.Message + "'");
                dataReader.Close();
                ms.Close();

                _isLinked = false; // NOTE: This means requests return valid data!
                _isDefinitionFileReady = false; // NOTE: This means we see if the file has been updated in the future

                return;
            }
            catch (System.IndexOutOfRangeException e)
            {
                Log("ERROR: IndexOutOfRangeException caught! Data probably corrupt. Resetting download status. message = '" + e.Message + "'");
                dataReader.Close();
                ms.Close();
                
                _isLinked = false; // NOTE: This means requests return valid data!
                _isDefinitionFileReady = false; // NOTE: This means we see if the file has been updated in the future

                return;
            }

			dataReader.Close();
			ms.Close();

            // Marking the definition ready lets the next Update move past the definition step to
            // the coverage search.
            _isLinked = true;
            _isDefinitionFileReady = true;
		}

        private void OnDefinitionDownloadFail(Download download)
        {
            // Keeps Update stopping at the definition step; whether it queues the request again
            // depends on IsDownloadRequested.
            _isDefinitionFileReady = false;
        }
    }

	/// <summary>
	/// One time window of a channel. It is split into buckets of bucketStepSize, grouped
	/// bucketsPerInfoFile at a time into info files, with a separate array of data files; the
	/// arrays are filled by the channel's definition parser.
	/// </summary>
	public class AnimationCoverage : System.IDisposable
	{
		private AnimationChannel _parentChannel;

		public int coverageIndex;

		public TimeInterval interval;

		public int numOfBuckets;
		public double bucketStepSize;

		public int bucketsPerInfoFile;
		public int numOfInfoFiles;
		public AnimationInfoFile[] infoFileArray;

		public int numOfDataFiles;
		public AnimationDataFile[] dataFileArray;

		public AnimationCoverage(AnimationChannel parentChannel)
		{
			_parentChannel = parentChannel;
		}

		[EcmaScript.ExposedMember]
		public AnimationChannel parentChannel
        { get { return _parentChannel; } }


		//
		// IDisposable
		//

		private bool disposed = false; // storage slot for current dispose state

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
                    if (infoFileArray != null)
					{
						for (int iF = 0; iF < numOfInfoFiles; iF++)
						{
							infoFileArray[iF].Dispose();
						}
					}

					if (dataFileArray != null)
					{
						for (int iF = 0; iF < numOfDataFiles; iF++)
						{
							dataFileArray[iF].Dispose();
						}
					}

					infoFileArray = null;
					dataFileArray = null;

					_parentChannel = null;
				}
				
				disposed = true;
			}
		}

        //
        // Methods
        //

        [EcmaScript.ExposedFunction]
        public override String ToString()
        {
            // Shows the interval with both ends converted from J2000 seconds to formatted
            // timestamps.
            return "(" + TimeUtil.J2000SecondsToFormattedString(this.interval.start, "yyyy-MM-ddTHH:mm:ss.ff") + 
                   ", " + TimeUtil.J2000SecondsToFormattedString(this.interval.end, "yyyy-MM-ddTHH:mm:ss.ff") + ")";
        }

	}
}
