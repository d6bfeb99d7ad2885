/*
 * Runs a pooled projectile made of two pooled nodes joined by a lightning bolt. Launch, on the
 * owner, allocates both nodes at the spawn point and fires the first. Update holds the second node
 * at the spawn point until delay runs out and then fires it too. While active on the owner, Update
 * pushes the nodes upward, damages players whose colliders lie on the line between them, and
 * counts down lifeTime, after which it returns both nodes and itself to the pool. The bolt's
 * endpoints are sent as pool messages every frame.
 */
using UnityEngine;

public class eBola : MonoBehaviour
{
    ObjectPoolItem poolItem;
	public eBolanode nodePrefab;
	/// <summary>
	/// This array needs at least two slots; Launch fills them only on the owner.
	/// </summary>
	public eBolanode[] nodes;
	
	public float damage;
	
	public float lifeTime = 5;
	
	public float delay = 1;
	
	/// <summary>
	/// Hold the inspector values of lifeTime and delay, which are counted down in place and
	/// restored on each allocation.
	/// </summary>
	float startLifeTime, startDelay;
	
	bool isSecondLaunced;
	
	public float startSpeed = 10;
	
	public float floatingForce;
	
	public LightningBoltController bolt;

    [HideInInspector]
    public Transform weaponSpawnPoint;
	
	// Use this for initialization
	void Awake ()
	{
		gameObject.AddComponent<CleanUpOnDisconnect>();
		
		// startSpeed is replaced by the eBola entry's bulletSpeed, so the inspector value is not
		// used.
		startSpeed = WeaponManager.Instance.weapons[(int)WeaponType.eBola].bulletSpeed;
		startLifeTime = lifeTime;
		startDelay = delay;
		
        poolItem = GetComponent<ObjectPoolItem>();
        poolItem.OnAddedToPool += OnAddedToPool;
        poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
        OnAddedToPool();
	}

    void OnAllocatedFromPool()
    {
        lifeTime = startLifeTime;
        delay = startDelay;
        bolt.SetState(true);
    }

	public void Launch()
	{
		// Allocate nodes
		if (poolItem.isMine)
		{
			for (int i=0;i<2;i++)
			{
				ObjectPoolItem item = WeaponManager.Instance.ebolaNodePool.Allocate(weaponSpawnPoint.position);
				if (null != item)
				{
					// If the pool returns null, that slot keeps whatever node it held before.
					nodes[i] = item.GetComponent<eBolanode>();
				}
			}
			// Launch first node
			nodes[0].rigidbody.AddForce(weaponSpawnPoint.forward*startSpeed);
		}

		// Clearing this here means the second node is held at the spawn point until delay runs
		// out.
		isSecondLaunced = false;

        // Every copy that runs Launch points the bolt at the current nodes.
        bolt.start = nodes[0].transform.position;
        bolt.end = nodes[1].transform.position;
	}

    void OnAddedToPool()
    {
        isSecondLaunced = false;

        bolt.SetState(false);
    }
	
	// Update is called once per frame
	void Update ()
	{
        if (poolItem.isMine && poolItem.isActive)
        {
            // Launch second node
            if (!isSecondLaunced)
            {
                // Without a spawn point, the second node is released at once and no force is
                // applied.
                if (!weaponSpawnPoint) delay = 0;

                delay -= Time.deltaTime;

                if (delay <= 0)
                {
                    isSecondLaunced = true;

                    if (!nodes[1].rigidbody.isKinematic)
                    {
                        // The velocity is cleared only when the node is not kinematic; eBolanode
                        // turns a node kinematic when it attaches on a hit.
                        nodes[1].rigidbody.velocity = Vector3.zero;
                    }

                    if (weaponSpawnPoint)
                    {
                        nodes[1].rigidbody.AddForce(weaponSpawnPoint.forward * startSpeed);
                    }
                }
                else if (weaponSpawnPoint)
                {
                    // Until release, the second node follows the spawn point every frame.
                    nodes[1].transform.position = weaponSpawnPoint.position;
                }
            }

            // Add constant floating force after launching

            if (nodes[0].rigidbody)
            {
                nodes[0].rigidbody.AddForce(0, floatingForce, 0);
            }

            if (nodes[1].rigidbody && isSecondLaunced)
            {
                // The upward force is applied every frame to the first node and, after release, to
                // the second.
                nodes[1].rigidbody.AddForce(0, floatingForce, 0);
            }

            // Damage players

            Vector3 start = nodes[0].transform.position;

            // The start height is fixed at 1 while the end keeps its node's height. For example,
            // with the second node at y 1.4 the damage ray rises from 1 to 1.4.
            start.y = 1;

            Vector3 end = nodes[1].transform.position;

            Vector3 diff = end - start;

            RaycastHit[] hits = Physics.RaycastAll(start, diff.normalized, diff.magnitude);

            for (int i = 0; i < hits.Length; i++)
            {
                PlayerController hitted = hits[i].collider.gameObject.GetComponent<PlayerController>();

                if (hitted)
                {
                    // Damage is scaled by deltaTime, so damage is a per-second rate; for example,
                    // damage 2 at 60 fps deals about 0.033 per frame to each hit player collider.
                    hitted.TakeHit(hits[i].point, Vector3.up * 10, damage * Time.deltaTime, 0.5f, GameNode.LocalInstance.networkView.viewID, (int)WeaponType.eBola);
                }
            }

            // lifeTime and delay are counted down in place and restored on allocation.
            lifeTime -= Time.deltaTime;

            if (lifeTime <= 0)
            {
                nodes[0].Deactivate();
                nodes[1].Deactivate();

                // The nodes go through eBolanode.Deactivate, which only acts on the owner; the
                // bolt update below still runs this frame.
                poolItem.Deactivate();
            }
            SetBoltPositions(nodes[0].transform.position, nodes[1].transform.position);
        }
	}

    void SetBoltPositions(Vector3 start, Vector3 end)
    {
        // The endpoints are sent as messages to this item's index, handled by SetStartBoltPos and
        // SetEndBoltPos, instead of being assigned directly.
        poolItem.pool.SendMessageToPoolItem(poolItem.index, "SetStartBoltPos", start);
        poolItem.pool.SendMessageToPoolItem(poolItem.index, "SetEndBoltPos", end);
    }

    void SetStartBoltPos(Vector3 pos)
    {
        bolt.start = pos;
    }

    void SetEndBoltPos(Vector3 pos)
    {
        bolt.end = pos;
    }
}
