using UnityEngine;
using System;

namespace Explorer.Camera
{

public class FreeRollController : IDisposable, IMouseLookController
{
	public FreeRollController(Quaternion worldOrientation)
	{
		smooth = true;
		transformGameObject = new GameObject();
		targetTransform = transformGameObject.transform;
		targetTransform.rotation = worldOrientation;
		
		orientation = worldOrientation;
	}
	
	public FreeRollController(Quaternion worldOrientation, bool smooth)
	{
		this.smooth = smooth;
		transformGameObject = new GameObject();
		targetTransform = transformGameObject.transform;
		targetTransform.rotation = worldOrientation;
		
		orientation = worldOrientation;
	}
	
	public void Restore()
	{
		targetTransform.position = oldTransformPosition;
		targetTransform.rotation = oldTransformOrientation;
		orientation = oldOrientation;
	}
	
	public Transform GetTargetTransform()
	{
		return targetTransform;
	}
	
	public Quaternion GetOrientation()
	{
		return orientation;
	}
	
	#region IDisposable implementation
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}   

	protected void Dispose(bool disposing)
	{
	    if (!disposed)
		{
			UnityEngine.Object.Destroy(transformGameObject);
			if (disposing)
			{
			    targetTransform = null;
			}
			disposed = true;         
		}
	}
	#endregion
	
	public void Update(Camera explorerCamera, bool ignoreUser)
	{
		oldTransformPosition = targetTransform.position;
		oldTransformOrientation = targetTransform.rotation;
		oldOrientation = orientation;
		
		if (explorerCamera.pixelViewport.Contains(InputManager.Get().mousePosition3)
			&& GUIUtility.hotControl == 0
			&& Input.GetMouseButton(0)
			&& !ignoreUser)
		{
			// Yaw
			float speed = explorerCamera.lookSpeed;
			float speedMultiplier = InputManager.Get().lookSpeedMultiplier;
			float yaw = speedMultiplier;
			if (InputManager.Get().useCustomMouseMovement)
			{
				yaw *= CustomMouseMovement.GetMouseMovement().x * speed * speedMultiplier;
			}
			else
			{
				yaw *= Input.GetAxis("Mouse X") * speed;
			}
			targetTransform.RotateAround(targetTransform.forward, yaw);
		}
	}
	
	public void PostPositioningUpdate()
	{
		UpdateSmoothing();
	}

	public void SettleDuringTransition(Camera explorerCamera)
	{
		UpdateSmoothing();
	}
	
	private void UpdateSmoothing()
	{
		if (smooth)
		{
			float dt = Common.Time.DeltaTimeManager.dt;
			orientation = Quaternion.Slerp(orientation, targetTransform.rotation, 10f * dt);
		}
		else
		{
			orientation = targetTransform.rotation;
		}		
	}
	
	private GameObject transformGameObject;
	private Transform targetTransform;
	
	private Quaternion orientation;
	private Vector3 oldTransformPosition;
	private Quaternion oldTransformOrientation;
	private Quaternion oldOrientation;
	
	private bool disposed;
	private bool smooth = true;
}

} // namespace Explorer.Camera
