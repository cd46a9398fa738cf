// Stand-in for Unity's UnityEngine.Screen (not the engine): a fixed portrait phone screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
		public static float dpi = 440f;
		public static int sleepTimeout = -2;
	}
}
