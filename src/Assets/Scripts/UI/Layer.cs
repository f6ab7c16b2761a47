/*
 * Models a named layer tree where each layer has an on/off flag and a child list that AddSubLayer
 * appends to without checking for duplicates.
 */
using System.Collections.Generic;

namespace Explorer
{
	public class Layer
	{
		private List<Layer> _subLayers;
		public bool isOn = true;
		private string _name = string.Empty;

		public Layer(string name, bool isOn)
		{
			_name = name;
			this.isOn = isOn;
			_subLayers = new List<Layer>();
		}

		public string name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Returns the live list, so callers can change children directly.
		/// </summary>
		public List<Layer> subLayers
		{
			get
			{
				return _subLayers;
			}
		}

		public void AddSubLayer(Layer subLayer)
		{
			_subLayers.Add(subLayer);
		}
	}
}
