/*
 * Lazily created singleton that caches prefabs loaded from Resources by name, substituting the
 * meter_cube prefab when a name fails to load.
 */
using System.Collections.Generic;
using UnityEngine;
using EcmaScript;

namespace Explorer
{
	public class PrefabManager
	{
		private static PrefabManager instance = null;
		private Dictionary<string,GameObject> prefabDict;
		
		private PrefabManager()
		{
			prefabDict = new Dictionary<string, GameObject>();
		}
		
		public static PrefabManager Get()
		{
			if (instance == null)
			{
				instance = new PrefabManager();
			}
			
			return instance;
		}
		
		[ExposedFunction]
		public GameObject GetPrefabByName(string prefabName)
		{
			if (!prefabDict.ContainsKey(prefabName))
			{
				prefabDict[prefabName] = Resources.Load(prefabName) as GameObject;
				
				if (prefabDict[prefabName] == null)
				{
					// The fallback is cached under the requested name. If meter_cube itself fails,
					// its entry is already null, so the recursive call returns null instead of
					// looping.
					prefabDict[prefabName] = GetPrefabByName ("Prefabs/meter_cube");
				}
			}
			
			return prefabDict[prefabName];
		}
	}
}
