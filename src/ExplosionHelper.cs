using UnityEngine;

/// <summary>
/// Applies radial, line-of-sight-gated explosion damage to players.
/// </summary>
public static class ExplosionHelper
{
	public static void TestExplosion(Transform sender, float damage, float radius, float blast, int weaponType)
	{
		Collider[] hits = Physics.OverlapSphere(sender.transform.position, radius);
		
		foreach(Collider c in hits)
		{
			// Linear falloff: with radius 5, a collider 2 units away gets power 0.6; at or past
			// the radius it gets 0.
			float power = 1 - Mathf.Clamp((sender.position-c.gameObject.transform.position).magnitude/radius, 0, 1);

			PlayerController p = c.GetComponent<PlayerController>();
			
			if (p != null)
			{
				RaycastHit info;

				// Check whether player is visible or not
				Vector3 target = p.transform.position;

				// Aim 1 above the player's position so the ray targets the body, not the feet.
				target.y += 1.0f;

				// Damage only if the first thing the ray hits is this player's collider; any cover
				// blocks it.
				if (Physics.Raycast(sender.transform.position, target - sender.transform.position, out info) && info.collider.gameObject == c.gameObject)
				{
					p.TakeHit (p.transform.position, c.gameObject.transform.position - sender.position, damage*power, blast*power, GameNode.LocalInstance.networkView.viewID, weaponType);
				}
			}
		}
	}
}
