/*
 * Draws the current player's health, each weapon slot's ammo and reload progress, and the kill
 * streak near the bottom of the screen, and draws nothing without a live player.
 */
using UnityEngine;

public class HUDController : MonoBehaviour {

	public PlayerController currentPlayer;
	
	void OnGUI() {
		if(!currentPlayer || currentPlayer.isDead) {
			return;
		}
		
		// Health is scaled and truncated, so 0.756 shows "Health 75%".
		GUI.Label(new Rect(10, Screen.height - 60, 300, 20), "Health " + (int)(currentPlayer.health * 100) + "%");
		
		for(int side = 0; side < 2; side++) {
			WeaponController weapon = currentPlayer.GetWeapon(side);
			if(weapon) {
				GUI.Label(new Rect(10 + side * 310, Screen.height - 40, 300, 20), (side == 0 ? "Left: " : "Right: ") + weapon.weaponType
					+ " " + weapon.ammo + "/" + weapon.clipSize + " " + (int)(weapon.GetReloadStatusNormalized() * 100) + "%");
			}
		}
		
		if(KillStreak.count > 0) {
			GUI.Label(new Rect(10, Screen.height - 80, 300, 20), "Kill streak " + KillStreak.count);
		}
	}
}
