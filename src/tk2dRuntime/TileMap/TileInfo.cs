/*
 * Serializable holder for one string, one int and one float.
 */
using UnityEngine;
using System;

namespace tk2dRuntime.TileMap {
    [Serializable]
	public class TileInfo {
		public string stringVal = string.Empty;
		public int intVal = 0;
		public float floatVal = 0;
	}
}
