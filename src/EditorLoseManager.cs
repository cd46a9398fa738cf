/*
 * Drives the end screen shown after test-playing a level from the editor. Setup stamps today's UTC
 * date and starts the transition out. When that finishes, input is re-enabled and the ending
 * animation plays. Pressing a button shrinks it. Releasing it springs it back, plays a fill flash
 * and acts on the button's name.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class EditorLoseManager : EndScreen
{

    public GenerateLevel Level;

    public tk2dUIItem[] items;
     void OnEnable()
    {
        PersistantUI.instance.OnAndroidBack += HandleBack;
        foreach (tk2dUIItem item in items)
        {
            item.OnDownUIItem += HandleDown;
            item.OnReleaseUIItem += HandleRelease;
        }
    }
    void OnDisable()
    {
        PersistantUI.instance.OnAndroidBack -= HandleBack;
        foreach (tk2dUIItem item in items)
        {
            item.OnDownUIItem -= HandleDown;
            item.OnReleaseUIItem -= HandleRelease;
        }
    }
    public void Setup()
    {
        Text date = transform.Find("Date").GetComponent<Text>();
        date.text = DateTime.UtcNow.ToShortDateString();
        // TransitionComplete runs once the transition out reports completion, and that is what
        // re-enables input.
        LevelTransition.instance.OnTransitionOutCallback += TransitionComplete;
        LevelTransition.instance.TransitionOut();
    }

    void TransitionComplete()
    {
        tk2dUIManager.Instance.InputEnabled = true;
        AnimateEnding();
    }
    void HandleDown(tk2dUIItem item)
    {
        DOTween.Kill(item.transform, false);
        item.transform.localScale = Vector3.one * 0.8f;
    }
    void HandleBack()
    {
        CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All);
        // Hands the current level's JSON to the Create scene and clears test mode, so the level
        // opens for editing.
        SaveManager.LoadData = Level.levelJSON;
        SaveManager.TestingLevel = false;
        PersistantUI.instance.LoadScene("Create");
    }
    void HandleRelease(tk2dUIItem item)
    {

        DOTween.Kill(item.transform, false);
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);


        float time = 0.25f;
        // Stopping earlier tweens and zeroing both fills lets a quick second release restart the
        // flash from the start.
        DOTween.Kill(item.transform.Find("Fill-Black"), false);
        DOTween.Kill(item.transform.Find("Fill-Color"), false);


        item.transform.Find("Fill-Black").localScale = Vector3.zero;
        item.transform.Find("Fill-Color").localScale = Vector3.zero;

        // The black fill grows over 0.25 s. The color fill starts 0.125 s later, and its alpha
        // fades from 0.25 s to 0.5 s. Each fill snaps back to zero scale when it is done.
        item.transform.Find("Fill-Black").DOScale(Vector3.one, time).SetEase(Ease.OutCubic).OnComplete(() => { ResetScale(item.transform.Find("Fill-Black")); });
        item.transform.Find("Fill-Color").DOScale(Vector3.one, time).SetEase(Ease.OutCubic).SetDelay(time * 0.5f);
        tk2dSlicedSprite sprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();
        // The alpha tween is tagged with this instance id so this Kill can stop a previous one.
        // Alpha is set back to 1 before fading again.
        DOTween.Kill(sprite.gameObject.GetInstanceID(), false);
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1);

        DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0f, time).SetEase(Ease.OutCubic).SetDelay(time).OnComplete(() => { ResetScale(item.transform.Find("Fill-Color")); }).SetId(sprite.gameObject.GetInstanceID());
     




        switch (item.name)
        {
            case "MenuButton":
                {


                    CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                    SaveManager.TestingLevel = false;
                    PersistantUI.instance.LoadScene("Make");
                    break;
                }
            case "ReplayButton":
                {
                    CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                    if (AnalyticsManager.instance != null)
                    {
                        AnalyticsManager.instance.TagEvent("Level Replayed Editor");
                    }
                    SaveManager.LoadData = Level.levelJSON;
                    // Reloads the same level JSON with testing set, so the Game scene runs it as
                    // an editor test again.
                    SaveManager.TestingLevel = true;
                    PersistantUI.instance.LoadScene("Game");
                    break;
                }
            case "EditButton":
                {
                    HandleBack();
                    break;
                }

        }
    }
    void ResetScale(Transform t)
    {
        t.localScale = Vector3.zero;
    }
}
