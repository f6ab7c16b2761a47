/*
 * Static Unity helpers that compare resolutions by size, push a layer down a whole GameObject
 * hierarchy, and turn every MeshRenderer in a hierarchy on or off.
 */
using UnityEngine;

namespace Precise {
	static public class Helper {
		/// <summary>
		/// Refresh rate is not compared.
		/// </summary>
		static public bool ResolutionsAreEqual(Resolution a, Resolution b) {
			return a.width == b.width && a.height == b.height;
		}
		
		static public void RecursivelySetGameObjectLayer(GameObject gameObject, int layer) {
			gameObject.layer = layer;
			foreach (Transform childTransform in gameObject.transform) {
				RecursivelySetGameObjectLayer(childTransform.gameObject, layer);
			}
		}
		
		static public void SetAllMeshRenderersOnGameObject(GameObject gameObject, bool isEnabled) {
			MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < renderers.Length; i++) {
				renderers[i].enabled = isEnabled;
			}
		}
	}
}
