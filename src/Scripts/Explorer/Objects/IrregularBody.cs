/*
 * A spheroid body whose mesh is displaced by a height map, with its seams repaired afterwards.
 * minRadius and maxRadius are turned into a radial range and offset relative to the parent's
 * objectRadius. The height-map download waits until the parent is visible, on screen and
 * animating. Once the map is ready, the terrain is rebuilt and the seams are repaired a single
 * time; a failed download throws from Update. Parse supplies defaults for the segment count, cube
 * map and height-map source.
 */
using System;
using Common;
using Common.Xml;
using CubeSphere;
using EcmaScript;
using UnityEngine;

namespace Explorer.Objects
{
	/// <summary>
	/// An irregular body.
	/// </summary>
	public class IrregularBody : SpheroidBody
	{
		/************************************************************
		* Object topology
		************************************************************/
		override public string TypeName() {return "IrregularBody";}

		private float _minRadius;
		private float _maxRadius;
		CubeSphere.TerrainModifier _terrainModifier;
		CubeSphere.SeamRepairer _seamRepairer;
		/// <summary>
		/// Becomes true once the downloaded height map has been applied, which ends the Update
		/// state machine.
		/// </summary>
		bool hasTerrainModifierBeenUpdated;
		

		/// <summary>
		/// Initializes a new instance of the IrregularBody class.
		/// </summary>
		public IrregularBody (SystemObject parent, string id, int segments, CubeSphere.CubeMap cubeMap, CubeSphere.TextureSet heightMap):
			base(parent, id, segments, cubeMap, true)
		{
			// Both radii start equal, so the radial range is 0 until they are set.
			_minRadius = 1.0f;
			_maxRadius = 1.0f;
			_terrainModifier = new CubeSphere.TerrainModifier(_meshSet, heightMap);
			_terrainModifier.UpdateTerrain();
			_seamRepairer = new CubeSphere.SeamRepairer(_meshSet);
			// This must follow the creation of _terrainModifier, since it writes into it.
			UpdateRadialRanges();
		}
		
		[ExposedMember]
		public float minRadius
		{
			get {return _minRadius;}
			set
			{
				_minRadius = value;
				UpdateRadialRanges();
			}
		}
		
		[ExposedMember]
		public float maxRadius
		{
			get {return _maxRadius;}
			set
			{
				_maxRadius = value;
				UpdateRadialRanges();
			}
		}	
		
		private void UpdateRadialRanges()
		{
			// Example: objectRadius 10, minRadius 8 and maxRadius 12 give range 0.4 and offset
			// -0.2. An objectRadius of 0 divides by zero.
			_terrainModifier.radialRange = (_maxRadius - _minRadius) / parent.objectRadius;
			_terrainModifier.radialOffset = (_minRadius - parent.objectRadius) / parent.objectRadius;
			
		}
		

		/************************************************************
		* Xml Parsing
		************************************************************/
		new public static IrregularBody Parse(Common.Xml.XmlElement rootElem, SystemObject parentSystemObject)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			
			// 32 segments when the attribute is absent.
			int segments = XmlParser.ParseIntAttribute("segments", rootElem, 32);
			
			CubeSphere.CubeMap cubeMap = CubeSphere.CubeMap.Parse(rootElem);
			if (cubeMap == null)
			{
				// if no cubemap was given, use one with the default shader definition
				cubeMap = new CubeSphere.CubeMap(ShaderDefinition.defaultDefinition);
			}
			cubeMap.doDownloadTextures = false;
			
			CubeSphere.TextureSet heightMap = null;
			if (rootElem.HasElem("heightMap")) {
				heightMap = CubeSphere.TextureSet.Parse(rootElem.GetFirstElem("heightMap"));}
			// The fallback is the 128-sized asset bundle at serverUrl +
			// /content/common/textures/<parent id>/height/128.unity3d.
			if (heightMap == null && parentSystemObject != null)
				heightMap = CubeSphere.TextureSet.FromAssetBundle(Application.Get().serverUrl + "/content/common/textures/" 
				                                                  + parentSystemObject.id + "/height/128.unity3d", 128);
			
			// Any missing piece returns null instead of a partial body.
			if (parentSystemObject != null && segments > 0 && cubeMap != null && heightMap != null)
			{
				IrregularBody obj = new IrregularBody(parentSystemObject, id, segments, cubeMap, heightMap);
				obj.Parse(rootElem);
				return obj;
			}
			else
			{
				
				return null;
			}
		
		}
		
		
		public override void Parse(Common.Xml.XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// Each setter recomputes the radial ranges, minRadius first with the old
				// maxRadius, then again after maxRadius is set.
				minRadius = XmlParser.ParseFloatAttribute("minRadius", rootElem, minRadius);
				maxRadius = XmlParser.ParseFloatAttribute("maxRadius", rootElem, maxRadius);
				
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
				_terrainModifier.Dispose();
				_seamRepairer.Dispose();
			}
			
			base.Dispose(disposing);
		}
		
		/************************************************************
		* Update
		************************************************************/
		public override void Update()
		{
			base.Update();
			// Phase one: trigger the download only once the parent is visible, on screen and
			// animating.
			if (!_terrainModifier.heightMap.downloadHasBeenTriggered)
			{
				bool shouldDownload = parent.isVisibleAtAll && parent.isOnScreenAtAll && parent.animationIsActive;
				if (shouldDownload)
				{
					_terrainModifier.heightMap.TriggerDownload();
				}
			}
			else if (!hasTerrainModifierBeenUpdated)
			{
				if (_terrainModifier.heightMap.isReady)
				{
					// Phase two: apply the height map, then repair the seams, exactly once.
					_terrainModifier.UpdateTerrain();
					_seamRepairer.Repair();
					hasTerrainModifierBeenUpdated = true;
				}
				else if (_terrainModifier.failed)
				{
					// A failed download surfaces as an exception from Update.
					throw new System.ApplicationException("Failed to download required assets to generate terrain.");
				}
			}
		}
	}
}
