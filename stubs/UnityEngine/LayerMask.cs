// Stand-in for the Unity engine: LayerMask (the project's fixed layer table and its layer collision setting).
using System;

namespace UnityEngine {
	public struct LayerMask {
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "Player", "Bullet", "CollectibleWeapon", "Ragdoll", "LevelCollider" };

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }

		// Projectiles never meet each other; every other pair of layers collides.
		internal static bool Collide(int a, int b) { return a != b || names[a] != "Bullet"; }
	}
}
