/*
 * Runs one character. On the peer that owns its network view, it reads input, moves and aims,
 * burns, takes hits and reports its death. Every peer rebuilds the two held weapons whenever
 * weaponIDs changes. Hits and fire reach all peers by RPC, but only the owner applies them, so
 * health is kept on the owner. SetOwner must run before any hit or respawn, because both read the
 * owner node's view ID.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
	public float health = 1;
	public bool isDead;
	public bool isOnFire;
	public float fireDamage;
	public float fireTimer;
	public float burnTime = 3;
	public int materialIndex;
	public int[] weaponIDs = new int[2];
	public Vector3 walkVelocity;
	public float walkSpeed = 5;
	public float bodyRadius = 0.5f;
	public float pushDamping = 5;

	private HandAnimator hands;
	private WeaponController[] held = new WeaponController[2];
	private int[] heldIDs = new int[2];
	private GameNode ownerNode;
	/// <summary>
	/// Credited for fire damage. SetOwner and respawn reset it to the owner's own ID, which Damage
	/// counts as a suicide.
	/// </summary>
	private NetworkViewID lastAttacker;
	private int fireWeapon;
	private int levelLayer;
	private Vector3 pushVelocity;

	void Awake()
	{
		hands = GetComponent<HandAnimator>();
		levelLayer = LayerMask.NameToLayer("LevelCollider");
	}

	public void SetOwner(GameNode node)
	{
		ownerNode = node;
		lastAttacker = node.networkView.viewID;
	}

	public void HandleRespawn()
	{
		GameObject[] points = GameObject.FindGameObjectsWithTag("Respawn");
		if (points.Length > 0)
			transform.position = points[Random.Range(0, points.Length)].transform.position;
		health = 1;
		isDead = false;
		isOnFire = false;
		fireTimer = 0;
		lastAttacker = ownerNode.networkView.viewID;
		// Resets both sides to pistols. The old weapons are destroyed here, and UpdateWeapons
		// builds new ones next frame.
		for (int i = 0; i < 2; i++)
		{
			weaponIDs[i] = (int)WeaponType.Pistol;
			if (held[i])
				Destroy(held[i].gameObject);
			held[i] = null;
		}
		WeaponDataTracking.OnRespawn();
	}

	public WeaponController GetWeapon(int side)
	{
		return held[side];
	}

	public void TakeHit(Vector3 point, Vector3 direction, float damage, float force, NetworkViewID attacker, int weaponID)
	{
		networkView.RPC("TakeHitRPC", RPCMode.All, direction, damage, force, attacker, weaponID);
	}

	public void SetOnFire(float damage, int weaponType)
	{
		networkView.RPC("SetOnFireRPC", RPCMode.All, damage, weaponType, GameNode.LocalInstance.networkView.viewID);
	}

	[RPC]
	void TakeHitRPC(Vector3 direction, float damage, float force, NetworkViewID attacker, int weaponID)
	{
		if (!networkView.isMine)
			return;
		if (!isDead)
			pushVelocity += direction.normalized * force;
		Damage(damage, attacker, weaponID);
	}

	[RPC]
	void SetOnFireRPC(float damage, int weaponType, NetworkViewID attacker)
	{
		if (!networkView.isMine || isDead)
			return;
		isOnFire = true;
		fireDamage = damage;
		fireTimer = burnTime;
		fireWeapon = weaponType;
		lastAttacker = attacker;
	}

	void Damage(float damage, NetworkViewID attacker, int weaponID)
	{
		if (isDead)
			return;
		lastAttacker = attacker;
		// Health runs from 1 down to 0. For example, a 0.5 hit at 0.3 health clamps to 0 and the
		// character dies.
		health = Mathf.Max(0, health - damage);
		if (health > 0)
			return;
		isDead = true;
		isOnFire = false;
		fireTimer = 0;
		walkVelocity = Vector3.zero;
		pushVelocity = Vector3.zero;
		NetworkViewID self = ownerNode.networkView.viewID;
		WeaponDataTracking.OnDeath();
		if (attacker == self)
			WeaponDataTracking.OnSuicide((WeaponType)weaponID);
		else
			WeaponDataTracking.OnKill((WeaponType)weaponID);
		GameNode.LocalInstance.ReportDeath(attacker, self, weaponID);
	}

	void Update()
	{
		UpdateWeapons();
		// Each peer turns off the collider of a character it sees as dead; the rest of Update runs
		// only for the owner.
		collider.enabled = !isDead;
		if (!networkView.isMine)
			return;
		if (isOnFire)
		{
			fireTimer -= Time.deltaTime;
			if (fireTimer <= 0)
			{
				fireTimer = 0;
				isOnFire = false;
			}
			// fireDamage is per second: 0.2 over a 3-second burn deals 0.6, including the last
			// partial frame.
			Damage(fireDamage * Time.deltaTime, lastAttacker, fireWeapon);
		}
		if (isDead || (ownerNode && ownerNode.paused))
		{
			walkVelocity = Vector3.zero;
			return;
		}
		Vector3 axes = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
		// Diagonal input is clamped: (1,0,1) has length 1.41 and becomes (0.71,0,0.71), so the
		// speed stays at 5.
		walkVelocity = (axes.magnitude > 1 ? axes.normalized : axes) * walkSpeed;
		Vector3 velocity = walkVelocity + pushVelocity;
		// Moving along each axis separately lets a character blocked on one axis still slide along
		// the other.
		Move(new Vector3(velocity.x, 0, 0) * Time.deltaTime);
		Move(new Vector3(0, 0, velocity.z) * Time.deltaTime);
		// With damping 5 and 0.02-second frames, the push keeps 90% each frame; frames of 0.2
		// seconds or longer stop it at once.
		pushVelocity *= Mathf.Max(0, 1 - pushDamping * Time.deltaTime);

		Vector3 mouse = Input.mousePosition;
		// ScreenToWorldPoint takes z as the distance from the camera, so the point lands at the
		// character's height when the camera looks straight down.
		mouse.z = Camera.main.transform.position.y - transform.position.y;
		Vector3 aim = Camera.main.ScreenToWorldPoint(mouse);
		aim.y = transform.position.y;
		Vector3 look = aim - transform.position;
		if (look.magnitude > 0.01f)
			transform.rotation = Quaternion.LookRotation(look);
		hands.AimAt(aim);

		// i is both the mouse button and the side (0 for the left arm, 1 for the right); R reloads
		// both sides.
		for (int i = 0; i < 2; i++)
		{
			if (Input.GetMouseButton(i))
				held[i].Shoot();
			if (Input.GetMouseButtonUp(i))
			{
				held[i].FiringEnded();
				held[i].TriggerReleased();
			}
			if (Input.GetKeyDown(KeyCode.R))
				held[i].Reload();
		}
	}

	void Move(Vector3 step)
	{
		float length = step.magnitude;
		if (length <= 0)
			return;
		// Casts from one unit above the position and cancels the whole step if a solid level
		// collider lies within the step plus bodyRadius. For example, a 0.1 step with radius 0.5
		// is blocked by a wall within 0.6.
		foreach (RaycastHit h in Physics.RaycastAll(transform.position + Vector3.up, step / length, length + bodyRadius))
			if (h.collider.gameObject.layer == levelLayer && !h.collider.isTrigger)
				return;
		transform.position += step;
	}

	void UpdateWeapons()
	{
		for (int i = 0; i < 2; i++)
		{
			if (held[i] && heldIDs[i] == weaponIDs[i])
				continue;
			if (held[i])
				Destroy(held[i].gameObject);
			Transform arm = i == 0 ? hands.leftUpperArm : hands.rightUpperArm;
			held[i] = (WeaponController)Instantiate(WeaponManager.Instance.weapons[weaponIDs[i]]);
			held[i].transform.parent = arm;
			held[i].transform.localPosition = Vector3.zero;
			held[i].transform.localRotation = Quaternion.identity;
			held[i].side = i;
			heldIDs[i] = weaponIDs[i];
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (!networkView.isMine || isDead)
			return;
		CollectibleWeapon pickup = other.GetComponent<CollectibleWeapon>();
		if (!pickup)
			return;
		ObjectPoolItem item = pickup.GetComponent<ObjectPoolItem>();
		if (!item.isActive)
			return;
		// Replaces the right weapon only when it is a pistol and the left is not; otherwise the
		// left is replaced, as with two pistols or two other weapons.
		int side = weaponIDs[1] == (int)WeaponType.Pistol && weaponIDs[0] != (int)WeaponType.Pistol ? 1 : 0;
		WeaponDataTracking.OnSetWeapon((WeaponType)weaponIDs[side], (WeaponType)weaponIDs[1 - side], pickup.weaponType);
		weaponIDs[side] = (int)pickup.weaponType;
		item.Deactivate();
	}

	void WeaponEffect(int side)
	{
		SendEffect(side, 0);
	}

	void Reload(int side)
	{
		held[side].Reload();
	}

	void ReloadStarted(int side)
	{
		SendEffect(side, 1);
	}

	void ReloadDone(int side)
	{
		SendEffect(side, 2);
	}

	void SendEffect(int side, int effect)
	{
		// Plays the effect here at once and sends it only to the others, so each peer plays it
		// once.
		WeaponEffectRPC(side, effect);
		networkView.RPC("WeaponEffectRPC", RPCMode.Others, side, effect);
	}

	[RPC]
	void WeaponEffectRPC(int side, int effect)
	{
		WeaponController w = held[side];
		if (!w)
			return;
		if (effect == 0)
			w.RenderFireEffects();
		else if (effect == 1)
			w.ReloadStartedEffect();
		else
			w.ReloadDoneEffect();
	}
}
