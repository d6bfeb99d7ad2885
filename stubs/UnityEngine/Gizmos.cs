// Stand-in for the Unity engine: Gizmos (editor drawing; does nothing).
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
