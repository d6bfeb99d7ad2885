/*
 * Draws the text of the caption and killer-name meshes as two centered labels, one above the
 * other.
 */
using UnityEngine;

public class SpawnPopup : MonoBehaviour {

	public TextMesh caption;
	public TextMesh killerName;
	
	void OnGUI() {
		GUI.Label(new Rect(Screen.width / 2 - 150, Screen.height / 2 - 40, 300, 20), caption.text);
		GUI.Label(new Rect(Screen.width / 2 - 150, Screen.height / 2 - 20, 300, 20), killerName.text);
	}
}
