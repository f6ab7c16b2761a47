/*
 * Draws a textured quad stretched between the positions of two system objects, recomputing its
 * four corners on every camera update. The width at each end is either a fixed world size or a
 * pixel size converted to world units at that end's position magnitude. The texture can scroll
 * along the quad.
 */
using System;
using Common.Time;
using UnityEngine;

namespace Explorer.Objects
{
	public class MeshBetweenObjects : AbstractObject
	{
		private WeakSystemObject _systemObjectA;
		private WeakSystemObject _systemObjectB;
		public Color color = Color.white;


		private GameObject gameObject;
		private MeshRenderer renderer;
		private MeshFilter meshFilter;

		private Vector3[] vertices;


		private bool setSizeInScreenSpace;
		private float size;
		private float textureScrollSpeed;
		private float scrollTime;

		public MeshBetweenObjects(bool setSizeInScreenSpace, float size) :
			this(setSizeInScreenSpace, size, null, new Vector2(1, 1), 0)
		{
		}

		public MeshBetweenObjects(bool setSizeInScreenSpace, float size, Texture2D texture, Vector2 textureScale) :
			this(setSizeInScreenSpace, size, texture, textureScale, 0)
		{
		}

		public MeshBetweenObjects(bool setSizeInScreenSpace, float size, Texture2D texture, Vector2 textureScale,
		                          float textureScrollSpeed)
		{
			vertices = new Vector3[4];

			var triangles = new int[4*3];

			var uvs = new Vector2[4];
			vertices[0] = new Vector3(-1, -1, 0);
			vertices[1] = new Vector3(-1, 1, 0);
			vertices[2] = new Vector3(1, 1, 0);
			vertices[3] = new Vector3(1, -1, 0);

			// Indices 0-5 form triangles 0-1-3 and 2-3-1; indices 6-11 repeat them with reversed
			// winding so both faces render.
			triangles[0] = (0);
			triangles[1] = (1);
			triangles[2] = (3);

			triangles[3] = (2);
			triangles[4] = (3);
			triangles[5] = (1);

			triangles[0 + 6] = (3);
			triangles[1 + 6] = (1);
			triangles[2 + 6] = (0);

			triangles[3 + 6] = (1);
			triangles[4 + 6] = (3);
			triangles[5 + 6] = (2);

			uvs[0] = new Vector2(0, 0);
			uvs[1] = new Vector2(0, 1);
			uvs[2] = new Vector2(1, 1);
			uvs[3] = new Vector2(1, 0);

			var mesh = new Mesh();

			mesh.Clear();

			mesh.vertices = vertices;

			mesh.triangles = triangles;

			mesh.uv = uvs;

			mesh.RecalculateNormals();

			gameObject = new GameObject("_mesh obejct");

			gameObject.layer = 10;

			meshFilter = gameObject.AddComponent(typeof (MeshFilter)) as MeshFilter;
			meshFilter.mesh = mesh;
			renderer = gameObject.AddComponent(typeof (MeshRenderer)) as MeshRenderer;

			renderer.material = new Material(Shader.Find("Particles/Additive"));
			renderer.material.mainTexture = texture;
			renderer.material.SetTextureScale("_MainTex", textureScale);

			this.setSizeInScreenSpace = setSizeInScreenSpace;

			// Each corner is offset by plus or minus this value, so world mode halves it here to
			// give a total width of size; screen mode halves after the pixel conversion instead.
			if (this.setSizeInScreenSpace)
				this.size = size;
			else
				this.size = size/2.0f;

			this.textureScrollSpeed = textureScrollSpeed;
		}

		public SystemObject systemObjectA
		{
			get { return _systemObjectA; }
			set { _systemObjectA = value; }
		}

		public SystemObject systemObjectB
		{
			get { return _systemObjectB; }
			set { _systemObjectB = value; }
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if (!doRender)
			{
				renderer.enabled = false;
				return;
			}

			// With either object missing, the renderer's enabled state stays as it was.
			if (systemObjectA != null && systemObjectB != null)
			{
				var screenHeight = explorerCamera.pixelViewport.height;
				var camFov = explorerCamera.fieldOfView;
				Vector3 newVertex;
				var objAGlobalPos = systemObjectA.transform.position;
				var objBGlobalPos = systemObjectB.transform.position;
				// Side direction perpendicular to both the A-B line and A's position vector;
				// corners 0 and 1 sit on either side of A.
				var cross = Vector3.Cross(objAGlobalPos - objBGlobalPos, objAGlobalPos).normalized;

				var planeSize = 0f;

				if (setSizeInScreenSpace)
					planeSize = CameraUtil.PixelSizeToWorldSize(screenHeight, camFov, objAGlobalPos.magnitude, size)/2f;
				else
					planeSize = size;

				newVertex = objAGlobalPos - cross*planeSize;
				vertices[0] = new Vector3(newVertex.x, newVertex.y, newVertex.z);
				newVertex = objAGlobalPos + cross*planeSize;
				vertices[1] = new Vector3(newVertex.x, newVertex.y, newVertex.z);

				// Recomputed at B using B's position vector, so the two ends can be offset in
				// different directions and by different widths.
				cross = Vector3.Cross(objAGlobalPos - objBGlobalPos, objBGlobalPos).normalized;

				if (setSizeInScreenSpace)
					planeSize = CameraUtil.PixelSizeToWorldSize(screenHeight, camFov, objBGlobalPos.magnitude, size)/2f;
				else
					planeSize = size;

				newVertex = objBGlobalPos + cross*planeSize;
				vertices[2] = new Vector3(newVertex.x, newVertex.y, newVertex.z);
				newVertex = objBGlobalPos - cross*planeSize;
				vertices[3] = new Vector3(newVertex.x, newVertex.y, newVertex.z);

				meshFilter.mesh.vertices = vertices;
				meshFilter.mesh.RecalculateBounds();

				// Wraps into [0, 1); for example speed 0.5 at dt 0.02 shifts the texture 0.01 per
				// frame.
				scrollTime = Mathf.Repeat(scrollTime + DeltaTimeManager.dt*textureScrollSpeed, 1);
				renderer.material.SetTextureOffset("_MainTex", new Vector2(scrollTime, 0));

				renderer.enabled = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Unity objects are destroyed on either path; references are cleared only when
			// disposing.
			if (!disposed)
			{
				UnityEngine.Object.Destroy(renderer);
				UnityEngine.Object.Destroy(meshFilter);
				UnityEngine.Object.Destroy(gameObject);

				if (disposing)
				{
					systemObjectA = null;
					systemObjectB = null;
					vertices = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
