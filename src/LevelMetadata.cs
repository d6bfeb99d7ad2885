/*
 * Keeps a level's width and height and writes or reads them through a BitStream, width first.
 */
using UnityEngine;

public class LevelMetadata : MonoBehaviour {

	public int width;
	public int height;
	
	public void Serialize(BitStream stream, ref NetworkMessageInfo info) {
		stream.Serialize(ref width);
		stream.Serialize(ref height);
	}
}
