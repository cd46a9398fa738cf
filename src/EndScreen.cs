using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Fades every sprite, sliced sprite, tiled sprite and UI Text under this object from transparent
/// back to its own alpha over one second, so elements kept transparent stay hidden.
/// </summary>
public class EndScreen : MonoBehaviour 
{
    protected void AnimateEnding()
    {
        float duration = 1f;
        float delay = 0f;
        float endAlpha = 0f;
        // Passing true also collects inactive children, so hidden elements are zeroed too and fade
        // in when later shown.
        Transform[] childs = transform.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in childs)
        {
            tk2dSprite s = child.GetComponent<tk2dSprite>();
            tk2dSlicedSprite sl = child.GetComponent<tk2dSlicedSprite>();
            tk2dTiledSprite ts = child.GetComponent<tk2dTiledSprite>();
            Text txt = child.GetComponent<Text>();
            if (s != null)
            {
                // The alpha read here is the tween's end value; the next line forces it to zero.
                endAlpha = s.color.a;
                s.color = new Color(s.color.r, s.color.g, s.color.b, 0f);
                // The lambdas capture this iteration's component, so each tween drives its own
                // child.
                DOTween.ToAlpha(() => s.color, x => s.color = x, endAlpha, duration).SetEase(Ease.OutCubic).SetDelay(delay);
            }
            if (sl != null)
            {
                endAlpha = sl.color.a;
                sl.color = new Color(sl.color.r, sl.color.g, sl.color.b, 0f);
                DOTween.ToAlpha(() => sl.color, x => sl.color = x, endAlpha, duration).SetEase(Ease.OutCubic).SetDelay(delay);
            }
            if (ts != null)
            {
                endAlpha = ts.color.a;
                ts.color = new Color(ts.color.r, ts.color.g, ts.color.b, 0f);
                DOTween.ToAlpha(() => ts.color, x => ts.color = x, endAlpha, duration).SetEase(Ease.OutCubic).SetDelay(delay);
            }
            if (txt != null)
            {
                endAlpha = txt.color.a;
                txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 0f);
                DOTween.ToAlpha(() => txt.color, x => txt.color = x, endAlpha, duration).SetEase(Ease.OutCubic).SetDelay(delay);
            }
        }
        // Activating after all tweens are set up means the first frame already renders at zero
        // alpha.
        gameObject.SetActive(true);
    }
}
