// Stand-in for Unity's UnityEngine.Time (not the engine): the simulated clock the Engine frame loop advances.
namespace UnityEngine
{
	public static class Time
	{
		internal static float now;
		internal static float delta;
		internal static float unscaledDelta;
		internal static float unscaledNow;
		internal static int frames;

		public static float timeScale = 1f;

		public static float time { get { return now; } }
		public static float deltaTime { get { return delta; } }
		public static float unscaledDeltaTime { get { return unscaledDelta; } }
		public static float unscaledTime { get { return unscaledNow; } }
		public static int frameCount { get { return frames; } }

		internal static void Advance(float frameTime)
		{
			frames++;
			unscaledDelta = frameTime;
			unscaledNow += frameTime;
			// Unity caps deltaTime at Time.maximumDeltaTime; this stub passes any frameTime
			// through, scaled only by timeScale.
			delta = frameTime * timeScale;
			now += delta;
		}

		internal static void Reset()
		{
			now = delta = unscaledDelta = unscaledNow = 0f;
			frames = 0;
			timeScale = 1f;
		}
	}
}
