/*
 * Pooled volley hit effect that adds CleanUpOnDisconnect on wake and returns itself to the pool
 * two seconds after each allocation.
 */
using UnityEngine;

public class VolleyBulletHit : MonoBehaviour
{
	private ObjectPoolItem poolItem;
	private float lifeTime = 2f;
	void Awake()
	{
		gameObject.AddComponent<CleanUpOnDisconnect>();	
		poolItem = GetComponent<ObjectPoolItem>();
		poolItem.OnAllocatedFromPool += OnActivated;
	}
	
	void OnActivated() 
	{ 
		lifeTime = 2f;
	}
	
	void Update()
	{
		if(!poolItem.isActive)
		{
			return;
		}
		
		lifeTime -= Time.deltaTime;
		if(lifeTime <= 0f) poolItem.Deactivate();
	}
}
