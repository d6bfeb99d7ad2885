/*
 * Takes a missile from the shared pool for this object's weapon type, places it behind the spawner
 * and aims it along the spawner's forward; Start must run first so weapon is set.
 */
using UnityEngine;

public class HomingMissileLauncher : MonoBehaviour {

	public Transform missileSpawner;

	private WeaponController weapon;

	// Use this for initialization
	void Start () {
		weapon = GetComponent<WeaponController>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SpawnMissile() {
		// The enum value indexes projectilePools; the offset is subtracted, so the spawn point
		// sits behind the spawner.
		ObjectPoolItem poolItem =  WeaponManager.Instance.projectilePools[(int)weapon.weaponType].Allocate(missileSpawner.position - missileSpawner.forward * weapon.spawnOffset);
		// A null item means nothing was allocated, so nothing is placed.
		if (null != poolItem) {
			poolItem.transform.position = missileSpawner.position - missileSpawner.forward * weapon.spawnOffset;
			poolItem.transform.rotation = Quaternion.LookRotation(missileSpawner.forward);
		}
	}
}
