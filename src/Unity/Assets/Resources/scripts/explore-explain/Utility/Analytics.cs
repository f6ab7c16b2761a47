using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Explorer.Utility
{
    /**
     * Event tracking via an analytics server.
     */
    public class Analytics
    {
        /**
         * An object to keep track of both an event and its current status
         * (ie. whether or not it has completed its tracking request).
         * 
         * Setting name to properly encoded URL text, because it doesn't appear to encode in the
         * build.
         */
        private struct Event
        {
            public string name;
            public int seq;
            public float value;
            public WWW request;

            public Event(string _name, int _seq, float _value)
            {
                // The name is escaped once here, so CheckEvents concatenates it into the URL
                // unchanged.
                name = WWW.EscapeURL(_name);
                seq = _seq;
                value = _value;
                request = null;
            }
        }
        
        //Path to the analytics server
        [EcmaScript.ExposedMember]
        public string baseURL = "http://analytics.example/analytics/event";

        //Number of events tracked
        private int sequenceCount = 0;

        //Track events that haven't been synchronized and those currently trying to synchronize
        private Queue<Event> pendingEvents = new Queue<Event>();
        private List<Event> activeEvents = new List<Event>();

        //Session token to append to events
        private String sessionToken = null;

        //WWW object to track a pending session
        private WWW sessionRequest = null;

        //Track if the analytics has completed
        private bool sessionEnded = false;

        //extra debug messages
        public bool analyticsDebug = false;
        
        public Analytics()
        {
        }

        /**
         * Check if any events have completed, and submit pending events to the analytics
         * server if there is a valid session token.
         * 
         * If the session token has not arrived yet, exit the function, so that no events are
         * submitted without it.
         */
        void CheckEvents()
        {
            //Check if the session token was found, exit if session cannot be ended
            if (sessionToken == null)
            {
                // Until the session reply arrives, events stay queued and nothing is sent.
                if (sessionRequest == null || !sessionRequest.isDone)
                {
                    return;
                }
                if (sessionRequest.error != null)
                {
                    Console.Get().Write("Failed to establish an analytics session: " + sessionRequest.error);
                    // With the request cleared, every later call returns at the check above, so
                    // queued events are kept but never sent.
                    sessionRequest = null;
                    return;
                }
                // Stored with its query prefix so it can be appended directly to every event URL.
                sessionToken = "&session=" + sessionRequest.text;
            }

            //Submitting any pending events...with the proper session token
            while (pendingEvents.Count > 0)
            {
                Event ev = pendingEvents.Dequeue();
                string url = baseURL + "?event=" + ev.name + "&seq=" + ev.seq + "&value=" + ev.value + sessionToken;
				if (analyticsDebug)
				{
                	Console.Get().Write("Analytics: " + url);
				}
                // Event is a struct, so request must be set on this local copy before it is added;
                // the list stores its own copy.
                ev.request = new WWW(url);
                activeEvents.Add(ev);
            }

            //Check the status of any active events, and remove them when completed
            List<Event> toRemove = new List<Event>();
            // Removal is deferred to the loop below because a List cannot change while foreach
            // enumerates it.
            foreach (Event ev in activeEvents)
            {
                //If a WWW request was nulled out then the event was prematurely removed from the Queue
				if (ev.request == null)
				{
					Console.Get().Write("Lost track of event " + ev.name + " seq=" + ev.seq + " value=" + ev.value);
					toRemove.Add(ev);
				}
				else if (ev.request.error != null)
				{
					Console.Get().Write("Failed to send event " + ev.request.url + ": " + ev.request.error);
					toRemove.Add(ev);
				}
				else if (ev.request.isDone)
				{
					toRemove.Add(ev);
				}
            }

            foreach (Event ev in toRemove)
            {
                activeEvents.Remove(ev);
            }
        }

        /**
         * Get a session token from the analytics server, appending identifying information
         * to offer some assurance that the same user is returned.
         * 
         * This constructs what may be a unique identifier from the MAC address of the fastest
         * active network adapter.
         */
        [EcmaScript.ExposedFunction]
        public void GetSession()
        {
			// "ip" is sent when no adapter qualifies or enumeration throws.
			string id = "ip";
			long speed = -1;
			try 
			{
				foreach(System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
				{
					// Loopback adapters and adapters that are not up are skipped. Among the rest,
					// the one with the highest reported Speed supplies the id.
					if( adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback 
						&& adapter.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
						&& adapter.Speed > speed)
					{
						speed = adapter.Speed;
						byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
						// Reset so a faster adapter later in the list replaces, rather than
						// extends, the id. E.g. bytes 00 1A 2B give "00:1A:2B".
						id = "";
						for(int i=0; i<bytes.Length; i++)
						{
							id += bytes[i].ToString("X2") + ((i!=bytes.Length-1)?":":"");
						}
					}
				}
			}
			catch (System.Exception) { id = "ip"; }
			if (analyticsDebug)
			{
				Console.Get().Write("Analytics: " + baseURL + "?start=" + id);
			}
            sessionRequest = new WWW(baseURL + "?start=" + id);
            // Platform events are queued now and sent once the session reply arrives.
            SumbitPlatform();
        }

        /**
         * Submit all pending analytics data, and end any queries for a session token.
         */
        [EcmaScript.ExposedFunction]
        public void EndSession()
        {
            // Ensures only one sessionEnd event is ever submitted.
            if (sessionEnded)
                return;

            sessionEnded = true;

            SubmitEvent("sessionEnd");

            //End any session initiation if a session was never started
            if (sessionToken == null)
                return;

            // Blocks, polling CheckEvents until every sent request has finished or failed. Without
            // a session token the method has already returned, and sessionEnd stays queued.
            while (activeEvents.Count > 0)
            {
                CheckEvents();
            }
        }

        /**
         * Submit a event for analytics tracking, creating a new 
         * tracking event.  This also causes the transmission of any pending events.
         * 
         * @param name An event name, to track as an analytics event.
         */
        public void SubmitEvent(String name)
        {
            if (analyticsDebug)
            {
                Console.Get().Write("Analytics request: " + name);
            }
            // Without an explicit value, the event carries seconds since startup. seq increases by
            // one per event, starting at 0.
            pendingEvents.Enqueue(new Event(name, sequenceCount++, Time.realtimeSinceStartup));
            CheckEvents();
        }

        /**
         * Submit a event for analytics tracking, creating a new 
         * tracking event.  This also causes the transmission of any pending events.
         * 
         * This overload version adds a value to the event, plotted as a Y-axis where the X-access
         * is sequence based (ie. the first event is 1, the second event is 2, etc).
         * 
         * @param name An event name, to track as an analytics event.
         * @param value A floating point value associated to the event (ie. FPS)
         */
        public void SubmitEvent(String name, float value)
        {
            if (analyticsDebug)
            {
                Console.Get().Write("Analytics request (" + value + "): " + name);
            }
            pendingEvents.Enqueue(new Event(name, sequenceCount++, value));
            CheckEvents();
        }

        /**
         * Submit platform information to the analytics server, for debugging and optimization purposes.
         * Platform information will be transmitted, as user environment includes operating system,
         * CPU type, number of cores, how much memory, GPU type, memory, rendering support, graphics
         * driver version, resolution and refresh rate.
         */
        public void SumbitPlatform()
        {
            //Track OS
            SubmitEvent("Platform: " + SystemInfo.operatingSystem);

            //Track CPU
            SubmitEvent("CPU: " + SystemInfo.processorCount + "|" + SystemInfo.processorType + "|"
                + SystemInfo.systemMemorySize);

            //Track GPU
            SubmitEvent("GPU: " + SystemInfo.graphicsDeviceVendorID + ":" + SystemInfo.graphicsDeviceID + "|"
                + SystemInfo.graphicsDeviceVendor + "|" + SystemInfo.graphicsDeviceName + "|"
                + SystemInfo.graphicsDeviceVersion);
            SubmitEvent("Caps: " + SystemInfo.graphicsMemorySize + "|" + SystemInfo.graphicsPixelFillrate + "|"
                + SystemInfo.graphicsShaderLevel + "|" + SystemInfo.supportedRenderTargetCount + "|"
                + SystemInfo.supportsRenderTextures + "|" + SystemInfo.supportsVertexPrograms);

            // The referrer is reported only when non-empty.
            if (Application.Get().referrer.Length != 0)
                SubmitEvent("Referrer: " + Application.Get().referrer);

            //Track resolution and refresh rate (note all resolutions supported by the device)
            UnityEngine.Resolution maxRes = new UnityEngine.Resolution();
            int maxResPixels = -1;

            // Picks the largest pixel count, with ties going to the higher refresh rate, e.g.
            // 1920x1080@75 over 1920x1080@60.
            foreach (UnityEngine.Resolution res in Screen.resolutions)
            {
                if ((res.width * res.height) > maxResPixels)
                {
                    maxRes = res;
                    maxResPixels = (res.width * res.height);
                }
                else if (maxResPixels > 0 && (res.width * res.height) == maxResPixels)
                {
                    if (res.refreshRate > maxRes.refreshRate)
                    {
                        maxRes = res;
                        maxResPixels = (res.width * res.height);
                    }
                }
            }

            // Skipped when Screen.resolutions is empty.
            if (maxResPixels > 0)
            {
                SubmitEvent("MaxResolution: " + maxRes.width + "x" + maxRes.height + "@" + maxRes.refreshRate);
            }
        }

        [EcmaScript.ExposedFunction]
        public void OnBenchmark(float startTime, int benchmarkHash)
        {

            // Math.Abs keeps the hash free of a minus sign. It throws OverflowException for
            // int.MinValue.
            ApplicationAgent.socketApplication.ExternalCall("Benchmark",
                Math.Abs(benchmarkHash) + "," +
                startTime + "," +
                DownloadManagerDebug._frames[0] + "," +
                DownloadManagerDebug._avgs[0] + "," +
                DownloadManagerDebug._mins[0] + "," +
                DownloadManagerDebug._maxs[0]);

            SubmitEvent("benchmarkHash_" + Math.Abs(benchmarkHash));
            SubmitEvent("benchmarkStart", startTime);

            SubmitEvent("benchmarkFrames", DownloadManagerDebug._frames[0]);
            SubmitEvent("benchmarkAvg", DownloadManagerDebug._avgs[0]);
            SubmitEvent("benchmarkMin", DownloadManagerDebug._mins[0]);
            SubmitEvent("benchmarkMax", DownloadManagerDebug._maxs[0]);
        }
    }
}
