/*
 * Manages a pooled bullet's sparks and hit markers. Sparks start on allocation and stop when
 * pooled, and Update restarts them whenever they are not playing. OnHit starts a half-second timer
 * on the owning side. OnHitRPC spawns a hit marker.
 */
using UnityEngine;

public class VolleyBullet : MonoBehaviour
{
	ObjectPoolItem poolItem;
	
	public Transform hitPointPrefab;
	private float hitPointTimer;
	public ParticleSystem sparkParticles;
	public new Light light;
	
	void OnAllocatedFromPool()
	{
		sparkParticles.Play();
		hitPointTimer = 0;
	}
	
	void OnAddedToPool()
	{
		sparkParticles.Stop();
	}
	
	void Start()
	{
		// Pool hooks are set up in Start, after which the pooled state runs once to stop the
		// sparks.
		poolItem = GetComponent<ObjectPoolItem>();
		poolItem.OnAddedToPool += OnAddedToPool;
		poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
		OnAddedToPool();
	}
	
	void Update()
	{
		// The timer counts down and never drops below 0.
		hitPointTimer = Mathf.Max(0, hitPointTimer - Time.deltaTime);
		
		if(!sparkParticles.isPlaying)
		{
			sparkParticles.Play();
		}
	}
	
	public void OnHit(Vector3 hitPoint)
	{
		if (!poolItem.isActive)
			return;
		
		// The timer is only started when it has run out and this network view is the owner's.
		if (hitPointTimer <= 0 && networkView.isMine)
		{
			hitPointTimer = 0.5f;
		}
	}
	
	[RPC]
	void OnHitRPC(Vector3 position)
	{
		// Facing against Bullet.direction turns the marker back toward where the bullet came from.
		Instantiate(hitPointPrefab, position, Quaternion.LookRotation(-GetComponent<Bullet>().direction));
	}
}
