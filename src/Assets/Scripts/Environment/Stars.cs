/*
 * Loads a binary star catalogue from a URL and shows each star as two particles on a legacy Unity
 * particle emitter: a large additive glow and a smaller dot. The constructor builds the GameObject
 * and queues the download. When the download completes, ImportStars fills the star array,
 * CreateStarParticles allocates the particles and InitializeStarColors tints them. After that,
 * callers drive UpdatePositionsAndBrightnesses and UpdateSizes with the camera; both return at
 * once until the catalogue is loaded. Particle 2i is the glow of star i and particle 2i+1 is its
 * dot.
 */
using System.IO;
using UnityEngine;

namespace Explorer.Environment {
  public class Stars {
    /// <summary>
    /// One catalogue entry; lerp is the size factor that each position update derives from apparent
    /// magnitude, and both the alpha and the size formulas scale by it.
    /// </summary>
    private struct Star {
      public float mag;
      public float absMag;
      public float lerp;
      public float absLerp;
      public Color color;
      public Vector3 position;
      public float distance;
    }

    private string _id;
    public string id { get { return _id; } }

    private string _url;
    public string url { get { return _url; } }

    public bool isReady { get { return stars != null; } }

    public bool isVisible {
      get {
        return particleRenderer.enabled;
      }
      
      set {
        particleRenderer.enabled = value;
      }
    }

    private Star[] stars;

    private int _initialUpdateCount;
    public int initialUpdateCount { get { return _initialUpdateCount; } }

    public Stars(string id, string url) {
      _id = id;
      _url = url;

      SetupGameObject();

      // Queues the catalogue download; all the remaining setup happens in OnStarsDownloadDone when
      // the download completes.
      DownloadManager.Get().AddDownload(
        DownloadQueueLocation.Immediate,
        DownloadPriority.Urgent,
        url,
        null,
        OnStarsDownloadDone,
        null,
        3,
        false
      );
    }

    private GameObject gameObject;
    private ParticleRenderer particleRenderer;
    private ParticleEmitter emitter;
    private Particle[] particles;
    public float minimumSize = 2.0f;
    public float glowSizeMultiplier = 1.0f;
    public float dotSizeMultiplier = 0.25f;
    public float glowAlphaMultiplier = 1.0f;
    public float dotAlphaMultiplier = 1.0f;

    public int count {
      get {
        return particles.Length;
      }
    }

    private void SetupGameObject() {
      gameObject = new GameObject(_id);
      gameObject.layer = 9;
      particleRenderer = gameObject.AddComponent<ParticleRenderer>() as ParticleRenderer;
      particleRenderer.maxParticleSize = 100000000.0f;
      particleRenderer.material.shader = Shader.Find("Particles/Additive");
      particleRenderer.material.mainTexture = Resources.Load("Common/Textures/GradientBall") as Texture2D;
      particleRenderer.material.SetColor("_Main", Color.white);
      emitter = gameObject.AddComponent("EllipsoidParticleEmitter") as ParticleEmitter;
      emitter.emit = false;
      emitter.minSize = 1.0f;
      emitter.maxSize = 1.0f;
      emitter.minEnergy = 0.0f;
      emitter.maxEnergy = 0.0f;
      emitter.minEmission = 0.0f;
      emitter.maxEmission = 1.0f;
      emitter.localVelocity = Vector3.zero;
      emitter.rndVelocity = Vector3.zero;
      // Local space keeps particle positions relative to this GameObject, so the unit offsets
      // written later act as directions around it.
      emitter.useWorldSpace = false;
    }

    /// <summary>
    /// The order matters: particles must exist before they can be colored, and both steps need the
    /// star array.
    /// </summary>
    private void OnStarsDownloadDone(Download download, WWW webObject) {
      ImportStars(webObject.bytes);
      CreateStarParticles();
      InitializeStarColors();

      // have to update particles, sizes, times (don't update twice...)
      _initialUpdateCount = 2;
    }

    /// <summary>
    /// Reads little-endian records: an Int32 count, then for each star a float apparent magnitude,
    /// a float absolute magnitude, three color bytes and three float coordinates, which is 23 bytes
    /// per star. A stream that is too short makes BinaryReader throw EndOfStreamException.
    /// </summary>
    private void ImportStars(byte[] byteArray) {
      MemoryStream stream = new MemoryStream(byteArray);
      BinaryReader reader = new BinaryReader(stream);

      int count = reader.ReadInt32();
      stars = new Star[count];

      for (int i = 0; i < stars.Length; i++) {
        Star star = new Star();
        star.mag = reader.ReadSingle();
        star.absMag = reader.ReadSingle();

        // Each byte scales to 0..1, so 128 becomes about 0.502; alpha starts opaque and the update
        // pass overwrites it.
        star.color.r = reader.ReadByte() / 255.0f;
        star.color.g = reader.ReadByte() / 255.0f;
        star.color.b = reader.ReadByte() / 255.0f;
        star.color.a = 1.0f;

        Vector3 pos = Vector3.zero;
        pos.x = reader.ReadSingle();
        pos.y = reader.ReadSingle();
        pos.z = reader.ReadSingle();
        star.position = pos;
        star.distance = star.position.magnitude;

        stars[i] = star;
      }
      reader.Close();
      stream.Close();
    }

    private void CreateStarParticles() {
      // create a few faux particles for the emitter
      for (int i=0; i<stars.Length*2; i++) {
        // Emits two white particles per star at the origin; the per-star loops later overwrite
        // their position, color and size.
        emitter.Emit(Vector3.zero, Vector3.zero, 1.0f, 1.0f, Color.white);	
      }
      // don't update emitter, so these positions are maintained
      particles = emitter.particles;
    }

    private void InitializeStarColors() {
      for (int i = 0; i < stars.Length; i++) {
        Star star = stars[i];
        // Both particles of a star take its catalogue color; the update pass changes only their
        // alpha.
        particles[i*2].color = star.color;
        particles[i*2+1].color = star.color;
      }
      emitter.particles = particles;
    }

    /// <summary>
    /// Places each star's two particles at the star's unit direction from the camera's
    /// transformOrigin and sets their alpha from brightness.
    /// </summary>
    public void UpdatePositionsAndBrightnesses(Explorer.Camera.Camera explorerCamera) {
      if (!isReady) {
        return;
      }
      
      float starBrightness = explorerCamera.settings.starBrightness;
      Vector3 frustumOrigin = (Vector3)explorerCamera.transformOrigin;
      Color color = Color.white;

      for (int i = 0; i < stars.Length; i++) {
        Star star = stars[i];
        //	Update particle positions.

        float distance = (star.position - frustumOrigin).magnitude;            //	Find the distance.
        //	If infinity, set to some super-high number.
        if (float.IsInfinity(distance))
          distance = 1e+20f;

        //	We only need to compute the position and lerp value for those that are not at the frusum's origin.
        if (distance > 0f) {
          //	Find the xyz offsets.
          Vector3 offsetPosition = (star.position - frustumOrigin) / distance;
          //	If we've set the distance to some super-high number, we take care of the (now) near-zero normal.
          if (distance == 1e+20f)
            offsetPosition.Normalize();

          //	Find the scale multiplier lerp value (based on magnitudes).
          float magnitude = star.absMag + 5 * (Mathf.Log10(distance * 3.2407765e-14f) - 1);

          // Computes apparent magnitude with the distance-modulus form m = M + 5(log10 d - 1),
          // after scaling the distance by the constant. Brighter (smaller) magnitudes give larger
          // values, never below minimumSize; for example, m = 0 gives about 12.65.
          stars[i].lerp = Mathf.Max(MagnitudeToValue(magnitude), minimumSize);

          // first even ones are the larger glow.
          color = particles[i * 2].color;
          // With lerp 12.65 and starBrightness 1, the glow alpha is 0.19 + 0.1 = 0.29 before the
          // multiplier.
          color.a = Mathf.Clamp01((star.lerp * 0.015f) + (0.1f * starBrightness)) * glowAlphaMultiplier;
          particles[i * 2].position = offsetPosition;
          particles[i * 2].color = color;

          // then odd ones are the smaller white dot
          color = particles[i * 2 + 1].color;
          // The dot's alpha is steeper and offset down, so dim stars show only their glow. With
          // starBrightness 1, lerp 12.65 gives 1.90 - 0.7 = 1.20, which clamps to 1. Lerp 2 gives
          // 0.3 - 0.7, which is below 0, so the alpha is 0.
          color.a = Mathf.Clamp01((star.lerp * 0.15f) - 0.7f + (0.1f * (starBrightness - 1.0f))) * dotAlphaMultiplier;
          particles[i * 2 + 1].position = offsetPosition;
          particles[i * 2 + 1].color = color;
        }
        else {
          // A star exactly at the camera origin has no direction, so both its particles go to the
          // local origin and keep their previous alpha.
          particles[i * 2].position = Vector3.zero;
          particles[i * 2 + 1].position = Vector3.zero;
        }
      }

      emitter.particles = particles;

      // Counts down from the 2 that OnStarsDownloadDone set.
      _initialUpdateCount--;
    }

    public void UpdateSizes(Explorer.Camera.Camera explorerCamera) {
      if (!isReady) {
        return;
      }

      float starSourceHeight = explorerCamera.settings.starSourceHeight;
      // A zero or negative starSourceHeight is read as a fraction of screen height: -0.5 on a
      // 1080-pixel screen gives 540.
      if (starSourceHeight <= 0.0) {
        starSourceHeight = Screen.height * -starSourceHeight;
      }
      // Remaps the field of view so that 60 stays 60 and 0 becomes 1; the outer glow then uses the
      // wider angle fov*0.95 + 3.
      float fieldOfView = explorerCamera.fieldOfView / 60.0f * 59.0f + 1.0f;

      //	Update particle sizes (calculate once for inner, once for outer).
      float outerSize = CameraUtil.PixelToWorldFactor(starSourceHeight, (fieldOfView * 0.95f) + 3.0f, 1.25f);
      float innerSize = CameraUtil.PixelToWorldFactor(starSourceHeight, fieldOfView, 1.25f);
      for (int i = 0; i < stars.Length; i++) {
        Star star = stars[i];
        // glow
        particles[i * 2].size = outerSize * star.lerp * glowSizeMultiplier;
        // dot
        particles[i * 2 + 1].size = innerSize * star.lerp * dotSizeMultiplier;
      }
      emitter.particles = particles;
    }

    const float SCALE_CONSTANT = 12.652574236199f;
    const float EXP_CONSTANT = -0.24773882275406f;
    //	Convert magnitudes to values with (potentially) arbitrary falloff.
    //	Uses an exponential function, since it's smoother and used in a similar real-world equation.
    private static float MagnitudeToValue(float mag) {
      // Exponential falloff: each magnitude step multiplies the value by about 0.78. Magnitude 0
      // gives about 12.65 and magnitude 5 gives about 3.67.
      return SCALE_CONSTANT * Mathf.Exp(EXP_CONSTANT * mag);
    }
  }
}
