// Stand-in for DOTween's UI shortcuts (DG.Tweening, not the library): tweens on uGUI Image and Text.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static class ShortcutExtensionsUI
	{
		public static Tweener DOColor(this Image target, Color endValue, float duration)
		{
			return Tweener.Make(() => target.color, c => target.color = c, endValue, duration, target, Color.LerpUnclamped, (a, b) => a + b);
		}

		public static Tweener DOFade(this Text target, float endValue, float duration)
		{
			Tweener t = DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration);
			t.target = target;
			return t;
		}

		// Reveals endValue from the left over the old text; the unrevealed rest is scrambled when asked.
		public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None)
		{
			StringOptions options = new StringOptions { richTextEnabled = richTextEnabled, scrambleMode = scrambleMode };
			return new Tweener(duration, target, tw =>
			{
				string from = target.text ?? "";
				string to = tw.isRelative ? from + endValue : endValue;
				System.Random rng = new System.Random();
				return t =>
				{
					int n = (int)Math.Round(to.Length * t);
					StringBuilder sb = new StringBuilder(to, 0, n, to.Length);
					if (options.scrambleMode == ScrambleMode.None)
						sb.Append(n < from.Length ? from.Substring(n) : "");
					else
						for (int i = n; i < to.Length; i++)
							sb.Append((char)('a' + rng.Next(26)));
					target.text = sb.ToString();
				};
			});
		}
	}
}
