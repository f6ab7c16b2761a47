using System;
using Common;
using Common.Time;
using EcmaScript;

namespace Explorer
{
	// The simulation clock (Application.clock): seconds since J2000, run at timeRate simulated seconds per real second.
	public class TimeManager : ITimeSource
	{
		private static TimeManager instance = null;

		public static TimeManager Get()
		{
			if (instance == null)
			{
				instance = new TimeManager();
			}
			return instance;
		}

		private double _time;
		private double _timeRate = 1.0;
		private double _timeDelta = 0.0;
		private double _timeDirection = 1.0;
		private double lastUpdateTime;

		private TimeManager()
		{
			_time = TimeUtil.GetNowAsJ2000();
			lastUpdateTime = _time;
		}

		[ExposedMember]
		public double time
		{
			get { return _time; }
			set { _time = value; }
		}

		[ExposedMember]
		public double timeRate
		{
			get { return _timeRate; }
			set { _timeRate = value; }
		}

		// How much the time changed between the last two frames (rate, rockers, tracks and jumps alike)
		[ExposedMember]
		public double timeDelta
		{
			get { return _timeDelta; }
		}

		// 1 or -1: the way the time last moved; kept while the time stands still
		[ExposedMember]
		public double timeDirection
		{
			get { return _timeDirection; }
		}

		// Once a frame, before the scene objects update: advances the frame clocks and the time by timeRate * dt.
		public void Update()
		{
			DeltaTimeManager.UpdateFps();
			DeltaTimeManager.UpdatePropogatedRealTime();

			_time += _timeRate * DeltaTimeManager.dtAsDouble;
			_timeDelta = _time - lastUpdateTime;
			lastUpdateTime = _time;
			if (_timeDelta != 0.0)
			{
				_timeDirection = Math.Sign(_timeDelta);
			}
		}

		// "B", the time and the rate, "!" (a part of Application.SetApplicationState)
		[ExposedFunction]
		public string Encode()
		{
			return "B" + BasicTypeEncoding.Encode(_time) + BasicTypeEncoding.Encode(_timeRate) + "!";
		}

		[ExposedFunction]
		public string Decode(string encodedState)
		{
			int length = BasicTypeEncoding.Encode(0.0).Length;
			_time = BasicTypeEncoding.DecodeToDouble(encodedState.Substring(1, length));
			_timeRate = BasicTypeEncoding.DecodeToDouble(encodedState.Substring(1 + length, length));
			return encodedState.Substring(2 + 2 * length);
		}
	}
}
