/*
 * Drives a cross-fade on the child object named "back_shell" from the clock time. The first call
 * only locates that child and caches its first material and original _SpecColor. Later calls set
 * "_CrossFade" to 0 with the original specular colour before fadeInTime, and to 1 with a clear
 * specular colour from fadeInTime+burnInLength on. In between, both values change linearly.
 */
using UnityEngine;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Precise.UnityObjectOperators
{
public class MslBackShellBehavior : DynamicOperator
{
	public double fadeInTime;
	public double burnInLength;
	private GameObject   _backShellGameObject;
	private MeshRenderer _backShellMeshRenderer;
	private Material     _backShellMaterial;
	private Color        _originalSpecularColor;
	
	public MslBackShellBehavior(UnityObject unityObject)
		: base (unityObject)
	{
		fadeInTime = 0.0;
		burnInLength = 0.0;
		_backShellGameObject = null;
		_backShellMeshRenderer = null;
		_backShellMaterial = null;
	}
	
	public static MslBackShellBehavior ParseConstruct(XmlElement rootElem, UnityObject unityObject)
	{
		if(rootElem != null)
		{
			MslBackShellBehavior aerr = new MslBackShellBehavior(unityObject);
			aerr.ParseUpdate(rootElem);
			return aerr;
		}
		return null;
	}

	public override void ParseUpdate(XmlElement rootElem)
	{
		if(rootElem != null)
		{
			fadeInTime = XmlParser.ParseDoubleAttribute("fadeInTime", rootElem, fadeInTime);
			burnInLength = XmlParser.ParseDoubleAttribute("burnInLength", rootElem, burnInLength);
		}
	}
	
	public override void Apply()
	{
		// If no child named "back_shell" is found, the search runs again on the next call.
		if (_backShellGameObject == null) {
			// Find the back shell among the children
			MeshRenderer[] mrarr = unityObject.gameObject.GetComponentsInChildren<MeshRenderer>();
			for (int meshIndex=0; meshIndex<mrarr.Length; meshIndex++) {
				MeshRenderer mr = mrarr[meshIndex];
				GameObject go = (mr.gameObject);
				// The loop does not stop at the first match, so the last renderer named
				// "back_shell" is the one cached.
				if (go.name != "back_shell") continue;
				_backShellGameObject = go.gameObject;
				_backShellMeshRenderer = _backShellGameObject.GetComponent<MeshRenderer>();
				_backShellMaterial = _backShellMeshRenderer.materials[0];
				_originalSpecularColor = _backShellMaterial.GetColor("_SpecColor");
			}
		} else {
			double currTime = Explorer.Application.Get().clock.time;
			// With burnInLength 0, any time at or after fadeInTime lands in this branch, so the
			// division below never runs with a zero length.
			if (currTime < fadeInTime || currTime >= fadeInTime+burnInLength) {
				if (currTime < fadeInTime) {
					_backShellMaterial.SetFloat("_CrossFade", 0.0f);
					_backShellMaterial.SetColor("_SpecColor", _originalSpecularColor);
				} else {
					_backShellMaterial.SetFloat("_CrossFade", 1.0f);
					_backShellMaterial.SetColor("_SpecColor", Color.clear);
				}
			} else {
				// For example, with fadeInTime 10, burnInLength 4 and time 11, frac is 0.25 and
				// the specular colour is scaled by 0.75.
				float frac = Mathf.Clamp01((float)((currTime-fadeInTime)/burnInLength));
				_backShellMaterial.SetFloat("_CrossFade", frac);
				_backShellMaterial.SetColor("_SpecColor", _originalSpecularColor*(1.0f-frac));
			}
		}
	}
}

} //namespace Precise.UnityObjectOperators
