using UnityEngine;

/// <summary>
/// Makes the gun shake on each shot by pushing three physics parts in random directions.
/// </summary>
public class SAW : MonoBehaviour
{
	public Rigidbody handle;
	public Rigidbody leg0;
	public Rigidbody leg1;
	
	public float shakeForce = 10;
	
	// Use this for initialization
	void Start ()
	{
		GetComponent<WeaponController>().OnFiring += FiringEffect;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void FiringEffect()
	{
		// Each part gets a random force up to shakeForce in magnitude.
		handle.AddForce(Random.insideUnitSphere*shakeForce);
		leg0.AddForce(Random.insideUnitSphere*shakeForce);
		leg1.AddForce(Random.insideUnitSphere*shakeForce);
	}
}
