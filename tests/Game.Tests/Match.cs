/*
 * Drives whole matches through the H harness: each test rebuilds the scene in a fresh data folder,
 * hosts, clicks menu commands by name and advances the frame loop with H.Step. It then checks node
 * state, tagged objects, node messages and text drawn by GUI. A second peer is made with H.Remote,
 * so the host sees two nodes. Clicks and field changes take effect only once a later Step runs the
 * frame, so each test's step counts are part of what it checks.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Match {
	/// <summary>
	/// The limits are set on the menu before StartMatch, so a single Step must carry them to both
	/// the local node and the remote copy.
	/// </summary>
	[Fact]
	public void StartMatchSetsEveryNodeAndAnnounces() {
		H.Host();
		GameNode remote = H.Remote<GameNode>(MenuHandler.Instance.gameNodePrefab);
		MenuHandler.Instance.scoreLimit = 7;
		MenuHandler.Instance.timeLimit = 120;
		H.Click("StartMatch");
		H.Step();
		Assert.Equal(2, WeaponManager.Instance.CurrentWeaponSet.ValueArray[0]);
		foreach (GameNode node in new[] { GameNode.LocalInstance, remote }) {
			Assert.Equal(7, node.matchScoreLimit);
			Assert.Equal(12, node.levelData.width);
			Assert.Equal("Default", node.weaponSetName);
		}
		Assert.Equal(GameNode.GAMESTATE_GAME, GameNode.LocalInstance.gameState);
		// The built level is expected to have four respawn points, and both nodes report its width
		// as 12.
		Assert.Equal(4, GameObject.FindGameObjectsWithTag("Respawn").Length);
		Assert.True(H.Shown("The experiment begins!"));
		Assert.True(H.Shown("Score limit is 7"));
		// A timeLimit of 120 is announced as 2 minutes, which means the limit is counted in
		// seconds.
		Assert.True(H.Shown("Experiment time limit is 2 minutes."));
	}

	// Then a death in a level left without surveillance cameras.
	[Fact]
	public void RecloneSpawnsAndRespawnsAfterDeath() {
		H.Match();
		GameNode node = GameNode.LocalInstance;
		// Shortens the wait before the spawn menu shows, so the 10 steps below (0.2 s at the fixed
		// 0.02 s step) are enough to see it after the death.
		node.timeToShowSpawnMenu = 0.1f;
		H.Click("Reclone");
		H.Step();
		PlayerController p = node.currentPlayer;
		// Vector3 == allows a small tolerance, so the player only has to stand on one of the
		// respawn points, not match it exactly.
		Assert.Contains(GameObject.FindGameObjectsWithTag("Respawn"), r => r.transform.position == p.transform.position);
		Assert.Equal(WeaponType.Pistol, p.GetWeapon(1).weaponType);
		Assert.True(H.Shown("Health 100%"));
		// Health is a fraction: "Health 100%" and a health of 1 after respawn both mean full, so a
		// hit of 1 kills. The hit's source is the node's own view id, so the death is shown as
		// SUICIDE.
		p.TakeHit(Vector3.zero, Vector3.forward, 1, 0, node.networkView.viewID, (int)WeaponType.Shotgun);
		H.Step(10);
		Assert.True(p.isDead);
		Assert.True(MenuHandler.Instance.SpawnMenu.activeSelf);
		Assert.True(H.Shown("SUICIDE"));
		Assert.True(GameObject.Find("Surveillance Camera").camera.enabled);
		H.Click("Reclone");
		H.Step();
		Assert.False(p.isDead);
		Assert.Equal(1, p.health);
		Assert.False(MenuHandler.Instance.SpawnMenu.activeSelf);
		// With the camera gone, the second death runs with no surveillance camera. The next 300
		// frames (6 s) of console output are captured and must contain no ERROR line.
		Object.Destroy(GameObject.Find("Surveillance Camera"));
		p.TakeHit(Vector3.zero, Vector3.forward, 1, 0, node.networkView.viewID, (int)WeaponType.Shotgun);
		var log = new System.IO.StringWriter();
		System.IO.TextWriter stdout = System.Console.Out;
		System.Console.SetOut(log);
		try {
			H.Step(300);
		} finally {
			// Restoring Console.Out in finally keeps later tests writing to the real console even
			// if a frame throws.
			System.Console.SetOut(stdout);
		}
		Assert.DoesNotContain("ERROR", log.ToString());
	}

	// In team deathmatch, with the killer on the blue team.
	[Fact]
	public void DeathIsReportedOnceAndScored() {
		// The mode must be set before StartMatch for the match to start as team deathmatch.
		H.Host();
		MenuHandler.Instance.gameMode = MultiplayerGameMode.TeamDeathmatch;
		GameNode node = GameNode.LocalInstance, killer = H.Remote<GameNode>(MenuHandler.Instance.gameNodePrefab);
		H.Click("StartMatch");
		H.Click("Reclone");
		H.Step();
		PlayerController p = node.currentPlayer;
		killer.playerName = "Bob";
		// The name and team are set on the remote node, and a Step lets them take effect before
		// the hits.
		killer.currentTeam = Team.Blue;
		H.Step();
		// Three hits of 0.6 each: the second already takes health past 0 and the third lands on a
		// dead player. The checks expect one death, a score of -1 and a single kill message.
		for (int i = 0; i < 3; i++) p.TakeHit(Vector3.zero, Vector3.forward, 0.6f, 0, killer.networkView.viewID, (int)WeaponType.SAW);
		H.Step();
		Assert.Equal(1, node.deaths);
		Assert.Equal(-1, node.score);
		Assert.Single(node.Messages, m => m.message == "Bob killed Player with SAW");
		// Holding Tab keeps the scoreboard drawn while the kills are added.
		Input.SetKey(KeyCode.Tab, true);
		for (int i = 0; i < 3; i++) {
			node.AddKill(Vector3.zero, node.networkView.viewID);
			H.Step();
		}
		H.Step();
		// Three kills minus one death give 2, which matches the row's kills, deaths and score
		// columns (3, 1, 2). The team line counts Bob's one kill for Blue.
		Assert.Equal(2, node.score);
		Assert.Equal(3, KillStreak.count);
		Assert.True(H.Shown("You have taken the lead!"));
		Assert.True(H.Shown("Player                   3      1     2"));
		Assert.True(H.Shown("Red 3  Blue 1"));
		Input.SetKey(KeyCode.Tab, false);
		H.Step();
		// Once Tab is let go, the scoreboard row is gone after one frame.
		Assert.False(H.Shown("Player                   3"));
		// Bob's peer counts his kills and tells the server.
		killer.kills = 4;
		H.Step();
		// NotifyLeadChanges is called on the server directly; Bob's 4 kills pass the local node's
		// 3, which brings the lost-lead message.
		H.Call(GameNode.Server, "NotifyLeadChanges");
		H.Step();
		Assert.True(H.Shown("You have lost the lead!"));
	}

	[Fact]
	public void TimeLimitEndsMatchThenScoreLimitEndsSecond() {
		H.Host();
		GameNode remote = H.Remote<GameNode>(MenuHandler.Instance.gameNodePrefab);
		// A limit of 1 s is checked after 55 steps, which is 1.1 s at 0.02 s per step, leaving a
		// little margin.
		MenuHandler.Instance.timeLimit = 1;
		H.Click("StartMatch");
		H.Step(55);
		GameNode node = GameNode.LocalInstance;
		Assert.Equal(GameNode.GAMESTATE_POSTGAME, node.gameState);
		Assert.Contains(node.Messages, m => m.message == "Time up. Experiment is over.");
		Assert.True(MenuHandler.Instance.postGameScreen.activeSelf);
		H.Click("BackToLobby");
		H.Step();
		Assert.Equal(GameNode.GAMESTATE_LOBBY, node.gameState);
		Assert.True(MenuHandler.Instance.multiplayerLobby.activeSelf);
		MenuHandler.Instance.timeLimit = 300;
		// The second match ends on its first kill through the score limit, and the remote node
		// must reach post-game as well.
		MenuHandler.Instance.scoreLimit = 1;
		H.Click("StartMatch");
		H.Click("Reclone");
		H.Step(2);
		Assert.Equal(GameNode.GAMESTATE_GAME, node.gameState);
		Assert.False(node.currentPlayer.isDead);
		node.AddKill(Vector3.zero, node.networkView.viewID);
		H.Step(2);
		Assert.Contains(node.Messages, m => m.message == "Player hit the score limit!");
		Assert.Equal(GameNode.GAMESTATE_POSTGAME, node.gameState);
		Assert.Equal(GameNode.GAMESTATE_POSTGAME, remote.gameState);
	}

	[Fact]
	public void SettingsNameSkinAndMusic() {
		// settings.xml is written before the scene builds, so the name, skin index and music
		// volume are loaded from it.
		H.Build("<PlayerName>Alice</PlayerName><MaterialIndex>1</MaterialIndex><MusicVolume>0.25</MusicVolume>");
		JukeBox box = JukeBox.Instance;
		// Three clips of 0.1 s end every few frames, so 300 steps (6 s) give room for up to about
		// 60 songs.
		box.songs = new[] { AudioClip.Create("A", 0.1f), AudioClip.Create("B", 0.1f), AudioClip.Create("C", 0.1f) };
		box.audio.Stop();
		var played = new System.Collections.Generic.List<string>();
		for (int i = 0; i < 300; i++) {
			// This is read before the step: if nothing was playing, the clip chosen during the
			// step is recorded as the next song.
			bool ended = !box.audio.isPlaying;
			H.Step();
			if (ended) played.Add(box.audio.clip.name);
		}
		// The test expects more than 40 songs, all three clips used, and no clip played twice in a
		// row.
		Assert.True(played.Count > 40);
		Assert.Equal(3, played.Distinct().Count());
		for (int i = 1; i < played.Count; i++) Assert.NotEqual(played[i - 1], played[i]);
		Assert.Equal(0.25f, box.audio.volume);
		// A copy of the jukebox is made, and after one frame only one JukeBox may remain.
		Object.Instantiate(box.gameObject);
		H.Step();
		Assert.Single(Object.FindObjectsOfType(typeof(JukeBox)));
		// Port 7899 lies below the harness counter, which starts at 7900, so it cannot clash with
		// the ports H.Host hands out.
		H.Click("HostGame", "7899");
		H.Step(2);
		Assert.Equal("Alice", GameNode.LocalInstance.playerName);
		Assert.Equal(1, GameNode.LocalInstance.playerSkinIndex);
	}
}
