/*
 * Serializable per-layer tile map settings; the builders read useColor, generateCollider and
 * skipMeshGeneration, which default to true, true and false.
 */
using UnityEngine;
using System;

namespace tk2dRuntime.TileMap {
	[Serializable]
	public class LayerInfo {
		public string name;
        public int hash;
		public float z = 0.1f;
		public bool useColor;
		public bool generateCollider;
        public int unityLayer;
        public bool skipMeshGeneration;

		public LayerInfo() {
            unityLayer = 0;
			useColor = true;
			generateCollider = true;
            skipMeshGeneration = false;
		}
	}
}
