// Stand-in for the Unity engine's Random: a seedable generator, so runs repeat exactly.
namespace UnityEngine
{
	public sealed class Random
	{
		static System.Random generator = new System.Random(0);
		static int currentSeed;

		public static int seed
		{
			get { return currentSeed; }
			set { currentSeed = value; generator = new System.Random(value); }
		}

		public static void InitState(int seed) { Random.seed = seed; }

		// Upper bound included for floats, excluded for ints, as in Unity.
		public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
		public static int Range(int min, int max) { if (max <= min) return min; return generator.Next(min, max); }

		public static float value { get { return (float)generator.NextDouble(); } }
		public static Vector2 insideUnitCircle { get { float a = value * Mathf.PI * 2f; float r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
		public static Vector3 insideUnitSphere { get { Vector3 v; do { v = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f); } while (v.sqrMagnitude > 1f); return v; } }
		public static Quaternion rotation { get { return Quaternion.Euler(value * 360f, value * 360f, value * 360f); } }

		internal static void Reset() { seed = 0; }
	}
}
