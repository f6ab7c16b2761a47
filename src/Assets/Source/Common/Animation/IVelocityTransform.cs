using System.IO;

namespace Common.Animation
{
	// Turns a key's stored velocity (spline tangent) into the one it stands for.
	public interface IVelocityTransform
	{
		Vector3d TransformVelocity(Vector3d local, SpatialTrack parentTrack, int index);
		void WriteToXml(StringWriter writer, int depth);
	}
}
