/*
 * Unity component exposing two string arrays, keys and values, as serialized inspector fields.
 */
using System;
using Common.Xml;
using Precise.DefinitionNodes;
using Ranger;
using UnityEngine;

[Serializable]
[AddComponentMenu("VTAD/Precise Headers")]
public class PreciseHeaders : MonoBehaviour {
	public string[] keys;
	public string[] values;
}
