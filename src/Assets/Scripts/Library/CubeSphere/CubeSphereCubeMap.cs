/*
 * Keeps the materials built from one shader definition supplied with textures from any number of
 * texture sets. Parse builds both from XML, and Update, called repeatedly by the owner, starts
 * each set's download and passes each newly completed texture array to the materials. textureSets
 * and appliedTextures are parallel lists, so an entry is only ever added to both together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Xml;

namespace CubeSphere
{
	// The six materials of a cube sphere and the texture sets that fill their properties: Update downloads the sets
	// while doDownloadTextures is set and applies each set's textures as they arrive.
	public class CubeMap : IDisposable
	{
		private MaterialSet _materialSet;
		private List<TextureSet> textureSets = new List<TextureSet>();
		/// <summary>
		/// For each set, the texture array last given to the materials. It is null until that set's
		/// first array has been applied.
		/// </summary>
		private List<Texture2D[]> appliedTextures = new List<Texture2D[]>();
		private bool disposed = false;

		/// <summary>
		/// Read on every Update. While false, sets that have not been triggered are left alone.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool doDownloadTextures = true;

		/// <summary>
		/// Clearing doDownloadTextures or changing this after a set has been triggered does not
		/// requeue it.
		/// </summary>
		[EcmaScript.ExposedMember]
		public DownloadPriority downloadPriority = DownloadPriority.Medium;

		public CubeMap(ShaderDefinition shaderDefinition)
		{
			_materialSet = new MaterialSet(shaderDefinition.CreateMaterials());
		}

		// The element's <shader> and <textureSet> children; null when it has neither.
		public static CubeMap Parse(XmlElement rootElem)
		{
			ShaderDefinition shaderDefinition = rootElem.HasElem("shader") ? ShaderDefinition.Parse(rootElem.GetFirstElem("shader")) : null;
			List<XmlElement> textureSetElems = rootElem["textureSet"];
			if (shaderDefinition == null && textureSetElems == null)
			{
				return null;
			}
			// A list of texture sets without a shader element falls back to the default
			// definition.
			CubeMap cubeMap = new CubeMap(shaderDefinition ?? ShaderDefinition.defaultDefinition);
			foreach (XmlElement elem in textureSetElems ?? new List<XmlElement>())
			{
				TextureSet textureSet = TextureSet.Parse(elem);
				// A set without a baseUrl parses to null and is dropped, so it never gets an
				// appliedTextures slot.
				if (textureSet != null)
				{
					cubeMap.textureSets.Add(textureSet);
					cubeMap.appliedTextures.Add(null);
				}
			}
			return cubeMap;
		}

		public MaterialSet materialSet
		{
			get { return _materialSet; }
		}

		// Every set has arrived.
		[EcmaScript.ExposedMember]
		public bool isReady
		{
			get { return textureSets.TrueForAll(textureSet => textureSet.isReady); }
		}

		// Every set has arrived or failed.
		[EcmaScript.ExposedMember]
		public bool isDownloadDone
		{
			get { return textureSets.TrueForAll(textureSet => textureSet.isDownloadDone); }
		}

		[EcmaScript.ExposedMember]
		public float downloadProgress
		{
			get
			{
				float sum = 0f;
				foreach (TextureSet textureSet in textureSets)
				{
					sum += textureSet.downloadProgress;
				}
				// With no sets the map counts as finished and gives 1. Two sets at 0.5 and 1.0
				// give 0.75.
				return textureSets.Count > 0 ? sum / textureSets.Count : 1f;
			}
		}

		public void Update()
		{
			for (int i = 0; i < textureSets.Count; i++)
			{
				TextureSet textureSet = textureSets[i];
				// Each set is triggered at most once.
				if (doDownloadTextures && !textureSet.downloadHasBeenTriggered)
				{
					textureSet.TriggerDownload(downloadPriority);
				}
				// Arrays are compared by reference. A set publishes a new array each time a whole
				// level arrives, so this runs once per level. Before the first arrival both sides
				// are null and nothing is applied.
				if (textureSet.textures != appliedTextures[i])
				{
					_materialSet.ApplyTextures(textureSet.targetPropertyName, textureSet.textures);
					appliedTextures[i] = textureSet.textures;
				}
			}
		}

		public bool isDisposed
		{
			get { return disposed; }
		}

		public void Dispose()
		{
			// Calls after the first do nothing.
			if (!disposed)
			{
				_materialSet.Dispose();
				foreach (TextureSet textureSet in textureSets)
				{
					textureSet.Dispose();
				}
				disposed = true;
			}
		}
	}
}
