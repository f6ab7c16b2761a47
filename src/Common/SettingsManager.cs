/*
 * Holds user-adjustable display and lighting options in Settings, exposed to the scripting layer
 * through ExposedMember, plus a Resolution type for screen sizes. Setting star brightness or star
 * source height flags Application to refresh the stars. Apply pushes the chosen ambient colour
 * into RenderSettings, and CopyFrom copies a subset of fields from another instance through those
 * same properties. Resolution compares by width and height and orders by pixel area.
 */
using System;
using EcmaScript;
using UnityEngine;

namespace Explorer
{
    public class Settings
    {
		[ExposedMember]
		public Color backgroundColor = Color.black;
		[ExposedMember]
		public bool doShowOrbitLines = true;
		[ExposedMember]
		public bool doShowTrails = true;
		[ExposedMember]
		public bool doShowViewFrustrums = true;
		[ExposedMember]
        public bool doShowLabels = true;
		[ExposedMember]
        public bool doShowConstellationLabels = true;
		[ExposedMember]
		public float disabledAlphaModifier = 0.25f;
		[ExposedMember]
		[Obsolete] // use SettingsManager.defaultLabelFont instead
        public string labelFontName
        {
            // Reads and writes go straight to the SettingsManager singleton, so this Settings
            // instance stores no value of its own.
            get { return SettingsManager.Get ().defaultLabelFont; }
            set { SettingsManager.Get ().defaultLabelFont = value; }
        }
        /// <summary>
        /// Backing field for starBrightness; writing it directly skips the star update flag that
        /// the setter raises.
        /// </summary>
        private float _minStarBrightnessMultiplier = 1f;
		[ExposedMember]
        public float starBrightness
        {
            get
            {
                return _minStarBrightnessMultiplier;
            }
            set
            {
                _minStarBrightnessMultiplier = value;
                // Raising this flag asks Application to update the stars with the new value.
                Application.Get().forceStarUpdate = true;
            }
        }
        private float _starSourceHeight = -1.0f;
		[ExposedMember]
        public float starSourceHeight
        {
            get
            {
                return _starSourceHeight;
            }
            set
            {
                _starSourceHeight = value;
                Application.Get().forceStarUpdate = true;
            }
        }
		[ExposedMember]
        public Color ambientLight = new UnityEngine.Color(.2f, .2f, .2f, 1);
		[ExposedMember]
        public Color naturalLight = new UnityEngine.Color(.02f, .02f, 0.02f, 1);
		[ExposedMember]
        public bool isAmbientLightOn = true;
		[ExposedMember]
        public Color constellationLabelColor = 
					   new UnityEngine.Color(.7f, 0.4f, 0.2f, 0.8f);
		[ExposedMember]
        public Color cloudLabelColor = new UnityEngine.Color(1, 1, 0.6f, 0.5f);
		[ExposedMember]
        public bool isMovieLightOn = false;
		[ExposedMember]
		public bool isMissionLightOn = false;
        
        public Settings() {}
        
        public void Apply()
        {
            // Movie light and the ambient toggle both select ambientLight; naturalLight applies
            // only when both are off.
            if (isMovieLightOn)
            {
                RenderSettings.ambientLight = ambientLight;
            }
            else if (isAmbientLightOn)
            {
                RenderSettings.ambientLight = ambientLight;
            }
            else
            {
                RenderSettings.ambientLight = naturalLight;
            }
        }
		
        [ExposedFunction]
		public void CopyFrom(Settings other)
		{
			// A null argument leaves every field unchanged.
			if (other != null)
			{
				backgroundColor  = other.backgroundColor;
				doShowOrbitLines = other.doShowOrbitLines;
				doShowTrails     = other.doShowTrails;
				doShowLabels     = other.doShowLabels;
				ambientLight     = other.ambientLight;
				naturalLight     = other.naturalLight;
				isAmbientLightOn = other.isAmbientLightOn;
				isMovieLightOn   = other.isMovieLightOn;
				// Assigning through the properties rather than the backing fields also sets
				// forceStarUpdate.
				starBrightness   = other.starBrightness;
				starSourceHeight = other.starSourceHeight;
			}
		}
    }
	
	public class Resolution : IEquatable<Resolution>, IComparable<Resolution>
	{
		[ExposedMember]
		public int width;
		[ExposedMember]
		public int height;

		public Resolution(int screenWidth, int screenHeight)
		{
			this.width = screenWidth;
			this.height = screenHeight;
		}

		[ExposedMember]
		public static Resolution current
		{
			// Each read builds a new instance from the screen's current resolution.
			get { return new Resolution(Screen.currentResolution.width,
				Screen.currentResolution.height); }
		}
		
		[ExposedFunction]
		public bool Equals(Resolution other)
		{
			return ((other.width == this.width) &&
				    (other.height == this.height));
		}
		
		public int CompareTo(Resolution other)
		{
			// Orders by descending pixel area: 1920x1080 against 1280x720 gives 921600 - 2073600,
			// a negative result, so the larger resolution sorts first. Equal areas compare as 0
			// even when the dimensions differ.
			return other.height * other.width - this.height * this.width;
		}

		public override int GetHashCode()
		{
			return width << 13 + height;
		}

		public override bool Equals(System.Object obj)
		{
			// If parameter is null return false.
			Resolution other = (Resolution) obj;
			if (other == null)
			{
				return false;
			}

			// Return true if the fields match:
			return ((other.width == this.width) &&
				(other.height == this.height));
		}
	}
}
