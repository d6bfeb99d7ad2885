/*
 * Drives a pooled grenade that stays hidden and inert while pooled and becomes a live physics body
 * when allocated. On the owning side, Update counts down the lifetime and then asks the pool to
 * deliver "Explode" to this item. Explode applies area damage and spawns debris only on the owner,
 * but plays the visual effect wherever it runs. It then sets isDestroyed, which the owner's next
 * Update turns into a return to the pool. Grenade launchers push the grenade by sending
 * "SetVelocity" through the same pool messaging.
 */
using UnityEngine;

public class Grenade : MonoBehaviour
{
	public int debrisCount = 10;
	public float debrisSpeed = 100;
	public float lifeTime = 5;
	public float damageRadius = 5;
	public float damage = 0.25f;
	public float blastForce = 2;
	public Transform explosionEffectPrefab;
	public AudioClip explosionSound;
	public AudioClip bounceSound;
	public Transform debrisPrefab;
	/// <summary>
	/// Seconds left before the owner requests the explosion; it starts from lifeTime and is reset
	/// on every allocation.
	/// </summary>
	float lifeTimer;
	public WeaponType weaponType;
	
	private ObjectPoolItem poolItem;
	/// <summary>
	/// Set by Explode; the owner's Update checks it and deactivates the item, so the effect and the
	/// return to the pool happen in separate steps.
	/// </summary>
	private bool isDestroyed;
	private bool isActive;
	
	void Awake()
	{
		gameObject.AddComponent<CleanUpOnDisconnect>();
		
		poolItem = GetComponent<ObjectPoolItem>();
		
		lifeTimer = lifeTime;
		
		poolItem.OnAddedToPool += OnAddedToPool;
		poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
		
		// Putting a fresh instance straight into the pooled state makes it start kinematic and
		// invisible until the pool allocates it.
		OnAddedToPool();
	}
	
	void OnAllocatedFromPool()
	{
		rigidbody.isKinematic = false;
		collider.enabled = true;
		renderer.enabled = true;
		light.enabled = true;
		
		// Clearing leftover motion means a reused grenade starts at rest, so only the force from
		// SetVelocity moves it.
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		
		isDestroyed = false;
		lifeTimer = lifeTime;
		
		isActive = true;
	}
	
	void OnAddedToPool()
	{
		isActive = false;
		
		rigidbody.isKinematic = true;
		collider.enabled = false;
		renderer.enabled = false;
		light.enabled = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (poolItem.isMine && poolItem.isActive)
		{
			lifeTimer -= Time.deltaTime;
			
			if (lifeTimer <= 0)
			{
				// Explode is requested by a message to this item's index rather than called
				// directly, and isDestroyed is then handled by the check below.
				poolItem.pool.SendMessageToPoolItem(poolItem.index, "Explode");
			}
			
			if (isDestroyed)
			{
				poolItem.Deactivate();
			}
		}
	}
	
	void Explode()
	{
		// Once the item has been returned to the pool, a late Explode message does nothing.
		if (poolItem.isActive)
		{
			if (poolItem.isMine)
			{
				ExplosionHelper.TestExplosion(transform, damage, damageRadius, blastForce, (int)weaponType);
				
				if (debrisPrefab != null)
				{
					for (int i=0;i<debrisCount;i++)
					{
						Vector3 point = Random.insideUnitSphere;
						// Mirroring y into the upper half means each debris piece starts inside a
						// unit hemisphere on or above the grenade's centre.
						point.y = Mathf.Abs(point.y);
						
						// Inside this loop the local poolItem refers to the debris item from the
						// fireball pool, not to the grenade's own field; a null result skips that
						// piece.
						ObjectPoolItem poolItem = WeaponManager.Instance.fireballPool.Allocate();

						if (poolItem != null)
						{
							Transform deb = poolItem.transform;
							deb.position = transform.position + point;

							if (deb.rigidbody)
							{
								deb.rigidbody.AddForce(Random.insideUnitSphere*debrisSpeed);
							}
							if (deb.GetComponent<Fireball>())
							{
								deb.GetComponent<Fireball>().SetTypeAndOwner((int)weaponType, GameNode.LocalInstance.networkView.viewID);
							}
						}
					}
				}
			}
			
			// This is outside the isMine check, so the effect plays on every copy that runs
			// Explode, while damage and debris stay with the owner.
			DoExplosionEffect(transform.position, Vector3.up);
			
			isDestroyed = true;
		}
	}
	
	void OnCollisionEnter(Collision data)
	{
		if (bounceSound != null)
		{
			audio.PlayOneShot(bounceSound);
		}
	}
	
	void DoExplosionEffect(Vector3 position, Vector3 normal)
	{
		// With the normal Vector3.up, the effect is placed 0.15 above the grenade and faces
		// downward.
		Transform effect = (Transform)Instantiate(explosionEffectPrefab, position + normal * 0.15f, Quaternion.LookRotation(-normal));
		
		if (explosionSound != null)
		{
			effect.audio.PlayOneShot(explosionSound);
		}
		
		Destroy(effect.gameObject, 10.0f);
	}
	
	public void SetVelocity(Vector3 v)
	{
		// The vector is applied as a force with the default force mode, not assigned as a
		// velocity, so the resulting speed depends on the body's mass.
		rigidbody.AddForce(v);
	}
}
