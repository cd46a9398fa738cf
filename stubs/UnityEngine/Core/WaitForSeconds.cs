// Stand-in for Unity's UnityEngine.WaitForSeconds (not the engine): waits scaled simulated seconds.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
