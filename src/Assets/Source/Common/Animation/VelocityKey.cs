/*
 * Holds the velocity half of a spatial key frame: a fixed vector and an optional transform that
 * can derive the velocity from it, the owning SpatialTrack and the key's index. SpatialTrack feeds
 * these velocities to its Hermite spline. Parse and WriteToXml move the key to and from a velocity
 * element.
 */
using UnityEngine;
using System.IO;
using Common.Xml;

using EcmaScript;
using Explorer.Animation;

namespace Common.Animation
{
	public class VelocityKey
	{
		[ExposedMember]
		public Vector3d velocity = Vector3d.zero;
		public IVelocityTransform transform = null;

	    public VelocityKey()
	    {
	    }

		public Vector3d GetVelocity(SpatialTrack parentTrack, int index)
		{
		    if (transform == null)
		        return velocity;
		
		    // The stored velocity is still passed in, because CatmullRomTangent returns it
		    // unchanged for the first and last keys.
		    return transform.TransformVelocity(velocity, parentTrack, index);
		}

		public static VelocityKey Parse(XmlElement rootElem)
		{
			VelocityKey key = new VelocityKey();
			key.velocity = XmlParser.ParseVector3dAttribute("velocity", rootElem, key.velocity);

			if (rootElem.HasElem("transform"))
			{
				XmlElement transElem = rootElem.GetFirstElem("transform");
				string type = XmlParser.ParseStringAttribute("type", transElem, string.Empty);

				IVelocityTransform transform = null;
				// Two type names are recognised. Any other type leaves the transform null, so the
				// stored velocity is used directly.
				switch (type)
				{
				    case "CatmullRomTangent":
				        transform = CatmullRomTangent.Parse(transElem);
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
			writer.Write("<velocity velocity=\"" + velocity.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + velocity.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + velocity.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\"");
			// With a transform, the element gets a body that holds the transform one level deeper;
			// otherwise it self-closes.
			if (transform != null)
			{
				writer.Write(">");
				writer.WriteLine();
				transform.WriteToXml(writer, depth + 1);
				writer.Write(padding);
				writer.Write("</velocity>");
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
