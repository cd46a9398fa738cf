// Stand-in for DOTween's DG.Tweening.DOVirtual (not the library): tweens that only report a value.
namespace DG.Tweening
{
	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float value = from;
			return DOTween.To(() => value, x =>
			{
				value = x;
				onVirtualUpdate(x);
			}, to, duration);
		}
	}
}
