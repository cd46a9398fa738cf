// Part of the Unity engine stand-in (not the engine): runs coroutines on the frame loop as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class CoroutineRunner
	{
		internal enum Phase { Fixed, Normal, EndOfFrame }

		static readonly List<Coroutine> running = new List<Coroutine>();
		internal static Phase current = Phase.Normal;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.go.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			Advance(c);
			return c;
		}

		// Runs the coroutine to its next yield and decides what it waits for.
		static void Advance(Coroutine c)
		{
			while (true)
			{
				if (c.done)
					return;
				bool more;
				try
				{
					more = c.routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (c.done)
					return;
				if (!more)
				{
					Finish(c);
					return;
				}
				object y = c.routine.Current;
				c.waitFor = y;
				c.readyFrame = Time.frameCount + 1;
				if (y is WaitForSeconds)
					c.readyTime = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is WaitForEndOfFrame && current != Phase.EndOfFrame)
					c.readyFrame = Time.frameCount;
				else if (y is IEnumerator && !(y is CustomYieldInstruction))
				{
					Coroutine child = Start(c.owner, (IEnumerator)y, null);
					c.waitFor = child;
					y = child;
				}
				if (y is Coroutine && !((Coroutine)y).done)
					((Coroutine)y).waiters.Add(c);
				if (!Ready(c, true))
					return;
			}
		}

		static bool Ready(Coroutine c, bool atYield)
		{
			object y = c.waitFor;
			if (y is Coroutine)
				return ((Coroutine)y).done;
			if (!atYield)
			{
				if (y is WaitForEndOfFrame)
					return current == Phase.EndOfFrame && Time.frameCount >= c.readyFrame;
				// WaitForFixedUpdate resumes once per Step, in the single Fixed phase Engine.Step
				// runs; Unity resumes after each physics step, which may run zero or several times
				// per frame.
				if (y is WaitForFixedUpdate)
					return current == Phase.Fixed && Time.frameCount >= c.readyFrame;
				if (current != Phase.Normal)
					return false;
			}
			if (y is CustomYieldInstruction)
				return !((CustomYieldInstruction)y).keepWaiting;
			if (y is AsyncOperation)
				return ((AsyncOperation)y).isDone;
			if (atYield || Time.frameCount < c.readyFrame)
				return false;
			if (y is WaitForSeconds)
				return Time.time >= c.readyTime;
			return true;
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
			foreach (Coroutine w in c.waiters.ToArray())
				if (!w.done && w.waitFor == c && w.owner && w.owner.go.IsLive)
					Advance(w);
			c.waiters.Clear();
		}

		internal static void Tick(Phase phase)
		{
			current = phase;
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done)
					continue;
				if (!c.owner || !c.owner.go.IsLive)
				{
					Kill(c);
					continue;
				}
				if (c.waitFor is Coroutine && !(c.waitFor as Coroutine).done)
					continue;
				if (Ready(c, false))
					Advance(c);
			}
			current = Phase.Normal;
		}

		static void Kill(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
		}

		internal static void Stop(MonoBehaviour owner, Coroutine co, IEnumerator routine, string methodName)
		{
			foreach (Coroutine c in running.ToArray())
				if (ReferenceEquals(c.owner, owner) && ((co != null && c == co) || (routine != null && c.routine == routine) || (methodName != null && c.methodName == methodName)))
					Kill(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running.ToArray())
				if (ReferenceEquals(c.owner, owner))
					Kill(c);
		}

		internal static void Clear()
		{
			foreach (Coroutine c in running)
				c.done = true;
			running.Clear();
		}
	}
}
