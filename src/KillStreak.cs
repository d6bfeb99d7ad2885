/*
 * Keeps one static count that rises per kill until ResetStreak sets it to zero.
 */
using UnityEngine;

public static class KillStreak {

	public static int count;
	
	public static void RegisterKill(Vector3 corpsePosition) {
		count++;
	}
	
	public static void ResetStreak() {
		count = 0;
	}
}
