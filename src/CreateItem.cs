/*
 * Remembers the object's starting local position and tweens it back there over a quarter second.
 */
using DG.Tweening;
using UnityEngine;

public class CreateItem : MonoBehaviour
{

    Vector3 HomePos;

    void Start()
    {
        HomePos = transform.localPosition;
    }

    public void ReturnHome()
    {
        transform.DOLocalMove(HomePos, 0.25f).SetEase(Ease.OutSine);
    }
}
