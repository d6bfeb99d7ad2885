/*
 * Slides a sling bone along its local z: it moves quickly toward 0.45 when the weapon fires and
 * more slowly back to 0.17 when reloaded. Until the first state change the speed is 0, so the bone
 * does not move.
 */
using UnityEngine;

public class PlutoniumSling : MonoBehaviour
{
	public float fireAnimationSpeed = 10;
	public float reloadAnimationSpeed = 0.95f;
	
	public Transform slingBone;
	
	float slingBoneTarget;
	float slingBoneSpeed;
	bool allowReloadAnimation;
	
	public Transform spawner;
	
	// Use this for initialization
	void Start ()
	{
		GetComponent<WeaponController>().OnFiring += FiringEffect;
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 position = slingBone.localPosition;
		// The step is speed times deltaTime. At speed 10 and 60 fps the bone covers about a sixth
		// of the gap per frame, and any step above 1 is clamped by Lerp.
		position.z = Mathf.Lerp(position.z, slingBoneTarget, slingBoneSpeed*Time.deltaTime);
		slingBone.localPosition = position;
	}
	
	public void FiringEffect()
	{
		SetSlingState(false);
	}
	
	public void OnReloaded()
	{
		SetSlingState(true);
	}
	
	/// <summary>
	/// Setting loaded picks the rest position with reload speed, and otherwise the pulled-back
	/// position with fire speed.
	/// </summary>
	public void SetSlingState(bool loaded)
	{
		if (loaded)
		{
			slingBoneTarget = 0.17f;
			slingBoneSpeed = reloadAnimationSpeed;
		}
		else
		{
			slingBoneTarget = 0.45f;
			slingBoneSpeed = fireAnimationSpeed;
		}
	}
}
