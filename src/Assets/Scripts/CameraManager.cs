/*
 * Keeps one shared set of explorer cameras in two stores: an array that keeps insertion order for
 * index lookups and enumeration, and a dictionary keyed by camera id. AddCamera and RemoveCamera
 * update both. The script-exposed CreateCamera and DeleteCamera go through them and refuse to
 * replace or delete the camera whose id is "main". It also holds the active camera reference, a
 * screenshot call, and script-visible wrappers around Common.Recorder's recording state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EcmaScript;
using Explorer.Camera;

namespace Explorer
{
	public class CameraManager : System.Collections.IEnumerable {

		#region Construction

		/// <summary>
		/// Private; the single instance is created lazily on the first call to Get.
		/// </summary>
		CameraManager()
		{
			_cameraList = ArrayUtil<Explorer.Camera.Camera>.Create(0);
			cameraLibrary = new Dictionary<string, Explorer.Camera.Camera>();
		}

		static CameraManager instance = null;
		
		public static CameraManager Get()
		{
			if(instance == null)
				instance = new CameraManager();
			
			return instance;
		}
		#endregion

		public Explorer.Camera.Camera[] cameraList{
			get{
				return _cameraList;
			}
		}

		#region Enumerator

		public IEnumerator GetEnumerator()
		{
			return _cameraList.GetEnumerator();
		}
		#endregion

		private Explorer.Camera.Camera[] _cameraList;

		private Dictionary<string,Explorer.Camera.Camera> cameraLibrary;

		[ExposedFunction]
		public Explorer.Camera.Camera GetCameraByIndex(int index) {
			// An out-of-range index returns null instead of throwing.
			if (index < 0 || index >= _cameraList.Length)
				return null;
			
			return _cameraList[index];
		}

		[ExposedFunction]
		public Explorer.Camera.Camera GetCameraById(string id) {
			if (!cameraLibrary.ContainsKey(id))
				return null;
			
			return cameraLibrary[id];
		}

		public void			AddCamera(Explorer.Camera.Camera camera) 
		{
			// A duplicate id overwrites the dictionary entry but still appends a second entry to
			// the array.
			ArrayUtil<Explorer.Camera.Camera>.Add(ref _cameraList, camera);

			cameraLibrary[camera.id] = camera;
		}
		
		public void 		RemoveCamera(Explorer.Camera.Camera camera)
		{
			if (camera != null) {
				ArrayUtil<Explorer.Camera.Camera>.Remove(ref _cameraList, camera);

				// Removal from the dictionary goes by id, so it drops whichever camera is
				// currently stored under that id.
				if (cameraLibrary.ContainsKey(camera.id)) {
					cameraLibrary.Remove(camera.id);
				}
			}
		}

		[ExposedFunction]
		public Explorer.Camera.Camera CreateCamera(string id) {
			// Only "main" is protected, and only once it exists; any other id that is already
			// taken gets its dictionary entry replaced by the new camera.
			if (id == "main" && GetCameraById(id) != null) {
				Console.Get().Write("Cannot replace main camera!", false);
				return null;
			}

			// Each new camera starts on the up axis at a fixed distance, rotated 90 degrees about
			// X.
			Explorer.Camera.Camera camera = new Explorer.Camera.Camera(id, Vector3d.up*1.083626e+10, UnityEngine.Quaternion.Euler(90f, 0f, 0f));
			AddCamera(camera);
			return camera;
		}

		[ExposedFunction]
		public void DeleteCamera(string id) {
			if (id == "main") {
				Console.Get().Write("Cannot replace main camera!", false);
				return;
			}

			Camera.Camera camera = GetCameraById(id);
			if (camera != null) {
				RemoveCamera(camera);
			}
		}

		#region Active camera

		[ExposedFunction]
		public void TakeScreenshot(string fileName) {
			UnityEngine.Application.CaptureScreenshot(fileName);
		}

		/// <summary>
		/// Assigned by callers; RemoveCamera and DeleteCamera leave it unchanged.
		/// </summary>
		public Explorer.Camera.Camera activeCamera;

		#endregion

		#region Recording

		[ExposedMember]
		public bool isRecording {
			get { return Common.Recorder.isRecording; }
		}

		[ExposedMember]
		public string recordingPath {
			get { return Common.Recorder.path; }
			set { Common.Recorder.path = value; }
		}

		[ExposedMember]
		public int recordingFrameCount {
			get { return Common.Recorder.recordingFrameCounter; }
		}

		[ExposedMember]
		public int recordingStartFrame {
			get { return Common.Recorder.recordingStartFrame; }
			set { Common.Recorder.recordingStartFrame = value; }
		}

		[ExposedFunction]
		public void StartRecording(float frameRate)
		{
			if (!Common.Recorder.isRecording) {
				// Turns the frame rate into a per-frame interval, e.g. 25 fps gives 0.04 s. A call
				// made while recording is already running does nothing.
				Common.Recorder.StartRecording("frame", 1.0f / frameRate);
				Console.Get().Write("Started recording.", false);
			}
		}

		[ExposedFunction]
		public void StopRecording()
		{
			if (Common.Recorder.isRecording) {
				Common.Recorder.StopRecording();
				Console.Get().Write("Stopped recording.", false);
			}
		}

		#endregion
	}
}
