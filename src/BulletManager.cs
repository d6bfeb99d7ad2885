using UnityEngine;

/// <summary>
/// Relays bullet hit effects to all peers and spawns pooled effect objects on each.
/// </summary>
public class BulletManager : MonoBehaviour
{
    // Prefabs for bullet hits
    public Transform bulletHitPoolPrefab;
    public Transform volleyBulletPoolPrefab;

    public static BulletManager instance;

    // NetworkPool handlers for bullet hits
    private ObjectPool bulletHitPool;
    private ObjectPool volleyBulletHitPool;

    // Max 8 bullets per second
    private float spawnLimiter;

    public void DoBulletHitEffect(Vector3 position, Vector3 hitNormal, WeaponType bulletType, bool ricochet, bool disableSounds)
    {
        networkView.RPC("BulletHitRPC", RPCMode.All,
            position, hitNormal, (int)bulletType, ricochet, disableSounds
        );
    }

    /// <summary>
    /// Runs on every peer. Volley sparks are throttled by spawnLimiter, but the value is only
    /// counted down on the owner.
    /// </summary>
    [RPC]
    private void BulletHitRPC(Vector3 pos, Vector3 n, int t, bool ricochet, bool disableSounds)
    {
        // Spawn bullet hit effects
        if (spawnLimiter <= 0)
        {
            // Spawn if our weapon has sparks
            if (t == (int)WeaponType.VolleyGun)
            {
                // Do a network allocate and rotate towards the hit normal
                spawnLimiter = 0.125f;
                ObjectPoolItem item = volleyBulletHitPool.Allocate(pos);
                if (item != null)
                {
                    item.transform.rotation = Quaternion.LookRotation(n);

                    // Pass hit parameters to our allocated bullet hit
                    BulletHitController bhc = item.GetComponent<BulletHitController>();
                    if (bhc != null)
                    {
                        bhc.bulletType = (WeaponType)t;
                        bhc.isRicochet = ricochet;
                        bhc.disableSounds = disableSounds;
                    }
                }
            }

            // Do a network allocate and rotate towards the hit normal
            ObjectPoolItem hitItem = bulletHitPool.Allocate(pos);
            // Resetting here means only volley sparks set the throttle; ordinary hits leave it
            // open.
            spawnLimiter = 0.0f;
            if (hitItem != null)
            {
                hitItem.transform.rotation = Quaternion.LookRotation(n);

                // Pass hit parameters to our allocated bullet hit
                BulletHitController hitController = hitItem.GetComponent<BulletHitController>();
                if (hitController != null)
                {
                    hitController.bulletType = (WeaponType)t;
                    hitController.isRicochet = ricochet;
                    hitController.disableSounds = disableSounds;
                }
            }
        }
    }

    private void Awake ()
    {
        // Only the locally owned manager becomes the static instance used by bullets.
        if (networkView.isMine)
            instance = this;

        bulletHitPool = ((Transform)Instantiate(bulletHitPoolPrefab)).GetComponent<ObjectPool>();
        volleyBulletHitPool = ((Transform)Instantiate(volleyBulletPoolPrefab)).GetComponent<ObjectPool>();
    }

    private void Update ()
    {
        if(networkView.isMine)
            spawnLimiter -= Time.deltaTime;
    }
}
