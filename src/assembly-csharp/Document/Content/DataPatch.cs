/*
 * Displays a textured four-cornered patch on the surface of a body. Parse reads four corner
 * coordinate pairs in degrees, turns each into a unit direction on the target body's reference
 * ellipsoid, stores metadata for scripts and starts the thumbnail download. NewGenerateMesh must
 * run next: it builds a grid mesh by spherical interpolation between the corners and then requests
 * the texture, whose download callback creates a GameObject holding that mesh, parented to the
 * body and scaled slightly outward. The GameObject's presence, found by name, is what
 * isDownloadDone reports.
 */
using System;
using System.Collections.Generic;

using Common;
using Common.Xml;
using UnityEngine;

using Explorer.Document;
using Explorer.Objects;

namespace Explorer.Document.Content
{
	/// <summary>
	/// object that contains "patch", a rectangle textured slice of a spheric body
	/// </summary>
	[Serializable]
	public class DataPatch : Content, IDownloadProgress
	{
		const double MIN_SEGMENT_SEPARATION = 0.1f;
		/// <summary>
		/// Local scale for the patch object, placing its unit-length vertices 0.1% beyond unit
		/// distance in the body's local space.
		/// </summary>
		const float DISTANCE_ABOVE_SURFACE = 1.001f;
		
		Mesh mesh;
		
		/// <summary>
		/// Held as a WeakSystemObject; the property converts to and from SystemObject by cast and
		/// assignment.
		/// </summary>
		WeakSystemObject _targetObject;
		private SystemObject targetObject
		{
			get { return (SystemObject)_targetObject; }
			set { _targetObject = value; }
		}
		
		/// <summary>
		/// Set to the id by Parse; used as the GameObject's name and as the lookup key in
		/// isDownloadDone.
		/// </summary>
		string name;
		
		double north;
		double south;
		double west;
		double east;
		
		/// <summary>
		/// Corner directions as normalized vectors from the body's centre.
		/// </summary>
		Vector3 upperLeftv3;
		Vector3 lowerLeftv3;
		Vector3 upperRightv3;
		Vector3 lowerRightv3;

		string textureURL;

		[EcmaScript.ExposedMember]
		public Vector3 centerv3
		{
			// Halfway along the great arc between the lower-left and upper-right corners.
			get { return Vector3.Slerp(lowerLeftv3, upperRightv3, 0.5f); }
		}

		[EcmaScript.ExposedMember]
		public float diagonalLength
		{
			// Longer of the two straight-line diagonals between opposite corners.
			get { return Math.Max(Vector3.Distance(lowerLeftv3, upperRightv3), Vector3.Distance(upperLeftv3, lowerRightv3)); }
		}

		DateTime _date;
		[EcmaScript.ExposedMember]
		public DateTime date
		{
			get { return _date; }
		}

		string _title;
		[EcmaScript.ExposedMember]
		public string title
		{
			get { return _title; }
		}

		string _description;
		[EcmaScript.ExposedMember]
		public string description
		{
			get { return _description; }
		}

		string _relatedUrl;
		[EcmaScript.ExposedMember]
		public string relatedUrl
		{
			get { return _relatedUrl; }
		}
	
		Texture2D _thumbnail;
		[EcmaScript.ExposedMember]
		public Texture2D thumbnail
		{
			get { return _thumbnail; }
		}

		GameObject gO;

		public DataPatch(string id, Document parentDocument, SystemObject targetObject, string textureURL, string name)
			: base(id, parentDocument)
		{
			this.targetObject = targetObject;
			this.textureURL = textureURL;
		}
		
		public static DataPatch Parse(XmlElement rootElem, Document document)
		{
			Vector2 loc;
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			loc = XmlParser.ParseVector2Attribute("upperLeft", rootElem, Vector2.zero);
			// Components are swapped so the attribute's second value is passed first into the
			// lat/lon conversion below.
			Vector2 upperLeft = new Vector2(loc.y, loc.x);
			loc = XmlParser.ParseVector2Attribute("lowerLeft", rootElem, Vector2.zero);
			Vector2 lowerLeft = new Vector2(loc.y, loc.x);
			loc = XmlParser.ParseVector2Attribute("upperRight", rootElem, Vector2.zero);
			Vector2 upperRight = new Vector2(loc.y, loc.x);
			loc = XmlParser.ParseVector2Attribute("lowerRight", rootElem, Vector2.zero);
			Vector2 lowerRight = new Vector2(loc.y, loc.x);

			string targetBodyId = XmlParser.ParseStringAttribute("targetBody", rootElem, string.Empty);

			string dateString = XmlParser.ParseStringAttribute("date", rootElem, string.Empty);

			// The date is expected as three numeric parts joined by '-', in year, month, day
			// order; a missing attribute gives a single part and indexing the second part throws.
			string[] parsedDateString = dateString.Split(new char[] { '-' });
			DateTime Date = new DateTime(int.Parse(parsedDateString[0]), int.Parse(parsedDateString[1]), int.Parse(parsedDateString[2]));

			string textureUrl = XmlParser.ParseUrlAttribute("texUrl", rootElem, string.Empty);
			string thumbnailUrl = XmlParser.ParseUrlAttribute("thumbnailUrl", rootElem, string.Empty);

			string Title = XmlParser.ParseUrlAttribute("title", rootElem, string.Empty);
			string Description = XmlParser.ParseUrlAttribute("description", rootElem, string.Empty);
			string RelatedUrl = XmlParser.ParseUrlAttribute("relatedUrl", rootElem, string.Empty);

			// Degrees are converted to radians and altitude is 0; normalizing keeps only the
			// direction from the centre.
			Vector3d upperLeftv3 = Application.Get().GetObjectById(targetBodyId).GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d(upperLeft.x * Mathf.Deg2Rad, upperLeft.y * Mathf.Deg2Rad, 0)).normalized;
			Vector3d lowerLeftv3 = Application.Get().GetObjectById(targetBodyId).GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d(lowerLeft.x * Mathf.Deg2Rad, lowerLeft.y * Mathf.Deg2Rad, 0)).normalized;
			Vector3d upperRightv3 = Application.Get().GetObjectById(targetBodyId).GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d(upperRight.x * Mathf.Deg2Rad, upperRight.y * Mathf.Deg2Rad, 0)).normalized;
			Vector3d lowerRightv3 = Application.Get().GetObjectById(targetBodyId).GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d(lowerRight.x * Mathf.Deg2Rad, lowerRight.y * Mathf.Deg2Rad, 0)).normalized;
			
			DataPatch patch = new DataPatch(id, document, Application.Get().GetObjectById(targetBodyId), textureUrl, "dataPatch");
			
			patch.upperLeftv3 = (Vector3)upperLeftv3;
			patch.lowerLeftv3 = (Vector3)lowerLeftv3;
			patch.upperRightv3 = (Vector3)upperRightv3;
			patch.lowerRightv3 = (Vector3)lowerRightv3;

			patch._date = Date;
			patch._title = Title;
			patch._description = Description;
			patch._relatedUrl = RelatedUrl;

			// The patch's name is its id, so the GameObject created later carries the id.
			patch.name = id;
			
			// The thumbnail stays null until ThumbnailDownloaded runs.
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, thumbnailUrl, null, patch.ThumbnailDownloaded, null, 3, false);

			return patch;
		}
		
		[EcmaScript.ExposedFunction]
		public void NewGenerateMesh()
		{
			// 30 divisions per side give 31 × 31 = 961 vertices and 30 × 30 × 2 = 1800 triangles.
			int divisions = 30;

			mesh = new Mesh();
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();

			for (int i = 0; i <= divisions; ++i)
			{
				for (int j = 0; j <= divisions; ++j)
				{
					Vector3 leftmostPoint = Vector3.Slerp(lowerLeftv3, lowerRightv3, (float)i / divisions);
					Vector3 rightmostPoint = Vector3.Slerp(upperLeftv3, upperRightv3, (float)i / divisions);
					// i moves along the lower and upper edges, j moves between the two edge
					// points; vertex (i, j) lands at index i × 31 + j with UV (i / 30, j / 30).
					Vector3 point = Vector3.Slerp(leftmostPoint, rightmostPoint, (float)j / divisions);
					vertices.Add(point);
					uv.Add(new Vector2(((float)i / divisions), ((float)j / divisions)));
				}
			}
			
			mesh.vertices = vertices.ToArray();
			mesh.uv = uv.ToArray();
			vertices.Clear();
			vertices = null;
			uv.Clear();
			uv = null;
			
			// Two triangles of three indices each per grid cell.
			int[] triangles = new int[divisions * divisions * 2 * 3]; 
			for (int i = 0; i < divisions; ++i)
			{ 
				for (int j = 0; j < divisions; ++j)
				{
					// Cell (i, j) uses a = i × 31 + j, b = a + 1, c = a + 31, d = c + 1 as
					// triangles (a, b, c) and (c, b, d); cell (0, 0) gives 0, 1, 31 and 31, 1, 32.
					triangles[(i * divisions + j) * 6 + 0] = (i * (divisions + 1) + j);
					triangles[(i * divisions + j) * 6 + 1] = (i * (divisions + 1) + j + 1);
					triangles[(i * divisions + j) * 6 + 2] = ((i + 1) * (divisions + 1) + j);
					triangles[(i * divisions + j) * 6 + 3] = ((i + 1) * (divisions + 1) + j);
					triangles[(i * divisions + j) * 6 + 4] = (i * (divisions + 1) + j + 1);
					triangles[(i * divisions + j) * 6 + 5] = ((i + 1) * (divisions + 1) + j + 1);
				} 
			} 
			
			mesh.triangles = triangles;
			
			// Recomputed after the triangles are assigned, since both depend on them.
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();

			// A .unity3d suffix is loaded as an asset bundle; any other URL is read as an image.
			if(textureURL.EndsWith(".unity3d"))
			{
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, textureURL, null, TextureDownloadedAsAsset, null, 3, false);
			}
			else
			{		
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, textureURL, null, TextureDownloadedAsImage, null, 3, false);
			}
		}
		
		private void TextureDownloadedAsImage(Download download, WWW webObject)
		{
			// The object only exists once the texture has arrived, and it relies on the mesh
			// already built by NewGenerateMesh.
			gO = new GameObject(name);
			
			MeshFilter meshFilter = gO.AddComponent(typeof(MeshFilter)) as MeshFilter;
			meshFilter.mesh = mesh;
			
			MeshRenderer meshRenderer = gO.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			meshRenderer.material = (new Material(Shader.Find("Transparent/VertexLit")));
			meshRenderer.material.SetColor("_SpecColor", Color.black);
			meshRenderer.material.mainTexture = webObject.texture;
			
			// Zero local position and rotation keep the vertices in the body's local frame, so the
			// patch moves with the body.
			gO.transform.parent = targetObject.transform;
			gO.transform.localPosition = Vector3.zero;
			gO.transform.localScale = Vector3.one * DISTANCE_ABOVE_SURFACE;
			gO.transform.localEulerAngles = Vector3.zero;
		}

		private void TextureDownloadedAsAsset(Download download, WWW webObject)
		{
			gO = new GameObject(name);
			
			AssetBundle aB = webObject.assetBundle;

			MeshFilter meshFilter = gO.AddComponent(typeof(MeshFilter)) as MeshFilter;
			meshFilter.mesh = mesh;
			
			MeshRenderer meshRenderer = gO.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			meshRenderer.material = (new Material(Shader.Find("Transparent/VertexLit")));
			meshRenderer.material.SetColor("_SpecColor", Color.black);
			string[] parseTexUrl = textureURL.Split(new char[] { '/' });
			// The texture inside the bundle is named after the last URL segment up to its first
			// dot: a URL ending in patch.unity3d loads patch.
			meshRenderer.material.mainTexture = aB.Load(parseTexUrl[parseTexUrl.Length - 1].Split(new char[] { '.' })[0], typeof(Texture2D)) as Texture2D;
			
			gO.transform.parent = targetObject.transform;
			gO.transform.localPosition = Vector3.zero;
			gO.transform.localScale = Vector3.one * DISTANCE_ABOVE_SURFACE;
			gO.transform.localEulerAngles = Vector3.zero;

			// Unload(false) releases the bundle while keeping the texture already loaded from it.
			aB.Unload(false);
		}

		private void ThumbnailDownloaded(Download download, WWW webObject)
		{
			_thumbnail = webObject.texture;
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// The GameObject is destroyed whatever the disposing flag; the target reference is
				// dropped only when disposing.
				if (gO != null) GameObject.Destroy(gO);
				if (disposing)
				{
					targetObject = null;
				}
			}
			
			base.Dispose(disposing);
		}


		[EcmaScript.ExposedFunction]
		public void DestroyGameObject()
		{
			if (gO != null)
			{
				GameObject.Destroy(gO);
				// Clearing the field keeps Dispose from destroying it again.
				gO = null;
			}
		}

		[EcmaScript.ExposedMember]
		public bool isDownloadDone
		{
			get
			{
				// True once any active object with this name exists, which for this patch happens
				// when a texture callback has run.
				return GameObject.Find(name) != null;
			}
		}

		[EcmaScript.ExposedMember]
		public float downloadProgress
		{
			get
			{
				// Only the texture download is reported; the thumbnail is not included.
				return DownloadManager.Get().GetDownloadProgress(textureURL);
			}
		}

		[EcmaScript.ExposedMember]
		public float alpha
		{
			// Requires the GameObject from a texture callback; the setter keeps red, green and
			// blue and replaces only alpha.
			get { return gO.renderer.material.color.a; }
			set { gO.renderer.material.color = new Color( gO.renderer.material.color.r, gO.renderer.material.color.g, gO.renderer.material.color.b, value ); }
		}
	}
}
