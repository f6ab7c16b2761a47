/*
 * Stores a 4x4 matrix as sixteen named doubles, reached through a row-major index from 0 to 15.
 * The constructors, the product and the conversions all go through that index. The struct converts
 * to and from UnityEngine.Matrix4x4 in the same row and column order. It also builds an affine
 * transform from a 3x3 part and a translation, and splits one back apart.
 */
namespace Ranger
{
	// A 4x4 matrix of doubles that multiplies column vectors, row after row
	public struct Matrix4x4
	{
		public double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

		// The 16 values row after row, or column after column when columnMajor
		public Matrix4x4(double a0, double a1, double a2, double a3, double a4, double a5, double a6, double a7,
			double a8, double a9, double a10, double a11, double a12, double a13, double a14, double a15, bool columnMajor)
			: this()
		{
			double[] a = { a0, a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15 };
			for (int i = 0; i < 16; i++)
			{
				// In column-major input, a[4 * column + row] holds that entry: for i = 1 (row 0,
				// column 1) it reads a[4], the fifth value given.
				this[i] = columnMajor ? a[4 * (i % 4) + i / 4] : a[i];
			}
		}

		public Matrix4x4(UnityEngine.Matrix4x4 a)
			: this()
		{
			for (int i = 0; i < 16; i++)
			{
				// Unity's indexer takes [row, column]; i / 4 is the row and i % 4 the column,
				// which keeps row-major order.
				this[i] = a[i / 4, i % 4];
			}
		}

		// Row-major index
		public double this[int index]
		{
			get
			{
				// Index 15, and any index outside 0..14 including negatives, reads m33.
				switch (index)
				{
					case 0:
						return m00;
					case 1:
						return m01;
					case 2:
						return m02;
					case 3:
						return m03;
					case 4:
						return m10;
					case 5:
						return m11;
					case 6:
						return m12;
					case 7:
						return m13;
					case 8:
						return m20;
					case 9:
						return m21;
					case 10:
						return m22;
					case 11:
						return m23;
					case 12:
						return m30;
					case 13:
						return m31;
					case 14:
						return m32;
					default:
						return m33;
				}
			}
			set
			{
				// Any index outside 0..14 writes m33, as the getter reads it.
				switch (index)
				{
					case 0:
						m00 = value;
						break;
					case 1:
						m01 = value;
						break;
					case 2:
						m02 = value;
						break;
					case 3:
						m03 = value;
						break;
					case 4:
						m10 = value;
						break;
					case 5:
						m11 = value;
						break;
					case 6:
						m12 = value;
						break;
					case 7:
						m13 = value;
						break;
					case 8:
						m20 = value;
						break;
					case 9:
						m21 = value;
						break;
					case 10:
						m22 = value;
						break;
					case 11:
						m23 = value;
						break;
					case 12:
						m30 = value;
						break;
					case 13:
						m31 = value;
						break;
					case 14:
						m32 = value;
						break;
					default:
						m33 = value;
						break;
				}
			}
		}

		public static Matrix4x4 identity
		{
			get { return new Matrix4x4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, false); }
		}

		public Vector4 GetColumn(int column)
		{
			// Column c sits at indices c, 4 + c, 8 + c and 12 + c; in an affine matrix, column 3
			// is the translation.
			return new Vector4(this[column], this[4 + column], this[8 + column], this[12 + column]);
		}

		// The affine transform [m v; 0 0 0 1]
		public static Matrix4x4 AffineFromMatrix3x3AndVector3(Matrix3x3 m, Vector3 v)
		{
			return new Matrix4x4(
				m.m00, m.m01, m.m02, v.x,
				m.m10, m.m11, m.m12, v.y,
				m.m20, m.m21, m.m22, v.z,
				0, 0, 0, 1, false);
		}

		public void SplitIntoMatrix3x3AndVector3(out Matrix3x3 m3, out Vector3 v)
		{
			// The cast keeps the upper left 3x3 part, and the cast of column 3 to Vector3 drops
			// its fourth entry.
			m3 = (Matrix3x3)this;
			v = (Vector3)GetColumn(3);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			// new Matrix4x4() starts all zero, and the loop overwrites every entry.
			Matrix4x4 result = new Matrix4x4();
			for (int i = 0; i < 16; i++)
			{
				int row = i / 4;
				int column = i % 4;
				// Entry (row, column) is the dot product of a's row (indices 4*row to 4*row+3)
				// with b's column (indices column, 4+column, 8+column, 12+column); for example, i
				// = 6 gives row 1, column 2.
				result[i] = a[4 * row] * b[column] + a[4 * row + 1] * b[4 + column] + a[4 * row + 2] * b[8 + column] + a[4 * row + 3] * b[12 + column];
			}
			return result;
		}

		public static explicit operator UnityEngine.Matrix4x4(Matrix4x4 a)
		{
			UnityEngine.Matrix4x4 result = new UnityEngine.Matrix4x4();
			for (int i = 0; i < 16; i++)
			{
				// Each double is narrowed to float, so precision beyond float is lost.
				result[i / 4, i % 4] = (float)a[i];
			}
			return result;
		}

		// The upper left 3x3 part
		public static explicit operator Matrix3x3(Matrix4x4 a)
		{
			return new Matrix3x3(a.m00, a.m01, a.m02, a.m10, a.m11, a.m12, a.m20, a.m21, a.m22);
		}
	}
}
