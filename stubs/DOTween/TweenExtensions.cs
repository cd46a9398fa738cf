// Stand-in for DOTween's DG.Tweening.TweenExtensions (not the library): control calls on a tween; a null or dead tween is ignored.
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active)
				t.isPlaying = true;
			return t;
		}

		// Tweens inside a sequence are run by the sequence and cannot be killed alone.
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.sequenceParent != null)
				return;
			if (complete)
				t.DoComplete();
			t.DoKill();
		}
	}
}
