namespace Ranger
{
	// A 4x4 matrix of doubles that multiplies column vectors
	public struct Matrix4x4
	{
		[System.Runtime.CompilerServices.InlineArray(16)]
		private struct Elements
		{
			private double e;
		}

		// Row after row: element (row, column) is m[4 * row + column]
		private Elements m;

		// The 16 values row after row, or column after column when columnMajor
		public Matrix4x4(double a0, double a1, double a2, double a3, double a4, double a5, double a6, double a7,
			double a8, double a9, double a10, double a11, double a12, double a13, double a14, double a15, bool columnMajor)
		{
			double[] a = { a0, a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15 };
			for (int i = 0; i < 16; i++)
			{
				m[i] = columnMajor ? a[4 * (i % 4) + i / 4] : a[i];
			}
		}

		public Matrix4x4(UnityEngine.Matrix4x4 a)
		{
			for (int i = 0; i < 16; i++)
			{
				m[i] = a[i / 4, i % 4];
			}
		}

		// Row-major index
		public double this[int index]
		{
			get { return m[index]; }
			set { m[index] = value; }
		}

		public static Matrix4x4 identity
		{
			get { return new Matrix4x4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, false); }
		}

		public Vector4 GetColumn(int column)
		{
			return new Vector4(m[column], m[4 + column], m[8 + column], m[12 + column]);
		}

		// The affine transform [m v; 0 0 0 1]
		public static Matrix4x4 AffineFromMatrix3x3AndVector3(Matrix3x3 m, Vector3 v)
		{
			return new Matrix4x4(
				m[0, 0], m[0, 1], m[0, 2], v.x,
				m[1, 0], m[1, 1], m[1, 2], v.y,
				m[2, 0], m[2, 1], m[2, 2], v.z,
				0, 0, 0, 1, false);
		}

		public void SplitIntoMatrix3x3AndVector3(out Matrix3x3 m3, out Vector3 v)
		{
			m3 = (Matrix3x3)this;
			v = (Vector3)GetColumn(3);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 result = new Matrix4x4();
			for (int i = 0; i < 16; i++)
			{
				int row = i / 4, column = i % 4;
				result.m[i] = a.m[4 * row] * b.m[column] + a.m[4 * row + 1] * b.m[4 + column] + a.m[4 * row + 2] * b.m[8 + column] + a.m[4 * row + 3] * b.m[12 + column];
			}
			return result;
		}

		public static explicit operator UnityEngine.Matrix4x4(Matrix4x4 a)
		{
			UnityEngine.Matrix4x4 result = new UnityEngine.Matrix4x4();
			for (int i = 0; i < 16; i++)
			{
				result[i / 4, i % 4] = (float)a.m[i];
			}
			return result;
		}

		// The upper left 3x3 part
		public static explicit operator Matrix3x3(Matrix4x4 a)
		{
			return new Matrix3x3(a.m[0], a.m[1], a.m[2], a.m[4], a.m[5], a.m[6], a.m[8], a.m[9], a.m[10]);
		}
	}
}
