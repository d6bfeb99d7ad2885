// Stand-in for the asset-store tile-map toolkit: the tile map and its map data.
using System;
using System.Collections.Generic;
using UnityEngine;
using tk2dRuntime.TileMap;

public class tk2dTileMap : MonoBehaviour {
	public tk2dTileMapData data;
	public tk2dSpriteCollectionData SpriteCollectionInst;
	public ColorChannel ColorChannel;
	public Layer[] Layers;
	public int partitionSizeX = 32;
	public int partitionSizeY = 32;
	public bool serializeRenderData;
	[NonSerialized] List<Mesh> spareMeshes = new List<Mesh>();

	public Mesh GetOrCreateMesh() {
		while (spareMeshes.Count > 0) {
			Mesh mesh = spareMeshes[spareMeshes.Count - 1];
			spareMeshes.RemoveAt(spareMeshes.Count - 1);
			if (mesh != null) return mesh;
		}
		return new Mesh();
	}

	// Marks a rebuilt mesh changed so the editor saves it; nothing is saved here.
	public void TouchMesh(Mesh mesh) {
	}

	public void Build(bool editMode, bool forceBuild) {
		float z = 0;
		for (int l = 0; l < Layers.Length; ++l) {
			Layer layer = Layers[l];
			if (l > 0) z -= data.Layers[l].z;
			for (int y = 0; y < layer.numRows; ++y)
				for (int x = 0; x < layer.numColumns; ++x) {
					SpriteChunk chunk = layer.GetChunk(x, y);
					if (chunk.gameObject != null || chunk.IsEmpty) continue;
					chunk.gameObject = new GameObject("Layer " + l + " chunk " + x + " " + y);
					chunk.gameObject.layer = data.Layers[l].unityLayer;
					chunk.gameObject.transform.parent = transform;
					chunk.gameObject.transform.localPosition = new Vector3(x * layer.divX * data.tileSize.x, y * layer.divY * data.tileSize.y, z);
					chunk.gameObject.AddComponent<MeshFilter>();
					chunk.gameObject.AddComponent<MeshRenderer>();
				}
		}
		RenderMeshBuilder.Build(this, editMode, forceBuild);
		ColliderBuilder.Build(this, forceBuild);
		foreach (Layer layer in Layers)
			foreach (SpriteChunk chunk in layer.chunks) {
				if (chunk.IsEmpty && chunk.gameObject != null) {
					chunk.DestroyColliderData(this);
					if (chunk.mesh != null) spareMeshes.Add(chunk.mesh);
					chunk.mesh = null;
					DestroyImmediate(chunk.gameObject);
					chunk.gameObject = null;
				}
				chunk.Dirty = false;
			}
		foreach (ColorChunk chunk in ColorChannel.chunks)
			chunk.Dirty = false;
	}
}

[Serializable]
public class tk2dTileMapData {
	public enum SortMethod { BottomLeft, TopLeft, BottomRight, TopRight }

	public Vector3 tileSize = new Vector3(1, 1, 1);
	public Vector2 tileOffset;
	public UnityEngine.Object[] tilePrefabs = new UnityEngine.Object[0];
	public SortMethod sortMethod;
	public LayerInfo[] Layers = new LayerInfo[0];

	public int NumLayers { get { return Layers.Length; } }

	// Odd rows shift by x tiles along x.
	public void GetTileOffset(out float x, out float y) {
		x = tileOffset.x;
		y = tileOffset.y;
	}
}
