using System.Collections;

namespace PoseDB
{
	// The value of a pose edge computed when it is read: the position of x relative to y in frame s
	public delegate double[] x_sy_fn(string x, string s, string y);

	// A tree of the spanning forest: its head H, the children E[r] (a set) and the path P[r] (a tuple from H to r) of each node
	public class treetuple
	{
		public string H;
		public Hashtable E;
		public Hashtable P;

		public treetuple(string H, Hashtable E, Hashtable P)
		{
			this.H = H;
			this.E = E;
			this.P = P;
		}
	}

	// A node s that a new node can hang from, and the tree Ts that holds s
	public class candidatetuple
	{
		public string s;
		public treetuple Ts;

		public candidatetuple(string s, treetuple Ts)
		{
			this.s = s;
			this.Ts = Ts;
		}
	}

	// A declared edge's value: the frame s and the vector x_sy (a double[] or an x_sy_fn)
	public class origintuple
	{
		public string s;
		public object x_sy;

		public origintuple(string s, object x_sy)
		{
			this.s = s;
			this.x_sy = x_sy;
		}
	}
}
