/*
 * Turns the tile id grid in data into prefab copies on the x-z plane and keeps them so Clear can
 * destroy them. On the server, it also returns active weapon pickups to their pools.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelBuilder : MonoBehaviour {

	public LevelIntermediaryData data = new LevelIntermediaryData();
	public Transform[] tiles;
	public float cellSize = 1.0f;
	
	public bool hasServerSideModifications;
	public bool isActive = true;
	
	private List<Transform> builtTiles = new List<Transform>();
	
	public void Rebuild() {
		Clear();
		
		for(int y = 0; y < data.height; y++) {
			for(int x = 0; x < data.width; x++) {
				// The grid is row-major, so with width 12, x = 3 and y = 2 gives index 27.
				int i = y * data.width + x;
				int id = data.tiles[i];
				// Ids outside the tiles array, or pointing at empty slots, leave the cell empty.
				if(id < 0 || id >= tiles.Length || !tiles[id]) {
					continue;
				}
				
				Transform tile = (Transform)Instantiate(tiles[id]);
				tile.parent = transform;
				// Grid y goes on the z axis, and each rotation step is a quarter turn.
				tile.localPosition = new Vector3(x * cellSize, 0, y * cellSize);
				tile.localRotation = Quaternion.Euler(0, 90 * data.tileRotations[i], 0);
				builtTiles.Add(tile);
			}
		}
	}
	
	public void Clear() {
		foreach(Transform tile in builtTiles) {
			// Tiles already destroyed elsewhere are skipped.
			if(tile) {
				Destroy(tile.gameObject);
			}
		}
		builtTiles.Clear();
	}
	
	// Editing stops for the match; a peer whose level was cleared builds it from the data it has
	public void Hide() {
		isActive = false;
		if(builtTiles.Count == 0) {
			Rebuild();
		}
	}
	
	// Returns the weapon pickups still lying around to their pools
	public void PostGameCleanup() {
		if(Network.peerType != NetworkPeerType.Server || WeaponManager.Instance.collectibleWeaponPools == null) {
			return;
		}
		
		foreach(ObjectPool pool in WeaponManager.Instance.collectibleWeaponPools) {
			if(pool) {
				foreach(ObjectPoolItem item in pool.GetComponentsInChildren<ObjectPoolItem>(true)) {
					if(item.isActive) {
						item.Deactivate();
					}
				}
			}
		}
	}
}
