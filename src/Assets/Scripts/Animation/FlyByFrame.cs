using System.IO;
using Common.Animation;
using Common.Xml;
using Explorer.Objects;

namespace Explorer.Animation
{
	// Keys that ride along a moving body: the origin at the body, z along its velocity about its parent and
	// y along the normal of its orbital plane (as OrbitAlignment turns it). Positions and velocities both turn.
	public class FlyByFrame : OneBodyFrame, IVelocityTransform
	{
		private FlyByFrame() : base(null)
		{
		}

		public static new FlyByFrame Parse(XmlElement rootElem)
		{
			FlyByFrame frame = new FlyByFrame();
			frame.bodyId = XmlParser.ParseStringAttribute("body", rootElem, string.Empty);
			return frame;
		}

		public override void WriteToXml(StringWriter writer, int depth)
		{
			writer.Write(string.Empty.PadLeft(depth, '\t'));
			writer.Write("<transform type=\"FlyByFrame\" body=\"" + bodyId + "\"/>");
			writer.WriteLine();
		}

		private Vector3d ToFrameAxes(SystemObject origin, Vector3d local)
		{
			Vector3d velocity = origin.localVelocity;
			return ToWorldAxes(local, velocity, Vector3d.Cross(origin.localPosition, velocity));
		}

		public override Vector3d TransformPosition(Vector3d local, SpatialTrack parentTrack, int index)
		{
			SystemObject origin = body;
			return origin != null ? origin.worldPosition + ToFrameAxes(origin, local) : local;
		}

		public Vector3d TransformVelocity(Vector3d local, SpatialTrack parentTrack, int index)
		{
			SystemObject origin = body;
			return origin != null ? ToFrameAxes(origin, local) : local;
		}
	}
}
