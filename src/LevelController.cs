/*
 * Rebuilds the level on the attached LevelBuilder, then logs the level's size and how many objects
 * carry the respawn and weapon-spawn tags.
 */
using UnityEngine;

[RequireComponent(typeof(LevelBuilder))]
public class LevelController : MonoBehaviour {

	public void CreateLevel() {
		LevelBuilder builder = GetComponent<LevelBuilder>();
		
		builder.Rebuild();
		
		Debug.Log("Level " + builder.data.width + "x" + builder.data.height + " built: "
			+ GameObject.FindGameObjectsWithTag("Respawn").Length + " respawn points, "
			+ GameObject.FindGameObjectsWithTag("WeaponSpawn").Length + " weapon spawns");
	}
}
