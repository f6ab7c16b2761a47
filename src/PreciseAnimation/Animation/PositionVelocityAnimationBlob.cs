/*
 * Position-and-velocity track. Records are decoded as PositionVelocityDataPoint, positions are
 * interpolated with a cubic Hermite spline between the bracketing samples, and velocities are
 * blended linearly.
 */
namespace Precise.Animation {

	using System.IO;

	public class PositionVelocityAnimationBlob : AnimationBlob {
		public PositionVelocityAnimationBlob(Stream stream) : base(stream) { }

		public override DataPoint ParseDataPointFromBinaryStream(BinaryReader binReader) {
			return PositionVelocityDataPoint.FromBinaryStream(binReader);
		}

		public Double3 GetPosition(double time) {
			// Clamping uses the header startTime and endTime rather than the sample times, and
			// returns the first or last stored position.
			if (time <= startTime)
				return (dataPoints[0] as PositionVelocityDataPoint).position;
			if (time >= endTime)
				return (dataPoints[dataPointCount - 1] as PositionVelocityDataPoint).position;
			double lerpValue;
			DataPoint beforeDataPoint;
			DataPoint afterDataPoint;
			GetStraddleDataPoints(time, out lerpValue, out beforeDataPoint, out afterDataPoint);

			double dt = afterDataPoint.time - beforeDataPoint.time;
			var beforeDP = beforeDataPoint as PositionVelocityDataPoint;
			var afterDP = afterDataPoint as PositionVelocityDataPoint;

			// Velocities are scaled by the sample interval dt to serve as tangents over the 0 to 1
			// lerpValue range; for example, dt = 60 and a velocity of (1,0,0) give a tangent of
			// (60,0,0).
			return CubicHermiteSpline.StaticInterpolate(
				beforeDP.position, beforeDP.velocity * dt,
				afterDP.position, afterDP.velocity * dt,
				lerpValue
			);
		}

		public Double3 GetVelocity(double time) {
			if (time <= startTime)
				return (dataPoints[0] as PositionVelocityDataPoint).velocity;
			if (time >= endTime)
				return (dataPoints[dataPointCount - 1] as PositionVelocityDataPoint).velocity;
			double lerpValue;
			DataPoint beforeDataPoint;
			DataPoint afterDataPoint;
			GetStraddleDataPoints(time, out lerpValue, out beforeDataPoint, out afterDataPoint);
			var bP = beforeDataPoint as PositionVelocityDataPoint;
			var aP = afterDataPoint as PositionVelocityDataPoint;
			// This is a straight blend of the two stored velocities, not the derivative of the
			// spline used by GetPosition.
			return Double3.Lerp(bP.velocity, aP.velocity, lerpValue);
		}
	}
}
