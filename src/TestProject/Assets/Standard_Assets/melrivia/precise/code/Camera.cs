/*
 * Flies the camera from keyboard and mouse input each time UpdateInput is called. It reads the
 * camera's current transform from the shared pose and frame databases and writes the changed
 * position or orientation straight back, so anything that reads poseName and frameName sees the
 * motion. Movement keys move along the camera's own axes, scaled by speed and the frame time.
 * Rotation keys turn two axes and rebuild the third with a cross product, and t and g scale speed
 * itself. Holding left shift switches to orbiting; its write comes last, so it replaces any
 * position the movement keys wrote in the same frame.
 */
using System;
using UnityEngine;
using Ranger;
using Explorer;
using Vector3 = Ranger.Vector3;
using Matrix4x4 = Ranger.Matrix4x4;

namespace Precise
{
	/// <summary>
	/// frameName and poseName come from the base class, and UpdateInput uses them as the keys under
	/// which the camera's orientation and position are stored.
	/// </summary>
	public class Camera: Object
	{
		/// <summary>
		/// Translation rate: at the default value and a 0.016 s frame, each movement key moves
		/// 16,000 units per frame. t and g change it geometrically.
		/// </summary>
		public double speed = 1000000;		//meters per second
		/// <summary>
		/// Used only in orbit mode, as the camera's offset from the look-at point.
		/// </summary>
		public double distanceToTarget = 10;
		
		public Camera( string name ): base( name, string.Empty, string.Empty )
		{
		}
		
		public void UpdateInput()
		{
			double currentUnityDT = Time.deltaTime;
			if (currentUnityDT > 0.1) //clamp dt down to a reasonable cap of 0.1. We do this because otherwise there's magic unity braking that messes with the screw backing movement
			{
				currentUnityDT = 0.1;
			}
			double dt = currentUnityDT;
			// A zero or negative time step returns before any input is applied, so such a frame
			// changes nothing.
			if (dt <= 0)
			{
				return;
			}
			
			double zoomFactor = 2.0;	//powers of 2 for zoom in/out key
			double moveAmount = speed * dt;
			double turnAmount = 1.00 * dt;
			// Speed changes by this factor per frame, and the per-frame factors multiply. Holding
			// t for one second in total therefore doubles speed at any frame rate, for example
			// 2^0.016 ≈ 1.011 per 16 ms frame.
			double zoomPower = Math.Pow(zoomFactor, dt);
			
			if (Input.GetKey("w"))
			{
				// Column 3 of the transform is taken as the current position, and its rotation
				// part turns the local +X axis into the same space, so w moves moveAmount along
				// the camera's own X. The next five keys repeat this with -X, ±Y and ±Z.
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Vector3 result = (Vector3)allToFrame.GetColumn(3) + (Matrix3x3)allToFrame * new Vector3(1,0,0) * moveAmount;
				PoseDB.Get().Set( poseName , "j2000" , "ssb", result );
			}
			if (Input.GetKey("s"))
			{
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Vector3 result = (Vector3)allToFrame.GetColumn(3) + (Matrix3x3)allToFrame * new Vector3(-1,0,0) * moveAmount;
				PoseDB.Get().Set( poseName , "j2000" , "ssb", result );
			}
			if (Input.GetKey("a"))
			{
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Vector3 result = (Vector3)allToFrame.GetColumn(3) + (Matrix3x3)allToFrame * new Vector3(0,1,0) * moveAmount;
				PoseDB.Get().Set( poseName , "j2000" , "ssb", result );
			}
			if (Input.GetKey("d"))
			{
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Vector3 result = (Vector3)allToFrame.GetColumn(3) + (Matrix3x3)allToFrame * new Vector3(0,-1,0) * moveAmount;
				PoseDB.Get().Set( poseName , "j2000" , "ssb", result );
			}
			if (Input.GetKey("r"))
			{
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Vector3 result = (Vector3)allToFrame.GetColumn(3) + (Matrix3x3)allToFrame * new Vector3(0,0,1) * moveAmount;
				PoseDB.Get().Set( poseName , "j2000" , "ssb", result );
			}
			if (Input.GetKey("f"))
			{
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Vector3 result = (Vector3)allToFrame.GetColumn(3) + (Matrix3x3)allToFrame * new Vector3(0,0,-1) * moveAmount;
				PoseDB.Get().Set( poseName , "j2000" , "ssb", result );
			}
			if (Input.GetKey("c"))
			{
				// c and z turn about the local X axis at 1 rad per second: Y is rotated toward Z
				// by turnAmount, then Z is rebuilt as X × Y so the columns stay orthogonal and
				// unit length despite rounding.
				Matrix3x3 rotationInSSB = FrameDB.Get().GetFrameChangeMatrix("j2000",frameName);
				Vector3 localX = rotationInSSB.GetColumn(0);
				Vector3 Y = rotationInSSB.GetColumn(1);
				Vector3 localZ = rotationInSSB.GetColumn(2);
				Vector3 newY = (Y * Math.Cos(turnAmount) + localZ * Math.Sin(turnAmount)).normalized;
				Vector3 newZ = Vector3.Cross(localX, newY).normalized;
				FrameDB.Get().Set( "j2000" , frameName , Matrix3x3.FromColumnVectors(localX, newY, newZ) );
			}
			if (Input.GetKey("z"))
			{
				Matrix3x3 rotationInSSB = FrameDB.Get().GetFrameChangeMatrix("j2000",frameName);
				Vector3 localX = rotationInSSB.GetColumn(0);
				Vector3 Y = rotationInSSB.GetColumn(1);
				Vector3 localZ = rotationInSSB.GetColumn(2);
				Vector3 newY = (Y * Math.Cos(-turnAmount) + localZ * Math.Sin(-turnAmount)).normalized;
				Vector3 newZ = Vector3.Cross(localX, newY).normalized;
				FrameDB.Get().Set( "j2000" , frameName , Matrix3x3.FromColumnVectors(localX, newY, newZ) );
			}
			if (Input.GetKey("up"))
			{
				// up and down turn about the local Y axis by rotating Z toward X and rebuilding X
				// as Y × Z.
				Matrix3x3 rotationInSSB = FrameDB.Get().GetFrameChangeMatrix("j2000",frameName);
				Vector3 X = rotationInSSB.GetColumn(0);
				Vector3 localY = rotationInSSB.GetColumn(1);
				Vector3 Z = rotationInSSB.GetColumn(2);
				Vector3 newZ = (Z * Math.Cos(turnAmount) + X * Math.Sin(turnAmount)).normalized;
				Vector3 newX = Vector3.Cross(localY, newZ).normalized;
				FrameDB.Get().Set( "j2000" , frameName , Matrix3x3.FromColumnVectors(newX, localY, newZ) );
			}
			if (Input.GetKey("down"))
			{
				Matrix3x3 rotationInSSB = FrameDB.Get().GetFrameChangeMatrix("j2000",frameName);
				Vector3 X = rotationInSSB.GetColumn(0);
				Vector3 localY = rotationInSSB.GetColumn(1);
				Vector3 Z = rotationInSSB.GetColumn(2);
				Vector3 newZ = (Z * Math.Cos(-turnAmount) + X * Math.Sin(-turnAmount)).normalized;
				Vector3 newX = Vector3.Cross(localY, newZ).normalized;
				FrameDB.Get().Set( "j2000" , frameName , Matrix3x3.FromColumnVectors(newX, localY, newZ) );
			}
			if (Input.GetKey("left"))
			{
				// left and right turn about the local Z axis by rotating X toward Y and rebuilding
				// Y as Z × X.
				Matrix3x3 rotationInSSB = FrameDB.Get().GetFrameChangeMatrix("j2000",frameName);
				Vector3 X = rotationInSSB.GetColumn(0);
				Vector3 Y = rotationInSSB.GetColumn(1);
				Vector3 localZ = rotationInSSB.GetColumn(2);
				Vector3 newX = (X * Math.Cos(turnAmount) + Y * Math.Sin(turnAmount)).normalized;
				Vector3 newY = Vector3.Cross(localZ, newX).normalized;
				FrameDB.Get().Set( "j2000" , frameName , Matrix3x3.FromColumnVectors(newX, newY, localZ) );
			}
			if (Input.GetKey("right"))
			{
				Matrix3x3 rotationInSSB = FrameDB.Get().GetFrameChangeMatrix("j2000",frameName);
				Vector3 X = rotationInSSB.GetColumn(0);
				Vector3 Y = rotationInSSB.GetColumn(1);
				Vector3 localZ = rotationInSSB.GetColumn(2);
				Vector3 newX = (X * Math.Cos(-turnAmount) + Y * Math.Sin(-turnAmount)).normalized;
				Vector3 newY = Vector3.Cross(localZ, newX).normalized;
				FrameDB.Get().Set( "j2000" , frameName , Matrix3x3.FromColumnVectors(newX, newY, localZ) );
			}
			if (Input.GetKey("t"))
			{
				speed *= zoomPower;
			}
			if (Input.GetKey("g"))
			{
				speed /= zoomPower;
			}
			
			InputManager input = InputManager.Get();
			float rotateFactor = 30f;
			double dYaw;
			double dPitch;
			if (input.mouseButtonHeld[(int)MouseButton.Left])
			{
				// Mouse movement becomes radians at 30 degrees per unit per second: for x = 1 and
				// dt = 0.02 the yaw is -30·π/180·0.02 ≈ -0.0105 rad.
				dYaw = -input.mouseMovement.x * rotateFactor * Math.PI / 180 * dt;
				dPitch = -input.mouseMovement.y * rotateFactor * Math.PI / 180 * dt;
			
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Matrix3x3 rotationInSSB = (Matrix3x3)allToFrame;
				Vector3 right = rotationInSSB.GetColumn(0);
				Vector3 forward = rotationInSSB.GetColumn(1);
				Vector3 up = rotationInSSB.GetColumn(2);
				// Yaw is applied first and the matrix is rebuilt, so the pitch below turns about
				// the already yawed forward column.
				Vector3 newRight = (right * Math.Cos(dYaw) + forward * Math.Sin(dYaw)).normalized;
				Vector3 newForward = Vector3.Cross(up, newRight).normalized;
				rotationInSSB = Matrix3x3.FromColumnVectors(newRight, newForward, up);
				right = rotationInSSB.GetColumn(0);
				forward = rotationInSSB.GetColumn(1);
				up = rotationInSSB.GetColumn(2);
				Vector3 newUp = (up * Math.Cos(dPitch) + right * Math.Sin(dPitch)).normalized;
				newRight = Vector3.Cross(forward, newUp).normalized;
				rotationInSSB = Matrix3x3.FromColumnVectors(newRight, forward, newUp);
				// Only orientation is written here; the pose position is left as it was.
				FrameDB.Get().Set( "j2000" , frameName , rotationInSSB );
			}
			if (Input.GetKey("left shift"))
			{
				if (Input.GetKey("w"))
				{
					// Shift+w shrinks the orbit distance and shift+s grows it. At dt = 0.1, the
					// default 10 becomes 9 or 11 in one frame.
					distanceToTarget *= (1 - 1 * dt);
				}
				if (Input.GetKey("s"))
				{
					distanceToTarget *= (1 + 1 * dt);
				}
				Matrix4x4 allToFrame = PoseDB.Get().GetChangeTransform("j2000","ssb",frameName,poseName);
				Matrix3x3 rotationInSSB = (Matrix3x3)allToFrame;
				// The camera is placed distanceToTarget back along its own X axis from the look-at
				// point, so the target stays on the camera's +X axis at that distance as it turns.
				Vector3 right = rotationInSSB * new Vector3(1,0,0);
				Vector3 lookAt = (Vector3)PoseDB.Get().GetChangeTransform("j2000","ssb","j2000","msl origin").GetColumn(3);
				PoseDB.Get().Set( poseName , "j2000" , "ssb", lookAt + right * -distanceToTarget );
			}
		}
	}
}
