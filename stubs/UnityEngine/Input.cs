// Stand-in for the Unity engine: Input and KeyCode. The host sets keys, axes and the mouse between steps.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }

		public static void SetKey(KeyCode k, bool pressed)
		{
			if (pressed) { if (held.Add(k)) down.Add(k); }
			else if (held.Remove(k)) up.Add(k);
		}
		public static void SetAxis(string name, float v) { axes[name] = v; }

		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
		public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return GetKeyUp(KeyCode.Mouse0 + b); }
		/// <summary>
		/// An axis never set reads 0 here; Unity throws for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }

		internal static void EndFrame() { down.Clear(); up.Clear(); }
	}

	public enum KeyCode
	{
		Tab = 9, Escape = 27, Alpha0 = 48, R = 114, Mouse0 = 323, Mouse1, Mouse2
	}
}
