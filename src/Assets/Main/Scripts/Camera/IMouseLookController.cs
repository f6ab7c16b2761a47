/*
 * What a camera needs from a look controller: a per-frame update, the orientation and target, undo
 * of one update, and smoothing-only steps.
 */
using UnityEngine;

namespace Explorer.Camera
{

public interface IMouseLookController
{
	void Update(Camera explorerCamera, bool ignoreUser);
	Quaternion GetOrientation();
	Transform GetTargetTransform();
	void Restore();
	void SettleDuringTransition(Camera explorerCamera);
}

} // namespace Explorer.Camera
