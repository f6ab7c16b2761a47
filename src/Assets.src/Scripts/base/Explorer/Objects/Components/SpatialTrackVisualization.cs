/*
 * Draws a debug view of a SpatialTrack after rendering, using immediate-mode GL lines. For each
 * pair of consecutive keyframes it draws the velocity vector at the start key in blue and at the
 * end key in cyan. It then draws the interpolated path between them, sampled quality + 1 times and
 * shaded from green to red. Positions pass through WorldTransform.Transform into camera-relative
 * space, and velocities are scaled by the f2 value that call returns.
 */
using Common.Animation;

using UnityEngine;

namespace Explorer.Objects
{
  public class SpatialTrackVisualization : AbstractObject
  {
    /// <summary>
    /// Number of line pieces drawn for each keyframe interval.
    /// </summary>
    public int quality = 32;

    public SpatialTrack spatialTrack;

    public SpatialTrackVisualization(SpatialTrack spatialTrack)
    {
      this.spatialTrack = spatialTrack;
    }

    public override void PostRenderUpdate(Explorer.Camera.Camera explorerCamera)
    {
      if (spatialTrack != null && doRender)
      {
        GL.Begin(GL.LINES);

        // With fewer than two keyframes there is no interval, so nothing is emitted between Begin
        // and End.
        for (int currentSegment = 0; currentSegment < spatialTrack.numOfKeyFrames - 1; ++currentSegment)
        {
          double startTime = spatialTrack.GetTimeByIndex(currentSegment);
          double endTime = spatialTrack.GetTimeByIndex(currentSegment + 1);

          Vector3d pos, velo;

          GL.Color(Color.blue);
          spatialTrack.GetPositionAndVelocity(startTime, out pos, out velo);

          Vector3 worldPos;
          double camDist;
          float f1, f2;

          WorldTransform.Transform(pos, explorerCamera.transformOrigin, out worldPos, out camDist, out f1, out f2);

          GL.Vertex3(worldPos.x, worldPos.y, worldPos.z);

          worldPos += (Vector3)(velo * f2);

          GL.Vertex3(worldPos.x, worldPos.y, worldPos.z);

          GL.Color(Color.cyan);
          spatialTrack.GetPositionAndVelocity(endTime, out pos, out velo);
          WorldTransform.Transform(pos, explorerCamera.transformOrigin, out worldPos, out camDist, out f1, out f2);

          GL.Vertex3(worldPos.x, worldPos.y, worldPos.z);

          worldPos += (Vector3)(velo * f2);

          GL.Vertex3(worldPos.x, worldPos.y, worldPos.z);

          // GL.LINES pairs vertices, so each interior sample is emitted twice, the second copy at
          // half alpha, to end one piece and start the next. With quality 32 that makes 33 samples
          // plus 31 repeats: 64 vertices forming 32 lines.
          for (int i = 0; i <= quality; ++i)
          {
            double t = (double)i / quality;
            double time = startTime + (endTime - startTime) * t;

            spatialTrack.GetPositionAndVelocity(time, out pos, out velo);
            WorldTransform.Transform(pos, explorerCamera.transformOrigin, out worldPos, out camDist, out f1, out f2);

            var color = Color.green * (1f - (float)t) + Color.red * (float)t;

            GL.Color(color);
            GL.Vertex3(worldPos.x, worldPos.y, worldPos.z);
            if (i > 0 && i < quality)
            {
              color.a = 0.5f;
              GL.Color(color);
              GL.Vertex3(worldPos.x, worldPos.y, worldPos.z);
            }
          }
        }

        GL.End();
      }
    }

    /// <summary>
    /// Only drops the track reference; the track itself is not disposed here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if(!disposed && disposing)
      {
        spatialTrack = null;
      }

      base.Dispose(disposing);
    }
  }
}
