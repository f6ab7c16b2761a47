using System.Collections.Generic;
using System.Collections;
using ObraRel;

namespace PoseDB
{
	// The value of a frame edge computed when it is read: the matrix taking vectors in frame r to frame s
	public delegate double[] mx_s_r_fn(string s, string r);

	// The frame graph: posedb's spanning forest, where frame r declared against frame s is the edge x = r, y = s whose
	// value is the 3x3 matrix mx_s_r (a double[9] or an mx_s_r_fn) instead of a vector.
	public class framedb
	{
		private posedb graph;

		public framedb()
		{
			this.graph = new posedb(this);
		}

		public void G_declare(string s, string r, object mx_s_r)
		{
			this.graph.G_declare(r, s, s, mx_s_r);
		}

		public void G_declare(string s, string r, mx_s_r_fn mx_s_r)
		{
			this.graph.G_declare(r, s, s, mx_s_r);
		}

		public void G_set(string s, string r, object mx_s_r)
		{
			this.graph.G_set(r, s, s, mx_s_r);
		}

		// mx_s_r as declared, or the transpose of mx_r_s when the edge was declared the other way round
		public double[] G_get(string s, string r)
		{
			if (this.graph.G.Contains(r) && ((Hashtable)this.graph.G[r]).Contains(s))
			{
				return evaluate(s, r);
			}
			return transpose(evaluate(r, s));
		}

		private double[] evaluate(string s, string r)
		{
			object mx_s_r = ((origintuple)((Hashtable)this.graph.G[r])[s]).x_sy;
			// A function edge is called on every read, so its value can change without G_set.
			return mx_s_r is mx_s_r_fn ? ((mx_s_r_fn)mx_s_r)(s, r) : (double[])mx_s_r;
		}

		private static double[] transpose(double[] m)
		{
			// Column-major transpose. G_get uses it as the inverse of a reversed edge, which holds
			// only for rotation matrices.
			return new double[] { m[0], m[3], m[6], m[1], m[4], m[7], m[2], m[5], m[8] };
		}

		public void S_rebuild()
		{
			this.graph.S_rebuild();
		}

		public void analyze(HashSet<object> allnode, out object[] alldepth, out object[] alldegree)
		{
			this.graph.analyze(allnode, out alldepth, out alldegree);
		}

		// mx_a_c: the product of the matrices along the tree path from a to c (identity when they are not connected)
		public double[] frame_change(string a, string c)
		{
			object[] Pa = this.path(a), Pc = this.path(c);
			int lca_len = System.Math.Min(Pa.Length, Pc.Length), lca_index = 0;
			while (lca_index < lca_len && Equals(Pa[lca_index], Pc[lca_index]))
			{
				lca_index++;
			}
			// No shared leading node means different trees or an unknown frame.
			if (lca_index == 0)
			{
				return obrarel.identity_mat3();
			}
			// With w the last shared node, mx_a_c = transpose(mx_w_a) * mx_w_c. For example, Pa =
			// [w, x, a] and Pc = [w, c] give lca_index 1.
			return obrarel.multiply_mat3_mat3(transpose(this.product(Pa, lca_index)), this.product(Pc, lca_index));
		}

		private object[] path(string r)
		{
			foreach (treetuple tree in this.graph.S.Values)
			{
				if (tree.P.Contains(r))
				{
					return (object[])tree.P[r];
				}
			}
			return new object[0];
		}

		// mx_w_r, w = P[start - 1], r the last node of P
		private double[] product(object[] P, int start)
		{
			double[] m = obrarel.identity_mat3();
			for (int i = start; i < P.Length; i++)
			{
				// Chains mx_w_x * mx_x_r = mx_w_r along the path.
				m = obrarel.multiply_mat3_mat3(m, this.G_get((string)P[i - 1], (string)P[i]));
			}
			return m;
		}
	}
}
