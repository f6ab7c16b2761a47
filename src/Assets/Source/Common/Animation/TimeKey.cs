/*
 * Holds one time key frame as a single double. GetTime ignores its track and index and always
 * returns that value.
 */
using UnityEngine;
using System.IO;
using System.Globalization;
using Common.Xml;

using EcmaScript;

namespace Common.Animation
{
	public class TimeKey
	{
		[ExposedMember]
		public double time;

		public TimeKey()
		{
		}

		public double GetTime(TimeTrack parentTrack, int index)
		{
			return time;
		}

		public static TimeKey Parse(XmlElement rootElem)
		{
			TimeKey key = new TimeKey();
			key.time = XmlParser.ParseDoubleAttribute("j2000", rootElem, key.time);
			// The utc parse runs after the j2000 parse and takes its result as the default.
			// WriteToXml always writes j2000, so a key read from utc comes back in j2000 form.
			key.time = XmlParser.ParseUtcAttribute("utc", rootElem, key.time);

			return key;
		}

		public void WriteToXml(StringWriter writer, int depth)
		{
			string padding = string.Empty.PadLeft(depth, '\t');

			writer.Write(padding);
			writer.Write("<time j2000=\"" + time.ToString(CultureInfo.InvariantCulture) + "\"/>");
			writer.WriteLine();
		}
	}
}
