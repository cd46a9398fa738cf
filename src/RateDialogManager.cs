/*
 * Runs a dialog asking the player to rate the app. Setup is called from outside to play the open
 * sound and size the backdrop. Buttons in items shrink on press and spring back. The rating box
 * plays an error sound when clicked. The rate button plays a two-layer fill ripple on release, and
 * when clicked it closes the dialog and opens the store page. Handlers are attached in OnEnable
 * and removed in OnDisable, and closing shrinks the dialog before destroying it.
 */
using UnityEngine;
using DG.Tweening;
using SimpleJSON;

public class RateDialogManager : MonoBehaviour {
    public tk2dUIItem[] items;
    public tk2dUIItem rateButton;
    public tk2dUIItem ratingBox;

    /// <summary>
    /// Unity never calls this, so whoever creates the dialog must call it to play the open sound
    /// and stretch the fade to the screen height plus both offsets.
    /// </summary>
    public void Setup() {
        CuriousSound.instance.PlaySound("open-window-box", CuriousSoundSFX.All);
        tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
        fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight() + (PersistantUI.instance.FindOffset() * 2f));
    }

    void OnEnable() {
        PersistantUI.instance.OnAndroidBack += HandleBack;
        // The rate button has no up handler, so its spring-back comes from HandleRateRelease
        // instead.
        rateButton.OnDownUIItem += HandleDown;
        rateButton.OnClickUIItem += HandleClick;
        rateButton.OnReleaseUIItem += HandleRateRelease;
        // The rating box shrinks less when pressed and has no ripple; only the rate button ripples
        // on release.
        ratingBox.OnDownUIItem += HandleRateDown;
        ratingBox.OnClickUIItem += HandleClick;
        ratingBox.OnUpUIItem += HandleUp;

        // Generic items get the standard shrink, spring-back and name-based click handling.
        foreach(tk2dUIItem item in items) {
            item.OnDownUIItem += HandleDown;
            item.OnUpUIItem += HandleUp;
            item.OnClickUIItem += HandleClick;
        }
    }

    void OnDisable() {
        PersistantUI.instance.OnAndroidBack -= HandleBack;
        rateButton.OnDownUIItem -= HandleDown;
        rateButton.OnClickUIItem -= HandleClick;
        rateButton.OnReleaseUIItem -= HandleRateRelease;
        ratingBox.OnDownUIItem -= HandleRateDown;
        ratingBox.OnClickUIItem -= HandleClick;
        ratingBox.OnUpUIItem -= HandleUp;

        foreach(tk2dUIItem item in items) {
            item.OnDownUIItem -= HandleDown;
            item.OnUpUIItem -= HandleUp;
            item.OnClickUIItem -= HandleClick;
        }
    }
    
    /// <summary>
    /// Shrinks to 90%, a smaller press than the 80% used by HandleDown.
    /// </summary>
    void HandleRateDown(tk2dUIItem item){
        item.transform.DOKill();

        item.transform.localScale = Vector3.one * 0.9f;
    }

    /// <summary>
    /// Springs the button back, then plays a ripple on two children. With speed 0.25, Fill-Black
    /// grows from zero to full size over 0 to 0.25 s and is then reset to zero. Fill-Color starts
    /// growing at 0.125 s, and its alpha fades from 1 to 0 between 0.25 s and 0.5 s before it is
    /// reset too.
    /// </summary>
    void HandleRateRelease(tk2dUIItem item){
        item.transform.DOKill();
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5);

        float speed = 0.25f;
        
        // Stops the previous ripple's scale tweens without completing them, so a quick second
        // release restarts the ripple from zero.
        DOTween.Kill(item.transform.Find("Fill-Black"), false);
        DOTween.Kill(item.transform.Find("Fill-Color"), false);

        item.transform.Find("Fill-Black").localScale = Vector3.zero;
        item.transform.Find("Fill-Color").localScale = Vector3.zero;
        item.transform.Find("Fill-Black").DOScale(Vector3.one, speed).SetEase(Ease.OutCubic).OnComplete(() => ResetScale(item.transform.Find("Fill-Black")));
        item.transform.Find("Fill-Color").DOScale(Vector3.one, speed).SetEase(Ease.OutCubic).SetDelay(speed * 0.5f);

        tk2dSlicedSprite sprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();
        // The fade tween is tagged with the sprite's instance id, so killing by that id stops only
        // the previous fade before the alpha is reset to 1.
        DOTween.Kill(sprite.gameObject.GetInstanceID(), false);
                
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
        DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0f, speed).SetEase(Ease.OutCubic).SetDelay(speed).OnComplete(() => ResetScale(item.transform.Find("Fill-Color"))).SetId(sprite.gameObject.GetInstanceID());
    }
    
    /// <summary>
    /// Hides a fill layer again by collapsing it to zero scale.
    /// </summary>
    void ResetScale(Transform t){
        t.localScale = Vector3.zero;
    }

    void HandleDown(tk2dUIItem item){
        item.transform.DOKill();

        item.transform.localScale = Vector3.one * 0.8f;
    }

    void HandleUp(tk2dUIItem item){
        item.transform.DOKill();
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5);
    }

    /// <summary>
    /// Runs on click, separately from the press and release scaling, and names that are not listed
    /// do nothing.
    /// </summary>
    void HandleClick(tk2dUIItem item){
        switch(item.name){
            case "CloseButton":
                HandleBack();
            break;
            case "RatingBox":
                CuriousSound.instance.PlaySound("invalid-user", CuriousSoundSFX.All);
            break;
            
            // The rate button gets this handler as well as HandleRateRelease, so both the ripple
            // and the close run.
            case "RateButton":
                HandleBack();
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.minotia.smooshlabs");
            break;
        }
    }

    void HandleBack(){
        CuriousSound.instance.PlaySound("close-window-box", CuriousSoundSFX.All);
        // Detaches every handler at once so no further taps register during the 0.25 s shrink, and
        // DestroySelf runs when the shrink ends.
        OnDisable();

        transform.Find("Dialog").DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.InBack).OnComplete(DestroySelf);
    }
    
    void DestroyObject(GameObject obj){
        Destroy(obj);
    }

    /// <summary>
    /// Destroys the whole dialog after the close tween, then asks Unity to unload assets that
    /// nothing references.
    /// </summary>
    void DestroySelf() {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
}
