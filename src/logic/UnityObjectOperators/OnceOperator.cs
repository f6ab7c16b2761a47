/*
 * Base of operators applied once to a UnityObject after it loads. ParseConstruct maps an XML tag
 * to the matching subclass's own parser.
 */
namespace Precise.UnityObjectOperators
{
	// An operator applied once to its UnityObject after it loads (the UnityObject's loadPostProcess)
	public abstract class OnceOperator
	{
		public UnityObject unityObject;

		public OnceOperator(UnityObject unityObject)
		{
			this.unityObject = unityObject;
		}

		public static OnceOperator ParseConstruct(Common.Xml.XmlElement rootElem, UnityObject unityObject)
		{
			// Four tags are known; any other tag gives null rather than an exception.
			switch (rootElem.tag)
			{
				case "addMeshRenderer":
					return AddMeshRenderer.ParseConstruct(rootElem, unityObject);
				case "addUnitCube":
					return AddUnitCube.ParseConstruct(rootElem, unityObject);
				case "decodePhysicalMarker":
					return DecodePhysicalMarker.ParseConstruct(rootElem, unityObject);
				case "invertMeshNormals":
					return InvertMeshNormals.ParseConstruct(rootElem, unityObject);
			}
			return null;
		}

		/// <summary>
		/// Ignores the element unless a subclass overrides it.
		/// </summary>
		public virtual void ParseUpdate(Common.Xml.XmlElement rootElem)
		{
		}

		public abstract void Apply();
	}
}
