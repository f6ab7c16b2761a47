/*
 * Holds the position half of a spatial key frame: a fixed vector and an optional transform that
 * can derive the position from it, the owning SpatialTrack and the key's index. Parse reads a
 * position element, picking a transform by its type name, and WriteToXml writes the same shape
 * back.
 */
using UnityEngine;
using System.IO;
using Common.Xml;

using EcmaScript;
using Explorer.Animation;

namespace Common.Animation
{
	public class PositionKey
	{
		[ExposedMember]
		public Vector3d position = Vector3d.zero;
		public IPositionTransform transform = null;

	    public PositionKey()
	    {
	    }

		public Vector3d GetPosition(SpatialTrack parentTrack, int index)
		{
			// Without a transform, the stored vector is returned as it is.
			if(transform == null)
				return position;

			return transform.TransformPosition(position, parentTrack, index);
		}

		public static PositionKey Parse(XmlElement rootElem)
		{
			PositionKey key = new PositionKey();
			key.position = XmlParser.ParseVector3dAttribute("position", rootElem, key.position);

			if (rootElem.HasElem("transform"))
			{
				// Only the first transform child is read.
				XmlElement transElem = rootElem.GetFirstElem("transform");
				string type = XmlParser.ParseStringAttribute("type", transElem, string.Empty);

				IPositionTransform transform = null;
				// Three type names are recognised. An unknown or empty type leaves the transform
				// null, so the key falls back to its plain stored position.
				switch (type)
				{
					case "OneBodyFrame":
						transform = OneBodyFrame.Parse(transElem);
						break;
					case "TwoBodyFrame":
						transform = TwoBodyFrame.Parse(transElem);
						break;
					case "FlyByFrame":
						transform = FlyByFrame.Parse(transElem);
						break;
				}

				key.transform = transform;
			}

			return key;
		}

		public void WriteToXml(StringWriter writer, int depth)
		{
			string padding = string.Empty.PadLeft(depth, '\t');

			writer.Write(padding);
			// Components are written with invariant culture, so a comma-separated triple is
			// written regardless of the machine's locale.
			writer.Write("<position position=\"" + position.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + position.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + position.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\"");
			if (transform != null)
			{
				writer.Write(">");
				writer.WriteLine();
				transform.WriteToXml(writer, depth + 1);
				writer.Write(padding);
				writer.Write("</position>");
				writer.WriteLine();
			}
			else
			{
				writer.Write("/>");
				writer.WriteLine();
			}
		}
	}
}
