/*
 * Sample types stored in animation blobs: each carries a time, and the concrete types add position
 * and velocity vectors or a quaternion, each read from a binary stream of doubles.
 */
namespace Precise.Animation {

	using System;
	using System.IO;

	public abstract class DataPoint {
		public double time;
	}

	public class PositionVelocityDataPoint : DataPoint {
		public Double3 position;
		public Double3 velocity;

		public PositionVelocityDataPoint(double t, double x, double y, double z, double vx, double vy, double vz) {
			this.time = t;
			this.position = new Double3(x, y, z);
			this.velocity = new Double3(vx, vy, vz);
		}

		public override string ToString() { return String.Format("{0:g}, {1:s}, {2:s}", time, position.ToString(), velocity.ToString()); }

		public static PositionVelocityDataPoint FromBinaryStream(BinaryReader binReader) {
			// Arguments are evaluated left to right, so each record is seven consecutive doubles
			// (56 bytes) in the order time, x, y, z, vx, vy, vz.
			return new PositionVelocityDataPoint(binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble());
		}
	}

	public class QuaternionDataPoint : DataPoint {
		public Double4 quaternion;

		public QuaternionDataPoint(double t, double x, double y, double z, double w) {
			time = t;
			quaternion = new Double4(x, y, z, w);
		}

		public override string ToString() { return String.Format("{0:g}, {1:s}", time, quaternion.ToString()); }

		public static QuaternionDataPoint FromBinaryStream(BinaryReader binReader) {
			// Each record is five consecutive doubles (40 bytes): time, then x, y, z, w.
			return new QuaternionDataPoint(binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble(), binReader.ReadDouble());
		}
	}
}
