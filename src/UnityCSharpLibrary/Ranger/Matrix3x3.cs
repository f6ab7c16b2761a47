namespace Ranger
{
	// A 3x3 matrix of doubles that multiplies column vectors
	public struct Matrix3x3
	{
		[System.Runtime.CompilerServices.InlineArray(9)]
		private struct Elements
		{
			private double e;
		}

		// Row after row: element (row, column) is m[3 * row + column]
		private Elements m;

		public Matrix3x3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
		{
			m[0] = m00; m[1] = m01; m[2] = m02;
			m[3] = m10; m[4] = m11; m[5] = m12;
			m[6] = m20; m[7] = m21; m[8] = m22;
		}

		internal double this[int row, int column]
		{
			get { return m[3 * row + column]; }
			set { m[3 * row + column] = value; }
		}

		public static Matrix3x3 identity
		{
			get { return new Matrix3x3(1, 0, 0, 0, 1, 0, 0, 0, 1); }
		}

		public static Matrix3x3 zero
		{
			get { return new Matrix3x3(); }
		}

		public Matrix3x3 transpose
		{
			get
			{
				Matrix3x3 result = new Matrix3x3();
				for (int i = 0; i < 9; i++)
				{
					result[i % 3, i / 3] = this[i / 3, i % 3];
				}
				return result;
			}
		}

		public Vector3 GetColumn(int column)
		{
			return new Vector3(this[0, column], this[1, column], this[2, column]);
		}

		public void SetColumn(int column, Vector3 v)
		{
			this[0, column] = v.x;
			this[1, column] = v.y;
			this[2, column] = v.z;
		}

		public static Matrix3x3 FromColumnVectors(Vector3 column0, Vector3 column1, Vector3 column2)
		{
			Matrix3x3 result = new Matrix3x3();
			result.SetColumn(0, column0);
			result.SetColumn(1, column1);
			result.SetColumn(2, column2);
			return result;
		}

		// The rotation of this (orthonormal) matrix
		public UnityEngine.Quaternion ToUnityQuaternion()
		{
			double w, x, y, z, s;
			double trace = this[0, 0] + this[1, 1] + this[2, 2];
			if (trace > 0)
			{
				s = 2 * System.Math.Sqrt(1 + trace);
				w = s / 4; x = (this[2, 1] - this[1, 2]) / s; y = (this[0, 2] - this[2, 0]) / s; z = (this[1, 0] - this[0, 1]) / s;
			}
			else if (this[0, 0] > this[1, 1] && this[0, 0] > this[2, 2])
			{
				s = 2 * System.Math.Sqrt(1 + this[0, 0] - this[1, 1] - this[2, 2]);
				w = (this[2, 1] - this[1, 2]) / s; x = s / 4; y = (this[0, 1] + this[1, 0]) / s; z = (this[0, 2] + this[2, 0]) / s;
			}
			else if (this[1, 1] > this[2, 2])
			{
				s = 2 * System.Math.Sqrt(1 + this[1, 1] - this[0, 0] - this[2, 2]);
				w = (this[0, 2] - this[2, 0]) / s; x = (this[0, 1] + this[1, 0]) / s; y = s / 4; z = (this[1, 2] + this[2, 1]) / s;
			}
			else
			{
				s = 2 * System.Math.Sqrt(1 + this[2, 2] - this[0, 0] - this[1, 1]);
				w = (this[1, 0] - this[0, 1]) / s; x = (this[0, 2] + this[2, 0]) / s; y = (this[1, 2] + this[2, 1]) / s; z = s / 4;
			}
			return new UnityEngine.Quaternion((float)x, (float)y, (float)z, (float)w);
		}

		public override string ToString()
		{
			return string.Format("{0:g}, {1:g}, {2:g}, {3:g}, {4:g}, {5:g}, {6:g}, {7:g}, {8:g}", m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8]);
		}

		public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b)
		{
			Matrix3x3 result = new Matrix3x3();
			for (int j = 0; j < 3; j++)
			{
				result.SetColumn(j, a * b.GetColumn(j));
			}
			return result;
		}

		public static Vector3 operator *(Matrix3x3 a, Vector3 v)
		{
			return new Vector3(
				a[0, 0] * v.x + a[0, 1] * v.y + a[0, 2] * v.z,
				a[1, 0] * v.x + a[1, 1] * v.y + a[1, 2] * v.z,
				a[2, 0] * v.x + a[2, 1] * v.y + a[2, 2] * v.z);
		}
	}
}
