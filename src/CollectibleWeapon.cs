/*
 * Pooled weapon pickup that blinks its rim shader while active and syncs its type, remaining life,
 * flags and clip rounds over the network. On the owning instance, a non-permanent pickup counts
 * lifeTime down and deactivates itself one Update after the time runs out.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectPoolItem))]
public class CollectibleWeapon : MonoBehaviour
{
	public WeaponType weaponType;
	public float lifeTime = 60.0f;
	public float spawnTimeOut = 30.0f;
	
	public bool isPermanent;
	public bool isSpawn;

	public string screenName;

	public int roundsInClip;

	private ObjectPoolItem poolItem;

	public Renderer modelRenderer;
	public float highlightMin = 0.05f;
	public float highlightMax = 2.0f;
	public float blinkSpeed = 2.0f;
	public Color highlightColor = new Color(0,0.50980395f,1,1);
	private float rimValue;

	void UpdateRim()
	{
		if(modelRenderer)
		{
			// Abs(Sin) stays in 0..1, so with the default limits of 0.05 and 2 the rim power
			// cycles between 0.05 and 1.
			rimValue += Time.deltaTime * blinkSpeed;
			float highlight = Mathf.Abs(Mathf.Sin(rimValue));
			highlight = Mathf.Clamp(highlight, this.highlightMin, this.highlightMax);
			
			Material m = modelRenderer.material;
			m.SetFloat ("_RimPower", highlight);
			m.SetColor("_RimColor", highlightColor);
			modelRenderer.material = m;
		}
	}
	
	void Awake()
	{
		poolItem = GetComponent<ObjectPoolItem>();
		poolItem.OnAddedToPool += OnAddedToPool;
		poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
		poolItem.OnNetworkSerialize += OnSerializePool;
	}
	
	void OnAddedToPool()
	{
	}
	
	void OnAllocatedFromPool()
	{
		isDestroyed = false;
	}

	void Start()
	{
		gameObject.AddComponent<CleanUpOnDisconnect>();
		// An empty name gets a placeholder, which is "autoset: " followed by the enum name.
		if (screenName.Length == 0)
			screenName = "autoset: " + weaponType;
	}

	bool isDestroyed;

	void Update()
	{
		if(!poolItem.isActive)
		{
			return;
		}

		UpdateRim();

		if(poolItem.isMine && !isPermanent)
		{
			if(isDestroyed)
			{
				poolItem.Deactivate();
			}
			else {
				// lifeTime is decremented in place, so it holds the remaining time that gets sent,
				// and reaching zero only sets isDestroyed.
				lifeTime -= Time.deltaTime;
				if(lifeTime <= 0)
					isDestroyed = true;
			}
		}
	}

	public void OnSerializePool(ref BitStream stream, ref NetworkMessageInfo info)
	{
		// Once the pickup is destroyed, nothing is written or read for it.
		if(isDestroyed)
		{
			return;
		}
		
		if(stream.isWriting)
		{
			int localWeaponType = (int)weaponType;
			float localLifeTime = lifeTime;
			bool localIsSpawn = isSpawn;
			bool localIsPermanent = isPermanent;
			int localRoundsInClip = roundsInClip;
			
			// The read branch must serialize the same fields with the same types and in this same
			// order.
			stream.Serialize(ref localWeaponType);
			stream.Serialize(ref localLifeTime);
			stream.Serialize(ref localIsSpawn);
			stream.Serialize(ref localIsPermanent);
			stream.Serialize(ref localRoundsInClip);
		}
		else {	
			// receive weapon type, update into local copy and set the state
			int localWeaponType = 0;
			float localLifeTime = 0.0f;
			bool localIsSpawn = true;
			bool localIsPermanent = true;
			int localRoundsInClip = 0;
			
			stream.Serialize(ref localWeaponType);
			stream.Serialize(ref localLifeTime);
			stream.Serialize(ref localIsSpawn);
			stream.Serialize(ref localIsPermanent);
			stream.Serialize(ref localRoundsInClip);

			weaponType = (WeaponType)localWeaponType;
			lifeTime = localLifeTime;
			isSpawn = localIsSpawn;
			isPermanent = localIsPermanent;
			roundsInClip = localRoundsInClip;
		}
	}
}
