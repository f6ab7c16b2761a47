/*
 * Flips every normal of every mesh under the object, including child meshes, by negating it. The
 * triangle winding is left unchanged.
 */
using UnityEngine;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Precise.UnityObjectOperators
{
public class InvertMeshNormals : OnceOperator
{
	public InvertMeshNormals(UnityObject unityObject)
		: base (unityObject) {}
	
	
	public static InvertMeshNormals ParseConstruct(XmlElement rootElem, UnityObject unityObject)
	{
		if(rootElem != null)
		{
			InvertMeshNormals aerr = new InvertMeshNormals(unityObject);
			aerr.ParseUpdate(rootElem);
			return aerr;
		}
		return null;
	}
	

	public override void Apply()
	{
		MeshFilter[] mfarr = unityObject.gameObject.GetComponentsInChildren<MeshFilter>();
		for (int meshIndex=0; meshIndex<mfarr.Length; meshIndex++) {
			MeshFilter mf = mfarr[meshIndex];
			// Reading mesh.normals yields a copy of the array, so the negated array has to be
			// assigned back to take effect.
			Vector3[] newNormals = mf.mesh.normals;
			for (int i=0;i<newNormals.Length;i++) {
				newNormals[i] = -newNormals[i];
			}
			mf.mesh.normals = newNormals;
		}
	}
}

} //namespace Precise.UnityObjectOperators
