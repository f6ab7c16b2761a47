//-----------------------------------------------------------------
//	ExplorerApplication.cs
//-----------------------------------------------------------------
using System.Collections;
using UnityEngine;
using Common.Xml;
using Ranger;
using Explorer;
using Explorer.Objects;
using EcmaScript;
using Precise.DefinitionNodes;

namespace Precise
{
	/// <summary>
	/// Bridges the host Explorer application and the Precise world. It builds the world, camera,
	/// renderer and two lights, and reads frame and pose link definitions from scene XML. It copies
	/// host camera, object and light state into FrameDB, PoseDB and its own lights, and evaluates
	/// world definitions at the host clock time.
	/// </summary>
	public class ExplorerApplication
	{
		/// <summary>
		/// Links a host object's rotation to a frame; s and r are passed to FrameDB.Set as its
		/// first two keys.
		/// </summary>
		public class ExplorerFrameDefinition
		{
			public ExplorerFrameDefinition(string s, string r, string systemObjectId)
			{
				this.s = s;
				this.r = r;
				this.systemObjectId = systemObjectId;
			}
			
			/// <summary>
			/// All three attributes must be non-empty; otherwise null is returned and the caller
			/// skips the element.
			/// </summary>
			public static ExplorerFrameDefinition ParseConstruct( XmlElement rootElement )
			{
				string s = XmlParser.ParseStringAttribute("s", rootElement, string.Empty);
				string r = XmlParser.ParseStringAttribute("r", rootElement, string.Empty);
				string systemObjectId = XmlParser.ParseStringAttribute("systemObjectId", rootElement, string.Empty);

				if( s != string.Empty && r != string.Empty && systemObjectId != string.Empty )
				{
					return new ExplorerFrameDefinition(s, r, systemObjectId);
				}

				return null;
			}

			public string s;
			public string r;
			public string systemObjectId;
		}

		/// <summary>
		/// Links a host object's position to a pose written with PoseDB.Set under the keys x, s and
		/// y.
		/// </summary>
		public class ExplorerPoseDefinition
		{
			public ExplorerPoseDefinition(string x, string s, string y, string systemObjectId)
			{
				this.x = x;
				this.s = s;
				this.y = y;
				this.systemObjectId = systemObjectId;
			}
			
			public static ExplorerPoseDefinition ParseConstruct( XmlElement rootElement )
			{
				string x = XmlParser.ParseStringAttribute("x", rootElement, string.Empty);
				string s = XmlParser.ParseStringAttribute("s", rootElement, string.Empty);
				string y = XmlParser.ParseStringAttribute("y", rootElement, string.Empty);
				string systemObjectId = XmlParser.ParseStringAttribute("systemObjectId", rootElement, string.Empty);

				if( x != string.Empty && s != string.Empty && y != string.Empty && systemObjectId != string.Empty )
				{
					return new ExplorerPoseDefinition(x, s, y, systemObjectId);
				}

				return null;
			}

			public string x;
			public string s;
			public string y;
			public string systemObjectId;
		}

		public ExplorerApplication(Explorer.Application explorer, int unityLayer, int unityShadowLayer)
		{
			_explorer = explorer;
			world = new World(unityLayer, unityShadowLayer);
			camera = new Camera("_dpcam");
			renderer = new Renderer();
			
			// Only depth is cleared, so this camera draws over whatever is already in the colour
			// buffer.
			renderer.unityCamera.clearFlags = CameraClearFlags.Depth;

			GameObject sunLightObject = new GameObject("_dpsun");
			_sunLight = sunLightObject.AddComponent<Light>();
			_sunLight.type = LightType.Directional;
			_sunLight.intensity = 0.5f;
			_sunLight.shadows = LightShadows.None;
			// Both lights use the world's layer mask, so they light only objects on the world's
			// layers.
			_sunLight.cullingMask = world.unityLayerMask;

			GameObject missionSpotlightObject = new GameObject("Mission Light");
			_missionLight = missionSpotlightObject.AddComponent<Light>();
			// The mission light starts off; UpdateCameraPosition copies the host mission light's
			// enabled flag on each call.
			_missionLight.enabled = false;
            _missionLight.type = LightType.Spot;
			_missionLight.intensity = 0.5f;
			_missionLight.spotAngle = 175;
			_missionLight.range = 400;
			_missionLight.shadows = LightShadows.None;
			_missionLight.cullingMask = world.unityLayerMask;

			_explorerFrameDefinitionList = new ArrayList();
			_explorerPoseDefinitionList = new ArrayList();
		}

		public static Matrix3x3 UnityQuaternionToRotationMatrix(UnityEngine.Quaternion unityQuaternion)
		{
			UnityEngine.Vector3 unityRight = unityQuaternion * UnityEngine.Vector3.right;
			UnityEngine.Vector3 unityUp = unityQuaternion * UnityEngine.Vector3.up;
			UnityEngine.Vector3 unityForward = unityQuaternion * UnityEngine.Vector3.forward;

			Matrix3x3 output = Matrix3x3.identity;
			// The columns are forward, negated right and up after the axis mapping. The mapping
			// multiplies by 1000, so normalizing brings each column back to unit length.
			output.SetColumn(0, ExplorerPositionToPrecisePosition((Vector3d)unityForward).normalized);
			output.SetColumn(1, ExplorerPositionToPrecisePosition(-(Vector3d)unityRight).normalized);
			output.SetColumn(2, ExplorerPositionToPrecisePosition((Vector3d)unityUp).normalized);

			return output;
		}

		public static Ranger.Vector3 ExplorerPositionToPrecisePosition(Vector3d unityVector3d)
		{
			// Reorders and negates axes and scales by 1000: host (1, 2, 3) becomes (-2000, 3000,
			// -1000).
			return new Ranger.Vector3(-unityVector3d.y, unityVector3d.z, -unityVector3d.x) * 1000;
		}

		public static Vector3d PrecisePositionToExplorerPosition(Ranger.Vector3 preciseVector3)
		{
			// Exact inverse of ExplorerPositionToPrecisePosition: (-2000, 3000, -1000) maps back
			// to (1, 2, 3).
			return new Vector3d(-preciseVector3.z, -preciseVector3.x, preciseVector3.y) / 1000;
		}

		public void ParseExplorerSceneDefinition(XmlElement rootElem)
		{
			//set up the uri replace tokens
			UriReplace.uriReplace["$EXPLORER.SERVERURL"] = _explorer.serverUrl;
			
			XmlElement sceneElem = rootElem.GetFirstElem("scene");
			if (sceneElem != null)
			{
				XmlElement preciseElem = sceneElem.GetFirstElem("precise");
				if (preciseElem != null)
				{
					// Becomes true only when a scene element contains a precise element; this
					// method never sets it back to false.
					enabled = true;
					// Runs after the server URL token is set, so any UriReplace.Apply during this
					// parse can resolve that token.
					world.ParseUpdate(preciseElem);
					
					// Children other than explorerFrame and explorerPose are left to
					// world.ParseUpdate. Link definitions missing an attribute are dropped without
					// notice.
					foreach (XmlElement child in preciseElem.children)
					{
						switch (child.tag)
						{
							case "explorerFrame":
								ExplorerFrameDefinition efd = ExplorerFrameDefinition.ParseConstruct(child);
								if (efd != null)
								{
									_explorerFrameDefinitionList.Add(efd);
								}
								break;
							case "explorerPose":
								ExplorerPoseDefinition epd = ExplorerPoseDefinition.ParseConstruct(child);
								if (epd != null)
								{
									_explorerPoseDefinitionList.Add(epd);
								}
								break;
						}
					}
				
				}
			}
		}
		
		public void UpdateCameraPosition(Explorer.Camera.Camera explorerCamera)
		{
			// The host camera's rotation and position are written over the Precise camera's frame
			// and pose, so this call and Camera.UpdateInput both write the same entries.
			FrameDB.Get().Set("j2000", camera.frameName, UnityQuaternionToRotationMatrix(explorerCamera.transform.rotation));
			PoseDB.Get().Set(camera.poseName, "j2000", "ssb", ExplorerPositionToPrecisePosition(explorerCamera.position));
			
			_sunLight.intensity = _explorer.sunLight.intensity;
			if (_explorer.settings.isMovieLightOn)
			{
				_sunLight.transform.rotation = UnityEngine.Quaternion.Euler(0, 90, 0);
			}
			else
			{
				// Otherwise the sun is pointed along the vector from column 3 of this transform.
				// When that vector is zero or at least 1e20 long, the previous rotation is kept.
				Ranger.Vector3 position = (Ranger.Vector3)PoseDB.Get().GetChangeTransform(camera.frameName, "ssb", "j2000", camera.poseName).GetColumn(3);
				if (position != Ranger.Vector3.zero && position.magnitude < 1e20)
				{
					_sunLight.transform.rotation = UnityEngine.Quaternion.LookRotation((UnityEngine.Vector3)position, UnityEngine.Vector3.up);
				}					//careful, if you're too far away it fails; so asserting position != Vector3.zero isn't enough
			}
			// The renderer gets whichever rotation the branches above left on the light.
			renderer.sunDirection = _sunLight.transform.rotation;
			
			_missionLight.enabled = _explorer.missionLight.enabled;
			_missionLight.intensity = _explorer.missionLight.intensity;
			_missionLight.transform.rotation = UnityEngine.Quaternion.Euler(0, 90, 0);
		}
		
		public void UpdateFramePoseDefinitions()
		{
			world.UpdateDefinitions(_explorer.clock.time);
		}
		
		public void TransferExplorerAnimationFramePoseDatabase()
		{
			foreach (ExplorerFrameDefinition efd in _explorerFrameDefinitionList)
			{
				// Objects not found by id are skipped, leaving their frame or pose entry as it
				// was.
				SystemObject systemObject = _explorer.GetObjectById(efd.systemObjectId);
				if (systemObject != null)
				{
					FrameDB.Get().Set(efd.s, efd.r, UnityQuaternionToRotationMatrix(systemObject.transform.rotation));
				}
			}
			foreach (ExplorerPoseDefinition epd in _explorerPoseDefinitionList)
			{
				SystemObject systemObject = _explorer.GetObjectById(epd.systemObjectId);
				if (systemObject != null)
				{
					// The object with id mars uses its world position; every other object uses its
					// local position.
					if (systemObject.id == "mars")
					{
						PoseDB.Get().Set(epd.x, epd.s, epd.y, ExplorerPositionToPrecisePosition(systemObject.worldPosition));
					}
					else
					{
						PoseDB.Get().Set(epd.x, epd.s, epd.y, ExplorerPositionToPrecisePosition(systemObject.localPosition));
					}
				}
			}
		}
		
		public void Render(Explorer.Camera.Camera explorerCamera)
		{
			// The MSL values are recomputed on every render, just before the world is drawn.
			UpdateMslInfo();
			renderer.Render(explorerCamera, world, camera);
		}
		
		public void DrawGUI()
		{
			renderer.DebugGUI();
		}
		
		
		private void UpdateMslInfo()
		{
			//makes the msl distance, altitude and velocity available for scripts
			//iterate through all the unityObjects. get the one with name == "rover"
			//transform it, then pull out the position and compare it with a fixed reference position.
			foreach (UnityObject uObj in world.unityObjects)
			{
				// Every object named rover is processed, so if there are several, the last one's
				// values remain.
				if (uObj.name == "rover")
				{
					uObj.UpdateTransformToFramePoseMatrix("iau_mars","mars");
					Ranger.Vector3 result = (Ranger.Vector3)uObj.mx_cc_oo.GetColumn(3);
					// mslDistance is the straight-line distance to the fixed reference point.
					// mslAltitude subtracts that point's distance from the origin from the rover's
					// own, so a rover 100 farther from the origin than the reference reads 100 in
					// any direction.
					mslDistance = (result - new Ranger.Vector3(-2488592.94375696, 2287501.90768004, -271645.948788953)).magnitude;
					mslAltitude = result.magnitude - (new Ranger.Vector3(-2488592.94375696, 2287501.90768004, -271645.948788953)).magnitude;    //distance to radius of mars center. not accurate, but a nice general idea of altitude
				}
			}
			foreach (IDefinition definition in world.definitions)
			{
				PoseDefinition pd = definition as PoseDefinition;
				if (pd == null)
				{
					continue;
				}
				// Only the pose definition with exactly these x, s and y keys supplies velocity.
				// If its node is not an animation blob item with a loaded position-velocity blob,
				// mslVelocity keeps its previous value.
				if (pd.x == "mars,descentstage_origin" && pd.s == "j2000" && pd.y == "ssb")
				{
					AnimationBlobItem abi = pd.evaluativeNode as AnimationBlobItem;
					if (abi == null)
					{
						continue;
					}
					Animation.PositionVelocityAnimationBlob pvab = abi.animationBlob as Animation.PositionVelocityAnimationBlob;
					if (pvab == null)
					{
						continue;
					}
					mslVelocity = pvab.GetVelocity(_explorer.clock.time).magnitude;
				}
			}
		}

		private Explorer.Application _explorer;
		[ExposedMember] public World world;
		public Camera camera;
		public Renderer renderer;
		
		private Light _sunLight;
		private Light _missionLight;
		
		/// <summary>
		/// Entries gathered by ParseExplorerSceneDefinition and applied by
		/// TransferExplorerAnimationFramePoseDatabase; this class only ever adds to them.
		/// </summary>
		private ArrayList _explorerFrameDefinitionList;
		private ArrayList _explorerPoseDefinitionList;

		/// <summary>
		/// Set true by ParseExplorerSceneDefinition once a precise element is found.
		/// </summary>
		public bool enabled = false;
		[ExposedMember] public double mslDistance;	//in meters, distance of the rover from a fixed reference position
		[ExposedMember] public double mslAltitude;	//in meters, the rover's distance from the mars center minus the length of the fixed reference position
		[ExposedMember] public double mslVelocity;	//in meters per second, the velocity magnitude of the descent stage origin pose in j2000 relative to the ssb

	}
}
