/*
 * Holds one orientation key frame: a fixed quaternion and an optional transform that can derive
 * the orientation from it, the vantage position and the key's index in its OrientationTrack. Parse
 * builds a key from an orientation element, and WriteToXml writes it back in the same element
 * shape.
 */
using UnityEngine;
using System.IO;
using Common.Xml;

using EcmaScript;
using Explorer.Animation;

namespace Common.Animation
{
	public class OrientationKey
	{
		[ExposedMember]
		public Quaternion orientation = Quaternion.identity;
		public IOrientationTransform transform = null;

		public OrientationKey()
		{
		}

		public Quaternion GetOrientation(Vector3d vantagePosition, OrientationTrack parentTrack, int index)
		{
		    // Without a transform, the stored quaternion is returned unchanged.
		    if (transform == null)
		        return orientation;
		
		    return transform.TransformOrientation(orientation, vantagePosition, parentTrack, index);
		}

		public static OrientationKey Parse(XmlElement rootElem)
		{
			OrientationKey key = new OrientationKey();
			key.orientation = XmlParser.ParseQuaternionAttribute("quaternion", rootElem, key.orientation);
			// The euler-angle parse runs second and takes the quaternion result as its default
			// value.
			key.orientation = XmlParser.ParseEulerAnglesAttribute("eulerAngles", rootElem, key.orientation);

			if (rootElem.HasElem("transform"))
			{
				XmlElement transElem = rootElem.GetFirstElem("transform");
				string type = XmlParser.ParseStringAttribute("type", transElem, string.Empty);

				IOrientationTransform transform = null;
				// Only LookAtFrame is recognised. Any other or missing type leaves the transform
				// null, so the key acts as a plain fixed orientation.
				switch (type)
				{
					case "LookAtFrame":
						transform = LookAtFrame.Parse(transElem);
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
			// Only the quaternion form is written, in x, y, z, w order with invariant culture, so
			// a key that was read from eulerAngles comes back as a quaternion.
			writer.Write("<orientation quaternion=\"" + orientation.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + orientation.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + orientation.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + orientation.w.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\"");
			// With a transform, the element gets a body that holds the transform one level deeper;
			// otherwise it self-closes.
			if (transform != null)
			{
				writer.Write(">");
				writer.WriteLine();
				transform.WriteToXml(writer, depth + 1);
				writer.Write(padding);
				writer.Write("</orientation>");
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
