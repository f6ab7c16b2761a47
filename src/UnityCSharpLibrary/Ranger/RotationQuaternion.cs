namespace Ranger
{
	// A unit quaternion w + xi + yj + zk rotating vectors as UnityEngine.Quaternion does
	public struct RotationQuaternion
	{
		public double w;
		public double x;
		public double y;
		public double z;

		public RotationQuaternion(double w, double x, double y, double z)
		{
			this.w = w;
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static RotationQuaternion identity
		{
			get { return new RotationQuaternion(1, 0, 0, 0); }
		}

		// The shortest rotation taking the direction from to the direction to
		public static RotationQuaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 axis = Vector3.Cross(from, to);
			double w = from.magnitude * to.magnitude + from.x * to.x + from.y * to.y + from.z * to.z;
			double length = System.Math.Sqrt(w * w + axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			return new RotationQuaternion(w / length, axis.x / length, axis.y / length, axis.z / length);
		}

		public static Vector3 operator *(RotationQuaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
	}
}
