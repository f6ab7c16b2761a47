/*
 * Sets the parent object to Earth's current world position plus an offset built from right
 * ascension, declination and range fetched over HTTP. Update sends at most one request per
 * updateDelay seconds of real time, and it reapplies the most recent offset on every frame.
 * OnLtdDownloadDone is invoked by the download manager and replaces that offset with the parsed
 * reply. Until the first reply arrives the offset is zero, so the object sits at Earth.
 */
using System;
using System.Globalization;
using UnityEngine;
using EcmaScript;
using Explorer.Animation;
using Explorer.Objects;
using Common.Xml;
using Common.Time;

namespace Explorer.Animation
{
    /// <summary>
    /// Places an object relative to Earth from sky coordinates that are polled
    /// periodically from a remote observables service.
    /// </summary>
    public class LightTimeServer : AnimationSource
    {

		[ExposedMember]public string _objectName = string.Empty;
		/// <summary>
		/// Last offset from Earth parsed from a reply; it is kept unchanged when a reply is an
		/// error.
		/// </summary>
		[ExposedMember]public Vector3d _earthRelativePosition = Vector3d.zero;
        [ExposedMember]public Vector3d _worldPosition = Vector3d.zero;
        /// <summary>
        /// Starts at negative infinity so the first Update always sends a request.
        /// </summary>
        private float lastUpdateTime = float.NegativeInfinity;
		[ExposedMember]public float updateDelay = 1.0f;
		[ExposedMember]public string observablesUrl = "http://ltd.jpl.nasa.gov/getObservables/";
      
        public LightTimeServer(SystemObject parentBody) : base(parentBody)
        {

        }
        
		/// <summary>
		/// Fixed axes of the celestial frame expressed in world coordinates, combined in
		/// OnLtdDownloadDone with right ascension and declination.
		/// </summary>
		static private Vector3d celestialRight = new Vector3d(0f, 0f, 1f);
		static private Vector3d celestialForward = new Vector3d(-0.9174821315715176, -0.3977769956231563, 0);
		static private Vector3d celestialUp = new Vector3d(-0.3977769956231563, 0.9174821315715176, 0);
        
        public static LightTimeServer Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            if (parentSystemObject != null)
            {
                LightTimeServer s = new LightTimeServer(parentSystemObject);
                s.Parse(rootElem);
                return s;
            }

            return null;
        }

        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                _objectName = XmlParser.ParseStringAttribute("objectName", rootElem, _objectName);
                observablesUrl = XmlParser.ParseStringAttribute("observablesUrl", rootElem, observablesUrl);

                base.Parse(rootElem);
            }
        }

        public override void Update()
        {
            if (parent == null)
				throw new System.ApplicationException("Animation source lost parent!");
            
            if (Time.realtimeSinceStartup - lastUpdateTime >= updateDelay)	//Update every "updateDelay" seconds
			{
				//Ask JPL for new position
				string sampleStart = TimeUtil.J2000SecondsToFormattedString(TimeManager.Get().time, "yyyy-MM-ddTHH:mm:ss.f");
				string sampleStop = TimeUtil.J2000SecondsToFormattedString(TimeManager.Get().time + 10, "yyyy-MM-ddTHH:mm:ss.f");		//A few seconds later
				// The request covers a ten-unit window of simulated time starting now, with the
				// object name placed between the two DSS14 path segments.
				string url = observablesUrl + "DSS14/" + _objectName + "/DSS14/" + sampleStart + "/" + sampleStop + "/1?raw=y";
				// Queued at the front with urgent priority so a fresh sample is fetched ahead of
				// other downloads.
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.Urgent, url, null, OnLtdDownloadDone, null, 3, false);
				// The timer restarts when the request is queued, not when it completes, so a slow
				// reply can still be pending when the next request goes out.
				lastUpdateTime = Time.realtimeSinceStartup;
			}
            
            // Earth is looked up by id every frame, so the object follows Earth even between
            // replies.
            _worldPosition = Application.Get().GetObjectById("earth").worldPosition + _earthRelativePosition;
			parent.localPosition = _worldPosition;
        }

        private void OnLtdDownloadDone(Download download, WWW webObject)
        {
			string raw = webObject.text;
            
            // Replies beginning with Error are dropped, leaving the previous offset in place.
            if (raw.StartsWith("Error"))
            {
                return;
            }
            
            //Process data
			string[] lines = raw.Split(new char[]{'\n'});
			for (int i = 0; i < 1; i++)	//We only have one line per query anyway
			{
                string input = lines[i];

				// Fields are trimmed so spaces around commas don't disturb parsing. Invariant
				// culture keeps the decimal point fixed whatever the system locale.
				string[] stringSegments = input.Split(new char[]{','});
				for (int j = 0; j < stringSegments.Length; j++) {
					stringSegments[j] = stringSegments[j].Trim();
				}

                //Celestial Right Ascension and Declination; Calculate unit-celestial vector
                double celestialRA = Double.Parse(stringSegments[7], CultureInfo.InvariantCulture) * Math.PI / 180;
                double celestialD = Double.Parse(stringSegments[8], CultureInfo.InvariantCulture) * Math.PI / 180;
				// Range is used as received, so the offset carries whatever unit the reply uses.
				double range = Double.Parse(stringSegments[9], CultureInfo.InvariantCulture);

                // Spherical to Cartesian conversion. For example, RA 0 and declination 0 put the
                // full range along celestialRight, and declination 90° puts it along celestialUp.
                _earthRelativePosition = celestialRight * Math.Cos(celestialD) * Math.Cos(celestialRA) * range +
                                         celestialForward * Math.Cos(celestialD) * Math.Sin(celestialRA) * range +
                                         celestialUp * Math.Sin(celestialD) * range;
            }
        }


        public override void LateUpdate()
        {
            
        }


    }
}
