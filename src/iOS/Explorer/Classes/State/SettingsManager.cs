/*
 * Collects display, camera, lighting and audio settings behind one shared instance whose exposed
 * members script code reads and writes. Apart from a few plain fields, the properties forward
 * every access to Unity statics or to the main camera's settings object, and they keep no copy of
 * their own. EncodeState packs nine of these settings into a string, and DecodeState applies such
 * a string by slicing fixed widths in the same order. forceFullScreen gates each window-mode
 * change back to windowed mode.
 */
using UnityEngine;
using System;

namespace Explorer
{
	public class SettingsManager
	{
		/// <summary>
		/// Private constructor; instances come only from Get.
		/// </summary>
		private SettingsManager()
		{
		}
		
		/// <summary>
		/// Set by the first Get call and kept for the rest of the run.
		/// </summary>
		private static SettingsManager instance = null;

		/// <summary>
		/// Creates the instance on first use and returns the same one afterwards.
		/// </summary>
		public static SettingsManager Get()
		{
			if (instance == null)
			{
				instance = new SettingsManager();
			}

			return instance;
		}

		/// <summary>
		/// Zero by default. In that case, switching isFullScreen on picks an entry from
		/// Screen.resolutions instead of this size.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int initialDesktopWidth;

		[EcmaScript.ExposedMember]
		public int initialDesktopHeight;

		/// <summary>
		/// Window size restored by the isFullScreen setter when it leaves fullscreen.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int startupDesktopWidth = 990;

		[EcmaScript.ExposedMember]
		public int startupDesktopHeight = 630;

		/// <summary>
		/// Makes the windowed setters no-ops, and makes both SetFullScreen methods return true
		/// without resizing.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool forceFullScreen;

		[EcmaScript.ExposedMember]
		public string multimediaFilter = "featured";

		[EcmaScript.ExposedMember]
		public string 	viewMode		= string.Empty;

		[Obsolete]
		[EcmaScript.ExposedMember]
		public int animationBufferCount;
		
		/// <summary>
		/// The field order here is the contract with DecodeState. The string is the "D" marker,
		/// then maxTextureSize, four display booleans, two floats and two light booleans, then "!".
		/// </summary>
		[EcmaScript.ExposedFunction]
		public string EncodeState()
		{
			var result								= "D" ;
			result += Common.BasicTypeEncoding.Encode(maxTextureSize);
			result += Common.BasicTypeEncoding.Encode(doShowLabels);
		  	result += Common.BasicTypeEncoding.Encode(doShowOrbitLines);
		  	result += Common.BasicTypeEncoding.Encode(doShowTrails);
		  	result += Common.BasicTypeEncoding.Encode(doShowViewFrustrums);
		  	result += Common.BasicTypeEncoding.Encode(disabledAlphaModifier);
		  	result += Common.BasicTypeEncoding.Encode(minStarBrightnessMultiplier);
		  	result += Common.BasicTypeEncoding.Encode(isAmbientLightOn);
		  	result += Common.BasicTypeEncoding.Encode(isMovieLightOn);

			// Read back and discarded as DecodeState's final one-character slice.
			result += "!";
			return result;
		}
		
		/// <summary>
		/// Decodes by repeatedly taking a fixed-length prefix and keeping the rest: 1 character per
		/// boolean and 8 per integer or float. Each value is logged and then assigned through its
		/// property, so the camera settings change as decoding goes on.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public string DecodeState(string encodedState)
		{
			// The leading marker is skipped unchecked. A null or too-short input throws partway,
			// leaving the fields decoded so far already applied.
			string dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);
			
			// maxTextureSize occupies 8 characters.
			dat = encodedState.Substring(0,8);
			encodedState = encodedState.Substring(8);
			Console.Log(dat+" : "+encodedState);
			
			maxTextureSize = Common.BasicTypeEncoding.DecodeToInteger(dat);
			
			dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);
						
			doShowLabels = Common.BasicTypeEncoding.DecodeToBoolean(dat);

			dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);

			doShowOrbitLines = Common.BasicTypeEncoding.DecodeToBoolean(dat);

			dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);
			
			doShowTrails = Common.BasicTypeEncoding.DecodeToBoolean(dat);


			dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);
			
			doShowViewFrustrums = Common.BasicTypeEncoding.DecodeToBoolean(dat);
			
			// disabledAlphaModifier and then minStarBrightnessMultiplier, 8 characters each.
			dat = encodedState.Substring(0,8);
			encodedState = encodedState.Substring(8);
			Console.Log(dat+" : "+encodedState);
			
			disabledAlphaModifier = Common.BasicTypeEncoding.DecodeToSingle(dat);

			dat = encodedState.Substring(0,8);
			encodedState = encodedState.Substring(8);
			Console.Log(dat+" : "+encodedState);
			
			minStarBrightnessMultiplier = Common.BasicTypeEncoding.DecodeToSingle(dat);

			dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);
			
			isAmbientLightOn = Common.BasicTypeEncoding.DecodeToBoolean(dat);


			dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);
			
			isMovieLightOn = Common.BasicTypeEncoding.DecodeToBoolean(dat);

			// Consumes the terminator; its value is not compared with "!".
			dat = encodedState.Substring(0,1);
			encodedState = encodedState.Substring(1);
			Console.Log(dat+" : "+encodedState);

			// Returns any text left after the 32 characters read. For example, a 40-character
			// input returns its last 8 characters.
			return encodedState;
		}
		
		/// <summary>
		/// Returns Screen.fullScreen; setting it to the state the screen is already in has no
		/// effect.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool isFullScreen
		{
			set
			{
				if (Screen.fullScreen)
				{
					// Going windowed uses startupDesktopWidth and startupDesktopHeight, and does
					// nothing under forceFullScreen.
					if (!value && !forceFullScreen)
					{
						Screen.SetResolution(startupDesktopWidth, startupDesktopHeight, false);
					}
				}
				else
				{
					if (value)
					{
						// Parsed as width == 0 || (height == 0 && !forceFullScreen). A zero width
						// always falls back to the resolution list, while a zero height does so
						// only when forceFullScreen is off.
						if (initialDesktopWidth == 0 || initialDesktopHeight == 0 && !forceFullScreen)
						{
							// Takes the final element of Screen.resolutions; this throws if that
							// array is empty.
							var resolution = Screen.resolutions[Screen.resolutions.Length-1];
							Screen.SetResolution(resolution.width, resolution.height, true);
						}
						else
						{
							Screen.SetResolution(initialDesktopWidth, initialDesktopHeight, true);
						}
					}
				}
			}
			get
			{
				return Screen.fullScreen;
			}
		}

		/// <summary>
		/// Passes any size straight to Screen.SetResolution in windowed mode unless forceFullScreen
		/// is set.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void SetWindowed(int width, int height)
		{
			if (!forceFullScreen)
				Screen.SetResolution ( width , height , false);
		}
		
		[EcmaScript.ExposedFunction]
		public void SetWindowedFromResolution(Resolution resolution)
		{
			SetWindowed(resolution.width, resolution.height);
		}

		/// <summary>
		/// Keeps the size of Screen.currentResolution and turns fullscreen on, unless
		/// forceFullScreen is set.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void SetFullScreenToCurrentResultion()
		{
			if (!forceFullScreen)
				Screen.SetResolution ( Screen.currentResolution.width , Screen.currentResolution.height , true);
		}
		
		/// <summary>
		/// Scans Screen.resolutions for an exact width and height pair, and resizes only on a
		/// match. The return value tells the caller whether the size was accepted; under
		/// forceFullScreen it is true with no change.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public bool SetFullScreen(int width, int height)
		{
			if (forceFullScreen)
				return true;

			bool isIn = false;
			for (int i=0; i<Screen.resolutions.Length; i++)
			{
				if (Screen.resolutions[i].width == width && Screen.resolutions[i].height == height)
				{
					isIn = true;
					break;
				}
			}
			
			if (isIn)
				Screen.SetResolution (width,height,true);
			
			return isIn;
		}

		/// <summary>
		/// Applies the given size without checking the resolution list, and reports true in every
		/// case.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public bool SetFullScreenFromResolution(Resolution resolution)
		{
			if (forceFullScreen)
				return true;

			Screen.SetResolution (resolution.width,resolution.height,true);
			return true;
		}


		/// <summary>
		/// Forwards to the static CubeSphere.ProgressiveTextureSet.maxSize, shared by all texture
		/// sets.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int maxTextureSize
		{
			set
			{
				CubeSphere.ProgressiveTextureSet.maxSize = value;
			}
			get
			{
				return CubeSphere.ProgressiveTextureSet.maxSize;
			}
		}


		/// <summary>
		/// Forwards to Camera.Camera.defaultFieldOfView, a static shared by every reader of it.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float defaultCameraFieldOfView
		{
			set
			{
				Camera.Camera.defaultFieldOfView = value;
			}
			get
			{
				return Camera.Camera.defaultFieldOfView;
			}
		}


		[EcmaScript.ExposedMember]
		public double maxCameraDistance
		{
			set
			{
				Camera.Camera.maxDistance = value;
			}
			get
			{
				return Camera.Camera.maxDistance;
			}
		}


		[EcmaScript.ExposedMember]
		public int antiAliasing
		{
			set
			{
				QualitySettings.antiAliasing = value;
			}
			get
			{
				return QualitySettings.antiAliasing;
			}
		}

		/// <summary>
		/// From here to isMissionLightOn, each accessor calls
		/// Application.Get().mainCamera.settings, so the main camera must be set up before these
		/// are used.
		/// </summary>
		[EcmaScript.ExposedMember]
		public Color backgroundColor{
			set{
				Application.Get().mainCamera.settings.backgroundColor = value;
			}
			get{
				return Application.Get().mainCamera.settings.backgroundColor;}
		}

		[EcmaScript.ExposedMember]
		public bool doShowLabels{
			set{Application.Get().mainCamera.settings.doShowLabels = value;}
			get{return Application.Get().mainCamera.settings.doShowLabels;}
		}

		[EcmaScript.ExposedMember]
		public bool doShowOrbitLines{
			set{Application.Get().mainCamera.settings.doShowOrbitLines = value;}
			get{return Application.Get().mainCamera.settings.doShowOrbitLines;}
		}

		[EcmaScript.ExposedMember]
		public bool doShowTrails{
			set{Application.Get().mainCamera.settings.doShowTrails = value;}
			get{return Application.Get().mainCamera.settings.doShowTrails;}
		}

		[EcmaScript.ExposedMember]
		public bool doShowViewFrustrums{
			set{Application.Get().mainCamera.settings.doShowViewFrustrums = value;}
			get{return Application.Get().mainCamera.settings.doShowViewFrustrums;}
		}

		[EcmaScript.ExposedMember]
		public float disabledAlphaModifier{
			set{Application.Get().mainCamera.settings.disabledAlphaModifier = value;}
			get{return Application.Get().mainCamera.settings.disabledAlphaModifier;}
		}

		/// <summary>
		/// Backed by settings.starBrightness, despite its different name.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float minStarBrightnessMultiplier{
			set{Application.Get().mainCamera.settings.starBrightness = value;}
			get{return Application.Get().mainCamera.settings.starBrightness;}
		}

		[EcmaScript.ExposedMember]
		public float starSourceHeight{
			set{Application.Get().mainCamera.settings.starSourceHeight = value;}
			get{return Application.Get().mainCamera.settings.starSourceHeight;}
		}

		/// <summary>
		/// A plain field that only this object stores; starts at 1.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float alphaModifier = 1.0f;


		[EcmaScript.ExposedMember]
		public Color ambientLight{
			set{Application.Get().mainCamera.settings.ambientLight = value;}
			get{ return Application.Get().mainCamera.settings.ambientLight;}
		}

		[EcmaScript.ExposedMember]
		public Color naturalLight{
			set{Application.Get().mainCamera.settings.naturalLight = value;}
			get{return Application.Get().mainCamera.settings.naturalLight;}
		}

		
		[EcmaScript.ExposedMember]
		public bool isAmbientLightOn{
			set{Application.Get().mainCamera.settings.isAmbientLightOn = value;}
			get{return Application.Get().mainCamera.settings.isAmbientLightOn;}
		}

		
		[EcmaScript.ExposedMember]
		public bool isMovieLightOn{
			set{Application.Get().mainCamera.settings.isMovieLightOn = value;}
			get{return Application.Get().mainCamera.settings.isMovieLightOn;}
		}

		
		[EcmaScript.ExposedMember]
		public bool isMissionLightOn{
			set{Application.Get().mainCamera.settings.isMissionLightOn = value;}
			get{return Application.Get().mainCamera.settings.isMissionLightOn;}
		}

		/// <summary>
		/// True pauses all audio through AudioListener.pause.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool audioStopped{
			set{AudioListener.pause = value;}
			get{return AudioListener.pause;}
		}

		/// <summary>
		/// Sets the global AudioListener volume, which Unity keeps between 0 and 1.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float audioVolume{
			set{AudioListener.volume = value;}
			get{return AudioListener.volume;}
		}


		/// <summary>
		/// Reads and writes the shared default font of Objects.SystemObjectLabel.
		/// </summary>
		[EcmaScript.ExposedMember]
		public string defaultLabelFont
		{set{Objects.SystemObjectLabel.defaultFont = value;}get{return Objects.SystemObjectLabel.defaultFont;}}
	}
}
