using System;
using System.Collections.Generic;

namespace Common.Xml
{
	// One element of a parsed XML text: its tag, attributes, text content and child elements.
	// XmlParser.Parse returns a nameless root element whose children are the text's top-level elements.
	public class XmlElement
	{
		public string tag = string.Empty;
		public string content = string.Empty;
		public string url = string.Empty;
		public int line = 0;
		public Dictionary<string, string> attributes = new Dictionary<string, string>();
		public List<XmlElement> children = new List<XmlElement>();

		public XmlElement(string tag, string url)
		{
			this.tag = tag;
			this.url = url;
		}

		// The child elements of the given tag, or null when there are none.
		public List<XmlElement> this[string childTag]
		{
			get
			{
				List<XmlElement> found = null;
				foreach (XmlElement child in children)
				{
					if (child.tag == childTag)
					{
						if (found == null)
						{
							found = new List<XmlElement>();
						}
						found.Add(child);
					}
				}
				return found;
			}
		}

		public bool HasElem(string childTag)
		{
			return GetFirstElem(childTag) != null;
		}

		public XmlElement GetFirstElem(string childTag)
		{
			foreach (XmlElement child in children)
			{
				if (child.tag == childTag)
				{
					return child;
				}
			}
			return null;
		}

		public string GetFirstElemContentSafe(string childTag)
		{
			XmlElement child = GetFirstElem(childTag);
			return child != null ? child.content : string.Empty;
		}

		public bool HasAttr(string name)
		{
			return attributes.ContainsKey(name);
		}

		public string GetAttr(string name)
		{
			string value;
			return attributes.TryGetValue(name, out value) ? value : string.Empty;
		}

		public override string ToString()
		{
			return "<" + tag + "> (" + url + ":" + line + ")";
		}
	}
}
