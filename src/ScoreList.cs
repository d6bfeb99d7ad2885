/*
 * Builds the score table text on the frame after a flag or on every frame while shown. It lists
 * every game node by score, highest first, with kills and deaths, and in team deathmatch adds the
 * red and blue team totals. OnGUI draws the rows centered.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ScoreList : MonoBehaviour {

	public static bool updateNeeded = true;
	
	public bool isEnabled;
	
	private List<string> rows = new List<string>();
	
	void Update() {
		// Remote scores arrive with the nodes' state, so rebuild every frame while shown
		if(!updateNeeded && !isEnabled) {
			return;
		}
		updateNeeded = false;
		
		// OrderBy is stable, so equal scores keep the order that FindObjectsOfType returned.
		var nodes = from GameNode node in FindObjectsOfType(typeof(GameNode))
			orderby node.score descending
			select node;
		
		rows.Clear();
		rows.Add(Row("Name", "Kills", "Deaths", "Score"));
		int red = 0;
		int blue = 0;
		foreach(GameNode node in nodes) {
			rows.Add(Row(node.playerName, node.kills.ToString(), node.deaths.ToString(), node.score.ToString()));
			// The team totals add up each node's own red and blue entries.
			red += node.teamScores[(int)Team.Red];
			blue += node.teamScores[(int)Team.Blue];
		}
		
		if(GameNode.Server && GameNode.Server.currentGameMode == MultiplayerGameMode.TeamDeathmatch) {
			rows.Add("Red " + red + "  Blue " + blue);
		}
	}
	
	string Row(string name, string kills, string deaths, string score) {
		// Columns are 20, 6, 7 and 6 characters wide, 39 in all when the values fit; a null name
		// becomes empty.
		return (name + "").PadRight(20) + kills.PadLeft(6) + deaths.PadLeft(7) + score.PadLeft(6);
	}
	
	void OnGUI() {
		if(isEnabled) {
			for(int i = 0; i < rows.Count; i++) {
				GUI.Label(new Rect(Screen.width / 2 - 200, 100 + i * 20, 400, 20), rows[i]);
			}
		}
	}
}
