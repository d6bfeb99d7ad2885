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
		
		GameNode[] nodes = FindObjectsOfType(typeof(GameNode)).Cast<GameNode>().OrderByDescending(n => n.score).ToArray();
		
		rows.Clear();
		rows.Add(string.Format("{0,-20}{1,6}{2,7}{3,6}", "Name", "Kills", "Deaths", "Score"));
		foreach(GameNode node in nodes) {
			rows.Add(string.Format("{0,-20}{1,6}{2,7}{3,6}", node.playerName, node.kills, node.deaths, node.score));
		}
		
		if(GameNode.Server && GameNode.Server.currentGameMode == MultiplayerGameMode.TeamDeathmatch) {
			rows.Add("Red " + nodes.Sum(n => n.teamScores[(int)Team.Red]) + "  Blue " + nodes.Sum(n => n.teamScores[(int)Team.Blue]));
		}
	}
	
	void OnGUI() {
		if(isEnabled) {
			for(int i = 0; i < rows.Count; i++) {
				GUI.Label(new Rect(Screen.width / 2 - 200, 100 + i * 20, 400, 20), rows[i]);
			}
		}
	}
}
