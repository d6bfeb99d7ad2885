/*
 * Builds a small tk2d tile map in code from three sprites and two materials, runs its build, and
 * prints what the one chunk holds: vertex and submesh counts, triangles per material, the first
 * four vertex colours, and the collider mesh's vertices.
 */
using System;
using System.Linq;
using UnityEngine;
using tk2dRuntime.TileMap;

// A 4 x 2 map in one chunk. Row 0: two box-collider walls side by side, a gap, a mesh-collider
// slant; row 1: two floor tiles of the second material. Sprites are 1 x 1 quads centred on their tile.
static class Program {
	/// <summary>
	/// Every sprite is the same quad of 4 vertices and 2 triangles; only material and collider data
	/// differ.
	/// </summary>
	static tk2dSpriteDefinition Sprite(int materialId, tk2dSpriteDefinition.ColliderType colliderType, Vector3[] colliderVertices, int[] colliderIndices) {
		return new tk2dSpriteDefinition {
			positions = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) },
			uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
			indices = new[] { 0, 2, 1, 1, 2, 3 },
			materialId = materialId,
			untrimmedBoundsData = new[] { Vector3.zero, new Vector3(1, 1, 0) },
			colliderType = colliderType, colliderVertices = colliderVertices, colliderIndicesFwd = colliderIndices,
		};
	}

	static void Main() {
		var wall = Sprite(0, tk2dSpriteDefinition.ColliderType.Box, new[] { Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f) }, null);
		// The slant's collider is a plane along the tile's diagonal from (-0.5, -0.5) to (0.5,
		// 0.5), stretched from z -0.5 to 0.5, drawn as two triangles.
		var slant = Sprite(0, tk2dSpriteDefinition.ColliderType.Mesh, new[] {
			new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f) },
			new[] { 0, 1, 2, 2, 1, 3 });
		var floor = Sprite(1, tk2dSpriteDefinition.ColliderType.None, null, null);

		var map = new GameObject("TileMap").AddComponent<tk2dTileMap>();
		// A partition size of 4 puts the whole 4 x 2 map in chunk (0, 0), the one read below.
		map.partitionSizeX = map.partitionSizeY = 4;
		map.SpriteCollectionInst = new tk2dSpriteCollectionData {
			spriteDefinitions = new[] { wall, slant, floor },
			materials = new[] { new Material { name = "Walls" }, new Material { name = "Floor" } },
		};
		map.data = new tk2dTileMapData { tilePrefabs = new UnityEngine.Object[3], Layers = new[] { new LayerInfo() } };
		map.Layers = new[] { new Layer(4, 2, 4, 4) };
		map.ColorChannel = new ColorChannel(4, 2, 4, 4);
		map.ColorChannel.SetColor(0, 0, Color.red);

		Layer layer = map.Layers[0];
		// SetTile takes x, y and a sprite index: 0 wall, 1 slant, 2 floor; tile (2, 0) stays
		// empty.
		layer.SetTile(0, 0, 0);
		layer.SetTile(1, 0, 0);
		layer.SetTile(3, 0, 1);
		layer.SetTile(0, 1, 2);
		layer.SetTile(1, 1, 2);

		// The meshes are built only here, so all tiles and colours must be set first.
		map.Build(false, false);

		SpriteChunk chunk = layer.GetChunk(0, 0);
		Mesh mesh = chunk.mesh;
		Console.WriteLine("render mesh: " + mesh.vertices.Length + " vertices, " + mesh.subMeshCount + " submeshes");
		Material[] materials = chunk.gameObject.renderer.sharedMaterials;
		// Submesh i is paired with material i of the chunk's renderer.
		for (int i = 0; i < mesh.subMeshCount; ++i)
			Console.WriteLine("  submesh " + i + " (" + materials[i].name + "): " + mesh.GetTriangles(i).Length / 3 + " triangles");
		Console.WriteLine("  colours of the first tile: " + string.Join(" ", mesh.colors.Take(4)));
		Mesh colliderMesh = chunk.meshCollider.sharedMesh;
		Console.WriteLine("collider mesh: " + colliderMesh.vertices.Length + " vertices, " + colliderMesh.triangles.Length / 3 + " triangles");
		foreach (Vector3 v in colliderMesh.vertices)
			Console.WriteLine("  " + v);
	}
}
