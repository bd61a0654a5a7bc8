// Stand-in for the Unity engine's Time: advanced by a fixed step each frame by the frame loop, so runs repeat exactly.
namespace UnityEngine
{
	public class Time
	{
		internal static float step = 1f / 30f;
		static float scale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static float fixedTime { get { return time; } }
		public static int frameCount { get; internal set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		/// <summary>
		/// Setting fixedDeltaTime is ignored here, unlike Unity, where it changes the physics step;
		/// reads always give the frame step.
		/// </summary>
		public static float fixedDeltaTime { get { return step; } set { } }
		public static float maximumDeltaTime { get; set; }
		public static float timeScale { get { return scale; } set { scale = value; } }
		internal static float levelLoadTime;

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * scale;
			time += deltaTime;
			unscaledTime += step;
			realtimeSinceStartup += step;
		}

		internal static void Reset()
		{
			time = 0f; deltaTime = 0f; unscaledTime = 0f; unscaledDeltaTime = 0f; realtimeSinceStartup = 0f;
			frameCount = 0; scale = 1f; levelLoadTime = 0f; maximumDeltaTime = 0.3333333f;
		}
	}
}
