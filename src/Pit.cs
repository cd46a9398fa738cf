/*
 * Sinks the blop into the pit. Only the first Lose call acts: it plays a sound, shows the dead
 * face and drops the blop, then after 0.75 s recolours the paint and raises the blop.
 */
using UnityEngine;
using DG.Tweening;

public class Pit : MonoBehaviour {
    public Painter Blop;
    public bool Filled;
    public void Lose()
    {
        if(Filled) { return; }

        Filled = true;
        CuriousSound.instance.PlaySound("blop-tarpit", CuriousSoundSFX.Game, 1f, 1f);
		Blop.DeadFace();
		Blop.transform.localPosition = new Vector3(0, -0.5f, 0);

		transform.Find("Paint").GetComponent<Renderer>().material.DOColor(SaveManager.GameColors[7], 0.5f).SetEase(Ease.OutCubic).SetDelay(0.75f);
		Blop.transform.DOLocalMove(new Vector3(0, 0.5f, 0), 1f).SetEase(Ease.OutBack).SetDelay(0.75f);
	}
}
