/*
 * Shows and plays one announcer line at a time. The static On calls reach the instance that woke
 * last, which takes the new text, restarts its timer and plays the matching clip once. Update
 * counts the timer down, and OnGUI draws the line while the timer is above zero. With no instance,
 * a line is only logged.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MatchAnnouncer : MonoBehaviour {

	public AudioClip matchStartingClip;
	public AudioClip takenTheLeadClip;
	public AudioClip lostTheLeadClip;
	/// <summary>
	/// Seconds that a line stays on screen.
	/// </summary>
	public float lineTime = 3.0f;
	
	private static MatchAnnouncer instance;
	private string line;
	private float lineTimer;
	
	void Awake() {
		instance = this;
	}
	
	public static void OnMatchStarting() {
		Announce("The experiment begins!", instance ? instance.matchStartingClip : null);
	}
	
	public static void OnTakenTheLead() {
		Announce("You have taken the lead!", instance ? instance.takenTheLeadClip : null);
	}
	
	public static void OnLostTheLead() {
		Announce("You have lost the lead!", instance ? instance.lostTheLeadClip : null);
	}
	
	static void Announce(string text, AudioClip clip) {
		Debug.Log("Announcer: " + text);
		if(instance) {
			instance.line = text;
			instance.lineTimer = instance.lineTime;
			if(clip) {
				instance.audio.PlayOneShot(clip);
			}
		}
	}
	
	void Update() {
		lineTimer -= Time.deltaTime;
	}
	
	void OnGUI() {
		if(lineTimer > 0) {
			GUI.Label(new Rect(Screen.width / 2 - 150, 60, 300, 20), line);
		}
	}
}
