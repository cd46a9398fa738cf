// Stand-in for Unity's UnityEngine.MonoBehaviour (not the engine): the game's scripts; coroutines run on the Engine frame loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool enableSent;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return CoroutineRunner.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
			return CoroutineRunner.Start(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			CoroutineRunner.Stop(this, routine, null, null);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			CoroutineRunner.Stop(this, null, routine, null);
		}

		public void StopCoroutine(string methodName)
		{
			CoroutineRunner.Stop(this, null, null, methodName);
		}

		public void StopAllCoroutines()
		{
			CoroutineRunner.StopAll(this);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
