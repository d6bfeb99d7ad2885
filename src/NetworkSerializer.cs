/*
 * Synchronizes a networked player over Unity's legacy network view. The owner writes its position,
 * rotation, walk velocity, upper-arm rotations, health, fire state, death flag, material index and
 * two weapon IDs in a fixed order, and remote copies read them back in that same order. Received
 * positions and rotations go into a newest-first buffer of timestamped states instead of being
 * applied directly. Update then draws the remote copy a fixed delay behind network time, blending
 * between the buffered states around that moment, or snapping to the newest one while it is not
 * too stale. Awake must run first to fetch the sibling components both paths use.
 */
using UnityEngine;

public class NetworkSerializer : MonoBehaviour
{

	private HandAnimator handAnimator;
	private PlayerController playerController;

	/// <summary>
	/// Number of valid entries in m_BufferedState, capped at its length; entries past it still hold
	/// default states with timestamp zero.
	/// </summary>
	private int m_TimestampCount;
	/// <summary>
	/// Seconds the remote copy is drawn behind Network.time, so a newer received state usually
	/// exists on both sides of the render moment.
	/// </summary>
	public double m_InterpolationBackTime = 0.1;
	/// <summary>
	/// Upper bound on how far render time may pass the newest state before Update stops moving the
	/// transform.
	/// </summary>
	public double m_ExtrapolationLimit = 0.5;


	internal struct State
	{
		internal double timestamp;
		internal Vector3 pos;
		internal Quaternion rot;
	}

	// We store twenty states with "playback" information
	State[] m_BufferedState = new State[20];

	void Awake()
	{
		handAnimator = GetComponent<HandAnimator>();
		playerController = GetComponent<PlayerController>();
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		// The write and read branches must match value for value and type for type; changing the
		// order or adding a value on one side misaligns everything read after it.
		if (stream.isWriting)
		{
			Vector3 pos = transform.position;
			Vector3 vel = playerController.walkVelocity;
			Quaternion rot = transform.rotation;
			stream.Serialize(ref pos);
			stream.Serialize(ref rot);
			stream.Serialize(ref vel);

			Quaternion leftUpperArmRotation = handAnimator.leftUpperArm.localRotation;
			Quaternion rightUpperArmRotation = handAnimator.rightUpperArm.localRotation;

			stream.Serialize(ref leftUpperArmRotation);
			stream.Serialize(ref rightUpperArmRotation);

			float serializedHealth = playerController.health;
			stream.Serialize(ref serializedHealth);

			bool serializedIsOnFire = playerController.isOnFire;
			stream.Serialize(ref serializedIsOnFire);

			float serializedFireDamage = playerController.fireDamage;
			stream.Serialize(ref serializedFireDamage);

			float serializedFireTimer = playerController.fireTimer;
			stream.Serialize(ref serializedFireTimer);

			bool serializedIsDead = playerController.isDead;
			stream.Serialize(ref serializedIsDead);

			int serializedIndex = playerController.materialIndex;
			stream.Serialize(ref serializedIndex);

			int serializedFirstWeapon = playerController.weaponIDs[0];
			int serializedSecondWeapon = playerController.weaponIDs[1];
			stream.Serialize(ref serializedFirstWeapon);
			stream.Serialize(ref serializedSecondWeapon);


		}
		else
		{
			Vector3 receivedPosition = Vector3.zero;
			Quaternion receivedRotation = Quaternion.identity;
			Vector3 receivedVelocity = Vector3.zero;
			stream.Serialize(ref receivedPosition);
			stream.Serialize(ref receivedRotation);
			stream.Serialize(ref receivedVelocity);

			// Velocity is applied at once; only position and rotation go through the buffer.
			playerController.walkVelocity = receivedVelocity;
			// Shift buffer contents, oldest data erased, 18 becomes 19, ... , 0 becomes 1
			for (int i = m_BufferedState.Length - 1; i >= 1; i--)
			{
				m_BufferedState[i] = m_BufferedState[i - 1];
			}
			// Save currect received state as 0 in the buffer, safe to overwrite after shifting
			State state;
			state.timestamp = info.timestamp;
			state.pos = receivedPosition;
			state.rot = receivedRotation;
			m_BufferedState[0] = state;
			// Increment state count but never exceed buffer size
			m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
			
			
			// Check integrity, lowest numbered state in the buffer is newest and so on
			for (int i = 0; i < m_TimestampCount - 1; i++)
			{
				// Out-of-order arrivals are only logged; the buffer is not re-sorted.
				if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
				{
					Debug.Log("State inconsistent");
				}
			}

			Quaternion leftUpperArmRotation = Quaternion.identity;
			Quaternion rightUpperArmRotation = Quaternion.identity;
			stream.Serialize(ref leftUpperArmRotation);
			stream.Serialize(ref rightUpperArmRotation);
			handAnimator.rightUpperArm.localRotation = rightUpperArmRotation;
			handAnimator.leftUpperArm.localRotation = leftUpperArmRotation;

			float serializedHealth = 0;
			stream.Serialize(ref serializedHealth);
			playerController.health = serializedHealth;

			bool isOnFire = false;
			stream.Serialize(ref isOnFire);
			playerController.isOnFire = isOnFire;

			float serializedFireDamage = 0;
			stream.Serialize(ref serializedFireDamage);
			playerController.fireDamage = serializedFireDamage;

			float serializedFireTimer = 0;
			stream.Serialize(ref serializedFireTimer);
			playerController.fireTimer = serializedFireTimer;

			bool isDead = playerController.isDead;
			stream.Serialize(ref isDead);
			playerController.isDead = isDead;

			int serializedIndex = playerController.materialIndex;
			stream.Serialize(ref serializedIndex);
			playerController.materialIndex = serializedIndex;

			int serializedFirstWeapon = 0;
			int serializedSecondWeapon = 0;
			stream.Serialize(ref serializedFirstWeapon);
			stream.Serialize(ref serializedSecondWeapon);
			playerController.weaponIDs[0] = serializedFirstWeapon;
			playerController.weaponIDs[1] = serializedSecondWeapon;

		}
	}

	void Update()
	{
		double interpolationTime = Network.time - m_InterpolationBackTime;

		// Example with back time 0.1: at Network.time 5.0, render time is 4.9; a newest state at
		// 4.95 takes this branch, one at 4.85 takes the else branch.
		if (m_BufferedState[0].timestamp > interpolationTime)
		{
			for (int i = 0; i < m_TimestampCount; i++)
			{

				// Picks the first state at or before render time, or the oldest valid one; lhs is
				// the next newer state, so at i of 0 both sides are the same state.
				if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1)
				{
					State lhs = m_BufferedState[Mathf.Max(i - 1, 0)];
					State rhs = m_BufferedState[i];

					double length = lhs.timestamp - rhs.timestamp;
					float t = 0.0F;

					// Avoids dividing by a near-zero gap; t stays 0 and rhs is used. Example: rhs
					// at 4.85, lhs at 4.95, render at 4.9 gives t = 0.05 / 0.1 = 0.5.
					if (length > 0.0001)
					{
						t = (float)((interpolationTime - rhs.timestamp) / length);
					}
					// Lerp and Slerp clamp t to 0..1, so a render time older than every buffered
					// state holds the oldest one.
					transform.localPosition = Vector3.Lerp(rhs.pos, lhs.pos, t);
					transform.localRotation = Quaternion.Slerp(rhs.rot, lhs.rot, t);
					return;
				}
			}
		}
		else
		{
			State latest = m_BufferedState[0];
			float extrapolationLength = (float)(interpolationTime - latest.timestamp);
			// Nothing is predicted from velocity: the newest state is applied as is, and past the
			// limit the transform keeps its last value.
			if (extrapolationLength < m_ExtrapolationLimit)
			{
				transform.position = latest.pos;
				transform.rotation = latest.rot;
			}
		}
	}
}
