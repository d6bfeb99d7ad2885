/*
 * Checks the weapon dispenser and weapon sets. Set saves a weapon set and selects it before a
 * match starts, and the dispenser then spawns pickups for that set. Live counts a type's pickups
 * that are active in its collectible pool. Pickups are pool items, so an expired or taken pickup
 * is deactivated and later reused.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class Pickups {
	static ObjectPoolItem[] Live(WeaponType type) {
		// GetComponentsInChildren without includeInactive returns only active children, so
		// deactivated pickups are not counted.
		return WeaponManager.Instance.collectibleWeaponPools[(int)type].GetComponentsInChildren<ObjectPoolItem>();
	}

	static void Set(string name, params int[] typeAndCount) {
		var set = new WeaponSet();
		// The arguments come in pairs, type index then count; for example (SAW, 1) puts 1 in the
		// SAW slot, and every slot not named keeps its default.
		for (int i = 0; i < typeAndCount.Length; i += 2) set.ValueArray[typeAndCount[i]] = typeAndCount[i + 1];
		set.Save(name);
		// Selecting the set by name is what makes the next match use it.
		MenuHandler.Instance.weaponSetName = name;
	}

	// A dropped pickup that expired comes back whole when dropped again.
	[Fact]
	public void DispenserDropsUnderCapAndPlayerTakesPickup() {
		H.Host();
		Set("Saws", (int)WeaponType.SAW, 1);
		WeaponDispenser dispenser = WeaponManager.Instance.GetComponent<WeaponDispenser>();
		dispenser.maxSpawnedWeaponsAtTime = 2;
		dispenser.weaponSpawnFrequency = 0.1f;
		H.Click("StartMatch");
		H.Step();
		Assert.Single(Live(WeaponType.SAW));
		H.Click("Reclone");
		// With a 0.1 s spawn frequency, 60 frames are enough to reach the cap of 2, and the check
		// then shows that the cap holds.
		H.Step(60);
		ObjectPoolItem[] live = Live(WeaponType.SAW);
		Assert.Equal(2, live.Length);
		Vector3[] spots = GameObject.FindGameObjectsWithTag("WeaponSpawn").Select(s => s.transform.position).ToArray();
		Assert.All(live, i => Assert.Contains(i.transform.position, spots));
		PlayerController p = GameNode.LocalInstance.currentPlayer;
		p.transform.position = live[0].transform.position;
		H.Step();
		Assert.False(live[0].isActive);
		// The picked-up SAW goes into slot 0 and pushes the pistol to slot 1.
		Assert.Equal((int)WeaponType.SAW, p.weaponIDs[0]);
		Assert.Equal((int)WeaponType.Pistol, p.weaponIDs[1]);
		WeaponManager.Instance.weaponStayTime = 0.1f;
		ObjectPoolItem dropped = WeaponManager.Instance.DropWeapon(WeaponType.Shotgun, new Vector3(5, 0, 5), Quaternion.identity, 10).GetComponent<ObjectPoolItem>();
		H.Step(10);
		Assert.False(dropped.isActive);
		WeaponManager.Instance.DropWeapon(WeaponType.Shotgun, new Vector3(5, 0, 5), Quaternion.identity, 10);
		H.Step(2);
		// The second drop of the same type reuses the expired pool item, reactivating the object
		// held in dropped.
		Assert.True(dropped.isActive);
	}

	[Fact]
	public void DispenserWeighsBySetAndSkipsDisabledTypes() {
		H.Host();
		// The weights are shotgun 1, SAW 3 and flamethrower 4. The flamethrower must still never
		// drop.
		Set("Mixed", (int)WeaponType.Shotgun, 1, (int)WeaponType.SAW, 3, (int)WeaponType.FlameThrower, 4);
		WeaponDispenser dispenser = WeaponManager.Instance.GetComponent<WeaponDispenser>();
		dispenser.weaponSpawnFrequency = 0.01f;
		// A fixed seed makes the 400-frame count repeatable, and the finally block reseeds so
		// later tests do not share the sequence.
		Random.seed = 5;
		H.Click("StartMatch");
		var drops = new int[12];
		try {
			for (int i = 0; i < 400; i++) {
				foreach (ObjectPool pool in WeaponManager.Instance.collectibleWeaponPools)
					foreach (ObjectPoolItem item in pool.GetComponentsInChildren<ObjectPoolItem>()) item.Deactivate();
				H.Step();
				for (int t = 0; t < 12; t++) drops[t] += Live((WeaponType)t).Length;
			}
		} finally {
			Random.seed = System.Environment.TickCount;
		}
		Assert.Equal(0, drops[(int)WeaponType.FlameThrower]);
		Assert.Equal(drops[(int)WeaponType.Shotgun] + drops[(int)WeaponType.SAW], drops.Sum());
		// With weights 1 to 3, the SAW to shotgun ratio should land near 3, and the range 2 to 4.5
		// allows for chance.
		Assert.InRange(drops[(int)WeaponType.SAW] / (float)drops[(int)WeaponType.Shotgun], 2, 4.5f);
		Assert.InRange(drops.Sum(), 150, 250);
	}

	[Fact]
	public void WeaponSetsDefaultFileAndSaveLoadByName() {
		H.Build();
		Assert.True(File.Exists(@"WeaponSets\Default.weaponset"));
		// The build writes a default set holding 2 of every type; loading an unknown name gives a
		// set of all zeros.
		Assert.All(WeaponSet.Load("Default").ValueArray, n => Assert.Equal(2, n));
		var set = new WeaponSet();
		set.ValueArray[(int)WeaponType.eBola] = 9;
		set.Save("Mine");
		Assert.Equal(9, WeaponSet.Load("Mine").ValueArray[(int)WeaponType.eBola]);
		Assert.Equal("Mine", WeaponSet.Load("Mine").name);
		Assert.All(WeaponSet.Load("Missing").ValueArray, n => Assert.Equal(0, n));
	}
}
