/*
 * Holds one shared list of Atmosphere instances and runs each rendering step on all of them for
 * the active camera; it also supplies the sun direction their shaders read. A pass calls
 * PrepareForGround or PrepareForAtmosphere, renders, then calls Restore, because each Atmosphere
 * keeps the state it replaced between those calls. SetSunlightTransform must run before any
 * prepare call reaches SetShaderValues.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Explorer.Objects
{
	public class AtmosphereManager
	{
		List<WeakComponent> atmosphereList;

		Transform sunlightTransform;

		AtmosphereManager()
		{
			this.atmosphereList = new List<WeakComponent>();
		}

		static AtmosphereManager instance = null;
		static public AtmosphereManager Get()
		{
			if (AtmosphereManager.instance == null)
			{
				AtmosphereManager.instance = new AtmosphereManager();
			}

			return AtmosphereManager.instance;
		}

		public void SetSunlightTransform(Transform sunlightTransform)
		{
			this.sunlightTransform = sunlightTransform;
		}

		public Vector4 GetSunlightDirection()
		{
			return new Vector4(this.sunlightTransform.forward[0], this.sunlightTransform.forward[1], this.sunlightTransform.forward[2], 0);
		}

		public void AddAtmosphere(Atmosphere atmosphere)
		{
			bool inList = false;

			// An instance already held by a live entry is not added again.
			foreach (WeakComponent atmosphereComponent in this.atmosphereList)
			{
				if (atmosphereComponent.isGood && (atmosphereComponent.Target == atmosphere))
				{
					inList = true;
					break;
				}
			}

			if (!inList)
			{
				this.atmosphereList.Add(atmosphere);
			}
		}

		public void RemoveAtmosphere(Atmosphere atmosphere)
		{
			foreach (WeakComponent atmosphereComponent in this.atmosphereList)
			{
				if (atmosphereComponent.isGood && (atmosphereComponent.Target == atmosphere))
				{
					this.atmosphereList.Remove(atmosphereComponent);
					// Breaking right after Remove stops the enumeration before the changed list is
					// advanced.
					break;
				}
			}
		}

		public void PrepareForGround()
		{
			Explorer.Camera.Camera _explorerCamera = CameraManager.Get().activeCamera;

			foreach (Atmosphere atmosphere in this.atmosphereList)
			{
				if (atmosphere != null)
				{
					atmosphere.PrepareForGround(_explorerCamera);
				}
			}
		}

		public void PrepareForAtmosphere()
		{
			Explorer.Camera.Camera _explorerCamera = CameraManager.Get().activeCamera;
			// Reset on every pass, so a tint remains only when an override-mode atmosphere sets
			// one.
			_explorerCamera.settings.backgroundColor = Color.black;

			foreach (Atmosphere atmosphere in this.atmosphereList)
			{
				if (atmosphere != null)
				{
					atmosphere.PrepareForAtmosphere(_explorerCamera);
				}
			}
		}

		public void Restore()
		{
			Explorer.Camera.Camera _explorerCamera = CameraManager.Get().activeCamera;

			foreach (Atmosphere atmosphere in this.atmosphereList)
			{
				if (atmosphere != null)
				{
					atmosphere.Restore(_explorerCamera);
				}
			}
		}
	}
}
