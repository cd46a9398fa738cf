// Stand-in for Unity's UnityEngine.Coroutine (not the engine): a running coroutine and what it waits for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object waitFor;
		internal int readyFrame;
		internal float readyTime;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
	}
}
