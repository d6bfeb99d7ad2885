/*
 * Spins a barrel bone about its local x axis. Each shot sets the spin to 360 degrees per second,
 * which then slows by 90 degrees per second each second, so the barrel stops 4 seconds after the
 * last shot.
 */
using UnityEngine;

public class VolleyGun : MonoBehaviour
{
	public Transform barrelBone;
	private float barrelRotation;
	private float barrelSpeed;
	
	// Use this for initialization
	void Start ()
	{
		GetComponent<WeaponController>().OnFiring += FiringEffect;
	}
	
	// Update is called once per frame
	void Update ()
	{
		barrelSpeed = Mathf.MoveTowards(barrelSpeed, 0, 90 * Time.deltaTime);
		
		// Repeat keeps the angle in the range 0 to 360.
		barrelRotation = Mathf.Repeat(barrelRotation + barrelSpeed*Time.deltaTime, 360);
		
		barrelBone.localRotation = Quaternion.Euler(barrelRotation, 0, 0);
	}
	
	public void FiringEffect()
	{
		barrelSpeed = 360;
	}
}
