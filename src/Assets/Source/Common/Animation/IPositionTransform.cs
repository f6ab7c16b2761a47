using System.IO;

namespace Common.Animation
{
	// Turns a key's stored position into the world position it stands for (the key's frame).
	public interface IPositionTransform
	{
		Vector3d TransformPosition(Vector3d local, SpatialTrack parentTrack, int index);
		void WriteToXml(StringWriter writer, int depth);
	}
}
