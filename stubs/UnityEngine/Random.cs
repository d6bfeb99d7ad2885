// Stand-in for the Unity engine: Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();
		static int seedValue;

		public static int seed
		{
			get { return seedValue; }
			set { seedValue = value; rng = new System.Random(value); }
		}

		// max excluded (max itself when min >= max).
		public static int Range(int min, int max) { return min >= max ? min : rng.Next(min, max); }
		// max included.
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static float value { get { return (float)(rng.Next((1 << 24) + 1) / (double)(1 << 24)); } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
						return v;
				}
			}
		}
	}
}
