/*
 * Collects per-weapon pickups, kills, suicides and time held during a session, then sends them to
 * the server at session end if the account is active. Game events call the static On* methods.
 * getData creates a zeroed record the first time a weapon is mentioned, and timers count tenths of
 * a second, with a timerStart of 0 meaning the timer is not running.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Sends weapon usage Tracking data to the server.
public class WeaponDataTracking
{
	private const bool logEnabled = false;

	private static List<WeaponData> weapons = new List<WeaponData>();
	private static bool sessionStarted = false;

	private class WeaponData
	{
		public WeaponType weapon;
		public short kills;
		public short suicides;
		public short pickups;
		public int time;
		public int timerStart;
	}

	private static int elapsedTime {
		// Tenths of a second since startup, so 12.34 s gives 123.
		get{ return (int)(Time.realtimeSinceStartup * 10f); }
	}

	private static WeaponData getData(WeaponType weapon)
	{
		for (int i = 0; i < weapons.Count; i++) {
			if(weapons[i].weapon == weapon)
				return weapons[i];
		}
		WeaponData d = new WeaponData ();
		weapons.Add (d);
		d.weapon = weapon;
		return d;
	}

	public static void OnSessionStart()
	{
		// Repeated starts are ignored, so the records are cleared only once per session.
		if (sessionStarted)
			return;
		sessionStarted = true;

		log ("OnSessionStart");
		clear ();
	}

	public static void OnSessionEnd()
	{
		if (!sessionStarted)
			return;
		sessionStarted = false;

		log ("OnSessionEnd");
		// Timers that are still running are closed out, so the time held up to now is counted
		// before sending.
		for (int i = 0; i < weapons.Count; i++) {
			if(weapons[i].timerStart > 0)
			{
				weapons[i].time += elapsedTime - weapons[i].timerStart;
				weapons[i].timerStart = 0;
			}
		}
		send ();
	}

	public static void OnRespawn()
	{
		log ("OnRespawn");
		WeaponData pistol = getData (WeaponType.Pistol);
		// Each respawn starts the pistol's timer and overwrites any start time already stored.
		pistol.timerStart = elapsedTime;
	}

	public static void OnDeath()
	{
		log ("OnDeath");
		for (int i = 0; i < weapons.Count; i++) {
			if(weapons[i].timerStart > 0)
			{
				weapons[i].time += elapsedTime - weapons[i].timerStart;
				weapons[i].timerStart = 0;
			}
		}
	}

	public static void OnSetWeapon(WeaponType oldWeapon, WeaponType otherWeapon, WeaponType newWeapon)
	{
		log ("OnSetWeapon("+oldWeapon+","+otherWeapon+","+newWeapon+")");
		
		if (oldWeapon == newWeapon)
			return;

		// When oldWeapon equals otherWeapon, its timer is left running.
		if (oldWeapon != otherWeapon)
		{
			//store the time used for the previous weapon
			WeaponData oldData = getData(oldWeapon);
			if (oldData.timerStart > 0)
				oldData.time += elapsedTime - oldData.timerStart;
			oldData.timerStart = 0;
		}

		//setup the new weapon
		WeaponData data = getData(newWeapon);
		data.pickups += 1;
		// A timer that is already running is kept, so its held time isn't restarted.
		if (data.timerStart == 0)
			data.timerStart = elapsedTime;
	}

	public static void OnKill(WeaponType weapon)
	{
		log ("OnKill("+weapon+")");
		getData (weapon).kills += 1;
	}

	public static void OnSuicide(WeaponType weapon)
	{
		log ("OnSuicide("+weapon+")");
		getData (weapon).suicides += 1;
	}

	private static void send()
	{
		if (!MiniAccount.Active)
			return;

		ServerConnection cnn = new ServerConnection (0f);
		cnn.Input.Write ((byte)16);
		cnn.Input.Write ((byte)6);

		//Version
		cnn.Input.Write ((byte)1);
		cnn.Input.Write ((byte)1);

		//Mode and data length
		cnn.Input.Write ((byte)1);

		MiniAccount.WriteAccount (cnn.Input);

		for (int i = 0; i < weapons.Count; i++) {
			// Each record is preceded by true and the list ends with false, which tells the reader
			// where it stops.
			cnn.Input.Write (true);
			cnn.Input.Write ((byte)weapons[i].weapon);
			cnn.Input.Write (weapons[i].pickups);
			cnn.Input.Write (weapons[i].kills);
			cnn.Input.Write (weapons[i].suicides);
			// time is sent in tenths of a second, while the log shows it in seconds.
			cnn.Input.Write (weapons[i].time);
			log (weapons[i].weapon + ": Time="+(weapons[i].time * 0.1f)+" sec , Pickups="+weapons[i].pickups + " , Kills="+weapons[i].kills + " , Suicides="+weapons[i].suicides);
		}
		cnn.Input.Write (false);
		
		// The reply is handed to MiniAccount, which may deactivate the account and stop future
		// sends.
		cnn.Send (sendResult);
	}

	private static void sendResult(OutputStream r)
	{
		MiniAccount.ReadAccount (r);
	}

	private static void clear()
	{
		weapons.Clear ();
	}

	private static void log(object obj)
	{
		if (logEnabled)
			Debug.Log (obj);
	}

}
