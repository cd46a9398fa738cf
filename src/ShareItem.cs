/*
 * Records its local position at Start so that ReturnHome can tween it back there over 0.25 s.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShareItem : MonoBehaviour
{
	Vector3 HomePos;

	void Start()
	{
		HomePos = this.transform.localPosition;
	}

	public void ReturnHome()
	{
		this.transform.DOLocalMove(this.HomePos, 0.25f).SetEase(Ease.OutSine);
	}
}
