/// <summary>
/// Serializable level grid: its width and height, plus tile and tile-rotation arrays that start
/// empty.
/// </summary>
[System.Serializable]
public class LevelIntermediaryData {
	public int width;
	public int height;
	public int[] tiles = new int[0];
	public int[] tileRotations = new int[0];
}
