/*
 * A singleton kept across scene loads that holds per-weapon data and the networked object pools
 * weapons use. Awake sets Instance and writes the default weapon-set files if the WeaponSets
 * folder is missing. CreateBulletPools network-instantiates a projectile pool and a collectible
 * pool for each weapon index, plus fireball and ebola node pools. It must run before weapons fire
 * or drop, since SpawnBullet and DropWeapon index these arrays by WeaponType. SetWeaponLimiters
 * swaps the active WeaponSet and rebuilds the dispenser's spawn list.
 */
using UnityEngine;
using System.IO;
public class WeaponManager : MonoBehaviour {

    public WeaponSet CurrentWeaponSet;
    public Transform weaponSpawnPrefab;
    public WeaponController[] weapons;
    [HideInInspector]
    public ObjectPool[] collectibleWeaponPools;
    public Bullet[] bulletTypes;

    public Transform[] weaponPoolPrefabs;
    public Transform[] projectilePoolPrefabs;
    public Transform fireBallPoolPrefab;
    public Transform ebolaNodePoolPrefab;
    [HideInInspector]
    public ObjectPool[] projectilePools;
    [HideInInspector]
    public ObjectPool fireballPool;
    [HideInInspector]
    public ObjectPool ebolaNodePool;

    public static WeaponManager Instance { get; private set; }
    /// <summary>
    /// Indexed by WeaponType, with one entry for each of the 12 types; index 6, FlameThrower, is
    /// off by default, and WeaponDispenser checks these flags.
    /// </summary>
    public bool[] enabledWeapons = new bool[] {true,true,true,true,true,true,false,true,true,true,true,true};
    public float weaponStayTime = 25;
    void Awake()
    {
        DontDestroyOnLoad(this);
        Instance = this;
        if (!Directory.Exists(@"WeaponSets"))
        {
            WeaponSet.CreateDefaultFiles();
        }
    }

    public void SetWeaponLimiters(WeaponSet set)
    {
        CurrentWeaponSet = set;
        // Needs a WeaponDispenser on the same GameObject.
        GetComponent<WeaponDispenser>().SetWeaponPool();
    }

    public void CreateBulletPools()
    {
        collectibleWeaponPools = new ObjectPool[weaponPoolPrefabs.Length];
        projectilePools = new ObjectPool[projectilePoolPrefabs.Length];
        // The loop runs to projectilePoolPrefabs.Length and indexes weaponPoolPrefabs with the
        // same i, so that array must be at least as long; an empty prefab slot leaves a null pool.
        for (int i = 0; i < projectilePools.Length; i++)
        {
            if (projectilePoolPrefabs[i])
            {
                // Network.Instantiate creates the pool on all connected peers, in the prefab
                // pool's networkGroup.
                Transform t = Network.Instantiate(projectilePoolPrefabs[i], Vector3.zero, Quaternion.identity, projectilePoolPrefabs[i].GetComponent<ObjectPool>().networkGroup) as Transform;
                projectilePools[i] = t.GetComponent<ObjectPool>();
            }
            if (weaponPoolPrefabs[i])
            {
            
                Transform t = Network.Instantiate(weaponPoolPrefabs[i], Vector3.zero, Quaternion.identity, weaponPoolPrefabs[i].GetComponent<ObjectPool>().networkGroup) as Transform;
                collectibleWeaponPools[i] = t.GetComponent<ObjectPool>();
            }
        }
        Transform ti;
        ti = Network.Instantiate(fireBallPoolPrefab, Vector3.zero, Quaternion.identity, fireBallPoolPrefab.GetComponent<ObjectPool>().networkGroup) as Transform;
        fireballPool = ti.GetComponent<ObjectPool>();
        ti = Network.Instantiate(ebolaNodePoolPrefab, Vector3.zero, Quaternion.identity, ebolaNodePoolPrefab.GetComponent<ObjectPool>().networkGroup) as Transform;
        ebolaNodePool = ti.GetComponent<ObjectPool>();
    }

	// Update is called once per frame
	void Update () {
        if (transform.parent == null)
        {
            // Until it has a parent, the manager keeps trying to attach under the object named
            // Pools.
            transform.parent = GameObject.Find("Pools").transform;
        }
	}

    /// <summary>
    /// Resets the pooled collectible so that it is neither a spawn nor permanent, lasts
    /// weaponStayTime, and holds a full clip taken from the weapons entry for its own weaponType.
    /// </summary>
    public Transform DropWeapon(WeaponType type,Vector3 position, Quaternion rotation, int group)
    {
        ObjectPoolItem i = collectibleWeaponPools[(int)type].Allocate(position);
        CollectibleWeapon cw = i.GetComponent<CollectibleWeapon>();
        cw.isSpawn = false;
        cw.isPermanent = false;
        cw.lifeTime = weaponStayTime;
        cw.roundsInClip = weapons[(int)cw.weaponType].clipSize;
        return cw.transform;
    }
}
