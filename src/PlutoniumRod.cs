/*
 * Handles a pooled rod projectile after it hits something. The first OnHit starts a countdown and
 * either turns the rod into a falling trigger body over a character, or makes it follow the hit
 * transform at a fixed offset. While it is a trigger, touching a Ragdoll-layer part joins it to
 * that part with a FixedJoint and makes it solid. After that, hitting a steep non-ragdoll surface
 * pins it in place. The owner returns it to the pool when the countdown ends, and each allocation
 * strips the components a previous hit added.
 */
using UnityEngine;

public class PlutoniumRod : MonoBehaviour
{
    /// <summary>
    /// Counted down once the rod starts ticking; OnAllocatedFromPool sets it back to 5 on every
    /// allocation, replacing the inspector value.
    /// </summary>
    public float lifeTimeAfterHit = 5;
    public bool isTicking;
    public bool isAttached;
    public bool isNailed;

    /// <summary>
    /// Together with localPos, this stores a world-space offset that Update adds back each frame,
    /// so the rod follows the target's movement but not its rotation.
    /// </summary>
    Transform attachedTransform;
    Vector3 localPos;

    ObjectPoolItem poolItem;

    void Awake()
    {
        poolItem = GetComponent<ObjectPoolItem>();
        poolItem.OnAddedToPool += OnAddedToPool;
        poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
        // Runs the pooled state once so a fresh rod starts hidden and without a target.
        OnAddedToPool();
    }

    void OnAddedToPool()
    {
        renderer.enabled = false;
        particleSystem.Stop();
        light.enabled = false;
        attachedTransform = null;
    }

    void OnAllocatedFromPool()
    {
        renderer.enabled = true;
        particleSystem.Play();
        light.enabled = true;
        isTicking = false;
        isNailed = false;
        isAttached = false;
        lifeTimeAfterHit = 5;
        attachedTransform = null;

        // Removes any collider, joint and body added by a previous hit so a reused rod flies
        // without them until OnHit adds them.
        if (collider)
        {
            Destroy(collider);
        }
        if (GetComponent<FixedJoint>())
            Destroy(GetComponent<FixedJoint>());
        if (rigidbody)
            Destroy(rigidbody);

        // The rod's sound starts on every allocation.
        audio.Play();
    }

    void Update()
    {
        if (!poolItem.isActive)
            return;

        // Collider size and centre are forced every frame; the cast requires the collider to be a
        // BoxCollider.
        if (collider)
        {
            ((BoxCollider)collider).size = new Vector3(0.033f, 0.033f, 0.6f);
            ((BoxCollider)collider).center = Vector3.zero;
        }

        if (isTicking)
        {
            lifeTimeAfterHit -= Time.deltaTime;

            // Only the owner returns the rod to the pool; other copies keep counting past zero
            // until the pool deactivates them.
            if (lifeTimeAfterHit <= 0 && poolItem.isMine)
            {
                poolItem.Deactivate();
            }
        }

        if (attachedTransform)
        {
             transform.position = attachedTransform.position + localPos;
        }
    }

    public void OnHit(Transform data, bool character)
    {
        if (!poolItem.isActive)
            return;

        // Only the first OnHit after allocation has any effect; later calls are ignored while
        // isTicking is true.
        if (!isTicking)
        {
            isTicking = true;
            GetComponent<Bullet>().isDisabled = true;

            if (character)
            {
                // For a character hit, the rod gets a gravity rigidbody and a thin trigger box
                // (0.033 by 0.033 by 0.6), then moves over the character's x and z at its current
                // height. The trigger lets OnTriggerEnter catch a ragdoll part.
                gameObject.AddComponent<Rigidbody>();
                rigidbody.isKinematic = false;
                rigidbody.useGravity = true;
                BoxCollider _collider = gameObject.AddComponent<BoxCollider>();
                _collider.size = new Vector3(0.033f, 0.033f, 0.6f);
                _collider.isTrigger = true;
                transform.position = new Vector3(data.position.x, transform.position.y, data.position.z);
            }
            else
            {
                attachedTransform = data;
                // For any other hit, the current offset from the target is captured for Update to
                // reapply.
                localPos = transform.position - data.position;
            }
        }
    }

    void OnTriggerEnter(Collider c)
    {
        if (!poolItem.isActive)
            return;

        // Both branches clear isTrigger, so only the first trigger contact after a character hit
        // is handled.
        if (!isAttached && collider.isTrigger)
        {
            if (c.gameObject.layer == LayerMask.NameToLayer("Ragdoll"))
            {
                // The rod snaps to the ragdoll part's centre, becomes solid on the "Bullet" layer
                // and is jointed to that part's rigidbody.
                transform.position = c.gameObject.transform.position;
                collider.isTrigger = false;
                gameObject.layer = LayerMask.NameToLayer("Bullet");
                isAttached = true;
                FixedJoint j = gameObject.AddComponent<FixedJoint>();
                j.connectedBody = c.rigidbody;
                // The push travels up the hierarchy with a size of Bullet.speed times 10 (for
                // example, 200 for a speed of 20); DontRequireReceiver allows the message to go
                // unhandled.
                c.gameObject.SendMessageUpwards("AddForce", transform.forward * GetComponent<Bullet>().speed * 10, SendMessageOptions.DontRequireReceiver);


            }
            else
            {
                // A non-ragdoll trigger contact only makes the rod solid, without attaching it.
                collider.isTrigger = false;
            }
        }
    }

    void OnCollisionEnter(Collision c)
    {
        if (!poolItem.isActive)
            return;

        // The rod is pinned only once, after attaching, and only on a non-ragdoll surface whose
        // first contact normal is more than about 25.8 degrees from vertical (|dot| below 0.9).
        // That accepts walls but not floors or ceilings.
        if (isAttached && !isNailed && c.gameObject.layer != LayerMask.NameToLayer("Ragdoll") && Mathf.Abs(Vector3.Dot(Vector3.up, c.contacts[0].normal)) < 0.9f)
        {
            Debug.Log("Nailed");

            // The rod moves to the first contact point and goes kinematic so it stays there.
            transform.position = c.contacts[0].point;

            rigidbody.isKinematic = true;

            isNailed = true;
        }
    }
}
