// Stand-in for Unity's UnityEngine.SleepTimeout (not the engine): values for Screen.sleepTimeout.
namespace UnityEngine
{
	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
	}
}
