/*
 * Builds ribbon-shaped fins over the "earth" object from an XML definition and textures each fin
 * with a downloaded image. CreateDataFins queues the XML download, and OnFinDefinitionDownloaded
 * turns every hurricane element into lat/lon points on the earth body's reference ellipsoid. It
 * then constructs a DataFin for each element and calls GenerateFinMesh on it. GenerateFinMesh
 * builds a double-sided strip from the points, parents it under the earth GameObject and queues
 * the texture download. OnFinTextureDownloaded adds the renderer once the texture arrives. Dispose
 * destroys the GameObject and mesh.
 */
using System;
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// circular fin being displayed
	/// </summary>	
	public class DataFin: Component
	{	
		/************************************************************
		 * Constants
		 ***********************************************************/
		
		// length of the fin, a value of 1.1 means it will extend 10% longer from the center
		override public string TypeName() {return "DataFin";}
		/// <summary>
		/// Because every point is normalized first, the fin spans radius 1.0 to 1.05 in the earth's
		/// local space.
		/// </summary>
		const float RELATIVE_HEIGHT = 1.05f;
		
		/************************************************************
		 * GameObjects
		 ***********************************************************/
		private GameObject finGO;
		
		private Mesh mesh;
		
		/************************************************************
		 * Inheritance
		 ***********************************************************/
		
		/// <summary>
		/// The Object being rotated relative to.
		/// </summary>
		private WeakSystemObject _targetObject;
		/// <summary>
		/// Stored through a WeakSystemObject cast; in this class it is only cleared in Dispose.
		/// </summary>
		private SystemObject targetObject { 
			get { return (SystemObject)_targetObject; } 	
			set { _targetObject = (WeakSystemObject) value; }	
		}
		
		private Vector3[] points;
				
		private string finURL;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Explorer.Objects.DataFin"/> class.
		/// </summary>
		/// <param name='parent'>
		/// Parent.
		/// </param>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		public DataFin (SystemObject parent, string id, Vector3[] points, string finURL, Document.Content.DataPatch dataPatch) : base(parent, id)
		{			
			this.points = points;
			this.finURL = finURL;
		}

		/// <summary>
		/// Generates visibile contents for this DataFin.
		/// </summary>
		[ExposedFunction]
		public void GenerateFinMesh()
		{			
			// Counts segments between consecutive points, not triangles; each segment becomes one
			// quad per side. Example: 4 points give 3 segments, 8 vertices and 36 indices (3
			// segments x 2 sides x 6). At least one point is required, because an empty array
			// makes the sizes below negative and throws.
			int numTriangles = points.Length - 1;
				
			Vector3[] verts = new Vector3[(numTriangles * 2) + 2];			
			int[] triangles = new int[6 * numTriangles * 2];			
			
			Vector2[] UVs = new Vector2[verts.Length];
			
			int uvID = 0;
			// Even slots hold the inner edge and odd slots the outer edge; uvID walks the points.
			// U runs 0..1 along the strip (3 points give 0, 0.5, 1), and V is 0 inside and 1
			// outside.
			for(int i = 0; i < verts.Length; i+=2)
			{
				verts[i] = points[uvID];
				// Normalizing discards the ellipsoid radius so every fin starts on the unit
				// sphere.
				verts[i].Normalize();							
				verts[i+1] = verts[i] * RELATIVE_HEIGHT;
				
				UVs[i] = new Vector2((float)uvID/(float)numTriangles, 0);
				UVs[i+1] = new Vector2((float)uvID/(float)numTriangles, 1);
				
				uvID++;				
			}
			
			// add all the triangles defining the border, one set of square face going cw, another going ccw
			int tri = 0;
			// The tri cursor carries over, so the first pass fills indices 0..6n-1 and the second
			// fills 6n..12n-1 with the same quads in the opposite winding, making the fin visible
			// from both sides.
			for( int i = 0; i < numTriangles; i++)
				tri = MakeSquareCW(triangles, i * 2, i * 2 + 1, i * 2 + 2, i * 2 + 3, tri);
			
			for( int i = 0; i < numTriangles; i++)
				tri = MakeSquareCCW(triangles, i * 2, i * 2 + 1, i * 2 + 2, i * 2 + 3, tri);
			
			// generate the mesh from the border to the fin
			Mesh coneMesh = new Mesh();
			
			coneMesh.Clear();
			coneMesh.vertices = verts;
			coneMesh.triangles = triangles;
			// Normals are computed only after the triangles are assigned.
			coneMesh.RecalculateNormals();
			coneMesh.uv = UVs;
						
			mesh = coneMesh;
							
			// Identity local transform under the "earth" GameObject, so the vertices are read in
			// earth space; GameObject.Find returns null if no such object exists.
			finGO = new GameObject(id);
			finGO.transform.parent = GameObject.Find("earth").transform;
			finGO.transform.localPosition = Vector3.zero;
			finGO.transform.localEulerAngles = Vector3.zero;
			finGO.transform.localScale = Vector3.one;
						
			MeshFilter meshFilter = finGO.AddComponent(typeof(MeshFilter)) as MeshFilter;
			meshFilter.mesh = coneMesh;
			
			Console.Log(finURL, false);
			
			// Until this download finishes the fin has a MeshFilter but no MeshRenderer, so
			// nothing is drawn.
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, 
			                                  DownloadPriority.High, 
			                                  finURL,
			                                  null,
			                                  new DownloadDoneDelegate(OnFinTextureDownloaded),
			                                  null,
			                                  3,
			                                  false);
			
			
		}				
		public void OnFinTextureDownloaded(Download download, WWW webObject)
		{
			// Each fin gets its own new Material with the downloaded texture as the main texture.
			MeshRenderer finRenderer = finGO.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			
			finRenderer.material = new Material(Shader.Find("Cyclones/Cyclone Fin"));
			finRenderer.material.mainTexture = webObject.texture;
									
		}	
		/************************************************************
		* Disposable
		************************************************************/		
		protected override void Dispose(bool disposing)
		{
			// Unity objects are destroyed on either path; managed references are cleared only when
			// disposing is true.
			if (!disposed)
			{
				GameObject.Destroy(finGO);
				GameObject.Destroy(mesh);
				
				if (disposing)
				{
					targetObject = null;
					points = null;
				}
			}
			
			base.Dispose(disposing);
		}
				
		/************************************************************
		* Xml Parsing
		************************************************************/
		[ExposedFunction]
		public static void CreateDataFins(string xmlUrl)
		{
            DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.High, xmlUrl, null, new DownloadDoneDelegate(OnFinDefinitionDownloaded), null, 3, false);
            
		}
		private static void OnFinDefinitionDownloaded(Download download, WWW webObject)
		{
			// Every fin is parented to the object with id "earth", and its spheroid body supplies
			// the ellipsoid used for the conversion.
			SystemObject parentSystemObject = Application.Get().GetObjectById("earth");
			SpheroidBody body = parentSystemObject.GetRealSpheroidBody();
			XmlElement xmlData = XmlParser.Parse(webObject.text,DownloadManager.Get().GetURL(webObject), false);
			
			if( xmlData.HasElem("dataset"))
			{
				XmlElement dataset = xmlData.GetFirstElem("dataset");
				
				// Each hurricane element under the first dataset yields one fin.
				if(dataset["hurricane"] != null)
				{
					foreach(XmlElement hurricaneItem in dataset["hurricane"])
					{
						// A missing count defaults to 0, which leaves an empty point array for
						// GenerateFinMesh.
						int numSlices = XmlParser.ParseIntAttribute("numOfSlicePoints", hurricaneItem, 0);
						Vector3[] points = new Vector3[numSlices];
						
						// convert the points from lat lon to vector3
						for(int i=0; i<numSlices; i++)
						{
							// Attributes are named per index, e.g. pt0Lat and pt0Lon, and hold
							// degrees; a missing one reads as 0.
							float lat = XmlParser.ParseFloatAttribute("pt"+i.ToString()+"Lat", hurricaneItem, 0);
							float lon = XmlParser.ParseFloatAttribute("pt"+i.ToString()+"Lon", hurricaneItem, 0);
							
							// Degrees are converted to radians at altitude 0, and the
							// double-precision result is narrowed to Vector3.
							points[i] = (Vector3)body.referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d(lat  * Mathf.Deg2Rad, lon * Mathf.Deg2Rad,0));
							
						}	
						// A missing id or url becomes an empty string.
						new DataFin(parentSystemObject, XmlParser.ParseStringAttribute("id", hurricaneItem, string.Empty), points, XmlParser.ParseUrlAttribute("url", hurricaneItem, string.Empty), null).GenerateFinMesh();
					}
				}	
			}
		}
		
		/************************************************************
		 * Helper functions for mesh generation
		 ***********************************************************/
		
		/// <summary>
		/// Makes a square, facing as if you rotated ccw around the pole
		/// </summary>
		/// <param name='triangles'>
		/// Triangles.
		/// </param>
		/// <param name='a'>
		/// A.
		/// </param>
		/// <param name='b'>
		/// B.
		/// </param>
		private static int MakeSquareCW(int[] triangles, int a, int b, int c, int d, int current)
		{						
			// Emits triangles (c,b,a) and (b,c,d), where a/b are the inner/outer vertices of one
			// point and c/d those of the next; it returns the advanced cursor.
			triangles[current] = c;
			current++;
			triangles[current] = b;
			current++;
			triangles[current] = a;
			current++;
			
			triangles[current] = b;
			current++;
			triangles[current] = c;
			current++;
			triangles[current] = d;
			current++;
			
			return current;
		}		
		private static int MakeSquareCCW(int[] triangles, int a, int b, int c, int d, int current)
		{						
			// Same quad as MakeSquareCW with reversed winding: (c,a,b) and (b,d,c).
			triangles[current] = c;
			current++;
			triangles[current] = a;
			current++;
			triangles[current] = b;
			current++;
			
			triangles[current] = b;
			current++;
			triangles[current] = d;
			current++;
			triangles[current] = c;
			current++;
			
			return current;
		}

	}
}
