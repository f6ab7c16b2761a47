/*
 * Orientation track. Records are decoded as QuaternionDataPoint, and GetRotationMatrix blends the
 * two bracketing quaternions with Quaternion.SlerpWillPerone, then turns the result into a
 * Ranger.Matrix3x3 through cspice.q2m_rn.
 */
namespace Precise.Animation {

	using System.IO;

	public class QuaternionAnimationBlob : AnimationBlob {
		public QuaternionAnimationBlob(Stream stream) : base(stream) { }

		public override DataPoint ParseDataPointFromBinaryStream(BinaryReader binReader) {
			return QuaternionDataPoint.FromBinaryStream(binReader);
		}

		public Ranger.Matrix3x3 GetRotationMatrix(double time) {
			double lerpValue;
			DataPoint beforeDataPoint;
			DataPoint afterDataPoint;
			// There is no start or end clamp here; outside the sampled range, both bracketing
			// points are the same end sample.
			GetStraddleDataPoints(time, out lerpValue, out beforeDataPoint, out afterDataPoint);
			var bP = beforeDataPoint as QuaternionDataPoint;
			var aP = afterDataPoint as QuaternionDataPoint;
			Quaternion bQ = bP.quaternion.ToQuaternion();
			Quaternion aQ = aP.quaternion.ToQuaternion();
			Quaternion q = Quaternion.SlerpWillPerone(bQ, aQ, lerpValue);

			Ranger.Matrix3x3 result;

			cspice.q2m_rn(q.ToDouble4(), out result);

			return result;
		}
	}
}
