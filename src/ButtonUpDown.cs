/*
 * Gives a button press feedback: it shrinks to 90% on pointer down and springs back to full size
 * on pointer up. Both steps are skipped when the button, or any CanvasGroup on this object or its
 * parents, is not interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

[RequireComponent(typeof(Button))]
public class ButtonUpDown : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    Button button;
    CanvasGroup[] groups;

    void Start()
    {
        button = GetComponent<Button>();
        // The canvas groups are collected once at Start, so groups added to the hierarchy later
        // are not checked.
        groups = GetComponentsInParent<CanvasGroup>();
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (!GetButtonInteractable()) { return; }

        // Killing the running tweens first stops an unfinished spring-back from overwriting the
        // pressed scale.
        DOTween.Kill(button.transform);
        button.transform.localScale = Vector3.one * 0.9f;
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (!GetButtonInteractable()) { return; }

        DOTween.Kill(button.transform);
        // OutBack with an overshoot of 5 carries the scale past 1 before it settles back.
        button.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
    }

    bool GetButtonInteractable()
    {
        if (button != null && !button.interactable) { return false; }
        if (groups != null && !CheckGroupInteractable()) { return false; }
        return true;
    }

    bool CheckGroupInteractable()
    {
        foreach (CanvasGroup group in groups)
        {
            if (!group.interactable) { return false; }
        }
        return true;
    }
}
