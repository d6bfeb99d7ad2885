using UnityEngine;

public class DecalManager : MonoBehaviour
{
	static DecalSystem decalSystem;

	/// <summary>
	/// One scorch mark lying on the ground (y = 0) at a random point within radius of position.
	/// </summary>
	public static void DoExplosionMark(Vector3 position, float radius)
	{
		if (!decalSystem)
			decalSystem = (DecalSystem)FindObjectOfType(typeof(DecalSystem));
		if (!decalSystem)
			return;

		Vector3 offset = Random.insideUnitSphere * radius;
		Vector3 point = new Vector3(position.x + offset.x, 0.01f, position.z + offset.z);
		float scale = Random.Range(0.1f, 0.4f);
		decalSystem.CreateDecal(point, Quaternion.Euler(90, Random.Range(0f, 360f), 0), new Vector2(scale, scale));
	}
}
