/*
 * Reads the dataset value under the cursor. CheckForData walks from the active camera's closest
 * object up through its parents and picks the first one that carries a data map. DataReadAt takes
 * a color that encodes longitude and latitude as two 16-bit pairs, turns it into a point on the
 * object's reference ellipsoid, snaps it to a cube-sphere face grid, and maps that to a 1440x720
 * equirectangular pixel whose color it stores. The exposed value properties translate that stored
 * color through the data map and the value definition vD, so readingObject must be set before
 * DataReadAt or those getters run.
 */
using UnityEngine;

using System;

using EcmaScript;
using Explorer.Camera;
using Explorer.Document.Content;
using Explorer.Objects;
using CubeSphere;
using Common.Geometry;

namespace Explorer
{
	public class DataReader {

		public DataReader() { }
		static DataReader instance = null;
		public static DataReader Get() {
			if (instance == null)
				instance = new DataReader();

		    return instance;
		}

		private float dataWidth = 1440;
		private float dataHeight = 720;

		private UnityEngine.Color _backgroundColor = new UnityEngine.Color(0,0,0,1);
		public UnityEngine.Color backgroundColor {
			get {
				return _backgroundColor;
			}
		}

		[ExposedMember]
		public bool isEnabled = false; // User selectable flag

		[ExposedMember]
		public bool readingData = false; // If the data reader is on a dataset

		[ExposedMember]
		public bool dataFound = false;

		private Color dataPixelColor;
		[ExposedMember]
		public string valueString { get { return GetDataMap().GetValueFromColor(dataPixelColor, vD); } }

		[ExposedMember]
		public Color valueColor { get { return GetDataMap().GetColorFromColor(dataPixelColor, vD); } }

		[ExposedMember]
		public Color valueColorAquarius { get { return GetDataMap().GetAquariusColorFromColor(dataPixelColor, vD); }  }

		[ExposedMember]
		public float normalizedCursorPosition { get { return GetDataMap().GetCursorPositionFromColor(dataPixelColor, vD); } }

		[ExposedMember]
		public float normalizedCursorPositionAquarius { get { return GetDataMap().GetAquariusCursorPositionFromColor(dataPixelColor, vD); } }

		WeakSystemObject _readingObject;
		public SystemObject readingObject {
			get {
				return _readingObject;
			}
			set {
				_readingObject = value;
			}
		}

		[ExposedFunction]
		public bool CheckForData() {
			if (!isEnabled)
				return false;

			// Climbing the parents means a dataset on a parent body is found when the closest
			// object has none. If nothing is found, readingData and readingObject keep their
			// previous values.
			SystemObject closestObject = CameraManager.Get().activeCamera.closestObject;

			for (SystemObject o = closestObject; o != null; o = o.parent) {
				if (DatasetExistsOnObject(o)) {
					readingData = true;
					readingObject = o;
					return readingData;
				}
			}
			return false;
		}


		private bool DatasetExistsOnObject(SystemObject obj) {
			// A mesh data body takes precedence: when one exists, the real spheroid's dataset is
			// not checked, even if the mesh body has no map.
			if (obj.GetMeshDataBody() != null){
				if (obj.GetMeshDataBody().dataMap != null)
					return true;
			}
			else if (obj.GetRealSpheroidBody() != null){
				if (obj.GetRealSpheroidBody().dataset != null){
					return true;
				}
			}
			return false;
		}

		private static bool IsNormalized(Vector3 vector) {
			Vector3 norm = vector.normalized;
			if (Mathf.Approximately(norm.x, vector.x) && Mathf.Approximately(norm.y, vector.y) && Mathf.Approximately(norm.z, vector.z)) {
				return true;
			}
			return false;
		}

		public void DataReadAt(UnityEngine.Color lonLatColor) {

			if (!isEnabled)
				return;

			// An exact match with opaque black means no surface is under the cursor.
			if (lonLatColor == backgroundColor){
				dataFound = false;
				return;
			}

			// value color has a range of 0-255
			float lon = (lonLatColor.r * 256 + lonLatColor.g) * 255 / 65536f;
			float lat = (lonLatColor.b * 256 + lonLatColor.a) * 255 / 65536f;

			// Turns the fraction into degrees: shift by half a turn, mirror, scale to -180..180,
			// then negate. Example: 0.25 becomes 0.75, then 0.25, then 90, then -90, then 90
			// degrees.
			lon = Mathf.Repeat(lon + 0.5f, 1);
			lon = 1 - lon;
			lon *= 360;
			lon -= 180;
			lon = -lon; // We need to reverse this for our dataset values
			// The latitude fraction maps linearly from 0..1 to -90..90 degrees; 0.5 gives the
			// equator.
			lat *= 180;
			lat -= 90;

			ReferenceEllipsoid refEll = readingObject.GetSpheroidBody().referenceEllipsoid;
			// Computed coordinates with known accuracies:
			Vector3 dataPos = (Vector3)refEll.CentricLatLonAltToCentricVector(new Vector3d(Mathf.Deg2Rad * -lat, Mathf.Deg2Rad * lon, 0));
			// Only the direction matters for the face lookup, so the ellipsoid point is
			// normalized.
			dataPos = dataPos.normalized;

			int face = CubeSphere.Helper.GetFaceIndex(dataPos);
			Vector2 faceUV = CubeSphere.Helper.GetUVCoordinates(dataPos, face);

			// HACK
			// Super sample the data so we can encapsulate neighborhods of the pixel mouse-over point.
			faceUV[0] = Mathf.Round(faceUV[0] * 512) / 512;
			faceUV[1] = Mathf.Round(faceUV[1] * 512) / 512;

			// The snapped face UV is turned back into a unit direction, so every cursor position
			// inside one 1/512 grid cell reads the same data pixel. Example: U 0.3 becomes 154/512
			// ≈ 0.3008.
			Vector3 UVChance = Helper.FaceUVToNormalizedSphere(faceUV[0],faceUV[1],face);
			int[] pixel = GetPoint(UVChance);

			// Any exception during the lookup is caught and logged with the object's id, and
			// dataPixelColor and dataFound keep their old values.
			try {
				if (GetDataMap() != null){
					dataPixelColor = GetDataMap().CheckPixel(pixel[0], pixel[1]);

					// A nonzero red channel counts as no data; only a pixel whose red is exactly 0
					// sets dataFound.
					if (dataPixelColor.r != 0){ // Don't do transparency;
						dataFound = false;
					}
					else {
						dataFound = true;
					}
				}
			} catch {
				Console.Log("Null ref caught in data reader at: " + readingObject.id);
			}
		}

		[ExposedMember]
		public Explorer.Document.Content.ValueDefinition vD;

		/// <summary>
		/// Tries the mesh body's map first, then the spheroid's dataset map, and a null reference
		/// in either chain falls through to the next try. If a mesh body exists, its map is
		/// returned even when that map is null.
		/// </summary>
		private DataMap GetDataMap() {
			try {
				return readingObject.GetMeshDataBody().dataMap;
			} catch {
			}

			try {
				return readingObject.GetSpheroidBody().dataset.dataMap;
			} catch {
			}

			return null;
		}

		// Distorts the world vector from camera, returning a pnt in dataspace
		private int[] GetPoint(Vector3 vector) {
			vector = vector.normalized;

			// Scaling by the spheroid root object's local scale means a non-uniformly scaled body
			// shifts the latitude that is read.
			vector = Vector3.Scale(vector, readingObject.GetRealSpheroidBody().objectSet.rootGameObject.transform.localScale);
			//scale to match distortion. There should probably be a transform
			// or parent-child relationship between the data sets and the 
			//main spheroid that will ensure this always happens, not here.

			float x = Mathf.Atan2(vector[2], vector[0])+Mathf.PI/2;
			x = Mathf.Repeat(x, 2*Mathf.PI);

			x /= 2*Mathf.PI;
			int u = Mathf.RoundToInt(x * dataWidth);

			// Latitude: asin(y) is mapped so the north pole is row 0 and the south pole row 720;
			// y=0 gives row 360.
			float y = 1 - (Mathf.Asin(vector[1]) / Mathf.PI + 0.5f);
			int v = Mathf.RoundToInt(y * dataHeight);
			
			int[] result = new int[]{u,v};
			
			return result;
		}
	}
}
