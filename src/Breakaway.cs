/*
 * A pit whose cover breaks only once: after Covered is cleared, later calls to Break are ignored.
 * Break flattens the Cover child over .25 s and destroys it when the scale tween ends.
 */
using DG.Tweening;
using UnityEngine;

public class Breakaway : Pit {

    public bool Covered = true;

    public void Break()
    {
        if (!Covered) return;

        Covered = false;

		CuriousSound.instance.PlaySound ("trap-block", CuriousSoundSFX.Game);

        foreach (Transform a in transform) {
            if(a.name == "Cover") {

                GameObject cover = a.gameObject;

                DOTween.Kill(a);
                a.DOScaleZ(0f, .25f).SetEase(Ease.OutCubic).OnComplete(()=>Disable(cover));
                a.DOLocalMoveY(0f, .25f).SetEase(Ease.InCubic);
            }
        }
    }

    void Disable(GameObject obj)
    {
        Destroy(obj);
    }

}
