/*
 * Supplies the frame time step for other code, either Unity's smoothed delta or a fixed forced
 * value. It also adds that step into a running clock and averages the frame rate over an interval.
 */
using UnityEngine;
using Common.Xml;


namespace Common.Time
{
  public static class DeltaTimeManager
  {
    public static bool isForcingDeltaTime = false;
    public static float forcedDeltaTime = 1.0f/30.0f;
    public static float dt
    {
      get
      {
        // When forcing is on, every reader gets the same fixed step whatever the real frame time
        // is, for example 1/30 s.
        if (isForcingDeltaTime)
        {
          return forcedDeltaTime;
        }

        return UnityEngine.Time.smoothDeltaTime;
      }
    }
    public static double dtAsDouble
    {
      get
      {
        return dt;
      }
    }

    private static float _propogatedRealTime = 0.0f;
    [EcmaScript.ExposedMember]
    public static float propogatedRealTime
    {
      get
      {
        return _propogatedRealTime;
      }
    }

    public static void UpdatePropogatedRealTime()
    {
      // The clock advances by dt, so it follows the forced step whenever forcing is on.
      _propogatedRealTime += dt;
    }

    #region FPS Calculations

    public static float fps;
    public static float fpsInterval = 0.5f;
    private static float fpsIntervalTimer = fpsInterval;
    private static float accumulatedFps = 0.0f;
    private static int accumulatedFrames = 0;

    public static void UpdateFps()
    {
      fpsIntervalTimer -= UnityEngine.Time.deltaTime;
      // Adds this frame's rate; e.g. timeScale 1 and deltaTime 0.02 adds 50.
      accumulatedFps += UnityEngine.Time.timeScale / UnityEngine.Time.deltaTime;
      accumulatedFrames++;

      if (fpsIntervalTimer <= 0)
      {
        // The reported fps is the mean of the per-frame rates gathered since the last reset,
        // refreshed about every fpsInterval seconds.
        fps = accumulatedFps / accumulatedFrames;

        //restart timer
        fpsIntervalTimer = fpsInterval;
        accumulatedFps = 0.0f;
        accumulatedFrames = 0;
      }
    }
    #endregion
  }
}
