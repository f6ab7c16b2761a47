using System.Collections.Generic;
using Common.Xml;
using EcmaScript;
using UnityEngine;

namespace Explorer.Document.Content
{
	// How a data map's pixel value reads (DataMap, DataReader): value = raw * scalingFactor + numOffset, shown with
	// formatString and units; colors split [bottom, bottom + variation] into steps of interval.
	// <valueDefinition id="..." scalingFactor="" numOffset="" interval="" bottom="" variation="" formatString="" units="">
	//   <color value="r, g, b, a"/>...</valueDefinition>
	public class ValueDefinition : Content
	{
		[ExposedMember]
		public float scalingFactor = 1f;
		[ExposedMember]
		public float numOffset = 0f;
		[ExposedMember]
		public float interval = 1f;
		[ExposedMember]
		public float bottom = 0f;
		[ExposedMember]
		public float variation = 1f;
		[ExposedMember]
		public string formatString = string.Empty;
		[ExposedMember]
		public string units = string.Empty;
		[ExposedMember]
		public Color[] colors = new Color[0];

		public ValueDefinition(string id, Document parentDocument) : base(id, parentDocument)
		{
		}

		public static ValueDefinition Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			if (id == string.Empty)
			{
				return null;
			}
			ValueDefinition vD = new ValueDefinition(id, document);
			vD.scalingFactor = XmlParser.ParseFloatAttribute("scalingFactor", rootElem, vD.scalingFactor);
			vD.numOffset = XmlParser.ParseFloatAttribute("numOffset", rootElem, vD.numOffset);
			vD.interval = XmlParser.ParseFloatAttribute("interval", rootElem, vD.interval);
			vD.bottom = XmlParser.ParseFloatAttribute("bottom", rootElem, vD.bottom);
			vD.variation = XmlParser.ParseFloatAttribute("variation", rootElem, vD.variation);
			vD.formatString = XmlParser.ParseStringAttribute("formatString", rootElem, vD.formatString);
			vD.units = XmlParser.ParseStringAttribute("units", rootElem, vD.units);
			List<Color> colors = new List<Color>();
			foreach (XmlElement child in rootElem.children)
			{
				if (child.tag == "color")
				{
					colors.Add(XmlParser.ParseColorAttribute("value", child, Color.black));
				}
			}
			vD.colors = colors.ToArray();
			return vD;
		}
	}
}
