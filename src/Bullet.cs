/*
 * Moves a pooled projectile along a straight ray from origin and resolves what it strikes. Hit
 * detection runs only on the instance that owns the pool item. Each FixedUpdate the owner grows
 * origoDistance by speed times the step, ray-casts from origin over that distance, and accepts
 * only hits within one step of the current distance. It then routes them to OnCharacterHit,
 * OnRicochet or OnHit by bullet type. A ricochet reflects direction and restarts origin and
 * origoDistance at the hit point, while currentDistance keeps counting toward range. Copies owned
 * elsewhere are placed by InterpolatePosition, from a buffer of timestamped states that
 * OnSerializePool fills as the owner streams position and velocity.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CleanUpOnDisconnect))]
public class Bullet : MonoBehaviour
{
    // Moves bullet forward sligthly to compensate multiple hits at start point
    // (for splitting shots, like volleybyllet
    private const float SAFE_DISTANCE = 0.0f;

    /// <summary>
    /// One received network snapshot: the sender's network timestamp, its rendered position and its
    /// velocity (direction times speed).
    /// </summary>
    private struct State
    {
        internal double timestamp;
        internal Vector3 position;
        internal Vector3 velocity;
    }

    /// <summary>
    /// Number of valid entries in states; it grows by one per received snapshot and is capped at
    /// the array length.
    /// </summary>
    private int nStates;
    /// <summary>
    /// Seconds by which copies owned elsewhere play back behind Network.time, so that two buffered
    /// states normally surround the playback time.
    /// </summary>
    public double interpolationBackTime = 0.1;
    /// <summary>
    /// Longest time in seconds past the newest state for which extrapolation still moves the
    /// bullet; beyond it the bullet stays where it was last put.
    /// </summary>
    public double extrapolationLimit = 0.5;
    /// <summary>
    /// Fraction of damage and hit force kept on each VolleyGun penetration; each penetration also
    /// adds this times half of range to currentDistance.
    /// </summary>
    public float penetrationPenalty = 0.1f;
    /// <summary>
    /// Snapshot buffer ordered newest first at index 0; OnSerializePool shifts entries toward the
    /// end, dropping the oldest.
    /// </summary>
    private State[] states = new State[20];
    [HideInInspector]
    public float speed;

    [HideInInspector] public Vector3 direction;
    [HideInInspector] public Vector3 origin;
    [HideInInspector] public float damage;
    [HideInInspector] public float hitForce;
    [HideInInspector] public float range;
    /// <summary>
    /// Total distance travelled since allocation or SetData, kept across ricochets; reaching range
    /// destroys the bullet.
    /// </summary>
    [HideInInspector] private float currentDistance;
    /// <summary>
    /// Distance from the current origin, reset to zero on a ricochet; while it is zero, hit
    /// detection is skipped for that step.
    /// </summary>
    [HideInInspector] public float origoDistance;
    private float lastOrigoDistance;
    /// <summary>
    /// Set after the first bounce; from then on glancing hits count as ordinary hits unless
    /// alwaysRicochet is set, and the local player can be hit.
    /// </summary>
    [HideInInspector] private bool isRicochet;
    public WeaponType bulletType;
    public bool isPenetrating;
    /// <summary>
    /// Once set, FixedUpdate neither moves the bullet nor runs hit detection for it.
    /// </summary>
    internal bool isDisabled;
    private bool isDestroyed;
    public bool disableSounds;
    public bool disableDebris;
    public bool alwaysRicochet;

    public int weaponID;

    /// <summary>
    /// Set by a VolleyGun penetration so the bullet keeps moving through the object it is inside;
    /// cleared on the first step with no hits, so each contact applies the penalty once.
    /// </summary>
    [HideInInspector]
    public bool freezeHitDetection;

    public ParticleSystem particleSystem;

    /**
     * References to pooling system
     */
    private ObjectPoolItem poolItem;

    /**
     * For customized performance enhancement
     */
    public float planeScaleMultiplier = 8.0f;
    public float planeScaleMax = 1.0f;
    public Transform planeMesh;
    /// <summary>
    /// Time.time of the previous and current owner FixedUpdate, used to blend the rendered position
    /// between the last two distances.
    /// </summary>
    private float[] timeStamps = new float[2];

    /**
     * Flags that this bullet was just allocated from the poo.
     * If the bullet is a new bullet, it skips interpolation to prevent stutter
     */
    private bool justAllocated;

    // p = s + v.t
    //


    public void SetData(Vector3 pos, Vector3 dir, float speed, float damage, float range, float force, int weaponID)
    {
        // Launches the shot: dir is normalised so distances along it are world units, and both
        // distance counters are zeroed so the first FixedUpdate only advances the bullet.
        origin = pos;
        this.speed = speed;
        this.damage = damage;
        this.hitForce = force;
        this.direction = dir.normalized;
        this.currentDistance = 0.0f;
        this.range = range;
        this.origoDistance = 0.0f;
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(dir);
        this.weaponID = weaponID;

        // Attach a component that will destroy our game object if
        // we were to disconnect
        if (!GetComponent<CleanUpOnDisconnect>())
            gameObject.AddComponent<CleanUpOnDisconnect>();
        transform.position = pos;
    }

    /// <summary>
    /// Runs OnAddedToPool once so a freshly created bullet starts with its trail hidden, as if it
    /// were already pooled.
    /// </summary>
    private void Awake()
    {
        poolItem = GetComponent<ObjectPoolItem>();
        poolItem.OnNetworkSerialize += OnSerializePool;
        poolItem.OnAddedToPool += OnAddedToPool;
        poolItem.OnAllocatedFromPool += OnAllocatedFromPool;

        OnAddedToPool();
    }

    /// <summary>
    /// The trail restarts at zero width, and every buffered state is set to the current position
    /// with zero velocity so snapshots from a previous shot are not played back.
    /// </summary>
    void OnAllocatedFromPool()
    {
        isDestroyed = false;
        isDisabled = false;
        freezeHitDetection = false;
        origoDistance = 0;
        currentDistance = 0;
        timeStamps[0] = Time.time;
        timeStamps[1] = Time.time;

        if (planeMesh)
        {
            planeMesh.GetComponent<Renderer>().enabled = true;
            Vector3 scale = planeMesh.transform.localScale;
            scale.x = 0.0f;
            planeMesh.transform.localScale = scale;
        }

        states = new State[states.Length];
        for(int i = 0; i < states.Length; i++)
        {
            origin = transform.position;
            states[i].position = transform.position;
            states[i].velocity = Vector3.zero;
        }

        // The first InterpolatePosition call after allocation returns without moving the bullet.
        justAllocated = true;
    }

    void OnAddedToPool()
    {
        if (planeMesh)
            planeMesh.GetComponent<Renderer>().enabled = false;
    }

    /** Destroys this bullet and moves it to the bullet pool **/
    private void destroy()
    {
        // The guard makes repeated calls in one step return the bullet to the pool only once, for
        // example when OnHit and then OnCharacterHit both call destroy.
        if (!isDestroyed)
        {
            isDestroyed = true;
            poolItem.Deactivate();
        }
    }

    private void FixedUpdate()
    {
        // Handle movement to network-controlled bullets as well
        if(poolItem.isActive && !isDestroyed && !poolItem.isMine)
        {
            InterpolatePosition();
        }

        // Edit visual trail if attached to bullet
        if (planeMesh)
        {
            if(poolItem.isActive)
            {
                Vector3 scale = planeMesh.transform.localScale;
                // Widens the trail by planeScaleMultiplier per second up to planeScaleMax; with
                // the defaults 8 and 1 it reaches full width in 0.125 s.
                scale.x = Mathf.Clamp(
                    scale.x + Time.deltaTime * planeScaleMultiplier,
                    0.0f,
                    planeScaleMax
                );
                planeMesh.transform.localScale = scale;
            }
            else
            {
                Vector3 scale = planeMesh.transform.localScale;
                scale.x = 0.0f;
                planeMesh.transform.localScale = scale;
            }
        }

        // Everything below runs only for the owner of an active, undestroyed bullet.
        if (!poolItem.isMine || !poolItem.isActive || isDestroyed)
            return;

        timeStamps[0] = timeStamps[1];
        timeStamps[1] = Time.time;

        bool foundHits = false;
        // Distance covered this step; for example, speed 100 at a 0.02 s step gives 2.
        float distance = speed * Time.deltaTime;

        // A nonzero origoDistance is required, so the step right after launch only advances the
        // bullet.
        if (currentDistance < range && origoDistance > 0.0f && !isDisabled)
        {
            // medium and over bound a window one step either side of the current distance. With
            // origoDistance 10 and a step of 2, hits between 8 and 12 pass, though the ray itself
            // reaches only 10.
            Vector3 medium = origin + direction*(origoDistance - distance);
            Vector3 over = origin + direction*(origoDistance + distance);
            
            RaycastHit[] hits;
            // The ray starts at origin each step, so hits already passed come back too; the window
            // check below filters them out.
            hits = Physics.RaycastAll(origin, direction, origoDistance);

            foreach(RaycastHit h in hits)
            {
                // Weapons lying in the level and other bullets never stop the bullet.
                if(h.collider.gameObject.layer == LayerMask.NameToLayer("CollectibleWeapon") ||
                   h.collider.gameObject.layer == LayerMask.NameToLayer("Bullet"))
                    continue;

                float hitDistance = h.distance;
                // Check if our hit is in between of our own collisions
                float minDistance = Vector3.Distance(medium, origin);
                float maxDistance = Vector3.Distance(over, origin);

                if (hitDistance >= minDistance && hitDistance <= maxDistance)
                {
                    // Players are hit at any angle and never cause a ricochet.
                    PlayerController player = h.collider.GetComponent<PlayerController>();
                    if (player)
                    {
                        OnCharacterHit(h, player);
                        foundHits = true;
                        continue;
                    }

                    // Ignore ragdoll layers
                    if (h.collider.gameObject.layer == LayerMask.NameToLayer("Ragdoll"))
                    {
                        continue;
                    }

                    // Don't bounce of in angles larger than this
                    float dot = Vector3.Dot(direction, h.normal);
                    // A dot between -0.8 and 0 is a glancing hit, more than about 37 degrees off
                    // head-on (acos 0.8). Hits with dot at or below -0.8 go straight to OnHit.
                    if ((dot > -0.8f && dot < 0.0f) || alwaysRicochet)
                    {
                        // Only the first glancing hit bounces unless alwaysRicochet is set;
                        // penetrating bullets fall through to OnHit instead of bouncing.
                        if (!isRicochet || alwaysRicochet)
                        {
                            if (!isPenetrating)
                            {
                                // OnRicochet may set isDisabled (PlutoniumSlingshot); the
                                // reflection below still happens, but later steps no longer move
                                // the bullet.
                                if (!isDisabled)
                                {
                                    OnRicochet(h.collider.gameObject.transform, h.point);
                                    direction = Vector3.Reflect(direction, h.normal);
                                    origin = h.point;

                                    SetHitParameters(h);
                                    isRicochet = true;
                                    origoDistance = 0.0f;
                                }
                                continue;
                            }
                        }
                        OnHit(h.collider.gameObject.transform, h.point);

                    }
                    else
                    {
                        OnHit(h.collider.gameObject.transform, h.point);
                    }

                    // Hit effects are broadcast through BulletManager; a ricochet skips this via
                    // its continue.
                    if (!disableDebris)
                        BulletManager.instance.DoBulletHitEffect(h.point, h.normal, bulletType, isRicochet, disableSounds);

                    foundHits = true;
                }
                else 
                    continue;
            }
        }

        if (!isDisabled)
        {
            // The bullet advances only in a step without accepted hits, or while
            // freezeHitDetection lets a penetrating shot pass through.
            if (!foundHits || freezeHitDetection)
            {
                lastOrigoDistance = origoDistance;
                currentDistance += distance;
                origoDistance += distance;

                float hitTime = 0;
                float timeDelta = timeStamps[1] - timeStamps[0];
                // When both stamps carry the same Time.time, the distances still grow, but the
                // transform and the range check wait for a later step.
                if(timeDelta > 0)
                {
                    // Time.time has not changed since timeStamps[1] was set above, so hitTime is 1
                    // and the bullet sits at origin plus direction times origoDistance.
                    hitTime = (Time.time - timeStamps[0])/timeDelta;
                    transform.position = origin + direction * Mathf.Lerp(lastOrigoDistance, origoDistance, hitTime);
                    transform.rotation = Quaternion.LookRotation(direction);

                    if (currentDistance >= range)
                    {
                        isDisabled = true;
                        destroy();
                    }
                }
            }
        }

        // A step without hits ends any penetration freeze, so the next object entered applies the
        // penalty again.
        if (!foundHits)
            freezeHitDetection = false;

        UpdateParticleSystem();
	}

    private void UpdateParticleSystem()
    {
        if (!particleSystem)
            return;

        switch (bulletType)
        {
            case WeaponType.FlameThrower:
                // Flame particles shrink with travel: start size 1.1 at launch, 0.6 at half range,
                // 0.1 at range.
                particleSystem.startSize = 1.1f - currentDistance / range; break;
        }
    }

    /// <summary>
    /// The owner writes its rendered position and velocity; receivers read the same two values in
    /// the same order and push them, with the message timestamp, onto states.
    /// </summary>
    private void OnSerializePool(ref BitStream stream, ref NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            Vector3 pos = transform.position;
            Vector3 vel = direction * speed;
            stream.Serialize(ref pos);
            stream.Serialize(ref vel);
        }
        else
        {
            // These initial values are replaced by what Serialize reads.
            Vector3 pos = origin;
            Vector3 vel = direction * speed;
            stream.Serialize(ref pos);
            stream.Serialize(ref vel);

            // Shifts every entry one slot older, so the oldest of the 20 is overwritten.
            for (int i = states.Length - 1; i >= 1; i--)
            {
                states[i] = states[i - 1];
            }
            State state;
            state.timestamp = info.timestamp;
            state.position = pos;
            state.velocity = vel;
            states[0] = state;

            nStates = Mathf.Min(nStates + 1, states.Length);
        }
    }

    /// <summary>
    /// Places a copy owned elsewhere at Network.time minus interpolationBackTime. It blends two
    /// buffered states when the newest is later than that time, otherwise it projects the newest
    /// state forward.
    /// </summary>
    private void InterpolatePosition()
    {
        if (justAllocated)
        {
            justAllocated = false;
            return;
        }

        // Interpolation backtime
        double interpolationTime = Network.time - interpolationBackTime;

        // Use interpolation if the target playback time is present in the buffer
        if (states[0].timestamp > interpolationTime)
        {
            // Go through buffer and find correct state to play back
            for (int i = 0; i < nStates; i++)
            {
                // Scanning from newest, picks the first state at or before the playback time, or
                // the oldest stored one; lhs is the next newer state and rhs this one.
                if (states[i].timestamp <= interpolationTime || i == nStates - 1)
                {
                    // Get the state before and after the interpolation time
                    State lhs = states[Mathf.Max(0, i - 1)];
                    State rhs = states[i];

                    // Use linear interpolation to find out how close are we between
                    double length = (lhs.timestamp - rhs.timestamp);
                    float t = 0.0F;
                    // For lhs at 1.00 s, rhs at 0.95 s and playback at 0.98 s, t is 0.03 / 0.05 =
                    // 0.6. When i is 0, lhs and rhs are the same state, length is 0 and t stays 0.
                    if (length > 0.0001)
                        t = (float)((interpolationTime - rhs.timestamp) / length);

                    // Interpolate position and scale
                    transform.position = Vector3.Lerp(rhs.position, lhs.position, t);
                    transform.rotation = Quaternion.LookRotation(Vector3.Lerp(rhs.velocity, lhs.velocity, t));
                    break;
                }
            }
        }
        // Use extrapolation. Here we do something really simple and just repeat the last
        // received state. You can do clever stuff with predicting what should happen.
        else
        {
            State latest = states[0];

            float extrapolationTime = (float)(interpolationTime - latest.timestamp);
            // Example: newest state 0.2 s behind playback moves the bullet velocity times 0.2 past
            // that state; at 0.5 s or more it is left in place.
            if (extrapolationTime < extrapolationLimit)
            {
                transform.position = latest.position + latest.velocity * extrapolationTime;
                transform.rotation = Quaternion.LookRotation(latest.velocity);
            }
        }
        return;
    }

    private void SetHitParameters(RaycastHit hitInfo)
    {
    }

    private void OnHit(Transform hitT, Vector3 hitPoint)
    {
        OnHit(hitT, hitPoint, false);
    }

    // Uses default bullet type
    private void OnHit(Transform hitT, Vector3 hitPoint, bool characterHit)
    {
        switch (bulletType)
        {
            // Default to default behaviour
            default:
                // Default bullets end at their first hit, but only the owner returns them to the
                // pool.
                if (!isDisabled && poolItem.isMine)
                    destroy();
                break;

            case WeaponType.PlutoniumSlingshot:
                transform.position = hitPoint;
                GetComponent<PlutoniumRod>().OnHit(hitT, characterHit);
                break;

            case WeaponType.VolleyGun:
                if (isPenetrating)
                {
                    if (!freezeHitDetection)
                    {
                        freezeHitDetection = true;
                        // With penalty 0.1, a bullet at damage 1.0 passes (1.0 > 0.9), drops to
                        // damage 0.1 and adds 5 to currentDistance if range is 100. At its next
                        // hit, 0.1 <= 0.9 ends it.
                        if (damage <= (1 - penetrationPenalty))
                        {
                            if (poolItem.isMine)
                                destroy();
                        }
                        else
                        {
                            currentDistance += penetrationPenalty * range * 0.5f;
                            damage *= penetrationPenalty;
                            hitForce *= penetrationPenalty;

                            GetComponent<VolleyBullet>().OnHit(hitPoint);
                        }
                    }
                }
                else
                {
                    // Non-penetrating VolleyGun bullets are destroyed without the ownership check
                    // of the default case.
                    destroy();
                }
                break;

            case WeaponType.FlameThrower:
                // Character hits are left to OnCharacterHit, which sets the player on fire
                // instead.
                if(!characterHit)
                    GetComponent<FlameBullet>().OnHit(hitPoint);
                break;
        }
    }

    /// <summary>
    /// The local player is passed over until the bullet has bounced once.
    /// </summary>
    private void OnCharacterHit(RaycastHit hitInfo, PlayerController player)
    {
        // Make sure we don't accidentally hit ourselves before first bounce
        if (player == GameNode.LocalInstance.currentPlayer)
        {
            if(!isRicochet)
                return;
        }

        // OnHit runs first for type-specific effects and may already destroy the bullet; the guard
        // in destroy makes the later call harmless.
        OnHit(hitInfo.collider.gameObject.transform, hitInfo.point, true);
        switch (bulletType)
        {
            default:
            {
                // The owner damages only other players, naming the local node's view ID and
                // weaponID as the source.
                if(player != GameNode.LocalInstance.currentPlayer && poolItem.isMine)
                {
                    player.TakeHit(
                        hitInfo.point,
                        this.direction,
                        damage,
                        hitForce,
                        GameNode.LocalInstance.networkView.viewID,
                        weaponID
                    );
                    destroy();
                }
            }
            break;

            case WeaponType.FlameThrower:
            {
                SetHitParameters(hitInfo);
                // Flame hits burn through SetOnFire with damage instead of TakeHit, and after a
                // bounce this can include the local player.
                player.SetOnFire(damage, (int)WeaponType.FlameThrower);

                if (poolItem.isMine)
                    destroy();
            }
            break;
        }
    }

    /** Handles bullet ricochet **/
    private void OnRicochet(Transform hitT, Vector3 hitPoint)
    {
        // Type-specific bounce effects run before FixedUpdate reflects the direction; other types
        // just bounce.
        switch (bulletType)
        {
            case WeaponType.PlutoniumSlingshot:
            {
                // This is a must to prevent plutonium bullets from being recreated
                // again and again
                isDisabled = true;

                OnHit(hitT, hitPoint, false);
                break;
            }

            case WeaponType.FlameThrower:
                GetComponent<FlameBullet>().OnHit(hitPoint);
                break;
        }
    }
}
