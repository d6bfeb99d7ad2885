// Stand-in for the Unity engine: the frame loop that the host drives, one fixed step at a time.
using System.Collections.Generic;

namespace UnityEngine {
	public static class FrameLoop {
		public static bool makingPrefabs;
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();

		internal static void ScheduleDestroy(Object obj, float due) { destroys.Add(new KeyValuePair<Object, float>(obj, due)); }

		public static void Step() {
			Network.Poll();
			// Each step runs FixedUpdate exactly once and moves Time.time by the fixed step,
			// whereas Unity may run FixedUpdate zero or several times per frame.
			Run("FixedUpdate");
			Physics.Simulate(Time.fixedDeltaTime);
			Run("Update");
			Run("LateUpdate");
			GUI.BeginFrame();
			Run("OnGUI");
			Network.SendState();
			foreach (var pair in destroys.ToArray()) {
				if (pair.Value > Time.time + 0.0001f) continue;
				destroys.Remove(pair);
				Object.DestroyImmediate(pair.Key);
			}
			Input.EndFrame();
			Time.time += Time.fixedDeltaTime;
		}

		static IEnumerable<MonoBehaviour> LiveScripts() {
			foreach (GameObject go in GameObject.all.ToArray()) {
				if (go.isPrefab || go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray()) {
					var script = c as MonoBehaviour;
					if (script != null && !script.destroyed && go.activeInHierarchy) yield return script;
				}
			}
		}

		static void Run(string message) {
			foreach (MonoBehaviour script in LiveScripts()) {
				if (!script.enabled || !script.awoken) continue;
				if (!script.started) {
					script.started = true;
					Messages.Call(script, "Start");
				}
				if (script.enabled && !script.destroyed) Messages.Call(script, message);
			}
		}

		internal static void Broadcast(string message, params object[] args) {
			foreach (MonoBehaviour script in LiveScripts()) Messages.Call(script, message, args);
		}

		public static void Quit() { Broadcast("OnApplicationQuit"); }

		// Clears the scene and the prefabs, so that a test can build its own.
		public static void Reset() {
			Network.Disconnect();
			foreach (GameObject go in GameObject.all.ToArray()) Object.DestroyImmediate(go);
			destroys.Clear();
		}
	}
}
