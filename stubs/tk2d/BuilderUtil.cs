// Stand-in for the asset-store tile-map toolkit: loop order of the sort method.
namespace tk2dRuntime.TileMap {
	public static class BuilderUtil {
		// The sort method names the corner drawn first.
		public static void GetLoopOrder(tk2dTileMapData.SortMethod sortMethod, int w, int h,
			out int xStart, out int xEnd, out int xStep, out int yStart, out int yEnd, out int yStep) {
			bool right = sortMethod == tk2dTileMapData.SortMethod.BottomRight || sortMethod == tk2dTileMapData.SortMethod.TopRight;
			bool top = sortMethod == tk2dTileMapData.SortMethod.TopLeft || sortMethod == tk2dTileMapData.SortMethod.TopRight;
			xStart = right ? w - 1 : 0;
			xEnd = right ? -1 : w;
			xStep = right ? -1 : 1;
			yStart = top ? h - 1 : 0;
			yEnd = top ? -1 : h;
			yStep = top ? -1 : 1;
		}
	}
}
