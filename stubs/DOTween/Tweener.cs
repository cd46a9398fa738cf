// Stand-in for DOTween's DG.Tweening.Tweener (not the library): tweens one value from its start to an end through a getter and setter.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public class Tweener : Tween
	{
		// Given the tween, reads the start value and returns what applies eased progress 0..1.
		readonly Func<Tweener, Action<float>> setup;
		Action<float> apply;

		internal Tweener(float duration, object target, Func<Tweener, Action<float>> setup)
		{
			this.duration = duration;
			this.target = target;
			this.setup = setup;
			DOTween.Add(this);
		}

		internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, object target,
			Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			return new Tweener(duration, target, tw =>
			{
				T start = getter();
				T end = tw.isRelative ? add(start, endValue) : endValue;
				return t => setter(lerp(start, end, t));
			});
		}

		internal override void Startup()
		{
			apply = setup(this);
		}

		internal override void Render(float position)
		{
			if (apply == null || TargetDestroyed)
				return;
			float t = duration > 0f ? position / duration : 1f;
			apply(EaseManager.Evaluate(easeType, Math.Clamp(t, 0f, 1f), easeOvershoot));
		}
	}
}
