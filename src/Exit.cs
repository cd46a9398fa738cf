/*
 * Shows the outcome at an exit for its Blop painter. Lose and Win share the Filled flag, so
 * whichever runs first takes effect and the other is ignored. Both pop LinkedUI in after .25 s.
 */
using DG.Tweening;
using UnityEngine;

public class Exit : MonoBehaviour {

    public Painter Blop;

    public tk2dSprite LinkedUI;

    bool Filled = false;

    public void Lose()
    {
        if (Filled) return;
        Filled = true;

		CuriousSound.instance.PlaySound ("blop-tarpit", CuriousSoundSFX.Game);

		LinkedUI.color = SaveManager.GameColors[7];
		LinkedUI.transform.DOScale (Vector3.one, .25f).SetEase (Ease.OutBack).SetDelay (.25f);

        Blop.DeadFace();

		// The blop snaps below the exit, then after .75 s rises to .5 while the exit tints to the
		// same colour as the UI.
		Blop.transform.localPosition = new Vector3 (0f, -.5f, 0f);
		DOTween.To(() => GetComponent<Renderer> ().material.color, x => GetComponent<Renderer> ().material.color = x, SaveManager.GameColors[7], .5f).SetEase(Ease.OutCubic).SetDelay(.75f);
		Blop.transform.DOLocalMove (new Vector3 (0f, .5f, 0f), 1f).SetEase(Ease.OutBack).SetDelay(.75f);
    }

	public void Win()
	{
		if (Filled) return;
		Filled = true;

		LinkedUI.transform.DOScale (Vector3.one, .25f).SetEase (Ease.OutBack).SetDelay(.25f);
		transform.Find ("Grate").DOScaleY (2f, .5f).SetEase (Ease.OutCubic).SetDelay(.25f);
	}
}
