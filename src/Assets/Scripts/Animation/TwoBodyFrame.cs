/*
 * Turns position keys into world positions in axes built from two bodies. The origin is at the
 * body, z points toward the target, and y is the upVector made square to z. Both bodies are looked
 * up lazily by id. When either body is missing, the OneBodyFrame behaviour is used. WriteToXml
 * writes the body, the target and upVector.
 */
using System.IO;
using Common.Animation;
using Common.Xml;
using Explorer.Objects;

namespace Explorer.Animation
{
	// Keys in a frame spanned by two bodies: the origin at the body, z toward the target, y along upVector made
	// square to z; the frame turns as the bodies move.
	public class TwoBodyFrame : OneBodyFrame
	{
		private WeakSystemObject _target;
		private string targetId = string.Empty;

		public Vector3d upVector = Vector3d.up;

		/// <summary>
		/// Private, so instances come only from Parse.
		/// </summary>
		private TwoBodyFrame() : base(null)
		{
		}

		public SystemObject target
		{
			// Resolved by id through the shared lookup, so a target removed and later found again
			// is picked up.
			get { return Find(ref _target, targetId); }
		}

		public static new TwoBodyFrame Parse(XmlElement rootElem)
		{
			TwoBodyFrame frame = new TwoBodyFrame();
			frame.bodyId = XmlParser.ParseStringAttribute("body", rootElem, string.Empty);
			frame.targetId = XmlParser.ParseStringAttribute("target", rootElem, string.Empty);
			frame.upVector = XmlParser.ParseVector3dAttribute("upVector", rootElem, frame.upVector);
			return frame;
		}

		public override void WriteToXml(StringWriter writer, int depth)
		{
			writer.Write(string.Empty.PadLeft(depth, '\t'));
			writer.Write("<transform type=\"TwoBodyFrame\" body=\"" + bodyId + "\" target=\"" + targetId
				+ "\" upVector=\"" + upVector.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + upVector.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + upVector.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\"/>");
			writer.WriteLine();
		}

		public override Vector3d TransformPosition(Vector3d local, SpatialTrack parentTrack, int index)
		{
			SystemObject origin = body;
			SystemObject other = target;
			if (origin == null || other == null)
			{
				// With a body but no target this only translates. With no body the key is returned
				// unchanged.
				return base.TransformPosition(local, parentTrack, index);
			}
			// For example, body at 0, target at (10,0,0), upVector (0,1,0): z=(1,0,0), x=(0,0,−1),
			// y=(0,1,0), so the local (0,0,5) maps to (5,0,0). If upVector is parallel to the
			// direction, ToWorldAxes returns the local vector unchanged.
			return origin.worldPosition + ToWorldAxes(local, other.worldPosition - origin.worldPosition, upVector);
		}
	}
}
