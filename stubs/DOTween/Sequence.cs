// Stand-in for DOTween's DG.Tweening.Sequence (not the library): a timeline of tweens, intervals and callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		class Item
		{
			public float time;
			public Tween tween;
			public TweenCallback callback;
		}

		readonly List<Item> items = new List<Item>();
		float lastInsert;
		double prev = -1;

		internal Sequence()
		{
			easeType = Ease.Linear;
			DOTween.Add(this);
		}

		Sequence Add(float at, Tween tween, TweenCallback callback)
		{
			lastInsert = at;
			if (tween != null)
			{
				DOTween.Remove(tween);
				tween.sequenceParent = this;
				duration = Math.Max(duration, at + (float)tween.FullDuration);
			}
			items.Add(new Item { time = at, tween = tween, callback = callback });
			return this;
		}

		public Sequence Append(Tween t)
		{
			return Add(duration, t, null);
		}

		// Starts with the last tween, callback or interval added.
		public Sequence Join(Tween t)
		{
			return Add(lastInsert, t, null);
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			return Add(duration, null, callback);
		}

		public Sequence AppendInterval(float interval)
		{
			lastInsert = duration;
			duration += interval;
			return this;
		}

		internal override void Startup()
		{
		}

		internal override void Render(float position)
		{
			double t = duration > 0f ? duration * EaseManager.Evaluate(easeType, position / duration, easeOvershoot) : 0.0;
			for (int i = 0; i < items.Count && active; i++)
			{
				Item it = items[i];
				if (it.tween != null)
				{
					if (t >= it.time && !it.tween.completed && it.tween.active)
						it.tween.Goto(t - it.time);
				}
				else if (it.time <= t && it.time > prev)
					Fire(it.callback);
			}
			prev = t;
		}

		// Children go back to their start values, last first, and callbacks may fire again.
		internal override void Rewind()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				if (items[i].tween != null)
					items[i].tween.Reset();
			}
			prev = -1;
		}

		internal override void DoKill()
		{
			base.DoKill();
			foreach (Item it in items)
			{
				if (it.tween != null)
					it.tween.active = false;
			}
		}
	}
}
