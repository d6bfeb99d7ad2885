// Stand-in for the asset-store tile-map toolkit: the sprite collection and its sprite definitions.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition {
	public enum ColliderType { None, Box, Mesh }

	public Vector3[] positions;
	public Vector2[] uvs;
	public int[] indices;
	public int materialId;
	// [0] the centre, [1] the size of the untrimmed sprite.
	public Vector3[] untrimmedBoundsData;
	public ColliderType colliderType;
	// Box: [0] the centre, [1] the half-extents; Mesh: the vertices.
	public Vector3[] colliderVertices;
	public int[] colliderIndicesFwd;
}

[Serializable]
public class tk2dSpriteCollectionData {
	public tk2dSpriteDefinition[] spriteDefinitions;
	public Material[] materials;
}
