using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Common.Xml
{
	// Reads an XML text into XmlElements, and the typed attribute values of an element.
	// Vectors, rects, colours and quaternions are written as comma-separated numbers ("x, y, z"),
	// as PositionKey and OrientationKey write them. A missing or malformed value gives the default.
	public static class XmlParser
	{
		// Returns a nameless root element whose children are the text's top-level elements;
		// throws an XmlException (with line and position) when the text is not well formed.
		public static XmlElement Parse(string text, string url, bool preserveWhitespace = false)
		{
			XmlElement root = new XmlElement(string.Empty, url);
			System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
			settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
			settings.XmlResolver = null;
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new StringReader(text), settings))
			{
				System.Xml.IXmlLineInfo lineInfo = (System.Xml.IXmlLineInfo)reader;
				System.Collections.Generic.List<XmlElement> open = new System.Collections.Generic.List<XmlElement>();
				System.Collections.Generic.List<StringBuilder> contents = new System.Collections.Generic.List<StringBuilder>();
				open.Add(root);
				contents.Add(new StringBuilder());
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							XmlElement elem = new XmlElement(reader.Name, url);
							elem.line = lineInfo.LineNumber;
							bool isEmpty = reader.IsEmptyElement;
							if (reader.MoveToFirstAttribute())
							{
								do
								{
									elem.attributes[reader.Name] = reader.Value;
								}
								while (reader.MoveToNextAttribute());
								reader.MoveToElement();
							}
							open[open.Count - 1].children.Add(elem);
							if (!isEmpty)
							{
								open.Add(elem);
								contents.Add(new StringBuilder());
							}
							break;
						case System.Xml.XmlNodeType.Text:
						case System.Xml.XmlNodeType.CDATA:
						case System.Xml.XmlNodeType.SignificantWhitespace:
						case System.Xml.XmlNodeType.Whitespace:
							contents[contents.Count - 1].Append(reader.Value);
							break;
						case System.Xml.XmlNodeType.EndElement:
							string content = contents[contents.Count - 1].ToString();
							open[open.Count - 1].content = preserveWhitespace ? content : content.Trim();
							open.RemoveAt(open.Count - 1);
							contents.RemoveAt(contents.Count - 1);
							break;
					}
				}
			}
			return root;
		}

		static string GetValue(string name, XmlElement elem)
		{
			string value;
			if (elem != null && elem.attributes.TryGetValue(name, out value))
			{
				return value;
			}
			return null;
		}

		static double[] GetNumbers(string name, XmlElement elem, int minCount)
		{
			string value = GetValue(name, elem);
			if (value == null)
			{
				return null;
			}
			string[] parts = value.Split(new char[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < minCount)
			{
				return null;
			}
			double[] numbers = new double[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
				{
					return null;
				}
			}
			return numbers;
		}

		public static string ParseStringAttribute(string name, XmlElement elem, string defaultValue = "")
		{
			string value = GetValue(name, elem);
			return value != null ? value : defaultValue;
		}

		// An attribute written URL-encoded (%20 and the like), decoded, with $SERVERURL and the located prefixes resolved.
		public static string ParseUrlAttribute(string name, XmlElement elem, string defaultValue)
		{
			string value = GetValue(name, elem);
			return value != null ? Explorer.Application.Get().ProcessUrl(Uri.UnescapeDataString(value)) : defaultValue;
		}

		public static bool ParseBoolAttribute(string name, XmlElement elem, bool defaultValue)
		{
			bool result;
			string value = GetValue(name, elem);
			return value != null && BoolUtil.TryParse(value, out result) ? result : defaultValue;
		}

		public static int ParseIntAttribute(string name, XmlElement elem, int defaultValue)
		{
			int result;
			string value = GetValue(name, elem);
			return value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static float ParseFloatAttribute(string name, XmlElement elem, float defaultValue)
		{
			float result;
			string value = GetValue(name, elem);
			return value != null && float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static double ParseDoubleAttribute(string name, XmlElement elem, double defaultValue)
		{
			double result;
			string value = GetValue(name, elem);
			return value != null && double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static Vector2 ParseVector2Attribute(string name, XmlElement elem, Vector2 defaultValue)
		{
			double[] n = GetNumbers(name, elem, 2);
			return n != null ? new Vector2((float)n[0], (float)n[1]) : defaultValue;
		}

		public static Vector3 ParseVector3Attribute(string name, XmlElement elem, Vector3 defaultValue)
		{
			double[] n = GetNumbers(name, elem, 3);
			return n != null ? new Vector3((float)n[0], (float)n[1], (float)n[2]) : defaultValue;
		}

		public static Vector3d ParseVector3dAttribute(string name, XmlElement elem, Vector3d defaultValue)
		{
			double[] n = GetNumbers(name, elem, 3);
			return n != null ? new Vector3d(n[0], n[1], n[2]) : defaultValue;
		}

		// "x, y, width, height"
		public static Rect ParseRectAttribute(string name, XmlElement elem, Rect defaultValue)
		{
			double[] n = GetNumbers(name, elem, 4);
			return n != null ? new Rect((float)n[0], (float)n[1], (float)n[2], (float)n[3]) : defaultValue;
		}

		// "r, g, b" or "r, g, b, a", each from 0 to 1
		public static Color ParseColorAttribute(string name, XmlElement elem, Color defaultValue)
		{
			double[] n = GetNumbers(name, elem, 3);
			if (n == null)
			{
				return defaultValue;
			}
			return new Color((float)n[0], (float)n[1], (float)n[2], n.Length > 3 ? (float)n[3] : 1f);
		}

		// "x, y, z, w", as OrientationKey writes it
		public static Quaternion ParseQuaternionAttribute(string name, XmlElement elem, Quaternion defaultValue)
		{
			double[] n = GetNumbers(name, elem, 4);
			return n != null ? new Quaternion((float)n[0], (float)n[1], (float)n[2], (float)n[3]) : defaultValue;
		}

		// "w, x, y, z", the order of RotationQuaternion's constructor
		public static Ranger.RotationQuaternion ParseRangerQuaternionAttribute(string name, XmlElement elem, Ranger.RotationQuaternion defaultValue)
		{
			double[] n = GetNumbers(name, elem, 4);
			return n != null ? new Ranger.RotationQuaternion(n[0], n[1], n[2], n[3]) : defaultValue;
		}

		// "x, y, z" in degrees, as Quaternion.Euler takes them
		public static Quaternion ParseEulerAnglesAttribute(string name, XmlElement elem, Quaternion defaultValue)
		{
			double[] n = GetNumbers(name, elem, 3);
			return n != null ? Quaternion.Euler((float)n[0], (float)n[1], (float)n[2]) : defaultValue;
		}

		// A UTC time stamp as TimeUtil reads it, returned as seconds since J2000.
		public static double ParseUtcAttribute(string name, XmlElement elem, double defaultValue)
		{
			string value = GetValue(name, elem);
			if (value == null)
			{
				return defaultValue;
			}
			try
			{
				return Common.Time.TimeUtil.UtcToJ2000(value.Trim());
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		// The content of the first child element of the given tag.
		public static string ParseStringElement(string name, XmlElement elem, string defaultValue)
		{
			XmlElement child = elem != null ? elem.GetFirstElem(name) : null;
			return child != null ? child.content : defaultValue;
		}

		// An element with the attributes left, right, top and bottom.
		public static RectOffset ParseRectOffsetElement(XmlElement elem)
		{
			RectOffset offset = new RectOffset();
			offset.left = ParseIntAttribute("left", elem, 0);
			offset.right = ParseIntAttribute("right", elem, 0);
			offset.top = ParseIntAttribute("top", elem, 0);
			offset.bottom = ParseIntAttribute("bottom", elem, 0);
			return offset;
		}
	}
}
