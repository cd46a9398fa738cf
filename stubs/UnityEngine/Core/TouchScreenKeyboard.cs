// Stand-in for Unity's UnityEngine.TouchScreenKeyboard (not the engine): no on-screen keyboard is ever shown.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public static bool visible { get { return false; } }
	}
}
