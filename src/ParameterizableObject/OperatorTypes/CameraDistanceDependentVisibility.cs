/*
 * Shows the object only while the length of the translation column of unityObject.mx_cc_oo is
 * below distance and the object is enabled. Otherwise it hides the object.
 */
using UnityEngine;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Precise.UnityObjectOperators
{
public class CameraDistanceDependentVisibility : DynamicOperator
{
	public double distance;
	
	public CameraDistanceDependentVisibility(UnityObject unityObject)
		: base (unityObject)
	{
		// A default of 1e+100 lets the distance test pass for any realistic magnitude, so
		// visibility then depends only on isEnabled.
		distance = 1e+100;
	}
	
	public static CameraDistanceDependentVisibility ParseConstruct(XmlElement rootElem, UnityObject unityObject)
	{
		if(rootElem != null)
		{
			CameraDistanceDependentVisibility aerr = new CameraDistanceDependentVisibility(unityObject);
			aerr.ParseUpdate(rootElem);
			return aerr;
		}
		return null;
	}

	public override void ParseUpdate(XmlElement rootElem)
	{
		if(rootElem != null)
		{
			distance = XmlParser.ParseDoubleAttribute("distance", rootElem, distance);
		}
	}
	
	public override void Apply()
	{
		bool display = (unityObject.mx_cc_oo.GetColumn(3).magnitude < distance) && unityObject.isEnabled;
		
		// SetActive is called only when the state actually changes.
		if(display != unityObject.gameObject.activeInHierarchy)
		{
			unityObject.gameObject.SetActive(display);
		}
	}
}

} //namespace Precise.UnityObjectOperators
