// Stand-in for the Unity engine: GUI. Records what is drawn in the step; the host prints it.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public static readonly List<string> drawn = new List<string>();

		internal static void BeginFrame() { drawn.Clear(); }

		public static void Label(Rect position, string text) { drawn.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}) {2}", position.x, position.y, text)); }
	}
}
