/*
 * Runs the in-game HUD. While enabled it links the tk2d buttons to click, press and release
 * handlers. The Android back action and button clicks lead either to a scene load or to a restart
 * of the same level, and a "hurry-up" voice line plays when the player stays idle.
 * GetInputAvailable gates the back handler, the clicks and the idle timer, so nothing reacts while
 * the tube or transition animates or the level is moving. A restart hooks TransitionOutComplete to
 * the transition's out callback, and that handler unhooks itself and then reloads the current
 * level JSON and world.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GameUIManager : MonoBehaviour 
{
    public GenerateLevel Level;
    public StoryLevelSelect levelSelect;
    public GameObject levelSelectButton;
    public Text movesText;
    public tk2dSprite ribbonSprite;
    public Text ribbonText;
    public tk2dUIItem[] items;

    private float lazloIdleTimer;
    /// <summary>
    /// After each voice line the idle threshold grows by this amount, so the lines come at 30 s,
    /// then 45 s more, then 60 s more, and so on.
    /// </summary>
    private float lazloIdleTimeRamp = 15f;
    private float lazloIdleTime = 30f;
    private string lastIdleVO;

    /// <summary>
    /// These subscriptions are undone in OnDisable, so the items array must hold the same entries
    /// at enable and at disable.
    /// </summary>
    private void OnEnable()
    {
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

    private void Update()
    {
        UpdateIdle();
    }

    private void UpdateIdle()
    {
        // Any left press restarts the idle count and fades out a voice line whose clip name
        // contains "hurry-up", whether or not the idle timer started it.
        if (Input.GetMouseButtonDown(0))
        {
            lazloIdleTimer = 0f;

            AudioSource vo = CuriousSound.instance.GetVOSource();

            if (vo != null && vo.clip != null && vo.clip.name.Contains("hurry-up"))
            {
                CuriousSound.instance.FadeVO();
            }
        }

        // The timer only advances while the level is not ending, input is available, tk2d input is
        // enabled, and the level select menu is either absent or closed.
        if (!Level.GetEnding() && GetInputAvailable() && tk2dUIManager.Instance.InputEnabled)
        {
            if (StoryLevelSelect.instance == null || !StoryLevelSelect.instance.GetMenuOpen())
            {
                lazloIdleTimer += Time.deltaTime;

                if (lazloIdleTimer >= lazloIdleTime)
                {
                    lazloIdleTimer = 0f;
                    lazloIdleTime += lazloIdleTimeRamp;

                    List<string> idles = new List<string>()
                    {
                        "hurry-up-1",
                        "hurry-up-2",
                        "hurry-up-3",
                        "hurry-up-4",
                        "hurry-up-5"
                    };

                    // Drops the last line played so the same line never plays twice in a row. On
                    // the first call lastIdleVO is null, nothing is removed and all five lines
                    // remain.
                    idles.Remove(lastIdleVO);

                    // The integer Random.Range excludes its maximum, so after a removal the index
                    // runs from 0 to 3.
                    string vo = idles[Random.Range(0, idles.Count)];
                    lastIdleVO = vo;

                    CuriousSound.instance.PlayVO(vo, CuriousSoundVO.Game);
                }
            }
        }
    }

    /// <summary>
    /// Only the threshold goes back to 30; the running timer keeps its value.
    /// </summary>
    public void ResetIdle()
    {
        lazloIdleTime = 30f;
    }

    private void HandleBack()
    {
        if (!GetInputAvailable())
        {
            return;
        }

        CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All);

        // The checks run in this order, so story play wins over testing, and testing wins over
        // make mode. Testing passes the level JSON to SaveManager.LoadData so the Create scene
        // gets it.
        if (SaveManager.StoryPlayingLevel)
        {
            SaveManager.StoryPlayingLevel = false;
            PersistantUI.instance.LoadScene("Title");
        }
        else if (SaveManager.TestingLevel)
        {
            SaveManager.LoadData = Level.levelJSON;
            SaveManager.TestingLevel = false;
            PersistantUI.instance.LoadScene("Create");
        }
        else if (SaveManager.MakePlayingLevel)
        {
            PersistantUI.instance.LoadScene("Make");
        }
        else
        {
            PersistantUI.instance.LoadScene("Play");
        }
    }

    private void TransitionOutComplete()
    {
        // Unhooks first so that a later transition does not reload the level again.
        LevelTransition.instance.OnTransitionOutCallback -= TransitionOutComplete;
        Level.LoadLevel(Level.levelJSON, Level.levelWorld, false);
    }

    private bool GetInputAvailable()
    {
        if (BlopTube.instance.isAnimating || LevelTransition.instance.isAnimating)
        {
            return false;
        }

        if (Level.isMoving || Level.isMovingBlock)
        {
            return false;
        }

        return true;
    }

    #region UI Handling
    private void HandleClick(tk2dUIItem item)
    {
        if (!GetInputAvailable())
        {
            return;
        }

        // "level_template" blocks level select and restart, but Back still works.
        string levelName = Level.levelJSON["name"].Value;

        switch (item.name)
        {
            case "BackButton":
                HandleBack();
                break;

            case "LevelSelectButton":
                if (levelName == "level_template")
                {
                    return;
                }

                levelSelect.ToggleMenu();
                break;

            case "RestartButton":
                if (levelName == "level_template")
                {
                    return;
                }
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);

                if (SaveManager.StoryPlayingLevel)
                {
                    if (AnalyticsManager.instance != null)
                    {
                        AnalyticsManager.instance.TagEvent("Level Replayed Story");
                    }

                    // A story restart also closes the level select menu before the transition.
                    levelSelect.CloseMenu();
                    LevelTransition.instance.OnTransitionOutCallback += TransitionOutComplete;
                    LevelTransition.instance.TransitionOut();
                }
                else if (SaveManager.TestingLevel)
                {
                    if (AnalyticsManager.instance != null)
                    {
                        AnalyticsManager.instance.TagEvent("Level Replayed Editor");
                    }

                    LevelTransition.instance.OnTransitionOutCallback += TransitionOutComplete;
                    LevelTransition.instance.TransitionOut();
                }
                else
                {
                    if (AnalyticsManager.instance != null)
                    {
                        AnalyticsManager.instance.TagEvent("Level Replayed");
                    }

                    LevelTransition.instance.OnTransitionOutCallback += TransitionOutComplete;
                    LevelTransition.instance.TransitionOut();
                }
                break;
        }
    }

    private void HandleDown(tk2dUIItem item)
    {
        // Killing tweens stops a running release tween from overriding the snap to 0.8.
        item.transform.DOKill();
        item.transform.localScale = Vector3.one * .8f;
    }

    private void HandleRelease(tk2dUIItem item)
    {
        item.transform.DOKill();
        // An OutBack ease with overshoot 5 pops the button past full size before it settles at 1
        // over 0.25 s.
        item.transform.DOScale(Vector3.one * 1f, .25f).SetEase(Ease.OutBack, 5f);
    }
    #endregion

    public void SetupStory()
    {
        levelSelect.gameObject.SetActive(true);
        levelSelectButton.gameObject.SetActive(true);
        // Story mode shows level select and hides the parents of the moves and ribbon texts.
        movesText.transform.parent.gameObject.SetActive(false);
        ribbonText.transform.parent.gameObject.SetActive(false);
    }

    public void UpdateMoves()
    {
        if (SaveManager.TestingLevel)
        {
            movesText.text = Level.TotalMoves.ToString();
        }
        else
        {
            // For example, 7 moves on a par of 10 shows "7/10", while testing shows just "7".
            movesText.text = Level.TotalMoves.ToString() + "/" + Level.TotalPar.ToString();
        }
    }

    public void UpdateRibbon()
    {
        if (SaveManager.TestingLevel)
        {
            // When testing, the ribbon sprite is hidden and the localized testing label is shown.
            // Otherwise the sprite shows the level's saved record.
            ribbonSprite.GetComponent<Renderer>().enabled = false;
            ribbonText.text = CuriousLocalization.GetLocalizedString("game/testing");
        }
        else
        {
            ribbonSprite.GetComponent<Renderer>().enabled = true;
            ribbonText.text = SaveManager.LevelData.record.ToString();
        }
    }
}
