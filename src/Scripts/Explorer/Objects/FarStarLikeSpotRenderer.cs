/*
 * Draws all far star-like spots through one lazily created, shared legacy particle system. The
 * emitter never emits on its own, and its particles have infinite energy, so they persist until
 * overwritten. Each spot owns two consecutive particles: a core and a halo three times larger at a
 * quarter of the alpha. UpdateSpot writes only into the cached particle array, so changes reach
 * the emitter only when Update assigns that array back.
 */
using Common;
using Explorer.Camera;
using UnityEngine;

namespace Explorer
{
	/// <summary>
	/// This class draws star-like spots at given positions using particles.
	/// </summary>
	public class FarStarLikeSpotRenderer
	{
		int spotCount;
		/// <summary>
		/// Shared instance returned by Get.
		/// </summary>
		static FarStarLikeSpotRenderer instance = null;
		GameObject gameObject;
		ParticleRenderer renderer;
		ParticleEmitter emitter;
		private Particle[] particles;

		
		private FarStarLikeSpotRenderer ()
		{
			gameObject = new GameObject("Far Spot Renderer");
			renderer = gameObject.AddComponent<ParticleRenderer>();
			// A very large limit keeps large spot sizes from being clamped.
			renderer.maxParticleSize = 1e8f;
			renderer.material.shader = Shader.Find ("Particles/Additive");
            renderer.material.mainTexture = (Texture2D)Resources.Load("Common/Textures/GradientBall");
			renderer.material.SetColor("_Main", Color.white);
			renderer.enabled = true;
			emitter = gameObject.AddComponent("EllipsoidParticleEmitter") as ParticleEmitter;
			emitter.emit = false;
			emitter.minSize = 1.0f;
			emitter.maxSize = 1.0f;
			// Infinite energy keeps the particles from ever expiring.
			emitter.minEnergy = float.PositiveInfinity;
			emitter.maxEnergy = float.PositiveInfinity;
			emitter.minEmission = 0.0f;
			emitter.maxEmission = 0.0f;
			emitter.localVelocity = Vector3.zero;
			emitter.rndVelocity = Vector3.zero;
			emitter.useWorldSpace = true;
		}
		
		/// <summary>
		/// Gets the shared FarStarLikeSpotRenderer, creating it on first use.
		/// </summary>
		public static FarStarLikeSpotRenderer Get()
		{
			if (instance == null)
			{
				instance = new FarStarLikeSpotRenderer();
			}
			return instance;
		}
		
        public int AddSpot()
		{
			spotCount++;
			// Two particles per spot: index i owns particles 2i and 2i+1.
			emitter.Emit(Vector3.zero, Vector3.zero, 1.0f, float.PositiveInfinity, Color.white);
			emitter.Emit(Vector3.zero, Vector3.zero, 1.0f, float.PositiveInfinity, Color.white);
			// Refreshes the cached array so it includes the new pair.
			particles = emitter.particles;
			// Zero-based index; for example, the third call returns 2, which owns particles 4 and
			// 5.
			return spotCount-1;
		}
                            

		public void RemoveSpot(int spotIndex)
		{
		}

		/// <summary>
		/// Updates the spot with the given index
		/// </summary>
		/// <param name='position'>
		/// World position of light center.
		/// </param>
		/// <param name='size'>
		/// Size.
		/// </param>
		public void UpdateSpot (int index, Vector3 position, Color color, float size)
		{
			particles[index*2].position = position;
			particles[index*2].color = color;
			particles[index*2].size = size;
			// The halo copies the core's position but uses 1/4 of the alpha and 3x the size.
			color.a *= 0.25f;
			size *= 3.0f;
			particles[index*2+1].position = position;
			particles[index*2+1].color = color;
			particles[index*2+1].size = size;
		}
		
		public void Update()
		{
			// Spot updates become visible only after this runs.
			emitter.particles = particles;
		}

	}

}
