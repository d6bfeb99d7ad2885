// Stand-in for the Unity engine: Debug (log lines on standard output).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogError(object message) { Console.Out.WriteLine("ERROR: " + message); }
	}
}
