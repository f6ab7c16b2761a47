/*
 * Turns orientation keys into world rotations by applying each key after a look rotation from the
 * vantage position toward a target. The target is held weakly and looked up by id again through
 * OneBodyFrame.Find when it is missing. Parse and WriteToXml read and write the target id and
 * upVector.
 */
using System.IO;
using UnityEngine;
using Common.Animation;
using Common.Xml;
using Explorer.Objects;

namespace Explorer.Animation
{
	// Orientation keys relative to looking from the vantage position at a target, with upVector as up.
	public class LookAtFrame : IOrientationTransform
	{
		/// <summary>
		/// A weak reference plus the id, so the target can be found again after it is gone or
		/// before it exists.
		/// </summary>
		private WeakSystemObject _target;
		private string targetId = string.Empty;

		public Vector3 upVector = Vector3.up;

		public LookAtFrame(SystemObject target)
		{
			_target = target;
			if (target != null)
			{
				targetId = target.id;
			}
		}

		public SystemObject target
		{
			get { return OneBodyFrame.Find(ref _target, targetId); }
		}

		public static LookAtFrame Parse(XmlElement rootElem)
		{
			LookAtFrame frame = new LookAtFrame(null);
			frame.targetId = XmlParser.ParseStringAttribute("target", rootElem, string.Empty);
			frame.upVector = XmlParser.ParseVector3Attribute("upVector", rootElem, frame.upVector);
			return frame;
		}

		public void WriteToXml(StringWriter writer, int depth)
		{
			writer.Write(string.Empty.PadLeft(depth, '\t'));
			// The invariant culture always writes '.' as the decimal mark, so the values read back
			// the same under any locale.
			writer.Write("<transform type=\"LookAtFrame\" target=\"" + targetId
				+ "\" upVector=\"" + upVector.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + upVector.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + upVector.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\"/>");
			writer.WriteLine();
		}

		public Quaternion TransformOrientation(Quaternion local, Vector3d vantagePosition, OrientationTrack parentTrack, int index)
		{
			SystemObject lookTarget = target;
			if (lookTarget == null)
			{
				// With no target, the key passes through unchanged.
				return local;
			}
			Vector3d direction = lookTarget.worldPosition - vantagePosition;
			if (direction == Vector3d.zero)
			{
				// A vantage point on the target gives no direction for LookRotation, so the key
				// passes through.
				return local;
			}
			// The local rotation is applied in the look frame's axes: z points toward the target
			// and y points toward upVector.
			return Quaternion.LookRotation(direction.normalized, upVector) * local;
		}
	}
}
