/*
 * Builds a tk2d tile map in memory and checks the meshes it produces for one chunk. Build lays out
 * a 4 × 2 layer with partitions of 4, so the whole map is chunk (0, 0). Sprite 0 is a wall with a
 * box collider in material 0, sprite 1 a floor in material 1. Each test rebuilds the map after
 * FrameLoop.Reset.
 */
using System.Linq;
using tk2dRuntime.TileMap;
using UnityEngine;
using Xunit;

public class TileMap {
	static tk2dSpriteDefinition Sprite(int material, bool wall) {
		// Each definition is a unit quad of four vertices and two triangles, so every tile adds 4
		// render vertices.
		return new tk2dSpriteDefinition {
			positions = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) },
			uvs = new Vector2[4], indices = new[] { 0, 2, 1, 1, 2, 3 }, materialId = material,
			untrimmedBoundsData = new[] { Vector3.zero, new Vector3(1, 1, 0) },
			colliderType = wall ? tk2dSpriteDefinition.ColliderType.Box : tk2dSpriteDefinition.ColliderType.None,
			colliderVertices = new[] { Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f) },
		};
	}

	// A 4 x 2 map in one chunk: walls (material 0) in row 0 at the given columns, floor (material 1) in row 1.
	static SpriteChunk Build(int[] walls, int[] floors) {
		FrameLoop.Reset();
		var map = new GameObject("TileMap").AddComponent<tk2dTileMap>();
		map.partitionSizeX = map.partitionSizeY = 4;
		map.SpriteCollectionInst = new tk2dSpriteCollectionData {
			spriteDefinitions = new[] { Sprite(0, true), Sprite(1, false) },
			materials = new[] { new Material { name = "Walls" }, new Material { name = "Floor" } },
		};
		map.data = new tk2dTileMapData { tilePrefabs = new Object[2], Layers = new[] { new LayerInfo() } };
		map.Layers = new[] { new Layer(4, 2, 4, 4) };
		map.ColorChannel = new ColorChannel(4, 2, 4, 4);
		// Only the colour at (0, 0) is set, so the corner vertex turns red and the rest stay at
		// the default white.
		map.ColorChannel.SetColor(0, 0, Color.red);
		foreach (int x in walls) map.Layers[0].SetTile(x, 0, 0);
		foreach (int x in floors) map.Layers[0].SetTile(x, 1, 1);
		map.Build(false, false);
		return map.Layers[0].GetChunk(0, 0);
	}

	[Fact]
	public void RenderMeshHasSubmeshPerMaterialAndColours() {
		SpriteChunk chunk = Build(new[] { 0 }, new[] { 0, 1, 2 });
		Mesh mesh = chunk.mesh;
		// One wall and three floor tiles give 4 × 4 = 16 vertices.
		Assert.Equal(16, mesh.vertices.Length);
		Assert.Equal(2, mesh.subMeshCount);
		Assert.Equal(new[] { "Walls", "Floor" }, chunk.gameObject.renderer.sharedMaterials.Select(m => m.name));
		Assert.Equal(2, mesh.GetTriangles(0).Length / 3);
		// The submeshes follow material order: 1 quad of walls (2 triangles) and 3 quads of floor
		// (6 triangles).
		Assert.Equal(6, mesh.GetTriangles(1).Length / 3);
		Assert.Equal(Color.red, mesh.colors[0]);
		Assert.Equal(Color.white, mesh.colors[1]);
	}

	[Fact]
	public void ColliderWeldsVerticesAndDropsSharedFaces() {
		Mesh one = Build(new[] { 0, 3 }, new int[0]).colliderMesh;
		Assert.Equal(16, one.vertices.Length);
		// Two walls apart share nothing, so each adds 8 vertices and 8 triangles.
		Assert.Equal(16, one.triangles.Length / 3);
		Mesh two = Build(new[] { 0, 1 }, new int[0]).colliderMesh;
		Assert.Equal(12, two.vertices.Length);
		Assert.Equal(12, two.triangles.Length / 3);
		// For side-by-side walls, welding the 4 shared vertices leaves 16 − 4 = 12. Dropping the
		// two touching faces, 2 triangles each, leaves 16 − 4 = 12 triangles, and every one of the
		// 12 vertices stays in use.
		Assert.Equal(12, two.triangles.Distinct().Count());
	}
}
