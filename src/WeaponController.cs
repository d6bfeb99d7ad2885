/*
 * Drives one weapon. Shoot decides each shot from the trigger state, the fire and burst timers,
 * the reload state and ammo, then spawns projectiles by weapon type. Update eases recoil back,
 * counts down the cooldown and any reload, fades the muzzle light and fires the remaining burst
 * shots. Bullets come from WeaponManager.Instance.projectilePools indexed by weaponType. Parents
 * learn of shots and reloads through SendMessageUpwards with side as the argument, while sounds,
 * particles and light come from separate calls such as RenderFireEffects and FiringEnded;
 * TriggerReleased must be called between shots in Single mode and before a new burst.
 */
using UnityEngine;
[RequireComponent(typeof(AudioSource))]
public class WeaponController : MonoBehaviour
{


	public delegate void FiringEffectDelegate();
	/// <summary>
	/// Invoked by RenderFireEffects whenever firing effects play.
	/// </summary>
	public FiringEffectDelegate OnFiring;
	[Header("DATASET")]
	public WeaponType weaponType;
	public FiringMode firingMode = FiringMode.Single;
	public float reloadTime = 5;
	/// <summary>
	/// Shots per second; the cooldown is 1 / fireRate, so 2 gives 0.5 seconds between shots.
	/// </summary>
	public float fireRate = 2;
	public int clipSize = 10;
	public int ammo = 10;
	public float range = 10;
	public float damage = 1;
	public float bulletSpeed = 10;
	public float bulletForce = 0.5f;
	public float maxSpread = 0.5f;
	public float recoil = 0.1f;
	public float recoilRecoverySpeed = 0.0125f;
	public int BurstSize = 3;
	/// <summary>
	/// Burst shots per second; a value of 8 spaces burst shots 0.125 seconds apart.
	/// </summary>
	public float burstRate = 8;
	float bulletSpawnSpherecastRadius = 0.15f;
	public float spawnOffset = 0.5f;
	public Transform bulletSpawnPoint;
	public int bulletType;
	[Header("AUDIO")]
	public AudioClip firingSound;
	public AudioClip firingStartSound;
	public AudioClip firingEndSound;
	public AudioClip reloadStartedSound;
	public AudioClip reloadDoneSound;
	public AudioClip emptyMagazineSound;
	[Header("SPECIFIC")]
	public float minSpread = 0.005f;
	/// <summary>
	/// Rises by recoil on each shot, clamped to [minSpread, maxSpread], and eases back toward
	/// minSpread in Update.
	/// </summary>
	float currentSpread;
	int currentBurstCount = 0;
	bool isBursting = false;
	float burstTimer = 0;
	bool isReloading = false;
	float reloadTimer = 0;
	float fireTimer = 0;
	float lightRange = 0;
	[HideInInspector]
	public int side;
	/// <summary>
	/// Set by Start and TriggerReleased, cleared by every shot; Single and Burst modes need it set
	/// before a new pull fires.
	/// </summary>
	bool isTriggerReleased = false;
	static int levelColliderMask = -1;
	public ParticleSystem fireParticles;
	/// <summary>
	/// Per-second displacement of the spawn point; it points opposite to the weapon's motion.
	/// </summary>
	Vector3 movementDelta;
	Vector3 lastPosition;
	/// <summary>
	/// Set by FiringEnded so that the next RenderFireEffects plays firingStartSound once.
	/// </summary>
	bool firstShot = false;

	void Start()
	{
		isTriggerReleased = true;
		levelColliderMask = 1 << LayerMask.NameToLayer("LevelCollider");
		if (!audio)
			gameObject.AddComponent<AudioSource>();
		// The clip starts full whatever ammo was set in the inspector.
		ammo = clipSize;
		if (light)
		{
			lightRange = light.range;
			// The light's range is saved for restoring on each shot; the light stays off until
			// firing.
			light.enabled = false;
		}
		movementDelta = bulletSpawnPoint.position;
		lastPosition = bulletSpawnPoint.position;

	}

	void Update()
	{
		// The Lerp factor is recoilRecoverySpeed * deltaTime, so at 0.0125 and 60 fps spread
		// closes about 0.02 % of the gap per frame.
		currentSpread = Mathf.Lerp(currentSpread, minSpread, recoilRecoverySpeed * Time.deltaTime);

		fireTimer = Mathf.Max(0, fireTimer - Time.deltaTime);
		if (reloadTimer > 0)
		{
			reloadTimer -= Time.deltaTime;
			// The reload completes on the frame the countdown crosses zero: the clip refills and
			// parents receive ReloadDone.
			if (reloadTimer <= 0)
			{

				isReloading = false;
				ammo = clipSize;
				SendMessageUpwards("ReloadDone", side);
			}
		}
		if (light)
		{
			if (fireTimer <= 0)
			{
				light.enabled = false;
			}
			else
			{

				// While the cooldown runs, the light's range loses one eighth of its value each
				// frame.
				light.range = Mathf.Lerp(light.range, 0, 0.125f);
			}

		}
		if (isBursting)
		{
			// The cooldown is held at full during a burst, so the normal delay starts counting
			// only after the burst's last shot.
			fireTimer = 1 / fireRate;

			burstTimer -= Time.deltaTime;
			if (burstTimer <= 0)
			{
				Shoot();
			}
		}


		// Uses the previous frame's position, so Update must run once before this value means
		// anything.
		movementDelta = (lastPosition - bulletSpawnPoint.position) * (1 / Time.deltaTime);

		lastPosition = bulletSpawnPoint.position;
	}

	public void CancelFiring()
	{
		if (isBursting)
		{
			isBursting = false;

		}

		// Clearing the count also means a Burst weapon needs a new trigger release before it can
		// fire again.
		currentBurstCount = 0;
	}

	/// <summary>
	/// Leaves reloadTimer untouched, so a countdown already under way still completes in Update.
	/// </summary>
	public void RefillAmmo()
	{
		ammo = clipSize;
		isReloading = false;
		ReloadDoneEffect();
	}
	public void Shoot()
	{

		// Single mode needs a release before every shot; Burst mode needs one only to start a
		// burst, when currentBurstCount is 0; Auto has no such gate.
		if (firingMode == FiringMode.Single)
		{
			if (!isTriggerReleased)
				return;
		}
		else if (firingMode == FiringMode.Burst)
		{
			if (!isTriggerReleased && currentBurstCount == 0)
			{
				return;
			}
		}
		// A shot is due once the cooldown expires, or when a burst shot's timer is up, since the
		// burst keeps fireTimer at full.
		if (fireTimer <= 0 || (isBursting && burstTimer <= 0))
		{
			if (!isReloading)
			{
				if (ammo > 0)
				{

					bool insideWall = TestInsideWall();
					if (insideWall)
						return;
					if (firingMode == FiringMode.Burst)
					{
						if (!isBursting)
						{
							isBursting = true;
							// The first shot of a pull arms the burst with BurstSize shots.
							currentBurstCount = BurstSize;
						}
					}
					isTriggerReleased = false;
					// For example, a spread of 0.005 plus recoil 0.1 gives 0.105, and it never
					// exceeds maxSpread.
					currentSpread = Mathf.Clamp(currentSpread + recoil, minSpread, maxSpread);


					SendMessageUpwards("WeaponEffect", side);

					fireTimer = 1 / fireRate;
					burstTimer = 1 / burstRate;
					// One round is used per call, however many projectiles the weapon type spawns.
					ammo--;

					switch (weaponType)
					{
						case WeaponType.Pistol:
						case WeaponType.BullPuppy:
						case WeaponType.SAW:
						case WeaponType.VolleyGun:

							SpawnBullet();
							// For these types the burst count goes down here, and the burst ends
							// after BurstSize shots.
							if (firingMode == FiringMode.Burst)
							{
								currentBurstCount--;
								if (currentBurstCount == 0)
									isBursting = false;
							}
							break;

						case WeaponType.Shotgun:
							// Nine pellets, i from -4 to 4, fan out sideways in local space; with
							// maxSpread 0.5 the x offsets run from -2 to 2 against a z of 1, and
							// the vectors are not normalized.
							for (int i = -4; i < 5; i++)
							{
								Vector3 shootDir = bulletSpawnPoint.TransformDirection(i * maxSpread, 0, 1);
								SpawnBullet(shootDir);

							}
							break;
						case WeaponType.eBola:
							// These types hand firing to sibling components, which must exist on
							// the same GameObject.
							GetComponent<EbolaGun>().Fire();

							break;
						case WeaponType.Rocketlauncher:
							GetComponent<HomingMissileLauncher>().SpawnMissile();
							break;
						case WeaponType.GrenadeLauncher:
						case WeaponType.NapalmLauncher:
							GetComponent<GrenadeLauncher>().SpawnGrenade();
							break;
						case WeaponType.FlameThrower:
							SpawnBullet();
							GetComponent<FlameThrower>().SpawnFlame();
							break;
						case WeaponType.PlutoniumSlingshot:
							SpawnBullet();
							break;
						case WeaponType.DiscThrower:
							GetComponent<DiscThrower>().SpawnDisc();
							break;
					}
					if (ammo == 0)
					{ 
						// The last round starts an automatic reload.
						Reload();
					}
				}
				else
				{


					// When empty, the burst is cancelled, the empty click plays only on a fresh
					// pull, and parents are asked to reload.
					isBursting = false;
					currentBurstCount = 0;
					if (isTriggerReleased)
					{
						if (emptyMagazineSound)
							audio.PlayOneShot(emptyMagazineSound);
					}

					if (!isReloading) SendMessageUpwards("Reload", side);

				}
			}
			else
			{
				// During a reload an empty click plays at most once per cooldown, and the cooldown
				// is restarted only when that sound is set.
				if (isReloading && fireTimer <= 0)
				{
					if (emptyMagazineSound)
					{
						audio.PlayOneShot(emptyMagazineSound);
						fireTimer = 1 / fireRate;
					}

				}
			}
		}
	}
	bool TestInsideWall()
	{
		return false;
	}
	private void OnDrawGizmos()
	{
		if (bulletSpawnPoint)
		{
			Gizmos.DrawWireSphere(bulletSpawnPoint.position, bulletSpawnSpherecastRadius);
		}
	}

	/// <summary>
	/// Bends the direction sideways along the spawn point's right axis; with spread 0.1 and a
	/// random 0.5, that is forward plus 0.05 right, then normalized.
	/// </summary>
	public void SpawnBullet()
	{
		if (!bulletSpawnPoint)
		{
			Debug.LogError("No bullet spawn point defined!");
		}
		Vector3 spreadDir = bulletSpawnPoint.forward + bulletSpawnPoint.right * (currentSpread * Random.Range(-1f, 1f));
		spreadDir.Normalize();
		SpawnBullet(spreadDir);
	}

	public void SpawnBullet(Vector3 shootDir)
	{
		if (!bulletSpawnPoint)
		{
			Debug.LogError("No bullet spawn point defined!");
		}
		// The pool is chosen by weaponType, and bullets appear spawnOffset units behind the spawn
		// point; if Allocate returns null, nothing spawns.
		ObjectPoolItem pooledBullet = WeaponManager.Instance.projectilePools[(int)weaponType].Allocate(bulletSpawnPoint.position - bulletSpawnPoint.forward * spawnOffset);
		if (null != pooledBullet)
		{
			pooledBullet.transform.position = bulletSpawnPoint.position - bulletSpawnPoint.forward * spawnOffset;
			// FlameThrower adds the weapon's forward speed: -movementDelta is its velocity, so
			// moving 4 units/s along shootDir gives a dot clamped to 1, times 4, times 1.15, which
			// adds 4.6.
			pooledBullet.GetComponent<Bullet>().SetData(bulletSpawnPoint.position - bulletSpawnPoint.forward * spawnOffset, shootDir, bulletSpeed + (weaponType == WeaponType.FlameThrower ? (Mathf.Clamp(Vector3.Dot(shootDir, -movementDelta), 0, 1)) * movementDelta.magnitude * 1.15f : 0), damage, range, bulletForce, (int)weaponType);	
		}
	}

	public void TriggerReleased()
	{
		if (!isTriggerReleased)
		{
			isTriggerReleased = true;
		}
	}

	/// <summary>
	/// During a reload this returns progress from 0 to 1 (2 of 5 seconds left gives 0.6); otherwise
	/// the clip fraction (3 of 10 gives 0.3).
	/// </summary>
	public float GetReloadStatusNormalized()
	{
		if (isReloading)
			return 1 - (reloadTimer / reloadTime);
		else
			return (float)ammo / clipSize;
	}

	/// <summary>
	/// Ignored while reloading or with a full clip; starting a reload also cancels any burst.
	/// </summary>
	public void Reload()
	{

		if (!isReloading && ammo < clipSize)
		{
			reloadTimer = reloadTime;
			isReloading = true;
			SendMessageUpwards("ReloadStarted", side);
			isBursting = false;
		}

	}

	/// <summary>
	/// Abandons the reload without refilling ammo.
	/// </summary>
	public void StopReloading()
	{
		isReloading = false;
		reloadTimer = 0;
	}

	/// <summary>
	/// Effects play when the cooldown has expired or a burst is running; firingSound plays only
	/// while the source is idle, so repeated shots don't stack.
	/// </summary>
	public void RenderFireEffects()
	{
		if (ammo > 0)
		{
			if (fireTimer <= 0 || isBursting)
			{
				if (firstShot && firingStartSound)
				{
					audio.PlayOneShot(firingStartSound);
					firstShot = false;
				}
				else if (firingSound && !audio.isPlaying)
				{
					audio.PlayOneShot(firingSound);
				}
				if (fireParticles)
				{
					fireParticles.Play();
				}
				if (light)
				{
					light.enabled = true;
					light.range = lightRange;
				}
				if (OnFiring != null)
				{
					OnFiring();
				}
			}
		}
		else if (ammo == 0)
		{
			if (emptyMagazineSound != null)
			{
				audio.PlayOneShot(emptyMagazineSound);
			}
		}
	}

	/// <summary>
	/// Acts only if a shot has happened since the last release; it arms firstShot, and the end
	/// sound is skipped during a reload.
	/// </summary>
	public void FiringEnded()
	{
		if (!isTriggerReleased)
		{
			firstShot = true;
			if (firingEndSound && !isReloading)
			{
				audio.PlayOneShot(firingEndSound);
			}
		}
	}

	public void ReloadStartedEffect()
	{
		if (reloadStartedSound)
			audio.PlayOneShot(reloadStartedSound);
	}

	public void ReloadDoneEffect()
	{
		if (reloadDoneSound)
			audio.PlayOneShot(reloadDoneSound);
		// Also notifies this object's own components, with no receiver required.
		gameObject.SendMessage("OnReloaded", SendMessageOptions.DontRequireReceiver);
	}
}
