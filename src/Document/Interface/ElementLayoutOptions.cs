/*
 * Turns an XML element's size attributes into the GUILayoutOption array that is passed to Unity's
 * GUILayout calls. Parse checks a fixed set of attribute names, builds one option for each
 * attribute that is present, and replaces the stored array. The array is empty until Parse runs
 * and null after disposal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Xml;

namespace Explorer.Document.Interface
{
	public class ElementLayoutOptions : IDisposable
	{
		protected bool disposed = false;
		private GUILayoutOption[] _layoutOptions;

		public GUILayoutOption[] layoutOptions { get { return _layoutOptions; } }

		public ElementLayoutOptions (Element parentElement)
		{
			_layoutOptions = new GUILayoutOption[0];
		}

		public void Parse (XmlElement rootElem)
		{
			// Options are appended in the fixed order below, so an element with only height and
			// maxWidth yields a two-item array: Height first, then MaxWidth.
			List<GUILayoutOption> layoutOptionsList = new List<GUILayoutOption> ();
			ParseFloatLayoutOption (ref layoutOptionsList, "width", rootElem, GUILayout.Width);
			ParseFloatLayoutOption (ref layoutOptionsList, "height", rootElem, GUILayout.Height);
			ParseFloatLayoutOption (ref layoutOptionsList, "minWidth", rootElem, GUILayout.MinWidth);
			ParseFloatLayoutOption (ref layoutOptionsList, "minHeight", rootElem, GUILayout.MinHeight);
			ParseFloatLayoutOption (ref layoutOptionsList, "maxWidth", rootElem, GUILayout.MaxWidth);
			ParseFloatLayoutOption (ref layoutOptionsList, "maxHeight", rootElem, GUILayout.MaxHeight);
			ParseBoolLayoutOption (ref layoutOptionsList, "expandWidth", rootElem, GUILayout.ExpandWidth);
			ParseBoolLayoutOption (ref layoutOptionsList, "expandHeight", rootElem, GUILayout.ExpandHeight);
			_layoutOptions = layoutOptionsList.ToArray ();
			layoutOptionsList.Clear ();
			layoutOptionsList = null;
		}

		private delegate GUILayoutOption FloatLayoutOptionMaker (float value);

		private delegate GUILayoutOption BoolLayoutOptionMaker (bool value);

		/// <summary>
		/// Adds an option only when the attribute exists and returns its index in the list. It
		/// returns -1 when the attribute is absent and nothing was added.
		/// </summary>
		private static int ParseFloatLayoutOption (ref List<GUILayoutOption> layoutOptionsList, string name, XmlElement rootElem, FloatLayoutOptionMaker layoutOptionMaker)
		{
			int option = -1;
			if (rootElem.HasAttr (name)) {
				float width = XmlParser.ParseFloatAttribute (name, rootElem, 0f);
				layoutOptionsList.Add (layoutOptionMaker (width));
				option = layoutOptionsList.Count - 1;
			}
			return option;

		}

		/// <summary>
		/// Works like the float variant, but reads the attribute as a boolean for the expand
		/// options.
		/// </summary>
		private static int ParseBoolLayoutOption (ref List<GUILayoutOption> layoutOptionsList, string name, XmlElement rootElem, BoolLayoutOptionMaker layoutOptionMaker)
		{
			int option = -1;
			if (rootElem.HasAttr (name)) {
				bool width = XmlParser.ParseBoolAttribute (name, rootElem, false);
				layoutOptionsList.Add (layoutOptionMaker (width));
				option = layoutOptionsList.Count - 1;
			}
			return option;

		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected void Dispose(bool disposing)
		{
			// The disposed flag makes repeat Dispose calls do nothing.
			if (!disposed) {
				_layoutOptions = null;
				if (disposing) {
				}
				disposed = true;
			}
		}
	}
}
