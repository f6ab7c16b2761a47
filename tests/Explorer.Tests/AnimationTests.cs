using System;
using System.IO;
using Common.Animation;
using Common.Xml;
using Explorer.Animation;
using Explorer.Animation.Spice;
using Explorer.Objects;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// Animation sources driven by the clock, SPICE data channels, keyframe tracks and time.
	public class AnimationTests
	{
		/// <summary>
		/// Every test calls this, so it relies on TestProgram.Start being safe to call again once
		/// the program runs; the objects are wrapped in a scene element and parsed from a made-up
		/// URL.
		/// </summary>
		public static void Load(string objects)
		{
			TestProgram.Start();
			Application.Get().LoadSceneDefinition(XmlParser.Parse("<scene>" + objects + "</scene>", "file:///animation.xml", false));
		}

		public static SystemObject Get(string id)
		{
			return Application.Get().GetObjectById(id);
		}

		// Sets the clock (rate 0) for the action and runs a frame in it, then restores the clock.
		public static void AtTime(double time, Action action)
		{
			double oldTime = TimeManager.Get().time, oldRate = TimeManager.Get().timeRate;
			try
			{
				// The rate is zeroed before the time is set, so the frame that follows cannot move
				// the clock away from the time under test.
				TimeManager.Get().timeRate = 0;
				TimeManager.Get().time = time;
				// One frame lets the animation sources place their objects at the new time before
				// the action reads them.
				TestProgram.Frames(1);
				action();
			}
			finally
			{
				TimeManager.Get().time = oldTime;
				TimeManager.Get().timeRate = oldRate;
			}
		}

		private static void Near(Vector3d expected, Vector3d actual, double tolerance)
		{
			Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + " but was " + actual);
		}

		[Fact]
		public void KeplerianOrbitIsWhereItsElementsSay()
		{
			// q = 1 AU and Q = 3 AU give a = 2 AU and e = (3 - 1) / (3 + 1) = 0.5, matching e;
			// nDegDay = 1 makes the period 360 days. JD 2451545 is the J2000 epoch, so clock time
			// 0 is the epoch.
			Load("<object id=\"kepBody\"><keplerianOrbit tJD=\"2451545\" e=\"0.5\" qAU=\"1\" QAU=\"3\" iDeg=\"30\" nodeDeg=\"40\"" +
				" periDeg=\"60\" MDeg=\"0\" nDegDay=\"1\"/></object>");
			// periapsis P and the direction of motion there Q, in the ecliptic (X to the equinox, Z to the north pole),
			// then in Explorer's axes: x = -Y, y = Z, z = X
			double i = Math.PI / 6, node = Math.PI * 40 / 180, w = Math.PI / 3, au = 1.49598e8;
			// n points to the ascending node; m is 90 degrees on from it in the orbital plane,
			// tilted by i.
			Vector3d n = new Vector3d(Math.Cos(node), Math.Sin(node), 0);
			Vector3d m = new Vector3d(-Math.Sin(node) * Math.Cos(i), Math.Cos(node) * Math.Cos(i), Math.Sin(i));
			// Turning n and m by the argument of periapsis w gives the periapsis direction p and
			// the perpendicular q.
			Vector3d p = n * Math.Cos(w) + m * Math.Sin(w), q = m * Math.Cos(w) - n * Math.Sin(w);
			p = new Vector3d(-p.y, p.z, p.x);
			q = new Vector3d(-q.y, q.z, q.x);
			SystemObject body = Get("kepBody");
			// at the epoch, mean anomaly 0: at periapsis, q = 1 AU; half a period (180 days) later at apoapsis, Q = 3 AU
			AtTime(0, () =>
			{
				// au is one AU in kilometres, so a tolerance of 1 allows one kilometre of error.
				Near(p * au, body.localPosition, 1);
				Near(q, body.localVelocity.normalized, 1e-5);
			});
			AtTime(180 * 86400.0, () =>
			{
				Near(p * -3 * au, body.localPosition, 1);
				Near(-q, body.localVelocity.normalized, 1e-5);
			});
			body.Dispose();
		}

		/// <summary>
		/// Float version for Unity vectors and rotations; 1e-4 allows for single-precision
		/// rounding.
		/// </summary>
		private static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " but was " + actual);
		}

		/// <summary>
		/// Each file reports 60 bytes. channelTouchState is the file itself, so lastTouchFrame
		/// stands for recent use of its channel, and Clear only records the eviction.
		/// </summary>
		private class TestFile : IAnimationFile, ITouchable
		{
			public int lastTouchFrame { get; set; }
			public float lastTouchTime { get { return 0; } }
			public void Touch() { }
			public long memorySize { get { return 60; } }
			public ITouchable channelTouchState { get { return this; } }
			public bool cleared;
			public void Clear() { cleared = true; }
		}

		[Fact]
		public void MemoryManagerEvictsTheLeastRecentlyUsedUntouchedFile()
		{
			MemoryManager memory = MemoryManager.Get();
			long limit = memory.memoryLimit;
			// Only used is touched in the current frame; the others keep the default frame 0.
			TestFile old = new TestFile(), used = new TestFile { lastTouchFrame = UnityEngine.Time.frameCount }, newer = new TestFile(), newest = new TestFile();
			// 150 bytes over current use: two 60-byte files fit (120), and a third (180) forces
			// one eviction.
			memory.memoryLimit = memory.currentMemoryUsed + 150;
			try
			{
				memory.AddFile(old);
				memory.AddFile(used);
				memory.AddFile(newer);
				// over the limit: the oldest file goes, unless its channel was used in the last frames
				Assert.True(old.cleared);
				Assert.False(used.cleared || newer.cleared);
				// used, newer and newest again total 180. used is skipped because it was touched,
				// so newer goes.
				memory.AddFile(newest);
				Assert.False(used.cleared);
				Assert.True(newer.cleared);
			}
			finally
			{
				// old and newer are already cleared. The two left are removed so later tests see
				// the usage the manager had before.
				memory.ClearFile(used, true);
				memory.ClearFile(newest, true);
				memory.memoryLimit = limit;
			}
		}

		[Fact]
		public void RotationSourcesTurnAndMoveTheirObjects()
		{
			// A rotationPeriod of 100 s makes t = 25 a quarter turn and t = 50 a half turn.
			Load("<object id=\"rotSpin\" neverSuppress=\"true\"><rotateAroundVector rotationAxis=\"1,0,0\" rotationPeriod=\"100\"/></object>" +
				"<object id=\"rotTumble\" neverSuppress=\"true\"><randomTumble rotationAxis=\"1,0,0\" rotationPeriod=\"100\"/></object>" +
				"<object id=\"rotOrbit\" neverSuppress=\"true\"><orbitAroundParent radius=\"5\" rotationPeriod=\"100\"/></object>" +
				"<object id=\"rotTarget\" position=\"10,0,0\"/>" +
				"<object id=\"rotLook\" neverSuppress=\"true\" position=\"0,0,0\" velocity=\"0,0,1\"><vectorPoint target=\"rotTarget\"/></object>");
			Transform spin = Get("rotSpin").transform, tumble = Get("rotTumble").transform, look = Get("rotLook").transform;
			SystemObject orbit = Get("rotOrbit");
			Quaternion spinAt0 = Quaternion.identity, tumbleAt0 = Quaternion.identity;
			Vector3d orbitAt0 = Vector3d.zero;
			AtTime(0, () =>
			{
				spinAt0 = spin.rotation;
				tumbleAt0 = tumble.rotation;
				orbitAt0 = orbit.localPosition;
				// the look source points the object's nadir (down) at the target, its forward along its velocity
				Near(Vector3.right, look.rotation * Vector3.down);
				Near(Vector3.forward, look.rotation * Vector3.forward);
			});
			AtTime(25, () =>
			{
				// the spin keeps the object's forward along its axis (x) and turns it a quarter about it
				Near(Vector3.right, spin.rotation * Vector3.forward);
				// Multiplying by the inverse of the rotation at 0 leaves only the turn made since
				// then.
				Near(Vector3.forward, spin.rotation * Quaternion.Inverse(spinAt0) * Vector3.up);
				// the tumble's axis stays along its axisAlignedVector (up), and it turns a quarter about it
				Near(Vector3.up, tumble.rotation * Vector3.right);
				Near(Vector3.back, tumble.rotation * Quaternion.Inverse(tumbleAt0) * Vector3.right);
				// a quarter of the way round its parent at its radius
				Assert.Equal(5, orbit.localPosition.magnitude, 5);
				// A quarter turn leaves the position at right angles to its position at 0.
				Assert.Equal(0, Vector3d.Dot(orbitAt0, orbit.localPosition), 5);
			});
			// Half a period puts the orbiting object opposite its position at 0.
			AtTime(50, () => Near(-orbitAt0, orbit.localPosition, 1e-5));
			foreach (string id in new string[] { "rotSpin", "rotTumble", "rotOrbit", "rotTarget", "rotLook" })
			{
				Get(id).Dispose();
			}
		}

		// Tracks as AnimationTrack.WriteToXml writes them: positions about kfBody (100, 0, 0), the last key in the
		// frame from kfBody toward kfTarget (150, 0, 0); the first orientation looking at kfTarget.
		private const string tracks =
			"<spatialTrack id=\"kfSpatialTrack\">\n" +
			"\t<keyFrame time=\"0\">\n\t\t<position position=\"0, 0, 0\">\n\t\t\t<transform type=\"OneBodyFrame\" body=\"kfBody\"/>\n" +
			"\t\t</position>\n\t\t<velocity velocity=\"1, 0, 0\"/>\n\t</keyFrame>\n" +
			"\t<keyFrame time=\"10\">\n\t\t<position position=\"10, 5, 0\">\n\t\t\t<transform type=\"OneBodyFrame\" body=\"kfBody\"/>\n" +
			"\t\t</position>\n\t\t<velocity velocity=\"1, 0, 0\"/>\n\t</keyFrame>\n" +
			"\t<keyFrame time=\"20\">\n\t\t<position position=\"1, 2, 3\">\n" +
			"\t\t\t<transform type=\"TwoBodyFrame\" body=\"kfBody\" target=\"kfTarget\" upVector=\"0, 1, 0\"/>\n" +
			"\t\t</position>\n\t\t<velocity velocity=\"0, 0, 0\"/>\n\t</keyFrame>\n" +
			"</spatialTrack>\n" +
			"<orientationTrack id=\"kfOrientationTrack\">\n" +
			"\t<keyFrame time=\"0\">\n\t\t<orientation quaternion=\"0, 0, 0, 1\">\n" +
			"\t\t\t<transform type=\"LookAtFrame\" target=\"kfTarget\" upVector=\"0, 1, 0\"/>\n\t\t</orientation>\n\t</keyFrame>\n" +
			"\t<keyFrame time=\"20\">\n\t\t<orientation quaternion=\"0, 0, 0, 1\"/>\n\t</keyFrame>\n" +
			"</orientationTrack>\n" +
			"<timeTrack id=\"kfTimeTrack\">\n" +
			"\t<keyFrame time=\"0\">\n\t\t<time j2000=\"1000\"/>\n\t</keyFrame>\n" +
			"\t<keyFrame time=\"20\">\n\t\t<time j2000=\"5000\"/>\n\t</keyFrame>\n" +
			"</timeTrack>\n" +
			"<animationTrack id=\"kf\" spatialTrack=\"kfSpatialTrack\" orientationTrack=\"kfOrientationTrack\" timeTrack=\"kfTimeTrack\"/>\n";

		[Fact]
		public void KeyframeTracksGiveKeysAndSmoothValuesAndWriteBackTheirXml()
		{
			Load("<object id=\"kfBody\" position=\"100,0,0\"/><object id=\"kfTarget\" position=\"150,0,0\"/>");
			XmlElement root = XmlParser.Parse("<motion>" + tracks + "</motion>", "file:///tracks.xml", false).GetFirstElem("motion");
			AnimationTrack track = new AnimationTrack(SpatialTrack.Parse(root.GetFirstElem("spatialTrack")),
				OrientationTrack.Parse(root.GetFirstElem("orientationTrack")), TimeTrack.Parse(root.GetFirstElem("timeTrack")));
			Vector3d position, velocity;
			Quaternion orientation;
			double j2000;

			track.GetState(0, out position, out velocity, out orientation, out j2000);
			Near(new Vector3d(100, 0, 0), position, 1e-9);
			Near(new Vector3d(1, 0, 0), velocity, 1e-9);
			Near(Vector3.right, orientation * Vector3.forward);
			Assert.Equal(1000, j2000);
			track.GetState(10, out position, out velocity, out orientation, out j2000);
			Near(new Vector3d(110, 5, 0), position, 1e-9);
			Assert.Equal(3000, j2000);
			// in the two-body frame z points from kfBody to kfTarget (x) and x is square to it and up (-z)
			track.GetState(20, out position, out velocity, out orientation, out j2000);
			Near(new Vector3d(103, 2, -1), position, 1e-9);
			Near(Vector3.forward, orientation * Vector3.forward);
			Assert.Equal(5000, j2000);

			// between keys: Hermite (x runs at the keyed speed, y eases from 0 to 5), eased slerp, linear time
			track.GetState(2.5, out position, out velocity, out orientation, out j2000);
			// Between keys 0 and 10, s = 0.25. Both x tangents are 1 × 10 s, so x is linear: 2.5.
			// The y tangents are 0, so y = 5 × s²(3 - 2s) = 5 × 0.15625 = 0.78125. Time is linear:
			// 1000 + 4000 × 2.5 / 20 = 1500.
			Near(new Vector3d(102.5, 0.78125, 0), position, 1e-9);
			Assert.Equal(1500, j2000);
			track.orientationTrack.GetOrientation(5, new Vector3d(100, 0, 0), out orientation);
			// At 5 of 20, s = 0.25 eases to 0.15625. Forward starts at the target (x, yaw 90
			// degrees) and has turned that fraction toward the identity's z.
			float yaw = 90f * (1 - 0.15625f) * Mathf.Deg2Rad;
			Near(new Vector3(Mathf.Sin(yaw), 0, Mathf.Cos(yaw)), orientation * Vector3.forward);

			StringWriter writer = new StringWriter();
			// Matches the "\n" line ends of tracks on every platform, so the round trip compares
			// exactly.
			writer.NewLine = "\n";
			track.WriteToXml(writer, 0, "kf");
			Assert.Equal(tracks, writer.ToString());
			Get("kfBody").Dispose();
			Get("kfTarget").Dispose();
		}

		[Fact]
		public void TimeRateZeroFreezesMotionAndNegativeRunsItBackwards()
		{
			// One orbit and one turn per day keep the object visibly moving, so a frozen clock
			// shows up as unchanged state.
			Load("<object id=\"tmMover\"><keplerianOrbit tJD=\"2451545\" e=\"0.1\" qAU=\"0.9\" QAU=\"1.1\" nDegDay=\"360\"/>" +
				"<rotateAroundVector rotationAxis=\"0,0,1\" rotationPeriod=\"100\"/></object>");
			SystemObject mover = Get("tmMover");
			TimeManager clock = TimeManager.Get();
			double oldTime = clock.time, oldRate = clock.timeRate;
			try
			{
				clock.time = 1e6;
				clock.timeRate = 0;
				TestProgram.Frames(1);
				Vector3d position = mover.localPosition, velocity = mover.localVelocity;
				Quaternion rotation = mover.transform.rotation;
				TestProgram.Frames(10);
				Assert.Equal(1e6, clock.time);
				Assert.Equal(0, clock.timeDelta);
				// Exact equality: ten frames at rate 0 must not recompute even a rounding
				// difference.
				Assert.Equal(position, mover.localPosition);
				Assert.Equal(rotation, mover.transform.rotation);

				clock.timeRate = -60;
				TestProgram.Frames(30);
				// A frame is 1/60 s, so 30 frames at -60 take about 30 s off; the 25..35 window
				// allows for frame timing.
				Assert.True(clock.time < 1e6 - 25 && clock.time > 1e6 - 35, "time " + clock.time);
				Assert.True(clock.timeDelta < 0);
				Assert.Equal(-1, clock.timeDirection);
				// Moving back along the orbit means the displacement opposes the velocity sampled
				// before.
				Assert.True(Vector3d.Dot(mover.localPosition - position, velocity) < 0);
				Vector3d back = mover.localPosition;
				// The position reached by running backwards must match the position computed
				// directly at that time.
				AtTime(clock.time, () => Near(back, mover.localPosition, 1e-6));

				// the clock's part of the application state, and the time-rate slider and rocker of the documents
				string state = clock.Encode();
				double then = clock.time;
				clock.time = 0;
				clock.timeRate = 5;
				// The clock's encoding alone is passed as the application state; it must bring
				// back both the time and the rate of -60.
				Application.Get().SetApplicationState(state);
				Assert.Equal(then, clock.time);
				Assert.Equal(-60, clock.timeRate);
				Explorer.Document.Data.TimeRateLogSlider slider = new Explorer.Document.Data.TimeRateLogSlider();
				slider.SetData(3);
				Assert.Equal(100, clock.timeRate, 9);
				Assert.Equal(3, slider.GetData(0), 5);
				slider.SetData(-0.9f);
				Assert.Equal(-1, clock.timeRate);
				new Explorer.Document.Data.TimeLogRocker().SetData(2);
				Assert.Equal(then + 10 * Common.Time.DeltaTimeManager.dtAsDouble, clock.time, 9);
			}
			finally
			{
				clock.time = oldTime;
				clock.timeRate = oldRate;
				mover.Dispose();
			}
		}

		[Fact]
		public void LightTimeServerPlacesItsObjectFromTheObservablesService()
		{
			string url;
			string table = Path.Combine(TestProgram.NewFolder(out url), "observables.csv");
			// Two rows an hour apart, with right ascension 80 and 100, so 05:30 interpolates to
			// 90.
			File.WriteAllText(table, "ltsProbe,2012-08-06T05:00:00,80,0,1000000\nltsProbe,2012-08-06T06:00:00,100,0,1000000\n");
			// started on port 0: the first line it prints gives its address
			ServiceTests.Stub server = new ServiceTests.Stub("observables", table);
			double oldTime = TimeManager.Get().time, oldRate = TimeManager.Get().timeRate;
			// Another test may already have made earth; one is only created, and later disposed,
			// when it is absent.
			bool ownEarth = Get("earth") == null;
			try
			{
				Load((ownEarth ? "<object id=\"earth\" position=\"0,0,5e7\"/>" : "") + "<object id=\"ltsProbe\" neverSuppress=\"true\">" +
					"<lightTimeServer objectName=\"ltsProbe\" observablesUrl=\"" + server.url + "\"/></object>");
				LightTimeServer source = (LightTimeServer)Get("ltsProbe").positionAnimationSource;
				TimeManager.Get().timeRate = 0;
				// half way between the table's lines: right ascension 90 degrees, declination 0, range 1e6 km
				TimeManager.Get().time = Common.Time.TimeUtil.UtcToJ2000("2012-08-06T05:30:00");
				// The service answers over several frames; the extra frame lets the object take
				// the received position.
				TestProgram.FramesUntil(() => source._earthRelativePosition != Vector3d.zero);
				TestProgram.Frames(1);
				// in Explorer's axes the equator's 90 degrees of right ascension is at (-cos e, -sin e, 0), e the obliquity
				double obliquity = 23.4392911 * Math.PI / 180;
				Near(Get("earth").worldPosition + new Vector3d(-Math.Cos(obliquity), -Math.Sin(obliquity), 0) * 1e6, Get("ltsProbe").localPosition, 1);
				Get("ltsProbe").Dispose();
			}
			finally
			{
				server.Dispose();
				if (ownEarth)
				{
					Get("earth").Dispose();
				}
				TimeManager.Get().time = oldTime;
				TimeManager.Get().timeRate = oldRate;
			}
		}

		private static void Write(string path, Action<BinaryWriter> write)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				write(writer);
			}
		}

		// A data file of points at start, start + 10, ...: position (t - 1000, 100 at odd tens, 0), velocity (1, 0, 0).
		private static void WriteData(BinaryWriter w, double start, int count)
		{
			// Header: first time, last time (start + 10 × (count - 1)), count. Each record then
			// holds its time, the next time, a position and a velocity.
			w.Write(start); w.Write(start + 10 * (count - 1)); w.Write(count);
			for (int k = 0; k < count; k++)
			{
				double t = start + 10 * k;
				w.Write(t); w.Write(t + 10);
				// y is 100 when (t - 1000) / 10 is odd and 0 when even; for example, 1010 gives
				// 100 and 1020 gives 0.
				w.Write(t - 1000); w.Write(((int)(t - 1000) / 10) % 2 * 100.0); w.Write(0.0);
				w.Write(1.0); w.Write(0.0); w.Write(0.0);
			}
		}

		// The position the data give at time t: x runs with the time, y goes between 0 and 100 on a Hermite curve.
		private static Vector3d SpiceAt(double t)
		{
			// s is the fraction through the current 10 s step. Example: t = 1012.5 gives s = 0.25
			// and y0 = 100, so y = 100 - 100 × 0.15625 = 84.375.
			double s = (t - 1000) / 10 - Math.Floor((t - 1000) / 10);
			double y0 = Math.Floor((t - 1000) / 10) % 2 * 100;
			return new Vector3d(t - 1000, y0 + (100 - 2 * y0) * s * s * (3 - 2 * s), 0);
		}

		[Fact]
		public void SpicePositionInterpolatesItsDataAndFollowsTimeBackwards()
		{
			string url;
			string folder = TestProgram.NewFolder(out url);
			string baseFolder = Path.Combine(folder, "spice", "spiceProbe");
			// one coverage 1000..1040 of four 10 s buckets in one info file; two data files 1000..1020 and 1020..1040
			Write(Path.Combine(baseFolder, "pos.animdef"), w =>
			{
				w.Write((ushort)1); w.Write(1000.0); w.Write(1040.0); w.Write((ushort)2);
				w.Write(4); w.Write(10.0); w.Write((ushort)4);
			});
			Write(Path.Combine(baseFolder, "pos_info", "000.0000.animinfo"), w =>
			{
				w.Write((ushort)2);
				w.Write((ushort)0); w.Write(1000.0); w.Write(1020.0);
				w.Write((ushort)1); w.Write(1020.0); w.Write(1040.0);
				w.Write((ushort)4);
				for (int bucket = 0; bucket < 4; bucket++)
				{
					// bucket / 2 gives 0 for the first two buckets and 1 for the last two, the
					// indices of the two ranges written above.
					w.Write((ushort)1); w.Write((ushort)(bucket / 2)); w.Write((ushort)1); w.Write((ushort)(bucket % 2));
				}
			});
			// Three points each, 10 s apart; the two files share the point at 1020.
			Write(Path.Combine(baseFolder, "pos_data", "000.0001.animdata"), w => WriteData(w, 1000, 3));
			Write(Path.Combine(baseFolder, "pos_data", "000.0002.animdata"), w => WriteData(w, 1020, 3));

			string animationUrl = Application.Get().animationUrl;
			double oldTime = TimeManager.Get().time, oldRate = TimeManager.Get().timeRate;
			// Points the SPICE lookup at the temporary folder, which holds spice/spiceProbe; the
			// finally block restores it.
			Application.Get().animationUrl = url;
			try
			{
				// (neverSuppress: near the origin the root is small on screen and would suppress its children's data)
				Load("<object id=\"spiceProbe\" neverSuppress=\"true\"><spicePosition/></object>");
				SystemObject probe = Get("spiceProbe");
				TimeManager.Get().timeRate = 0;
				TimeManager.Get().time = 1012.5;
				// The data take frames to arrive, so the position is only checked once the source
				// is active.
				TestProgram.FramesUntil(() => probe.positionAnimationSource.isActive);
				Near(SpiceAt(1012.5), probe.localPosition, 1e-9);
				Assert.Equal(84.375, probe.localPosition.y, 9);

				// backwards from the second data file into the first
				TimeManager.Get().time = 1025;
				TimeManager.Get().timeRate = -5;
				// At -5 the clock crosses 1020, so the source must switch from the second data
				// file to the first and wait for it to load again.
				TestProgram.FramesUntil(() => TimeManager.Get().time < 1015);
				TestProgram.FramesUntil(() => probe.positionAnimationSource.isActive);
				Assert.True(TimeManager.Get().time < 1015 && TimeManager.Get().time > 1000);
				Near(SpiceAt(TimeManager.Get().time), probe.localPosition, 1e-9);

				TimeManager.Get().timeRate = 0;
				// 1045 lies past the coverage end at 1040.
				TimeManager.Get().time = 1045;
				TestProgram.Frames(1);
				Assert.False(probe.positionAnimationSource.isValidInTime);
				Assert.False(probe.animationIsActive);

				// one channel per key and kind, shared by its users, freed by the last release
				Load("<object id=\"spiceTwin\"><spicePosition key=\"spiceProbe\"/></object>" +
					"<object id=\"spiceTurner\"><spiceOrientation key=\"spiceProbe\"/></object>");
				AnimationChannel channel = ((SpicePosition)probe.positionAnimationSource).positionData;
				Assert.Same(channel, ((SpicePosition)Get("spiceTwin").positionAnimationSource).positionData);
				Get("spiceTurner").Dispose();
				Get("spiceTwin").Dispose();
				// Getting the channel adds a use, so each Get is followed by a release.
				Assert.Same(channel, SpiceManager.Get().GetPositionChannel("spiceProbe"));
				SpiceManager.Get().ReleasePositionChannel("spiceProbe");
				probe.Dispose();
				// After probe's release the old channel is freed, so the next Get creates a new
				// one.
				Assert.NotSame(channel, SpiceManager.Get().GetPositionChannel("spiceProbe"));
				SpiceManager.Get().ReleasePositionChannel("spiceProbe");
			}
			finally
			{
				Application.Get().animationUrl = animationUrl;
				TimeManager.Get().time = oldTime;
				TimeManager.Get().timeRate = oldRate;
			}
		}
	}
}
