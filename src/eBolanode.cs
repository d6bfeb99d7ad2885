/*
 * Runs a pooled node that can stick to the first thing it hits. Allocation enables visuals and
 * physics and clears velocity, and returning to the pool hides the node and drops any attachment.
 * With attachOnHit set, the first collision stores an offset from the hit object, makes the node
 * kinematic, and Update then keeps it at that offset. Deactivate only returns the node when this
 * side owns it.
 */
using UnityEngine;

public class eBolanode : MonoBehaviour
{
    ObjectPoolItem poolItem;

	public ParticleSystem sparkParticles;
	public Renderer meshRenderer;
	
	public bool attachOnHit;
	
	[HideInInspector]
	public Vector3 localPosition;
	
	[HideInInspector]
	public Transform attachedObject;
	
	void Awake()
    {
        poolItem = GetComponent<ObjectPoolItem>();
        poolItem.OnAddedToPool += OnAddedToPool;
        poolItem.OnAllocatedFromPool += OnAllocatedFromPool;
        OnAddedToPool();
    }

    void OnAllocatedFromPool()
    {
        meshRenderer.enabled = true;
        collider.enabled = true;
        // Turning kinematic off here undoes the freeze from a previous attachment.
        rigidbody.isKinematic = false;
        rigidbody.velocity = Vector3.zero;
        sparkParticles.Play();
        light.enabled = true;
    }

    void OnAddedToPool()
    {
        // Clearing the attachment keeps a reused node from following its old target.
        attachedObject = null;
        collider.enabled = false;
        meshRenderer.enabled = false;
        sparkParticles.Stop();
        light.enabled = false;
    }

    public void Deactivate()
    {
        // Calls on a non-owner copy are ignored.
        if (poolItem.isMine)
        {
            poolItem.Deactivate();
        }
    }
	
	// Update is called once per frame
	void Update ()
	{
		// Follow the attached object
		if (attachedObject && poolItem.isActive)
		{
			transform.position = attachedObject.position + localPosition;
		}
	}
	
	void OnCollisionEnter(Collision data)
	{
        if (!poolItem.isActive)
            return;

		// Attach
		if (attachOnHit && !attachedObject)
		{
			// The offset is stored in world space, so the node follows the object's movement but
			// not its rotation.
			localPosition = data.contacts[0].point - data.collider.gameObject.transform.position;
			attachedObject = data.collider.gameObject.transform;
			
			// Going kinematic stops physics from pulling the node away while Update holds it in
			// place.
			rigidbody.isKinematic = true;
		}
	}
}
