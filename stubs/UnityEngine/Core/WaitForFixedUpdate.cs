// Stand-in for Unity's UnityEngine.WaitForFixedUpdate (not the engine): resumes before Update of the next frame.
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
