// Stand-in for DOTween's DG.Tweening.ShortcutExtensions (not the library): tween shortcuts on engine objects; the object is the tween's target.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Tweener To(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
		{
			DOSetter<Vector3> set = snapping ? v => setter(new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z))) : setter;
			return Tweener.Make(getter, set, endValue, duration, target, Vector3.LerpUnclamped, (a, b) => a + b);
		}

		static Tweener To(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping)
		{
			DOSetter<float> set = snapping ? v => setter(Mathf.Round(v)) : setter;
			return Tweener.Make(getter, set, endValue, duration, target, Mathf.LerpUnclamped, (a, b) => a + b);
		}

		static Tweener To(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Tweener.Make(getter, setter, endValue, duration, target, Color.LerpUnclamped, (a, b) => a + b);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.position, v => target.position = v, endValue, duration, snapping);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration, snapping);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, snapping);
		}

		public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.localPosition.z, z => target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, z), endValue, duration, snapping);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return To(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
		}

		public static Tweener DOScaleX(this Transform target, float endValue, float duration)
		{
			return To(target, () => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration, false);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return To(target, () => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration, false);
		}

		public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
		{
			return To(target, () => target.localScale.z, z => target.localScale = new Vector3(target.localScale.x, target.localScale.y, z), endValue, duration, false);
		}

		/// <summary>
		/// Only LocalAxisAdd is handled apart here; FastBeyond360 and WorldAxisAdd wrap to the
		/// shortest turn like Fast, while DOTween lets FastBeyond360 pass 360 degrees and adds
		/// WorldAxisAdd on world axes.
		/// </summary>
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return new Tweener(duration, target, tw =>
			{
				Quaternion from = target.localRotation;
				if (mode == RotateMode.LocalAxisAdd)
					return t => target.localRotation = from * Quaternion.Euler(endValue * t);
				Vector3 start = from.eulerAngles;
				Vector3 change = (tw.isRelative ? start + endValue : endValue) - start;
				for (int i = 0; i < 3; i++)
				{
					float c = change[i] % 360f;
					change[i] = c > 180f ? c - 360f : c < -180f ? c + 360f : c;
				}
				return t => target.localRotation = Quaternion.Euler(start + change * t);
			});
		}

		public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
		{
			return new Tweener(duration, target, tw =>
			{
				Quaternion from = target.localRotation;
				return t => target.localRotation = Quaternion.SlerpUnclamped(from, endValue, t);
			});
		}

		/// <summary>
		/// pathMode is ignored here and in DOLocalPath; DOTween uses it to orient the target along
		/// the path.
		/// </summary>
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			return new Tweener(duration, target, tw =>
			{
				TweenPath p = new TweenPath(target.position, path, pathType, resolution);
				return t => target.position = p.Evaluate(t);
			});
		}

		public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			return new Tweener(duration, target, tw =>
			{
				TweenPath p = new TweenPath(target.localPosition, path, pathType, resolution);
				return t => target.localPosition = p.Evaluate(t);
			});
		}

		public static Tweener DOColor(this Material target, Color endValue, float duration)
		{
			return To(target, () => target.color, c => target.color = c, endValue, duration);
		}

		// Tweens the camera's background colour.
		public static Tweener DOColor(this Camera target, Color endValue, float duration)
		{
			return To(target, () => target.backgroundColor, c => target.backgroundColor = c, endValue, duration);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}
}
