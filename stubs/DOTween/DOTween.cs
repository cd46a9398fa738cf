// Stand-in for DOTween's DG.Tweening.DOTween (not the library): keeps the live tweens and advances them on the engine's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent runner;

		internal static void Add(Tween t)
		{
			if (runner == null)
			{
				Clear(null);
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<DOTweenComponent>();
			}
			tweens.Add(t);
		}

		internal static void Remove(Tween t)
		{
			tweens.Remove(t);
		}

		internal static void Update(float dt)
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || !t.isPlaying)
					continue;
				if (t.TargetDestroyed)
				{
					t.DoKill();
					continue;
				}
				try
				{
					if (t.Advance(dt))
						t.DoKill();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					t.DoKill();
				}
			}
		}

		// The runner was destroyed (scene reset): every tween goes with it.
		internal static void Clear(DOTweenComponent component)
		{
			if (runner != null && !ReferenceEquals(component, runner))
				return;
			foreach (Tween t in tweens)
				t.active = false;
			tweens.Clear();
			runner = null;
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Tweener.Make(getter, setter, endValue, duration, null, Mathf.LerpUnclamped, (a, b) => a + b);
		}

		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return Tweener.Make(getter, setter, endValue, duration, null, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b);
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Tweener.Make(getter, setter, endValue, duration, null, Vector2.LerpUnclamped, (a, b) => a + b);
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Tweener.Make(getter, setter, endValue, duration, null, Color.LerpUnclamped, (a, b) => a + b);
		}

		public static Tweener To(DOGetter<Rect> getter, DOSetter<Rect> setter, Rect endValue, float duration)
		{
			return Tweener.Make(getter, setter, endValue, duration, null,
				(a, b, t) => new Rect(Mathf.LerpUnclamped(a.x, b.x, t), Mathf.LerpUnclamped(a.y, b.y, t), Mathf.LerpUnclamped(a.width, b.width, t), Mathf.LerpUnclamped(a.height, b.height, t)),
				(a, b) => new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height));
		}

		// Tweens only the alpha of a colour.
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return To(() => getter().a, a =>
			{
				Color c = getter();
				c.a = a;
				setter(c);
			}, endValue, duration);
		}

		// Kills the live tweens whose id or target is targetOrId, completing them first if asked; returns how many.
		public static int Kill(object targetOrId, bool complete = false)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (t.active && Matches(t, targetOrId))
				{
					if (complete)
						t.DoComplete();
					t.DoKill();
					n++;
				}
			}
			return n;
		}

		/// <summary>
		/// In DOTween, IsTweening by default counts any active tween for the target even while it
		/// is paused; this stub also requires the tween to be playing, so a paused tween gives
		/// false here.
		/// </summary>
		public static bool IsTweening(object targetOrId)
		{
			foreach (Tween t in tweens)
			{
				if (t.active && t.isPlaying && Matches(t, targetOrId))
					return true;
			}
			return false;
		}

		static bool Matches(Tween t, object targetOrId)
		{
			return targetOrId != null && (Equals(targetOrId, t.id) || ReferenceEquals(targetOrId, t.target));
		}
	}
}
