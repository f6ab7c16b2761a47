/*
 * Draws a comet's dust tail, ion tail, coma and gas jets as four particle systems parented to the
 * owning SystemObject. The constructor builds the systems and their fixed particle counts, and
 * Parse overrides brightness clamps and colours from XML. For each camera, PostCameraUpdate fades
 * everything by camera distance, points the dust tail and coma along the velocity and the ion tail
 * at the closest star, and rewrites every particle. Jets are built on the first visible frame,
 * seeded on the next, then advanced and relaunched at random through ConstructJets, ActivateJet
 * and UpdateJet, which share particleJets and jetParticleArray. Dispose destroys the four
 * GameObjects.
 */
using System;
using UnityEngine;

using Common.Xml;

using EcmaScript;

namespace Explorer.Objects
{
	public class CometTail : Component
	{
		/// <summary>
		/// A slice of jetParticleArray owned by one jet, from start inclusive to end exclusive,
		/// plus the simulated time since it was last launched; because it is a struct, any code
		/// that changes it must write the copy back into particleJets.
		/// </summary>
		public struct ParticleJet
		{
			public int start;
			public int end;
			public double lifetime;
			public double simTimeElapsed;
			
			public ParticleJet(int start, int end)
			{
				this.start = start;
				this.end = end;
				simTimeElapsed = 0;
				lifetime = JET_LIFETIME;
			}
			
			/// <summary>
			/// True until the jet has run its full lifetime; the relaunch check in PostCameraUpdate
			/// only reuses a jet once this is false.
			/// </summary>
			public bool visible { get { return simTimeElapsed < lifetime; } }
		}
		
		/// <summary>
		/// Scales down the tail bending in GetPositionAtPosition: 256 cubed is 16,777,216, and
		/// times 2.5 that is 41,943,040, so the value is about 2.4e-10.
		/// </summary>
		private static float particlePositionMultiplier = 0.01f / (Mathf.Pow(DUST_TRAIL_PARTICLE_NUMBER, 3) * 2.5f);
		/// <summary>
		/// Particle count of both the dust and ion tails; GetAlphaAtPosition fades alpha linearly
		/// across this many indices.
		/// </summary>
		private const int DUST_TRAIL_PARTICLE_NUMBER = 256;
		/// <summary>
		/// Camera distances at which the tails and the coma reach full alpha; closer than that,
		/// their alpha scales down linearly with distance.
		/// </summary>
		private const float TAIL_FADE_DISTANCE = 2000000.0f;
		private const float COMA_FADE_DISTANCE = 20000.0f;
		
		/// <summary>
		/// Jets are 10 fixed slices of 40 particles each, 400 in total, and each jet fades over 80
		/// units of simulated time.
		/// </summary>
		private const int NUM_JETS = 10;
		private const int NUM_PARTICLES_PER_JET = 40;
		private const float JET_LIFETIME = 80.0f;
		
		/// <summary>
		/// Used each frame in PostCameraUpdate: the length multiplier scales each particle's cubic
		/// distance behind the nucleus, and the thickness multiplier scales its cubic size term.
		/// </summary>
		private float dustTailLengthMultiplier = 0.06f;
		private float dustTailThicknessMultiplier = 0.2f;
		
		private float ionTailLengthMultiplier = 0.02f;
		private float ionTailThicknessMultiplier = 0.03f;

		/// <summary>
		/// Upper bounds on tail and coma alpha, overridable from XML; each tail bound is further
		/// multiplied by the square of the distance fade.
		/// </summary>
		[ExposedMember] public float dustTailBrightnessClamp = 1.0f;
		[ExposedMember] public float ionTailBrightnessClamp = 1.0f;
		[ExposedMember] public float comaBrightnessClamp = 1.0f;
		
		/// <summary>
		/// Jet tint; the constructor applies the initial value, and PostCameraUpdate applies the
		/// current value each frame while fading it, which is how a colour parsed from XML reaches
		/// the material.
		/// </summary>
		[ExposedMember] public Color jetColor = new Color(1.0f, 1.0f, 1.0f, 0.02f);
		
		[ExposedMember] public Color comaColor = Color.white;
		[ExposedMember] public Color comaNucleusColor = Color.white;

		protected GameObject _dustGameObject = null;
		protected GameObject _comaGameObject = null;
		protected GameObject _ionGameObject = null;
		protected GameObject _jetGameObject = null;

		/// <summary>
		/// Scratch buffer reused for each particle system in turn; it holds a copy that must be
		/// assigned back to the emitter before changes appear.
		/// </summary>
		private Particle[] particles;

		/// <summary>
		/// Refreshed in PostCameraUpdate before any jet is launched in the same call, so
		/// ActivateJet orients new jets with the latest sunward direction.
		/// </summary>
		private Vector3 vectorToSun = Vector3.zero;

		/// <summary>
		/// jetsCreated is set on the first visible frame after ConstructJets, and jetsActivated on
		/// the second after the initial random launch; currentJet is the next slot tried for
		/// relaunch, wrapping from 9 back to 0.
		/// </summary>
		private bool jetsCreated = false;
		private bool jetsActivated = false;
		private int currentJet = 0;
		private ParticleJet[] particleJets = new ParticleJet[CometTail.NUM_JETS];
		private Particle[] jetParticleArray = null;
		/// <summary>
		/// Reset to zero each time it passes 5, whether or not a jet was launched, so a relaunch is
		/// tried at most once per 5 units of simulated time.
		/// </summary>
		private double lastJetActivationTimer = 0.0; // How long ago last jet was activated
		
		/// <summary>
		/// Creates the four child GameObjects at the parent's origin, each with an alpha-blended
		/// particle renderer and an ellipsoid emitter whose automatic emission is off and whose
		/// energy is infinite, so particles persist and are only moved by code. Dust and ion get
		/// 256 particles each, the coma 4, and the jets none until ConstructJets.
		/// </summary>
		public CometTail(SystemObject parent, string id) : base(parent, id)
		{
			_dustGameObject = new GameObject(this.parent.id + " Dust Tail");
			_dustGameObject.transform.parent = this.parent.transform;
			_dustGameObject.transform.localPosition = Vector3.zero;
			_dustGameObject.transform.localRotation = Quaternion.identity;
			
			ParticleRenderer particleRenderer = _dustGameObject.AddComponent<ParticleRenderer>();
			particleRenderer.maxParticleSize = 100000000.0f;
			particleRenderer.material.shader = Shader.Find("Particles/Alpha Blended");
			particleRenderer.material.mainTexture = (Texture2D)Resources.Load("Common/Textures/GradientBall");
			particleRenderer.material.SetColor("_TintColor", new Color(199.0f / 255.0f, 114.0f / 255.0f, 141.0f / 255.0f, 1.0f));
			particleRenderer.enabled = true;
			
			ParticleEmitter particleEmitter = (ParticleEmitter)_dustGameObject.AddComponent("EllipsoidParticleEmitter");
			particleEmitter.emit = false;
			particleEmitter.maxEnergy = float.PositiveInfinity;
			particleEmitter.minEnergy = float.PositiveInfinity;
			particleEmitter.useWorldSpace = false;
			particleEmitter.Emit(CometTail.DUST_TRAIL_PARTICLE_NUMBER);
			particles = particleEmitter.particles;
			for (int i = 0; i < CometTail.DUST_TRAIL_PARTICLE_NUMBER; i++)
			{
				// Starting size grows with the cube of the index, e.g. i=10 gives 100*0.1*20=200;
				// PostCameraUpdate replaces these sizes every frame.
				particles[i].size = (i * i * ((float)i / 100.0f) * 20.0f);
				particles[i].color = new Color(1.0f, 1.0f, 1.0f, GetAlphaAtPosition(i));
			}
			particleEmitter.particles = particles;
			
			_comaGameObject = new GameObject(this.parent.id + " Coma");
			_comaGameObject.transform.parent = this.parent.transform;
			_comaGameObject.transform.localPosition = Vector3.zero;
			_comaGameObject.transform.localRotation = Quaternion.identity;
			
			particleRenderer = _comaGameObject.AddComponent<ParticleRenderer>();
			particleRenderer.maxParticleSize = 100000000.0f;
			particleRenderer.material.shader = Shader.Find("Particles/Alpha Blended");
			particleRenderer.material.mainTexture = (Texture2D)Resources.Load("Common/Textures/GradientBall");
			particleRenderer.material.SetColor("_TintColor", Color.white);
			
			particleEmitter = (ParticleEmitter)_comaGameObject.AddComponent("EllipsoidParticleEmitter");
			particleEmitter.emit = false;
			particleEmitter.maxEnergy = float.PositiveInfinity;
			particleEmitter.minEnergy = float.PositiveInfinity;
			particleEmitter.useWorldSpace = false;
			particleEmitter.Emit(4);
			
			_ionGameObject = new GameObject(this.parent.id + " Ion Tail");
			_ionGameObject.transform.parent = this.parent.transform;
			_ionGameObject.transform.localPosition = Vector3.zero;
			_ionGameObject.transform.localRotation = Quaternion.identity;
			
			particleRenderer = _ionGameObject.AddComponent<ParticleRenderer>();
			particleRenderer.maxParticleSize = 100000000.0f;
			particleRenderer.material.shader = Shader.Find("Particles/Alpha Blended");
			particleRenderer.material.mainTexture = (Texture2D)Resources.Load("Common/Textures/GradientBall");
			particleRenderer.material.SetColor("_TintColor", new Color(1.0f / 255.0f, 21.5f / 255.0f, 225.0f / 255.0f, 1.0f));

			particleEmitter = (ParticleEmitter)_ionGameObject.AddComponent("EllipsoidParticleEmitter");
			particleEmitter.emit = false;
			particleEmitter.maxEnergy = float.PositiveInfinity;
			particleEmitter.minEnergy = float.PositiveInfinity;
			particleEmitter.useWorldSpace = false;
			particleEmitter.Emit(CometTail.DUST_TRAIL_PARTICLE_NUMBER);
			particles = particleEmitter.particles;
			for (int i = 0; i < CometTail.DUST_TRAIL_PARTICLE_NUMBER; i++)
			{
				particles[i].size = 10000;
				particles[i].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
			particleEmitter.particles = particles;
			
			_jetGameObject = new GameObject(this.parent.id + " Jet");
			_jetGameObject.transform.parent = this.parent.transform;
			_jetGameObject.transform.localPosition = Vector3.zero;
			_jetGameObject.transform.localRotation = Quaternion.identity;
			
			particleRenderer = _jetGameObject.AddComponent<ParticleRenderer>();
			particleRenderer.maxParticleSize = 100000000.0f;
			// The jet renderer gets its own Material instance, which PostCameraUpdate tints every
			// frame.
			particleRenderer.material = new Material(Shader.Find("Particles/Alpha Blended"));
			particleRenderer.material.mainTexture = (Texture2D)Resources.Load("Common/Textures/GradientBall");
			particleRenderer.material.SetColor("_TintColor", jetColor);
			
			particleEmitter = (ParticleEmitter)_jetGameObject.AddComponent("EllipsoidParticleEmitter");
			particleEmitter.emit = false;
			particleEmitter.minEmission = 0;
			particleEmitter.maxEmission = 400;
			particleEmitter.useWorldSpace = false;
			particleEmitter.rndVelocity = new Vector3(0.0f, 0.0f, 0.0f);
		}
		
		public override string TypeName() { return "CometTail"; }
		
		/// <summary>
		/// Reflects only the jet renderer; Hide and Show toggle that renderer, and PostCameraUpdate
		/// also sets it on each call.
		/// </summary>
		public override bool isVisible { get { return _jetGameObject.renderer.enabled; } }
		
		public GameObject dustGameObject { get { return _dustGameObject; } }
		
		public GameObject comaGameObject { get { return _comaGameObject; } }
		
		public GameObject ionGameObject { get { return _ionGameObject; } }
		
		public GameObject jetGameObject { get { return _jetGameObject; } }

		/// <summary>
		/// Returns null without a parent; a missing id stays empty, which the Component constructor
		/// replaces with a hash-code string.
		/// </summary>
		public static CometTail Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			if (parentSystemObject != null)
			{
				CometTail comet = new CometTail(parentSystemObject, id);
				comet.Parse(rootElem);
				return comet;
			}
			return null;
		}
		
		/// <summary>
		/// Each attribute defaults to the field's current value, so absent attributes keep the
		/// defaults; the base call then reads isActive.
		/// </summary>
		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// general
				dustTailBrightnessClamp = XmlParser.ParseFloatAttribute("dustTailBrightnessClamp", rootElem, dustTailBrightnessClamp);

				// coma
				comaBrightnessClamp = XmlParser.ParseFloatAttribute("comaBrightnessClamp", rootElem, comaBrightnessClamp);

				// ion
				ionTailBrightnessClamp = XmlParser.ParseFloatAttribute("ionTailBrightnessClamp", rootElem, ionTailBrightnessClamp);

				// nucleus
				comaNucleusColor = XmlParser.ParseColorAttribute("comaNucleusColor", rootElem, comaNucleusColor);
				
				// coma
				comaColor = XmlParser.ParseColorAttribute("comaColor", rootElem, comaColor);

				// jets
				jetColor = XmlParser.ParseColorAttribute("jetColor", rootElem, jetColor);

				base.Parse(rootElem);
			}
		}
		
		public override void Hide()
		{
			_jetGameObject.renderer.enabled = false;
		}
		public override void Show()
		{
			_jetGameObject.renderer.enabled = true;
		}
		
		public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
		{
			// A suppressed, inactive or non-rendering parent hides all four systems and skips
			// every particle update for this camera.
			if (parent.isSuppressed[explorerCamera] || parent.animationIsActive == false || doRender == false)
			{
				_dustGameObject.renderer.enabled = false;
				_comaGameObject.renderer.enabled = false;
				_ionGameObject.renderer.enabled = false;
				_jetGameObject.renderer.enabled = false;
				return;
			}
			
			// figure out alpha for just the nucleus + coma
			float alphaNucComa = Mathf.Clamp((float)(parent.realDistance[explorerCamera] / COMA_FADE_DISTANCE), 0.0f, 1.0f);
			// this is for fading out all other effects
			float alphaAll = Mathf.Clamp01((float)(parent.realDistance[explorerCamera] / TAIL_FADE_DISTANCE));
			
			// overall brightness
			float alphaLightning = Mathf.Clamp(GetAlphaAtPosition(0) * alphaNucComa, 0.0f, ionTailBrightnessClamp * Mathf.Pow(alphaAll, 2.0f));
			// Because GetAlphaAtPosition(0) is 1, each value is the smaller of alphaNucComa and
			// the clamp times alphaAll squared. With clamps of 1, at 200,000 units alphaAll is 0.1
			// and the bound 0.01, above the 1/255 threshold, so the tails show; at 100,000 the
			// bound is 0.0025 and both tails are switched off.
			float alphaTail = Mathf.Clamp(GetAlphaAtPosition(0) * alphaNucComa, 0.0f, dustTailBrightnessClamp * Mathf.Pow(alphaAll, 2.0f));
			
			_dustGameObject.renderer.enabled = alphaTail > (1.0f / 255.0f);
			_comaGameObject.renderer.enabled = true;
			_ionGameObject.renderer.enabled = alphaLightning > (1.0f / 255.0f);
			_jetGameObject.renderer.enabled = true;
			
			// Particles are only placed once a closest star exists, since both the ion direction
			// and the dust bending are computed from it.
			if (explorerCamera.closestStar != null && _dustGameObject != null)
			{
				float scaleFactor = parent.scaleFactor[explorerCamera];
				
				// rotate for the velocity vector
				Vector3 velocityVector = (Vector3)parent.worldVelocity;
				Transform comaTransform = _comaGameObject.transform;
				// LookRotation turns local +z toward the velocity, and the tail particles are
				// placed along -z, so the dust tail and coma trail behind the motion.
				Quaternion q = Quaternion.LookRotation(velocityVector);
				_dustGameObject.transform.rotation = q;
				comaTransform.rotation = q;
				
				vectorToSun = (Vector3)(explorerCamera.closestStar.worldPosition - parent.worldPosition);
				
				// would probably need to do this in FixedUpdate instead of Update if this wasn't just a test
				_ionGameObject.transform.rotation = Quaternion.LookRotation(vectorToSun);
				
				float particleSizeScale = 1.0f;
				
				// update particles
				particles = _dustGameObject.particleEmitter.particles;
				for (int i = 0; i < particles.Length; i++)
				{
					// Dust particle i starts i cubed times 0.06 behind the nucleus, e.g. i=10 at
					// 60 units, before bending and the half-scaleFactor scaling.
					particles[i].position = -Vector3.forward * Mathf.Pow(i, 3) * dustTailLengthMultiplier;
					particles[i].position = GetPositionAtPosition(explorerCamera, particles[i].position, i);
					particles[i].position *= scaleFactor * 0.5f;
					
					// Size is a cubic term plus a 7000 floor, all times scaleFactor: i=30 gives
					// 27000/30*0.2+7000=7180.
					particles[i].size = (i * i * ((float)i / 30.0f) * particleSizeScale * dustTailThicknessMultiplier + 7000.0f) * scaleFactor;
					// Same bound as alphaTail, but with each index's linear falloff, so the far
					// end of the tail fades out.
					particles[i].color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp(GetAlphaAtPosition(i) * alphaNucComa, 0.0f, dustTailBrightnessClamp * Mathf.Pow(alphaAll, 2.0f)));
				}
				_dustGameObject.particleEmitter.particles = particles;
				
				particles = _ionGameObject.particleEmitter.particles;
				for (int i = 0; i < particles.Length; i++)
				{
					// The ion tail is not bent; it lies straight along -z, which the rotation
					// above points away from the star, and the added -forward moves it one further
					// unscaled unit back.
					particles[i].position = -Vector3.forward * Mathf.Pow(i, 3) * ionTailLengthMultiplier * scaleFactor * 0.5f;
					particles[i].position += -Vector3.forward;
					
					particles[i].size = (i * i * ((float)i / 30.0f) * particleSizeScale * ionTailThicknessMultiplier + 7000.0f) * scaleFactor;
					particles[i].color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp(GetAlphaAtPosition(i) * alphaNucComa, 0.0f, ionTailBrightnessClamp * Mathf.Pow(alphaAll, 2.0f)));
				}
				_ionGameObject.particleEmitter.particles = particles;
				
				// jets
				if (_jetGameObject.renderer.enabled)
				{
					// The first visible frame only creates the jet particles; launching waits for
					// the next frame.
					if (!jetsCreated)
					{
						ConstructJets();
						jetsCreated = true;
						lastJetActivationTimer = 0.0f;
					}
					else
					{
						if (!jetsActivated)
						{
							// initialize all Comet Jets
							for (int i = 0; i < NUM_JETS; i++)
							{
								// Each jet has an even chance of being launched now.
								if (UnityEngine.Random.value > 0.5f)
								{
									ActivateJet(i);
								}
							}
							for (int i = 0; i < NUM_JETS; i++)
							{
								// Every jet, launched or not, is advanced by 40 plus up to 40
								// either way, so between 0 and 80, and jets therefore start at
								// different points of their fade.
								UpdateJet(i, NUM_PARTICLES_PER_JET + (UnityEngine.Random.value - 0.5f) * JET_LIFETIME);
							}
							_jetGameObject.particleEmitter.particles = jetParticleArray;
							jetsActivated = true;
						}
						
						// Simulated time for this frame: the time rate times the frame delta.
						float elapsedTime = (float)(TimeManager.Get ().timeRate * Common.Time.DeltaTimeManager.dt);
						// At 20 or more units per frame the jets are frozen and made transparent;
						// below that, the tint moves toward clear in proportion, so 10 units per
						// frame gives a colour halfway between jetColor and clear.
						if (elapsedTime < 20.0f)
						{
							jetGameObject.renderer.material.SetColor("_TintColor", Color.Lerp(jetColor, Color.clear, elapsedTime / 20.0f));
							for (int i = 0; i < NUM_JETS; i++)
							{
								UpdateJet(i, elapsedTime);
							}
							lastJetActivationTimer += elapsedTime;
							if (lastJetActivationTimer > 5.0)
							{
								// With a 60% chance, the slot at currentJet is relaunched if its
								// lifetime is over; currentJet only advances on a launch, so a
								// still-visible jet holds up the rotation until it expires.
								if (UnityEngine.Random.value > 0.4f && !particleJets[currentJet].visible)
								{
									ActivateJet(currentJet);
									currentJet++;
									if (currentJet == NUM_JETS)
									{
										currentJet = 0;
									}
								}
								lastJetActivationTimer = 0.0f;
							}
						}
						else
						{
							jetGameObject.renderer.material.SetColor("_TintColor", Color.clear);
						}
						
						// jetParticleArray is a copy, so launches and alpha changes appear only
						// after this assignment.
						_jetGameObject.particleEmitter.particles = jetParticleArray;
					}
				}
				
				// nucleus
				float nucleusSize = parent.objectRadius * 1000.0f / 50000.0f;
				// nucleusSize is objectRadius/50 and acts as the lower bound: a radius of 5 gives
				// 0.1, so at 10,000 units lodScale is 0.2, and it reaches 1 from 50,000 units on.
				float lodScale = Mathf.Clamp((float)(parent.realDistance[explorerCamera]) / 50000.0f, nucleusSize, 1.0f);
				
				// coma (backplate)
				particles = _comaGameObject.particleEmitter.particles;
				
				// A field of view below 5 dims the coma in proportion, e.g. 2.5 halves it.
				float fov = Mathf.Clamp01(explorerCamera.fieldOfView / 5.0f);
				
				// Particle 0 is the nucleus; particles 1 to 3 are coma layers of decreasing size
				// and alpha, and the last two are offset behind along -z.
				particles[0].size = 1000.0f * scaleFactor * lodScale;
				particles[0].color = new Color(comaNucleusColor.r, comaNucleusColor.g, comaNucleusColor.b, 1.0f * alphaNucComa * 0.75f * fov);
				particles[0].position = Vector3.zero;
				
				particles[1].size = 55000.0f * scaleFactor;
				particles[1].color = new Color(comaColor.r, comaColor.g, comaColor.b, Mathf.Clamp(0.25f * alphaNucComa, 0.0f, comaBrightnessClamp) * fov);
				particles[1].position = Vector3.zero;
				
				particles[2].size = 42000.0f * scaleFactor;
				particles[2].color = new Color(comaColor.r, comaColor.g, comaColor.b, Mathf.Clamp(0.2f * alphaNucComa, 0.0f, comaBrightnessClamp) * fov);
				particles[2].position = -Vector3.forward * 10000.0f * scaleFactor;
				
				particles[3].size = 30000.0f * scaleFactor;
				particles[3].color = new Color(comaColor.r, comaColor.g, comaColor.b, Mathf.Clamp(0.05f * alphaNucComa, 0.0f, comaBrightnessClamp) * fov);
				// This offset reuses the coma fade constant as a distance: 20,000 units times
				// scaleFactor.
				particles[3].position = -Vector3.forward * COMA_FADE_DISTANCE * scaleFactor;
				
				for(int i = 0; i < particles.Length; i++)
				{
					// Every coma particle is shifted by objectRadius along the direction of the
					// parent's world position from the origin, converted into the coma's local
					// space.
					particles[i].position += _comaGameObject.transform.InverseTransformDirection(parent.transform.position.normalized) * parent.objectRadius;
				}
				
				_comaGameObject.particleEmitter.particles = particles;
			}
		}

		/// <summary>
		/// Linear falloff over the 256 particles: index 0 gives 1, 128 gives 0.5 and 255 gives
		/// 1/256.
		/// </summary>
		private float GetAlphaAtPosition(int pos)
		{
			float alpha = 1.0f;

			alpha *= (DUST_TRAIL_PARTICLE_NUMBER - pos) / (float)256;
				
			return alpha;
		}
		
		/// <summary>
		/// Pushes a dust particle away from the closest star. The push grows with 1e12 over the
		/// squared star distance and with the particle's distance from the nucleus to the power
		/// 1.85, so particles further down the tail bend more, and a comet far from the star bends
		/// less. The star vector is taken into the dust object's local space to match
		/// particleLocalPosition.
		/// </summary>
		private Vector3 GetPositionAtPosition(Explorer.Camera.Camera explorerCamera, Vector3 particleLocalPosition, int particleIndex)
		{
			Vector3 pos = particleLocalPosition;
			Vector3 v1 = (Vector3)(explorerCamera.closestStar.worldPosition - parent.worldPosition);
			Vector3 localV = _dustGameObject.transform.InverseTransformDirection(v1);
			float dist = 1.0f / Mathf.Pow(localV.magnitude, 2.0f) * 1000000000000.0f;
			
			float depletionFactor = dist * (Mathf.Pow(particleLocalPosition.magnitude, 1.85f) * particlePositionMultiplier);
			pos += -localV * depletionFactor;
			
			return pos;
		}
		
		private void ConstructJets()
		{
			// Emits all 400 jet particles at the origin, clear and with infinite energy, so slices
			// can later be repositioned without further emission.
			for (int i = 0; i < (CometTail.NUM_JETS * CometTail.NUM_PARTICLES_PER_JET); i++)
			{
				_jetGameObject.particleEmitter.Emit(Vector3.zero, Vector3.zero, 1.0f, System.Single.PositiveInfinity, Color.clear);
			}
			
			for (int i = 0; i < CometTail.NUM_JETS; i++)
			{
				// Jet i owns indices 40i to 40i+39, e.g. jet 3 owns 120 to 159.
				particleJets[i] = new ParticleJet(i * CometTail.NUM_PARTICLES_PER_JET, (i + 1) * CometTail.NUM_PARTICLES_PER_JET);
			}
			
			// Cached copy that ActivateJet and UpdateJet edit and PostCameraUpdate writes back to
			// the emitter.
			jetParticleArray = _jetGameObject.particleEmitter.particles;
		}
		
		private void ActivateJet(int jetNumber)
		{
			int index = particleJets[jetNumber].start;
			
			// Random launch direction, flipped into the hemisphere facing the star in the parent's
			// local space.
			Vector3 instanceVector = UnityEngine.Random.onUnitSphere;
			Vector3 normalizedVector = parent.transform.InverseTransformDirection(vectorToSun).normalized;
			// no back jets or else it looks weird
			if (Vector3.Dot(instanceVector, normalizedVector) < 0.0f)
			{
				instanceVector = -instanceVector;
			}
			
			float baseSize = 0.2f;
			// Per-launch randomness: a spacing factor of 0.15 to 0.40 and a growth of 0.04 to 0.12
			// per particle.
			float expansionTimeScale = 0.15f + (UnityEngine.Random.value * 0.25f);
			float growthSizeScale = 0.04f + (UnityEngine.Random.value * 0.08f);
			for (int i = 0; i < CometTail.NUM_PARTICLES_PER_JET; i++)
			{
				// Particles step outward along the direction at 1+expansion*i from the centre,
				// e.g. the last at 1+0.15*39=6.85 with the smallest spacing, with random scatter
				// that grows to 0.4*39/40 at the tip.
				Vector3 offset = instanceVector * (1 + expansionTimeScale * i) + UnityEngine.Random.insideUnitSphere * (((float)i) / (float)CometTail.NUM_PARTICLES_PER_JET) * 0.4f;
				float size = baseSize + growthSizeScale * i + UnityEngine.Random.value * 0.2f;
				// Alpha starts at 0; UpdateJet raises it.
				Color color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				jetParticleArray[index + i].position = offset;
				jetParticleArray[index + i].color = color;
				jetParticleArray[index + i].size = size;
			}
			
			// Restarts the jet's clock, which makes visible true again.
			particleJets[jetNumber].simTimeElapsed = 0.0;
		}

		private void UpdateJet(int jetNumber, float timeElapsed)
		{
			ParticleJet jet = particleJets[jetNumber];
			// The struct is copied out, advanced and stored back; without the store, the new time
			// would be lost.
			jet.simTimeElapsed = jet.simTimeElapsed + (double)timeElapsed;
			particleJets[jetNumber] = jet;
			// The input runs from 0 to 2 over the lifetime and PingPong folds it back, so the jet
			// fades in and then out: with lifetime 80, t=20 gives 0.5, 40 gives 1, 60 gives 0.5,
			// and 80 or more gives 0.
			float alpha = Mathf.Clamp01 ((float)(jet.simTimeElapsed / jet.lifetime)) * 2.0f;
			
			for (int i = 0; i < CometTail.NUM_PARTICLES_PER_JET; i++)
			{
				float localAlpha = alpha;
				localAlpha = Mathf.PingPong(localAlpha, 1.0f);
				
				Color color = jetParticleArray[jet.start + i].color;
				// Every particle of the jet gets the same alpha, and its colour channels are kept.
				jetParticleArray[jet.start + i].color = new Color(color.r, color.g, color.b, localAlpha);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// The GameObjects are destroyed on the first disposal whether or not disposing is
				// true; only clearing the managed arrays depends on it.
				MonoBehaviour.Destroy(_dustGameObject);
				MonoBehaviour.Destroy(_comaGameObject);
				MonoBehaviour.Destroy(_ionGameObject);
				MonoBehaviour.Destroy(_jetGameObject);

				if (disposing)
				{
					// Free other state (managed objects).
					particles = null;
					particleJets = null;
					jetParticleArray = null;
				}
			}
			// The base Component call unregisters this component from its parent.
			base.Dispose(disposing);
		}
	} // end CometTail class
} // end Explorer.Objects namespace
