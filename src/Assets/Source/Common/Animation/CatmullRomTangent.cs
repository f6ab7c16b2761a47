/*
 * Replaces a spatial key's stored velocity with a tangent built from the positions of its two
 * neighbouring key frames, scaled by a multiplier. SpatialTrack asks each velocity key for its
 * velocity while interpolating, and a key that carries this transform answers through
 * TransformVelocity. Parse and WriteToXml carry the multiplier to and from the transform element.
 */
using UnityEngine;
using System.IO;

using Common.Xml;

namespace Common.Animation
{
    public class CatmullRomTangent : IVelocityTransform
    {
        public double multiplier = 1.0;

        public static CatmullRomTangent Parse(XmlElement rootElem)
        {
            CatmullRomTangent catmullrom = new CatmullRomTangent();
            catmullrom.multiplier = XmlParser.ParseDoubleAttribute("multiplier", rootElem, catmullrom.multiplier);

            return catmullrom;
        }

        public void WriteToXml(StringWriter writer, int depth)
        {
			writer.Write(string.Empty.PadLeft(depth, '\t'));
			writer.Write("<transform type=\"CatmullRomTangent\"");
			// The multiplier attribute is left out at its default of 1.0, and the "R" format keeps
			// the written double round-trippable.
			if (multiplier != 1.0)
				writer.Write(" multiplier=\"" + multiplier.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\"");

			writer.Write("/>");
			writer.WriteLine();
        }
        
        public Vector3d TransformVelocity(Vector3d local, SpatialTrack parentTrack, int index)
        {
            // Only interior keys have a neighbour on both sides, so the first and last keys keep
            // their own stored velocity. Key times in the sorted list are unique, so nextTime is
            // always greater than prevTime here.
            if (index > 0 && index < parentTrack.numOfKeyFrames - 1)
            {
                double prevTime = parentTrack.GetTimeByIndex(index - 1);
                double nextTime = parentTrack.GetTimeByIndex(index + 1);
                
                SpatialKey prevKey = parentTrack.GetKeyByIndex(index - 1);
                SpatialKey nextKey = parentTrack.GetKeyByIndex(index + 1);

                Vector3d prevPos = prevKey.positionKey.GetPosition(parentTrack, index - 1);
                Vector3d nextPos = nextKey.positionKey.GetPosition(parentTrack, index + 1);

                // Example: neighbours at t=0 with position (0,0,0) and at t=4 with position
                // (8,0,0) give a tangent of (2,0,0), and a multiplier of 1.5 turns it into
                // (3,0,0).
                Vector3d catmullRomTangent = (nextPos - prevPos) / (nextTime - prevTime);

                Vector3d transformedVelocity = catmullRomTangent * this.multiplier;
                return transformedVelocity;
            }

            return local;
        }
    }
}
