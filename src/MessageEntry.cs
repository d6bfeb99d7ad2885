/*
 * Logs a message, then counts its six-second display time down on each update call, stopping once
 * it reaches zero or just below.
 */
using UnityEngine;

public class MessageEntry {

	public const float displayTime = 6.0f;
	
	public string message;
	public float timer;
	
	public MessageEntry(string message) {
		this.message = message;
		timer = displayTime;
		Debug.Log("Message: " + message);
	}
	
	public void update() {
		if(timer > 0) {
			timer -= Time.deltaTime;
		}
	}
}
