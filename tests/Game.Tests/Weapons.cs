/*
 * Checks how each weapon fires, what its projectiles do on hit, and the effects they leave, in a
 * spawned test scene. Hold equips a type in slot 0, aims and steps until the weapon is live.
 * H.Press holds a key for frames, while Shoot fires directly. Active counts the live projectiles
 * in a type's pool, so it drops to 0 once every projectile has hit or expired. H.Target places
 * other players, and the comments on each test give the positions of the scene's walls.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Weapons {
	static int Active(WeaponType type) {
		// The query includes inactive children and then filters on isActive, so the count is
		// exactly the live projectiles.
		return WeaponManager.Instance.projectilePools[(int)type].GetComponentsInChildren<ObjectPoolItem>(true).Count(i => i.isActive);
	}

	static WeaponController Hold(PlayerController p, WeaponType type, float x = 10, float z = 2) {
		p.weaponIDs[0] = (int)type;
		H.Aim(x, z);
		// Two frames let the new weapon take slot 0 and turn toward the aim point. Recoil is
		// cleared afterwards so shots fly straight.
		H.Step(2);
		p.GetWeapon(0).recoil = 0;
		return p.GetWeapon(0);
	}

	[Fact]
	public void EveryWeaponTypeFires() {
		PlayerController p = H.Spawn();
		for (int t = 0; t < 12; t++) {
			WeaponController w = Hold(p, (WeaponType)t);
			H.Press(KeyCode.Mouse0);
			Assert.True(Active((WeaponType)t) > 0, (WeaponType)t + " fired nothing");
			// A weapon with a one-round clip may already be reloading after the shot, so either a
			// spent round or a started reload counts as firing.
			Assert.True(w.ammo == w.clipSize - 1 || w.GetReloadStatusNormalized() < 1, (WeaponType)t + " spent no ammo");
		}
	}

	// A ragdoll in the way does not hold the bullet back.
	[Fact]
	public void BulletHitsPlayerButNotShooterAndWall() {
		PlayerController p = H.Spawn();
		PlayerController target = H.Target(8, 2);
		GameObject ragdoll = new GameObject("Ragdoll");
		ragdoll.AddComponent<BoxCollider>();
		ragdoll.layer = LayerMask.NameToLayer("Ragdoll");
		ragdoll.transform.position = new Vector3(6.8f, 1, 2);
		WeaponController w = Hold(p, WeaponType.Pistol);
		w.fireRate = 100;
		w.Shoot();
		H.Step(10);
		// The ragdoll at x = 6.8 lies between shooter and target. The target still drops to 0.8
		// and the shooter stays at 1.
		Assert.Equal(0.8f, target.health, 3);
		Assert.Equal(1, p.health);
		Assert.Equal(0, Active(WeaponType.Pistol));
		target.transform.position = new Vector3(8, 0, 5);
		// The pistol fires once per press, so the trigger must be released before Shoot fires
		// again.
		w.TriggerReleased();
		w.Shoot();
		H.Step(15);
		BulletHitController hit = Object.FindObjectsOfType(typeof(BulletHitController)).Cast<BulletHitController>().Single();
		// With the target moved off the line, the bullet hits the wall at x ≈ 10.5, the same point
		// where the laser ends.
		Assert.Equal(10.5f, hit.transform.position.x, 1);
		Assert.Equal("Hit", hit.audio.lastPlayedOneShot.name);
		// The bullet reused from the pool must still carry exactly one CleanUpOnDisconnect.
		Assert.Single(WeaponManager.Instance.projectilePools[0].GetComponentsInChildren<Bullet>(true)[0].gameObject.GetComponents<CleanUpOnDisconnect>());
	}

	[Fact]
	public void GrenadeExplodesWithFadingLightAndScorchMarks() {
		PlayerController p = H.Spawn();
		Hold(p, WeaponType.GrenadeLauncher, 5, -5);
		// Inactive pooled grenades are included as well, so whichever grenade is fired explodes
		// within the 25 frames.
		foreach (Grenade g in WeaponManager.Instance.projectilePools[5].GetComponentsInChildren<Grenade>(true)) g.lifeTime = 0.5f;
		H.Press(KeyCode.Mouse0);
		Assert.Equal(1, Active(WeaponType.GrenadeLauncher));
		H.Step(25);
		Assert.Equal(0, Active(WeaponType.GrenadeLauncher));
		Explosion e = (Explosion)Object.FindObjectOfType(typeof(Explosion));
		Assert.Equal("Explosion", e.audio.lastPlayedOneShot.name);
		Decal[] decals = GameObject.Find("DecalSystem").GetComponentsInChildren<Decal>();
		Assert.Equal(32, decals.Length);
		Assert.All(decals, d => Assert.True((d.transform.position - e.transform.position).magnitude < 3.5f));
		// The aim at (5, −5) is close enough that the shooter is caught in the blast.
		Assert.True(p.health < 0.9f);
		float intensity = e.light.intensity;
		H.Step();
		Assert.True(e.light.enabled && e.light.intensity < intensity);
		H.Step(150);
		Assert.False(e.light.enabled);
		DecalSystem system = GameObject.Find("DecalSystem").GetComponent<DecalSystem>();
		float[] scales = { 0.3f, 0.2f };
		Color[] colors = { Color.red, Color.white };
		for (int i = 0; i < 2; i++) {
			system.primaryColor = colors[i];
			system.CreateDecal(Vector3.zero, Quaternion.identity, new Vector2(scales[i], scales[i]));
			H.Step();
			Mesh mesh = system.GetComponentsInChildren<Decal>().Single(d => d.transform.position == Vector3.zero).GetComponent<MeshFilter>().mesh;
			// Vertex 1 sits at half the decal width, so doubling its x gives back the scale, for
			// example 0.15 × 2 = 0.3.
			Assert.Equal(scales[i], mesh.vertices[1].x * 2, 3);
			Assert.Equal(colors[i], mesh.colors[0]);
			// Waiting 250 frames lets this decal expire. Otherwise Single would find two decals at
			// the origin on the next pass.
			H.Step(250);
		}
	}

	// A fireball that lands on a moving platform rides on it.
	[Fact]
	public void FireballSetsPlayerOnFire() {
		H.Spawn();
		PlayerController target = H.Target(8, 2);
		ObjectPoolItem item = WeaponManager.Instance.fireballPool.Allocate();
		item.transform.position = new Vector3(8, 1.5f, 2);
		item.GetComponent<Fireball>().SetTypeAndOwner((int)WeaponType.NapalmLauncher, GameNode.LocalInstance.networkView.viewID);
		H.Step(2);
		Assert.True(target.isOnFire);
		float health = target.health;
		Assert.True(health < 1);
		target.transform.position = new Vector3(8, 0, 5);
		H.Step(10);
		// The target keeps losing health after leaving the fireball, so the fire burns on.
		Assert.True(target.health < health);
		GameObject platform = new GameObject("Platform");
		platform.AddComponent<BoxCollider>();
		platform.transform.position = new Vector3(3, 0.5f, 8);
		Transform ball = WeaponManager.Instance.fireballPool.Allocate(new Vector3(3.2f, 1.5f, 8)).transform;
		H.Step(30);
		platform.transform.position += new Vector3(2, 0, 0);
		H.Step();
		// Moving the platform 2 along x carries the resting ball from 3.2 to 5.2.
		Assert.Equal(5.2f, ball.position.x, 2);
		Assert.True(ball.position.y > 1);
	}

	[Fact]
	public void FiringShowsMuzzleEffectsLaserAndTrail() {
		PlayerController p = H.Spawn();
		WeaponController w = Hold(p, WeaponType.Pistol);
		LineRenderer laser = w.GetComponentInChildren<LineRenderer>();
		Assert.Equal(10.5f, laser.positions[1].x, 2);
		H.Press(KeyCode.Mouse0);
		Assert.True(w.light.enabled);
		Assert.True(w.fireParticles.isPlaying);
		Assert.Equal(w.firingSound, w.audio.lastPlayedOneShot);
		Bullet b = WeaponManager.Instance.projectilePools[0].GetComponentsInChildren<Bullet>().Single();
		Assert.True(b.planeMesh.localScale.x > 0);
		w = Hold(p, WeaponType.VolleyGun);
		Transform barrel = w.GetComponent<VolleyGun>().barrelBone;
		Quaternion before = barrel.localRotation;
		H.Press(KeyCode.Mouse0);
		Assert.NotEqual(before, barrel.localRotation);
	}

	[Fact]
	public void FiringModesSingleBurstAuto() {
		PlayerController p = H.Spawn();
		WeaponController w = Hold(p, WeaponType.Pistol);
		w.fireRate = 1000;
		H.Press(KeyCode.Mouse0, 5);
		// A press held 5 frames fires just once: 12 becomes 11.
		Assert.Equal(11, w.ammo);
		H.Press(KeyCode.Mouse0);
		Assert.Equal(10, w.ammo);
		w = Hold(p, WeaponType.BullPuppy);
		H.Press(KeyCode.Mouse0);
		H.Step(30);
		// One press starts a whole burst, which spends BurstSize rounds.
		Assert.Equal(w.clipSize - w.BurstSize, w.ammo);
		w = Hold(p, WeaponType.SAW);
		w.fireRate = 50;
		H.Press(KeyCode.Mouse0, 10);
		// At this fire rate, holding for 10 frames spends 10 rounds.
		Assert.Equal(w.clipSize - 10, w.ammo);
	}

	[Fact]
	public void ReloadByKeyAndOnEmptyClip() {
		PlayerController p = H.Spawn();
		WeaponController w = Hold(p, WeaponType.Shotgun);
		w.reloadTime = 0.1f;
		w.fireRate = 1000;
		H.Press(KeyCode.Mouse0);
		Assert.Equal(5, w.ammo);
		H.Press(KeyCode.R);
		// Pressing R with a part-used clip starts a reload; with a 0.1 s reload time, 5 frames
		// refill it to 6.
		Assert.True(w.GetReloadStatusNormalized() < 1);
		H.Step(5);
		Assert.Equal(6, w.ammo);
		for (int i = 0; i < 6; i++) H.Press(KeyCode.Mouse0);
		Assert.Equal(0, w.ammo);
		// Spending the last round starts a reload without any key.
		H.Step(5);
		Assert.Equal(6, w.ammo);
	}

	// The first node flies on along z = 2.4 while the second waits at the muzzle; a player stepping between them is hurt.
	[Fact]
	public void EbolaBoltDamagesPlayerItCrosses() {
		PlayerController p = H.Spawn(2, 2);
		Hold(p, WeaponType.eBola);
		H.Press(KeyCode.Mouse0);
		H.Step(30);
		PlayerController target = H.Target(5, 2.4f);
		H.Step(10);
		Assert.True(target.health < 1);
	}

	[Fact]
	public void EbolaFiresAgainAfterFirstBoltEnds() {
		PlayerController p = H.Spawn(2, 2);
		WeaponController w = Hold(p, WeaponType.eBola);
		H.Press(KeyCode.Mouse0);
		H.Step(260);
		// After 260 frames the first bolt is gone. The next shot must start a new bolt whose head
		// flies clear of the muzzle.
		Assert.Equal(0, Active(WeaponType.eBola));
		H.Press(KeyCode.Mouse0);
		H.Step(10);
		eBola bolt = WeaponManager.Instance.projectilePools[(int)WeaponType.eBola].GetComponentsInChildren<eBola>().Single();
		Assert.True(bolt.nodes[0].transform.position.x > w.bulletSpawnPoint.position.x + 1);
	}

	[Fact]
	public void ShotgunFiresNineSpreadPellets() {
		PlayerController p = H.Spawn();
		WeaponController w = Hold(p, WeaponType.Shotgun);
		w.Shoot();
		Bullet[] pellets = WeaponManager.Instance.projectilePools[1].GetComponentsInChildren<Bullet>();
		Assert.Equal(9, pellets.Length);
		float[] sideways = pellets.Select(b => Vector3.Dot(b.direction, w.bulletSpawnPoint.right)).OrderBy(x => x).ToArray();
		Assert.Equal(9, sideways.Distinct().Count());
		Assert.Equal(-sideways[0], sideways[8], 3);
		// Sorted by sideways component, the 9 pellets are all different, mirror about the middle
		// and the middle one flies straight.
		Assert.Equal(0, sideways[4], 3);
	}

	// A bullet meets the wall along z = 8 (x 5.5 to 7.5) mid-face at a glancing angle and bounces, head on and stops.
	[Fact]
	public void RicochetOnGlancingHitOnly() {
		PlayerController p = H.Spawn(4, 5.5f);
		WeaponController w = Hold(p, WeaponType.Pistol, 6.5f, 7.5f);
		w.fireRate = 1000;
		w.Shoot();
		Bullet b = WeaponManager.Instance.projectilePools[0].GetComponentsInChildren<Bullet>().Single();
		H.Step(7);
		Assert.True(b.GetComponent<ObjectPoolItem>().isActive);
		// After 7 frames the glancing bullet is still live but heading back along −z.
		Assert.True(b.direction.z < 0);
		p.transform.position = new Vector3(6.5f, 0, 4);
		H.Aim(6.5f, 9);
		H.Step();
		w.TriggerReleased();
		w.Shoot();
		H.Step(6);
		// Fired straight at the wall from (6.5, 4), the bullet ends rather than bouncing.
		Assert.Equal(0, Active(WeaponType.Pistol));
	}

	// Through the wall tile at (7, 3).
	[Fact]
	public void VolleyPenetratesWallWithPenalty() {
		PlayerController p = H.Spawn(7, 5);
		WeaponController w = Hold(p, WeaponType.VolleyGun, 7, 1);
		PlayerController target = H.Target(7, 1.5f);
		w.damage = 1;
		w.Shoot();
		H.Step(20);
		// With damage set to 1, the target is expected to end at 0.9 after the shot passes through
		// the wall.
		Assert.Equal(0.9f, target.health, 3);
	}

	// From (4.5, 3): the wall tile at (3, 5) covers (2, 5.5); (6, 3) is against the wall tile at (7, 3), which starts at x = 6.5.
	[Fact]
	public void ExplosionFallsOffPushesAndCoverBlocks() {
		H.Spawn(9, 9);
		PlayerController open = H.Target(4.5f, 5), walled = H.Target(6, 3), covered = H.Target(2, 5.5f), raised = H.Target(4.5f, 1);
		raised.transform.position = new Vector3(4.5f, 3, 1);
		var blast = new GameObject("Blast").transform;
		blast.position = new Vector3(4.5f, 1, 3);
		ExplosionHelper.TestExplosion(blast, 1, 4, 10, (int)WeaponType.GrenadeLauncher);
		// The raised target is hurt before any frame runs, so damage is applied within the
		// TestExplosion call.
		Assert.True(raised.health < 1);
		H.Step(50);
		Assert.Equal(1, covered.health);
		// Health is expected to equal distance over 4: from the blast at (4.5, 1, 3) to (4.5, 0,
		// 5) is √(1 + 4) = √5, giving about 0.559.
		Assert.Equal(Mathf.Sqrt(5) / 4, open.health, 3);
		Assert.True(open.transform.position.z > 5.5f);
		// The blast pushes the walled target against the wall tile, and it stays at x = 6.
		Assert.Equal(6, walled.transform.position.x);
	}

	[Fact]
	public void PlutoniumRodHitsAndFlameSetsOnFire() {
		PlayerController p = H.Spawn();
		PlayerController target = H.Target(8, 2);
		Hold(p, WeaponType.PlutoniumSlingshot).Shoot();
		H.Step(10);
		// The rod leaves the target at 0.4 and still has its rigidbody afterwards.
		Assert.Equal(0.4f, target.health, 3);
		PlutoniumRod rod = WeaponManager.Instance.projectilePools[(int)WeaponType.PlutoniumSlingshot].GetComponentsInChildren<PlutoniumRod>(true)[0];
		Assert.NotNull(rod.rigidbody);
		Hold(p, WeaponType.FlameThrower).Shoot();
		H.Step(15);
		Assert.True(target.isOnFire);
		Hold(p, WeaponType.PlutoniumSlingshot).Shoot();
		H.Step();
		Assert.True(rod.GetComponent<ObjectPoolItem>().isActive);
		// The second slingshot shot reuses the same pooled rod, which is active and now has no
		// rigidbody.
		Assert.Null(rod.rigidbody);
	}

	// Launched along +x, the missile turns toward the mouse at the target and explodes on it; a napalm grenade's blast throws fireballs; launched along +z, the missile turns right.
	[Fact]
	public void HomingMissileSteersAndExplodesNapalmThrowsFireballs() {
		PlayerController p = H.Spawn(4, 4);
		PlayerController target = H.Target(7, 7);
		Hold(p, WeaponType.Rocketlauncher, 10, 4).Shoot();
		// The pool reuses this item for the later rocket, so m still points at the missile checked
		// on the last line.
		Transform m = WeaponManager.Instance.projectilePools[(int)WeaponType.Rocketlauncher].GetComponentsInChildren<HomingMissile>().Single().transform;
		H.Aim(7, 7);
		H.Step(5);
		Assert.True(m.forward.z > 0.5f);
		H.Step(30);
		Assert.True(target.health < 1);
		Assert.Equal(0, Active(WeaponType.Rocketlauncher));
		Hold(p, WeaponType.NapalmLauncher).Shoot();
		H.Step(105);
		// After 105 frames the napalm grenade has burst into 10 fireballs.
		Assert.Equal(10, WeaponManager.Instance.fireballPool.GetComponentsInChildren<Fireball>().Length);
		Hold(p, WeaponType.Rocketlauncher, 4, 10).Shoot();
		H.Aim(10, 7);
		H.Step(5);
		Assert.True(m.forward.x > 0.5f);
	}

	// A hit pushes the target off the disc, so one disc hurts but does not kill; another player's disc is heard hitting a wall.
	[Fact]
	public void DiscDamagesOnContactAndExpires() {
		PlayerController p = H.Spawn(4, 4);
		PlayerController target = H.Target(8, 4);
		Hold(p, WeaponType.DiscThrower, 10, 4).Shoot();
		H.Step(20);
		// The disc is still live 20 frames after the throw and gone by 270.
		Assert.Equal(1, Active(WeaponType.DiscThrower));
		H.Step(250);
		Assert.Equal(0, Active(WeaponType.DiscThrower));
		Assert.True(target.health < 1 && !target.isDead);
		ObjectPool remote = H.Remote<ObjectPool>(WeaponManager.Instance.projectilePoolPrefabs[(int)WeaponType.DiscThrower]);
		// The allocation goes through the remote pool's PoolAllocate call, so the disc counts as
		// another player's.
		H.Call(remote, "PoolAllocate", 0, new Vector3(7, 1.2f, 5));
		DiscGunBlade copy = remote.GetComponentsInChildren<DiscGunBlade>().Single();
		copy.rigidbody.velocity = new Vector3(0, 0, -5);
		H.Step(30);
		Assert.Equal("Disc hit", copy.audio.lastPlayedOneShot.name);
	}
}
