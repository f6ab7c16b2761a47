using System;
using System.Collections.Generic;
using UnityEngine;

namespace CubeSphere
{
	// Closes the seams of a MeshSet: the edge vertices of the faces that meet at a point of the cube take their mean
	// position and normal.
	public class SeamRepairer : IDisposable
	{
		private MeshSet meshSet;
		// Each seam point: the vertices (face * verticesPerFace + index) that lie on it.
		private List<int[]> seams = new List<int[]>();

		public SeamRepairer(MeshSet meshSet)
		{
			this.meshSet = meshSet;
			int n = meshSet.segments;
			Dictionary<int, List<int>> points = new Dictionary<int, List<int>>();
			for (int face = 0; face < 6; face++)
			{
				for (int y = 0; y <= n; y++)
				{
					for (int x = 0; x <= n; x++)
					{
						// Only border vertices can lie on a seam, so interior ones are skipped.
						if (x != 0 && y != 0 && x != n && y != n)
						{
							continue;
						}
						// the grid point on the cube, in whole steps (0 to n on each axis), as one number
						Vector3 u = meshSet.unitVectors[face, x, y];
						// Scales the largest component to ±1, which puts the point back on the
						// cube. A cube point reached from two faces then rounds to the same key,
						// even if their unit vectors differ slightly.
						Vector3 onCube = u / Mathf.Max(Mathf.Abs(u.x), Mathf.Max(Mathf.Abs(u.y), Mathf.Abs(u.z)));
						// Each axis becomes 0..n, and the three are combined in base n + 1. With n
						// = 4, the cube point (1, -1, 0) gives (4, 0, 2), so the key is (4 * 5 +
						// 0) * 5 + 2 = 102.
						int key = Mathf.RoundToInt((onCube.x + 1) * n * 0.5f);
						key = key * (n + 1) + Mathf.RoundToInt((onCube.y + 1) * n * 0.5f);
						key = key * (n + 1) + Mathf.RoundToInt((onCube.z + 1) * n * 0.5f);
						List<int> vertices;
						if (!points.TryGetValue(key, out vertices))
						{
							points[key] = vertices = new List<int>();
						}
						// The flat index that Repair splits back into a face and an index with /
						// and % verticesPerFace.
						vertices.Add(face * meshSet.verticesPerFace + meshSet.GetVertexIndex(x, y));
					}
				}
			}
			foreach (List<int> vertices in points.Values)
			{
				// Keeps only points that more than one face reached; cube corners gather three
				// vertices.
				if (vertices.Count > 1)
				{
					seams.Add(vertices.ToArray());
				}
			}
		}

		public void Repair()
		{
			int perFace = meshSet.verticesPerFace;
			Vector3[][] vertices = new Vector3[6][];
			Vector3[][] normals = new Vector3[6][];
			for (int face = 0; face < 6; face++)
			{
				// Unity returns copies of these arrays, so edits stay local until they are
				// assigned back below.
				vertices[face] = meshSet.meshes[face].vertices;
				normals[face] = meshSet.meshes[face].normals;
			}
			foreach (int[] seam in seams)
			{
				Vector3 position = Vector3.zero;
				Vector3 normal = Vector3.zero;
				foreach (int v in seam)
				{
					position += vertices[v / perFace][v % perFace];
					normal += normals[v / perFace][v % perFace];
				}
				position /= seam.Length;
				// Only the normal's direction matters, so the sum is normalized instead of
				// averaged.
				normal = normal.normalized;
				foreach (int v in seam)
				{
					vertices[v / perFace][v % perFace] = position;
					normals[v / perFace][v % perFace] = normal;
				}
			}
			for (int face = 0; face < 6; face++)
			{
				meshSet.meshes[face].vertices = vertices[face];
				meshSet.meshes[face].normals = normals[face];
				// Bounds must follow the moved vertices.
				meshSet.meshes[face].RecalculateBounds();
			}
		}

		public void Dispose()
		{
			meshSet = null;
			seams = null;
		}
	}
}
