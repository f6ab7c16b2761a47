using System;
using UnityEngine;

namespace CubeSphere
{
	// Raises each vertex of a MeshSet along its unit vector to 1 + radialOffset + radialRange * height, the height being
	// the red channel (0 to 1) of the height map's face texture under the vertex (0 until the height map arrives).
	public class TerrainModifier : IDisposable
	{
		private MeshSet meshSet;
		private TextureSet _heightMap;

		public float radialRange = 0f;
		public float radialOffset = 0f;

		public TerrainModifier(MeshSet meshSet, TextureSet heightMap)
		{
			this.meshSet = meshSet;
			_heightMap = heightMap;
		}

		public TextureSet heightMap
		{
			get { return _heightMap; }
		}

		public bool failed
		{
			get { return _heightMap.failed; }
		}

		public void UpdateTerrain()
		{
			for (int face = 0; face < 6; face++)
			{
				Mesh mesh = meshSet.meshes[face];
				Vector2[] uv = mesh.uv;
				Vector3[] vertices = new Vector3[meshSet.verticesPerFace];
				// Until the height map is ready, every vertex takes height 0, which gives radius 1
				// + radialOffset.
				Texture2D texture = _heightMap.isReady ? _heightMap.textures[face] : null;
				for (int y = 0; y < meshSet.segmentsPlusOne; y++)
				{
					for (int x = 0; x < meshSet.segmentsPlusOne; x++)
					{
						int index = meshSet.GetVertexIndex(x, y);
						// Samples at the mesh's own uv. For example, red 0.5 with offset 0.1 and
						// range 0.2 gives radius 1 + 0.1 + 0.1 = 1.2.
						float height = texture != null ? texture.GetPixelBilinear(uv[index].x, uv[index].y).r : 0f;
						vertices[index] = meshSet.unitVectors[face, x, y] * (1 + radialOffset + radialRange * height);
					}
				}
				mesh.vertices = vertices;
				// Each face's normals come only from that face's own triangles.
				mesh.RecalculateNormals();
				mesh.RecalculateBounds();
			}
		}

		public void Dispose()
		{
			// The height map is disposed here, so this modifier owns it.
			_heightMap.Dispose();
			meshSet = null;
		}
	}
}
