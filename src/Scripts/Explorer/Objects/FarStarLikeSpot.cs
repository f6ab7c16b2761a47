/*
 * Shows a distant object as a glowing spot that fades in as the object shrinks on screen. Each
 * instance reserves a slot in the shared FarStarLikeSpotRenderer when constructed and frees it on
 * dispose. For every camera, PostCameraUpdate eases a per-camera brightness toward maxBrightness
 * while the parent is rendered, animating and unsuppressed, and toward zero otherwise. It then
 * scales that brightness by the parent's distance relative to its scale and pushes position, color
 * and size into the renderer slot.
 */
using System;
using Explorer.Camera;
using Common;
using Common.Time;
using Common.Xml;
using UnityEngine;
using EcmaScript;

namespace Explorer.Objects
{


	/// <summary>
	/// Star-like spot shown for a distant object.
	/// </summary>
	public class FarStarLikeSpot: Component
	{
		/************************************************************
		* Constants
		************************************************************/
		override public string TypeName() {return "FarStarLikeSpot";}

		/************************************************************
		* Properties
		************************************************************/
		[ExposedMember]
		public float maxBrightness = 1.0f;

		/// <summary>
		/// Lerp rate per second; it is multiplied by dt. Parse does not read it from XML.
		/// </summary>
		[ExposedMember]
		public float fadeSpeed = 1.0f;

		[ExposedMember]
		public Color color = Color.white;

		/// <summary>
		/// Spot size in pixels, converted to world units each update.
		/// </summary>
		[ExposedMember]
		public float size = 4.0f;
		
		int spotIndex;
		/// <summary>
		/// Both states are kept per camera and start at 0.
		/// </summary>
		DependentState<float> brightness;
		DependentState<float> alpha;
		
	
		/// <summary>
		/// Initializes a new instance of the <see cref="Explorer.Objects.FarStarLikeSpot"/> class.
		/// </summary>
		/// <param name='parent'>
		/// Parent.
		/// </param>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		public FarStarLikeSpot(SystemObject parent, string id): base(parent, id)
		{
			// The returned index addresses this spot's particle pair in the shared renderer.
			spotIndex = FarStarLikeSpotRenderer.Get ().AddSpot();
			brightness = new DependentState<float>(0.0f);
			alpha = new DependentState<float>(0.0f);
		}
				
		
		/************************************************************
		* Xml Parsing
		************************************************************/
		new public static FarStarLikeSpot Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			
			string id = XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			
			// Without a parent no spot or renderer slot is created and null is returned.
			if (parentSystemObject != null)
			{
				FarStarLikeSpot obj = new FarStarLikeSpot(parentSystemObject, id);
				obj.Parse(rootElem);
				return obj;
			}
			else
			{
				return null;
			}
		}	
		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// Each attribute falls back to the field's current value when absent.
				color = XmlParser.ParseColorAttribute("color",rootElem,color);
				size = XmlParser.ParseFloatAttribute("size",rootElem,size);
				maxBrightness = XmlParser.ParseFloatAttribute("maxBrightness",rootElem,maxBrightness);
				base.Parse(rootElem);
			}
		}

		/************************************************************
		* Disposable
		************************************************************/		
		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				FarStarLikeSpotRenderer.Get ().RemoveSpot(spotIndex);
				brightness = null;
				alpha = null;
			}
			
			base.Dispose(disposing);
		}

		/************************************************************
		 * Update
		 ***********************************************************/
		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			float dt = DeltaTimeManager.dt;
			float lightness = brightness[explorerCamera];
			if (doRender && parent.animationIsActive && !parent.isSuppressed[explorerCamera])
			{
				// Exponential ease: lightness 0.5, maxBrightness 1, fadeSpeed 1 and dt 0.1 give
				// 0.55.
				lightness = Mathf.Lerp(lightness, maxBrightness, fadeSpeed*dt);
				brightness[explorerCamera] = lightness;
			}
			else if (lightness > 0.04)
			{
				lightness = Mathf.Lerp(lightness, 0.0f, fadeSpeed*dt);
				// Below 0.04 the value snaps to 0 so the fade does not approach zero forever.
				if (lightness > 0.04)
				{
					brightness[explorerCamera] = lightness;
				}
				else
				{
					brightness[explorerCamera] = 0.0f;
				}
			}
			
			if (lightness > 0.04)
			{
				float currentAlpha = alpha[explorerCamera];

				float heightInPixels = explorerCamera.pixelViewport.height;
				float pixelRatio = CameraUtil.PixelRatio(heightInPixels, explorerCamera.fieldOfView);
				// Below minimumRadius the spot is invisible, above maximumRadius it has full
				// lightness, and in between it ramps linearly. Example: min 100, max 400, r 250
				// gives proportion 0.5.
				float minimumRadius = (float) parent.scale.average / (size*pixelRatio);
				float maximumRadius = (float) parent.scale.average / (1.0f*pixelRatio);
				float r = (float)parent.realDistance[explorerCamera];
				if (r < minimumRadius)
				{
					currentAlpha = 0.0f;
				}
				else if (r > maximumRadius)
				{
					currentAlpha = lightness;
				}
				else
				{
					float proportion = (r-minimumRadius)/(maximumRadius-minimumRadius);
					currentAlpha = lightness*proportion;
				}
				color.a = currentAlpha;
				// Size shrinks to half at zero alpha (factor alpha*0.5+0.5), then converts to
				// world units at the display distance.
				float sizeInWorldUnits = size * (currentAlpha*0.5f+0.5f) * CameraUtil.PixelToWorldFactor(heightInPixels, explorerCamera.fieldOfView, parent.displayDistance[explorerCamera]);
				FarStarLikeSpotRenderer.Get ().UpdateSpot(spotIndex, parent.transform.position, color, sizeInWorldUnits);
				alpha[explorerCamera] = currentAlpha;
			}
			else
			{
				// The slot is still written with zero alpha and size so it does not keep its last
				// visible state.
				color.a = 0.0f;
				FarStarLikeSpotRenderer.Get ().UpdateSpot(spotIndex, parent.transform.position, color, 0.0f);
			}
        }
	}


}
