/*
 * Trigger volume for a fireball: when a collider enters, and on each physics step it stays inside,
 * a player is damaged and set on fire if the fireball is burning, active and locally owned.
 */
using UnityEngine;

public class FireballTrigger : MonoBehaviour {
	public Fireball fireBall;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnTriggerEnter (Collider data)
	{
		SetPlayerOnFire(data);

	}
	public void OnTriggerStay (Collider data)
	{
		SetPlayerOnFire(data);
		
	}

	private void SetPlayerOnFire(Collider data)
	{
		if(fireBall.IsOnFire()
		   && fireBall.poolItem.isActive
		   && data.collider.gameObject.layer == fireBall.playerLayer
		   && fireBall.poolItem.isMine)
		{
			// Colliders on the player layer that have no PlayerController are ignored.
			PlayerController player = data.collider.gameObject.GetComponent<PlayerController>();
			
			if(player)
			{
				player.TakeHit(player.transform.position, -Vector3.up, fireBall.damage, 0f, fireBall.owner, (int)fireBall.weaponType);
				player.SetOnFire(fireBall.damage, (int)fireBall.weaponType);
			}
		}
	}
}
