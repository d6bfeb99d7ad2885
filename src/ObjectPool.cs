using UnityEngine;

/// <summary>
/// A fixed set of copies of itemPrefab, owned by the peer whose network view this is (a pool
/// without a NetworkView is local). The owner allocates; every peer mirrors the items' state.
/// </summary>
public class ObjectPool : MonoBehaviour
{
	public Transform itemPrefab;
	public int size = 10;
	public int networkGroup;

	ObjectPoolItem[] items;
	bool[] sentActive;

	public bool isMine
	{
		get
		{
			NetworkView view = networkView;
			return !view || view.isMine;
		}
	}

	void Awake()
	{
		GameObject pools = GameObject.Find("Pools");
		if (pools && !transform.parent)
			transform.parent = pools.transform;

		if (!itemPrefab.GetComponent<ObjectPoolItem>())
			itemPrefab.gameObject.AddComponent<ObjectPoolItem>();

		items = new ObjectPoolItem[size];
		sentActive = new bool[size];
		for (int i = 0; i < size; i++)
			GetItem(i);
	}

	// Items are made active so their scripts wake and subscribe, then put away. An item whose
	// object was destroyed (e.g. by the lobby clean-up) is made again here.
	ObjectPoolItem GetItem(int index)
	{
		if (items[index] == null)
		{
			Transform t = (Transform)Instantiate(itemPrefab);
			t.gameObject.SetActive(true);
			ObjectPoolItem item = t.GetComponent<ObjectPoolItem>();
			item.pool = this;
			item.index = index;
			t.parent = transform;
			t.gameObject.SetActive(false);
			items[index] = item;
		}
		return items[index];
	}

	public ObjectPoolItem Allocate()
	{
		return Allocate(Vector3.zero, false);
	}

	public ObjectPoolItem Allocate(Vector3 position)
	{
		return Allocate(position, true);
	}

	ObjectPoolItem Allocate(Vector3 position, bool place)
	{
		if (!isMine)
			return null;

		for (int i = 0; i < size; i++)
		{
			ObjectPoolItem item = GetItem(i);
			if (item.isActive)
				continue;

			if (!place)
				position = item.transform.position;
			Activate(item, position);
			if (networkView)
				networkView.RPC("PoolAllocate", RPCMode.Others, i, position);
			return item;
		}
		return null;
	}

	void Activate(ObjectPoolItem item, Vector3 position)
	{
		item.transform.position = position;
		item.isActive = true;
		item.gameObject.SetActive(true);
		item.RaiseAllocated();
	}

	[RPC]
	void PoolAllocate(int index, Vector3 position)
	{
		ObjectPoolItem item = GetItem(index);
		item.awaitingOwner = false;
		Activate(item, position);
	}

	internal void Deactivate(int index)
	{
		if (networkView) networkView.RPC("PoolDeactivate", RPCMode.All, index);
		else PoolDeactivate(index);
	}

	[RPC]
	void PoolDeactivate(int index)
	{
		ObjectPoolItem item = items[index];
		if (item == null)
			return;
		// States the owner sent before it saw this must not bring the item back.
		item.awaitingOwner = !isMine;
		if (!item.isActive)
			return;

		item.isActive = false;
		item.RaiseAdded();
		item.gameObject.SetActive(false);
	}

	public void SendMessageToPoolItem(int index, string message)
	{
		if (networkView) networkView.RPC("PoolMessage", RPCMode.All, index, message);
		else PoolMessage(index, message);
	}

	public void SendMessageToPoolItem(int index, string message, Vector3 value)
	{
		if (networkView) networkView.RPC("PoolMessageVector3", RPCMode.All, index, message, value);
		else PoolMessageVector3(index, message, value);
	}

	public void SendMessageToPoolItem(int index, string message, int value)
	{
		if (networkView) networkView.RPC("PoolMessageInt", RPCMode.All, index, message, value);
		else PoolMessageInt(index, message, value);
	}

	public void SendMessageToPoolItem(int index, string message, NetworkViewID value)
	{
		if (networkView) networkView.RPC("PoolMessageViewID", RPCMode.All, index, message, value);
		else PoolMessageViewID(index, message, value);
	}

	[RPC]
	void PoolMessage(int index, string message)
	{
		GetItem(index).SendMessage(message, SendMessageOptions.DontRequireReceiver);
	}

	[RPC]
	void PoolMessageVector3(int index, string message, Vector3 value)
	{
		GetItem(index).SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
	}

	[RPC]
	void PoolMessageInt(int index, string message, int value)
	{
		GetItem(index).SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
	}

	[RPC]
	void PoolMessageViewID(int index, string message, NetworkViewID value)
	{
		GetItem(index).SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
	}

	// Every item's active flag and position first, then the data of the items sent as active,
	// so both sides agree on which items carry data.
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		for (int i = 0; i < size; i++)
		{
			ObjectPoolItem item = GetItem(i);
			bool active = item.isActive;
			Vector3 position = item.transform.position;
			stream.Serialize(ref active);
			stream.Serialize(ref position);
			sentActive[i] = active;

			if (stream.isWriting)
				continue;
			if (!active)
			{
				if (item.isActive)
					PoolDeactivate(i);
				item.awaitingOwner = false;
			}
			else if (item.isActive)
				item.transform.position = position;
			else if (!item.awaitingOwner)
				Activate(item, position);
		}

		for (int i = 0; i < size; i++)
		{
			if (sentActive[i])
				items[i].RaiseNetworkSerialize(ref stream, ref info);
		}
	}
}
