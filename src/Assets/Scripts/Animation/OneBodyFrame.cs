using System.IO;
using Common.Animation;
using Common.Xml;
using Explorer.Objects;

namespace Explorer.Animation
{
	// Keys relative to a body: the body's world position is the origin, the axes stay the world's.
	public class OneBodyFrame : IPositionTransform
	{
		protected WeakSystemObject _body;
		protected string bodyId = string.Empty;

		public OneBodyFrame(SystemObject body)
		{
			_body = body;
			if (body != null)
			{
				bodyId = body.id;
			}
		}

		public SystemObject body
		{
			get { return Find(ref _body, bodyId); }
		}

		// The object of the id; looked up by id when none is held yet or the one held is gone
		internal static SystemObject Find(ref WeakSystemObject weakObject, string id)
		{
			SystemObject systemObject = weakObject;
			if (systemObject == null && id != string.Empty)
			{
				systemObject = Application.Get().GetObjectById(id);
				weakObject = systemObject;
			}
			return systemObject;
		}

		public static OneBodyFrame Parse(XmlElement rootElem)
		{
			OneBodyFrame frame = new OneBodyFrame(null);
			frame.bodyId = XmlParser.ParseStringAttribute("body", rootElem, string.Empty);
			return frame;
		}

		public virtual void WriteToXml(StringWriter writer, int depth)
		{
			writer.Write(string.Empty.PadLeft(depth, '\t'));
			writer.Write("<transform type=\"OneBodyFrame\" body=\"" + bodyId + "\"/>");
			writer.WriteLine();
		}

		public virtual Vector3d TransformPosition(Vector3d local, SpatialTrack parentTrack, int index)
		{
			SystemObject origin = body;
			return origin != null ? origin.worldPosition + local : local;
		}

		// The local vector in the axes whose z points along forward and whose y is up made square to it
		// (the axes of Quaternion.LookRotation(forward, up)), in double precision.
		internal static Vector3d ToWorldAxes(Vector3d local, Vector3d forward, Vector3d up)
		{
			Vector3d z = forward.normalized;
			Vector3d x = Vector3d.Cross(up, z).normalized;
			if (z == Vector3d.zero || x == Vector3d.zero)
			{
				return local;
			}
			Vector3d y = Vector3d.Cross(z, x);
			return x * local.x + y * local.y + z * local.z;
		}
	}
}
