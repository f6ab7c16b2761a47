using UnityEngine;
using System;
using System.Collections;

namespace CubeSphere
{
    /// <summary>
    /// Generates and hold a set of meshes that comprise a CubeSphere.  Recommended to use 1/6 of the segments per mesh as without the CubeSphere.
    /// The number of segments of a mesh is based on the number of triangles the mesh can have, which is a value based on its vertices.
    /// </summary>
    public class MeshSet : IDisposable
    {
        private class meshKey
        {
            int segments;
            bool texelsAreCenteredOfVerticies;
            bool isInsideOut;

            public meshKey(int segs, bool texelsAreCentered, bool insideOut)
            {
                segments = segs;
                texelsAreCenteredOfVerticies = texelsAreCentered;
                isInsideOut = insideOut;
            }

            public override bool Equals(object obj)
            {
                meshKey mk = (meshKey)obj;

                if (mk == null)
                    return false;

                return ((segments == mk.segments) && (texelsAreCenteredOfVerticies == mk.texelsAreCenteredOfVerticies) && (isInsideOut == mk.isInsideOut));

            }

            public override int GetHashCode()
            {
                // The flags add 2^24 and 2^25, so keys only hash apart from their segment count
                // while segments stays below 2^24. Hashtable lookups rely on this and on Equals
                // comparing all three fields.
                return (segments + (texelsAreCenteredOfVerticies ? 16777216 : 0) + (isInsideOut ? 33554432 : 0)).GetHashCode();
            }       

        }

        private class meshInfo
        {
            public Vector3[][] verticies;
            public Vector2[][] uvs;
            public Vector3[][] normals;
            public Vector4[][] tangents;
            public int[][] triangles;

            public Vector3[,,] unitVectors;
        }

        private int _segments;
        private int _segmentsPlusOne;
        private int _verticesPerFace;
        private int _quadsPerFace;

        private bool _texelsAreCenteredOfVertices;
        private bool _isInsideOut;

        private Mesh[] _meshes;
        private Vector3[,,] _unitVectors;

        /// <summary>
        /// Shared by every MeshSet and never emptied. A cached meshInfo serves all later sets with
        /// the same key, so its arrays must not be changed once added.
        /// </summary>
        private static Hashtable cachedMeshes = new Hashtable();

        /// <summary>
        /// Constructor for MeshSet.  Number of segments is basis of amount of triangles a mesh has.  2 time squared is the number of times.
        /// Texels are at vetex positions is recommended.
        /// </summary>
        /// <param name="segments"> Must greater than 1.</param>
        public MeshSet(int segments, bool texelsAreCenteredOfVertices, bool isInsideOut)
        {
            P.C.Start("Create meshes");

            // The meshes must exist before RegenerateMesh, which clears and refills them.
            _meshes = new Mesh[6];

            for (int i = 0; i < 6; i++)
            {
                _meshes[i] = new Mesh();
            }

            P.C.Next("Regenerate meshes");

            RegenerateMesh(segments, texelsAreCenteredOfVertices, isInsideOut);

            P.C.End();
        }

        /// <summary>
        /// Number of segments per cube face.
        /// </summary>
        public int segments { get { return _segments; } }

        /// <summary>
        /// Number of segments per one edge of a face.
        /// </summary>
        public int numOfSegmentsPerEdge { get { return _segments; } }

        /// <summary>
        /// Number of segments plus one.  Number of vertex indecies per edge.
        /// </summary>
        public int segmentsPlusOne { get { return _segmentsPlusOne; } }

        /// <summary>
        /// Number of vertex indecies per edge.
        /// </summary>
        public int numOfVerticesPerEdge { get { return _segmentsPlusOne; } }

        /// <summary>
        /// Number of vertex indecies per face.
        /// </summary>
        public int verticesPerFace { get { return _verticesPerFace; } }

        /// <summary>
        /// Number of quads are per face.
        /// </summary>
        public int quadsPerFace { get { return _quadsPerFace; } }

        /// <summary>
        /// Determines whether or not the texels are centered at vertex indecies.
        /// </summary>
        public bool texelsAreCenteredOfVertices { get { return _texelsAreCenteredOfVertices; } }

        /// <summary>
        /// Determines if the mesh is inside out.
        /// </summary>
        public bool isInsideOut { get { return _isInsideOut; } }

        /// <summary>
        /// Gets the meshes of the MeshSet.
        /// </summary>
        public Mesh[] meshes { get { return _meshes; } }

        /// <summary>
        /// Gets the normalized vector.  The index is the vertex index not the triangle index.
        /// </summary>
        public Vector3[,,] unitVectors { get { return _unitVectors; } }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. After disposing, _meshes is null, so
        /// RegenerateMesh must not be called.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                for (int i = 0; i < 6; i++)
                {
                    UnityEngine.Object.Destroy(_meshes[i]);
                }

                if (disposing)
                {
                    _meshes = null;
                    _unitVectors = null;
                }

                disposed = true;
            }
        }

        private bool disposed = false;

        public bool isDisposed { get { return disposed; } }


        /// <summary>
        /// Recreates the meshes.
        /// </summary>
        public void RegenerateMesh(int segments, bool texelsAreCenteredOfVertices, bool isInsideOut)
        {
            _segments = segments;
            _segmentsPlusOne = _segments + 1;
            _verticesPerFace = _segmentsPlusOne * _segmentsPlusOne;
            _quadsPerFace = _segments * _segments;

            _texelsAreCenteredOfVertices = texelsAreCenteredOfVertices;
            _isInsideOut = isInsideOut;

            // Cleared before new vertices are assigned so that old triangle indices never point
            // past a shorter vertex array.
            for (int i = 0; i < 6; i++)
            {
                _meshes[i].Clear();
            }

            // The key must hold every input that changes the generated data. All three flags feed
            // the generators below.
            meshKey key = new meshKey(segments, texelsAreCenteredOfVertices, isInsideOut);
            meshInfo meshInfo;

            if (cachedMeshes.ContainsKey(key))
            {
                meshInfo = (meshInfo)cachedMeshes[key];
            }
            else
            {
                meshInfo = new meshInfo();

                // CreateUnitVectors must run first, because every later step reads mi.unitVectors.
                // All steps read the size fields set above.
                P.X.Start("CreateUnitVectors");

                CreateUnitVectors(meshInfo);

                P.X.Next("GenerateVerticies");

                GenerateVertices(meshInfo);

                P.X.Next("GenerateTextureCoordinates");

                GenerateTextureCoordinates(meshInfo);

                P.X.Next("GenerateNormals");

                GenerateNormals(meshInfo);

                P.X.Next("GenerateTangents");

                GenerateTangents(meshInfo);

                P.X.Next("GenerateTriangles");

                GenerateTriangles(meshInfo);

                P.X.End();

                cachedMeshes.Add(key, meshInfo);
            }

            P.C.Start("Copy");

            _unitVectors = ArrayUtil<Vector3>.Copy3d(meshInfo.unitVectors);

            for (int i = 0; i < 6; i++)
            {
                _meshes[i].vertices = ArrayUtil<Vector3>.Copy(meshInfo.verticies[i]);
                _meshes[i].uv = ArrayUtil<Vector2>.Copy(meshInfo.uvs[i]);
                _meshes[i].normals = ArrayUtil<Vector3>.Copy(meshInfo.normals[i]);
                _meshes[i].tangents = ArrayUtil<Vector4>.Copy(meshInfo.tangents[i]);

                // Submesh 0 has to exist before SetTriangles targets it. Vertices are assigned
                // first so the indices are checked against the new count.
                _meshes[i].subMeshCount = 1;

                P.C.Next("Unity");

                _meshes[i].SetTriangles(meshInfo.triangles[i], 0);
            }

            P.C.End();
        }

        /// <summary>
        /// Creates the normalized vectors used to figure out the vertex positions.
        /// </summary>
        private void CreateUnitVectors(meshInfo mi)
        {
            mi.unitVectors = new Vector3[6, _segmentsPlusOne, _segmentsPlusOne];

            // segments is the divisor, so it must be positive. For segments = 2, gridX 0, 1 and 2
            // give cube coordinates -1, 0 and 1 along the first basis axis.
            var divisor = (float)_segments;

            for (int i = 0; i < 6; i++)
            {
                for (int gridY = 0; gridY < _segmentsPlusOne; gridY++)
                {
                    for (int gridX = 0; gridX < _segmentsPlusOne; gridX++)
                    {
                        Vector2 percent = new Vector2(gridX / divisor, gridY / divisor);
                        // The third basis vector offsets the grid onto its cube face. Normalizing
                        // then projects the point onto the unit sphere.
                        Vector3 pointOnUnitCube = BasisVectors.basisVectors[i, 0] * (-1 + 2 * percent.x) + BasisVectors.basisVectors[i, 1] * (-1 + 2 * percent.y) + BasisVectors.basisVectors[i, 2];
                        mi.unitVectors[i, gridX, gridY] = pointOnUnitCube.normalized;
                    }
                }
            }            
        }

        /// <summary>
        /// Row-major, with x varying fastest. For segments = 2, (1, 2) gives 2 * 3 + 1 = 7.
        /// </summary>
        public int GetVertexIndex(int i, int j)
        {
            return j * _segmentsPlusOne + i;
        }

        /// <summary>
        /// Generates the positions of the vertices.
        /// </summary>
        private void GenerateVertices(meshInfo mi)
        {
            mi.verticies = ArrayUtil<Vector3[]>.Create(6);

            for (int i = 0; i < 6; i++)
            {
                mi.verticies[i] = new Vector3[_verticesPerFace];

                for (int y = 0; y < _segmentsPlusOne; y++)
                {
                    for (int x = 0; x < _segmentsPlusOne; x++)
                    {
                        // Radius is 1, so positions equal the unit vectors. Vertices on cube edges
                        // repeat in each face's mesh.
                        mi.verticies[i][GetVertexIndex(x, y)] = mi.unitVectors[i, x, y];
                    }
                }
            }
        }

        /// <summary>
        /// Only does the square inside.  Texture mode is clampped, so unity will lock it to the edges.  So if square can have a little more precision correction
        /// before clamping, the corners will hopefully hit their specific spot.
        /// </summary>
        private void GenerateTextureCoordinates(meshInfo mi)
        {
            mi.uvs = ArrayUtil<Vector2[]>.Create(6);

            // With s segments, (uv + p) / (1 + 2p) sends 0 to 0.5/(s+1) and 1 to 1 - 0.5/(s+1),
            // which is half a texel of a texture with s+1 texels per edge. For s = 4, p = 0.125: 0
            // becomes 0.1 and 1 becomes 0.9, the centres of the first and last of five texels.
            var pixelSize = 0.5f / _segments;

            for (int i = 0; i < 6; i++)
            {
                mi.uvs[i] = new Vector2[_verticesPerFace];

                for (int y = 0; y < _segmentsPlusOne; y++)
                {
                    for (int x = 0; x < _segmentsPlusOne; x++)
                    {
                        Vector2 uvCoord = Helper.GetUVCoordinates(mi.unitVectors[i,x,y], i);

                        if (texelsAreCenteredOfVertices)
                        {
                            var vertexUVCoord = (uvCoord + new Vector2(pixelSize, pixelSize)) / (1 + 2 * pixelSize);
                            mi.uvs[i][GetVertexIndex(x, y)] = vertexUVCoord;
                        }
                        else
                        {
                            mi.uvs[i][GetVertexIndex(x, y)] = uvCoord;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Normals are the same of the unit vectors as everything is a sphere.
        /// </summary>
        private void GenerateNormals(meshInfo mi)
        {
            mi.normals = ArrayUtil<Vector3[]>.Create(6);
            
            for (int i = 0; i < 6; i++)
            {                
                mi.normals[i] = new Vector3[_verticesPerFace];

                for (int y = 0; y < _segmentsPlusOne; y++)
                {
                    for (int x = 0; x < _segmentsPlusOne; x++)
                    {
                        mi.normals[i][GetVertexIndex(x, y)] = mi.unitVectors[i, x, y];
                    }
                }
            }
        }

        /// <summary>
        /// Reference: http://www.terathon.com/code/tangent.html
        /// </summary>
        private void GenerateTangents(meshInfo mi)
        {
            mi.tangents = ArrayUtil<Vector4[]>.Create(6);

            //Little bit off to bias to next vertex and ignore starting 0,0 hack on edges.
            var pixelSize = 1.0f / _segmentsPlusOne;
            var offset = new Vector2(pixelSize, 0);

            for (int i = 0; i < 6; i++)
            {
                mi.tangents[i] = new Vector4[_verticesPerFace];
                
                var handedness = 1.0f;

                // Faces 0, 3 and 4 end with w = 1 and the others with w = -1. Unity uses the sign
                // of w for the binormal direction.
                if (i == 0 || i == 3 || i == 4)
                    handedness = -1.0f;

                for (int y = 0; y < _segmentsPlusOne; y++)
                {
                    for (int x = 0; x < _segmentsPlusOne; x++)
                    {
                        var vertexIndex = GetVertexIndex(x, y);
                        var offsetUV = Helper.GetUVCoordinates(mi.unitVectors[i, x, y], i) + offset;
                        var nextPos = Helper.FaceUVToNormalizedSphere(offsetUV.x, offsetUV.y, i);
                        // The tangent points from the vertex toward the sphere point at the
                        // u-shifted coordinate.
                        var tan = (nextPos - mi.unitVectors[i, x, y]).normalized;
                         
                        mi.tangents[i][vertexIndex] = tan;
                        
                        //Handedness.
                        mi.tangents[i][vertexIndex].w = -handedness; 
                    }
                }
            }
        }

        private void GenerateTriangles(meshInfo mi)
        {
            mi.triangles = ArrayUtil<int[]>.Create(6);

            for (int i = 0; i < 6; i++)
            {
                GenerateSubmeshTriangles(mi, i);
            }

        }


        /// <summary>
        /// Each quad writes six indices, so a face holds quadsPerFace * 6. When inside out, index1
        /// jumps forward and back so each triangle's second and third vertices trade slots, which
        /// reverses the winding and turns the face the other way. Either way index1 advances
        /// exactly 6 per quad.
        /// </summary>
        private void GenerateSubmeshTriangles(meshInfo mi, int faceIndex)
        {
            int index1 = 0;

            int length = _quadsPerFace * 2 * 3;

            mi.triangles[faceIndex] = new int[length];

            for (int j = 0; j < _segments; j++)
            {
                for (int i = 0; i < _segments; i++)
                {
                    mi.triangles[faceIndex][index1] = GetVertexIndex(i, j); //Triangle 1.
                    index1++;

                    // Inside out, the slots run k, k+2, k+1, so the triangle is stored as (i,j),
                    // (i+1,j), (i,j+1).
                    if (_isInsideOut)
                        index1++;

                    mi.triangles[faceIndex][index1] = GetVertexIndex(i, j + 1);
                    index1++;

                    if (_isInsideOut)
                        index1 -= 2;

                    mi.triangles[faceIndex][index1] = GetVertexIndex(i + 1, j);
                    index1++;

                    if (_isInsideOut)
                        index1++;

                    mi.triangles[faceIndex][index1] = GetVertexIndex(i + 1, j); //Triangle 2.
                    index1++;

                    if (_isInsideOut)
                        index1++;

                    mi.triangles[faceIndex][index1] = GetVertexIndex(i, j + 1);
                    index1++;

                    if (_isInsideOut)
                        index1 -= 2;

                    mi.triangles[faceIndex][index1] = GetVertexIndex(i + 1, j + 1);
                    index1++;

                    if (_isInsideOut)
                        index1++;
                }
            }
        }
    }
}
