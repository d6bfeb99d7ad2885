/*
 * Pooled flamethrower projectile whose particles play while it is allocated and stop when it
 * returns to the pool. Its plane shrinks once the particles finish, and its hits can spawn
 * fireballs from a shared pool.
 */
using UnityEngine;

public class FlameBullet : MonoBehaviour
{
	private ObjectPoolItem poolItem;
	public Transform fireBallPrefab;
	
	private float allowFireballCreation;
	
	public ParticleSystem fireParticles;
	public Transform plane;
	
	public bool setStuffOnFire;
	
	void Awake()
	{
		poolItem = GetComponent<ObjectPoolItem>();
		poolItem.OnAddedToPool += OnAddedToPool;
		poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
		// Runs the pool-return handler once so that a fresh instance starts with its particles
		// stopped.
		OnAddedToPool();
	}
	
	void OnAllocatedFromPool()
	{
		fireParticles.Play();
		plane.localScale = new Vector3(0.8f, 1f, 0.5f);
	}
	
	void OnAddedToPool()
	{
		fireParticles.Stop(); 
	}
	
	void Update()
	{
		allowFireballCreation = Mathf.Max(0f, allowFireballCreation - Time.deltaTime);
		
		if(poolItem.isActive && !fireParticles.isPlaying)
		{
			// The plane moves 1% of the way toward zero each frame, so the shrinking slows as the
			// plane gets smaller.
			plane.transform.localScale = Vector3.Lerp(plane.transform.localScale, Vector3.zero, 0.01f);
		}
	}
	
	public void OnHit(Vector3 hitPoint)
	{
		if(allowFireballCreation <= 0f && poolItem.isMine && poolItem.isActive && setStuffOnFire)
		{
			ObjectPoolItem item = WeaponManager.Instance.fireballPool.Allocate();
			// Allocate can return null, and the cooldown below is set either way.
			if(item != null)
			{
				Transform newFireBall = item.transform;
				newFireBall.position = hitPoint;
				
				if(newFireBall.GetComponent<Fireball>())
				{
					newFireBall.GetComponent<Fireball>().SetTypeAndOwner((int)WeaponType.FlameThrower, GameNode.LocalInstance.networkView.viewID);
				}
			}
			allowFireballCreation = 0.85f; // dont overload the pool!
		}
	}
}
