/*
 * Runs a UI layer that lives across scene loads as a single instance. It shows the currency and
 * level counters and plays a queue of slide-down banners for spending and earning drops and keys,
 * level-ups, mission progress, achievements and tutorial animations. It also drives the
 * scene-loading cover and its music, and opens modal dialogs. Each Add method appends an item and
 * starts NextQueue when nothing is running; each Show coroutine ends by starting EndQueue, which
 * raises the banner, fires the one-shot events and moves to the next item. A non-null
 * queueCoroutine marks the queue busy, and LoadScene defers a scene change until the queue
 * empties; a load then passes through a tween callback, a deferred sound load, an async level load
 * polled in Update and a timed finish that restores input.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using ChartboostSDK;
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
/// Other code reaches the single kept copy through the static instance property.
/// </summary>
public class PersistantUI : MonoBehaviour
{
    #region Exposed To Inspector

    /// <summary>
    /// Transforms moved together on Y to lower and raise the banner area and the loading cover. In
    /// LoadScene only the first one carries the callback that continues the load.
    /// </summary>
    public Transform[]              Pulldown;
    public FateAnimator             fateLoader;
    /// <summary>
    /// Groups faded in by ShowDefaults and out by ShowLogin.
    /// </summary>
    public GameObject[]             Defaults;
    public GameObject               Login;
    public GameObject               Loader;
    public GameObject               SpendDrops;
    public GameObject               SpendKeys;
    public GameObject               EarnedDrops;
    public GameObject               EarnedKeys;
    public GameObject               LevelUp;
    public GameObject               MissionComplete;
    public GameObject               AchievementEarned;
    public ParticleSystem           ConfettiParticles;
    /// <summary>
    /// Full-screen overlay whose child named Text holds the message. While it is active,
    /// UpdateBlocker acts on clicks according to blockerID.
    /// </summary>
    public GameObject               Blocker;
    /// <summary>
    /// Its height is set in Start to the top inset from FindOffset.
    /// </summary>
    public tk2dSlicedSprite         Offset;
    public tk2dCameraAnchor         LeftAnchor;
    public tk2dCameraAnchor         RightAnchor;
    public tk2dCameraAnchor         TopAnchor;
    public Text                     keyText;
    public Text                     dropText;
    public Text                     currLevelText;
    public Text                     nextLevelText;
    /// <summary>
    /// The bar fills by clipping: a ClipRect width from 0 to 1 is the fraction of the current level
    /// already earned.
    /// </summary>
    public tk2dClippedSprite        levelBar;

    [Header("Dialogs")]
    public Transform                DialogAnchor;
    public GameObject               SettingsDialogPrefab;
    public GameObject               ShopDialogPrefab;
    public GameObject               PurchaseKeyDialogPrefab;
    public GameObject               ShareDialogPrefab;
    public GameObject               RateDialogPrefab;
    public GameObject               ConfirmDialogPrefab;

    [Header("Automation")]
    public GameObject               PolygonParticlePrefab;
    #endregion

    #region Public Events

    /// <summary>
    /// One-shot: EndQueue invokes it and then clears it when a spend-keys banner finishes.
    /// </summary>
    public event Action OnSpendKeyQueueComplete;
    /// <summary>
    /// One-shot: invoked and cleared when the queue runs empty. While it has a handler, EndQueue
    /// does not start a scene change that LoadScene deferred.
    /// </summary>
    public event Action OnQueueComplete;
    /// <summary>
    /// Handlers act as a stack: each back press runs only the last one added and then removes it.
    /// LoadScene clears them all.
    /// </summary>
    public event Action OnAndroidBack;

    #endregion

    #region Private Data Members

    // Load-related stuff
    private             AsyncOperation                      asyncLoad;
    /// <summary>
    /// Set in LoadScene to the scene that was loaded before the change.
    /// </summary>
    [HideInInspector]
    public              string                              prevLoadScene;
    [HideInInspector]
    public              string                              currLoadScene;
    /// <summary>
    /// Scene requested while the queue was busy; EndQueue loads it once the queue empties. An empty
    /// string means nothing is pending.
    /// </summary>
    private             string                              savedLoadScene          = string.Empty;
    /// <summary>
    /// When true at the end of a load, LoadComplete leaves tk2d input disabled. LoadScene sets it
    /// back to false each time a load actually starts.
    /// </summary>
    [HideInInspector]
    public              bool                                inputBlockLoader;

    // Popup queue related stuff
    private             List<BaseQueue>                     queue                   = new List<BaseQueue>();
    /// <summary>
    /// Tweens of the item now showing. EndQueue kills them all, so a finished or skipped item stops
    /// animating its counters.
    /// </summary>
    private             List<Tween>                         queueTweens             = new List<Tween>();
    /// <summary>
    /// Seconds the spend-drops banner stays down after its fixed waits. Each extra
    /// AddSpendDropQueue call adds 0.25 s while the item is pending.
    /// </summary>
    private             float                               spendTime;
    /// <summary>
    /// True from queuing a spend-drops item until its EndQueue. While it is set, new spend calls
    /// extend that item instead of queuing another one.
    /// </summary>
    private             bool                                isSpendingDrops;

    // Blocker-related stuff
    private             string                              blockerID;
    
    // General
    private             bool                                isBannerDown;
    /// <summary>
    /// Set only by the earned, mission and achievement banners, so a click can end them early;
    /// spend and tutorial items never set it.
    /// </summary>
    private             bool                                canSkip;
    /// <summary>
    /// Non-null means the queue is busy. It keeps pointing at a finished Show coroutine until
    /// EndQueue clears it after the banner has risen.
    /// </summary>
    private             Coroutine                           queueCoroutine;
    /// <summary>
    /// The ShowLevelUp coroutine nested inside ShowEarnedDrops, kept so a skip click can stop it
    /// too.
    /// </summary>
    private             Coroutine                           subCoroutine;
    private             int                                 screenshotNumber;

    // System-related stuff
    private             double                              daysUntilRatePopup      = 5;
    /// <summary>
    /// Arguments of the latest ShowShopDialog call, kept so OnCancelShop can open the shop with
    /// them after the guest confirm.
    /// </summary>
    private             QueuedShopCall                      nextShop;

    // Music Management
    private             int                                 CurrGameMusic;
    private             string[]                            GameMusic =             {
        "game-music", "game-music-2", "game-music-3"
    };

    #endregion

    #region Public Properties and Indexers 

    public static PersistantUI instance
    {
        get { return _instance; }
    }

    #endregion

    #region Dimensions

    /// <summary>
    /// ShowLogin with 0 s makes the login elements visible and the defaults invisible at once. The
    /// first instance is kept across scene loads and any later copy is destroyed immediately;
    /// ShowLogin and UpdateStats run before that check, so they also run on a copy that is about to
    /// be destroyed.
    /// </summary>
    private void Awake()
    {
        SetScreenSize(1536, 2048);
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Default the login screen
        ShowLogin(0f);
        UpdateStats();

        // Keep alive forever
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        // Destroy when switching scenes
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    /// <summary>
    /// Runs only on the kept instance, because a copy is destroyed in Awake before Start would run.
    /// Saved preferences override a sound channel only when their key exists.
    /// </summary>
    private void Start()
    {
        // Asks Chartboost to cache a rewarded video at the default location so it is ready when
        // requested.
        Chartboost.cacheRewardedVideo(CBLocation.Default);

        // Make sure offset size is right
        Offset.dimensions = new Vector2(Offset.dimensions.x, FindOffset());

        // The shared sets and the first scene's own; they load before the crossfade's fade-out ends.
        CuriousSound.instance.LoadSounds(new[] { "All", Application.loadedLevelName });
        // PlayMusic picks the track by scene name.
        PlayMusic(Application.loadedLevelName);

        // Load volume levels from preferences
        if (PlayerPrefs.HasKey("sfxVolume"))
        {
            CuriousSound.instance.SetSFXChannelVolume(PlayerPrefs.GetFloat("sfxVolume"));
        }

        if (PlayerPrefs.HasKey("musicVolume"))
        {
            CuriousSound.instance.SetMusicChannelVolume(PlayerPrefs.GetFloat("musicVolume"));
        }

        // Load mute levels from preferences
        if (PlayerPrefs.HasKey("sfxMuted"))
        {
            // Mute flags are stored as strings and read back with Boolean.Parse, which accepts
            // "True" or "False" in any letter case and throws on anything else.
            CuriousSound.instance.SetMuteSFX(Boolean.Parse(PlayerPrefs.GetString("sfxMuted")));
        }

        if (PlayerPrefs.HasKey("musicMuted"))
        {
            CuriousSound.instance.SetMuteMusic(Boolean.Parse(PlayerPrefs.GetString("musicMuted")));
        }
    }

    private void SetScreenSize(int width, int height)
    {
    }

    #endregion

    #region Updates

    /// <summary>
    /// Each frame handles the shortcut keys, the back key, the blocker, the async-load poll and
    /// click-to-skip for the banner queue, in that order.
    /// </summary>
    private void Update()
    {
        // Screen resolution checking
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Space))
        {
            SetScreenSize(1536, 2048);
        }

        if (Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.Space))
        {
            SetScreenSize(768, 1024);
        }

        // Android back button
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // On Android the hardware back button reports as KeyCode.Escape.
            AndroidBack();
        }

        // Global blocker
        UpdateBlocker();

        // Check for async scene loads
        if (asyncLoad != null && asyncLoad.isDone)
        {
            // Cleared before FinishLoad so the finish runs once per load.
            asyncLoad = null;
            FinishLoad();
        }

        // Skip earn/spend drop with a click
        if (queueCoroutine != null && canSkip && Input.GetMouseButtonDown(0))
        {
            // A skip ends the item at once. The nested level-up and the item coroutine are
            // stopped, then EndQueue runs with no type, so none of the spend-specific cleanup
            // runs; the items that set canSkip are never spends.
            if (subCoroutine != null)
            {
                StopCoroutine(subCoroutine);
                subCoroutine = null;
            }

            StopCoroutine(queueCoroutine);
            // Stored in queueCoroutine so the queue stays busy while the banner rises.
            queueCoroutine = StartCoroutine(EndQueue());
        }
    }

    /// <summary>
    /// Ignores the press while tk2d input is disabled, for example during loads and most banners.
    /// </summary>
    private void AndroidBack()
    {
        // make sure there's some input enabled
        if (!tk2dUIManager.Instance.InputEnabled)
        {
            return;
        }

        if (OnAndroidBack != null)
        {
            var calls = OnAndroidBack.GetInvocationList();
            // Only the last subscriber runs, and removing it lets the next press reach the handler
            // added before it. Example: with handlers A then B, the first press runs B, the second
            // runs A and a third does nothing.
            var lastCall = calls[calls.Length - 1] as Action;
            lastCall();

            OnAndroidBack -= lastCall;
        }
    }

    #endregion

    #region Momentary Particles

    /// <summary>
    /// Spawns a one-off particle effect at the given x and y, with no parent and a fixed z of -25.
    /// </summary>
    private void CreatePolygonParticle(Vector3 pos)
    {
        var gameObject = Instantiate(PolygonParticlePrefab);
        gameObject.name = "PolygonParticle";
        gameObject.transform.SetParent(null);
        gameObject.transform.position = new Vector3(pos.x, pos.y, -25);

        var ps = gameObject.GetComponent<ParticleSystem>();

        // destroy object at end of all particle quotas
        var totalDuration = ps.main.duration + ps.main.startLifetime.constant;
        // The lifetime is the emission duration plus the constant start lifetime, so the last
        // particle emitted can still finish; for example, 1 s plus 0.5 s gives 1.5 s. Only the
        // constant part of startLifetime is read.
        Destroy(gameObject, totalDuration);

        // set color
        var main = ps.main;
        main.startColor = CuriousUtilities.GetRGBColor(35, 35, 35, 1);
    }

    #endregion

    #region Blocker

    public void EnableBlocker(string id, string value)
    {
        // blockerID decides what a click does in UpdateBlocker.
        blockerID = id;

        Blocker.SetActive(true);

        var blockerText = Blocker.transform.Find("Text").GetComponent<Text>();
        blockerText.text = value;
    }

    private void UpdateBlocker()
    {
        if (!Blocker.activeSelf)
        {
            return;
        }

        // Any id other than the two cases leaves the blocker up with no click action until
        // DisableBlocker is called.
        if (Input.GetMouseButtonDown(0))
        {
            switch (blockerID)
            {
                case "server-outdated":
                    Application.Quit();
                    break;

                case "client-outdated":
                    Application.OpenURL(
                        "https://play.google.com/store/apps/details?id=com.minotia.smooshlabs");
                    break;
            }
        }
    }

    public void DisableBlocker()
    {
        Blocker.SetActive(false);
    }

    #endregion

    #region Data Check

    /// <summary>
    /// Unity also calls a method with this name in the editor when the component is added or reset.
    /// It shows level 0, level 1 as next, and an empty bar.
    /// </summary>
    public void Reset()
    {
        currLevelText.text = "lv.0";
        nextLevelText.text = "lv.1";
        levelBar.ClipRect = new Rect(0, 0, 0, 1);
    }

    // Resolve values
    public void UpdateStats()
    {
        UpdateDrops();
        UpdateKeys();
        UpdateLevel();
    }

    // Update raw values
    public void UpdateDrops()
    {
        dropText.text = SaveManager.Drops.ToString();
        // The shown count never exceeds MaxCurrency; for example, with a cap of 9999 and 12000
        // drops the label reads 9999.
        if (SaveManager.Drops >= SaveManager.MaxCurrency)
        {
            dropText.text = SaveManager.MaxCurrency.ToString();
        }
    }

    private void AnimateDrops(float animTime, int added)
    {
        // Counts the drop label up from its current text by added over animTime. Parsing the label
        // needs it to hold a plain integer, which UpdateText and UpdateDrops both write.
        var initialDrops = int.Parse(dropText.text);
        var endDrops = initialDrops + added;

        var txt = dropText;
        // The tween drives the captured local, and each update writes it to the label through
        // UpdateText, which applies the cap. It is added to queueTweens so EndQueue can stop it.
        queueTweens.Add(DOTween.To(() => initialDrops, x => initialDrops = x, endDrops, animTime).SetEase(Ease.InOutSine).OnUpdate(
            () =>
            {
                UpdateText(txt, initialDrops);
            }));
    }

    private void UpdateAnimateDrops()
    {
        // Eases the drop label from what it shows to the saved total over 0.25 s. It suits changes
        // already applied to SaveManager, such as spending.
        var initialDrops = int.Parse(dropText.text);
        var endDrops = SaveManager.Drops;

        var txt = dropText;
        queueTweens.Add(DOTween.To(() => initialDrops, x => initialDrops = x, endDrops, 0.25f).SetEase(Ease.InOutSine).OnUpdate(
            () =>
            {
                UpdateText(txt, initialDrops);
            }));
    }

    // Update raw values
    public void UpdateKeys()
    {
        keyText.text = SaveManager.Keys.ToString();
    }

    private void AnimateKeys(float animTime, int added)
    {
        // Same as AnimateDrops for the key label, which has no cap.
        var initialKeys = int.Parse(keyText.text);
        var endKeys = initialKeys + added;

        var txt = keyText;
        queueTweens.Add(DOTween.To(() => initialKeys, x => initialKeys = x, endKeys, animTime).SetEase(Ease.InOutSine).OnUpdate(
            () =>
            {
                UpdateText(txt, initialKeys);
            }));
    }

    private void UpdateAnimateKeys()
    {
        // Same as UpdateAnimateDrops for keys, easing toward SaveManager.Keys.
        var initialKeys = int.Parse(keyText.text);
        var endKeys = SaveManager.Keys;

        var txt = keyText;
        queueTweens.Add(DOTween.To(() => initialKeys, x => initialKeys = x, endKeys, 0.25f).SetEase(Ease.InOutSine).OnUpdate(
            () =>
            {
                UpdateText(txt, initialKeys);
            }));
    }

    // Resolve values
    public void UpdateLevel()
    {
        currLevelText.text = "lv." + SaveManager.Level;
        nextLevelText.text = "lv." + (SaveManager.Level + 1);
        if (SaveManager.Level + 1 > SaveManager.MaxLevel)
        {
            // Past the last level the next-level label reads max.
            nextLevelText.text = "max";
        }
        
        var nextMaximum = SaveManager.GetLevelXP(SaveManager.Level);
        var prevMaximum = SaveManager.GetLevelXP(SaveManager.Level - 1);
        var levelUpLength = nextMaximum - prevMaximum;
        
        var earnedXP = SaveManager.XP - prevMaximum;
        // The bar shows progress between the two thresholds. Example: if GetLevelXP gives 200 for
        // the previous level and 300 for the current one and XP is 250, then (250 − 200) / (300 −
        // 200) clips the bar at 0.5.
        var percent = (float) earnedXP / levelUpLength;

        levelBar.ClipRect = new Rect(0, 0, percent, 1);
    }

    private void ResetBar(int fakeLevel)
    {
        // Shows a given level with an empty bar without reading SaveManager.Level. ShowEarnedDrops
        // uses it for each level crossed while the saved level may already be higher.
        currLevelText.text = "lv." + fakeLevel;
        nextLevelText.text = "lv." + (fakeLevel + 1);
        if (fakeLevel + 1 > SaveManager.MaxLevel)
        {
            nextLevelText.text = "max";
        }
        levelBar.ClipRect = new Rect(0, 0, 0, 1);
    }
    
    #endregion

    #region Add Task Queue

    private void ClearPopups()
    {
        // Hides every banner and the loader, so each Show method can then turn on only its own.
        Loader.SetActive(false);
        SpendDrops.SetActive(false);
        SpendKeys.SetActive(false);
        EarnedDrops.SetActive(false);
        EarnedKeys.SetActive(false);
        LevelUp.SetActive(false);
        MissionComplete.SetActive(false);
        AchievementEarned.SetActive(false);
    }

    // Spending drops
    public void AddSpendDropQueue()
    {
        // Spends are merged. While one spend-drops item is queued or showing, another call only
        // adds 0.25 s to its time and starts a new 0.25 s tween toward the saved total. Example:
        // three calls in a row leave one item with spendTime 0.5 + 0.25 + 0.25 = 1.0.
        if (isSpendingDrops)
        {
            spendTime += 0.250f;
            UpdateAnimateDrops();
        }
        else
        {
            isSpendingDrops = true;
            spendTime = 0.5f;
            queue.Add(new SpendDropsQueue());

            // Starts the queue only when nothing is running; otherwise EndQueue reaches this item
            // later. The Count test always passes right after an Add.
            if (queue.Count > 0 && queueCoroutine == null)
            {
                NextQueue();
            }
        }
    }

    // Spending keys
    public void AddSpendKeyQueue()
    {
        // Spend-key items are not merged; each call queues its own banner.
        queue.Add(new SpendKeysQueue());

        if (queue.Count > 0 && queueCoroutine == null)
        {
            NextQueue();
        }
    }

    // Earning drops
    public void AddEarnDropQueue(int reward, int oldLevel, int oldXP)
    {
        // oldLevel and oldXP are the values before the reward, so the banner can replay the bar
        // and any level-ups from there.
        queue.Add(new EarnedDropsQueue(reward, oldLevel, oldXP));

        if (queue.Count > 0 && queueCoroutine == null)
        {
            NextQueue();
        }
    }

    // Earning keys
    public void AddEarnKeyQueue(int reward)
    {
        queue.Add(new EarnedKeysQueue(reward));

        if (queue.Count > 0 && queueCoroutine == null)
        {
            NextQueue();
        }
    }

    // Mission progress + complete
    public void AddMissionQueue(int missionid, string type, int previous, int current, int required)
    {
        // If it hasn't progressed whatsoever, not going to bother
        if (previous >= required)
        {
            // An item already complete before this change is dropped. previous is not compared
            // with current, so an item with no new progress still shows.
            return;
        }

        queue.Add(new MissionQueue(missionid, type, previous, current, required));

        if (queue.Count > 0 && queueCoroutine == null)
        {
            NextQueue();
        }
    }

    // Earning achievements
    public void AddAchievementQueue(string title, string body)
    {
        queue.Add(new AchievementQueue(title, body));

        if (queue.Count > 0 && queueCoroutine == null)
        {
            NextQueue();
        }
    }

    // Tutorials
    public void AddLazloQueue(string tag, List<AnimationQueue> animQueue)
    {
        queue.Add(new LazloQueue(tag, animQueue));

        if (queue.Count > 0 && queueCoroutine == null)
        {
            NextQueue();
        }
    }
    #endregion

    #region Queue Management

    private void NextQueue()
    {
        // Takes the head item and starts the Show coroutine that matches its type. Callers ensure
        // the list is not empty, since reading index 0 of an empty list throws.
        var sd = queue[0] as SpendDropsQueue;
        var sk = queue[0] as SpendKeysQueue;
        var ed = queue[0] as EarnedDropsQueue;
        var ek = queue[0] as EarnedKeysQueue;
        var mp = queue[0] as MissionQueue;
        var am = queue[0] as AchievementQueue;
        var la = queue[0] as LazloQueue;

        queue.RemoveAt(0);
        // The previous item's tweens were already killed in EndQueue; this only drops the
        // references.
        queueTweens.Clear();

        if (sd != null)
        {
            queueCoroutine = StartCoroutine(ShowSpendDrops(sd));
        }

        if (sk != null)
        {
            queueCoroutine = StartCoroutine(ShowSpendKeys(sk));
        }

        if (ed != null)
        {
            queueCoroutine = StartCoroutine(ShowEarnedDrops(ed));
        }

        if (ek != null)
        {
            queueCoroutine = StartCoroutine(ShowEarnedKeys(ek));
        }

        if (mp != null)
        {
            queueCoroutine = StartCoroutine(ShowMissionProgress(mp));
        }

        if (am != null)
        {
            queueCoroutine = StartCoroutine(ShowAchievementEarned(am));
        }

        if (la != null)
        {
            queueCoroutine = StartCoroutine(ShowLazloAnimation(la));
        }
    }

    private IEnumerator EndQueue(string type = null)
    {
        // type selects extra cleanup. "SpendDrops" ends spend merging and "SpendKeys" fires
        // OnSpendKeyQueueComplete; other values, including "EarnKeys" and "EarnDrops", add
        // nothing.
        canSkip = false;
        subCoroutine = null;
        // Tweens are killed first, so the counters stop where they are. UpdateStats syncs them
        // with SaveManager only once the whole queue is empty.
        foreach (var tween in queueTweens)
        {
            tween.Kill();
        }

        ConfettiParticles.Stop(true);
        queueTweens.Clear();

        if (isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-up", CuriousSoundSFX.All);
        }
        isBannerDown = false;

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(0, 0.25f).SetEase(Ease.OutSine);
        }

        // Waits for the banner to finish rising before resetting the animators and starting the
        // next item. The queue stays busy until then, so an item added meanwhile waits its turn.
        yield return new WaitForSeconds(0.25f);
        queueCoroutine = null;

        // Resets the rain animators, which ShowSpendDrops restarts at random frames.
        foreach (var anim in SpendDrops.GetComponentsInChildren<tk2dSpriteAnimator>(true))
        {
            anim.StopAndResetFrame();
        }

        // Input comes back between items even when another one follows. The next earned, mission,
        // achievement or tutorial item turns it off again.
        tk2dUIManager.Instance.InputEnabled = true;

        if (type == "SpendDrops")
        {
            isSpendingDrops = false;
        }

        if (type == "SpendKeys")
        {
            if (OnSpendKeyQueueComplete != null)
            {
                OnSpendKeyQueueComplete();
            }

            OnSpendKeyQueueComplete = null;
        }

        if (queue.Count > 0)
        {
            NextQueue();
        }
        else
        {
            UpdateStats();
            // A deferred scene load runs only when no OnQueueComplete handler is set. Otherwise
            // the handler runs and the saved scene stays in savedLoadScene.
            if (OnQueueComplete == null && !string.IsNullOrEmpty(savedLoadScene))
            {
                // queueCoroutine is already null and subCoroutine was cleared at the top, so
                // LoadScene goes ahead instead of deferring again.
                LoadScene(savedLoadScene);
            }

            if (OnQueueComplete != null)
            {
                OnQueueComplete();
            }

            OnQueueComplete = null;
        }
    }

    #endregion

    #region Queue Tasks

    private IEnumerator ShowSpendKeys(SpendKeysQueue item)
    {
        var keycard = SpendKeys.transform.Find("Keycard");
        var mask = SpendKeys.transform.Find("Mask");

        // The keycard starts just right of the left anchor at scale zero, and the mask sits just
        // inside the right anchor.
        keycard.SetLocalPosX(LeftAnchor.transform.localPosition.x + 100);
        keycard.SetLocalPosY(0);
        mask.SetLocalPosX(RightAnchor.transform.localPosition.x - 100);
        keycard.localScale = Vector3.zero;

        ClearPopups();
        SpendKeys.SetActive(true);
        
        if (!isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
        }
        isBannerDown = true;

        SpendKeys.transform.SetLocalPosY(FindOffset());
        // The banner sits right under the top inset. The pulldowns drop 216 units plus that inset,
        // which is shorter than the 365-unit drop of the larger banners.
        var downOffset = 216 + FindOffset();

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
        }

        yield return new WaitForSeconds(0.250f);

        CuriousSound.instance.PlaySound("key-unlock-banner-slide", CuriousSoundSFX.All);
        UpdateAnimateKeys();

        // First the card pops out over 0.25 s: right to 200 past the left anchor, up to 108 and up
        // to full scale.
        queueTweens.Add(keycard.DOLocalMoveX(LeftAnchor.transform.localPosition.x + 200, 0.25f).SetEase(Ease.OutBack));
        queueTweens.Add(keycard.DOLocalMoveY(108, 0.25f).SetEase(Ease.OutBack));
        queueTweens.Add(keycard.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack));
        // After that 0.25 s pop, the card slides linearly to 150 past the mask over 0.5 s. Its
        // KeycardSpawner is enabled only while it slides.
        queueTweens.Add(keycard.DOLocalMoveX(mask.localPosition.x + 150, 0.5f).SetEase(Ease.Linear)
                               .SetDelay(0.25f).OnStart(EnableKeycard).OnComplete(DisableKeycard));

        // 0.75 s covers the pop and the slide.
        yield return new WaitForSeconds(0.75f);

        StartCoroutine(EndQueue("SpendKeys"));
    }

    private void EnableKeycard()
    {
        var comp = SpendKeys.transform.Find("Keycard").GetComponent<KeycardSpawner>();
        comp.enabled = true;
    }

    private void DisableKeycard()
    {
        var comp = SpendKeys.transform.Find("Keycard").GetComponent<KeycardSpawner>();
        comp.enabled = false;
    }

    private IEnumerator ShowSpendDrops(SpendDropsQueue item)
    {
        ClearPopups();
        SpendDrops.SetActive(true);
        
        foreach (var spin in SpendDrops.GetComponentsInChildren<tk2dSpriteAnimator>(true))
        {
            // Each animator starts at a random frame of the rain_drops clip so the drops do not
            // move in step.
            spin.PlayFromFrame(UnityEngine.Random.Range(0, spin.GetClipByName("rain_drops").frames.Length));
        }

        foreach (var sprite in SpendDrops.GetComponentsInChildren<tk2dSprite>(true))
        {
            var gameObjID = sprite.gameObject.GetInstanceID();
            // Tweens are tagged with the sprite's instance id, so killing by that id stops any
            // fade still running from an earlier spend before a new fade starts from alpha 0.
            DOTween.Kill(gameObjID);
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
            queueTweens.Add(
                DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 1, 0.25f).SetDelay(0.15f).SetEase(Ease.InSine)
                       .SetId(sprite.gameObject.GetInstanceID()));
        }

        if (!isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
        }
        isBannerDown = true;

        SpendDrops.transform.SetLocalPosY(FindOffset());
        var downOffset = 216 + FindOffset();

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
        }

        yield return new WaitForSeconds(0.25f);

        CuriousSound.instance.PlaySound("rain-drops", CuriousSoundSFX.All);
        UpdateAnimateDrops();
        yield return new WaitForSeconds(0.5f);

        // The fixed waits total 0.75 s. The loop then keeps the banner down for spendTime, which
        // later spend calls can still raise while it counts down.
        while (spendTime > 0)
        {
            spendTime -= Time.deltaTime;
            yield return 0;
        }

        StartCoroutine(EndQueue("SpendDrops"));
    }

    private IEnumerator ShowEarnedKeys(EarnedKeysQueue item)
    {
        canSkip = true;
        // Input stays off until EndQueue. The first 0.25 s lets the previous banner finish rising.
        tk2dUIManager.Instance.InputEnabled = false;
        yield return new WaitForSeconds(0.25f);

        #region Setup
        var earned = item.reward;

        var txt = EarnedKeys.transform.Find("Text").GetComponent<Text>();
        // The banner's own counter starts at the full reward.
        UpdateText(txt, earned);

        ClearPopups();

        EarnedKeys.SetActive(true);
        
        if (!isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
        }
        isBannerDown = true;

        EarnedKeys.transform.SetLocalPosY(FindOffset());
        var downOffset = 365 + FindOffset();

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
        }

        yield return new WaitForSeconds(0.5f);
        CuriousSound.instance.PlaySound("gain-keys", CuriousSoundSFX.All);
        #endregion

        var initialEarned = earned;

        var animTime = 1f;
        // The banner count runs from the reward down to 0 while AnimateKeys raises the key counter
        // by the same amount over the same second.
        queueTweens.Add(DOTween.To(() => initialEarned, x => initialEarned = x, 0, animTime).SetEase(Ease.InOutSine).OnUpdate(
            () =>
            {
                UpdateText(txt, initialEarned);
            }));

        AnimateKeys(animTime, earned);
        yield return new WaitForSeconds(animTime);

        StartCoroutine(EndQueue("EarnKeys"));
    }

    private IEnumerator ShowEarnedDrops(EarnedDropsQueue item)
    {
        canSkip = true;
        tk2dUIManager.Instance.InputEnabled = false;
        yield return new WaitForSeconds(0.25f);

        #region Setup
        var earned = item.reward;

        var txt = EarnedDrops.transform.Find("Text").GetComponent<Text>();
        UpdateText(txt, earned);

        ClearPopups();

        EarnedDrops.SetActive(true);
        
        if (!isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
        }
        isBannerDown = true;

        EarnedDrops.transform.SetLocalPosY(FindOffset());
        var downOffset = 365 + FindOffset();

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
        }

        yield return new WaitForSeconds(0.5f);
        #endregion

        // The reward is spent level by level. usedXP is how much of it has already been added to
        // oldXP.
        var usedXP = 0;
        while (earned > 0)
        {
            var currentEarned = 0;
            var initialEarned = earned;
            var nextLevelXP = SaveManager.GetLevelXP(item.oldLevel);
            var prevLevelXP = SaveManager.GetLevelXP(item.oldLevel - 1);

            // Can earn more but have not earned enough to level up
            while (earned > 0 && usedXP + item.oldXP < nextLevelXP)
            {
                // Moves one point at a time until the reward runs out or oldXP plus usedXP reaches
                // the next threshold. Example: oldXP 180, threshold 200 and a reward of 50 give 20
                // used, 30 left and currentEarned 20.
                earned--;
                usedXP++;
                currentEarned++;
            }
            
            CuriousSound.instance.PlaySound("gain-xp-drops", CuriousSoundSFX.All);

            var animTime = 1f;
            // The banner count eases from the amount left before this step to the amount left
            // after it, while the drop counter grows by the part used.
            queueTweens.Add(DOTween.To(() => initialEarned, x => initialEarned = x, earned, animTime).SetEase(Ease.InOutSine).OnUpdate(
                () =>
                {
                    UpdateText(txt, initialEarned);
                }));

            AnimateDrops(animTime, currentEarned);

            // The bar moves only below the last level. Continuing the example with a previous
            // threshold of 100, (20 + 180 − 100) / (200 − 100) fills it to 1.
            if (item.oldLevel < SaveManager.MaxLevel)
            {
                var totalLevelXP = nextLevelXP - prevLevelXP;
                var earnedLevelXP = usedXP + item.oldXP - prevLevelXP;
                var percent = (float) earnedLevelXP / totalLevelXP;
                queueTweens.Add(DOTween.To(() => levelBar.ClipRect, x => levelBar.ClipRect = x, new Rect(0, 0, percent, 1), animTime).SetEase(Ease.InOutSine));
            }

            yield return new WaitForSeconds(animTime);

            // Reaching the threshold raises the level stored in the item itself. The bar is
            // emptied for the new level, and ShowLevelUp is awaited before the next step reads the
            // new thresholds.
            if (usedXP + item.oldXP >= nextLevelXP)
            {
                item.oldLevel++;
                if (item.oldLevel <= SaveManager.MaxLevel)
                {
                    ResetBar(item.oldLevel);
                    // Stored so that a skip click can stop the level-up together with this
                    // coroutine.
                    subCoroutine = StartCoroutine(ShowLevelUp(item.oldLevel, earned));
                    yield return subCoroutine;
                }
            }
        }

        StartCoroutine(EndQueue("EarnDrops"));
    }

    private IEnumerator ShowLevelUp(int value, int remaining)
    {
        // The earned-drops banner goes up before the level-up banner comes down.
        if (isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-up", CuriousSoundSFX.All);
        }
        isBannerDown = false;

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(0, 0.25f).SetEase(Ease.OutSine);
        }

        yield return new WaitForSeconds(0.25f);

        // Resets x, since an earlier level-up with an unlock left the banner slid to the left.
        LevelUp.transform.SetLocalPosX(0);
        var levelSprite = LevelUp.transform.Find("Level").GetComponent<tk2dSprite>();
        var levelBGSprite = LevelUp.transform.Find("Level/BG").GetComponent<tk2dSprite>();
        var levelUpText = LevelUp.transform.Find("Text").GetComponent<Text>();
        var levelText = LevelUp.transform.Find("Level/Text").GetComponent<Text>();

        UpdateText(levelText, value);

        #region Skin / Theme Box
        var unlockedItem = SaveManager.GetJSONUnlockedItem(value);
        // A null value means nothing unlocks at this level; the title is then empty and the icon
        // is hidden below.
        var localizedTitle = unlockedItem.value == null ? string.Empty : CuriousLocalization.GetLocalizedString(unlockedItem.category.ToLower(), unlockedItem.value["id"].AsInt);

        var spriteBG = LevelUp.transform.Find("Mechanic").GetComponent<tk2dSlicedSprite>();
        var spriteIcon = LevelUp.transform.Find("Mechanic/Icon").GetComponent<tk2dSprite>();
        var sprite = LevelUp.transform.Find("Mechanic/Icon").GetComponent<tk2dSpriteFromTexture>();

        // The icon texture comes from Resources under Textures/category/key. It is loaded even
        // when nothing unlocks, and its renderer is disabled then.
        sprite.texture = Resources.Load<Texture2D>("Textures/" + unlockedItem.category + "/" + unlockedItem.key);
        sprite.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
        sprite.spriteCollectionSize.pixelsPerMeter = 1;
        sprite.ForceBuild();

        // Decals show the theme color behind a faint black icon; other categories show the theme
        // color on the icon over a dark background.
        if (unlockedItem.category == "Decals")
        {
            spriteBG.color = SaveManager.ThemeColor;
            spriteIcon.color = CuriousUtilities.GetRGBColor(0, 0, 0, 0.2f);
        }
        else
        {
            spriteBG.color = CuriousUtilities.GetRGBColor(35, 35, 35, 1);
            spriteIcon.color = SaveManager.ThemeColor;
        }

        var isUnlocking = unlockedItem.value != null;
        sprite.GetComponent<Renderer>().enabled = isUnlocking;

        #endregion

        ClearPopups();
        LevelUp.SetActive(true);

        var title = LevelUp.transform.Find("Mechanic/Title").GetComponent<Text>();
        var body = LevelUp.transform.Find("Mechanic/Body").GetComponent<Text>();

        // Without an unlock, the title and body keep their old text but stay fully transparent.
        if (isUnlocking)
        {
            title.text = localizedTitle.ToUpper();
            body.text = CuriousLocalization.GetLocalizedString("progress/now-available", -1);
        }

        levelSprite.color = CuriousUtilities.SetAlpha(levelSprite.color, 1);
        levelBGSprite.color = CuriousUtilities.SetAlpha(levelBGSprite.color, 1);
        levelUpText.color = CuriousUtilities.SetAlpha(levelUpText.color, 1);
        levelText.color = CuriousUtilities.SetAlpha(levelText.color, 1);

        title.color = CuriousUtilities.SetAlpha(title.color, 0);
        body.color = CuriousUtilities.SetAlpha(body.color, 0);

        if (!isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
        }
        isBannerDown = true;

        LevelUp.transform.SetLocalPosY(FindOffset());
        var downOffset = 365 + FindOffset();

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
        }

        CuriousSound.instance.PlaySound("level-up", CuriousSoundSFX.All);
        ConfettiParticles.Play();

        // The level banner shows for 2.5 s. With an unlock it then slides 1210 units left over 0.5
        // s, fading the level out and the title and body in, and holds so the reveal lasts 4 s in
        // total.
        yield return new WaitForSeconds(2.5f);

        if (isUnlocking)
        {
            CuriousSound.instance.PlaySound("banner-slide-transition", CuriousSoundSFX.All);
            var animTime = 0.5f;
            LevelUp.transform.DOLocalMoveX(-1210, animTime).SetEase(Ease.InOutCubic);
            DOTween.ToAlpha(() => levelSprite.color, x => levelSprite.color = x, 0, animTime).SetEase(
                Ease.InOutCubic);
            DOTween.ToAlpha(() => levelBGSprite.color, x => levelBGSprite.color = x, 0, animTime).SetEase(
                Ease.InOutCubic);
            DOTween.ToAlpha(() => levelUpText.color, x => levelUpText.color = x, 0, animTime).SetEase(Ease.InOutCubic);
            DOTween.ToAlpha(() => levelText.color, x => levelText.color = x, 0, animTime).SetEase(Ease.InOutCubic);
            DOTween.ToAlpha(() => title.color, x => title.color = x, 1, animTime).SetEase(Ease.InOutCubic);
            DOTween.ToAlpha(() => body.color, x => body.color = x, 1, animTime).SetEase(Ease.InOutCubic);

            yield return new WaitForSeconds(animTime);

            CuriousSound.instance.PlaySound("gain-block", CuriousSoundSFX.All);
            yield return new WaitForSeconds(4f - animTime);
        }

        // If some reward is left, the banner goes up and comes back down showing the earned-drops
        // view, so ShowEarnedDrops can carry on.
        if (remaining > 0)
        {
            if (isBannerDown)
            {
                CuriousSound.instance.PlaySound("banner-slide-up", CuriousSoundSFX.All);
            }
            isBannerDown = false;

            foreach (var t in Pulldown)
            {
                t.DOLocalMoveY(0, 0.25f).SetEase(Ease.OutSine);
            }

            yield return new WaitForSeconds(0.25f);

            ClearPopups();
            EarnedDrops.SetActive(true);
            
            if (!isBannerDown)
            {
                CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
            }
            isBannerDown = true;

            LevelUp.transform.SetLocalPosY(FindOffset());
            downOffset = 365 + FindOffset();

            foreach (var t in Pulldown)
            {
                t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
            }

            yield return new WaitForSeconds(0.25f);
        }
    }

    private IEnumerator ShowMissionProgress(MissionQueue item)
    {
        canSkip = true;
        tk2dUIManager.Instance.InputEnabled = false;
        // Like the other earned banners, it disables input and can be skipped by a click.
        yield return new WaitForSeconds(0.25f);
        
        var title = MissionComplete.transform.Find("Box/Title").GetComponent<Text>();
        var body = MissionComplete.transform.Find("Box/Body").GetComponent<Text>();

        title.text = CuriousLocalization.GetLocalizedString("progress/mission-progress", -1);
        body.text = CuriousLocalization.GetLocalizedString(item.type + "-missions", item.missionid);

        // Both fractions are clamped to 1. Example: previous 3 of 4 starts at 75%, and current 5
        // of 4 animates to 100% and switches to the complete view.
        var prevPercent = (float) item.previous / item.required;
        if (prevPercent >= 1)
        {
            prevPercent = 1;
        }

        SetPercent(prevPercent);

        ClearPopups();
        MissionComplete.SetActive(true);
        
        if (!isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
        }
        isBannerDown = true;

        MissionComplete.transform.SetLocalPosY(FindOffset());
        var downOffset = 365 + FindOffset();

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
        }

        yield return new WaitForSeconds(0.75f);

        CuriousSound.instance.PlaySound("gain-mission-progress", CuriousSoundSFX.All);
        var percent = (float) item.current / item.required;
        if (percent >= 1)
        {
            percent = 1;
        }

        // AnimatePercent is called on every update of this 1 s tween, which is tracked so a skip
        // can stop it.
        queueTweens.Add(DOVirtual.Float(prevPercent, percent, 1, AnimatePercent).SetEase(Ease.OutSine));

        // The 0.75 s lead-in plus 3 s leaves the finished bar on screen for about 2 s.
        yield return new WaitForSeconds(3f);

        StartCoroutine(EndQueue());
    }

    private IEnumerator ShowAchievementEarned(AchievementQueue item)
    {
        canSkip = true;
        tk2dUIManager.Instance.InputEnabled = false;
        yield return new WaitForSeconds(0.25f);
        var title = AchievementEarned.transform.Find("Achievement/Text/Title").GetComponent<Text>();
        var body = AchievementEarned.transform.Find("Achievement/Text/Body").GetComponent<Text>();

        title.text = item.title;
        body.text = item.body;

        ClearPopups();
        AchievementEarned.SetActive(true);

        if (!isBannerDown)
        {
            CuriousSound.instance.PlaySound("banner-slide-down", CuriousSoundSFX.All);
        }
        isBannerDown = true;

        AchievementEarned.transform.SetLocalPosY(FindOffset());
        var downOffset = 365 + FindOffset();

        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(-downOffset, 0.25f).SetEase(Ease.InSine);
        }

        yield return new WaitForSeconds(0.25f);

        CuriousSound.instance.PlaySound("gain-achievement", CuriousSoundSFX.All);
        yield return new WaitForSeconds(2f);

        StartCoroutine(EndQueue());
    }

    private IEnumerator ShowLazloAnimation(LazloQueue item)
    {
        // Check if it's already been seen
        if (!string.IsNullOrEmpty(item.tutorialTag))
        {
            // A tagged tutorial plays only the first time and is marked seen before it plays. An
            // empty or null tag always plays. canSkip stays false, so clicks cannot cut it short.
            if (SaveManager.CheckTutorialSeen(item.tutorialTag))
            {
                StartCoroutine(EndQueue());
                yield break;
            }

            SaveManager.AddTutorialSeen(item.tutorialTag); // save that this has been seen!
        }

        tk2dUIManager.Instance.InputEnabled = false;
        yield return new WaitForSeconds(0.25f);

        LazloController.instance.PlayAnimationQueue(item.queue);
        // Polls once per frame until the controller reports that its queue has finished.
        while (LazloController.instance.GetIsAnimating())
        {
            yield return 0;
        }

        StartCoroutine(EndQueue());
    }

    private void AnimatePercent(float percent)
    {
        var title = MissionComplete.transform.Find("Box/Title").GetComponent<Text>();
        var pText = MissionComplete.transform.Find("Box/Percent").GetComponent<Text>();
        var fill = MissionComplete.transform.Find("Box/Fill");
        var completeIcon = MissionComplete.transform.Find("Box/CheckIcon").gameObject;
        // Example: 0.456 gives 45% and a fill scale of 0.456; 1.0 gives 100 and the complete view.
        var currPercent = Mathf.FloorToInt(percent * 100);
        if (currPercent >= 100)
        {
            // The completion sound plays only while the percent label is still visible, which is
            // on the first update that reaches 100, because that same update hides the label.
            if (pText.gameObject.activeSelf)
            {
                CuriousSound.instance.PlaySound("gain-mission-complete", CuriousSoundSFX.All);
            }

            title.text = CuriousLocalization.GetLocalizedString("progress/mission-complete", -1);
            pText.gameObject.SetActive(false);
            fill.SetScaleY(1);
            completeIcon.SetActive(true);
        }
        else
        {
            title.text = CuriousLocalization.GetLocalizedString("progress/mission-progress", -1);
            pText.gameObject.SetActive(true);
            pText.text = currPercent + "%";
            fill.SetScaleY(percent);
            completeIcon.SetActive(false);
        }
    }

    private void SetPercent(float percent)
    {
        var title = MissionComplete.transform.Find("Box/Title").GetComponent<Text>();
        var pText = MissionComplete.transform.Find("Box/Percent").GetComponent<Text>();
        var fill = MissionComplete.transform.Find("Box/Fill");
        var completeIcon = MissionComplete.transform.Find("Box/CheckIcon").gameObject;
        // Same display as AnimatePercent without the sound, used to set the starting value before
        // the banner drops.
        var currPercent = Mathf.FloorToInt(percent * 100);
        if (currPercent >= 100)
        {
            title.text = CuriousLocalization.GetLocalizedString("progress/mission-complete", -1);
            pText.gameObject.SetActive(false);
            fill.SetScaleY(1);
            completeIcon.SetActive(true);
        }
        else
        {
            title.text = CuriousLocalization.GetLocalizedString("progress/mission-progress", -1);
            pText.gameObject.SetActive(true);
            pText.text = currPercent + "%";
            fill.SetScaleY(percent);
            completeIcon.SetActive(false);
        }
    }

    private void UpdateText(Text txt, int value)
    {
        txt.text = value.ToString();

        // Only the drop label is capped at MaxCurrency; other labels show the raw value.
        if (txt == dropText && value >= SaveManager.MaxCurrency)
        {
            dropText.text = SaveManager.MaxCurrency.ToString();
        }
    }

    #endregion

    #region Misc Functions

    // Scales offset to match aspect ratio
    public float FindOffset()
    {
        // Top inset in pixels: the absolute Y offset of the top camera anchor.
        return Mathf.Abs(TopAnchor.AnchorOffsetPixels.y);
    }

    // Scales offset to match aspect ratio
    public float FindHeight()
    {
        // Screen height from the top anchor's Y, doubled and rounded up; for example, an anchor at
        // 1023.6 gives 2048.
        return Mathf.Ceil(TopAnchor.transform.localPosition.y * 2);
    }

    #endregion

    #region Load Management
    private void StartLoadAnimation()
    {
        // The loader animation loops at double speed until StopLoadAnimation.
        fateLoader.timeScale = 2f;
        fateLoader.Play("loading", FateLoopType.Loop);
    }

    private void StopLoadAnimation()
    {
        fateLoader.Stop();
    }

    // Main call used to start loading a scene
    public void LoadScene(string value)
    {
        // Clearing first means only the latest deferred request is kept. While a banner item or
        // level-up runs, the scene is saved here and EndQueue loads it once the queue empties.
        savedLoadScene = string.Empty;
        if (queueCoroutine != null || subCoroutine != null)
        {
            savedLoadScene = value;
            return;
        }

        inputBlockLoader = false;
        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagScreen(value);
        }

        // Back handlers and network callbacks are dropped, so none from before the change runs
        // during or after the load.
        OnAndroidBack = null;
        NetworkManager.instance.ClearAllCallbacks();

        StartLoadAnimation();
        tk2dUIManager.Instance.InputEnabled = false;

        ClearPopups();

        Loader.SetActive(true);

        var loaderBg = Loader.GetComponent<tk2dSlicedSprite>();
        // The cover spans the full height plus the inset at both ends.
        loaderBg.dimensions = new Vector2(loaderBg.dimensions.x, FindHeight() + FindOffset() * 2);

        fateLoader.transform.SetLocalPosY(FindHeight() * 0.5f);

        CuriousSound.instance.PlaySound("screen-transition-down", CuriousSoundSFX.All);

        // The covers slide down to the full height plus inset, less 85, after a 0.25 s delay. Only
        // the first transform's tween continues the load when it completes, so sound loading
        // starts once.
        var downOffset = FindHeight() + FindOffset();

        var c = 0;
        foreach (var t in Pulldown)
        {
            if (c == 0)
            {
                t.DOLocalMoveY(-downOffset + 85, 0.25f).SetEase(Ease.InOutSine).SetDelay(0.25f).OnComplete(StartLoadingSounds);
            }
            else
            {
                t.DOLocalMoveY(-downOffset + 85, 0.25f).SetEase(Ease.InOutSine).SetDelay(0.25f);
            }

            c++;
        }

        // Read before the new level loads, so it still names the scene being left.
        prevLoadScene = Application.loadedLevelName;
        currLoadScene = value;
    }

    private void StartLoadingSounds()
    {
        // Loads the sound set named after the target scene, then waits for CuriousSound's
        // deferred-load event.
        CuriousSound.instance.LoadSounds(new[] { currLoadScene });
        CuriousSound.instance.OnDeferredLoadComplete += LoadSoundsComplete;
    }

    private void LoadSoundsComplete()
    {
        // Unsubscribed at once, so it runs only once per load.
        CuriousSound.instance.OnDeferredLoadComplete -= LoadSoundsComplete;
        PlayMusic(currLoadScene);

        StartCoroutine(LoadNext(currLoadScene));
    }

    private void PlayMusic(string value)
    {
        // Game uses editor music while a level is being tested and the rotating game tracks
        // otherwise; Create uses editor music; every other scene uses menu music.
        switch (value)
        {
            case "Game":
                if (SaveManager.TestingLevel)
                {
                    CuriousSound.instance.ClearMusicCallbacks();
                    CuriousSound.instance.PlayMusicCrossFade("editor-music", 1f, 1f, 1f);
                }
                else
                {
                    PlayGameMusic();
                }
                break;

            case "Create":
                CuriousSound.instance.ClearMusicCallbacks();
                CuriousSound.instance.PlayMusicCrossFade("editor-music", 1f, 1f, 1f);
                break;

            default:
                CuriousSound.instance.ClearMusicCallbacks();
                CuriousSound.instance.PlayMusicCrossFade("menu-music", 1f, 1f, 1f);
                break;
        }
    }

    private void PlayGameMusic()
    {
        var musicSource = CuriousSound.instance.GetMusicSource();
        // A game track that is already playing is kept, so the rotation carries on across loads
        // instead of restarting.
        if (musicSource != null && musicSource.clip != null && musicSource.clip.name.Contains("game-music"))
        {
            return;
        }

        GameMusicComplete();
    }

    private void GameMusicComplete()
    {
        CuriousSound.instance.ClearMusicCallbacks();
        // Passing itself as the end callback makes each finished track start the next one.
        CuriousSound.instance.PlayMusicCrossFade(GameMusic[CurrGameMusic], 1f, 1f, 1f, false, GameMusicComplete);

        NextMusic();
    }

    private void NextMusic()
    {
        // Steps through the three tracks: 0, 1, 2, then back to 0.
        CurrGameMusic++;
        if (CurrGameMusic > GameMusic.Length - 1)
        {
            CurrGameMusic = 0;
        }
    }

    private IEnumerator LoadNext(string value)
    {
        // Login fades the login elements in; any other scene fades the default elements in.
        switch (value)
        {
            case "Login":
                ShowLogin();
                break;

            default:
                ShowDefaults();
                break;
        }

        // The 1 s wait covers the crossfade of 0.5 s out and 0.5 s in before the async load
        // starts; Update then polls it.
        yield return new WaitForSeconds(1f);

        asyncLoad = Application.LoadLevelAsync(value);
    }

    private void FinishLoad()
    {
        // Raises the covers once the new scene has loaded.
        CuriousSound.instance.PlaySound("screen-transition-up", CuriousSoundSFX.All);
        foreach (var t in Pulldown)
        {
            t.DOLocalMoveY(0, 0.25f).SetEase(Ease.InOutSine);
        }

        StartCoroutine(LoadComplete());
    }

    private IEnumerator LoadComplete()
    {
        yield return new WaitForSeconds(0.5f);

        // Input is allowed again unless a banner item is running, which restores it itself in
        // EndQueue, or inputBlockLoader is set.
        StopLoadAnimation();
        if (queueCoroutine == null && !inputBlockLoader)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
    }
    #endregion

    #region Hides and Shows
    private void ShowDefaults(float animTime = 0.5f)
    {
        Text[] txts = null;
        tk2dSprite[] sprites = null;
        tk2dClippedSprite[] cSprites = null;

        // Defaults fade to full alpha after a delay of animTime, and Login fades to zero at once,
        // so one fades out before the other fades in; with 0.5 s the switch takes 1 s.
        foreach (var d in Defaults)
        {
            txts = d.GetComponentsInChildren<Text>(true);
            sprites = d.GetComponentsInChildren<tk2dSprite>(true);
            cSprites = d.GetComponentsInChildren<tk2dClippedSprite>(true);

            foreach (var txt in txts)
            {
                DOTween.ToAlpha(() => txt.color, x => txt.color = x, 1, animTime).SetEase(Ease.OutCubic).SetDelay(animTime);
            }

            foreach (var sprite in sprites)
            {
                DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 1, animTime).SetEase(Ease.OutCubic).SetDelay(animTime);
            }

            foreach (var sprite in cSprites)
            {
                DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 1, animTime).SetEase(Ease.OutCubic).SetDelay(animTime);
            }
        }

        txts = Login.GetComponentsInChildren<Text>(true);
        sprites = Login.GetComponentsInChildren<tk2dSprite>(true);
        cSprites = Login.GetComponentsInChildren<tk2dClippedSprite>(true);

        foreach (var txt in txts)
        {
            DOTween.ToAlpha(() => txt.color, x => txt.color = x, 0, animTime).SetEase(Ease.OutCubic);
        }

        foreach (var sprite in sprites)
        {
            DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, animTime).SetEase(Ease.OutCubic);
        }

        foreach (var sprite in cSprites)
        {
            DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, animTime).SetEase(Ease.OutCubic);
        }
    }

    private void ShowLogin(float animTime = 0.5f)
    {
        Text[] txts = null;
        tk2dSprite[] sprites = null;
        tk2dClippedSprite[] cSprites = null;

        // Mirror of ShowDefaults: Defaults fade out at once and Login fades in after animTime.
        // With 0 s both happen on the next tween update.
        foreach (var d in Defaults)
        {
            txts = d.GetComponentsInChildren<Text>(true);
            sprites = d.GetComponentsInChildren<tk2dSprite>(true);
            cSprites = d.GetComponentsInChildren<tk2dClippedSprite>(true);

            foreach (var txt in txts)
            {
                DOTween.ToAlpha(() => txt.color, x => txt.color = x, 0, animTime).SetEase(Ease.OutCubic);
            }

            foreach (var sprite in sprites)
            {
                DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, animTime).SetEase(Ease.OutCubic);
            }

            foreach (var sprite in cSprites)
            {
                DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, animTime).SetEase(Ease.OutCubic);
            }
        }

        txts = Login.GetComponentsInChildren<Text>(true);
        sprites = Login.GetComponentsInChildren<tk2dSprite>(true);
        cSprites = Login.GetComponentsInChildren<tk2dClippedSprite>(true);

        foreach (var txt in txts)
        {
            DOTween.ToAlpha(() => txt.color, x => txt.color = x, 1, animTime).SetEase(Ease.OutCubic).SetDelay(animTime);
        }

        foreach (var sprite in sprites)
        {
            DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 1, animTime).SetEase(Ease.OutCubic).SetDelay(animTime);
        }

        foreach (var sprite in cSprites)
        {
            DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 1, animTime).SetEase(Ease.OutCubic).SetDelay(animTime);
        }
    }
    #endregion

    #region dialog creators

    public void ShowSettingsDialog()
    {
        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Viewed Settings Dialog");
        }

        // Every dialog follows the same pattern: instantiate under DialogAnchor, set the inner
        // Dialog to scale zero, then pop it to full size over 0.25 s.
        settingsDialog = Instantiate(SettingsDialogPrefab);
        settingsDialog.name = "SettingsDialog";
        settingsDialog.transform.SetParent(DialogAnchor);
        settingsDialog.transform.position = Vector3.zero;
        settingsDialog.transform.Find("Dialog").localScale = Vector3.zero;

        settingsDialog.transform.Find("Dialog").DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
    }
    public void ShowShopDialog(string tab = "BlopButton", GenerateEditor editorManager = null, float delay = 0f, float scroll = 0)
    {
        nextShop = new QueuedShopCall(tab, editorManager, delay, scroll);
        // A guest who has not confirmed yet sees a confirm dialog once. Confirm loads the Migrate
        // scene and cancel opens the shop with the saved arguments.
        if (String.IsNullOrEmpty(NetworkManager.loggedInEmail) && !SaveManager.DidGuestShopConfirm)
        {
            SaveManager.DidGuestShopConfirm = true;
            instance.ShowConfirmDialog("shop-header", "shop-message", instance.OnConfirmShop, instance.OnCancelShop);
        }
        else
        {
            DisplayShop(nextShop);
        }
    }

    private void DisplayShop(QueuedShopCall shopCall)
    {
        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Viewed Shop Dialog");
        }

        shopDialog = Instantiate(ShopDialogPrefab);
        shopDialog.name = "ShopDialog";
        shopDialog.transform.SetParent(DialogAnchor);
        shopDialog.transform.position = Vector3.zero;
        shopDialog.transform.Find("Dialog").localScale = Vector3.zero;

        // Setup runs before the pop, and the pop waits for the requested delay.
        shopDialog.GetComponent<ShopDialogManager>().Setup(shopCall.tab, shopCall.editorManager, shopCall.scroll);

        shopDialog.transform.Find("Dialog").DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetDelay(shopCall.delay);
    }

    public void ShowPurchaseKeyDialog(string value)
    {
        purchaseKeyDialog = Instantiate(PurchaseKeyDialogPrefab);
        purchaseKeyDialog.name = "PurchaseKeyDialog";
        purchaseKeyDialog.transform.SetParent(DialogAnchor);
        purchaseKeyDialog.transform.position = Vector3.zero;
        purchaseKeyDialog.transform.Find("Dialog").localScale = Vector3.zero;

        var bodyText = purchaseKeyDialog.transform.Find("Dialog/Body").GetComponent<Text>();
        bodyText.text = value;

        purchaseKeyDialog.transform.Find("Dialog").DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
    }

    public void ShowShareDialog(int levelid)
    {
        // -1 means there is no level to share, so no dialog is created.
        if (levelid == -1)
        {
            return;
        }

        shareDialog = Instantiate(ShareDialogPrefab);
        shareDialog.name = "ShareDialog";
        shareDialog.transform.SetParent(DialogAnchor);
        shareDialog.transform.position = new Vector3(0, 0, 5);
        shareDialog.transform.Find("Dialog").localScale = Vector3.zero;

        shareDialog.GetComponent<ShareDialogManager>().Setup(levelid);

        shareDialog.transform.Find("Dialog").DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
    }

    public void ShowRateDialog()
    {
        // Once the dialog has been shown, the Rated flag stops it for good.
        if (PlayerPrefs.HasKey("Rated") && PlayerPrefs.GetInt("Rated") >= 1)
        {
            print("Rate Popup: Already opened");
            return;
        }

        var shouldOpen = false;
        if (!PlayerPrefs.HasKey("RateDate"))
        {
            // First time seeing this, save the date
            PlayerPrefs.SetString("RateDate", DateTime.UtcNow.ToBinary().ToString());
        }
        else
        {
            var currentDate = DateTime.UtcNow;
            var dateDiff = currentDate.Subtract(DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("RateDate"))));
            // Example: with a 5-day wait, a call 4.9 days after the first one does nothing, and a
            // call at 5 days opens the dialog.
            if (dateDiff.TotalDays >= daysUntilRatePopup)
            {
                shouldOpen = true;
            }

            print("Rate Popup: Days Since Opening - " + dateDiff.TotalDays);
        }

        if (!shouldOpen)
        {
            return;
        }

        rateDialog = Instantiate(RateDialogPrefab);
        rateDialog.name = "RateDialog";
        rateDialog.transform.SetParent(DialogAnchor);
        rateDialog.transform.position = new Vector3(0, 0, 5);
        rateDialog.transform.Find("Dialog").localScale = Vector3.zero;

        rateDialog.GetComponent<RateDialogManager>().Setup();

        rateDialog.transform.Find("Dialog").DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
        // Marked only when the dialog actually opens.
        PlayerPrefs.SetInt("Rated", 1);
    }

    public void ShowConfirmDialog(string title, string body, Action confirmAction = null, Action cancelAction = null, float delay = 0)
    {
        confirmDialog = Instantiate(ConfirmDialogPrefab);
        confirmDialog.name = "ConfirmDialog";
        confirmDialog.transform.SetParent(DialogAnchor);
        confirmDialog.transform.position = new Vector3(0, 0, 5);
        confirmDialog.transform.Find("Dialog").localScale = Vector3.zero;

        var comp = confirmDialog.GetComponent<ConfirmDialogManager>();
        comp.Setup(title, body);
        // Adding a null action leaves the event unchanged, so either callback may be omitted.
        comp.OnConfirm += confirmAction;
        comp.OnCancel += cancelAction;

        confirmDialog.transform.Find("Dialog").DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetDelay(delay);
    }
    #endregion

    #region Confirm Click
    public void OnConfirmLogout()
    {
        // Clears the saved login and writes the save before going back to the Login scene.
        SaveManager.ResetLoginSaved();
        SaveManager.SaveGame();
        instance.LoadScene("Login");
    }

    public void OnConfirmMake()
    {
        instance.LoadScene("Migrate");
    }

    public void OnConfirmShop()
    {
        instance.LoadScene("Migrate");
    }

    public void OnCancelShop()
    {
        // Reopens the shop with the arguments saved by the last ShowShopDialog call.
        DisplayShop(nextShop);
    }
    #endregion

    #region Private Data Members

    /// <summary>
    /// Backing field for instance, set by the first Awake.
    /// </summary>
    private static PersistantUI      _instance           = null;

    /// <summary>
    /// Each field holds the latest instance of its dialog; every Show call overwrites it.
    /// </summary>
    private GameObject                      settingsDialog;
    private GameObject                      shopDialog;
    private GameObject                      purchaseKeyDialog;
    private GameObject                      shareDialog;
    private GameObject                      rateDialog;
    private GameObject                      confirmDialog;

    #endregion
}
