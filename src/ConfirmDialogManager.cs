/*
 * Runs a modal confirm dialog. Setup plays an open sound, stretches the fade backdrop to the
 * screen height plus twice the offset, and fills in the localized title and body. While enabled,
 * the dialog listens for the Android back signal and for each button in items; a press shrinks a
 * button and a release springs it back. A back press or a click on the close, confirm or cancel
 * button detaches all handlers, shrinks the dialog and destroys it when the tween ends. Confirm
 * and cancel also raise their events.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ConfirmDialogManager : MonoBehaviour
{
    public tk2dUIItem[] items;

    public event System.Action OnConfirm;
    public event System.Action OnCancel;

    // Initialize
    public void Setup(string title, string body)
    {
        CuriousSound.instance.PlaySound("open-window-box", CuriousSoundSFX.All, 1, 1);

        tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
        fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight() + (PersistantUI.instance.FindOffset() * 2));

        Text headerText = transform.Find("Dialog/Title").GetComponent<Text>();
        Text bodyText = transform.Find("Dialog/FG/Text").GetComponent<Text>();

        // Title and body are keys looked up under the confirm/ prefix, so "quit" reads
        // "confirm/quit".
        headerText.text = CuriousLocalization.GetLocalizedString("confirm/" + title, -1);
        bodyText.text = CuriousLocalization.GetLocalizedString("confirm/" + body, -1);
    }

    // Setup event handlers
    private void OnEnable()
    {
        PersistantUI.instance.OnAndroidBack += HandleBack;

        foreach (var item in items)
        {
            item.OnDownUIItem += HandleDown;
            item.OnUpUIItem += HandleUp;
            item.OnClickUIItem += HandleClick;
        }
    }

    // Remove event handlers
    private void OnDisable()
    {
        PersistantUI.instance.OnAndroidBack -= HandleBack;

        foreach (var item in items)
        {
            item.OnDownUIItem -= HandleDown;
            item.OnUpUIItem -= HandleUp;
            item.OnClickUIItem -= HandleClick;
        }
    }

    // Handle down
    private void HandleDown(tk2dUIItem item)
    {
        item.transform.DOKill();
        item.transform.localScale = Vector3.one * 0.8f;
    }

    // Handle up
    private void HandleUp(tk2dUIItem item)
    {
        item.transform.DOKill();
        // Cancels any running press scale, then springs back to full size over 0.25 s with an
        // overshooting ease.
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5);
    }

    // Handle click
    private void HandleClick(tk2dUIItem item)
    {
        switch (item.name)
        {
            case "CloseButton":
                HandleBack();
                break;
            case "ConfirmButton":
                // HandleBack only starts the close tween, so OnConfirm subscribers run while the
                // dialog still exists.
                HandleBack();
                if (OnConfirm != null) OnConfirm();
                break;
            case "CancelButton":
                HandleBack();
                if (OnCancel != null) OnCancel();
                break;
        }
    }

    // Handle back
    private void HandleBack()
    {
        CuriousSound.instance.PlaySound("close-window-box", CuriousSoundSFX.All, 1, 1);

        // Unhooking here stops repeated clicks or back presses during the closing animation from
        // running HandleBack again.
        OnDisable();

        transform.Find("Dialog").DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.InBack).OnComplete(DestroySelf);
    }

    // Destroy object
    private void DestroyObject(GameObject obj)
    {
        Destroy(obj);
    }

    // Destroy self
    private void DestroySelf()
    {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
}
