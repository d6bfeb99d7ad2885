// Stand-in for the Unity engine: LayerMask (the project's fixed layer table).
using System;

namespace UnityEngine {
	public struct LayerMask {
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "Player", "Bullet", "CollectibleWeapon", "Ragdoll", "LevelCollider" };

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
	}
}
