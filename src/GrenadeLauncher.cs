/*
 * Fires grenades from the projectile pool chosen by the weapon's type and turns a barrel by 60
 * degrees on each shot. The barrel eases toward its target angle over several frames.
 */
using UnityEngine;

public class GrenadeLauncher : MonoBehaviour
{
	public Transform grenadePrefab;
	public Transform spawnPoint;
	public Transform rotatingBarrel;
	Vector3 barrelRotation;
	float spawnForce = 100;
	float barrelTargetAngle;
	
	WeaponController weapon;
	
	// Use this for initialization
	void Start ()
	{
		weapon = GetComponent<WeaponController>();
		// The default of 100 applies only until Start, which replaces it with the weapon's
		// bulletSpeed.
		spawnForce = weapon.bulletSpeed;
		GetComponent<WeaponController>().OnFiring += FiringEffect;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (rotatingBarrel)
		{
			// Each frame covers one eighth of the remaining gap, so the easing speed depends on
			// the frame rate.
			barrelRotation.x = Mathf.Lerp(barrelRotation.x, barrelTargetAngle, 0.125f);
			rotatingBarrel.localRotation = Quaternion.Euler(barrelRotation);
		}
	}
	
	public void SpawnGrenade()
	{
		
		// The spawn position is moved back along the spawn point's forward by spawnOffset, and the
		// same position is assigned again after allocation.
		ObjectPoolItem item = WeaponManager.Instance.projectilePools[(int)weapon.weaponType].Allocate(spawnPoint.position - spawnPoint.forward * weapon.spawnOffset);

		if (null != item)
		{
			item.transform.position = spawnPoint.position - spawnPoint.forward * weapon.spawnOffset;
			// The launch vector reaches Grenade.SetVelocity through a pool message to the new
			// item.
			item.pool.SendMessageToPoolItem(item.index, "SetVelocity", spawnPoint.forward * spawnForce);
		}
	}

	public void FiringEffect()
	{
		barrelTargetAngle += 60;
	}
}
