/*
 * Reads a four-vertex child mesh named "physicalmarker" and derives an origin, three axes, a
 * prescale and a power-of-ten postscale from its six edge lengths. It then re-expresses the
 * vertices and normals of every other child mesh in that frame. Apply runs Decode before Process
 * because Process reads the fields that Decode sets. If no marker child exists, the default field
 * values are used: prescale 1, zero origin, unit axes and postscale 1. With those defaults,
 * Process leaves vertex positions unchanged.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Precise.UnityObjectOperators
{

public class DecodePhysicalMarker : OnceOperator
{
	public float         prescale = 1;
	public Vector3       origin   = new Vector3(0.0f,0.0f,0.0f);
	public Vector3       ihat     = new Vector3(1.0f,0.0f,0.0f);
	public Vector3       jhat     = new Vector3(0.0f,1.0f,0.0f);
	public Vector3       khat     = new Vector3(0.0f,0.0f,1.0f);
	public float         postscale = 1;
	/// <summary>
	/// Pairs two marker vertices with their distance. CompareTo orders edges by length so that
	/// Array.Sort can rank them.
	/// </summary>
	private struct PhysicalMarkerEdge : IComparable
	{
		public float length;
		public Vector3 a, b;
		public PhysicalMarkerEdge(Vector3 a, Vector3 b)
		{
			this.length = (b-a).magnitude;
			this.a = a;
			this.b = b;
		}
		public int CompareTo(System.Object obj) {
			if (obj is PhysicalMarkerEdge) {
				return this.length.CompareTo(((PhysicalMarkerEdge)obj).length);
			} else {
				throw new System.ArgumentException("Other object is not a PhysicalMarkerEdge");
			}
		}
		public override string ToString()
		{
			return this.length.ToString()+", "+this.a.ToString()+", "+this.b.ToString();
		}
	}
	
	
	public DecodePhysicalMarker(UnityObject unityObject)
		: base (unityObject) {}
	
	
	public static DecodePhysicalMarker ParseConstruct(XmlElement rootElem, UnityObject unityObject)
	{
		if(rootElem != null)
		{
			DecodePhysicalMarker aerr = new DecodePhysicalMarker(unityObject);
			return aerr;
		}
		return null;
	}
	

	public override void Apply()
	{
		MeshFilter[] mfarr = unityObject.gameObject.GetComponentsInChildren<MeshFilter>();
		
		// Search for the physical marker child object
		for (int meshIndex=0; meshIndex<mfarr.Length; meshIndex++) {
			MeshFilter mf = mfarr[meshIndex];
			if (mf.gameObject.name != "physicalmarker") continue;
			Decode(mf.mesh);
			break;
		}
		
		// Modify the mesh of all other children
		for (int meshIndex=0; meshIndex<mfarr.Length; meshIndex++) {
			MeshFilter mf = mfarr[meshIndex];
			if (mf.gameObject.name == "physicalmarker") continue;
			Process(mf.mesh);
		}
	}
	
	private void Decode(Mesh mesh)
	{
		Vector3[] vertices = mesh.vertices;
		// Only the first four vertices are used, giving all six edges between them.
		PhysicalMarkerEdge[] edges = {new PhysicalMarkerEdge(vertices[0],vertices[1]),
			new PhysicalMarkerEdge(vertices[0],vertices[2]),
			new PhysicalMarkerEdge(vertices[0],vertices[3]),
			new PhysicalMarkerEdge(vertices[1],vertices[2]),
			new PhysicalMarkerEdge(vertices[1],vertices[3]),
			new PhysicalMarkerEdge(vertices[2],vertices[3])};
		// After the sort and reverse, edges run from longest to shortest. X0 is the third longest,
		// Xm the fifth and X5 the shortest.
		Array.Sort<PhysicalMarkerEdge>(edges);
		Array.Reverse(edges);
		
		PhysicalMarkerEdge X0 = edges[2];
		PhysicalMarkerEdge Xm = edges[4];
		PhysicalMarkerEdge X5 = edges[5];
		HashSet<Vector3> vertexSet = new HashSet<Vector3>();
		vertexSet.Add(X0.a);
		vertexSet.Add(X0.b);
		// Intersecting the endpoints of the three chosen edges leaves the vertex they share, which
		// becomes v0.
		vertexSet.IntersectWith(new Vector3[2] {Xm.a, Xm.b});
		vertexSet.IntersectWith(new Vector3[2] {X5.a, X5.b});
		Vector3 v0 = GetFirstItemInSet(vertexSet);
		
		// Each axis end is the endpoint of its edge other than v0.
		vertexSet.Clear();
		vertexSet.Add(X0.a);
		vertexSet.Add(X0.b);
		vertexSet.Remove(v0);
		Vector3 vc = GetFirstItemInSet(vertexSet);
		
		vertexSet.Clear();
		vertexSet.Add(Xm.a);
		vertexSet.Add(Xm.b);
		vertexSet.Remove(v0);
		Vector3 vm = GetFirstItemInSet(vertexSet);
		
		vertexSet.Clear();
		vertexSet.Add(X5.a);
		vertexSet.Add(X5.b);
		vertexSet.Remove(v0);
		Vector3 v5 = GetFirstItemInSet(vertexSet);

		Vector3 Rc = (vc-v0);
		Vector3 Rm = (vm-v0);
		Vector3 R5 = (v5-v0);
		
		// Scaling by 1/|Rc| maps the X0 edge to unit length. The origin is scaled the same way so
		// that Process can subtract it after prescaling.
		float newprescale = 1/Rc.magnitude;
		// The exponent encodes the ratio of the shortest edge to X0. A ratio of 0.25 gives
		// (1-0.5)*64+0.5 = 32.5, truncated to 32, so exp is 0 and postscale is 1. A ratio of
		// 0.25+1/256 gives 33.5, so exp is 1. Each 1/256 step in the ratio therefore changes the
		// power of ten by one.
		int exp = (int)((4*X5.length/X0.length-0.5)*64+0.5)-32;
		
		Vector3 newihat = Rc.normalized;
		Vector3 newjhat = Rm.normalized;
		Vector3 newkhat = R5.normalized;
		Vector3 neworigin = v0*newprescale;
		float newpostscale = Mathf.Pow(10,exp);
		
		prescale = newprescale;
		ihat = newihat;
		jhat = newjhat;
		khat = newkhat;
		origin = neworigin;
		postscale = newpostscale;
	}

	private Vector3 GetFirstItemInSet(HashSet<Vector3> set)
	{
		// Returns the element reached by a single MoveNext, which is meant for sets holding one
		// vertex.
		HashSet<Vector3>.Enumerator enu = set.GetEnumerator();
		enu.MoveNext();
		return enu.Current;
	}
	
	private void PrintSet(HashSet<Vector3> set)
	{
		Explorer.Console.Get().Write('-', false);
		foreach (Vector3 item in set)
			Explorer.Console.Get().Write(item, false);
	}
	
	private void Process(Mesh mesh)
	{
		Vector3[] vertices = mesh.vertices;
		
		for (int i=0;i<vertices.Length;i++) {
			// Each coordinate is the dot product of the prescaled, origin-shifted vertex with an
			// axis, multiplied by postscale.
			Vector3 offset = vertices[i]*prescale - origin;
			float x = Vector3.Dot(offset, ihat) * postscale;
			float y = Vector3.Dot(offset, jhat) * postscale;
			float z = Vector3.Dot(offset, khat) * postscale;
			vertices[i] = new Vector3(x,y,z);
		}
		mesh.vertices = vertices;
		
		Vector3[] normals = mesh.normals;
		for (int i=0;i<normals.Length;i++) {
			Vector3 normal = normals[i];
			// Normals are projected onto the same axes and renormalised, so prescale and postscale
			// have no effect on them.
			normals[i] = new Vector3(Vector3.Dot(normal, ihat), Vector3.Dot(normal, jhat), Vector3.Dot(normal, khat)).normalized;
		}
		mesh.normals = normals;
		// Bounds are recalculated because the vertex positions have moved.
		mesh.RecalculateBounds();
	}
}

} //namespace Precise.UnityObjectOperators
