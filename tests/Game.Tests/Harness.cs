using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Builds the start's scene in a fresh data folder and drives it as the start's commands do.
static class H {
	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
	static int port = 7900, remoteId = 100000;
	public static string dir;

	public static void Build(string settings = null) {
		FrameLoop.Reset();
		if (dir != null) try { Directory.Delete(dir, true); } catch (Exception) {}
		dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Directory.SetCurrentDirectory(dir);
		Application.persistentDataPath = dir;
		if (settings != null) File.WriteAllText("settings.xml", "<SaveData>" + settings + "</SaveData>");
		SetStatic(typeof(MiniAccount), "init", false);
		SetStatic(typeof(WeaponDataTracking), "sessionStarted", false);
		Scene.Build();
		SettingsHolder.Instance.saveData.StatsServerPort = 1;
		Step();
	}

	public static void Host() {
		Build();
		Click("HostGame", (port++).ToString());
		Step(2);
	}

	public static void Match() {
		Host();
		Click("StartMatch");
		Step(2);
	}

	public static PlayerController Spawn(float x = 5, float z = 2) {
		Match();
		Click("Reclone");
		Step(2);
		PlayerController p = GameNode.LocalInstance.currentPlayer;
		p.transform.position = new Vector3(x, 0, z);
		return p;
	}

	public static void Step(int n = 1) {
		for (int i = 0; i < n; i++) FrameLoop.Step();
	}

	public static void Click(string button, string arg = null) {
		if (arg == null) GameObject.Find("Menu").SendMessage(button);
		else GameObject.Find("Menu").SendMessage(button, arg);
	}

	public static void Aim(float x, float z) {
		Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, 0, z));
	}

	// Holds a key or button for n frames, then lets it go for one.
	public static void Press(KeyCode key, int n = 1) {
		Input.SetKey(key, true);
		Step(n);
		Input.SetKey(key, false);
		Step();
	}

	public static bool Shown(string text) {
		return GUI.drawn.Exists(s => s.Contains(text));
	}

	// A player owned here that is not the local node's: a target standing at (x, z).
	public static PlayerController Target(float x, float z) {
		var t = (Transform)Network.Instantiate(CharacterManager.Instance.characters[0], new Vector3(x, 0, z), Quaternion.identity, 0);
		PlayerController p = t.GetComponent<PlayerController>();
		p.SetOwner(GameNode.LocalInstance);
		return p;
	}

	// A copy of a prefab as another peer's object arrives: its views get that peer's ids before it wakes.
	public static T Remote<T>(Component prefab) where T : Component {
		GameObject p = prefab.gameObject;
		p.SetActive(false);
		var copy = (GameObject)Object.Instantiate(p);
		p.SetActive(true);
		foreach (NetworkView v in copy.GetComponentsInChildren<NetworkView>(true)) v.viewID = New<NetworkViewID>(++remoteId);
		copy.SetActive(true);
		return copy.GetComponent<T>();
	}

	public static T New<T>(params object[] args) {
		return (T)Activator.CreateInstance(typeof(T), All, null, args, null);
	}

	public static object Call(object target, string method, params object[] args) {
		return target.GetType().GetMethod(method, All).Invoke(target, args);
	}

	public static void SetStatic(Type type, string field, object value) {
		type.GetField(field, All).SetValue(null, value);
	}

	// What one object's OnSerializeNetworkView writes, read by another's.
	public static void Sync(Component from, Component to, double timestamp) {
		var w = New<BitStream>();
		Call(from, "OnSerializeNetworkView", w, new NetworkMessageInfo());
		Call(to, "OnSerializeNetworkView", New<BitStream>(H.Call(w, "ToArray")), new NetworkMessageInfo { timestamp = timestamp });
	}
}
