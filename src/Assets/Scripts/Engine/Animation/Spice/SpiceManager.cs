/*
 * A single shared manager that hands out AnimationChannels with reference counts, kept in separate
 * dictionaries for position and orientation. A get creates the channel on its first request and
 * counts one more user. A release counts one less. At zero, the release removes the entry, clears
 * the info and data files of every coverage through the MemoryManager, and disposes the channel.
 * Each get must therefore be matched by one release of the same kind.
 */
using System;
using System.Collections.Generic;

namespace Explorer.Animation.Spice
{
	// One AnimationChannel per key and kind, shared by its users; the last release frees the channel and its files.
	public class SpiceManager
	{
		/// <summary>
		/// The shared channel and how many gets have not been released yet.
		/// </summary>
		private class Entry
		{
			public AnimationChannel channel;
			public int users;
		}

		private Dictionary<string, Entry> positionChannels = new Dictionary<string, Entry>();
		private Dictionary<string, Entry> orientationChannels = new Dictionary<string, Entry>();

		private static SpiceManager instance = null;

		/// <summary>
		/// Created on the first call and reused afterwards.
		/// </summary>
		public static SpiceManager Get()
		{
			if (instance == null)
			{
				instance = new SpiceManager();
			}
			return instance;
		}

		public AnimationChannel GetPositionChannel(string key)
		{
			return GetChannel(positionChannels, key, typeof(AnimationDataPointPos));
		}

		public AnimationChannel GetOrientationChannel(string key)
		{
			return GetChannel(orientationChannels, key, typeof(AnimationDataPointOri));
		}

		public void ReleasePositionChannel(string key)
		{
			ReleaseChannel(positionChannels, key);
		}

		public void ReleaseOrientationChannel(string key)
		{
			ReleaseChannel(orientationChannels, key);
		}

		private static AnimationChannel GetChannel(Dictionary<string, Entry> channels, string key, Type dataPointType)
		{
			Entry entry;
			if (!channels.TryGetValue(key, out entry))
			{
				entry = new Entry();
				// The channel is named by the key and typed by the data point kind.
				entry.channel = new AnimationChannel(key, dataPointType);
				channels[key] = entry;
			}
			// The count also rises on the first get, so a new entry starts at 1.
			entry.users++;
			return entry.channel;
		}

		// Users release by the channel's bodyId, which scripts may have changed from the key
		private static void ReleaseChannel(Dictionary<string, Entry> channels, string bodyId)
		{
			string key = bodyId;
			if (!channels.ContainsKey(key))
			{
				// The first channel whose bodyId matches is used.
				foreach (KeyValuePair<string, Entry> pair in channels)
				{
					if (pair.Value.channel.bodyId == bodyId)
					{
						key = pair.Key;
						break;
					}
				}
				if (!channels.ContainsKey(key))
				{
					// An unknown key is ignored, and no count changes.
					return;
				}
			}

			Entry entry = channels[key];
			entry.users--;
			// For example, two gets and one release leave 1, and the channel stays.
			if (entry.users > 0)
			{
				return;
			}
			// The entry is removed before clearing, so a later get builds a fresh channel.
			channels.Remove(key);

			AnimationCoverage[] coverages = entry.channel.coverageList;
			if (coverages != null)
			{
				foreach (AnimationCoverage coverage in coverages)
				{
					foreach (AnimationInfoFile infoFile in coverage.infoFileArray)
					{
						MemoryManager.Get().ClearFile(infoFile, true);
					}
					foreach (AnimationDataFile dataFile in coverage.dataFileArray)
					{
						MemoryManager.Get().ClearFile(dataFile, true);
					}
				}
			}
			// The channel is disposed only after its files are cleared.
			entry.channel.Dispose();
		}
	}
}
