// Stand-in for the asset-store tile-map toolkit: the colour channel, corner colours per chunk.
using System;
using UnityEngine;

namespace tk2dRuntime.TileMap {
	public class ColorChunk {
		public Color32[] colors = new Color32[0];
		public bool Dirty;
	}

	public class ColorChannel {
		public Color clearColor = Color.white;
		public ColorChunk[] chunks;
		int divX, divY, numColumns, numRows;

		public ColorChannel(int width, int height, int divX, int divY) {
			this.divX = divX;
			this.divY = divY;
			numColumns = (width + divX - 1) / divX;
			numRows = (height + divY - 1) / divY;
			chunks = new ColorChunk[numColumns * numRows];
			for (int i = 0; i < chunks.Length; ++i)
				chunks[i] = new ColorChunk();
		}

		public bool IsEmpty { get { return Array.TrueForAll(chunks, c => c.colors.Length == 0); } }

		public ColorChunk GetChunk(int x, int y) {
			return chunks[y * numColumns + x];
		}

		// Colour of the tile corner (x, y); a corner on a chunk edge belongs to both chunks.
		public void SetColor(int x, int y, Color color) {
			for (int cy = (y - 1) / divY; cy <= Math.Min(y / divY, numRows - 1); ++cy)
				for (int cx = (x - 1) / divX; cx <= Math.Min(x / divX, numColumns - 1); ++cx) {
					ColorChunk chunk = GetChunk(cx, cy);
					if (chunk.colors.Length == 0) {
						chunk.colors = new Color32[(divX + 1) * (divY + 1)];
						Array.Fill(chunk.colors, (Color32)clearColor);
					}
					chunk.colors[(y - cy * divY) * (divX + 1) + x - cx * divX] = color;
					chunk.Dirty = true;
				}
		}
	}
}
