// Stand-in for the Unity engine: game time, advanced by the frame loop.
using System.Diagnostics;

namespace UnityEngine {
	public static class Time {
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float time { get; internal set; }
		public static float deltaTime { get { return fixedDeltaTime; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
	}
}
