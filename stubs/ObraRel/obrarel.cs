// Stands for ObraRel, the outside library of small vector and matrix routines on double arrays that src/PoseDB.cs
// calls. A 3x3 matrix is 9 doubles and a 4x4 matrix 16 doubles, column after column: element (row i, column j) of
// a 3x3 matrix is m[3 * j + i].
using System;
using System.Collections;

namespace ObraRel
{
	public static class obrarel
	{
		public static void assert(bool condition)
		{
			if (!condition)
			{
				throw new Exception("AssertionError");
			}
		}

		public static double[] zero_vec3()
		{
			return new double[3];
		}

		public static double[] negate_vec3(double[] a)
		{
			return new double[] { -a[0], -a[1], -a[2] };
		}

		public static double[] add_vec3_vec3(double[] a, double[] b)
		{
			return new double[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
		}

		public static double[] identity_mat3()
		{
			return new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
		}

		public static double[] multiply_mat3_vec3(double[] m, double[] v)
		{
			double[] result = new double[3];
			for (int i = 0; i < 3; i++)
			{
				result[i] = m[i] * v[0] + m[3 + i] * v[1] + m[6 + i] * v[2];
			}
			return result;
		}

		public static double[] multiply_mat3_mat3(double[] a, double[] b)
		{
			double[] result = new double[9];
			for (int j = 0; j < 3; j++)
			{
				for (int i = 0; i < 3; i++)
				{
					result[3 * j + i] = a[i] * b[3 * j] + a[3 + i] * b[3 * j + 1] + a[6 + i] * b[3 * j + 2];
				}
			}
			return result;
		}

		public static double[] mat4_from_mat3_vec3(double[] m, double[] v)
		{
			return new double[] { m[0], m[1], m[2], 0, m[3], m[4], m[5], 0, m[6], m[7], m[8], 0, v[0], v[1], v[2], 1 };
		}

		public static double[] transform_mat4_vec3(double[] m, double[] v)
		{
			double[] result = new double[3];
			for (int i = 0; i < 3; i++)
			{
				result[i] = m[i] * v[0] + m[4 + i] * v[1] + m[8 + i] * v[2] + m[12 + i];
			}
			return result;
		}

		// The first item whose key is the least
		public static object argmin<T>(IEnumerable items, Func<object, T> key) where T : IComparable<T>
		{
			return first(items, key, -1);
		}

		// The first item whose key is the greatest
		public static object argmax<T>(IEnumerable items, Func<object, T> key) where T : IComparable<T>
		{
			return first(items, key, 1);
		}

		private static object first<T>(IEnumerable items, Func<object, T> key, int sign) where T : IComparable<T>
		{
			object best = null;
			T bestKey = default(T);
			bool found = false;
			foreach (object item in items)
			{
				T k = key(item);
				if (!found || Math.Sign(k.CompareTo(bestKey)) == sign)
				{
					best = item;
					bestKey = k;
					found = true;
				}
			}
			return best;
		}
	}
}
