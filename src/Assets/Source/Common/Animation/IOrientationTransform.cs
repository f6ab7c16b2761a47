using System.IO;
using UnityEngine;

namespace Common.Animation
{
	// Turns a key's stored orientation into the world orientation it stands for, seen from the vantage position.
	public interface IOrientationTransform
	{
		Quaternion TransformOrientation(Quaternion local, Vector3d vantagePosition, OrientationTrack parentTrack, int index);
		void WriteToXml(StringWriter writer, int depth);
	}
}
