/*
 * One pooled object. It knows its pool and slot index, hands Deactivate to the pool, and raises
 * the pool's allocation, return and serialization events to its subscribers. On peers that do not
 * own the pool, the pool sets awaitingOwner so that stale active states do not bring the item
 * back.
 */
using UnityEngine;

public class ObjectPoolItem : MonoBehaviour
{
	[HideInInspector]
	public ObjectPool pool;
	[HideInInspector]
	public int index;
	[HideInInspector]
	public bool isActive;
	internal bool awaitingOwner;

	public event OnAddedToPoolDelegate OnAddedToPool;
	public event OnAllocatedFromPoolDelegate OnAllocatedFromPool;
	public event OnObjectPoolItemNetworkSerialize OnNetworkSerialize;

	public bool isMine
	{
		get { return pool.isMine; }
	}

	/// <summary>
	/// Returns the item to its pool on every peer; any peer may call it.
	/// </summary>
	public void Deactivate()
	{
		pool.Deactivate(index);
	}

	internal void RaiseAdded()
	{
		if (OnAddedToPool != null)
			OnAddedToPool();
	}

	internal void RaiseAllocated()
	{
		if (OnAllocatedFromPool != null)
			OnAllocatedFromPool();
	}

	internal void RaiseNetworkSerialize(ref BitStream stream, ref NetworkMessageInfo info)
	{
		if (OnNetworkSerialize != null)
			OnNetworkSerialize(ref stream, ref info);
	}
}
