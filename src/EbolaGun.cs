/*
 * Jitters electric beam effects every frame and launches eBola projectiles from the shared
 * projectile pool.
 */
using UnityEngine;

public class EbolaGun : MonoBehaviour
{
    public Transform spawnPoint;
    public Transform[] electricBeamSources;
    public Transform[] electricBeamEmitters;
    public eBola ebolaPrefab;
    public float electricEffectRandomness = 0.5f;

	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
        for (int i = 0; i < electricBeamEmitters.Length; i++ )
        {
            Vector3 emitterSource = electricBeamSources[i].position;
            Vector3 emitterEnd = spawnPoint.position - emitterSource;
            // Each emitter lands at a random point between its source and the spawn point, offset
            // by up to electricEffectRandomness; electricBeamSources needs at least as many
            // entries as electricBeamEmitters.
            electricBeamEmitters[i].position = (emitterSource + emitterEnd * Random.Range(0.0f, 1.0f) + Random.insideUnitSphere * electricEffectRandomness); 
        }
	}

    public void Fire()
    {
        ObjectPoolItem item = WeaponManager.Instance.projectilePools[(int)WeaponType.eBola].Allocate();
        if (null != item)
        {
            item.transform.position = spawnPoint.position;
            item.GetComponent<eBola>().weaponSpawnPoint = spawnPoint;
            item.GetComponent<eBola>().Launch();
        }
    }
}
