/*
 * Turns both upper arms toward a point on the horizontal plane, or toward the body's forward
 * direction when the point is no farther than minAimDistance.
 */
using UnityEngine;

public class HandAnimator : MonoBehaviour
{
	public Transform leftUpperArm;
	public Transform rightUpperArm;
	public float minAimDistance = 1.5f;

	public void AimAt(Vector3 point)
	{
		Aim(leftUpperArm, point);
		Aim(rightUpperArm, point);
	}

	void Aim(Transform arm, Vector3 point)
	{
		Vector3 dir = point - arm.position;
		dir.y = 0;
		arm.rotation = Quaternion.LookRotation(dir.magnitude > minAimDistance ? dir : transform.forward);
	}
}
