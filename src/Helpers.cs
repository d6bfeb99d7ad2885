/*
 * Shared delegates and enums: pool lifecycle and network-serialize callbacks, plus player, team,
 * game mode and firing mode choices; WeaponType values also serve as indices into per-weapon
 * arrays and pools.
 */
using UnityEngine;

public delegate void OnAddedToPoolDelegate();
public delegate void OnAllocatedFromPoolDelegate();

public delegate void OnObjectPoolItemNetworkSerialize(ref BitStream stream, ref NetworkMessageInfo info);

public enum PlayerIndex {One,Two};

public enum MultiplayerGameMode {Deathmatch, TeamDeathmatch, CaptureTheFlag}
public enum WeaponType { Pistol, Shotgun, BullPuppy, SAW, Rocketlauncher, GrenadeLauncher, FlameThrower, PlutoniumSlingshot, NapalmLauncher, DiscThrower, VolleyGun, eBola}

public enum FiringMode {Single, Burst, Auto};
public enum Team {Red, Blue};
