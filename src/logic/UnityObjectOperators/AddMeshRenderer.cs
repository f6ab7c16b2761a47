namespace Precise.UnityObjectOperators
{
    /// <summary>
    /// A definition of a mesh rendering type.
    /// </summary>
    public class AddMeshRenderer : OnceOperator
    {
        /// <summary>
        /// Constructor for an AddMeshRenderer, a UnityObjectOperator to declare mesh rendering information.
        /// </summary>
        /// <param name="unityObject">The UnityObject to operate on.</param>
        /// <returns>Returns the constructor for AddMeshRenderer.</returns>
        public AddMeshRenderer(UnityObject unityObject)
            : base(unityObject)
        {
        }
        /// <summary>
        /// Parse an XML Element for UnityObject mesh renderer decorator.
        /// </summary>
        /// <remarks>
        /// 
        /// .. code-block:: xml
        /// 
        ///    &lt;loadPostProcess&gt;
        ///      &lt;addMeshRenderer /&gt;
        ///    &lt;/loadPostProcess&gt;
        /// 
        /// </remarks>
        /// <param name="rootElem">The XML to parse.</param>
        /// <param name="unityObject">The Unity Object to associate after parsing.</param>
        /// <returns>Returns a constructed AddMeshRenderer UnityObjectOperator.</returns>
        public static AddMeshRenderer ParseConstruct(Common.Xml.XmlElement rootElem, UnityObject unityObject)
        {
            // A null element yields no operator.
            if (rootElem != null)
            {
                AddMeshRenderer addMeshRenderer = new AddMeshRenderer(unityObject);
                addMeshRenderer.ParseUpdate(rootElem);
                return addMeshRenderer;
            }
            return null;
        }
        /// <summary>
        /// Apply the UnityObjectOperator : AddMeshRenderer to the unityObject.
        /// </summary>
        public override void Apply()
        {
            // The renderer has to exist before the next line, because the renderer shortcut is
            // null on an object without one. Each call adds another MeshRenderer, so this is meant
            // to run once; LoadPostProcess removes the operator after applying it.
            unityObject.gameObject.AddComponent<UnityEngine.MeshRenderer>();
            // Reading material gives this renderer its own material instance, so the white colour
            // is not shared with other objects that use the same source material.
            unityObject.gameObject.renderer.material.color = UnityEngine.Color.white;
        }
    }
}
