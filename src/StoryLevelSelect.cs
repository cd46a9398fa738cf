/*
 * Drives the story level-select panel: it builds one dot per level JSON found under each world's
 * Resources folder, tracks which level is selected and saves it, and gates levels behind key-cost
 * barriers. Start must run GenerateLevels before anything that indexes the levels list, because
 * selection, arrows and playing a level all read it by 1-based level number. Opening and closing
 * the menu adds and removes the input handlers. Unlocking a barrier goes through a keycard drag, a
 * network call and a chain of one-shot callbacks fired by view wipes and animations, with tk2d
 * input turned off for most of that chain. Update runs the timers that animate and repeat actions
 * every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using SimpleJSON;
using UnityEngine.UI;

public class StoryLevelSelect : MonoBehaviour
{
    public static StoryLevelSelect instance;

    public Transform ResetButton;
    public GenerateLevel Level;
    public GameObject LevelDotPrefab;
    public tk2dSprite Electricity;

    public Transform[] viewObjs;
    public Transform viewMask;
    public Transform levelSelect;

    public FateAnimator fateExtender;

    public tk2dUIItem[] items;
    public tk2dUIItem screenItem;
    public tk2dUIItem keycardItem;
    public tk2dSprite nextButtonIcon;
    public tk2dSprite backButtonIcon;
    public Text levelText;
    public Transform levelContainer;

    public tk2dSpriteAnimator unlockAnim;

    public tk2dSprite insertKeyIcon;
    public Text insertKeyText;
    public Transform keycard;
    public Text keycardText;
    public tk2dSprite keycardShadow;

    /// <summary>
    /// isOpen guards OpenMenu and CloseMenu. isEnabled stops OnEnable and OnDisable from adding or
    /// removing the handlers twice, because the menu also calls them directly.
    /// </summary>
    private bool isOpen;
    private bool isEnabled;

    private Transform extenderArmAnchor;

    private bool isBackDown;
    private bool isNextDown;
    private float autoScrollTimer;
    /// <summary>
    /// Repeat interval for a held arrow button. Each repeat shrinks it, and each new press sets it
    /// back to 0.25.
    /// </summary>
    private float autoScrollTime = 0.25f;

    private float electricityTimer;

    private bool insertKeyAnimating;
    private float insertKeyTimer;
    private bool notEnoughKeys;

    private bool isKeycardEnabled;
    private bool isKeycardDown;

    /// <summary>
    /// World position of the pointer when the keycard drag began. Upward drag distance is measured
    /// from here.
    /// </summary>
    private Vector3 keycardStartPos;

    /// <summary>
    /// Last progress value passed to AnimateKeycard, from 0 at rest to 1 fully inserted. Snap-back
    /// and finish tweens start from it so the card does not jump.
    /// </summary>
    private float keycardFloat;
    private Tween keycardTween;

    /// <summary>
    /// The view object in viewObjs that is showing now, or that is being wiped in.
    /// </summary>
    private Transform currViewObj;

    /// <summary>
    /// Maps a 1-based level number to a barrier name: the first level of each world that the
    /// items data's Story section gates.
    /// </summary>
    private Dictionary<int, string> barriers = new Dictionary<int, string>();
    /// <summary>
    /// Level dots in level order, so level N is at index N - 1. Each dot's GameObject is named
    /// "level" + N, and that name is the key for completion checks.
    /// </summary>
    private List<GameObject> levels = new List<GameObject>();
    private int selectedLevel = 1;

    /// <summary>
    /// One-shot callbacks that ResetView runs and then clears when the current view wipe finishes.
    /// </summary>
    private event System.Action OnChangeView;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The setup order matters: GenerateLevels fills levels and barriers, which UpdateLevels
        // and UpdateSelectedLevel then read. The saved selection is clamped into range by
        // UpdateSelectedLevel.
        SetupView();
        SetupExtenderArm();
        SetupKeycard();

        GenerateLevels();
        UpdateLevels();

        UpdateSelectedLevel(SaveManager.SavedStory);
        UpdateText();

        PlayLazloIntro();
    }

    private void PlayLazloIntro()
    {
        // On the first visit the tutorial is marked seen, then a queue plays a line, opens the
        // menu and points a hand at the play screen. On later visits the menu just opens.
        if (!SaveManager.CheckTutorialSeen("story-intro"))
        {
            SaveManager.AddTutorialSeen("story-intro");

            List<AnimationQueue> animationQueue = new List<AnimationQueue>()
            {
                new LazloAnimationQueue("story-intro-1"),
                new CallbackAnimationQueue(OpenMenu),
                new HandAnimationQueue("story-intro-2", GameObject.Find("StoryLevelSelect").transform.Find("LevelSelect/Screen"), Vector3.zero, Vector3.zero, 0.0f, 0.0f, -15.0f, true, false)
            };

            LazloController.instance.PlayAnimationQueue(animationQueue);
        }
        else
        {
            OpenMenu();
        }
    }

    private void OnEnable()
    {
        // Called by Unity and also by OpenMenu, so the flag keeps each handler from being
        // subscribed twice.
        if (isEnabled) return;
        isEnabled = true;

        screenItem.OnDownUIItem += HandleScreenDown;
        screenItem.OnReleaseUIItem += HandleScreenRelease;

        keycardItem.OnDownUIItem += HandleKeycardDown;
        keycardItem.OnReleaseUIItem += HandleKeycardRelease;

        foreach (var item in items)
        {
            item.OnDownUIItem += HandleItemDown;
            item.OnReleaseUIItem += HandleItemRelease;
        }
    }

    private void OnDisable()
    {
        if (!isEnabled) return;
        isEnabled = false;

        screenItem.OnDownUIItem -= HandleScreenDown;
        screenItem.OnReleaseUIItem -= HandleScreenRelease;

        keycardItem.OnDownUIItem -= HandleKeycardDown;
        keycardItem.OnReleaseUIItem -= HandleKeycardRelease;

        foreach (var item in items)
        {
            item.OnDownUIItem -= HandleItemDown;
            item.OnReleaseUIItem -= HandleItemRelease;
        }
    }

    private void ShowReset()
    {
        // Killing the running tweens first keeps a show and a hide from fighting. The collider
        // follows the button, so it can only be tapped while it is on screen.
        DOTween.Kill(ResetButton);
        ResetButton.DOLocalMoveX(-85.0f, 0.25f).SetEase(Ease.InOutSine).SetDelay(0.5f);
        ResetButton.GetComponent<BoxCollider2D>().enabled = true;
    }

    private void HideReset()
    {
        DOTween.Kill(ResetButton);
        ResetButton.DOLocalMoveX(100.0f, 0.25f).SetEase(Ease.InOutSine);
        ResetButton.GetComponent<BoxCollider2D>().enabled = false;
    }

    public void OpenMenu()
    {
        // Reapplying the current selection when the menu opens refreshes the dots, the arrows, the
        // view and the keycard state.
        if (isOpen) return;
        isOpen = true;
        CuriousSound.instance.PlaySound("level-select-popout", CuriousSoundSFX.All, 0.5f);

        HideReset();
        OnEnable();
        PersistantUI.instance.OnAndroidBack += HandleBack;

        fateExtender.Play();

        UpdateSelectedLevel(selectedLevel);
    }

    public void CloseMenu()
    {
        if (!isOpen) return;
        isOpen = false;
        CuriousSound.instance.PlaySound("level-select-popin", CuriousSoundSFX.All, 0.5f);

        // Closing undoes OpenMenu in mirror order and also withdraws the keycard if it was out.
        ShowReset();
        OnDisable();
        PersistantUI.instance.OnAndroidBack -= HandleBack;

        fateExtender.PlayBackward();

        KeycardOut();
    }

    public void ToggleMenu()
    {
        if (!isOpen)
        {
            OpenMenu();
        }
        else
        {
            CloseMenu();
        }
    }

    public bool GetMenuOpen()
    {
        return isOpen;
    }

    public int GetCurrentLevel()
    {
        return selectedLevel;
    }

    private void SetupView()
    {
        // At startup only the level-number view is active. Every other entry in viewObjs is
        // hidden.
        currViewObj = levelText.transform;
        foreach (var childObj in viewObjs)
        {
            if (childObj == currViewObj)
            {
                childObj.gameObject.SetActive(true);
            }
            else
            {
                childObj.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts a wipe between views. The old view sits at z -5 and the new one at z -4, both active,
    /// while the mask slides from y 0 to 600 over 0.5 s. Killing a wipe that has not finished skips
    /// its ResetView, so the new wipe's completion does that work instead.
    /// </summary>
    private void ChangeView(Transform newView)
    {
        if (currViewObj == newView) return;

        int oldZ = -5;
        int newZ = -4;

        foreach (var childObj in viewObjs)
        {
            if (childObj == currViewObj)
            {
                CuriousUtilities.SetLocalPosZ(childObj, oldZ);
                childObj.gameObject.SetActive(true);
            }
            else if (childObj == newView)
            {
                CuriousUtilities.SetLocalPosZ(childObj, newZ);
                childObj.gameObject.SetActive(true);
            }
            else
            {
                CuriousUtilities.SetLocalPosZ(childObj, newZ);
                childObj.gameObject.SetActive(false);
            }
        }

        currViewObj = newView;
        DOTween.Kill(viewMask);
        CuriousUtilities.SetLocalPosY(viewMask, 0.0f);
        viewMask.DOLocalMoveY(600.0f, 0.5f).SetEase(Ease.InOutQuad).OnComplete(ResetView);
    }

    /// <summary>
    /// Runs at the end of a wipe. It leaves only the current view active, puts it back at z -5,
    /// resets the mask, then fires and clears OnChangeView, so handlers added after a ChangeView
    /// run once when that wipe ends.
    /// </summary>
    private void ResetView()
    {
        int oldZ = -5;
        int newZ = -4;

        foreach (var childObj in viewObjs)
        {
            if (childObj == currViewObj)
            {
                CuriousUtilities.SetLocalPosZ(childObj, oldZ);
                childObj.gameObject.SetActive(true);
            }
            else
            {
                CuriousUtilities.SetLocalPosZ(childObj, newZ);
                childObj.gameObject.SetActive(false);
            }
        }

        DOTween.Kill(viewMask);
        CuriousUtilities.SetLocalPosY(viewMask, 0.0f);

        if (OnChangeView != null)
        {
            OnChangeView();
        }
        OnChangeView = null;
    }

    /// <summary>
    /// Lays the dots out in rows that get shorter going down. The first 20 columns give startX =
    /// 20*36*0.5 - 18 = 342, so x runs from -342 to 342. Row y is -40 per row.
    /// </summary>
    private void GenerateLevels()
    {
        int columnCount = 20;
        float spacing = 36.0f;
        float rowSpacing = -40.0f;
        int currRow = 0;
        int currColumn = 0;
        int currLevel = 1;

        for (int i = 1; i <= SaveManager.TotalWorlds; i++)
        {
            // Files are sorted by the number in their names, so level10 comes after level9. A name
            // that does not fit "level<number>" makes int.Parse throw.
            TextAsset[] files = Resources.LoadAll<TextAsset>("Levels/World" + i).OrderBy(x => int.Parse(x.name.Replace("level", string.Empty).Replace(".json", string.Empty))).ToArray();

            foreach (KeyValuePair<string, JSONNode> barrier in SaveManager.GetJSONData("Story").GetChilds())
            {
                // currLevel is still the first level number of world i here. For example, if world
                // 1 has 20 files, world 2's barrier is keyed to level 21. If several Story entries
                // name the same world, the last one wins.
                if (barrier.Value["world"].AsInt == i && files.Length > 0)
                {
                    barriers[currLevel] = barrier.Key;
                }
            }

            foreach (var file in files)
            {
                // Recomputed for each dot so that shorter rows stay centred. For example, with 18
                // columns startX is 306.
                float startX = columnCount * spacing * 0.5f - spacing * 0.5f;
                GameObject dotInstance = GameObject.Instantiate(LevelDotPrefab);
                dotInstance.name = "level" + currLevel;
                dotInstance.transform.SetParent(levelContainer);
                dotInstance.transform.localPosition = new Vector3(-startX + spacing * currColumn, rowSpacing * currRow, 0.0f);
                levels.Add(dotInstance);

                Stream stream = new MemoryStream(file.bytes);
                JSONNode node = JSONNode.LoadFromStream(stream);

                StoryItem item = dotInstance.GetComponent<StoryItem>();
                item.data = new StoryData(node, i);

                currLevel++;
                currColumn++;

                // Row widths: rows 0 and 1 hold 20 dots, rows 2 and 3 hold 18, row 4 holds 14, and
                // row 5 onward holds 10. The width shrinks as each listed row begins.
                if (currColumn >= columnCount)
                {
                    currColumn = 0;
                    currRow++;

                    if (currRow == 2) columnCount -= 2;
                    if (currRow == 4) columnCount -= 4;
                    if (currRow == 5) columnCount -= 4;
                }
            }
        }
    }

    private void UpdateLevels()
    {
        // Restyles every dot. A dot is set to the locked sprite only when its level starts a
        // barrier that is still locked. Completed levels are fully opaque and the rest are at 0.25
        // alpha.
        for (int i = 0; i < levels.Count; i++)
        {
            var sprite = levels[i].GetComponent<tk2dSprite>();

            if (barriers.ContainsKey(i + 1) && !SaveManager.GetStoryBarrierUnlocked(barriers[i + 1]))
            {
                sprite.SetSprite("level-locked");
            }

            if (SaveManager.CheckCompletedStoryLevel(levels[i].name))
            {
                sprite.color = CuriousUtilities.SetAlpha(sprite.color, 1.0f);
            }
            else
            {
                sprite.color = CuriousUtilities.SetAlpha(sprite.color, 0.25f);
            }
        }
    }

    private void UpdateText()
    {
        // Pads to two digits: 7 shows "07", while 100 shows "100".
        levelText.text = selectedLevel.ToString("00");
    }

    private void UpdateSelectedLevel(int newLevel)
    {
        // The new level is clamped to 1..levels.Count. The old dot is then restyled the same way
        // UpdateLevels does it, before the new one is highlighted.
        newLevel = Mathf.Clamp(newLevel, 1, levels.Count);

        var oldLevel = levels[selectedLevel - 1].GetComponent<tk2dSprite>();
        oldLevel.SetSprite("level-count");

        if (barriers.ContainsKey(selectedLevel) && !SaveManager.GetStoryBarrierUnlocked(barriers[selectedLevel]))
        {
            oldLevel.SetSprite("level-locked");
        }

        if (SaveManager.CheckCompletedStoryLevel(oldLevel.name))
        {
            oldLevel.color = CuriousUtilities.SetAlpha(oldLevel.color, 1.0f);
        }
        else
        {
            oldLevel.color = CuriousUtilities.SetAlpha(oldLevel.color, 0.25f);
        }

        selectedLevel = newLevel;
        // The selection is written to the save on every change, so the next Start restores it.
        SaveManager.SavedStory = selectedLevel;

        var currLevel = levels[newLevel - 1].GetComponent<tk2dSprite>();
        currLevel.SetSprite("level-current");
        currLevel.color = CuriousUtilities.SetAlpha(currLevel.color, 1.0f);

        backButtonIcon.SetSprite("level-select-arrow");
        nextButtonIcon.SetSprite("level-select-arrow");

        if (!CheckBack(newLevel))
        {
            backButtonIcon.SetSprite("level-select-arrow-off");
        }

        if (!CheckNext(newLevel))
        {
            nextButtonIcon.SetSprite("level-select-arrow-off");
        }

        // The screen is re-enabled and notEnoughKeys cleared before the barrier check. This way
        // only a locked barrier on the selected level can turn them back off or on.
        screenItem.GetComponent<Collider2D>().enabled = true;
        notEnoughKeys = false;

        if (barriers.ContainsKey(selectedLevel) && !SaveManager.GetStoryBarrierUnlocked(barriers[selectedLevel]))
        {
            ChangeView(insertKeyText.transform);
            EnableInsertKey(barriers[selectedLevel]);
        }
        else
        {
            ChangeView(levelText.transform);
            KeycardOut();
        }
    }

    private void EnableInsertKey(string barrierName)
    {
        insertKeyIcon.SetSprite("key-icon-up");
        insertKeyTimer = 0.5f;

        // With enough keys, the screen is disabled so the level cannot start, the key icon blinks,
        // and the keycard slides in. Otherwise the screen stays tappable and shows the number of
        // keys needed, and a tap opens the purchase dialog.
        int barrierKeyCost = SaveManager.GetJSONStoryBarrierCost(barrierName);

        keycardText.text = barrierKeyCost.ToString();

        if (SaveManager.Keys >= barrierKeyCost)
        {
            CuriousSound.instance.PlaySound("prompt-insert-key", CuriousSoundSFX.All);
            screenItem.GetComponent<Collider2D>().enabled = false;
            insertKeyAnimating = true;
            insertKeyText.text = CuriousLocalization.GetLocalizedString("story/insert-keycard");
            KeycardIn();
        }
        else
        {
            CuriousSound.instance.PlaySound("prompt-insufficient-keys", CuriousSoundSFX.All);
            notEnoughKeys = true;
            screenItem.GetComponent<Collider2D>().enabled = true;
            insertKeyAnimating = false;
            insertKeyText.text = barrierKeyCost + CuriousLocalization.GetLocalizedString("story/keys-needed");
        }
    }

    private void SetupKeycard()
    {
        // Parks the card hidden and out of reach at y -2000 with no collider, so KeycardIn is what
        // makes it reachable.
        keycard.GetComponent<Collider2D>().enabled = false;
        keycard.gameObject.SetActive(false);
        keycardShadow.color = CuriousUtilities.SetAlpha(keycardShadow.color, 0.0f);
        keycard.localPosition = new Vector3(3.0f, -2000.0f, -1.0f);
        keycard.localRotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
        keycard.localScale = Vector3.one;
    }

    private void KeycardIn()
    {
        if (isKeycardEnabled) return;
        isKeycardEnabled = true;

        DOTween.Kill(keycard);
        // The card slides up to its rest height at y -1360 after 0.25 s. Its collider turns on
        // only when the slide ends, so it cannot be grabbed while moving.
        keycard.DOLocalMoveY(-1360.0f, 0.25f).SetEase(Ease.InOutSine).SetDelay(0.25f).OnComplete(EnableKeycard);
        keycard.gameObject.SetActive(true);
    }

    private void EnableKeycard()
    {
        keycard.GetComponent<Collider2D>().enabled = true;
    }

    /// <summary>
    /// Sends the card back to its parked position and turns off its collider and shadow right away.
    /// The GameObject is hidden once the move ends, and the isKeycardEnabled flag makes repeated
    /// calls do nothing.
    /// </summary>
    private void KeycardOut()
    {
        if (!isKeycardEnabled) return;
        isKeycardEnabled = false;
        keycard.GetComponent<Collider2D>().enabled = false;

        var keycardPos = new Vector3(3.0f, -2000.0f, -2.0f);
        var keycardRot = Quaternion.Euler(0.0f, 0.0f, 90.0f);
        var keycardScale = Vector3.one;

        keycardShadow.color = CuriousUtilities.SetAlpha(keycardShadow.color, 0.0f);
        keycardTween.Kill();

        DOTween.Kill(keycard);
        keycard.DOLocalMove(keycardPos, 0.5f).SetEase(Ease.InOutSine).OnComplete(DisableKeycard);
        keycard.DOLocalRotateQuaternion(keycardRot, 0.5f).SetEase(Ease.InOutSine);
        keycard.DOScale(keycardScale, 0.5f).SetEase(Ease.InOutSine);
    }

    private void DisableKeycard()
    {
        keycard.gameObject.SetActive(false);
    }

    /// <summary>
    /// Progress is the upward drag in world units divided by 500. Dragging down below the start
    /// point leaves the card where it was. A drag of 350 units reaches 0.7 and commits the insert.
    /// </summary>
    private void UpdateKeycard()
    {
        if (isKeycardDown)
        {
            var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            var dragOffset = pos.y - keycardStartPos.y;

            if (dragOffset >= 0.0f)
            {
                var offset = dragOffset / 500.0f;

                AnimateKeycard(offset);

                if (offset >= 0.7f)
                {
                    FinishKeycard();
                }
            }
        }
    }

    /// <summary>
    /// Input is turned off for the whole network request. The card finishes its travel to 1, and
    /// the unlock starts for the selected level's barrier and cost.
    /// </summary>
    private void FinishKeycard()
    {
        tk2dUIManager.Instance.InputEnabled = false;
        isKeycardDown = false;
        keycardTween.Kill();
        keycardTween = DOVirtual.Float(keycardFloat, 1.0f, 0.25f, AnimateKeycard).SetEase(Ease.InOutSine);

        string barrierName = barriers[selectedLevel];
        int barrierCost = SaveManager.GetJSONStoryBarrierCost(barrierName);

        NetworkManager.instance.OnBarrierSuccess += HandleBarrierSuccess;
        NetworkManager.instance.OnBarrierFailed += HandleBarrierFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.BarrierUnlock(barrierName, barrierCost));
    }

    /// <summary>
    /// On success, the key count and barrier state are replaced from the server response. The
    /// unlock animation view then wipes in, and PlayUnlock runs when that wipe ends.
    /// </summary>
    private void HandleBarrierSuccess(JSONNode response, string barrierName, int barrierCost)
    {
        CuriousSound.instance.PlaySound("insert-key", CuriousSoundSFX.All);

        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Barrier Unlocked", new Dictionary<string, object>
            {
                {"Barrier Name", barrierName },
                {"Barrier Cost", barrierCost }
            });
        }

        SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;
        SaveManager.UpdateStoryBarriers(response["userdata"]["savedata"]);

        ChangeView(unlockAnim.transform);
        OnChangeView += PlayUnlock;
    }

    /// <summary>
    /// On failure, input comes back and the card eases back to rest so the player can drag again.
    /// </summary>
    private void HandleBarrierFailed(string error)
    {
        tk2dUIManager.Instance.InputEnabled = true;
        keycardTween.Kill();
        keycardTween = DOVirtual.Float(keycardFloat, 0.0f, 0.25f, AnimateKeycard).SetEase(Ease.InOutSine);
    }

    /// <summary>
    /// Unlock chain: the spend-key display finishes, then the unlock animation plays, then the
    /// level-number view wipes back in, and then UnlockDone refreshes everything.
    /// </summary>
    private void PlayUnlock()
    {
        PersistantUI.instance.AddSpendKeyQueue();
        PersistantUI.instance.OnSpendKeyQueueComplete += UnlockComplete;
    }

    private void UnlockComplete()
    {
        tk2dUIManager.Instance.InputEnabled = false;
        unlockAnim.PlayFromFrame(0);
        unlockAnim.AnimationCompleted += UnlockAnimationComplete;
    }

    private void UnlockAnimationComplete(tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
    {
        // Removing the handler first stops a later play of this animator from rerunning the chain.
        anim.AnimationCompleted -= UnlockAnimationComplete;
        ChangeView(levelText.transform);
        OnChangeView += UnlockDone;
    }

    private void UnlockDone()
    {
        // After the unlock is saved, refreshing the dots and the selection lifts the locked sprite
        // and re-enables the next arrow.
        tk2dUIManager.Instance.InputEnabled = true;
        unlockAnim.SetFrame(0);
        UpdateLevels();
        UpdateSelectedLevel(selectedLevel);
        UpdateText();
        KeycardOut();
    }

    /// <summary>
    /// Moves the card from rest (y -1360, scale 1, flat) toward the slot (y -640, half scale,
    /// tilted 60 degrees). The shadow fades in over the second half: value 0.75 gives alpha (0.75 -
    /// 0.5) * 2 = 0.5.
    /// </summary>
    private void AnimateKeycard(float value)
    {
        keycardFloat = value;

        var keycardPos = new Vector3(3.0f, -1360.0f, -2.0f);
        var keycardRot = Quaternion.Euler(0.0f, 0.0f, 90.0f);
        var keycardScale = Vector3.one;

        var nextKeycardPos = new Vector3(3.0f, -640.0f, -2.0f);
        var nextKeycardRot = Quaternion.Euler(60.0f, 0.0f, 90.0f);
        var nextKeycardScale = Vector3.one * 0.5f;

        if (value >= 0.5f)
        {
            keycardShadow.color = CuriousUtilities.SetAlpha(keycardShadow.color, Mathf.Lerp(0.0f, 1.0f, (value - 0.5f) * 2.0f));
        }
        else
        {
            keycardShadow.color = CuriousUtilities.SetAlpha(keycardShadow.color, 0.0f);
        }

        keycard.localPosition = Vector3.Lerp(keycardPos, nextKeycardPos, value);
        keycard.localRotation = Quaternion.Lerp(keycardRot, nextKeycardRot, value);
        keycard.localScale = Vector3.Lerp(keycardScale, nextKeycardScale, value);
    }

    private void HandleKeycardDown(tk2dUIItem item)
    {
        // Ignoring repeat presses keeps the original start point while a drag is going on.
        if (isKeycardDown) return;
        isKeycardDown = true;
        keycardStartPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        keycardFloat = 0.0f;
    }

    private void HandleKeycardRelease(tk2dUIItem item)
    {
        if (!isKeycardDown) return;
        // Letting go before the 0.7 threshold eases the card back to rest from wherever it was.
        isKeycardDown = false;
        keycardTween.Kill();
        keycardTween = DOVirtual.Float(keycardFloat, 0.0f, 0.25f, AnimateKeycard).SetEase(Ease.InOutSine);
    }

    private void GoBack()
    {
        if (!CheckBack(selectedLevel)) return;
        int newLevel = selectedLevel - 1;

        CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);

        UpdateSelectedLevel(newLevel);
        UpdateText();
    }

    private void GoNext()
    {
        if (!CheckNext(selectedLevel)) return;
        int newLevel = selectedLevel + 1;

        CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);

        UpdateSelectedLevel(newLevel);
        UpdateText();
    }

    private bool CheckBack(int value)
    {
        // Going back is limited only by the first level. Barriers and completion never block it.
        if (value <= 1) return false; //Can't navigate.

        return true;
    }

    /// <summary>
    /// Going forward from value is blocked on the last level, when value starts a barrier that is
    /// still locked, or, unless ignoreLevelCheck is set, when value itself is not completed. For
    /// example, from an uncompleted level 5 the next arrow is off.
    /// </summary>
    private bool CheckNext(int value, bool ignoreLevelCheck = false)
    {
        // Pre-checks for level numbers weirdly set.
        if (value >= levels.Count) return false; //Can't navigate.

        //Check for barriers.
        if (barriers.ContainsKey(value) && !SaveManager.GetStoryBarrierUnlocked(barriers[value])) return false; //Prevent navigation.

        //Check to see if level is complete.
        if (!ignoreLevelCheck && !SaveManager.CheckCompletedStoryLevel(levels[value - 1].name)) return false; //Prevent navigation.

        return true;
    }

    private void HandleBack()
    {
        CloseMenu();
    }

    private void HandleItemDown(tk2dUIItem item)
    {
        var topButton = item.transform.Find("Top");
        DOTween.Kill(topButton);
        topButton.DOLocalMoveY(0.0f, 0.25f).SetEase(Ease.InOutSine);

        // A press steps once right away. While the button is held, UpdateAutoScroll repeats the
        // step.
        switch (item.name)
        {
            case "BackButton":
                isBackDown = true;
                autoScrollTime = 0.25f;
                autoScrollTimer = autoScrollTime;
                GoBack();
                break;
            case "NextButton":
                isNextDown = true;
                autoScrollTime = 0.25f;
                autoScrollTimer = autoScrollTime;
                GoNext();
                break;
        }
    }

    private void HandleItemRelease(tk2dUIItem item)
    {
        var topButton = item.transform.Find("Top");
        DOTween.Kill(topButton);
        topButton.DOLocalMoveY(18.0f, 0.25f).SetEase(Ease.InOutSine);

        // Any release clears both held flags, whichever button was let go.
        isBackDown = false;
        isNextDown = false;
    }

    private void HandleScreenDown(tk2dUIItem item)
    {
        var spr = item.GetComponent<tk2dSprite>();
        spr.SetSprite("level-select-screen-press");
    }

    private void HandleScreenRelease(tk2dUIItem item)
    {
        CuriousSound.instance.PlaySound("click-3", CuriousSoundSFX.All);

        var spr = item.GetComponent<tk2dSprite>();
        spr.SetSprite("level-select-screen");

        CheckPlayState();
    }

    private void CheckPlayState()
    {
        // notEnoughKeys is set only when the selected barrier needs more keys than the player has.
        // In that case the screen tap offers a key purchase instead of playing.
        if (notEnoughKeys)
        {
            PersistantUI.instance.ShowPurchaseKeyDialog(CuriousLocalization.GetLocalizedString("purchase/barrier"));
        }
        else
        {
            PlayLevel();
        }
    }

    private void PlayLevel()
    {
        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Level Played Story", new Dictionary<string, object>
            {
                {"Level", selectedLevel }
            });
        }
        // The level loads only after the transition-out finishes. The game is saved and the menu
        // closed meanwhile.
        LevelTransition.instance.OnTransitionOutCallback += TransitionOutComplete;
        LevelTransition.instance.TransitionOut();

        SaveManager.SaveGame();
        CloseMenu();
    }

    private void TransitionOutComplete()
    {
        // Unsubscribing keeps later transitions from loading this level again.
        LevelTransition.instance.OnTransitionOutCallback -= TransitionOutComplete;
        StoryData data = levels[selectedLevel - 1].GetComponent<StoryItem>().data;
        Level.LoadLevel(data.levelJSON, data.world, true);
    }

    public void CheckNextLevel()
    {
        // When selectedLevel is 100, the ending animation plays and then the game goes to the
        // title scene.
        if (selectedLevel == 100)
        {
            LazloController.instance.PlayAnimation("ending-4");
            LazloController.instance.OnFinishAnimation += LazloEndingComplete;
            return;
        }

        // GoNext moves only if the current level is completed and not blocked. The check below
        // ignores completion, so it opens the menu when the level reached is the last one or a
        // locked barrier, and plays it directly otherwise. If GoNext did not move, the same level
        // is checked.
        GoNext();

        if (!CheckNext(selectedLevel, true))
        {
            SaveManager.SaveGame();
            OpenMenu();
        }
        else
        {
            PlayLevel();
        }
    }

    private void LazloEndingComplete()
    {
        SaveManager.StoryPlayingLevel = false;
        PersistantUI.instance.LoadScene("Title");
    }

    private void UpdateElectricity()
    {
        electricityTimer -= Time.deltaTime;
        if (electricityTimer <= 0.0f)
        {
            // Every 0.05 s a random frame from electric-1 to electric-10 is chosen, since the
            // upper bound of Random.Range on ints is exclusive, with a random horizontal flip.
            electricityTimer = 0.05f;
            Electricity.SetSprite("electric-" + Random.Range(1, 11));
            Electricity.transform.SetScaleX(Random.value > 0.5f ? 1 : -1);
        }
    }

    private void UpdateInsertKey()
    {
        if (insertKeyAnimating)
        {
            insertKeyTimer -= Time.deltaTime;
            if (insertKeyTimer <= 0.0f)
            {
                // Toggles the key icon between up and down every 0.5 s while the insert prompt is
                // active.
                insertKeyTimer = 0.5f;
                if (insertKeyIcon.GetCurrentSpriteDef().name == "key-icon-down")
                {
                    insertKeyIcon.SetSprite("key-icon-up");
                }
                else
                {
                    insertKeyIcon.SetSprite("key-icon-down");
                }
            }
        }
    }

    private void UpdateAutoScroll()
    {
        if (isNextDown || isBackDown)
        {
            autoScrollTimer -= Time.deltaTime;
            if (autoScrollTimer <= 0.0f)
            {
                // Each repeat shortens the interval by a quarter, down to a floor of 0.05 s.
                // Holding a button gives gaps of 0.25, 0.1875, 0.14, 0.105, 0.079, 0.059, and then
                // 0.05 from then on.
                autoScrollTime *= 0.75f;
                if (autoScrollTime <= 0.05f) autoScrollTime = 0.05f;

                autoScrollTimer = autoScrollTime;

                if (isNextDown) GoNext();
                if (isBackDown) GoBack();
            }
        }
    }

    private void SetupExtenderArm()
    {
        // Tints the extender's cord with the theme colour and holds the arm-cover layer as an
        // anchor. The "in" sequence is then set to time 0 and stopped, so the arm starts retracted
        // until OpenMenu plays it.
        var cord = fateExtender.GetLayerSpriteContaining("cord_png");
        cord.colorMode = FateSpriteColorMode.OverrideColor;
        cord.color = SaveManager.ThemeColor;

        extenderArmAnchor = fateExtender.GetLayerSpriteContaining("arm_cover").transform;

        fateExtender.SetSequence("in", 0.0f, true, false, FateLoopType.Once);
        fateExtender.Stop();

        UpdateExtenderAnchor();
    }

    private void UpdateExtenderAnchor()
    {
        // Keeps the level-select panel attached to the arm with a fixed world offset while the
        // extender animates.
        levelSelect.SetPosX(extenderArmAnchor.position.x + 473.0f);
        levelSelect.SetPosY(extenderArmAnchor.position.y - 181.0f);
    }

    private void Update()
    {
        UpdateElectricity();
        UpdateInsertKey();
        UpdateKeycard();
        UpdateAutoScroll();

        // Runs after the other updates, every frame, so the panel follows the arm whether the menu
        // is open or closed.
        UpdateExtenderAnchor();
    }
}
