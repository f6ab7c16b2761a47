/*
 * Renders atmospheric scattering around a spheroid body by borrowing the body's own mesh for extra
 * passes. For each pass it swaps in a scattering material set, moves the renderers to the FX
 * layer, may scale the mesh out to the outer radius, and later puts everything back. Three
 * ShaderProperties sets (ground, sky, override) get defaults, are read from XML in Parse, and are
 * reduced by ProcessShaderProperties to precomputed values that SetShaderValues uploads to three
 * materials on every prepare call. AtmosphereManager drives each instance, which registers itself
 * on construction: the manager calls PrepareForGround or PrepareForAtmosphere, then Restore, for
 * the active camera, and it also supplies the sun direction. The state saved between a prepare
 * call and Restore lives in this instance's fields, so the calls must be paired.
 */
using UnityEngine;
using Common.Xml;


using System;

namespace Explorer.Objects
{
	public class Atmosphere : global::Explorer.Objects.Component
	{
		/// <summary>
		/// Weak link to the body whose mesh gets repainted; Update re-resolves it from the parent
		/// whenever the property reads back null.
		/// </summary>
		WeakComponent _parentSphereoidBody;

		/// <summary>
		/// Raw, script-exposed scattering inputs; there is one instance each for ground, sky and
		/// override rendering. Radii are compared against the length of the parent transform's
		/// world position, so they share its units.
		/// </summary>
		[global::EcmaScript.ExposedMember]
		public class ShaderProperties
		{
			[global::EcmaScript.ExposedMember]
			public Color waveLength;
			[global::EcmaScript.ExposedMember]
			public float outerRadius;
			[global::EcmaScript.ExposedMember]
			public float innerRadius;
			[global::EcmaScript.ExposedMember]
			public float eSun;
			[global::EcmaScript.ExposedMember]
			public float kr;
			[global::EcmaScript.ExposedMember]
			public float km;
			[global::EcmaScript.ExposedMember]
			public float scaleDepth;
			[global::EcmaScript.ExposedMember]
			public float samples;
			[global::EcmaScript.ExposedMember]
			public float g;
			[global::EcmaScript.ExposedMember]
			public float alpha = 1;
		}

		/// <summary>
		/// Values derived from a ShaderProperties by ProcessShaderProperties so the per-call upload
		/// in SetShaderValues does little math. They go stale when the matching ShaderProperties
		/// changes, until PrepareShaderProperties runs again.
		/// </summary>
		struct ProcessedShaderProperties
		{
			public Color invWaveLength;
			public float outerRadiusSquared;
			public float innerRadiusSquared;
			public float krESun;
			public float kmESun;
			public float kr4PI;
			public float km4PI;
			public float scale;
			public float scaleOverScaleDepth;
			public float gSquared;
		}

		SpheroidBody parentSpheroidBody
		{
			get { return (SpheroidBody)this._parentSphereoidBody; }
			set { _parentSphereoidBody = value; }
		}

		/// <summary>
		/// When true, each prepare call recomputes the processed properties first, so edits to the
		/// exposed ShaderProperties appear the same frame.
		/// </summary>
		public bool debug = false;

		/// <summary>
		/// Feeds the ground-from-space material only.
		/// </summary>
		[global::EcmaScript.ExposedMember]
		public ShaderProperties groundProperties;
		ProcessedShaderProperties groundProcessedProperties;

		/// <summary>
		/// Feeds the sky-from-space material, and also the sky-from-ground material while
		/// useOverrideProperties is false.
		/// </summary>
		[global::EcmaScript.ExposedMember]
		public ShaderProperties atmosphereProperties;
		ProcessedShaderProperties atmosphereProcessedProperties;

		/// <summary>
		/// Takes the place of atmosphereProperties for the sky-from-ground material and for the sky
		/// scale when useOverrideProperties is true; in that mode its alpha is rewritten on every
		/// PrepareForAtmosphere.
		/// </summary>
		[global::EcmaScript.ExposedMember]
		public ShaderProperties overrideProperties;
		ProcessedShaderProperties overrideProcessedProperties;

		/// <summary>
		/// Each Material is created in BuildMaterials and destroyed in Dispose; its MaterialSet
		/// wrapper is what gets swapped onto the body's object set.
		/// </summary>
		Material groundFromSpace;
		CubeSphere.MaterialSet groundFromSpaceMaterialSet;

		Material atmosphereFromSpace;
		CubeSphere.MaterialSet atmosphereFromSpaceMaterialSet;

		Material atmosphereFromGround;
		CubeSphere.MaterialSet atmosphereFromGroundMaterialSet;

		/// <summary>
		/// Override-mode background tint and the two camera heights that bound its fade and the
		/// override alpha ramp; see PrepareForAtmosphere.
		/// </summary>
		Color overrideBGColor = Color.black;
		double overrideBGStart = 1.0;
		double overrideFull = 0.0;

		/// <summary>
		/// Snapshot of the body's object-set state, taken by a prepare call and written back by
		/// Restore; if no prepare call ran first, Restore writes these initial values.
		/// </summary>
		bool oldRendererEnabled = false;
		int oldLayer = 0;
		Vector3 oldLocalScale = Vector3.one;

		WeakReference _oldMaterialSet;
		/// <summary>
		/// Held through a WeakReference, so this field does not by itself keep the body's material
		/// set reachable. The getter yields null once the target has been collected or reports
		/// isDisposed, and Restore then assigns that null.
		/// </summary>
		CubeSphere.MaterialSet oldMaterialSet
		{
			get 
			{
				if ((this._oldMaterialSet == null) || !this._oldMaterialSet.IsAlive || (this._oldMaterialSet.Target == null) || ((CubeSphere.MaterialSet)this._oldMaterialSet.Target).isDisposed)
				{
					return null;
				}
				return (CubeSphere.MaterialSet)this._oldMaterialSet.Target;
			}
			set { this._oldMaterialSet = new WeakReference(value); }
        }


		/// <summary>
		/// Picks override or sky values for the sky-from-ground material and the sky scale, and
		/// turns on the background tint and alpha fade logic.
		/// </summary>
		[global::EcmaScript.ExposedMember]
		public bool useOverrideProperties = false;

		/// <summary>
		/// Resolves the body first, fills defaults, then creates materials and registers with the
		/// shared manager, so the manager's per-pass loops reach the instance from then on.
		/// Processed properties stay all zero until Parse or PrepareShaderProperties runs.
		/// </summary>
		public Atmosphere(SystemObject parent, string id)
			: base(parent, id)
		{
			this.parentSpheroidBody = this.parent.GetRealSpheroidBody();
			this.InitializeProperties();
			this.BuildMaterials();
            AtmosphereManager.Get().AddAtmosphere(this);
		}

		public override string TypeName()
		{
			return "Atmosphere";
		}
		
		/// <summary>
		/// All three sets start out equal except samples, which is 3 for the sky set and 2 for the
		/// others; Parse later uses the ground set as the fallback for every attribute it reads.
		/// </summary>
		void InitializeProperties()
		{
			this.groundProperties = new ShaderProperties();
			this.groundProperties.waveLength = new Color(0.65f, 0.57f, 0.475f, 1.0f);
			this.groundProperties.outerRadius = 6530.28f;
			this.groundProperties.innerRadius = 6371f;
			this.groundProperties.eSun = 12.0f;
			this.groundProperties.kr = 0.0025f;
			this.groundProperties.km = 0.0015f;
			this.groundProperties.scaleDepth = 0.25f;
			this.groundProperties.samples = 2f;
			this.groundProperties.g = -0.95f;
			this.groundProperties.alpha = 1;

			this.atmosphereProperties = new ShaderProperties();
			this.atmosphereProperties.waveLength = new Color(0.65f, 0.57f, 0.475f, 1.0f);
			this.atmosphereProperties.outerRadius = 6530.28f;
			this.atmosphereProperties.innerRadius = 6371f;
			this.atmosphereProperties.eSun = 12.0f;
			this.atmosphereProperties.kr = 0.0025f;
			this.atmosphereProperties.km = 0.0015f;
			this.atmosphereProperties.scaleDepth = 0.25f;
			this.atmosphereProperties.samples = 3f;
			this.atmosphereProperties.g = -0.95f;
			this.atmosphereProperties.alpha = 1;

			this.overrideProperties = new ShaderProperties();
			this.overrideProperties.waveLength = new Color(0.65f, 0.57f, 0.475f, 1.0f);
			this.overrideProperties.outerRadius = 6530.28f;
			this.overrideProperties.innerRadius = 6371f;
			this.overrideProperties.eSun = 12.0f;
			this.overrideProperties.kr = 0.0025f;
			this.overrideProperties.km = 0.0015f;
			this.overrideProperties.scaleDepth = 0.25f;
			this.overrideProperties.samples = 2f;
			this.overrideProperties.g = -0.95f;
			this.overrideProperties.alpha = 1;
		}

		/// <summary>
		/// Shader.Find looks each shader up by name, so these strings must match the shader names
		/// Unity knows at runtime.
		/// </summary>
		void BuildMaterials()
		{
			this.groundFromSpace = new Material(Shader.Find("Atmosphere/GroundFromSpace"));
			this.groundFromSpaceMaterialSet = new CubeSphere.MaterialSet(this.groundFromSpace, false);

			this.atmosphereFromSpace = new Material(Shader.Find("Atmosphere/SkyFromSpace"));
			this.atmosphereFromSpaceMaterialSet = new CubeSphere.MaterialSet(this.atmosphereFromSpace, false);

			this.atmosphereFromGround = new Material(Shader.Find("Atmosphere/SkyFromGround"));
			this.atmosphereFromGroundMaterialSet = new CubeSphere.MaterialSet(this.atmosphereFromGround, false);
		}

		/// <summary>
		/// With no parent system object nothing is built and null is returned. Otherwise the
		/// constructor runs first and the instance Parse then reads the remaining attributes.
		/// </summary>
		public static Atmosphere Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			if (parentSystemObject != null)
			{
				Atmosphere atmosphere = new Atmosphere(parentSystemObject, id);
				atmosphere.Parse(rootElem);
				return atmosphere;
			}

			return null;
		}

		/// <summary>
		/// Reads attributes in four passes whose order matters: override first, then unprefixed
		/// names into ground, then ground-prefixed names over those, then atmosphere-prefixed names
		/// with the final ground values as fallback. A null element leaves everything, including
		/// the processed values, untouched.
		/// </summary>
		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				this.useOverrideProperties =		XmlParser.ParseBoolAttribute("override", rootElem, this.useOverrideProperties);

				// On a first parse these fallbacks are still the constructor's ground defaults,
				// because ground attributes are read later. Samples defaults to twice the ground
				// count, 2 × 2 = 4.
				this.overrideProperties.waveLength =		XmlParser.ParseColorAttribute("overrideWavelengthColor", rootElem, this.groundProperties.waveLength);
				this.overrideProperties.outerRadius =		XmlParser.ParseFloatAttribute("overrideOuterRadius", rootElem, this.groundProperties.outerRadius);
				this.overrideProperties.innerRadius =		XmlParser.ParseFloatAttribute("overrideInnerRadius", rootElem, this.groundProperties.innerRadius);
				this.overrideProperties.eSun =				XmlParser.ParseFloatAttribute("overrideSunIntensity", rootElem, this.groundProperties.eSun);
				this.overrideProperties.kr =				XmlParser.ParseFloatAttribute("overrideRayleighCoefficient", rootElem, this.groundProperties.kr);
				this.overrideProperties.km =				XmlParser.ParseFloatAttribute("overrideMieCoefficient", rootElem, this.groundProperties.km);
				this.overrideProperties.scaleDepth =		XmlParser.ParseFloatAttribute("overrideScaleDepth", rootElem, this.groundProperties.scaleDepth);
				this.overrideProperties.samples =			XmlParser.ParseFloatAttribute("overrideSamples", rootElem, this.groundProperties.samples * 2);
				this.overrideProperties.g =					XmlParser.ParseFloatAttribute("overrideG", rootElem, this.groundProperties.g);
				// The single alpha attribute feeds all three sets.
				this.overrideProperties.alpha =				XmlParser.ParseFloatAttribute("alpha", rootElem, this.groundProperties.alpha);

				// Unprefixed names set the ground values, and through the fallbacks below they
				// also reach the sky set.
				this.groundProperties.waveLength =		XmlParser.ParseColorAttribute("wavelengthColor", rootElem, this.groundProperties.waveLength);
				this.groundProperties.outerRadius =		XmlParser.ParseFloatAttribute("outerRadius", rootElem, this.groundProperties.outerRadius);
				this.groundProperties.innerRadius =		XmlParser.ParseFloatAttribute("innerRadius", rootElem, this.groundProperties.innerRadius);
				this.groundProperties.eSun =			XmlParser.ParseFloatAttribute("sunIntensity", rootElem, this.groundProperties.eSun);
				this.groundProperties.kr =				XmlParser.ParseFloatAttribute("rayleighCoefficient", rootElem, this.groundProperties.kr);
				this.groundProperties.km =				XmlParser.ParseFloatAttribute("mieCoefficient", rootElem, this.groundProperties.km);
				this.groundProperties.scaleDepth =		XmlParser.ParseFloatAttribute("scaleDepth", rootElem, this.groundProperties.scaleDepth);
				this.groundProperties.samples =			XmlParser.ParseFloatAttribute("samples", rootElem, this.groundProperties.samples);
				this.groundProperties.g =				XmlParser.ParseFloatAttribute("g", rootElem, this.groundProperties.g);
				this.groundProperties.alpha =			XmlParser.ParseFloatAttribute("alpha", rootElem, this.groundProperties.alpha);

				// A ground-prefixed attribute wins over the unprefixed one only because it is read
				// afterwards.
				this.groundProperties.waveLength =		XmlParser.ParseColorAttribute("groundWavelengthColor", rootElem, this.groundProperties.waveLength);
				this.groundProperties.outerRadius =		XmlParser.ParseFloatAttribute("groundOuterRadius", rootElem, this.groundProperties.outerRadius);
				this.groundProperties.innerRadius =		XmlParser.ParseFloatAttribute("groundInnerRadius", rootElem, this.groundProperties.innerRadius);
				this.groundProperties.eSun =			XmlParser.ParseFloatAttribute("groundSunIntensity", rootElem, this.groundProperties.eSun);
				this.groundProperties.kr =				XmlParser.ParseFloatAttribute("groundRayleighCoefficient", rootElem, this.groundProperties.kr);
				this.groundProperties.km =				XmlParser.ParseFloatAttribute("groundMieCoefficient", rootElem, this.groundProperties.km);
				this.groundProperties.scaleDepth =		XmlParser.ParseFloatAttribute("groundScaleDepth", rootElem, this.groundProperties.scaleDepth);
				this.groundProperties.samples =			XmlParser.ParseFloatAttribute("groundSamples", rootElem, this.groundProperties.samples);
				this.groundProperties.g =				XmlParser.ParseFloatAttribute("groundG", rootElem, this.groundProperties.g);
				this.groundProperties.alpha =			XmlParser.ParseFloatAttribute("alpha", rootElem, this.groundProperties.alpha);

				// Example: samples="3" with no atmosphereSamples gives ground 3 and sky 3 × 2 = 6.
				this.atmosphereProperties.waveLength =		XmlParser.ParseColorAttribute("atmosphereWavelengthColor", rootElem, this.groundProperties.waveLength);
				this.atmosphereProperties.outerRadius =		XmlParser.ParseFloatAttribute("atmosphereOuterRadius", rootElem, this.groundProperties.outerRadius);
				this.atmosphereProperties.innerRadius =		XmlParser.ParseFloatAttribute("atmosphereInnerRadius", rootElem, this.groundProperties.innerRadius);
				this.atmosphereProperties.eSun =			XmlParser.ParseFloatAttribute("atmosphereSunIntensity", rootElem, this.groundProperties.eSun);
				this.atmosphereProperties.kr =				XmlParser.ParseFloatAttribute("atmosphereRayleighCoefficient", rootElem, this.groundProperties.kr);
				this.atmosphereProperties.km =				XmlParser.ParseFloatAttribute("atmosphereMieCoefficient", rootElem, this.groundProperties.km);
				this.atmosphereProperties.scaleDepth =		XmlParser.ParseFloatAttribute("atmosphereScaleDepth", rootElem, this.groundProperties.scaleDepth);
				this.atmosphereProperties.samples =			XmlParser.ParseFloatAttribute("atmosphereSamples", rootElem, this.groundProperties.samples * 2);
				this.atmosphereProperties.g =				XmlParser.ParseFloatAttribute("atmosphereG", rootElem, this.groundProperties.g);
				this.atmosphereProperties.alpha =			XmlParser.ParseFloatAttribute("alpha", rootElem, this.groundProperties.alpha);

				this.overrideBGColor =						XmlParser.ParseColorAttribute("overrideBG", rootElem, this.overrideBGColor);
				this.overrideBGStart =						XmlParser.ParseDoubleAttribute("overrideBGStart", rootElem, this.overrideBGStart);
				this.overrideFull =							XmlParser.ParseDoubleAttribute("overrideFull", rootElem, this.overrideFull);

				// Must follow every read so the processed values match what was parsed.
				this.PrepareShaderProperties();

				base.Parse(rootElem);
			}
		}

		/// <summary>
		/// The materials are destroyed on both dispose paths. The MaterialSets, the manager
		/// registration and the references are released only when disposing is true. The disposed
		/// flag guards both steps, and base.Dispose runs on every call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				UnityEngine.Object.Destroy(this.groundFromSpace);
				UnityEngine.Object.Destroy(this.atmosphereFromSpace);
				UnityEngine.Object.Destroy(this.atmosphereFromGround);

				if (disposing)
				{
					this.groundFromSpaceMaterialSet.Dispose();
					this.atmosphereFromSpaceMaterialSet.Dispose();
					this.atmosphereFromGroundMaterialSet.Dispose();
					AtmosphereManager.Get().RemoveAtmosphere(this);
					this.parentSpheroidBody = null;
					this.oldMaterialSet = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Re-resolves the body from the parent whenever the weak link reads back null.
		/// </summary>
		public override void Update()
		{
			if (this.parentSpheroidBody == null)
			{
				this.parentSpheroidBody = this.parent.GetRealSpheroidBody();
			}
		}

		/// <summary>
		/// Exposed to script so edits to the three ShaderProperties objects can be pushed into the
		/// processed values. Without this call, or the debug flag, SetShaderValues keeps uploading
		/// the old derived numbers.
		/// </summary>
		[global::EcmaScript.ExposedFunction]
		public void PrepareShaderProperties()
		{
			ProcessShaderProperties(ref this.groundProcessedProperties, this.groundProperties);
			ProcessShaderProperties(ref this.atmosphereProcessedProperties, this.atmosphereProperties);
			ProcessShaderProperties(ref this.overrideProcessedProperties, this.overrideProperties);
		}

		/// <summary>
		/// Worked with the defaults: krESun = 0.0025 × 12 = 0.03, kmESun = 0.0015 × 12 = 0.018,
		/// kr4PI = 0.0025 × 4π ≈ 0.0314, gSquared = 0.95² = 0.9025.
		/// </summary>
		static void ProcessShaderProperties(ref ProcessedShaderProperties processedShaderProperties, ShaderProperties shaderProperties)
		{
			// Raises each channel to the power −4; red 0.65 gives about 5.60, and a zero channel
			// gives infinity.
			processedShaderProperties.invWaveLength = new Color(Mathf.Pow(shaderProperties.waveLength[0], -4), Mathf.Pow(shaderProperties.waveLength[1], -4), Mathf.Pow(shaderProperties.waveLength[2], -4), 1);
			processedShaderProperties.outerRadiusSquared = shaderProperties.outerRadius * shaderProperties.outerRadius;
			processedShaderProperties.innerRadiusSquared = shaderProperties.innerRadius * shaderProperties.innerRadius;
			processedShaderProperties.krESun = shaderProperties.kr * shaderProperties.eSun;
			processedShaderProperties.kmESun = shaderProperties.km * shaderProperties.eSun;
			processedShaderProperties.kr4PI = shaderProperties.kr * 4 * (float)Math.PI;
			processedShaderProperties.km4PI = shaderProperties.km * 4 * (float)Math.PI;
			// Equal radii divide by zero. The defaults give 1 / (6530.28 − 6371) = 1 / 159.28 ≈
			// 0.00628, and dividing by scaleDepth 0.25 gives about 0.0251; a zero scaleDepth also
			// divides by zero.
			processedShaderProperties.scale = 1 / (shaderProperties.outerRadius - shaderProperties.innerRadius);
			processedShaderProperties.scaleOverScaleDepth = processedShaderProperties.scale / shaderProperties.scaleDepth;
			processedShaderProperties.gSquared = shaderProperties.g * shaderProperties.g;
		}

		/// <summary>
		/// Uploads the shared camera and light values, plus each material's own parameter set. The
		/// three shaders use different property names (for example _LightDir versus _v4LightDir),
		/// so a renamed shader property must be renamed here too.
		/// </summary>
		void SetShaderValues()
		{
			// Negated sun forward, expressed in the body's local axes; InverseTransformDirection
			// applies rotation only, so lengths stay in world units.
			Vector3 _v3LightDirInverseTransform = this.parent.transform.InverseTransformDirection((Vector3)(-AtmosphereManager.Get().GetSunlightDirection()));
			// The camera is taken to sit at the world origin: its offset from the body is the
			// negated body position, and its height is that position's length.
			Vector3 _v3CameraPosInverseTransform = this.parent.transform.InverseTransformDirection(-this.parent.transform.position);
			float    _fCameraHeight = this.parent.transform.position.magnitude;
			float    _fCameraHeight2 = _fCameraHeight * _fCameraHeight;
			this.groundFromSpace.SetVector("_LightDir", _v3LightDirInverseTransform);
			this.groundFromSpace.SetVector("_CameraPosition", new Vector4(_v3CameraPosInverseTransform[0], _v3CameraPosInverseTransform[1], _v3CameraPosInverseTransform[2], 0));
			this.groundFromSpace.SetFloat("_CameraHeight", _fCameraHeight);
			this.groundFromSpace.SetFloat("_CameraHeight2", _fCameraHeight2);
			this.groundFromSpace.SetColor("_InvWaveLength", this.groundProcessedProperties.invWaveLength);
			this.groundFromSpace.SetFloat("_OuterRadius", this.groundProperties.outerRadius);
			this.groundFromSpace.SetFloat("_OuterRadius2", this.groundProcessedProperties.outerRadiusSquared);
			this.groundFromSpace.SetFloat("_InnerRadius", this.groundProperties.innerRadius);
			this.groundFromSpace.SetFloat("_InnerRadius2", this.groundProcessedProperties.innerRadiusSquared);
			this.groundFromSpace.SetFloat("_KrESun", this.groundProcessedProperties.krESun);
			this.groundFromSpace.SetFloat("_KmESun", this.groundProcessedProperties.kmESun);
			this.groundFromSpace.SetFloat("_Kr4PI", this.groundProcessedProperties.kr4PI);
			this.groundFromSpace.SetFloat("_Km4PI", this.groundProcessedProperties.km4PI);
			this.groundFromSpace.SetFloat("_Scale", this.groundProcessedProperties.scale);
			this.groundFromSpace.SetFloat("_ScaleDepth", this.groundProperties.scaleDepth);
			this.groundFromSpace.SetFloat("_ScaleOverScaleDepth", this.groundProcessedProperties.scaleOverScaleDepth);
			this.groundFromSpace.SetFloat("_Samples", this.groundProperties.samples);
			this.groundFromSpace.SetFloat("_G", this.groundProperties.g);
			this.groundFromSpace.SetFloat("_G2", this.groundProcessedProperties.gSquared);
			this.groundFromSpace.SetFloat("_Alpha", this.groundProperties.alpha);

			this.atmosphereFromSpace.SetVector("_v4LightDir", _v3LightDirInverseTransform);
			this.atmosphereFromSpace.SetVector("_v4CameraPos", new Vector4(_v3CameraPosInverseTransform[0], _v3CameraPosInverseTransform[1], _v3CameraPosInverseTransform[2], 0));
			this.atmosphereFromSpace.SetFloat("_fCameraHeight", _fCameraHeight);
			this.atmosphereFromSpace.SetFloat("_fCameraHeight2", _fCameraHeight2);
			this.atmosphereFromSpace.SetColor("_cInvWaveLength", this.atmosphereProcessedProperties.invWaveLength);
			this.atmosphereFromSpace.SetFloat("_fOuterRadius", this.atmosphereProperties.outerRadius);
			this.atmosphereFromSpace.SetFloat("_fOuterRadius2", this.atmosphereProcessedProperties.outerRadiusSquared);
			this.atmosphereFromSpace.SetFloat("_fInnerRadius", this.atmosphereProperties.innerRadius);
			this.atmosphereFromSpace.SetFloat("_fInnerRadius2", this.atmosphereProcessedProperties.innerRadiusSquared);
			this.atmosphereFromSpace.SetFloat("_fKrESun", this.atmosphereProcessedProperties.krESun);
			this.atmosphereFromSpace.SetFloat("_fKmESun", this.atmosphereProcessedProperties.kmESun);
			this.atmosphereFromSpace.SetFloat("_fKr4PI", this.atmosphereProcessedProperties.kr4PI);
			this.atmosphereFromSpace.SetFloat("_fKm4PI", this.atmosphereProcessedProperties.km4PI);
			this.atmosphereFromSpace.SetFloat("_fScale", this.atmosphereProcessedProperties.scale);
			this.atmosphereFromSpace.SetFloat("_fScaleDepth", this.atmosphereProperties.scaleDepth);
			this.atmosphereFromSpace.SetFloat("_fScaleOverScaleDepth", this.atmosphereProcessedProperties.scaleOverScaleDepth);
			this.atmosphereFromSpace.SetFloat("_Samples", this.atmosphereProperties.samples);
			this.atmosphereFromSpace.SetFloat("_G", this.atmosphereProperties.g);
			this.atmosphereFromSpace.SetFloat("_G2", this.atmosphereProcessedProperties.gSquared);
			this.atmosphereFromSpace.SetFloat("_Alpha", this.atmosphereProperties.alpha);

			// Only this material switches parameter by parameter between override and sky values,
			// following useOverrideProperties.
			this.atmosphereFromGround.SetColor("_Color", Color.clear);
			this.atmosphereFromGround.SetVector("_v4LightDir", _v3LightDirInverseTransform);
			this.atmosphereFromGround.SetVector("_v4CameraPos", new Vector4(_v3CameraPosInverseTransform[0], _v3CameraPosInverseTransform[1], _v3CameraPosInverseTransform[2], 0));
			this.atmosphereFromGround.SetFloat("_fCameraHeight", _fCameraHeight);
			this.atmosphereFromGround.SetFloat("_fCameraHeight2", _fCameraHeight2);
			this.atmosphereFromGround.SetColor("_cInvWaveLength", (this.useOverrideProperties ? this.overrideProcessedProperties.invWaveLength : this.atmosphereProcessedProperties.invWaveLength));
			this.atmosphereFromGround.SetFloat("_fOuterRadius", (this.useOverrideProperties ? this.overrideProperties.outerRadius : this.atmosphereProperties.outerRadius));
			this.atmosphereFromGround.SetFloat("_fOuterRadius2", (this.useOverrideProperties ? this.overrideProcessedProperties.outerRadiusSquared : this.atmosphereProcessedProperties.outerRadiusSquared));
			this.atmosphereFromGround.SetFloat("_fInnerRadius", (this.useOverrideProperties ? this.overrideProperties.innerRadius : this.atmosphereProperties.innerRadius));
			this.atmosphereFromGround.SetFloat("_fInnerRadius2", (this.useOverrideProperties ? this.overrideProcessedProperties.innerRadiusSquared : this.atmosphereProcessedProperties.innerRadiusSquared));
			this.atmosphereFromGround.SetFloat("_fKrESun", (this.useOverrideProperties ? this.overrideProcessedProperties.krESun : this.atmosphereProcessedProperties.krESun));
			this.atmosphereFromGround.SetFloat("_fKmESun", (this.useOverrideProperties ? this.overrideProcessedProperties.kmESun : this.atmosphereProcessedProperties.kmESun));
			this.atmosphereFromGround.SetFloat("_fKr4PI", (this.useOverrideProperties ? this.overrideProcessedProperties.kr4PI : this.atmosphereProcessedProperties.kr4PI));
			this.atmosphereFromGround.SetFloat("_fKm4PI", (this.useOverrideProperties ? this.overrideProcessedProperties.km4PI : this.atmosphereProcessedProperties.km4PI));
			this.atmosphereFromGround.SetFloat("_fScale", (this.useOverrideProperties ? this.overrideProcessedProperties.scale : this.atmosphereProcessedProperties.scale));
			this.atmosphereFromGround.SetFloat("_fScaleDepth", (this.useOverrideProperties ? this.overrideProperties.scaleDepth : this.atmosphereProperties.scaleDepth));
			this.atmosphereFromGround.SetFloat("_fScaleOverScaleDepth", (this.useOverrideProperties ? this.overrideProcessedProperties.scaleOverScaleDepth : this.atmosphereProcessedProperties.scaleOverScaleDepth));
			this.atmosphereFromGround.SetFloat("_Samples", (this.useOverrideProperties ? this.overrideProperties.samples : this.atmosphereProperties.samples));
			this.atmosphereFromGround.SetFloat("_G", (this.useOverrideProperties ? this.overrideProperties.g : this.atmosphereProperties.g));
			this.atmosphereFromGround.SetFloat("_G2", (this.useOverrideProperties ? this.overrideProcessedProperties.gSquared : this.atmosphereProcessedProperties.gSquared));
			this.atmosphereFromGround.SetFloat("_Alpha", (this.useOverrideProperties ? this.overrideProperties.alpha : this.atmosphereProperties.alpha));
		}

		/// <summary>
		/// Turns the body's object set into a ground-scattering pass: renderers on, FX layer and
		/// the ground material set, with the previous values saved for Restore. The scale is saved
		/// but left unchanged. Inactive instances and bodies not visible to this camera are
		/// skipped.
		/// </summary>
		public void PrepareForGround(Explorer.Camera.Camera explorerCamera)
		{
			if (this.isActive && this.parent.isVisible[explorerCamera])
			{
				GameObject rootGameObject = this.parentSpheroidBody.rootGameObject;

				this.oldRendererEnabled = this.parentSpheroidBody.objectSet.areRenderersEnabled;
				this.parentSpheroidBody.objectSet.areRenderersEnabled = true;
				//Render in the FX layer so we dont collide with the depthBuffer or SpaceScape.
				this.oldLayer = this.parentSpheroidBody.objectSet.layer;
				this.parentSpheroidBody.objectSet.layer = (int)Layers.FX;
				this.oldLocalScale = rootGameObject.transform.localScale;

				// Saved before the swap so Restore can put the body's own set back.
				this.oldMaterialSet = this.parentSpheroidBody.objectSet.materialSet;
				this.parentSpheroidBody.objectSet.materialSet = this.groundFromSpaceMaterialSet;

				// Debug recomputes the derived values before the upload; otherwise they date from
				// the last Parse or PrepareShaderProperties.
				if (this.debug == true)
				{
					this.PrepareShaderProperties();
				}
				this.SetShaderValues();
			}
		}

		/// <summary>
		/// Same setup as PrepareForGround, but the mesh is scaled out to the sky shell and given
		/// the sky material set that matches the camera height. In override mode it also tints the
		/// camera background and fades the override alpha.
		/// </summary>
		public void PrepareForAtmosphere(Explorer.Camera.Camera explorerCamera)
		{
			if (this.isActive && this.parent.isVisible[explorerCamera])
			{
				GameObject rootGameObject = this.parentSpheroidBody.rootGameObject;

				this.oldRendererEnabled = this.parentSpheroidBody.objectSet.areRenderersEnabled;
				this.parentSpheroidBody.objectSet.areRenderersEnabled = true;
				//Render in the FX layer so we dont collide with the depthBuffer or SpaceScape.
				this.oldLayer = this.parentSpheroidBody.objectSet.layer;
				this.parentSpheroidBody.objectSet.layer = (int)Layers.FX;
				//Set scale to render at outerRadius.
				this.oldLocalScale = rootGameObject.transform.localScale;

				if (!this.useOverrideProperties)
				{
					// Multiplies the current scale by outer / inner radius; with the defaults that
					// is 6530.28 / 6371 ≈ 1.025.
					rootGameObject.transform.localScale = rootGameObject.transform.localScale * (this.atmosphereProperties.outerRadius / this.atmosphereProperties.innerRadius);

					this.oldMaterialSet = this.parentSpheroidBody.objectSet.materialSet;
					// Inside or on the outer shell uses the from-ground sky. With the default
					// outer radius, a height of 6400 picks from-ground and 7000 picks from-space.
					if (this.parent.transform.position.magnitude <= this.atmosphereProperties.outerRadius)
					{
						this.parentSpheroidBody.objectSet.materialSet = this.atmosphereFromGroundMaterialSet;
					}
					else
					{
						this.parentSpheroidBody.objectSet.materialSet = this.atmosphereFromSpaceMaterialSet;
					}
				}
				else
				{
                    rootGameObject.transform.localScale = rootGameObject.transform.localScale * (this.overrideProperties.outerRadius / this.overrideProperties.innerRadius);

					double _fCameraHeight = this.parent.transform.position.magnitude;
					// Background strength rises from 0 at overrideBGStart to 1 at overrideFull.
					// With the defaults 1.0 and 0.0, a height of 0.5 gives 0.5 and any height of
					// 1.0 or more gives 0.
					float _backgroundStrength = Mathf.Clamp01((float)((this.overrideBGStart - _fCameraHeight) / (this.overrideBGStart - this.overrideFull)));
					// Alpha ramps from 0 at the outer radius to 1 at overrideFull; with a default
					// outer radius of 6530.28 and full of 0, a height of 3265.14 gives 0.5.
					float _alpha = Mathf.Clamp01((float)((this.overrideProperties.outerRadius - _fCameraHeight) / (this.overrideProperties.outerRadius - this.overrideFull)));
					float _illuminationDot = Vector3.Dot(this.parent.transform.position.normalized, explorerCamera.closestStar.transform.position.normalized);
					// Uses the dot product of the body and closest-star directions seen from the
					// origin. Strength is 1 at −0.2 or below, 0.5 at 0.05, and 0 from 0.3 up.
					float _illuminationStrength = Mathf.Clamp01(-2 * (_illuminationDot - 0.3f));

					// Overwrites the black set by AtmosphereManager.PrepareForAtmosphere; when
					// several override atmospheres are processed, the last one decides.
					explorerCamera.settings.backgroundColor = this.overrideBGColor * _backgroundStrength * _illuminationStrength;
					// The computed fade replaces the parsed alpha, so the parsed value lasts only
					// until the first override sky pass.
					this.overrideProperties.alpha = _alpha;
					this.SetShaderValues();

					this.oldMaterialSet = this.parentSpheroidBody.objectSet.materialSet;
					if (_fCameraHeight <= this.overrideProperties.outerRadius)
					{
						this.parentSpheroidBody.objectSet.materialSet = this.atmosphereFromGroundMaterialSet;
					}
					else
					{
						this.parentSpheroidBody.objectSet.materialSet = this.atmosphereFromSpaceMaterialSet;
					}
				}

				if (this.debug == true)
				{
					this.PrepareShaderProperties();
				}
				this.SetShaderValues();
			}
		}

		/// <summary>
		/// Writes back the state saved by the latest prepare call, under the same
		/// active-and-visible condition. It must follow each prepare call, because a second prepare
		/// without Restore in between saves the already modified state.
		/// </summary>
		public void Restore(Explorer.Camera.Camera explorerCamera)
		{
			if (this.isActive && this.parent.isVisible[explorerCamera])
			{
				GameObject rootGameObject = this.parentSpheroidBody.rootGameObject;

				this.parentSpheroidBody.objectSet.areRenderersEnabled = this.oldRendererEnabled;
				this.parentSpheroidBody.objectSet.layer = this.oldLayer;
				rootGameObject.transform.localScale = this.oldLocalScale;

				// May assign null when the saved set was collected or disposed.
				this.parentSpheroidBody.objectSet.materialSet = this.oldMaterialSet;
			}
		}
	}
}
