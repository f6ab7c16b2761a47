/*
 * Stores a 3x3 matrix as nine named doubles, mRC, with R the row and C the column. The struct
 * builds, transposes and reads or writes matrices column by column. A product of two matrices is
 * assembled from three matrix-vector products. ToUnityQuaternion turns a rotation matrix into a
 * float UnityEngine.Quaternion.
 */
namespace Ranger
{
	// A 3x3 matrix of doubles that multiplies column vectors, row after row
	public struct Matrix3x3
	{
		public double m00, m01, m02, m10, m11, m12, m20, m21, m22;

		public Matrix3x3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
		{
			this.m00 = m00;
			this.m01 = m01;
			this.m02 = m02;
			this.m10 = m10;
			this.m11 = m11;
			this.m12 = m12;
			this.m20 = m20;
			this.m21 = m21;
			this.m22 = m22;
		}

		public static Matrix3x3 identity
		{
			get { return new Matrix3x3(1, 0, 0, 0, 1, 0, 0, 0, 1); }
		}

		public static Matrix3x3 zero
		{
			// The default struct, so every entry is 0.
			get { return new Matrix3x3(); }
		}

		public Matrix3x3 transpose
		{
			get { return new Matrix3x3(m00, m10, m20, m01, m11, m21, m02, m12, m22); }
		}

		/// <summary>
		/// Any column number other than 0 or 1, including negatives or 3, reads column 2.
		/// </summary>
		public Vector3 GetColumn(int column)
		{
			if (column == 0)
			{
				return new Vector3(m00, m10, m20);
			}
			if (column == 1)
			{
				return new Vector3(m01, m11, m21);
			}
			return new Vector3(m02, m12, m22);
		}

		/// <summary>
		/// As in GetColumn, any column number other than 0 or 1 writes column 2.
		/// </summary>
		public void SetColumn(int column, Vector3 v)
		{
			if (column == 0)
			{
				m00 = v.x;
				m10 = v.y;
				m20 = v.z;
			}
			else if (column == 1)
			{
				m01 = v.x;
				m11 = v.y;
				m21 = v.z;
			}
			else
			{
				m02 = v.x;
				m12 = v.y;
				m22 = v.z;
			}
		}

		public static Matrix3x3 FromColumnVectors(Vector3 column0, Vector3 column1, Vector3 column2)
		{
			// Each argument becomes a column: column0 = (1, 2, 3) fills m00, m10 and m20.
			return new Matrix3x3(column0.x, column1.x, column2.x, column0.y, column1.y, column2.y, column0.z, column1.z, column2.z);
		}

		// The rotation of this (orthonormal) matrix
		public UnityEngine.Quaternion ToUnityQuaternion()
		{
			double w, x, y, z, s;
			// The branch is chosen so that s stays away from zero: the trace when it is positive,
			// otherwise the largest diagonal entry. For the identity, the trace is 3, s = 2 *
			// sqrt(4) = 4, w = 1 and x = y = z = 0.
			double trace = m00 + m11 + m22;
			if (trace > 0)
			{
				s = 2 * System.Math.Sqrt(1 + trace);
				w = s / 4;
				x = (m21 - m12) / s;
				y = (m02 - m20) / s;
				z = (m10 - m01) / s;
			}
			else if (m00 > m11 && m00 > m22)
			{
				s = 2 * System.Math.Sqrt(1 + m00 - m11 - m22);
				w = (m21 - m12) / s;
				x = s / 4;
				y = (m01 + m10) / s;
				z = (m02 + m20) / s;
			}
			else if (m11 > m22)
			{
				s = 2 * System.Math.Sqrt(1 + m11 - m00 - m22);
				w = (m02 - m20) / s;
				x = (m01 + m10) / s;
				y = s / 4;
				z = (m12 + m21) / s;
			}
			else
			{
				s = 2 * System.Math.Sqrt(1 + m22 - m00 - m11);
				w = (m10 - m01) / s;
				x = (m02 + m20) / s;
				y = (m12 + m21) / s;
				z = s / 4;
			}
			// Unity's constructor takes x, y, z, w in that order, so w goes last, and every double
			// is narrowed to float.
			return new UnityEngine.Quaternion((float)x, (float)y, (float)z, (float)w);
		}

		public override string ToString()
		{
			return string.Format("{0:g}, {1:g}, {2:g}, {3:g}, {4:g}, {5:g}, {6:g}, {7:g}, {8:g}", m00, m01, m02, m10, m11, m12, m20, m21, m22);
		}

		public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b)
		{
			// Column j of a * b is a times column j of b.
			return FromColumnVectors(a * b.GetColumn(0), a * b.GetColumn(1), a * b.GetColumn(2));
		}

		public static Vector3 operator *(Matrix3x3 a, Vector3 v)
		{
			return new Vector3(
				a.m00 * v.x + a.m01 * v.y + a.m02 * v.z,
				a.m10 * v.x + a.m11 * v.y + a.m12 * v.z,
				a.m20 * v.x + a.m21 * v.y + a.m22 * v.z);
		}
	}
}
