/*
 * Switches the object's frame and pose names at a clock time. Before bifurcationTime, Apply
 * assigns frameA/poseA, and from that time on it assigns frameB/poseB. The constructor defaults
 * all four names to the head frame and pose from the frame and pose databases. ParseUpdate then
 * overwrites each field from the XML attribute of the same name, passing the current value in as
 * the fallback.
 */
using UnityEngine;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Precise.UnityObjectOperators
{
public class BifurcatedFramePoseDefinition : DynamicOperator
{
	public double bifurcationTime;
	public string frameA, poseA, frameB, poseB;
	/// <summary>
	/// When set, the matching phase leaves the object's existing frame and pose names untouched.
	/// </summary>
	public bool dontSetA, dontSetB;
	
	public BifurcatedFramePoseDefinition(UnityObject unityObject)
		: base (unityObject)
	{
		// With the default of 0, any non-negative clock time selects the B branch.
		bifurcationTime = 0.0;
		frameA = FrameDB.Get().headFrame;
		poseA = PoseDB.Get().headPose;
		frameB = FrameDB.Get().headFrame;
		poseB = PoseDB.Get().headPose;
	}
	
	public static BifurcatedFramePoseDefinition ParseConstruct(XmlElement rootElem, UnityObject unityObject)
	{
		if(rootElem != null)
		{
			BifurcatedFramePoseDefinition aerr = new BifurcatedFramePoseDefinition(unityObject);
			aerr.ParseUpdate(rootElem);
			return aerr;
		}
		return null;
	}

	public override void ParseUpdate(XmlElement rootElem)
	{
		if(rootElem != null)
		{
			bifurcationTime = XmlParser.ParseDoubleAttribute("bifurcationTime", rootElem, bifurcationTime);
			frameA = XmlParser.ParseStringAttribute("frameA", rootElem, frameA);
			poseA = XmlParser.ParseStringAttribute("poseA", rootElem, poseA);
			frameB = XmlParser.ParseStringAttribute("frameB", rootElem, frameB);
			poseB = XmlParser.ParseStringAttribute("poseB", rootElem, poseB);
			dontSetA = XmlParser.ParseBoolAttribute("dontSetA", rootElem, dontSetA);
			dontSetB = XmlParser.ParseBoolAttribute("dontSetB", rootElem, dontSetB);
		}
	}
	
	public override void Apply()
	{
		double currTime = Explorer.Application.Get().clock.time;
		// The comparison is strict: with bifurcationTime 100, time 99.9 selects A and time 100
		// selects B.
		if(currTime < bifurcationTime)
		{
			if(!dontSetA)
			{
			unityObject.frameName = frameA;
			unityObject.poseName = poseA;
			}
		}
		else
		{
			if(!dontSetB)
			{
			unityObject.frameName = frameB;
			unityObject.poseName = poseB;
			}
		}
	}
}

} //namespace Precise.UnityObjectOperators
