/*
 * Draws a star as two screen spots, a wide glow and a small dot, in a shared spot renderer. The
 * constructor reserves both spot indices, and Dispose gives them back. Each camera update turns
 * absolute magnitude and distance into a brightness, adjusts exposure with a per-camera transition
 * value, fades the star near the parent's surface, and pushes position, color and size for both
 * spots. The per-camera transition value is read at the start of the update and written back at
 * its end.
 */
using EcmaScript;
using Common;
using Common.Xml;
using Explorer.Camera;
using UnityEngine;

namespace Explorer.Objects {
	public class Star : Component {
		[ExposedMember]
		public float absoluteMagnitude = 5;
		[ExposedMember]
		public Color color = Color.white;
		[ExposedMember]
		public float minimumSize = 2;
		[ExposedMember]
		public float glowSizeMultiplier = 1;
		[ExposedMember]
		public float dotSizeMultiplier = 0.25f;
		[ExposedMember]
		public float glowAlphaMultiplier = 1;
		[ExposedMember]
		public float dotAlphaMultiplier = 1;
		/// <summary>
		/// Index returned by the spot renderer, held for the star's lifetime and released in
		/// Dispose.
		/// </summary>
		private int dotSpotIndex;
		private int glowSpotIndex;
		
		/// <summary>
		/// Per-camera value in [0, 1]; 0 gives dim exposure with a high floor, 1 gives full
		/// exposure.
		/// </summary>
		private DependentState<float> exposureTransitionParameter;
		
		public Star(SystemObject parent, string id) : base(parent, id) {
			glowSpotIndex = FarStarLikeSpotRenderer.Get().AddSpot();
			dotSpotIndex = FarStarLikeSpotRenderer.Get().AddSpot();
			
			exposureTransitionParameter = new DependentState<float>(0);
		}
		public override string TypeName () {
			return "Star";
		}
		
		public static Star Parse(XmlElement rootElem, SystemObject parentSystemObject) {
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			if (parentSystemObject != null) {
				Star star = new Star(parentSystemObject, id);
				star.Parse(rootElem);
				return star;
			}
			return null;
		}
		
		public override void Parse (XmlElement rootElem) {
			if (rootElem != null) {
				absoluteMagnitude = XmlParser.ParseFloatAttribute("absoluteMagnitude", rootElem, absoluteMagnitude);
				color = XmlParser.ParseColorAttribute("color", rootElem, color);
				base.Parse(rootElem);
			}
		}
		
		/// <summary>
		/// The spots are only released when disposing is true.
		/// </summary>
		protected override void Dispose (bool disposing) {
			if (!disposed) {
				if (disposing) {
					this.exposureTransitionParameter = null;
					FarStarLikeSpotRenderer.Get().RemoveSpot(glowSpotIndex);
					FarStarLikeSpotRenderer.Get().RemoveSpot(dotSpotIndex);
				}
			}
			base.Dispose (disposing);
		}
		
		public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera) {
			float deltaTime = Common.Time.DeltaTimeManager.dt;

			float minStarBrightnessMultiplier = SettingsManager.Get().minStarBrightnessMultiplier;
			float distance = (float)parent.realDistance[explorerCamera];
			float relativeMagnitude = AbsoluteMagnitudeToRelativeMagnitude(absoluteMagnitude, distance);
			float brightness = RelativeMagnitudeToBrightness(relativeMagnitude);
			
			float transitionParameter = exposureTransitionParameter[explorerCamera];
			// Moving at 8 per second, the transition goes fully from 0 to 1 in one eighth of a
			// second.
			if (parent.isSuppressingChildren[explorerCamera] && parent.positionAnimationSource.isActive) {
				transitionParameter = Mathf.Clamp01(transitionParameter + 8 * deltaTime);
			} else {
				transitionParameter = Mathf.Clamp01(transitionParameter - 8 * deltaTime);				
			}
			float easedTransitionParameter = FloatUtil.Ease(transitionParameter);
			float exposureFactor = Mathf.Lerp(0.0025f, 1, easedTransitionParameter);
			float exposureOffset = Mathf.Lerp(15, 2, easedTransitionParameter);
			
			// Example: raw brightness 100 at transition 0 gives 100 × 0.0025 + 15 = 15.25; at
			// transition 1 it gives min(102, 30) = 30.
			brightness = Mathf.Min(brightness * exposureFactor + exposureOffset, 30);
			
			double sourceHeight = explorerCamera.settings.starSourceHeight;
			// A non-positive setting is a fraction of the screen height, e.g. -0.1 on a 1080-pixel
			// screen gives 108 pixels.
			if (sourceHeight <= 0) {
				sourceHeight = Screen.height * -sourceHeight;
			}
			// Both factors convert pixels to world size at the display distance and differ only in
			// the field-of-view range passed to FloatUtil.Lerp; the glow size uses worldFactor and
			// the dot size uses glowFactor.
			float worldFactor = CameraUtil.PixelToWorldFactor((float)sourceHeight, FloatUtil.Lerp(explorerCamera.fieldOfView, 0, 60, 30, 60), parent.displayDistance[explorerCamera]);
			float glowFactor = CameraUtil.PixelToWorldFactor((float)sourceHeight, FloatUtil.Lerp(explorerCamera.fieldOfView, 0, 60, 5, 60), parent.displayDistance[explorerCamera]);
			
			// compute occlusion alpha mask
			float radius = parent.transform.localScale.magnitude;
			// The spot sits on the near side of the parent's sphere, pulled toward the origin by
			// the radius.
			Vector3 position = parent.transform.position - parent.transform.position.normalized * radius;
			float distanceToCamera = position.magnitude;
			float alphaMask = 1;
			// Within two radii the alpha fades linearly, e.g. radius 1 at distance 1.5 gives 0.5,
			// and distance 1 or less gives 0.
			if (distanceToCamera <= (radius * 2)) {
				alphaMask = Mathf.Max((distanceToCamera - radius) / radius, 0.0f);
			}
			
			color.a = Mathf.Clamp01(brightness * 0.015f + 0.1f * minStarBrightnessMultiplier) * glowAlphaMultiplier * alphaMask;
			float glowSize = brightness * worldFactor * glowSizeMultiplier;
			FarStarLikeSpotRenderer.Get().UpdateSpot(glowSpotIndex, position, color, glowSize);
			
			// The dot appears only at higher brightness, e.g. brightness 30 with multiplier 1
			// gives 4.5 - 0.7 = 3.8, clamped to 1, while brightness 4 gives 0.
			color.a = Mathf.Clamp01(brightness * 0.15f - 0.7f + 0.1f * (minStarBrightnessMultiplier - 1)) * dotAlphaMultiplier * alphaMask;
			float dotSize = brightness * glowFactor * dotSizeMultiplier;
			// Need clear here so we can toggle opacity
			FarStarLikeSpotRenderer.Get().UpdateSpot(dotSpotIndex, position, doRender ? color : Color.clear, dotSize);
			
			// Saved per camera so each camera eases its exposure on its own.
			exposureTransitionParameter[explorerCamera] = transitionParameter;
		}
		
		public static float AbsoluteMagnitudeToRelativeMagnitude(float absMag, float distance) {
			// Standard distance modulus on the scaled distance; a scaled distance of 10 makes the
			// relative magnitude equal the absolute one.
			return absMag + 5 * (Mathf.Log10(distance * 3.2407765E-14f) - 1);
		}
		public static float RelativeMagnitudeToBrightness(float mag) {
			// Magnitude 0 gives about 12.65, and each extra magnitude multiplies brightness by
			// about 0.78.
			return 12.652574f * Mathf.Exp(-0.24773882f * mag);
		}
	}
}
