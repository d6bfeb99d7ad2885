/*
 * Plays two copies of the game against each other. The in-process game is driven through H, and
 * Peer starts a second copy as a child process, sends it text commands on standard input and
 * collects what it prints. Peer.Until keeps stepping the local game while it polls, so both sides
 * make progress while one waits on the other. Each test hosts on its own port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Another copy of the start, driven by typed commands, as the other peer.
sealed class Peer : IDisposable {
	readonly Process process;
	/// <summary>
	/// The process's reader thread appends to this buffer while Said reads it, so both sides take
	/// the lock.
	/// </summary>
	readonly StringBuilder output = new StringBuilder();

	public Peer() {
		string dir = Path.Combine(H.dir, "peer");
		Directory.CreateDirectory(dir);
		// The peer plays as "Other", the name the tests look for in its output and in join and
		// leave messages.
		File.WriteAllText(Path.Combine(dir, "settings.xml"), "<SaveData><PlayerName>Other</PlayerName><StatsServerPort>1</StatsServerPort></SaveData>");
		var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + dir + "\"") {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		process = Process.Start(start);
		process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
	}

	public void Type(string line) { process.StandardInput.WriteLine(line); }

	/// <summary>
	/// Searches everything printed since start, so text printed before the last command also
	/// counts.
	/// </summary>
	public bool Said(string text) { lock (output) return output.ToString().Contains(text); }

	// Steps this peer's frames in real time until the condition holds or 15 s pass.
	public static bool Until(Func<bool> condition) {
		var clock = Stopwatch.StartNew();
		while (!condition()) {
			// The condition is checked before each step, so a condition that already holds returns
			// at once without stepping.
			if (clock.Elapsed.TotalSeconds > 15) return false;
			H.Step();
			Thread.Sleep(10);
		}
		return true;
	}

	public void Dispose() {
		Type("quit");
		// The child gets up to 10 s to act on the quit command before it is killed.
		if (!process.WaitForExit(10000)) process.Kill();
	}
}

public class Net {
	[Fact]
	public void ClientJoinsFindsServerAndGetsLevel() {
		H.Build("<PlayerName>Tester</PlayerName>");
		using (var server = new Peer()) {
			server.Type("click Menu HostGame 7960");
			server.Type("wait 5");
			server.Type("scene GameNode");
			// Joining only after the peer prints its node keeps the local client from connecting
			// before the server is up.
			Assert.True(Peer.Until(() => server.Said("node:Other")));
			H.Click("JoinGame", "127.0.0.1:7960");
			Transform level = GameObject.Find("Level").transform;
			// The level is sent by the server, and the local copy counts as complete once Level
			// holds 144 children.
			Assert.True(Peer.Until(() => level.childCount == 144));
			GameNode node = GameNode.LocalInstance;
			Assert.Equal(2, GameObject.FindGameObjectsWithTag("GameNode").Length);
			// Two GameNode objects exist at this point: the local one and the server's, which is
			// recognised by the peer's name.
			Assert.True(Peer.Until(() => GameNode.Server.playerName == "Other"));
			Assert.NotEqual(node, GameNode.Server);
			Assert.Contains(node.Messages, m => m.message == "Tester joined the game");
			Assert.True(Peer.Until(() => server.Said("Tester joined the game")));
			Assert.Equal(4, GameObject.FindGameObjectsWithTag("Respawn").Length);
		}
	}

	[Fact]
	public void ClientLeavesThenServerLeavesAndCleansUp() {
		H.Build();
		H.Click("HostGame", "7961");
		H.Step(2);
		GameNode node = GameNode.LocalInstance;
		using (var client = new Peer()) {
			client.Type("click Menu JoinGame 127.0.0.1:7961");
			Assert.True(Peer.Until(() => GameObject.FindGameObjectsWithTag("GameNode").Length == 2));
			client.Type("click Menu Leave");
			Assert.True(Peer.Until(() => GameObject.FindGameObjectsWithTag("GameNode").Length == 1));
			Assert.True(Peer.Until(() => node.Messages.Exists(m => m.message == "Other left the game")));
			// Joining a second time checks that the host still accepts a client after one has
			// left.
			client.Type("click Menu JoinGame 127.0.0.1:7961");
			Assert.True(Peer.Until(() => GameObject.FindGameObjectsWithTag("GameNode").Length == 2));
			H.Click("Leave");
			H.Step(2);
			// After the host leaves, every node, every pooled object and every CleanUpOnDisconnect
			// object must be gone.
			Assert.Empty(GameObject.FindGameObjectsWithTag("GameNode"));
			Assert.Equal(0, GameObject.Find("Pools").transform.childCount);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(CleanUpOnDisconnect)));
			Assert.True(MenuHandler.Instance.multiplayerMenu.activeSelf);
			client.Type("wait 25");
			client.Type("screen");
			// Without a server, the peer must have fallen back to its multiplayer menu.
			Assert.True(Peer.Until(() => client.Said("[MultiplayerMenu]")));
		}
	}
}
