using UnityEngine;

/// <summary>
/// Holds references only; Update takes no action.
/// </summary>
public class Shotgun : MonoBehaviour
{
	public WeaponController weaponController;
	
	public Transform barrel;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (weaponController.ammo == 0)
		{
			
		}
	}
}
