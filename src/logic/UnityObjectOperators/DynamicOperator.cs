/*
 * Base of operators that are applied to a UnityObject again each time it is placed. ParseConstruct
 * maps an XML tag to the matching subclass's own parser.
 */
namespace Precise.UnityObjectOperators
{
	// An operator applied to its UnityObject each time it is placed (the UnityObject's transformPreProcess and transformPostProcess)
	public abstract class DynamicOperator
	{
		public UnityObject unityObject;

		public DynamicOperator(UnityObject unityObject)
		{
			this.unityObject = unityObject;
		}

		public static DynamicOperator ParseConstruct(Common.Xml.XmlElement rootElem, UnityObject unityObject)
		{
			// Three tags are known; any other tag gives null rather than an exception.
			switch (rootElem.tag)
			{
				case "bifurcatedFramePoseDefinition":
					return BifurcatedFramePoseDefinition.ParseConstruct(rootElem, unityObject);
				case "cameraDistanceDependentVisibility":
					return CameraDistanceDependentVisibility.ParseConstruct(rootElem, unityObject);
				case "mslBackShellBehavior":
					return MslBackShellBehavior.ParseConstruct(rootElem, unityObject);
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
