/*
 * Runs the title screen: every button in items feeds one click handler that switches on the
 * button's name, and press and release scale the button down and bounce it back. Button and
 * back-key handlers are attached in OnEnable and removed in OnDisable, and the back key quits the
 * app. Start saves, sets the Play badge from SaveManager's new-mission and new-shared flags, asks
 * PersistantUI for the rate dialog and starts the leak request on the NetworkManager. A successful
 * leak copies the server's level, XP and currencies into SaveManager and opens a scaled-in leak
 * dialog, while a failed one plays the one-time mascot welcome. The sound dialog opens and closes
 * with scale tweens, and while it is open HideSoundDialog is also subscribed to the back key.
 */
using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Title hub: the menu buttons, the daily leak, the rate prompt, the Play alert badge and the
/// mascot's welcome.
/// </summary>
public class TitleUIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this object, so a later
    /// instance that has already replaced it is not cleared.
    /// </summary>
    public static TitleUIManager instance;

    // Components
    public tk2dUIItem[] items;
    /// <summary>
    /// Shown when SaveManager reports new missions or new shared levels; UpdatePlayAlertBadge sets
    /// it.
    /// </summary>
    public GameObject PlayAlert;
    /// <summary>
    /// Stays in the scene and is toggled on and off; only its child named "Dialog" is scaled.
    /// </summary>
    public GameObject SoundDialog;
    /// <summary>
    /// One copy is instantiated for each successful leak response.
    /// </summary>
    public GameObject LeakDialogPrefab;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Start()
    {
        // The cloud save's answer carries the new missions / shared flags and refreshes the badge.
        SaveManager.SaveGame();
        UpdatePlayAlertBadge();

        PersistantUI.instance.ShowRateDialog();

        // The leak sheet shows on every entry; the server pays the keys once a day.
        NetworkManager.instance.OnLeakSuccess += HandleLeakSuccess;
        NetworkManager.instance.OnLeakFailed += HandleLeakFailed;
        // The coroutine is started on the NetworkManager, so it runs on that object and not on
        // this one; both handlers are attached first so they are in place for its result.
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.Leak());
    }

    private void OnEnable()
    {
        // Each += here has a matching -= in OnDisable with the same delegate, so enabling the
        // screen again does not stack duplicate handlers.
        PersistantUI.instance.OnAndroidBack += HandleBack;

        foreach (tk2dUIItem item in items)
        {
            item.OnClickUIItem += HandleClick;
            item.OnDownUIItem += HandleDown;
            item.OnReleaseUIItem += HandleRelease;
        }
    }

    private void OnDisable()
    {
        PersistantUI.instance.OnAndroidBack -= HandleBack;

        foreach (tk2dUIItem item in items)
        {
            item.OnClickUIItem -= HandleClick;
            item.OnDownUIItem -= HandleDown;
            item.OnReleaseUIItem -= HandleRelease;
        }
    }

    public void UpdatePlayAlertBadge()
    {
        // For example, no new missions and one new shared level gives true and shows the badge.
        PlayAlert.SetActive(SaveManager.HasNewMissions || SaveManager.HasNewShared);
    }

    /// <summary>
    /// The welcome plays once; a login that created the account marks it done already.
    /// </summary>
    public void LazloWelcome()
    {
        if (SaveManager.DidLazloWelcome)
        {
            return;
        }

        // The flag is set before the animation is queued, so a second call, even while the first
        // welcome is still playing, returns early.
        SaveManager.DidLazloWelcome = true;

        List<AnimationQueue> animations = new List<AnimationQueue>
        {
            new LazloAnimationQueue("welcome"),
        };

        LazloController.instance.PlayAnimationQueue(animations);
    }

    private void HandleLeakSuccess(JSONNode response)
    {
        // Server values replace the local ones; the earned keys are only animated when the sheet
        // closes.
        SaveManager.Level = response["userdata"]["level"].AsInt;
        SaveManager.XP = response["userdata"]["xp"].AsInt;
        SaveManager.Drops = response["userdata"]["currency_drops"].AsInt;
        // Keys are overwritten with the server's total here; no separate reward is added.
        SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;
        SaveManager.UpdateProfileAchievements();

        GameObject leakDialog = Instantiate(LeakDialogPrefab);
        leakDialog.name = "LeakDialog";
        // Parented to the persistent dialog anchor, and then placed at world zero after parenting.
        leakDialog.transform.SetParent(PersistantUI.instance.DialogAnchor);
        leakDialog.transform.position = Vector3.zero;
        // Starts the inner dialog at zero scale, so the OutBack tween below grows it from nothing
        // with a slight overshoot.
        leakDialog.transform.Find("Dialog").localScale = Vector3.zero;

        leakDialog.GetComponent<LeakDialogManager>().Setup(response["leakdays"].AsInt, response["leakincrease"].AsBool, response["keyreward"].AsInt);

        leakDialog.transform.Find("Dialog").DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
    }

    private void HandleLeakFailed(string error)
    {
        // On failure no leak dialog is shown; only the welcome is attempted, and it still plays
        // just once.
        LazloWelcome();
    }

    private void HandleBack()
    {
        Application.Quit();
    }

    private void ShowSoundDialog()
    {
        CuriousSound.instance.PlaySound("open-window-box", CuriousSoundSFX.All, 1f, 1f);

        // The dialog reads the channels when enabled and saves them when disabled.
        SoundDialog.SetActive(true);
        Transform dialog = SoundDialog.transform.Find("Dialog");
        // Stops a close tween that may still be running, whose OnComplete would otherwise
        // deactivate the dialog that was just reopened.
        DOTween.Kill(dialog);
        dialog.localScale = Vector3.zero;
        dialog.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);

        PersistantUI.instance.OnAndroidBack += HideSoundDialog;
    }

    private void HideSoundDialog()
    {
        // Undoes the += from ShowSoundDialog; if the close button runs this without a matching
        // subscription, removing an absent delegate does nothing in C#.
        PersistantUI.instance.OnAndroidBack -= HideSoundDialog;

        CuriousSound.instance.PlaySound("close-window-box", CuriousSoundSFX.All, 1f, 1f);

        Transform dialog = SoundDialog.transform.Find("Dialog");
        DOTween.Kill(dialog);
        // Shrinks only to half size before deactivating; the next open resets the scale to zero
        // before growing it.
        dialog.DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.InBack).OnComplete(() => SoundDialog.SetActive(false));
    }

    private void HandleClick(tk2dUIItem item)
    {
        // Buttons are matched by their GameObject name.
        switch (item.name)
        {
            case "PlayButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                PersistantUI.instance.LoadScene("Play");
                break;

            case "StoryButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                // The story flag is set in SaveManager before the Game scene is requested.
                SaveManager.StoryPlayingLevel = true;
                PersistantUI.instance.LoadScene("Game");
                break;

            case "MakeButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                PersistantUI.instance.LoadScene("Make");
                break;

            case "SettingsButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                PersistantUI.instance.ShowSettingsDialog();
                break;

            case "SoundButton":
                // The open sound plays inside ShowSoundDialog, so this case plays no click.
                ShowSoundDialog();
                break;

            case "SoundCloseButton":
                HideSoundDialog();
                break;

            case "ShopButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                PersistantUI.instance.ShowShopDialog();
                break;

            case "AchievementsButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                PersistantUI.instance.LoadScene("Achievements");
                break;

            case "CreditsButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                PersistantUI.instance.LoadScene("Credits");
                break;

            case "MoreAppsButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
                CuriousMoreApps_Init.instance.Open();
                break;
        }
    }

    private void HandleDown(tk2dUIItem item)
    {
        DOTween.Kill(item.transform);
        // Killing first stops a release bounce that is still running, so the press snaps to 80%
        // size at once.
        item.transform.localScale = Vector3.one * 0.8f;
    }

    private void HandleRelease(tk2dUIItem item)
    {
        DOTween.Kill(item.transform);
        // Springs back to full size with an overshoot of 5, a stronger bounce than the dialogs'
        // default OutBack.
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
    }
}
