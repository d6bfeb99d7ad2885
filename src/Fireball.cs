/*
 * Runs a pooled fire projectile that flies as a rigidbody and sticks to the first non-player
 * collider it touches. On the owning instance it follows that object and burns any player it is
 * attached to until lifeTimer runs out. Pool callbacks switch physics, collider, particles and
 * trail on and off. Expiry only sets isDestroyed, and the item is deactivated on the following
 * Update. SetTypeAndOwner routes owner and weapon type to the item through pool messages rather
 * than setting the fields directly.
 */
using UnityEngine;

public class Fireball : MonoBehaviour
{
    [HideInInspector] public float lifeTime = 2.0f;
    public float damage = 0.2f;
    private float lifeTimer;
    private bool isAttached;
    private Transform attachedTransform;
    private Vector3 localPosition;
    public ParticleSystem fireParticles;
    public TrailRenderer trailRenderer;
    private bool isDestroyed;
    public NetworkViewID owner;
    public WeaponType weaponType;

    internal int playerLayer;
    internal ObjectPoolItem poolItem;

    public bool IsOnFire()
    {
        // After Awake, lifeTime is the particle duration plus 2, so this is true when the fire
        // particles have a positive duration.
        return lifeTime > 2.0f;
    }

    private void OnAllocatedFromPool()
    {
        isDestroyed = false;
        isAttached = false;
        rigidbody.isKinematic = false;
        collider.enabled = true;

        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;

        lifeTimer = lifeTime;
        fireParticles.Play();
    }

    private void OnAddedToPool()
    {
        isDestroyed = false;
        fireParticles.Stop();
        trailRenderer.enabled = false;
        collider.enabled = false;
        rigidbody.isKinematic = true;
        fireParticles.Stop();
        trailRenderer.time = 0.0f;
    }

    private void Awake()
    {
        playerLayer = LayerMask.NameToLayer("Player");
        lifeTime = fireParticles.duration + 2.0f;
        // decallike
        gameObject.AddComponent<CleanUpOnDisconnect>();

        poolItem = GetComponent<ObjectPoolItem>();
        poolItem.OnAddedToPool += OnAddedToPool;
        poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
        OnAddedToPool();
    }

    private void Update()
    {
        if (poolItem.isActive)
        {
            trailRenderer.enabled = true;

            if(isDestroyed)
            {
                poolItem.Deactivate();
                return;
            }

            // The trail shows while more than 0.1 s remain and particles emit while more than 1 s
            // remain.
            if (lifeTimer > 0.1f)
                trailRenderer.time = 0.5f;

            if (lifeTimer > 1.0f)
                fireParticles.Emit(1);

            if (poolItem.isMine)
            {
                lifeTimer -= Time.deltaTime;
                if (lifeTimer <= 0.0f)
                {
                    // Deactivation waits for the next Update, through isDestroyed.
                    isDestroyed = true;
                }
                else if (isAttached)
                {
                    if (attachedTransform)
                    {
                        // Keeps the world-space offset captured at impact; the target's rotation
                        // is not applied.
                        transform.position = attachedTransform.position + localPosition;

                        // Check if the object we're attached to is a player
                        PlayerController pc = attachedTransform.collider.gameObject.GetComponent<PlayerController>();
                        if (pc)
                        {
                            // Damage with zero force is applied every frame while attached to a
                            // player.
                            pc.TakeHit(pc.transform.position, Vector3.up, damage, 0, GameNode.LocalInstance.networkView.viewID, (int)weaponType);
                            isAttached = true;
                            attachedTransform = pc.transform;
                        }
                    }
                    else
                    {
                        // The target is gone, so the fireball ends on the next Update.
                        isDestroyed = true;
                    }
                }
            }
        }
        else
        {
            trailRenderer.enabled = false;
        }
    }

    public void OnCollisionEnter(Collision data)
    {
        // Contacts are ignored while pooled, once stuck, or with the Player layer.
        if (!data.gameObject.collider || isAttached || data.collider.gameObject.layer == playerLayer || !poolItem.isActive)
            return;

        localPosition = transform.position - data.collider.transform.position;
        attachedTransform = data.collider.transform;
        isAttached = true;
        // With the collider off and the body kinematic, Update alone moves the fireball from here
        // on.
        collider.enabled = false;
        rigidbody.isKinematic = true;
    }

    public void SetTypeAndOwner(int weaponType, NetworkViewID owner)
    {
        poolItem.pool.SendMessageToPoolItem(poolItem.index, "SetOwner", owner);
        poolItem.pool.SendMessageToPoolItem(poolItem.index, "SetType", weaponType);
    }

    public void SetOwner(NetworkViewID owner)
    {
        this.owner = owner;
    }

    private void SetType(int type)
    {
        weaponType = (WeaponType)type;
    }
}
