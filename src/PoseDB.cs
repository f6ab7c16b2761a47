/*
 * Maintains pose offsets between named nodes as a graph and keeps a spanning forest over it, so a
 * relative pose between two nodes can be summed along tree paths. G holds each declared edge x to
 * y with its frame name and offset, which is either a vector or a callback read on demand. D
 * indexes the same edges by their y end, and S holds one tree per head with child sets E and
 * head-to-node paths P. Edits go through G_declare, G_set and G_delete, which queue affected nodes
 * in inbox and call S_update to place them again. pose_change combines offsets down two tree paths
 * with frame changes from fdb; Main is a self-test.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ObraRel;
using EcmaScript;
using Python32;

namespace PoseDB
{
	public class posedb : Python32.python32
	{
		/// <summary>
		/// G maps x to a Hashtable from y to origintuple(s, x_sy); D maps y to the set of x that
		/// point at it, so edges are found from either end. S maps a tree head to its treetuple,
		/// and inbox lists nodes waiting to be placed in a tree.
		/// </summary>
		public framedb fdb; public Hashtable G; public Hashtable D; public ArrayList inbox; public Hashtable S;
		public posedb(framedb fdb = null)
		{
			this.fdb = fdb == null ? new framedb() : fdb;
			this.G = python32.dict();
			this.D = python32.dict();
			this.inbox = python32.list();
			this.S = python32.dict();
		}
		public override string ToString()
		{
			return string.Format("(G = {0}, D = {1}, inbox = {2}, S = {3})", python32.repr(this.G), python32.repr(this.D), python32.repr(this.inbox), python32.repr(this.S));
		}
		/// <summary>
		/// Linear scan over all trees; a node is placed exactly when it is a key of some tree's E.
		/// Returns null for unplaced nodes.
		/// </summary>
		private treetuple get_tree(string r)
		{
			foreach (object _tree_2_o in this.S.Values)
			{
				treetuple tree = (treetuple)_tree_2_o;
				if (tree.E.Contains(r))
				{
					return tree;
				}
			}
			return null;
		}
		/// <summary>
		/// Neighbours come from the inner Hashtable's keys for G and from the set for D. Only
		/// neighbours already in a tree are returned, each paired with its tree; an unknown r gives
		/// an empty tuple.
		/// </summary>
		private object[] get_candidates(string r, Hashtable G_or_D, bool is_G)
		{
			ArrayList candidates = python32.list();
			if (G_or_D.Contains(r))
			{
				IEnumerable sN;

				if (is_G)
				{
					IEnumerable _G_or_D_r_3 = ((Hashtable)(G_or_D[r])).Keys;
					sN = (IEnumerable)_G_or_D_r_3;
				}
				else
				{
					sN = (HashSet<object>)G_or_D[r];
				}
				IEnumerable _4_o = sN;
				foreach (object _s_4_o1 in _4_o)
				{
					string s = (string)_s_4_o1;
					treetuple Ts = this.get_tree(s);
					if (Ts != null)
					{
						Python32.list.append(candidates, new candidatetuple(s, Ts));
					}
				}
			}
			return python32.tuple(candidates);
		}
		/// <summary>
		/// A node counts as present while it has at least one edge in either direction; &amp;&amp;
		/// binds tighter than ||.
		/// </summary>
		public bool __contains__(string r)
		{
			return Python32.dict.__contains__(this.G, r) && python32.len(this.G[r]) > 0 || (Python32.dict.__contains__(this.D, r) && python32.len(this.D[r]) > 0);
		}
		/// <summary>
		/// Records x to y under frame s, replacing any earlier x to y entry, then repairs the
		/// forest. If both ends are in one tree the new edge is not needed for the tree. If they
		/// are in different trees, the smaller tree by node count (Ty on ties) is dissolved and its
		/// nodes re-queued, so S_update reattaches them through the new edge. Otherwise unplaced
		/// ends are queued and placed.
		/// </summary>
		public void G_declare(string x, string s, string y, object x_sy)
		{
			if (y == x)
			{
				throw new ValueError();
			}
			if (!this.G.Contains(x))
			{
				this.G[x] = python32.dict();
			}
			((Hashtable)(this.G[x]))[y] = new origintuple(s, x_sy);
			if (!this.D.Contains(y))
			{
				this.D[y] = python32.set();
			}
			Python32.set.add((HashSet<object>)(this.D[y]), x);
			treetuple Ty = this.get_tree(y), Tx = this.get_tree(x);
			if (Ty != null && Tx != null)
			{
				if (Ty == Tx)
				{
				}
				else
				{
					if (python32.len(Ty.E) <= python32.len(Tx.E))
					{
						this.S_rebuild_tree(Ty);
					}
					else
					{
						this.S_rebuild_tree(Tx);
					}
				}
			}
			else
			{
				if (Ty == null)
				{
					this.S_inbox(y);
				}
				if (Tx == null)
				{
					this.S_inbox(x);
				}
				this.S_update();
			}
		}
		/// <summary>
		/// Casting to object routes the callback into the stored value; G_get checks for x_sy_fn
		/// and calls it on every read, so the result tracks captured state.
		/// </summary>
		public void G_declare(string x, string s, string y, x_sy_fn x_sy)
		{
			this.G_declare(x, s, y, (object)x_sy);
		}
		/// <summary>
		/// After this call x's only outgoing edge is to y, and any edge from y back to x is gone.
		/// The key snapshot is needed because G_delete removes entries from G[x] while the loop
		/// runs. G_delete's empty-inbox assert holds because each S_update exits only once inbox is
		/// empty.
		/// </summary>
		public void G_set(string x, string s, string y, object x_sy)
		{
			this.G_declare(x, s, y, x_sy);
			object[] old_y_Ns = python32.tuple(Python32.dict.keys((Hashtable)this.G[x]));
			foreach (object _old_y_Ns_5_o in old_y_Ns)
			{
				string old_y = (string)_old_y_Ns_5_o;
				if (old_y != y)
				{
					this.G_delete(old_y, x);
				}
			}
			if (Python32.dict.__contains__(this.G, y) && Python32.dict.__contains__(((Hashtable)(this.G[y])), x))
			{
				this.G_delete(x, y);
			}
			this.S_update();
		}
		public void G_set(string x, string s, string y, x_sy_fn x_sy)
		{
			this.G_set(x, s, y, (object)x_sy);
		}
		/// <summary>
		/// Removes edge r to s, note the argument order; G[r] and D[s] are read without checks, so
		/// the edge is expected to exist. Emptied inner tables and sets are dropped so __contains__
		/// and degree counts see no edge.
		/// </summary>
		public void G_delete(string s, string r)
		{
			obrarel.assert(python32.len(this.inbox) == 0);
			((Hashtable)(this.G[r])).Remove(s);
			if (python32.len(((Hashtable)(this.G[r]))) < 1)
			{
				this.G.Remove(r);
			}
			Python32.set.remove((HashSet<object>)(this.D[s]), r);
			if (python32.len(((HashSet<object>)(this.D[s]))) < 1)
			{
				this.D.Remove(s);
			}
			// While an s to r edge still exists, the tree link between s and r stays backed by the
			// graph. Otherwise the link is cut in whichever direction the tree holds it.
			if (!Python32.dict.__contains__(this.G, s) || !Python32.dict.__contains__(((Hashtable)(this.G[s])), r))
			{
				treetuple T = this.get_tree(s);
				if (T != null && Python32.set.__contains__((HashSet<object>)(T.E[s]), r))
				{
					this.S_delete_given_T(s, r, T);
				}
				treetuple T1 = this.get_tree(r);
				if (T1 != null && Python32.set.__contains__((HashSet<object>)(T1.E[r]), s))
				{
					this.S_delete_given_T(r, s, T1);
				}
				this.S_update();
			}
		}
		/// <summary>
		/// Reads a stored x to y offset directly, or else negates the y to x offset; the frame name
		/// s is the same either way. For example, with only G["wrist"]["elbow"] holding a callback
		/// returning [1,0,0], G_get("wrist", "elbow") yields s "elbow" and [-1,0,0].
		/// </summary>
		public void G_get(string y, string x, out string s, out double[] x_sy)
		{
			if (this.G.Contains(x) && ((Hashtable)this.G[x]).Contains(y))
			{
				object _4_o = ((Hashtable)(this.G[x]))[y];
				origintuple o = (origintuple)_4_o;
				s = o.s;
				x_sy = o.x_sy is x_sy_fn ? ((x_sy_fn)o.x_sy)(x, o.s, y) : (double[])(o.x_sy);
			}
			else
			{
				object _5_o = ((Hashtable)(this.G[y]))[x];
				origintuple o = (origintuple)_5_o;
				s = o.s;
				x_sy = o.x_sy is x_sy_fn ? obrarel.negate_vec3(((x_sy_fn)o.x_sy)(y, o.s, x)) : obrarel.negate_vec3((double[])(o.x_sy));
			}
		}
		public void S_inbox(string r)
		{
			Python32.list.append(this.inbox, r);
		}
		/// <summary>
		/// Re-queues every placed node and drops all trees, so the forest is rebuilt from scratch
		/// with the highest-degree nodes as heads.
		/// </summary>
		public void S_rebuild()
		{
			foreach (object _tree_6_o in Python32.dict.values(this.S))
			{
				treetuple tree = (treetuple)_tree_6_o;
				Python32.list.extend(this.inbox, Python32.dict.keys(tree.E));
			}
			Python32.dict.clear(this.S);
			this.S_update();
		}
		/// <summary>
		/// Dissolves one tree by its head key H and re-places its nodes.
		/// </summary>
		public void S_rebuild_tree(treetuple T)
		{
			Python32.list.extend(this.inbox, Python32.dict.keys(T.E));
			this.S.Remove(T.H);
			this.S_update();
		}
		/// <summary>
		/// Attaches queued nodes to existing trees for as long as possible, then starts one new
		/// tree and repeats. Each pass removes one node from inbox, so the loop ends exactly when
		/// inbox is empty.
		/// </summary>
		public void S_update()
		{
			while (true)
			{
				while (this.S_update_grow_flat())
				{
				}
				if (this.S_update_new_breadth() == false)
				{
					break;
				}
			}
		}
		/// <summary>
		/// Takes the first inbox node with a placed neighbour in either edge direction and hangs it
		/// under the neighbour with the shortest head path, keeping trees shallow. It returns right
		/// after removing r, because changing inbox would break the running foreach.
		/// </summary>
		public bool S_update_grow_flat()
		{
			foreach (string r in this.inbox)
			{
				object[] candidates_G = this.get_candidates(r, this.G, true);
				object[] candidates_D = this.get_candidates(r, this.D, false);
				object[] candidates = Python32.tuple.__add__(candidates_G, candidates_D);
				if (python32.len(candidates) > 0)
				{
					candidatetuple cs = (candidatetuple)obrarel.argmin<int>(candidates, (o) =>
					{
						candidatetuple co = (candidatetuple)o;
						return python32.len(co.Ts.P[co.s]);
					});
					string s = cs.s;
					treetuple Ts = cs.Ts;
					this.S_add_given_T(s, r, Ts);
					Python32.list.remove(this.inbox, r);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Starts a tree at the queued node with the most edges (out plus in); sum of G and D
		/// sizes, e.g. elbow with one edge each way scores 2.
		/// </summary>
		public bool S_update_new_breadth()
		{
			if (python32.len(this.inbox) > 0)
			{
				string rbest = (string)obrarel.argmax<int>(this.inbox, (o) =>
				{
					return (this.G.Contains(o) ? python32.len(this.G[o]) : 0) + (this.D.Contains(o) ? python32.len(this.D[o]) : 0);
				});
				this.S_create(rbest);
				Python32.list.remove(this.inbox, rbest);
				return true;
			}
			return false;
		}
		/// <summary>
		/// A head's path holds only itself, so head depth is 1 and each child's depth is its
		/// parent's plus one.
		/// </summary>
		public void S_create(string H)
		{
			Hashtable E = new Hashtable();
			E[H] = python32.set();
			Hashtable P = new Hashtable();
			P[H] = new object[]{ H };
			this.S[H] = new treetuple(H, E, P);
		}
		/// <summary>
		/// r becomes a child of s; e.g. P[elbow] = (elbow) gives P[wrist] = (elbow, wrist).
		/// </summary>
		public void S_add_given_T(string s, string r, treetuple Ts)
		{
			Python32.set.add((HashSet<object>)(Ts.E[s]), r);
			Ts.E[r] = python32.set();
			Ts.P[r] = Python32.tuple.__add__((object[])Ts.P[s], new object[] { r });
		}
		/// <summary>
		/// Detaches r from s, then removes r's whole subtree breadth-first from E and P. Removed
		/// nodes that still have edges are queued for placement again. A head left with no children
		/// loses its tree too. Callers run S_update afterwards to place the queued nodes.
		/// </summary>
		public void S_delete_given_T(string s, string r, treetuple T)
		{
			Python32.set.remove((HashSet<object>)(T.E[s]), r);
			Queue<string> Q = new Queue<string>();
			Q.Enqueue(r);
			while (python32.len(Q) > 0)
			{
				string v = Q.Dequeue();
				foreach (object _u_7_o in (HashSet<object>)(T.E[v]))
				{
					string u = (string)_u_7_o;
					Q.Enqueue(u);
				}
				T.E.Remove(v);
				T.P.Remove(v);
				if (this.__contains__(v))
				{
					this.S_inbox(v);
				}
			}
			if (s == T.H && python32.len(T.E[s]) == 0)
			{
				this.S.Remove(s);
				if (this.__contains__(s))
				{
					this.S_inbox(s);
				}
			}
		}
		/// <summary>
		/// Walks P starting from w. Each step's offset from G_get is multiplied by
		/// fdb.frame_change(u, frame) and added to the running sum, so the result is x's offset
		/// from w in frame u. An empty P returns the zero vector and requires w == x.
		/// </summary>
		public double[] S_get_given_path(string x, string u, string w, object[] P)
		{
			string x2 = w;
			double[] x2_ux_u = obrarel.zero_vec3();
			foreach (object _s_8_o in P)
			{
				string s = (string)_s_8_o;
				string _ignore_z;
				double[] x_sy;
				this.G_get(x2, s, out _ignore_z, out x_sy);
				double[] sy_uy_u = this.fdb.frame_change(u, _ignore_z);
				double[] x2_u__x = obrarel.multiply_mat3_vec3(sy_uy_u, x_sy);
				double[] x_ux_u = obrarel.add_vec3_vec3(x2_u__x, x2_ux_u);
				x2 = s;
				x2_ux_u = x_ux_u;
			}
			obrarel.assert(x2 == x);
			return x2_ux_u;
		}
		/// <summary>
		/// Both nodes must already be placed, since their trees are read without null checks. The
		/// shared prefix of the two head paths ends at the lowest common ancestor: P[shoulder] =
		/// (elbow, shoulder) and P[wrist] = (elbow, wrist) share (elbow). The remaining steps are
		/// then summed separately. No shared prefix means different trees, and both offsets come
		/// back zero.
		/// </summary>
		public void S_get_pair(string x, string y, string u, out double[] x_uw, out double[] y_uw)
		{
			treetuple Ty = this.get_tree(y), Tx = this.get_tree(x);
			object[] Py = (object[])Ty.P[y], Px = (object[])Tx.P[x];
			int lca_len = Math.Min(python32.len(Py), python32.len(Px)), lca_index = 0; while (lca_index < lca_len && Py[lca_index] == Px[lca_index]) { lca_index++; }
			if (lca_index == 0)
			{
				x_uw = obrarel.zero_vec3();
				y_uw = obrarel.zero_vec3();
				return;
			}
			string lca = (string)Px[lca_index - 1];
			object[] Px_r = new object[python32.len(Px) - lca_index], Py_r = new object[python32.len(Py) - lca_index];
			Array.Copy(Px, lca_index, Px_r, 0, python32.len(Px) - lca_index);
			Array.Copy(Py, lca_index, Py_r, 0, python32.len(Py) - lca_index);
			x_uw = this.S_get_given_path(x, u, lca, Px_r);
			y_uw = this.S_get_given_path(y, u, lca, Py_r);
		}
		/// <summary>
		/// For distinct nodes the translation is x's offset minus y's, both measured from their
		/// common ancestor in frame s. It is packed with fdb.frame_change(s, r) by
		/// mat4_from_mat3_vec3.
		/// </summary>
		public double[] pose_change(string s, string y, string r, string x)
		{
			if (y == x)
			{
				return obrarel.mat4_from_mat3_vec3(this.fdb.frame_change(s, r), obrarel.zero_vec3());
			}
			double[] x_uw, y_uw;
			this.S_get_pair(x, y, s, out x_uw, out y_uw);
			double[] y_wu = obrarel.negate_vec3(y_uw);
			double[] _82_o = obrarel.add_vec3_vec3(x_uw, y_wu);
			double[] r_us = this.fdb.frame_change(s, r);
			double[] __85_o = obrarel.mat4_from_mat3_vec3(r_us, _82_o);
			return __85_o;
		}
		/// <summary>
		/// Nodes are every key of G plus every inner key, i.e. every edge end. Depth is path
		/// length, so every node must be placed. Degree is out plus in, so each edge adds 2: two
		/// edges over three nodes sum to 4. allnode is not changed between the two loops, so both
		/// tuples list nodes in the same order.
		/// </summary>
		public void analyze(HashSet<object> allnode, out object[] alldepth, out object[] alldegree)
		{
			Python32.set.clear(allnode);
			foreach (object _neighborhood_9_o in Python32.dict.values(this.G))
			{
				foreach (object _key_9_o in Python32.dict.keys(((Hashtable)(_neighborhood_9_o))))
				{
					Python32.set.add((HashSet<object>)allnode, _key_9_o);
				}
			}
			Python32.set.update((HashSet<object>)allnode, Python32.dict.keys(this.G));
			ArrayList alldepth_a = python32.list();
			foreach (object _s_9_o in allnode)
			{
				string s = (string)_s_9_o;
				treetuple Ts = this.get_tree(s);
				Python32.list.append(alldepth_a, python32.len(Ts.P[s]));
			}
			alldepth = python32.tuple(alldepth_a);
			alldepth_a.Clear();
			foreach (object _s_10_o in allnode)
			{
				string s = (string)_s_10_o;
				Python32.list.append(alldepth_a, (Python32.dict.__contains__(this.G, s) ? python32.len(this.G[s]) : 0) + (Python32.dict.__contains__(this.D, s) ? python32.len(this.D[s]) : 0));
			}
			alldegree = python32.tuple(alldepth_a);
		}
		/// <summary>
		/// Self-test that asserts framedb and posedb results and prints "Success." when all hold.
		/// </summary>
		public static void Main()
		{
			// default implementation of G and S
			HashSet<object> allnode = set();
			object[] alldepth, alldegree;
			framedb fdb = new framedb();
			fdb.G_declare("shoulder", "elbow", new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
			fdb.G_declare("elbow", "wrist", new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
			fdb.G_declare("elbow", "wrist", new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
			fdb.analyze(allnode, out alldepth, out alldegree);
			obrarel.assert(3 == python32.len(allnode));
			obrarel.assert(6 == python32.sum(alldepth));
			obrarel.assert(4 == python32.sum(alldegree));
			fdb.S_rebuild();
			fdb.analyze(allnode, out alldepth, out alldegree);
			obrarel.assert(3 == python32.len(allnode));
			obrarel.assert(5 == python32.sum(alldepth));
			obrarel.assert(4 == python32.sum(alldegree));
			fdb.G_declare("chest", "head", new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
			fdb.G_declare("chest", "shoulder", new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
			fdb.analyze(allnode, out alldepth, out alldegree);
			obrarel.assert(5 == python32.len(allnode));
			obrarel.assert(Python32.set.__contains__(allnode, "shoulder"));
			obrarel.assert(Python32.set.__contains__(allnode, "elbow"));
			obrarel.assert(Python32.set.__contains__(allnode, "wrist"));
			obrarel.assert(Python32.set.__contains__(allnode, "chest"));
			obrarel.assert(Python32.set.__contains__(allnode, "head"));
			// variants of G_get
			framedb fdb1 = new framedb();
			fdb1.G_declare("s", "r", new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
			double[] rs1 = fdb1.G_get("s", "r");
			double[] sr1 = fdb1.G_get("r", "s");
			obrarel.assert(rs1[0] == 1 && rs1[3] == 4 && rs1[6] == 7 && rs1[1] == 2 && rs1[4] == 5 && rs1[7] == 8 && rs1[2] == 3 && rs1[5] == 6 && rs1[8] == 9);
			obrarel.assert(sr1[0] == 1 && sr1[3] == 2 && sr1[6] == 3 && sr1[1] == 4 && sr1[4] == 5 && sr1[7] == 6 && sr1[2] == 7 && sr1[5] == 8 && sr1[8] == 9);
			// variants of G_set
			HashSet<object> allnode2 = python32.set(); object[] alldepth2, alldegree2;
			framedb fdb2 = new framedb();
			fdb2.G_set("A", "B", new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
			fdb2.G_set("C", "B", new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
			fdb2.analyze(allnode2, out alldepth2, out alldegree2);
			obrarel.assert(2 == python32.len(allnode2));
			obrarel.assert(3 == python32.sum(alldepth2));
			obrarel.assert(2 == python32.sum(alldegree2));
			// variants of G_get, G_set
			framedb fdb3 = new framedb();
			// The lambda captures n, so incrementing n changes what the following G_get calls
			// return, as the asserts check.
			int n = 0;
			fdb3.G_declare("s", "r", (s, r) => { return new double[] { n, 2, 3, 4, 5, 6, 7, 8, 9 }; });
			double[] rs = fdb3.G_get("s", "r");
			double[] sr = fdb3.G_get("r", "s");
			obrarel.assert(rs[0] == 0 && rs[3] == 4 && rs[6] == 7 && rs[1] == 2 && rs[4] == 5 && rs[7] == 8 && rs[2] == 3 && rs[5] == 6 && rs[8] == 9);
			obrarel.assert(sr[0] == 0 && sr[3] == 2 && sr[6] == 3 && sr[1] == 4 && sr[4] == 5 && sr[7] == 6 && sr[2] == 7 && sr[5] == 8 && sr[8] == 9);
			n += 1;
			rs = fdb3.G_get("s", "r");
			sr = fdb3.G_get("r", "s");
			obrarel.assert(rs[0] == 1 && rs[3] == 4 && rs[6] == 7 && rs[1] == 2 && rs[4] == 5 && rs[7] == 8 && rs[2] == 3 && rs[5] == 6 && rs[8] == 9);
			obrarel.assert(sr[0] == 1 && sr[3] == 2 && sr[6] == 3 && sr[1] == 4 && sr[4] == 5 && sr[7] == 6 && sr[2] == 7 && sr[5] == 8 && sr[8] == 9);
			// frame_change
			framedb fdb4 = new framedb();
			double[] mat = new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			double[] mat2 = new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			fdb4.G_set("a", "b", mat);
			fdb4.G_set("b", "c", mat2);
			double[] prod = fdb4.frame_change("a", "c");
			double[] exp = obrarel.multiply_mat3_mat3(mat, mat2);
			obrarel.assert(prod[0] == exp[0] && prod[3] == exp[3] && prod[6] == exp[6] && prod[1] == exp[1] && prod[4] == exp[4] && prod[7] == exp[7] && prod[2] == exp[2] && prod[5] == exp[5] && prod[8] == exp[8]);
			// default implementation of S
			HashSet<object> allnode3 = python32.set(); object[] alldepth3, alldegree3;
			posedb pdb = new posedb();
			pdb.fdb.G_set("shoulder", "elbow", obrarel.identity_mat3());
			pdb.fdb.G_set("elbow", "wrist", new double[] { Math.Sqrt(3) / 2, 0, 0.5, 0, 1, 0, -0.5, 0, Math.Sqrt(3) / 2 });
			pdb.G_declare("elbow", "shoulder", "shoulder", new double[] { 1, 0, 0 });
			long one = 1L;
			pdb.G_set("wrist", "elbow", "elbow", (x, s, y) => { return new double[] { one, 0, 0 }; });
			// The junk edge is removed at once; junk keeps no edges afterwards, so
			// S_delete_given_T drops it from the tree without re-queuing it, leaving three nodes.
			pdb.G_set("junk", "wrist", "wrist", new double[] { 1, 0, 0 });
			pdb.G_delete("wrist", "junk");
			pdb.analyze(allnode3, out alldepth3, out alldegree3);
			obrarel.assert(3 == python32.len(allnode3));
			// A depth sum of 6 over three nodes matches a chain with depths 1, 2 and 3.
			obrarel.assert(6 == python32.sum(alldepth3));
			obrarel.assert(4 == python32.sum(alldegree3));
			string _s1;
			double[] _trio;
			pdb.G_get("shoulder", "elbow", out _s1, out _trio);
			obrarel.assert(_s1 == "shoulder" && _trio[0] == 1 && _trio[1] == 0 && _trio[2] == 0);
			pdb.G_get("wrist", "elbow", out _s1, out _trio);
			obrarel.assert(_s1 == "elbow" && _trio[0] == -1 && _trio[1] == 0 && _trio[2] == 0);
			// The callback reads one at call time, so the next G_get sees [2,0,0].
			one += 1;
			string _2_ignore_z;
			double[] elbow_wrist;
			pdb.G_get("elbow", "wrist", out _2_ignore_z, out elbow_wrist);
			obrarel.assert(_2_ignore_z == "elbow" && elbow_wrist[0] == 2 && elbow_wrist[1] == 0 && elbow_wrist[2] == 0);
			pdb.S_rebuild();
			pdb.analyze(allnode3, out alldepth3, out alldegree3);
			obrarel.assert(3 == python32.len(allnode3));
			// After the rebuild elbow, with degree 2, is picked as head, and shoulder and wrist
			// hang under it: depths 2 + 1 + 2 = 5.
			obrarel.assert(5 == python32.sum(alldepth3));
			obrarel.assert(4 == python32.sum(alldegree3));
			string left = "shoulder";
			string right = "shoulder";
			string torso = "wrist";
			string head = "wrist";
			double[] n_to_lt = pdb.pose_change(left, right, torso, head);
			double[] p_in_lt = new double[] { 1, 0, 0 };
			double[] p_in_to = obrarel.transform_mat4_vec3(n_to_lt, p_in_lt);
			obrarel.assert(p_in_to[0] == 3.8660254037844384 && p_in_to[1] == 0 && p_in_to[2] == 0.5);
			python32.print("Success.");
		}
	}
}
