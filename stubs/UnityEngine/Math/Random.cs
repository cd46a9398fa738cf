// Stand-in for Unity's UnityEngine.Random (not the engine): a seedable random source.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed)
		{
			rng = new System.Random(seed);
		}

		// 0..1 inclusive.
		public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

		// Float range: max inclusive.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// Int range: max exclusive (min when max <= min).
		public static int Range(int min, int max)
		{
			return max <= min ? min : rng.Next(min, max);
		}
	}
}
