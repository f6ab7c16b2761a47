using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

// Orbits its target (drag to orbit, scroll to zoom) with the view's up matched to the target's up axis.
[Serializable]
public class MatchedUpCamera : OrbiterCamera
{
	public MatchedUpCamera(Camera parent, SystemObject target, bool inheritRotation, Vector3d localPosition) : base(parent, target, inheritRotation, localPosition)
	{
		this.inheritRotation = inheritRotation;
		pitchYawLook = new PitchYawLookController(Quaternion.Inverse(correctionRotation) * Quaternion.LookRotation(-(Vector3)localPosition), true, true);
	}

	// A frame whose up is the target's up; it turns with the target only when inheriting its rotation.
	[ExposedMember]
	public override Quaternion correctionRotation
	{
		get
		{
			if (target == null)
			{
				return Quaternion.identity;
			}
			return inheritRotation ? target.transform.rotation : Quaternion.FromToRotation(Vector3.up, target.transform.up);
		}
	}

	public bool inheritRotation;
}

} // namespace Explorer.Camera
