/*
 * A count-up clock runs from startingTime toward endingTime by the shared frame step, stopping and
 * calling onTimerFinish once it passes the end. Start and Pause only toggle isPlaying, and Reset
 * moves the clock back to startingTime, so bounds changed later take effect only after Reset.
 * Parse and WriteToXml read and write the two bounds as attributes.
 */
using UnityEngine;
using System;
using System.IO;
using Common.Xml;

namespace Common.Time
{
  public class Timer : ITimeSource
  {
    #region Variables
    protected double _time = 0.0;

    [EcmaScript.ExposedMember]
    public bool isPlaying = false;

    /// <summary>
    /// The starting time specified in seconds.
    /// </summary>
    [EcmaScript.ExposedMember]
    public double startingTime = 0.0;

    /// <summary>
    /// The ending time specified in seconds.
    /// </summary>
    [EcmaScript.ExposedMember]
    public double endingTime = 60.0;

    public OnTimerFinish onTimerFinish = null;
    
    #endregion
    
    #region Constructors

    public Timer()
    {
      this.Reset();
    }

    public Timer(double startingTime, double endingTime)
    {
      this.startingTime = startingTime;
      this.endingTime = endingTime;
      this.Reset();
    }

    #endregion
    
    #region Properties
    [EcmaScript.ExposedMember]
    public double time
    {
      get
      {
        return this._time;
      }
    }
    #endregion

    public static Timer Parse(XmlElement rootElem)
    {
      Timer timer = new Timer();

      // Defaults come from the fresh timer, so a missing attribute keeps 0 or 60.
      timer.startingTime = XmlParser.ParseDoubleAttribute("startingTime",
                                                          rootElem,
                                                          timer.startingTime);
      timer.endingTime = XmlParser.ParseDoubleAttribute("endingTime",
                                                        rootElem,
                                                        timer.endingTime);
      // Reset again so the current time matches the parsed start rather than the default.
      timer.Reset();
      return timer;
    }

    public void WriteToXml(StringWriter writer, int depth)
    {
      string tabs = string.Empty.PadLeft(depth, '\t');
      writer.Write(tabs);

      writer.Write("<" + "timer");

      writer.Write(" " + "startingTime" + "=\"" + ((this.startingTime).ToString()) + "\"");
      writer.Write(" " + "endingTime" + "=\"" + ((this.endingTime).ToString()) + "\"");

      writer.Write("/>");
      writer.WriteLine();
    }

    [EcmaScript.ExposedFunction]
    public void Start()
    {
      this.isPlaying = true;
    }

    [EcmaScript.ExposedFunction]
    public void Pause()
    {
      this.isPlaying = false;
    }

    [EcmaScript.ExposedFunction]
    public void Reset()
    {
      this._time = this.startingTime;
    }

    public void TrappedUpdate()
    {
      // An exception from the update or from the finish callback is logged to the console instead
      // of propagating.
      try
      {
        this.Update();
      }
      catch (Exception e)
      {
        Explorer.Console.Get().Write("Failed to update timer: " + e.ToString());
      }
    }

    public void Update()
    {
      //timer is currently playing and not at a terminal condition
      if (isPlaying && this._time < endingTime)
      {
        _time += DeltaTimeManager.dt;

        //if last _time increment has set us over the limit, trip isPlaying flag
        if (_time > endingTime)
        {
          // Overshoot is clamped and the timer stopped before the callback runs. E.g. end 1, time
          // 0.98 and dt 0.033 gives 1.013, which is clamped to 1.
          _time = endingTime;
          isPlaying = false;
          if (onTimerFinish != null)
          {
            onTimerFinish();
          }
        }
      }
    }
  }
}
