/*
 * Builds MeshCollider geometry for a tile map, one mesh per chunk. Build walks each chunk of every
 * non-empty layer that has generateCollider set, skips clean chunks unless forced, and hands the
 * rest to BuildForChunk. That step gathers the box and mesh collider shapes of the chunk's tiles
 * into one vertex and index list. When there are at least three triangles, it welds vertices lying
 * within 0.01 of each other and deletes faces that occur twice. The result replaces the chunk's
 * previous collider mesh, or the collider data is destroyed when nothing remains.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace tk2dRuntime.TileMap
{
    public static class ColliderBuilder
    {
        public static void Build(tk2dTileMap tileMap, bool forceBuild)
        {
            // When not forced, only chunks marked Dirty are rebuilt, while a forced build visits
            // every non-empty chunk.
            bool buildNonEmpty = !forceBuild;

            int numLayers = tileMap.Layers.Length;
            for (int layerId = 0; layerId < numLayers; ++layerId) {
                Layer layer = tileMap.Layers[layerId];
                if (layer.IsEmpty || !tileMap.data.Layers[layerId].generateCollider) continue;

                for (int y = 0; y < layer.numRows; ++y) {
                    // baseX and baseY are the map tile coordinates of the chunk's first tile; e.g.
                    // chunk row 2 with divY 8 starts at tile row 16. They decide which rows get
                    // the odd-row offset.
                    int baseY = y * layer.divY;
                    for (int x = 0; x < layer.numColumns; ++x) {
                        int baseX = x * layer.divX;
                        SpriteChunk chunk = layer.GetChunk(x, y);
                        if (buildNonEmpty && !chunk.Dirty) continue;
                        if (chunk.IsEmpty) continue;
                        BuildForChunk(tileMap, chunk, baseX, baseY);
                    }
                }
            }
        }
                  
        public static void BuildForChunk(tk2dTileMap tileMap, SpriteChunk chunk, int baseX, int baseY)
        {
            Vector3[] vertices = new Vector3[0];
            int[] indices = new int[0];

            BuildLocalMeshForChunk(tileMap, chunk, baseX, baseY, ref vertices, ref indices);

            // Welding and duplicate removal run only for more than six indices, i.e. at least
            // three triangles, which also means WeldVertices always gets a non-empty vertex array.
            if (indices.Length > 6)
            {
                // Faces are compared by vertex index, so duplicates can only be found after
                // welding has merged coinciding positions; the order of these two calls matters.
                vertices = WeldVertices(vertices, ref indices);
                indices = RemoveDuplicateFaces(indices);
            }

            if (vertices.Length > 0)
            {
                // The old collider mesh is destroyed immediately and a fresh one is taken from the
                // tile map rather than being overwritten in place.
                if (chunk.colliderMesh != null)
                {
                    GameObject.DestroyImmediate(chunk.colliderMesh);
                    chunk.colliderMesh = null;
                }

                // An existing MeshCollider on the chunk object is reused, and one is added only if
                // none exists.
                if (chunk.meshCollider == null)
                {
                    chunk.meshCollider = chunk.gameObject.GetComponent<MeshCollider>();
                    if (chunk.meshCollider == null) {
                        chunk.meshCollider = chunk.gameObject.AddComponent<MeshCollider>();
                    }
                }

                chunk.colliderMesh = tileMap.GetOrCreateMesh();
                chunk.colliderMesh.vertices = vertices;
                chunk.colliderMesh.triangles = indices;
                chunk.colliderMesh.RecalculateBounds();
                
                // serialized
                if (tileMap.serializeRenderData)
                    chunk.mesh.RecalculateNormals();
                
                // The collider receives the mesh only after its vertices, triangles and bounds are
                // set, so it is built from the finished data.
                chunk.meshCollider.sharedMesh = chunk.colliderMesh;
            }
            else
            {
                // No collider geometry remains, e.g. every tile is empty, out of range or a
                // prefab, so the chunk's collider data is released.
                chunk.DestroyColliderData(tileMap);
            }
        }
        
        /// <summary>
        /// Fills vertices and indices for one chunk. Each tile's local indices are offset by the
        /// vertex count before that tile, so they point at its own vertices. Sprites with other
        /// collider types add nothing.
        /// </summary>
        private static void BuildLocalMeshForChunk(tk2dTileMap tileMap, SpriteChunk chunk, int baseX, int baseY,
            ref Vector3[] vertices, ref int[] indices) {
            
            List<Vector3> meshVerts = new List<Vector3>();
            List<int> meshIndices = new List<int>();
            
            int numSprites = tileMap.SpriteCollectionInst.spriteDefinitions.Length;
            
            Vector3 tileSize = tileMap.data.tileSize;
            UnityEngine.Object[] prefabs = tileMap.data.tilePrefabs;

            float tileOffsetX = 0.0f, tileOffsetY = 0.0f;
            tileMap.data.GetTileOffset(out tileOffsetX, out tileOffsetY);

            int[] spriteIds = chunk.spriteIds;

            for (int y = 0; y < tileMap.partitionSizeY; ++y)
            {
                // Odd map rows, counted through baseY, are shifted right by tileOffsetX tiles;
                // e.g. with tileOffsetX 0.5 and tileSize.x 2, row 5 starts 1 unit to the right.
                float currentRowOffset = ((baseY + y) & 1) * tileOffsetX;
                
                for (int x = 0; x < tileMap.partitionSizeX; ++x)
                {
                    // spriteIds is row-major, with partitionSizeX entries per row.
                    int tile = spriteIds[y * tileMap.partitionSizeX + x];
                    Vector3 tileOrigin = new Vector3(tileSize.x * (x + currentRowOffset), tileSize.y * (y), 0);
                    
                    // Ids outside the sprite collection, such as negative ones, produce no
                    // collider.
                    if (tile < 0 || tile >= numSprites)
                    {
                        continue;
                    }

                    // Tiles that have a prefab get no collider geometry from this builder.
                    if (prefabs[tile])
                        continue;
                
                    tk2dSpriteDefinition def = tileMap.SpriteCollectionInst.spriteDefinitions[tile];
                    
                    int vertCount = meshVerts.Count;
                    
                    if (def.colliderType == tk2dSpriteDefinition.ColliderType.Box) {
                        
                        // For boxes, colliderVertices[0] is the centre and [1] the half-extents,
                        // so centre (0,0,0) with extents (0.5,0.5,0.5) spans -0.5 to 0.5 on each
                        // axis.
                        Vector3 boundsCenter = def.colliderVertices[0] + tileOrigin;
                        Vector3 boundsExtents = def.colliderVertices[1];

                        Vector3 min = boundsCenter - boundsExtents;
                        Vector3 max = boundsCenter + boundsExtents;
                        
                                        
                     meshVerts.Add(new Vector3(min.x, min.y, min.z));
                     meshVerts.Add(new Vector3(min.x, min.y, max.z));
                     meshVerts.Add(new Vector3(max.x, min.y, min.z));
                     meshVerts.Add(new Vector3(max.x, min.y, max.z));
                     meshVerts.Add(new Vector3(min.x, max.y, min.z));
                     meshVerts.Add(new Vector3(min.x, max.y, max.z));
                     meshVerts.Add(new Vector3(max.x, max.y, min.z));
                     meshVerts.Add(new Vector3(max.x, max.y, max.z));
                     
                     // Eight triangles cover the min-y, max-y, max-x and min-x sides of the box;
                     // the two sides facing along z get none.
                     int[] defaultIndices = {
                     2, 1, 0,    3, 1, 2,
                     4, 5, 6,    6, 5, 7,
                     6, 7, 3,    6, 3, 2,
                     1, 5, 4,    0, 1, 4
                     };
                    
                    
                        foreach (int i in defaultIndices)
                            meshIndices.Add(vertCount + i);
                        
                    } else if (def.colliderType == tk2dSpriteDefinition.ColliderType.Mesh) {
                        
                        // Mesh colliders copy the sprite's collider vertices, moved to the tile
                        // origin, along with its forward index list.
                        for (int i = 0; i < def.colliderVertices.Length; i++)
                        {
                            Vector3 vertex = def.colliderVertices[i] + tileOrigin;
                            meshVerts.Add(vertex);
                        }
                        
                        int[] sourceIndices = def.colliderIndicesFwd;
                        foreach (int i in sourceIndices)
                            meshIndices.Add(vertCount + i);
                    }
                }
            }

            vertices = meshVerts.ToArray();
            indices = meshIndices.ToArray();
        }


        /// <summary>
        /// Orders vectors by x, then y, then z, treating any axis difference of at most 0.01 as
        /// equal; e.g. (1.000, 2, 0) and (1.005, 2, 0) compare as 0.
        /// </summary>
        private static int CompareWeldVertices(Vector3 a, Vector3 b) {
            
            const float epsilon = 0.01f;
            
            float x = a.x - b.x;
            if (Mathf.Abs(x) > epsilon)
                return (int)Mathf.Sign(x);
            
            float y = a.y - b.y;
            if (Mathf.Abs(y) > epsilon)
                return (int)Mathf.Sign(y);
            
            float z = a.z - b.z;
            if (Mathf.Abs(z) > epsilon)
                return (int)Mathf.Sign(z);
            
            return 0;
        }
        
        /// <summary>
        /// Returns the merged vertex array and rewrites indices in place to point into it.
        /// Positions are sorted indirectly through an array of their indices so that nearby
        /// positions become neighbours, and each run equal to the run's first kept vertex collapses
        /// to that one vertex.
        /// </summary>
        private static Vector3[] WeldVertices(Vector3[] vertices, ref int[] indices) {
            
            // no way to elegantly compare vectors, must sort indices rather than vertices
            
            int[] sortedIndices = new int[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                sortedIndices[i] = i;
            
            Array.Sort<int>(sortedIndices, (int a, int b) => CompareWeldVertices(vertices[a], vertices[b]));
            
            List<Vector3> sortedVertices = new List<Vector3>();
            
            int[] remapIndices = new int[vertices.Length];
            
            Vector3 lastVertex = vertices[sortedIndices[0]];
            sortedVertices.Add(lastVertex);
            // remapIndices maps each original vertex index to its slot in the welded array.
            remapIndices[sortedIndices[0]] = sortedVertices.Count - 1;
            
            for (int i = 1; i < sortedIndices.Length; ++i) {
                
                Vector3 vertex = vertices[sortedIndices[i]];
                
                // Each vertex is compared with the run's kept vertex rather than with its sorted
                // predecessor, so every merged vertex lies within 0.01 per axis of the one kept.
                if (CompareWeldVertices(vertex, lastVertex) != 0) {
                    lastVertex = vertex;
                    sortedVertices.Add(vertex);
                    remapIndices[sortedIndices[i]] = sortedVertices.Count - 1;
                }
                remapIndices[sortedIndices[i]] = sortedVertices.Count - 1;
            }
            
            // Example: if original vertices 3 and 7 weld into slot 2, every 3 or 7 in indices
            // becomes 2.
            for (int i = 0; i < indices.Length; ++i) {
                indices[i] = remapIndices[indices[i]];
            }
            
            return sortedVertices.ToArray();
        }

        /// <summary>
        /// Compares two faces by their three index values in order, given each face's start offset
        /// into indices; only the sign of the result is used.
        /// </summary>
        static int CompareDuplicateFaces(int[] indices, int face0index, int face1index) {
            for (int i = 0; i < 3; ++i) {
                int x = indices[face0index + i] - indices[face1index + i];
                if (x != 0) return x;
            }
            return 0;
        }
        
        /// <summary>
        /// Drops faces that appear twice with the same three vertices in any winding, removing both
        /// copies; e.g. (4,5,6) and (6,5,4) cancel. After welding, this clears faces where the
        /// collider walls of two tiles coincide.
        /// </summary>
        private static int[] RemoveDuplicateFaces(int[] indices) {
            
            // no way to sort faces, must sort indices and sort the faces based on position between the vertices
            
            int[] sortedFaceIndices = new int[indices.Length];
            // Each triangle's indices are sorted into a copy so that winding does not affect
            // matching, while the original order in indices is kept for output.
            for (int i = 0; i < indices.Length; i+=3) {
                int[] a = new int[3] { indices[i], indices[i+1], indices[i+2] };
                Array.Sort<int>(a);
                
                sortedFaceIndices[i] = a[0];
                sortedFaceIndices[i+1] = a[1];
                sortedFaceIndices[i+2] = a[2];
            }
            
            // sortedIndices holds each face's start offset (0, 3, 6, ...) and is sorted so that
            // identical faces become adjacent.
            int[] sortedIndices = new int[indices.Length / 3];
            for (int i = 0; i < indices.Length; i+=3)
                sortedIndices[i/3] = i;
            
            Array.Sort<int>(sortedIndices, (int a, int b) => CompareDuplicateFaces(sortedFaceIndices, a, b));
                        
            List<int> keptFaces = new List<int>();
            
            for (int i = 0; i < sortedIndices.Length; i++) {
                
                // A face equal to the next one is skipped together with it by stepping i past
                // both; an unmatched face is copied with its original winding.
                if (i != sortedIndices.Length-1 && CompareDuplicateFaces(sortedFaceIndices, sortedIndices[i], sortedIndices[i+1]) == 0) {
                    i++;
                    continue;
                } else {
                    for (int j = 0; j < 3; j++)
                        keptFaces.Add(indices[sortedIndices[i] + j]);
                }
            }
            
            return keptFaces.ToArray();
        }
    }
}
