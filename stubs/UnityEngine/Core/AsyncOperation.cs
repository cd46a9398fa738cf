// Stand-in for Unity's UnityEngine.AsyncOperation (not the engine): an asynchronous scene load, done at the end of a frame.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
	}
}
