/*
 * Runs a dialog that offers keys either through the shop or by watching a rewarded video ad.
 * Pressed buttons shrink and spring back. The close button and Android back both close the dialog,
 * and the buy button replaces it with the shop's supply tab. When a video completes, input is
 * blocked and NetworkManager is asked for the "ad.video" reward. On success the server's level,
 * XP, drops and keys are copied into SaveManager, and earned-drop and earned-key animations are
 * queued. Handlers are attached in OnEnable and removed in OnDisable, and closing shrinks the
 * dialog before destroying it.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using SimpleJSON;
using ChartboostSDK;

public class PurchaseKeyDialogManager : MonoBehaviour {
    public tk2dUIItem[] items;
    public GameObject Blocker;

    void Start() {
        CuriousSound.instance.PlaySound("open-window-box", CuriousSoundSFX.All);
        tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
        // Stretches the fade backdrop to the screen height plus the offset on both sides, keeping
        // its width.
        fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight() + (PersistantUI.instance.FindOffset() * 2f));
    }

    void OnEnable() {
        // While this dialog is enabled, any rewarded video that finishes starts the reward request
        // in RewardedVideoComplete.
        Chartboost.didCompleteRewardedVideo += RewardedVideoComplete;
        PersistantUI.instance.OnAndroidBack += HandleBack;

        // Every button in items shares the same press and release handlers, and the action is
        // chosen later by the object's name.
        foreach(tk2dUIItem item in items) {
            item.OnDownUIItem += HandleDown;
            item.OnReleaseUIItem += HandleRelease;
        }
    }

    void OnDisable() {
        Chartboost.didCompleteRewardedVideo -= RewardedVideoComplete;
        PersistantUI.instance.OnAndroidBack -= HandleBack;

        foreach(tk2dUIItem item in items) {
            item.OnDownUIItem -= HandleDown;
            item.OnReleaseUIItem -= HandleRelease;
        }
    }

    /// <summary>
    /// Kills any running scale tween first so it cannot overwrite the snap to 80% size.
    /// </summary>
    void HandleDown(tk2dUIItem item){
        item.transform.DOKill();

        item.transform.localScale = Vector3.one * 0.8f;
    }

    void HandleBack(){
        CuriousSound.instance.PlaySound("close-window-box", CuriousSoundSFX.All);

        Hide();
    }

    void HandleRelease(tk2dUIItem item){
        // Springs back to full size over 0.25 s with an overshooting ease, whatever the button's
        // name.
        item.transform.DOKill();
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5);

        // Names not listed here only get the scale animation.
        switch(item.name){
            case "CloseButton":
                HandleBack();
            break;
            
            case "BuyButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                // Closes this dialog and asks PersistantUI to open the shop on its supply tab.
                Hide();
                PersistantUI.instance.ShowShopDialog("SupplyButton", null, 0.5f);
                break;
                
            case "WatchButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                // This only starts the ad, and the reward arrives later through
                // RewardedVideoComplete.
                Chartboost.showRewardedVideo(CBLocation.Default);
            break;
        }
    }

    /// <summary>
    /// Shows the blocker overlay with the given text in its child Text label.
    /// </summary>
    void EnableBlocker(string value){
        Blocker.SetActive(true);
        Text label = Blocker.transform.Find("Text").GetComponent<Text>();
        label.text = value;
    }

    void DisableBlocker(){
        Blocker.SetActive(false);
    }

    /// <summary>
    /// Turns off all tk2d input and shows a localized blocker until the server answers. The ad's
    /// location and reward arguments are unused, because the amounts come from the server response.
    /// </summary>
    void RewardedVideoComplete(CBLocation location, int reward) {
        tk2dUIManager.Instance.InputEnabled = false;
        EnableBlocker(CuriousLocalization.GetLocalizedString("blocker/earning"));

        // These handlers are attached only while a request is pending, and each outcome handler
        // removes both. The coroutine runs on NetworkManager, not on this dialog.
        NetworkManager.instance.OnRewardSuccess += HandleRewardSuccess;
        NetworkManager.instance.OnRewardFailed += HandleRewardFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.Reward("ad.video"));
    }

    void UnsubscribeReward(){
        NetworkManager.instance.OnRewardSuccess -= HandleRewardSuccess;
        NetworkManager.instance.OnRewardFailed -= HandleRewardFailed;
    }

    /// <summary>
    /// Detaches first, so later reward events from NetworkManager no longer reach this dialog.
    /// </summary>
    void HandleRewardSuccess(JSONNode response, string rewardid){
        UnsubscribeReward();

        // Only the analytics event name depends on the id: "ad.video" is tagged as a watched ad
        // and any other id as a purchase. Tagging is skipped when AnalyticsManager has no
        // instance.
        if(rewardid == "ad.video"){
            if(AnalyticsManager.instance != null){
                AnalyticsManager.instance.TagEvent("Watched Video Ad", new Dictionary<string, object>(){
                    {"Reward ID", rewardid}
                });
            }
        }else{
            if(AnalyticsManager.instance != null){
                AnalyticsManager.instance.TagEvent("Purchased IAP", new Dictionary<string, object>(){
                    {"Reward ID", rewardid}
                });
            }
        }

        tk2dUIManager.Instance.InputEnabled = true;
        DisableBlocker();
        
        // Level and XP are read before the server values overwrite them, so the drop queue entry
        // can animate from the old progress.
        int oldLevel = SaveManager.Level;
        int oldXP = SaveManager.XP;

        SaveManager.Level = response["userdata"]["level"].AsInt;
        SaveManager.XP = response["userdata"]["xp"].AsInt;
        SaveManager.Drops = response["userdata"]["currency_drops"].AsInt;
        SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;
        SaveManager.UpdateProfileAchievements();

        int dropReward = response["dropreward"].AsInt;
        int keyReward = response["keyreward"].AsInt;

        // A reward of zero queues nothing. For example, dropreward 0 with keyreward 5 queues only
        // the key animation.
        if (dropReward > 0) {
            PersistantUI.instance.AddEarnDropQueue(dropReward, oldLevel, oldXP);
        }

        if (keyReward > 0) {
            PersistantUI.instance.AddEarnKeyQueue(keyReward);
        }
    }

    /// <summary>
    /// On failure nothing is saved, and input and the blocker are restored so the dialog can be
    /// used again.
    /// </summary>
    void HandleRewardFailed(string error){
        UnsubscribeReward();

        tk2dUIManager.Instance.InputEnabled = true;
        DisableBlocker();
    }

    void Hide(){
        // Detaches the button and back handlers at once, so presses during the 0.25 s shrink do
        // nothing.
        OnDisable();

        transform.Find("Dialog").DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.InBack).OnComplete(DestroySelf);
    }

    /// <summary>
    /// Runs when the shrink tween completes, then asks Unity to unload assets that nothing
    /// references.
    /// </summary>
    void DestroySelf() {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
}
