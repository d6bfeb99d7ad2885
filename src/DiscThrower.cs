/*
 * Animates a disc launcher and spawns its discs. A blade spins constantly, and two covers ease
 * toward a target angle that firing opens to 140 degrees and OnReloaded closes back to 40. Start
 * hooks FiringEffect to the weapon's OnFiring, and SpawnDisc launches a pooled disc through a
 * SetVelocity message.
 */
using UnityEngine;

public class DiscThrower : MonoBehaviour
{
    private WeaponController weapon;
    public Transform spinningBlade;
    public Transform leftCover;
    public Transform rightCover;
    public Transform discPrefab;
    public Transform spawnPoint;
    public float bladeSpinSpeed = 10.0f;
    private float currentCoverAngle = 40.0f;
    private float targetCoverAngle = 40.0f;

	private void Start ()
    {
        weapon = GetComponent<WeaponController>();
        GetComponent<WeaponController>().OnFiring += FiringEffect;
	}

    private void Update()
    {
        spinningBlade.RotateAroundLocal(new Vector3(0.0f, 1.0f, 0.0f), Time.deltaTime * bladeSpinSpeed);
        leftCover.localRotation = Quaternion.Euler(0, -currentCoverAngle, 0);
        rightCover.localRotation = Quaternion.Euler(0, currentCoverAngle, 0);

        // Each frame covers 85% of the remaining gap: from 40 toward 140, the next angles are 125
        // and then 137.75.
        currentCoverAngle = Mathf.Lerp(
            currentCoverAngle, targetCoverAngle, 0.85f
        ); 
    }

    public void SpawnDisc()
    {
        ObjectPoolItem item = WeaponManager.Instance.projectilePools[(int)weapon.weaponType].Allocate(spawnPoint.position);
        if (null != item)
        {
            item.transform.position = spawnPoint.position;
            item.transform.rotation = Quaternion.Euler(90, 0, 0);
            item.pool.SendMessageToPoolItem(item.index, "SetVelocity", spawnPoint.forward * weapon.bulletSpeed);
        }
    }

    public void FiringEffect()
    {
        targetCoverAngle = 140.0f;
        spinningBlade.gameObject.SetActive(false);
    }

    public void OnReloaded()
    {
        targetCoverAngle = 40.0f;
        spinningBlade.gameObject.SetActive(true);
    }
}
