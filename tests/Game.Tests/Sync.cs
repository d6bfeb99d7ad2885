/*
 * Checks that serialized state makes remote copies match their local originals. H.Remote builds a
 * copy from a prefab, and H.Sync passes one state from one serializer to another, stamped with a
 * network time. Sending an older stamp before a newer one lets the copy interpolate between the
 * two.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Sync {
	[Fact]
	public void PlayerAndPickupStateReachRemoteCopies() {
		PlayerController p = H.Spawn();
		PlayerController copy = H.Remote<PlayerController>(CharacterManager.Instance.characters[0]);
		NetworkSerializer from = p.GetComponent<NetworkSerializer>(), to = copy.GetComponent<NetworkSerializer>();
		// Sending the start state stamped 0.2 s back gives the copy two samples to play between.
		H.Sync(from, to, Network.time - 0.2);
		p.transform.position = new Vector3(7, 0, 2);
		p.GetComponent<HandAnimator>().leftUpperArm.localRotation = Quaternion.Euler(0, 30, 0);
		p.health = 0.5f;
		p.isOnFire = true;
		p.weaponIDs = new[] { (int)WeaponType.SAW, (int)WeaponType.eBola };
		H.Sync(from, to, Network.time);
		H.Step();
		// The copy plays behind the newest state, so it sits between the old position and x = 7
		// rather than on it.
		Assert.InRange(copy.transform.position.x, 5.99f, 6.9f);
		Assert.Equal(Quaternion.Euler(0, 30, 0), copy.GetComponent<HandAnimator>().leftUpperArm.localRotation);
		Assert.Equal(0.5f, copy.health);
		Assert.True(copy.isOnFire);
		Assert.Equal(WeaponType.eBola, copy.GetWeapon(1).weaponType);

		// FlameThrower pickups: the dispenser never drops them.
		ObjectPool pickups = WeaponManager.Instance.collectibleWeaponPools[6];
		// The dispenser never fills this pool, so Single on the remote side can only find this one
		// item.
		CollectibleWeapon pickup = pickups.Allocate(new Vector3(4, 0, 9)).GetComponent<CollectibleWeapon>();
		pickup.lifeTime = 7;
		pickup.roundsInClip = 5;
		ObjectPool remote = H.Remote<ObjectPool>(WeaponManager.Instance.weaponPoolPrefabs[6]);
		H.Sync(pickups, remote, Network.time);
		CollectibleWeapon got = remote.GetComponentsInChildren<CollectibleWeapon>().Single();
		Assert.Equal(new Vector3(4, 0, 9), got.transform.position);
		Assert.Equal(7, got.lifeTime);
		Assert.Equal(5, got.roundsInClip);
	}

	// A remote bullet plays 0.1 s behind network time between received states, after the newest one by its velocity.
	[Fact]
	public void RemoteBulletInterpolatesThenExtrapolates() {
		H.Host();
		ObjectPool own = WeaponManager.Instance.projectilePools[0];
		ObjectPool remote = H.Remote<ObjectPool>(WeaponManager.Instance.projectilePoolPrefabs[0]);
		Bullet b = own.Allocate().GetComponent<Bullet>();
		b.SetData(new Vector3(2, 1, 2), Vector3.right, 10, 0.1f, 20, 0, 0);
		// The old state has x = 2 at time − 0.2; the next has x = 4 at now.
		H.Sync(own, remote, Network.time - 0.2);
		H.Step();
		Transform copy = remote.GetComponentsInChildren<Bullet>().Single().transform;
		b.transform.position = new Vector3(4, 1, 2);
		H.Sync(own, remote, Network.time);
		H.Step();
		// Playing 0.1 s behind puts the copy halfway between the two states: x = 3.
		Assert.InRange(copy.position.x, 2.99f, 3.9f);
		b.transform.position = new Vector3(6, 1, 2);
		H.Sync(own, remote, Network.time - 0.2);
		H.Step();
		Assert.InRange(copy.position.x, 6.99f, 7.9f);
		b.transform.position = new Vector3(6, 1, 2);
		H.Sync(own, remote, Network.time - 1);
		H.Step();
		// A state stamped a full second back puts the copy exactly on its position, x = 6.
		Assert.Equal(6, copy.position.x, 0.01);
	}
}
