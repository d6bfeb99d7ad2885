/*
 * Moves a pooled missile forward at a constant speed and, on the owning side, steers it toward the
 * mouse cursor. The steering compares the cursor with the missile's screen position and only turns
 * while the cursor lies inside controlSector. On a collision the owner applies area damage and
 * sends "Explode" to this item. Explode plays the effect, and isDestroyed makes the owner's next
 * Update return the missile to the pool. Hitting the local player is ignored.
 */
using UnityEngine;

public class HomingMissile : MonoBehaviour
{
	ObjectPoolItem poolItem;
	
	public float speed = 2;
	
	public float turnSpeed = 0.5f;
	
	public float controlSector = 120.0f;
	
	public float damageRadius = 2;
	
	public float damage = 0.5f;
	public float blastForce = 0.5f;
	
	public Transform explosionEffectPrefab;
	public AudioClip explosionSound;
	
	public Light tipLight;
	public ParticleSystem sparkParticles;
	
	private bool isDestroyed;
	
	void Awake()
	{
		gameObject.AddComponent<CleanUpOnDisconnect>();
		
		poolItem = GetComponent<ObjectPoolItem>();
		
		poolItem.OnAddedToPool += OnAddedToPool;
		poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
		
		// A fresh instance starts in the pooled state: invisible, without sparks or collider, and
		// kinematic.
		OnAddedToPool();
	}
	
	void OnAllocatedFromPool()
	{
		isDestroyed = false;
		renderer.enabled = true;
		sparkParticles.Play();
		tipLight.enabled = true;
		collider.enabled = true;
		rigidbody.isKinematic = false;
		
		// Leftover motion is cleared so a reused missile only moves through the transform-based
		// motion in Update.
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
	}
	
	void OnAddedToPool()
	{
		renderer.enabled = false;
		sparkParticles.Stop();
		tipLight.enabled = false;
		collider.enabled = false;
		rigidbody.isKinematic = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (poolItem.isMine && poolItem.isActive)
		{
			transform.position += transform.forward * speed * Time.deltaTime;
			
			Vector3 mouseScreenPosition = Input.mousePosition;
			
			Vector3 missileScreenPosition = Camera.main.WorldToScreenPoint(transform.position);
			
			Vector3 direction = mouseScreenPosition - missileScreenPosition;
			
			if (GameNode.LocalInstance.currentPlayer != null)
			{
				// Screen x and y are treated as world x and z, and cosAngle is the cosine between
				// that direction and the missile's forward.
				float cosAngle = Vector3.Dot(new Vector3(direction.x, 0, direction.y).normalized, transform.forward.normalized);
				
				// With controlSector 120, the threshold is 0.667, so steering happens only while
				// cosAngle is above 0.333, which is within about 70.5 degrees of forward.
				if (1.0f - cosAngle < controlSector / 180.0f)
				{
					float angle = Mathf.Atan2(direction.y, direction.x);
					
					// Converts the screen angle to a yaw measured from +z, using yaw = 90 - angle
					// in degrees. For example, a cursor straight up the screen gives yaw 0 (+z),
					// and a cursor directly right gives yaw 90 (+x).
					Quaternion newRotation = Quaternion.Euler(0, (-angle + Mathf.PI / 2) * Mathf.Rad2Deg, 0);
					// Each frame the missile turns a fixed fraction (turnSpeed) of the way to the
					// new rotation, not scaled by deltaTime; at 0.5 it closes half the remaining
					// gap per frame.
					transform.rotation = Quaternion.Slerp(transform.rotation, newRotation, turnSpeed);
				}
			}
			
			if (isDestroyed)
			{
				poolItem.Deactivate();
			}
		}
	}
	
	void OnCollisionEnter(Collision info)
	{
		if (!poolItem.isActive)
			return;
		
		if (poolItem.isMine)
		{
			if (info.gameObject.GetComponent<PlayerController>() && info.gameObject.GetComponent<PlayerController>() == GameNode.LocalInstance.currentPlayer)
			{
				// Touching the local player returns before isDestroyed is set, so the missile
				// keeps flying.
				return;
			}
			else
			{
				// Damage is always reported with the Rocketlauncher weapon type.
				ExplosionHelper.TestExplosion(transform, damage, damageRadius, blastForce, (int)WeaponType.Rocketlauncher);
			}
			
			poolItem.pool.SendMessageToPoolItem(poolItem.index, "Explode");
		}

		// This is reached on non-owner copies too, but only the owner's Update acts on it.
		isDestroyed = true;
	}
	
	void Explode()
	{
		if (!poolItem.isActive)
			return;
		
		// A normal of -forward places the effect 0.15 behind the position and turns it to face
		// along the missile's forward.
		DoExplosionEffect(transform.position, -transform.forward);
	}
	
	void DoExplosionEffect(Vector3 position, Vector3 normal)
	{
		if (!poolItem.isActive)
			return;
		
		Transform effect = (Transform)Instantiate(explosionEffectPrefab, position + normal * 0.15f, Quaternion.LookRotation(-normal));
		
		if (explosionSound != null)
		{
			effect.audio.PlayOneShot(explosionSound);
		}
		
		Destroy(effect.gameObject, 10.0f);
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		// Shows the damage radius in the editor.
		Gizmos.DrawWireSphere(transform.position, damageRadius);
		Gizmos.color = Color.white;
	}
}
