/*
 * Records per-frame timing intervals keyed by name and prints them as milliseconds and as
 * percentages of the frame. StartFrame appends a Hashtable to allSamples and opens the frame-wide
 * interval named profilerName. StartInterval and EndInterval then accumulate time into entries of
 * that current table, and EndFrame closes the frame and adds its length to totalTime. StartFrame
 * must be called before any interval, since allSamples starts empty. An optional shared static
 * profiler times this class's own methods.
 */
using System;
using System.Collections;
using UnityEngine;
using EcmaScript;

namespace Explorer.Utility
{
	public class DeployableProfiler
	{
		/// <summary>
		/// Per-interval record: time is accumulated seconds, current is the start timestamp of the
		/// open run (0 once closed), and frame is the sample table index.
		/// </summary>
		struct samp
		{
			public float time;
			public float current;
			public int frame;
			
			public samp(float sampleTime, float currentTime)
			{
				time = sampleTime;
				current = currentTime;
				frame = Time.frameCount-1;
			}
			
			public samp(float sampleTime, float currentTime, int framet)
			{
				time = sampleTime;
				current = currentTime;
				frame = framet;
			}
		}
		
		[ExposedMember]
		public string profilerName = "Frame";
		
		private int index;

		[ExposedMember]
		public int frames { get { return allSamples.Length; } }
		
		private System.Collections.Hashtable[] allSamples;
		
		[ExposedMember]
		public bool enabled = true;
		
		/// <summary>
		/// Meta-profiler timing this class's own calls. It is started once in the constructor and
		/// never ends a frame, so all its intervals accumulate in its first table. The this !=
		/// profiler checks keep it from recursing into itself.
		/// </summary>
		[ExposedMember]
		public static DeployableProfiler profiler = null;
		
		/// <summary>
		/// Name of the one interval opened by StartAutoInterval and not yet ended, or null.
		/// </summary>
		private string AutoInterval;
		
		[ExposedMember]
		public bool displayResults;
		
		[ExposedMember]
		public float totalTime;
		
		public DeployableProfiler(string name = "Frame",bool profileProfiler = false)
		{
			profilerName = name;
			if(name != "Profiler" && profiler == null && profileProfiler)
			{
				profiler = new DeployableProfiler("Profiler",false);
				profiler.StartFrame();
			}
			allSamples = ArrayUtil<System.Collections.Hashtable>.Create(0);
		}
		
		public void StartFrame()
		{
			if(!enabled) return;
			if(profiler != null && this != profiler)
			{
				profiler.StartInterval("StartFrame()");
			}
			System.Collections.Hashtable table = new System.Collections.Hashtable();
			ArrayUtil<System.Collections.Hashtable>.Add(ref allSamples, table);
			index = allSamples.Length-1;
			StartInterval(profilerName);
			if(profiler != null && this != profiler)
			{
				profiler.EndInterval("StartFrame()");
			}
		}
		
		public void EndFrame()
		{
			if(!enabled) return;
			if(profiler != null && this != profiler)
			{
				profiler.StartInterval("EndFrame()");
			}
			EndAnyAutoInterval();
			EndInterval(profilerName);
			
			totalTime += ((samp)allSamples[index][profilerName]).time;
			
			if(displayResults) DisplayFrame(0, false);
			if(profiler != null && this != profiler)
			{
				profiler.EndInterval("EndFrame()");
			}
		}
		
		/// <summary>
		/// With absoluteFrame, index counts from the first frame; otherwise 0 is the latest frame
		/// and higher values go back. A 5 ms interval in a 20 ms frame prints "05.0ms: 0025.000%".
		/// </summary>
		public void DisplayFrame(int index = 0, bool absoluteFrame = true)
		{
			if(absoluteFrame)
			{
				if(index >= allSamples.Length)
					return;
				if(allSamples.Length-index < 0)
					return;
			}
			else
			{
				if(index < 0 || index >= allSamples.Length)
					return;
			}
			System.Collections.Hashtable table = allSamples[absoluteFrame?index:(allSamples.Length-1-index)];
			
			float total;
			samp tempSamp = (samp)table[profilerName];
			total=tempSamp.time;
			foreach (string key in table.Keys)
			{
				string printme = 
					profilerName+": "+
					((samp)table[key]).frame+": "+
					key+": "+
					(((samp)table[key]).time*1000).ToString("00.0")+"ms: "+
					(((samp)table[key]).time/total*100).ToString("0000.000")+"%\n";
				System.Console.Write(printme);
			}
			System.Console.Out.Flush();
		}
		
		/// <summary>
		/// Only one auto interval is open at a time; starting another ends the previous one first.
		/// </summary>
		public void StartAutoInterval(string name)
		{
			if(AutoInterval != null)
			{
				EndInterval(AutoInterval);
			}
			StartInterval(name);
			AutoInterval = name;
		}
		
		public void EndAnyAutoInterval()
		{
			if(AutoInterval != null) EndInterval(AutoInterval);
		}
		
		public void StartInterval(string name)
		{
			if(!enabled) return;
			if(profiler != null && this != profiler)
			{
				profiler.StartInterval("StartInterval()");
			}
			// A repeated name in the same frame keeps its accumulated time and restarts the clock,
			// so separate runs add up.
			if(!allSamples[index].ContainsKey(name))
			{
				allSamples[index].Add(name,new samp(0,Time.realtimeSinceStartup,index));
			}
			else
			{
				allSamples[index][name] = new samp(((samp)allSamples[index][name]).time, Time.realtimeSinceStartup, index);
			}
			if(profiler != null && this != profiler)
			{
				profiler.EndInterval("StartInterval()");
			}
		}
		
		public void EndInterval(string name)	
		{
			if(!enabled) return;
			if(profiler != null && this != profiler)
			{
				profiler.StartInterval("EndInterval()");
			}
			// Ending a name that was never started in the current frame throws.
			if(!allSamples[index].ContainsKey(name))
			{
				throw new UnityException("StartInterval()/EndInterval mismatch on '"+name+"' in profiler "+profilerName+".");
			}
			if(name == AutoInterval)
				AutoInterval = null;
			// Adds the time elapsed since the start to the total: a run started at 1.0 s and ended
			// at 1.25 s gives 0.25, and a second run from 2.0 to 2.1 makes it 0.35.
			allSamples[index][name] = new samp(((samp)allSamples[index][name]).time + (Time.realtimeSinceStartup - ((samp)allSamples[index][name]).current), 0,index);
			if(profiler != null && this != profiler)
			{
				profiler.EndInterval("EndInterval()");
			}
		}
		
	}
}
