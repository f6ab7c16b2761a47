/*
 * Draws a MeshBetweenObjects that links its parent SystemObject to a target found by id, textured
 * from a resource and set up with size, scale and animation speed. The static Parse reads these
 * settings from XML and returns null when the parent or the target cannot be found; Dispose
 * disposes the mesh on the disposing path.
 */
using UnityEngine;

using Common.Xml;

using EcmaScript;

namespace Explorer.Objects
{
	public class ConnectingMesh : Component
	{
		private MeshBetweenObjects mesh = null;
		
		public ConnectingMesh(SystemObject parent, string id, SystemObject target, bool setSizeInScreenSpace, float size, Vector2 scale, float animationSpeed) : base(parent, id)
		{
			mesh = new MeshBetweenObjects(setSizeInScreenSpace, size, Resources.Load("Common/Textures/grace_wave") as Texture2D, scale, animationSpeed);
			mesh.systemObjectA = parent;
			mesh.systemObjectB = target;
		}
		
		public override string TypeName() { return "ConnectingMesh"; }
		
		public static ConnectingMesh Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			// mandatory attributes
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			string target = XmlParser.ParseStringAttribute("target", rootElem, string.Empty);

			// optional
			bool setSizeInScreenSpace = XmlParser.ParseBoolAttribute("setSizeInScreenSpace", rootElem, false);
			// Defaults: size 1, scale (1,1), animation speed 0, and size not set in screen space.
			float size = XmlParser.ParseFloatAttribute("size", rootElem, 1.0f);
			Vector2 scale = XmlParser.ParseVector2Attribute("scale", rootElem, Vector2.one);
			float animationSpeed = XmlParser.ParseFloatAttribute("animationSpeed", rootElem, 0.0f);
			
			// The target is resolved once, at parse time; if no object matches, no component is
			// created.
			SystemObject targetObject = Application.Get().GetObjectById(target);
			if (parentSystemObject != null && targetObject != null)
			{
				ConnectingMesh mesh = new ConnectingMesh(parentSystemObject, id, targetObject, setSizeInScreenSpace, size, scale, animationSpeed);
				mesh.Parse(rootElem);
				return mesh;
			}
			return null;
		}

		public override void Parse(XmlElement rootElem)
		{
			if(rootElem != null)
			{
				base.Parse(rootElem);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// The mesh is only disposed on the disposing path; the base call then
					// unregisters the component from its parent.
					mesh.Dispose();
				}
			}

			base.Dispose(disposing);

		}
	} // end ConnectingMesh class
} // end Explorer.Objects namespace
