/*
 * Gives press feedback by shrinking the object to 90% scale on pointer down and restoring full
 * scale on release, killing any running scale tween first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class CuriousMoreApps_Button : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
  public void OnPointerDown(PointerEventData eventData)
  {
    DOTween.Kill(transform);
    transform.DOScale(Vector3.one * .9f, .25f).SetEase(Ease.OutCubic);
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    DOTween.Kill(transform);
    transform.DOScale(Vector3.one, .25f).SetEase(Ease.OutCubic);
  }
}
