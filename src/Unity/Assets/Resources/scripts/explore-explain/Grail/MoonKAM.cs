/*
 * Loads a week of MoonKAM orbit schedules from the application server and answers script queries
 * about GRAIL orbits, alongside helpers that validate, parse and format latitude/longitude strings
 * such as "12.50° S". PrepareDataForDay queues one XML download per day. Each completion callback
 * parses that day's orbit elements into the shared orbits list and removes its URL from
 * activeDayDataDownloads. When that list empties, isDataReady turns true and GetOrbitBounds
 * recomputes the first and last orbit number for each spacecraft. Callers are expected to poll
 * isDataReady or numOfDownloadsRemaining before reading orbit data; a new PrepareDataForDay call
 * after completion discards the previous orbits.
 */
using System;
using System.Collections.Generic;
using Common.Time;
using Common.Xml;
using EcmaScript;

namespace Explorer.Unique
{
	public class MoonKAM 
	{
		/// <summary>
		/// All orbits parsed from every downloaded day, in arrival order; cleared only by
		/// ResetData.
		/// </summary>
		private List<MoonKAM.Orbit> orbits;

		/// <summary>
		/// First/last orbit numbers per spacecraft; -1 means no orbit for that spacecraft has been
		/// loaded, and they are set only once every pending download has finished.
		/// </summary>
		[ExposedMember]
		public int grailAFirstValidOrbit = -1;
		
		[ExposedMember]
		public int grailALastValidOrbit = -1;
		
		[ExposedMember]
		public int grailBFirstValidOrbit = -1;

		[ExposedMember]
		public int grailBLastValidOrbit = -1;
		
		/// <summary>
		/// URLs still being downloaded: null before the first request or after a reset, empty once
		/// every day file has been processed.
		/// </summary>
		private List<String> activeDayDataDownloads;
			
		private MoonKAM() 
		{
			orbits = new List<MoonKAM.Orbit>();
		}
		
		private static MoonKAM instance = null;
		
		/// <summary>
		/// Lazily creates the single shared instance on the first call; the constructor is private,
		/// so this is the only way to obtain one.
		/// </summary>
		public static MoonKAM Get()
		{
			if (instance == null)
			{
				instance = new MoonKAM();
			}
	
			return instance;
		}
		
		// "0.00° N", "0.00° E"
		[ExposedFunction]
		public bool ValidLatLon(string lat, string lon)
		{
			double latVal;
			double lonVal;
			bool validLat = false;
			bool validLon = false; 
		
			// Spaces and degree signs are stripped first, so "45.00° N" becomes "45.00N"; the last
			// character is then the direction letter and the rest must parse as a number.
			lat = lat.Replace(" ", string.Empty);
			lat = lat.Replace('°'.ToString(), string.Empty);
			lon = lon.Replace(" ", string.Empty);
			lon = lon.Replace('°'.ToString(), string.Empty);
			char[] latChars = lat.ToCharArray();
			char[] lonChars = lon.ToCharArray();
			
			// Each string needs at least one character before its direction letter; anything
			// shorter leaves both flags false.
			if (latChars.Length > 1 && lonChars.Length > 1)
			{
				string latDirection = latChars[latChars.Length - 1].ToString().ToUpper();
				string lonDirection = lonChars[lonChars.Length - 1].ToString().ToUpper();
				
				if (latDirection == "N" || latDirection == "S")
				{
					string numStr = lat.Substring(0, latChars.Length - 1);
					if (double.TryParse(numStr, out latVal))
					{
						// The magnitude must be non-negative because the hemisphere comes from the
						// letter, so "-5N" is rejected; "45.00° N" with "120.50° W" returns true.
						if (0.0 <= latVal && latVal <= 90.0)
						{
							validLat = true;
						}
					}
				}
				
				if (lonDirection == "E" || lonDirection == "W")
				{
					string numStr = lon.Substring(0, lonChars.Length - 1);
					if(double.TryParse(numStr, out lonVal))
					{
						if (0.0 <= lonVal && lonVal <= 180.0)
						{
							validLon = true;
						}
					}
				}
			}
			
			if (validLat && validLon)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Returns the signed value with S negative: "12.5° S" strips to "12.5S", parses 12.5 and
		/// returns -12.5. If the number fails to parse the result is 0; if it parses but the letter
		/// is not N or S, the unsigned number is returned.
		/// </summary>
		[ExposedFunction]
		public double ConvertFormattedLatitudeToNumeric(string inString)
		{
			double result = 0.0;

			inString = inString.Replace(" ", string.Empty);
			inString = inString.Replace('°'.ToString(), string.Empty);
			char[] stringChars = inString.ToCharArray();
			if (stringChars.Length > 1)
			{
				string direction = stringChars[stringChars.Length - 1].ToString().ToUpper();
				inString = inString.Substring(0, stringChars.Length - 1);
				if (double.TryParse(inString, out result))
				{
					if (direction == "N" || direction == "S")
					{
						if (direction == "N")
						{
							return result;
						}
						else if (direction == "S")
						{
							return -result;
						}
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Same parsing as the latitude version but with E positive and W negative, so "120.50° W"
		/// gives -120.5.
		/// </summary>
		[ExposedFunction]
		public double ConvertFormattedLongitudeToNumeric(string inString)
		{
			double result = 0.0;

			inString = inString.Replace(" ", string.Empty);
			inString = inString.Replace('°'.ToString(), string.Empty);
			char[] stringChars = inString.ToCharArray();
			if (stringChars.Length > 1)
			{
				string direction = stringChars[stringChars.Length - 1].ToString().ToUpper();
				inString = inString.Substring(0, stringChars.Length - 1);
				if (double.TryParse(inString, out result))
				{
					if (direction == "E" || direction == "W")
					{
						if (direction == "E")
						{
							return result;
						}
						else if (direction == "W")
						{
							return -result;
						}
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Zero and positive values are labelled N; negatives are negated and labelled S, so -3.5
		/// becomes "3.50° S". string.Format uses the current culture's decimal separator.
		/// </summary>
		[ExposedFunction]
		public string ConvertNumericLatitudeToFormatted(float inValue)
		{
			if (inValue >= 0.0)
			{
				return string.Format("{0:0.00}° N", inValue);
			}
			else
			{
				return string.Format("{0:0.00}° S", -inValue);
			}
		}
		
		/// <summary>
		/// Longitude counterpart: non-negative values get E, negatives are flipped to W.
		/// </summary>
		[ExposedFunction]
		public string ConvertNumericLongitudeToFormatted(float inValue)
		{
			if (inValue >= 0.0)
			{
				return string.Format("{0:0.00}° E", inValue);
			}
			else
			{
				return string.Format("{0:0.00}° W", -inValue);
			}
		}	
		
		/// <summary>
		/// Same as ConvertNumericLatitudeToFormatted without the degree sign, so -3.5 gives "3.50
		/// S".
		/// </summary>
		[ExposedFunction]
		public string ConvertNumericLatitudeToFormattedSansDegreeSymbol(float inValue)
		{
			if (inValue >= 0.0)
			{
				return string.Format("{0:0.00} N", inValue);
			}
			else
			{
				return string.Format("{0:0.00} S", -inValue);
			}
		}
		
		[ExposedFunction]
		public string ConvertNumericLongitudeToFormattedSansDegreeSymbol(float inValue)
		{
			if (inValue >= 0.0)
			{
				return string.Format("{0:0.00} E", inValue);
			}
			else
			{
				return string.Format("{0:0.00} W", -inValue);
			}
		}				

		/// <summary>
		/// Accepts only the bare letter "A" or "B"; any other text returns -1, as does a spacecraft
		/// with no loaded orbits.
		/// </summary>
		[ExposedFunction]
		public int GetFirstValidOrbitForSpacecraft(string spacecraftPostfix)
		{
			if (spacecraftPostfix == "A")
			{
				return grailAFirstValidOrbit;
			}
			else if (spacecraftPostfix == "B")
			{
				return grailBFirstValidOrbit;
			}
			
			return -1;
		}
		
		[ExposedFunction]
		public int GetLastValidOrbitForSpacecraft(string spacecraftPostfix)
		{
			if (spacecraftPostfix == "A")
			{
				return grailALastValidOrbit;
			}
			else if (spacecraftPostfix == "B")
			{
				return grailBLastValidOrbit;
			}
			
			return -1;
		}

		/// <summary>
		/// False both before any request and while downloads remain; true only after the list
		/// exists and has emptied.
		/// </summary>
		[ExposedMember]
		public bool isDataReady
		{
			get
			{
				if (activeDayDataDownloads == null)
				{
					return false;
				}

				return (activeDayDataDownloads.Count == 0);
			}
		}
		
		[ExposedMember]
		public int numOfDownloadsRemaining
		{
			get
			{
				if (activeDayDataDownloads == null)
				{
					return 0;
				}
				
				return activeDayDataDownloads.Count;
			}
		}

		/// <summary>
		/// Only reached from PrepareDataForDay when isDataReady is true, which guarantees the list
		/// is non-null here.
		/// </summary>
		private void ResetData()
		{
			orbits.Clear();
			activeDayDataDownloads.Clear();
			activeDayDataDownloads = null;
		}

		[ExposedFunction]
		public void PrepareTestData()
		{
			System.DateTime testDate = new System.DateTime(2012, 3, 8);
			PrepareDataForDay(testDate);
		}

		[ExposedFunction]
		public void PrepareDataForToday()
		{
			PrepareDataForDay(System.DateTime.Today);
		}
		
		/// <summary>
		/// Does nothing while a previous request is still downloading. After a finished request it
		/// resets, then queues seven downloads for captureDay and the six days after it, each at
		/// the front of the queue with high priority.
		/// </summary>
		[ExposedFunction]
		public void PrepareDataForDay(System.DateTime captureDay)
		{
			if (isDataReady)
			{
				ResetData();
			}

			if (activeDayDataDownloads == null)
			{
				activeDayDataDownloads = new List<string>();

				//Get 7 days worth of data
				for (double i = 0; i < 7; ++i)
				{
					// One file per day, named by its yyyy-MM-dd date under serverUrl +
					// "/moonkam/".
					string dayString = string.Format("{0:yyyy-MM-dd}", captureDay.AddDays(i));
					string url = Application.Get().serverUrl + "/moonkam/" + dayString + ".xml";
		
					Console.Log(url);
					
					// The URL is recorded before the download is queued so the completion callback
					// can find and remove it.
					activeDayDataDownloads.Add(url);
					DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, url, null, new DownloadDoneDelegate(OnDayDataDownloadDone), null);
				}
			}
		}

		/// <summary>
		/// Runs once per day file. Orbits are appended only when the root has a moonkam element
		/// with orbit children; either way the URL is removed, so the pending count still drops.
		/// </summary>
		private void OnDayDataDownloadDone(Download download, UnityEngine.WWW webObject)
		{
			XmlElement rootElement = XmlParser.Parse(webObject.text, DownloadManager.Get().GetURL(webObject));

			if (rootElement.HasElem("moonkam"))
			{
				XmlElement orbitsElem = rootElement.GetFirstElem("moonkam").GetFirstElem("orbits");
				
				if (orbitsElem.HasElem("orbit"))
				{
					foreach (XmlElement elem in orbitsElem["orbit"])
					{
						Orbit orbit = Orbit.Parse(elem);
						
						if (orbit != null)
						{
							orbits.Add(orbit);
						}
					}
				}	
			}
			
			// Removes the entry equal to the URL DownloadManager reports for this response; bounds
			// are recomputed only after the last one is removed.
			activeDayDataDownloads.Remove(DownloadManager.Get().GetURL(webObject));

			//Determine the first valid A and B orbit
			if (isDataReady)
			{
				GetOrbitBounds();
			}
		}

		/// <summary>
		/// Scans all orbits and keeps the minimum and maximum orbit number per spacecraft; only
		/// orbitSc values exactly "GRAIL A" or "GRAIL B" count. With A orbits 12, 9, 15, the first
		/// is 9 and the last 15.
		/// </summary>
		private void GetOrbitBounds()
		{
			grailAFirstValidOrbit = -1;
			grailALastValidOrbit = -1;
			grailBFirstValidOrbit = -1;
			grailBLastValidOrbit = -1;
			
			foreach (Orbit orbit in orbits)  
			{
				if (orbit.orbitSc == "GRAIL A")
				{
					if (grailAFirstValidOrbit == -1 || orbit.orbitNum < grailAFirstValidOrbit)
					{
						grailAFirstValidOrbit = orbit.orbitNum;
					}
					
					if (orbit.orbitNum > grailALastValidOrbit)
					{
						grailALastValidOrbit = orbit.orbitNum;
					}
				}
				else if (orbit.orbitSc == "GRAIL B")
				{
					if (grailBFirstValidOrbit == -1 || orbit.orbitNum < grailBFirstValidOrbit)
					{
						grailBFirstValidOrbit = orbit.orbitNum;
					}
					
					if (orbit.orbitNum > grailBLastValidOrbit)
					{
						grailBLastValidOrbit = orbit.orbitNum;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns null while downloads are pending. Matches on number alone, so if both spacecraft
		/// share a number, the one earlier in the list wins.
		/// </summary>
		[ExposedFunction]
		public Orbit GetOrbitInfo(int orbitNum)
		{
			if (isDataReady)
			{
				foreach (Orbit orbit in orbits)  
				{
					if (orbit.orbitNum == orbitNum)
					{
						return orbit;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Takes the full spacecraft name as stored in orbitSc (e.g. "GRAIL A"), not the "A"/"B"
		/// postfix. The interval is half-open, with start inclusive and stop exclusive. It does not
		/// wait for isDataReady, so it searches whatever has loaded so far.
		/// </summary>
		[ExposedFunction]
		public int GetOrbitNumberAtSpacecraftAndTime(string spacecraftId, double time)
		{
			foreach (Orbit orbit in orbits)  
			{
				if (orbit.startJ2000 <= time && orbit.stopJ2000 > time && orbit.orbitSc == spacecraftId)
				{
					return orbit.orbitNum;
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// One orbit's schedule from the XML; each time is held both as a DateTime and as a J2000
		/// value converted from the same UTC attribute.
		/// </summary>
		[ExposedMember]
		public class Orbit 
		{
			[ExposedMember]
			public int orbitNum;
			
			[ExposedMember]
			public string orbitSc;
			
			[ExposedMember]
			public DateTime startUtc;
			
	        [ExposedMember]
	        public double startJ2000;

			[ExposedMember]
			public DateTime stopUtc;
			
	        [ExposedMember]
	        public double stopJ2000;

			[ExposedMember]
			public DateTime dayStartUtc;
	
	        [ExposedMember]
	        public double dayStartJ2000;
			
			[ExposedMember]
			public DateTime nightStartUtc;
	
	        [ExposedMember]
			public double nightStartJ2000;
	
	        [ExposedMember]
	        public DateTime deadline;
	
			[ExposedMember]
			public double deadlineJ2000;
	
			[ExposedMember]
			public int cameraNumber;
			
			[ExposedMember]
			public string cameraDirection;
			
	        [ExposedMember]
	        public string cameraLensSize;
	
			/// <summary>
			/// Builds an Orbit from one orbit element's attributes; missing integer attributes fall
			/// back to the new object's default of 0, and missing string attributes to an empty
			/// string.
			/// </summary>
			public static Orbit Parse(XmlElement rootElem)
			{
				Orbit orbit = new Orbit();
	
				orbit.orbitNum = XmlParser.ParseIntAttribute("num", rootElem, orbit.orbitNum);
				orbit.orbitSc = XmlParser.ParseStringAttribute("sc", rootElem, string.Empty);	
				
				orbit.startUtc = TimeUtil.UtcToDateTime(XmlParser.ParseStringAttribute("start_utc", rootElem, string.Empty));
        		orbit.startJ2000 = TimeUtil.UtcToJ2000(XmlParser.ParseStringAttribute("start_utc", rootElem, string.Empty));					
				
				orbit.stopUtc = TimeUtil.UtcToDateTime(XmlParser.ParseStringAttribute("stop_utc", rootElem, string.Empty));
        		orbit.stopJ2000 = TimeUtil.UtcToJ2000(XmlParser.ParseStringAttribute("stop_utc", rootElem, string.Empty));				
				
				orbit.dayStartUtc = TimeUtil.UtcToDateTime(XmlParser.ParseStringAttribute("day_start_utc", rootElem, string.Empty));
				orbit.dayStartJ2000 = TimeUtil.UtcToJ2000(XmlParser.ParseStringAttribute("day_start_utc", rootElem, string.Empty));	
			
				orbit.nightStartUtc = TimeUtil.UtcToDateTime(XmlParser.ParseStringAttribute("night_start_utc", rootElem, string.Empty));
				orbit.nightStartJ2000 = TimeUtil.UtcToJ2000(XmlParser.ParseStringAttribute("night_start_utc", rootElem, string.Empty));
			
				orbit.deadline = TimeUtil.UtcToDateTime(XmlParser.ParseStringAttribute("deadline", rootElem, string.Empty));
				orbit.deadlineJ2000 = TimeUtil.UtcToJ2000(XmlParser.ParseStringAttribute("deadline", rootElem, string.Empty));
			
				orbit.cameraNumber = XmlParser.ParseIntAttribute("camera_number", rootElem, orbit.cameraNumber);
				orbit.cameraDirection = XmlParser.ParseStringAttribute("camera_direction", rootElem, string.Empty);
				orbit.cameraLensSize = XmlParser.ParseStringAttribute("camera_lens_size", rootElem, string.Empty);
				
		        return orbit;
			}
		}
	}
}
