/*
 * Wraps a SystemObject built from an XML element. With replace set and an object of the same id
 * already in the application library, Parse disposes that object, builds a new one, hands it the
 * old parent and optionally the old children, and puts it in the library under the id. An explicit
 * parent attribute is applied last. Dispose disposes the wrapped object unless the replace path
 * cleared _doDestroy.
 */
using Common.Xml;
using Explorer.Objects;

using UnityEngine;

namespace Explorer.Document.Content
{
	/// <summary>
	/// Object that contains a <see cref="SystemObject"/>
	/// </summary>
	public class DocumentObject : Content
	{	
		SystemObject _systemObject;

		/// <summary>
		/// Decides whether Dispose also disposes the system object; true unless a replacing element
		/// sets destroy to false.
		/// </summary>
		bool _doDestroy = true;
		
		public DocumentObject(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
		
		[EcmaScript.ExposedMember]
		public SystemObject systemObject
		{
			get { return _systemObject; }
		}

		[EcmaScript.ExposedMember]
		public bool doDestroy
		{
			get { return _doDestroy; }
		}
		
		public static DocumentObject Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			if (id != string.Empty)
			{
				DocumentObject documentObject = new DocumentObject(id, document);
				documentObject.Parse(rootElem);
				return documentObject;
			}
			return null;
		}
		
		public void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// Null default, so a missing attribute skips the reparenting step at the end.
				string parentId = XmlParser.ParseStringAttribute("parent", rootElem, null);

				Debug.Log("PARENT "+ parentId);

				bool shouldReplace = XmlParser.ParseBoolAttribute("replace", rootElem, false);
				bool keepChildren = XmlParser.ParseBoolAttribute("keepChildren", rootElem, true);
				bool shouldDestroy = XmlParser.ParseBoolAttribute("destroy", rootElem, true);

				if (shouldReplace && Application.Get().systemObjectLibrary.ContainsKey(id))
				{
					SystemObject replaceSystemObject = (SystemObject)Application.Get().systemObjectLibrary[id];
					// Save the parent
					SystemObject parent = replaceSystemObject.parent;
					// Save the children if the keepChildren flag is true
					SystemObject[] children = keepChildren ? replaceSystemObject.ClearChildren() : null;
					// dispose the current system
					replaceSystemObject.Dispose();

					// Built from the same element after the old object is gone; the saved
					// children, parent and library entry are then moved onto it.
					_systemObject = SystemObject.Parse(rootElem, false);

					if (keepChildren)
					{
						_systemObject.SetChildren(children);
					}
					
					_systemObject.parent = parent;
		
					Application.Get().SetObjectById(id, _systemObject);

					// The destroy attribute is read on every parse but only takes effect on this
					// replace path.
					if(!shouldDestroy)
						_doDestroy = false;
				}
				else
				{
					_systemObject = SystemObject.Parse(rootElem, false);
				}

				// Runs after the replace path, so an explicit parent overrides the parent taken
				// over from the replaced object.
				if (parentId != null && Application.Get().systemObjectLibrary.ContainsKey(parentId))
				{
					_systemObject.parent = (SystemObject)Application.Get().systemObjectLibrary[parentId];
				}
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				if (_systemObject != null && _doDestroy)
				{
					_systemObject.Dispose();
				}

				// The reference is cleared even when the object is kept alive.
				_systemObject = null;
			}
			
			base.Dispose(disposing);
		}

	}
}
