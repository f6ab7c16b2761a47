/*
 * Adds a MeshFilter to the object's game object and fills its mesh with an axis-aligned cube of
 * side 1 centred on the local origin. Each of the six faces gets its own four vertices, so every
 * vertex can carry its face's flat normal and a full 0..1 UV square.
 */
using UnityEngine;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Precise.UnityObjectOperators
{
public class AddUnitCube : OnceOperator
{
	public AddUnitCube(UnityObject unityObject) : base(unityObject) {}

	public static AddUnitCube ParseConstruct(XmlElement rootElem, UnityObject unityObject)
	{
		if(rootElem != null)
		{
			AddUnitCube aerr = new AddUnitCube(unityObject);
			aerr.ParseUpdate(rootElem);
			return aerr;
		}
		return null;
	}

	public override void Apply()
	{
	// Corners are built by summing one ±d offset per axis and are halved below, so d = 1 gives a
	// half-extent of 0.5.
	const float d = 1.0f;
	Vector3 p0 = new Vector3( d, 0, 0);
	Vector3 p1 = new Vector3(-d, 0, 0);
	Vector3 p2 = new Vector3( 0, d, 0);
	Vector3 p3 = new Vector3( 0, -d, 0);
	Vector3 p4 = new Vector3( 0, 0, d);
	Vector3 p5 = new Vector3( 0, 0,-d);
	
	// A new MeshFilter is added on every call, so calling Apply again adds another component.
	MeshFilter mf = (MeshFilter)unityObject.gameObject.AddComponent(typeof(MeshFilter));
	Mesh mesh = mf.mesh;
	
	mesh.Clear();
	
	// Four corners per face, with faces in the order -X, -Y, +X, +Y, +Z, -Z, matching the normals
	// array entry for entry.
	Vector3[] vertices = new Vector3[] { 
		p1+p4+p2, p1+p4+p3, p1+p5+p2, p1+p5+p3,
		p3+p4+p1, p3+p4+p0, p3+p5+p1, p3+p5+p0,
		p0+p4+p3, p0+p4+p2, p0+p5+p3, p0+p5+p2,
		p2+p4+p0, p2+p4+p1, p2+p5+p0, p2+p5+p1,
		p4+p0+p2, p4+p0+p3, p4+p1+p2, p4+p1+p3,
        p5+p1+p2, p5+p1+p3, p5+p0+p2, p5+p0+p3
	};
// Halves every corner, e.g. p1+p4+p2 = (-1,1,1) becomes (-0.5,0.5,0.5).
for(int i=0; i<24;i++){
vertices[i] *= 0.5f;
}
	Vector3[] normals = new Vector3[] { 
		p1,p1,p1,p1,
		p3,p3,p3,p3,
		p0,p0,p0,p0,
		p2,p2,p2,p2,
		p4,p4,p4,p4,
        p5,p5,p5,p5
	};
	
	// Within each face, corner 0 maps to UV (0,1), 1 to (1,1), 2 to (0,0) and 3 to (1,0).
	Vector2[] uv = new Vector2[24];
	for(int i=0; i<6; i++){
		uv[i*4+0]= new Vector2(0,1);
		uv[i*4+1]= new Vector2(1,1);
		uv[i*4+2]= new Vector2(0,0);
		uv[i*4+3]= new Vector2(1,0);
	}
	
	// Each face is split into triangles (0,1,3) and (0,3,2) of its four corners, so 6 faces × 6
	// indices = 36 entries.
	int[] triangles = new int[36];
	for(int i=0; i<6; i++){
		triangles[i*6+0]= (i*4+0);
		triangles[i*6+1]= (i*4+1);
		triangles[i*6+2]= (i*4+3);

		triangles[i*6+3]= (i*4+0);
		triangles[i*6+4]= (i*4+3);
		triangles[i*6+5]= (i*4+2);
		}
	
	// Vertices are assigned before triangles so the indices refer to vertices the mesh already
	// holds.
	mesh.vertices = vertices;
	mesh.normals = normals;
	mesh.uv = uv;
	mesh.triangles = triangles;
	
	mesh.Optimize();
	mesh.RecalculateBounds();
	}
	
	
}

} //namespace Precise.UnityObjectOperators
