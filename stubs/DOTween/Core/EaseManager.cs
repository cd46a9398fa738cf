// Stand-in for DOTween's ease maths (not the library): maps linear progress 0..1 to eased progress.
using System;

namespace DG.Tweening.Core
{
	internal static class EaseManager
	{
		const double HalfPi = Math.PI / 2;

		// overshoot sets how far the Back eases go beyond their ends.
		public static float Evaluate(Ease ease, float t, float overshoot)
		{
			double u = 1.0 - t;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return (float)(1.0 - Math.Cos(t * HalfPi));
				case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
				case Ease.InOutSine: return (float)(0.5 * (1.0 - Math.Cos(t * Math.PI)));
				case Ease.OutQuad: return (float)(1.0 - u * u);
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : (float)(1.0 - 2.0 * u * u);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return (float)(1.0 - u * u * u);
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (float)(1.0 - 4.0 * u * u * u);
				case Ease.InQuint: return t * t * t * t * t;
				case Ease.OutExpo: return t >= 1f ? 1f : (float)(1.0 - Math.Pow(2.0, -10.0 * t));
				case Ease.OutElastic:
					if (t <= 0f || t >= 1f)
						return t <= 0f ? 0f : 1f;
					// Amplitude 1, period 0.3 of the duration.
					return (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin((t - 0.075) * (2.0 * Math.PI) / 0.3) + 1.0);
				case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
				case Ease.OutBack: return (float)(1.0 + u * u * (-(overshoot + 1.0) * u + overshoot));
				default: return t;
			}
		}
	}
}
