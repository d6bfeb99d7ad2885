/*
 * Runs a pooled spinning disc that flies as a rigidbody, damages players it touches and expires
 * after lifeTime. Allocation from the pool turns renderer, light, collider and physics on and
 * restarts the timer, while returning it to the pool turns them off. The owning instance counts
 * lifeTimer down and deactivates the item, while every instance spins the mesh and shows sparks.
 * Contacts in OnCollisionEnter and OnCollisionStay both deal damage on the owner and emit sparks,
 * with the hit sound throttled.
 */
using UnityEngine;

public class DiscGunBlade : MonoBehaviour
{
    public float damage = 0.1f;
    public float lifeTime = 5.0f;
    public float hitForce = 0.5f;
    public int particleFrequency = 40;
    public float hitSoundMinimumDelay = 0.5f;
    private ObjectPoolItem poolItem;
    public AudioClip hitSound;

    public Transform bladeMesh;
    public ParticleSystem sparkParticles;
    public Renderer bladeRenderer;
    public float spinningSpeed;
    private float bladeRotation;
    private float lifeTimer;
    private float hitSoundDelay;
    /// <summary>
    /// Set to 0.05 on each return to the pool and counted down only while active, so contacts in
    /// the first 0.05 s after allocation are ignored.
    /// </summary>
    private float noHitTimer;

    private void Awake()
    {
        // decallike
        gameObject.AddComponent<CleanUpOnDisconnect>();

        poolItem = GetComponent<ObjectPoolItem>();
        poolItem.OnAddedToPool += OnAddedToPool;
        poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
        OnAddedToPool();
    }

    private void OnAllocatedFromPool()
    {
        bladeRenderer.enabled = true;
        light.enabled = true;
        rigidbody.isKinematic = false;
        collider.enabled = true;

        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;

        lifeTimer = lifeTime;
    }

    private void OnAddedToPool()
    {
        light.enabled = false;
        sparkParticles.Stop();
        collider.enabled = false;
        rigidbody.isKinematic = true;
        bladeRenderer.enabled = false;

        noHitTimer = 0.05f;
    }

    private void Update()
    {
        if (poolItem.isActive)
        {
            // The spin angle wraps into 0 to 360 so it never grows without bound.
            bladeRotation = Mathf.Repeat(bladeRotation + Time.deltaTime * spinningSpeed, 360.0f);
            bladeMesh.rotation = Quaternion.Euler(90.0f, bladeRotation, 0.0f);

            noHitTimer -= Time.deltaTime;
            if (poolItem.isMine)
            {
                // Only the owner counts lifetime and deactivates.
                lifeTimer -= Time.deltaTime;
                if (lifeTimer <= 0.0f)
                {
                    poolItem.Deactivate();
                }
            }
            hitSoundDelay = Mathf.Max(0.0f, hitSoundDelay - Time.deltaTime);
        }
    }

    private void OnCollisionEnter(Collision data)
    {
        // Pooled discs and discs inside their start delay ignore contacts.
        if (!poolItem.isActive || noHitTimer > 0)
            return;

        if (poolItem.isMine && poolItem.isActive)
        {
            PlayerController pc = data.collider.GetComponent<PlayerController>();
            if (pc)
            {
                // Damages any player touched, passing the first contact point and normal and the
                // negated hitForce.
                pc.TakeHit(data.contacts[0].point, data.contacts[0].normal, damage, -hitForce, GameNode.LocalInstance.networkView.viewID, (int)WeaponType.DiscThrower);
            }
        }

        if (sparkParticles)
        {
            sparkParticles.transform.position = data.contacts[0].point;
            sparkParticles.Emit(particleFrequency);
            if (hitSound)
            {
                // Sparks emit on every contact, but the sound plays at most once per
                // hitSoundMinimumDelay.
                if (hitSoundDelay <= 0)
                {
                    hitSoundDelay = hitSoundMinimumDelay;
                    audio.PlayOneShot(hitSound);
                }
            }
        }
    }

    /// <summary>
    /// Same as OnCollisionEnter, so damage and sparks repeat on every physics step while contact
    /// lasts.
    /// </summary>
    private void OnCollisionStay(Collision data)
    {
        if (!poolItem.isActive || noHitTimer > 0)
            return;

        if (poolItem.isMine && poolItem.isActive)
        {
            PlayerController pc = data.collider.GetComponent<PlayerController>();
            if (pc)
            {
                pc.TakeHit(data.contacts[0].point, data.contacts[0].normal, damage, -hitForce, GameNode.LocalInstance.networkView.viewID, (int)WeaponType.DiscThrower);
            }
        }

        if (sparkParticles)
        {
            sparkParticles.transform.position = data.contacts[0].point;
            sparkParticles.Emit(particleFrequency);
            if (hitSound)
            {
                if (hitSoundDelay <= 0)
                {
                    hitSoundDelay = hitSoundMinimumDelay;
                    audio.PlayOneShot(hitSound);
                }
            }
        }
    }

    public void SetVelocity(Vector3 v)
    {
        // Applies v through AddForce with the default force mode; DiscThrower.SpawnDisc sends it
        // as spawn forward times bulletSpeed.
        rigidbody.AddForce(v);
    }
}
