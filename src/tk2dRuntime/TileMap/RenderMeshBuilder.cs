/*
 * Builds the render meshes of a tile map, one mesh per chunk. Build visits every chunk of each
 * non-empty layer and rebuilds it when forced or when its sprite or colour chunk is dirty. It
 * clears the old mesh and calls BuildForChunk unless the layer skips mesh generation at runtime.
 * BuildForChunk appends each tile's sprite vertices, UVs and colours and collects triangles in one
 * list per material. It then writes only the non-empty lists as submeshes, with a matching
 * material array on the chunk's renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace tk2dRuntime.TileMap {
	public static class RenderMeshBuilder {
        public static void BuildForChunk(tk2dTileMap tileMap, SpriteChunk chunk, ColorChunk colorChunk, bool useColor, bool skipPrefabs, int baseX, int baseY)
		{
            // Separate index buffers per submesh
            // This will build a mesh with multiple materials on it
            var meshVerts = new List<Vector3>();
            var meshColors = new List<Color>();
            var meshUvs = new List<Vector2>();

            int[] spriteIds = chunk.spriteIds;

            Vector3 tileSize = tileMap.data.tileSize;
            int numSprites = tileMap.SpriteCollectionInst.spriteDefinitions.Length;
            UnityEngine.Object[] prefabs = tileMap.data.tilePrefabs;

            // When colours are requested, the default is the colour channel's clearColor, or white
            // if there is no channel; otherwise it is white.
            Color32 defaultColor = useColor?((tileMap.ColorChannel != null)?tileMap.ColorChannel.clearColor:Color.white):Color.white;

            // Missing or empty colour data turns off per-vertex blending, but defaultColor was
            // picked first, so such a chunk still gets clearColor.
            if (colorChunk == null || colorChunk.colors.Length == 0)
                useColor = false;

			int xStart, xEnd, xStep;
			int yStart, yEnd, yStep;

			// The sort method sets the order in which tiles are appended, which is the order of
			// their triangles within each submesh.
			BuilderUtil.GetLoopOrder(tileMap.data.sortMethod, tileMap.partitionSizeX, tileMap.partitionSizeY, out xStart, out xEnd, out xStep, out yStart, out yEnd, out yStep);

			float tileOffsetX = 0.0f, tileOffsetY = 0.0f;
			tileMap.data.GetTileOffset(out tileOffsetX, out tileOffsetY);
            // There is one index list per material of the sprite collection, and def.materialId
            // selects the list that a tile's triangles go to.
            var indices = new List<Int32>[tileMap.SpriteCollectionInst.materials.Length];
            for (int i = 0; i < indices.Length; ++i)
                    indices[i] = new List<Int32>();

            // Colour data holds one entry per tile corner, so a row has one more entry than tiles;
            // e.g. 32 tiles per row gives 33.
            int colorVertsPerRow = tileMap.partitionSizeX+1;

			for (int y = yStart; y != yEnd; y += yStep) 
            {
				// Odd map rows are shifted by tileOffsetX tiles, in the same way as in the
				// collider builder.
				float currentRowOffset = ((baseY + y) & 1) * tileOffsetX;

                for (int x = xStart; x != xEnd; x += xStep) 
                {
                    int tile = spriteIds[y * tileMap.partitionSizeX + x];

					var tileOrigin = new Vector3(tileSize.x * (x + currentRowOffset), tileSize.y * (y), 0);

                    if (tile < 0 || tile >= numSprites)
                    {
                        continue;
                    }

					if (skipPrefabs && prefabs[tile])
					{
						continue;
					}

                    tk2dSpriteDefinition def = tileMap.SpriteCollectionInst.spriteDefinitions[tile];
                    
					int vertCount = meshVerts.Count;
                    
					for (int i = 0; i < def.positions.Length; ++i) 
                    {
                        if (useColor)
                        {
                            // col0 and col1 are the corners on row y and col2 and col3 those on
                            // row y + 1; x + 1 gives the right-hand corner.
                            var col0 = (Color)colorChunk.colors[ y      * colorVertsPerRow + x    ];
                            var col1 = (Color)colorChunk.colors[ y      * colorVertsPerRow + x + 1];
                            var col2 = (Color)colorChunk.colors[(y + 1) * colorVertsPerRow + x    ];
                            var col3 = (Color)colorChunk.colors[(y + 1) * colorVertsPerRow + x + 1];

                            // The vertex position, measured from untrimmedBoundsData[0] and
                            // shifted by half a tile, becomes a 0 to 1 fraction across the tile;
                            // e.g. with tileSize 1 and localPosition (0.25, -0.5), lerpX is 0.75
                            // and lerpY is 0, giving three quarters col1 and one quarter col0.
                            var localPosition = (def.positions[i] - def.untrimmedBoundsData[0]);
                            var relativePosition = localPosition + (tileMap.data.tileSize * 0.5f);
                            var lerpX = Mathf.Clamp01(relativePosition.x / tileMap.data.tileSize.x);
                            var lerpY = Mathf.Clamp01(relativePosition.y / tileMap.data.tileSize.y);

                            meshColors.Add(Color.Lerp(Color.Lerp(col0, col1, lerpX),
                                                      Color.Lerp(col2, col3, lerpX),
                                                      lerpY)
                            )
                            ;
                        } else
                            meshColors.Add((Color)defaultColor);

                        meshVerts.Add(def.positions[i] + tileOrigin);
                        meshUvs.Add(def.uvs[i]);
                    }

                    // Sprite indices are local to the sprite, so they are offset by vertCount, the
                    // vertex count before this tile.
                    var subIndices = indices[def.materialId];
                    for (int i = 0; i < def.indices.Length; ++i) 
                        subIndices.Add(vertCount + def.indices[i]);
                }
            }

			// An existing chunk mesh is reused, since Build has already cleared it.
			if (chunk.mesh == null)
			{
                chunk.mesh = tileMap.GetOrCreateMesh();
            }

            chunk.mesh.vertices = meshVerts.ToArray();
            chunk.mesh.uv = meshUvs.ToArray();
            chunk.mesh.colors = meshColors.ToArray();

            var chunkMaterials = new List<Material>();
            int submeshIterator = 0;
            int numSubmeshes = 0;

            // Materials are added only for lists that received triangles, in the same order as the
            // submeshes written below, so material k matches submesh k; e.g. with triangles only
            // for materials 0 and 2, submeshes 0 and 1 use those two.
            foreach (var subIndices in indices) {
                if (subIndices.Count > 0) {
                    chunkMaterials.Add(tileMap.SpriteCollectionInst.materials[submeshIterator]);
                    numSubmeshes++;
                }
                submeshIterator++;
            }

            if (numSubmeshes > 0) {
                // subMeshCount is set before SetTriangles so that every submesh index used below
                // exists.
                chunk.mesh.subMeshCount = numSubmeshes;
                
                chunk.gameObject.renderer.materials = chunkMaterials.ToArray();

                int currentSubmesh = 0;
                foreach (var subIndices in indices) {
                    if (subIndices.Count > 0) {
						chunk.mesh.SetTriangles(subIndices.ToArray(), currentSubmesh);
                        currentSubmesh++;
                    }
                }
            }

            chunk.mesh.RecalculateBounds();
            
            // serialized
            if (tileMap.serializeRenderData)
                chunk.mesh.RecalculateNormals();
            
            var meshf = chunk.gameObject.GetComponent<MeshFilter>();
            meshf.sharedMesh = chunk.mesh;
        }

        public static void Build(tk2dTileMap tileMap, bool editMode, bool forceBuild) 
        {
			// Prefab tiles get sprite geometry only in edit mode and are left out at runtime.
			var skipPrefabs = !editMode;
            var buildNonEmpty = !forceBuild;
            
			int numLayers = tileMap.data.NumLayers;
            for (int layerId = 0; layerId < numLayers; ++layerId) 
            {
                Layer layer = tileMap.Layers[layerId];
                if (layer.IsEmpty)
                    continue;

                LayerInfo layerInfo = tileMap.data.Layers[layerId];

                // Vertex colours are used only when the colour channel has data and the layer's
                // useColor is set.
                bool useColors = !tileMap.ColorChannel.IsEmpty && tileMap.data.Layers[layerId].useColor;
            
                for (int y = 0; y < layer.numRows; ++y)
                {
                    int baseY = y * layer.divY;
                    for (int x = 0; x < layer.numColumns; ++x)
                    {
                        int baseX = x * layer.divX;
                        SpriteChunk chunk = layer.GetChunk(x, y);

                        ColorChunk colorChunk = tileMap.ColorChannel.GetChunk(x, y);
                        bool dirtyColor = colorChunk != null && colorChunk.Dirty;

                        // Unforced builds skip chunks whose sprite and colour data are both clean.
                        if (buildNonEmpty && !dirtyColor && !chunk.Dirty)
                            continue;
                        
						// Clearing before the empty check leaves a chunk whose tiles were all
						// removed with an empty mesh instead of its old geometry.
						if (chunk.mesh != null)
							chunk.mesh.Clear();

						if (chunk.IsEmpty)
                            continue;
                        
                        // This equals editMode || !skipMeshGeneration, so the flag suppresses mesh
                        // building only outside edit mode.
                        if (editMode || !editMode && !layerInfo.skipMeshGeneration)
                            BuildForChunk(tileMap, chunk, colorChunk, useColors, skipPrefabs, baseX, baseY);

                        // Every existing chunk mesh, even an empty cleared one, is passed to
                        // TouchMesh.
                        if (chunk.mesh != null)
                            tileMap.TouchMesh(chunk.mesh);
                    }
                }
            }
        }
    }	
}
