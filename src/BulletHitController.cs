/*
 * Pooled bullet-impact effect that, on each allocation, resets its timer, moves under the bullet
 * manager and plays one random hit or ricochet clip, then returns itself to the pool after
 * lifeTime seconds.
 */
using UnityEngine;

public class BulletHitController : MonoBehaviour
{
	private ObjectPoolItem poolItem;
	
	public AudioClip[] hitSounds;
	public AudioClip[] ricochetSounds;
	
	[HideInInspector]
	public WeaponType bulletType;
	[HideInInspector]
	public bool isRicochet;
	
	public bool disableSounds;
	
	public float lifeTime;
	internal float lifeTimer;
		
	void Awake()
	{
		poolItem = GetComponent<ObjectPoolItem>();
		poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
	}
	
	void OnAllocatedFromPool()
	{
		lifeTimer = 0f;
		
		transform.parent = BulletManager.instance.transform;

		if(!disableSounds)
		{
			// isRicochet is read only when the allocation event fires, and the length checks keep
			// an empty clip array from being indexed.
			if(isRicochet)
			{
				if(ricochetSounds.Length > 0)
				{
					audio.PlayOneShot(ricochetSounds[UnityEngine.Random.Range(0, ricochetSounds.Length)]);
				}
			}
			else {			
				if(hitSounds.Length > 0)
				{
					audio.PlayOneShot(hitSounds[UnityEngine.Random.Range(0, hitSounds.Length)]);
				}
			}
		}
	}
	
	void Update()
	{
		if(!poolItem.isActive)
		{
			return;
		}
		
		lifeTimer += Time.deltaTime;
		if(lifeTimer >= lifeTime) poolItem.Deactivate();
	}
}
