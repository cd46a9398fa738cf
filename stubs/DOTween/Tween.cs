// Stand-in for DOTween's DG.Tweening.Tween (not the library): timing, delay, loops, ease and callbacks shared by tweens and sequences.
using System;

namespace DG.Tweening
{
	public abstract class Tween
	{
		const double Epsilon = 1e-5;

		internal object id;
		internal object target;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease easeType = Ease.OutQuad;
		internal float easeOvershoot = 1.70158f;
		internal bool isRelative;
		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onComplete;
		internal bool active = true;
		internal bool isPlaying = true;
		internal Sequence sequenceParent;
		internal float duration;
		internal bool started;
		internal bool completed;
		int lastLoop;
		double elapsed;

		// Captures start values when the tween first plays (after its delay).
		internal abstract void Startup();

		// Shows the tween at a position inside one loop, 0..duration.
		internal abstract void Render(float position);

		// Delay plus every loop (one loop when infinite).
		internal double FullDuration
		{
			get { return delay + (double)duration * (loops < 0 ? 1 : loops); }
		}

		// A tween whose engine target was destroyed (compares == null) is dead.
		internal bool TargetDestroyed
		{
			get
			{
				UnityEngine.Object o = target as UnityEngine.Object;
				return target != null && o == null;
			}
		}

		// Advances the clock of a top-level tween; true when complete.
		internal bool Advance(float dt)
		{
			elapsed += dt;
			return Goto(elapsed);
		}

		// Shows the tween at time t since it began, delay included; true when complete.
		internal bool Goto(double t)
		{
			if (t < delay)
				return false;
			if (!started)
			{
				started = true;
				Startup();
				Fire(onStart);
				if (!active)
					return true;
			}
			double p = t - delay;
			bool done = loops >= 0 && p >= (double)duration * loops - Epsilon;
			int loop;
			double inLoop;
			if (duration <= 0f)
			{
				loop = 0;
				inLoop = 0;
			}
			else if (done)
			{
				loop = loops - 1;
				inLoop = duration;
			}
			else
			{
				loop = (int)(p / duration);
				inLoop = p - (double)loop * duration;
			}
			// Finish every loop passed over since the last render.
			while (lastLoop < loop)
			{
				Render(IsBackward(lastLoop) ? 0f : duration);
				lastLoop++;
				if (loopType == LoopType.Restart)
					Rewind();
			}
			Render((float)(IsBackward(loop) ? duration - inLoop : inLoop));
			Fire(onUpdate);
			if (done && !completed)
			{
				completed = true;
				Fire(onComplete);
			}
			return done;
		}

		bool IsBackward(int loop)
		{
			return loopType == LoopType.Yoyo && loop % 2 == 1;
		}

		// Back to the start of a loop, keeping the captured start values.
		internal virtual void Rewind()
		{
			if (started)
				Render(0f);
		}

		// Back to before the tween began, for a restarting parent sequence.
		internal void Reset()
		{
			Rewind();
			lastLoop = 0;
			completed = false;
		}

		internal void DoComplete()
		{
			if (loops >= 0)
				Goto(FullDuration);
		}

		internal virtual void DoKill()
		{
			active = false;
			isPlaying = false;
			DOTween.Remove(this);
		}

		internal static void Fire(TweenCallback callback)
		{
			if (callback == null)
				return;
			try
			{
				callback();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}
}
