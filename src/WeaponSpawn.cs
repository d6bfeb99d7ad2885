using UnityEngine;

/// <summary>
/// A pickup spot (tagged WeaponSpawn); the dispenser keeps the pickup it last dropped here.
/// </summary>
public class WeaponSpawn : MonoBehaviour
{
	[HideInInspector]
	public ObjectPoolItem currentWeapon;
}
