// Stand-in for the asset-store tile-map toolkit: a layer of sprite ids in chunks.
using System;
using UnityEngine;

namespace tk2dRuntime.TileMap {
	public class SpriteChunk {
		public int[] spriteIds;
		public GameObject gameObject;
		public Mesh mesh;
		public Mesh colliderMesh;
		public MeshCollider meshCollider;
		public bool Dirty;

		public SpriteChunk(int size) {
			spriteIds = new int[size];
			Array.Fill(spriteIds, -1);
		}

		public bool IsEmpty { get { return Array.TrueForAll(spriteIds, id => id < 0); } }

		public void DestroyColliderData(tk2dTileMap tileMap) {
			if (colliderMesh != null) UnityEngine.Object.DestroyImmediate(colliderMesh);
			if (meshCollider != null) UnityEngine.Object.DestroyImmediate(meshCollider);
			colliderMesh = null;
			meshCollider = null;
		}
	}

	public class Layer {
		public int divX, divY, numColumns, numRows;
		public SpriteChunk[] chunks;

		public Layer(int width, int height, int divX, int divY) {
			this.divX = divX;
			this.divY = divY;
			numColumns = (width + divX - 1) / divX;
			numRows = (height + divY - 1) / divY;
			chunks = new SpriteChunk[numColumns * numRows];
			for (int i = 0; i < chunks.Length; ++i)
				chunks[i] = new SpriteChunk(divX * divY);
		}

		public bool IsEmpty { get { return Array.TrueForAll(chunks, c => c.IsEmpty); } }

		public SpriteChunk GetChunk(int x, int y) {
			return chunks[y * numColumns + x];
		}

		public void SetTile(int x, int y, int spriteId) {
			SpriteChunk chunk = GetChunk(x / divX, y / divY);
			chunk.spriteIds[(y % divY) * divX + x % divX] = spriteId;
			chunk.Dirty = true;
		}
	}
}
