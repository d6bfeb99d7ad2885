/*
 * Spawns collectible weapons on the server at objects tagged WeaponSpawn. SetWeaponPool builds a
 * weighted list of weapon indices from the current WeaponSet, and it must run before spawning,
 * since SpawnWeapon reads that list. Once the game state is GAMESTATE_GAME, the first update seeds
 * half of maxSpawnedWeaponsAtTime; after that, every weaponSpawnFrequency seconds one more is
 * tried while fewer than the maximum are active. Each try picks a random point and a random type
 * and drops the weapon through WeaponManager.DropWeapon.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class WeaponDispenser : MonoBehaviour {

	public float weaponSpawnFrequency = 10;
	public int maxSpawnedWeaponsAtTime = 8;
	List<CollectibleWeapon> currentWeapons = new List<CollectibleWeapon>();
	WeaponManager manager;
	public bool spawnedWeaponsStay = true;
	private float weaponSpawnTimer = 0;
	private List<int> weaponPool;

	private GameObject[] weaponSpawnPoints;

	/// <summary>
	/// Each index is added once per unit of weight, so ValueArray {2,0,1} gives [0,0,2]: type 0 is
	/// twice as likely as type 2, and type 1 never appears.
	/// </summary>
	public void SetWeaponPool()
	{
		weaponPool = new List<int>();
		for (int i = 0; i < WeaponManager.Instance.CurrentWeaponSet.ValueArray.Length; i++)
		{
			for (int j = 0; j < WeaponManager.Instance.CurrentWeaponSet.ValueArray[i]; j++)
			{
				weaponPool.Add(i);
			}

		}
	}

	// Use this for initialization
	void Start () 
	{
	
	}

	bool gameStarted = false;
	// Update is called once per frame
	void Update () {

		if (Network.peerType == NetworkPeerType.Server)
		{
			if (GameNode.LocalInstance.gameState == GameNode.GAMESTATE_GAME && weaponSpawnPoints != null)
			{
				// With the check below, this makes the spawn points be looked up again every frame
				// during the game.
				weaponSpawnPoints = null; 
				

			}

			if (GameNode.LocalInstance.gameState == GameNode.GAMESTATE_GAME)
			{
				if (weaponSpawnPoints == null || weaponSpawnPoints.Length == 0)
				{
					manager = GetComponent<WeaponManager>();
					weaponSpawnPoints = GameObject.FindGameObjectsWithTag("WeaponSpawn");
				}
				if (!gameStarted && weaponSpawnPoints.Length > 0)
				{
					gameStarted = true;

					// Integer division: a maximum of 8 seeds 4 weapons, and 7 seeds 3.
					for (int i = 0; i < maxSpawnedWeaponsAtTime / 2; i++)
					{
						SpawnWeapon();
					}
				}
				if (weaponSpawnPoints.Length > 0)
				{



					weaponSpawnTimer += Time.deltaTime;
					if (weaponSpawnTimer >= weaponSpawnFrequency)
					{
						// Only points whose weapon is still active count toward the limit.
						int activeWeapons = 0;
						for (int i = 0; i < weaponSpawnPoints.Length; i++)
						{
							if (weaponSpawnPoints[i].GetComponent<WeaponSpawn>().currentWeapon != null)
							{
								if (weaponSpawnPoints[i].GetComponent<WeaponSpawn>().currentWeapon.isActive)
									activeWeapons++;

							}
						}
						if (activeWeapons < maxSpawnedWeaponsAtTime)
						{
							SpawnWeapon();

						}
						weaponSpawnTimer = 0;
					}
				}
			}
		}
	}

	void SpawnWeapon()
	{
		int spawnPointIndex = UnityEngine.Random.Range(0, weaponSpawnPoints.Length);
		int type = -1;
		WeaponSpawn ws = weaponSpawnPoints[spawnPointIndex].GetComponent<WeaponSpawn>();
		// The try is skipped if the chosen point holds an active weapon or the pool is empty; a
		// disabled type resets the timer but spawns nothing.
		if (weaponPool.Count > 0 && (ws.currentWeapon == null || (ws.currentWeapon != null && !ws.currentWeapon.isActive)))
		{
			type = weaponPool[UnityEngine.Random.Range(0, weaponPool.Count)];
			if (WeaponManager.Instance.enabledWeapons[type])
			{
				Transform t = manager.DropWeapon((WeaponType)type, weaponSpawnPoints[spawnPointIndex].transform.position, Quaternion.identity, 10);
				t.GetComponent<CollectibleWeapon>().isPermanent = spawnedWeaponsStay;
				// The point remembers its weapon so that it counts as occupied until that item
				// goes inactive.
				ws.currentWeapon = t.GetComponent<ObjectPoolItem>();
			}

			weaponSpawnTimer = 0;
		}
	}

}
