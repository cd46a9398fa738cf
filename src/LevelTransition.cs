/*
 * Covers and uncovers the level with the Transition object, raises or flattens the level's
 * objects, then fires the matching event. isEnabled records whether the level is shown. A
 * TransitionOut while already out, or a TransitionIn while already in, skips the animation and
 * only fires the callback. isAnimating stays true while a curtain move runs. The first
 * TransitionIn snaps objects into place without the curtain.
 */
using DG.Tweening;
using UnityEngine;
using System;

public class LevelTransition : MonoBehaviour {

	private static LevelTransition _instance = null;
	/// <summary>
	/// Holds whichever instance ran Awake last, and is null before any Awake.
	/// </summary>
	public static LevelTransition instance {
		get {
			return _instance;
		}
	}

	private void Awake() {
		_instance = this;
	}

    public Transform Transition;

	private void Start() {
		//Set theme color
		Transition.GetComponent<Renderer>().material.color = SaveManager.ThemeColor;
	}

	/// <summary>
	/// Code to use when level goes out
	/// </summary>
	public event Action OnTransitionOutCallback;

	/// <summary>
	/// Code to use when level gets in
	/// </summary>
	public event Action OnTransitionInCallback;

	/// <summary>
	/// Clean all callbacks
	/// </summary>
	public void CleanAllCallbacks() {
		OnTransitionOutCallback = null;
		OnTransitionInCallback = null;

    }

    [HideInInspector]
    public bool isAnimating = false;

    bool isEnabled = true;

    bool firstLoad = true;

    public void TransitionOut()
    {
        if(!isEnabled) {

            TransitionOutComplete();
            return;
        }

        isEnabled = false;
        firstLoad = false;

        isAnimating = true;

        // Every object under Objects standing above .01 is tweened down to .01.
        foreach (Transform b in transform.Find("Objects")) {
            if (b.localPosition.y > .01f)
            {
                b.DOLocalMoveY(.01f, .5f).SetEase(Ease.OutCubic);
            }
        }

		CuriousSound.instance.PlaySound("goop-transition-out", CuriousSoundSFX.Game);

        DOTween.Kill(Transition);

        // The curtain starts 16 units out and slides to 0 after a .1 s delay.
        CuriousUtilities.SetLocalPosZ(Transition, 16f);
        Transition.gameObject.SetActive(true);
        Transition.DOLocalMoveZ(0f, .5f).SetEase(Ease.OutCubic).SetDelay(.1f).OnComplete(TransitionOutComplete);

    }

    void TransitionOutComplete()
    {
        isAnimating = false;

        //Finish Animation
        if (OnTransitionOutCallback != null)
        {
            OnTransitionOutCallback();
        }
    }

    public void TransitionIn()
    {

        if (isEnabled && !firstLoad)
        {
            TransitionInComplete();
            return;
        }
        
        isEnabled = true;
        
		CuriousSound.instance.PlaySound("game-start", CuriousSoundSFX.Game);

        isAnimating = true;

        foreach (Transform b in transform.Find("Objects"))
        {
            // Objects without an entry in heightData are left where they are.
            if (!SaveManager.heightData.ContainsKey(b.name))
                continue;


            float height = SaveManager.heightData[b.name].endHeight;
            // A seesaw's height follows its Blocker state: 1 when raised, .01 when lowered.
            if (b.name == "Seesaw")
                height = (b.GetComponent<Blocker>().isEnabled) ? 1f : .01f;


            if (firstLoad)
            {
                CuriousUtilities.SetLocalPosY(b, height);
            }
            else
                b.DOLocalMoveY(height, .5f).SetEase(Ease.InCubic).SetDelay(.1f);

        }

        if(!firstLoad) {

            CuriousSound.instance.PlaySound("goop-transition-in", CuriousSoundSFX.Game);

            DOTween.Kill(Transition);


            CuriousUtilities.SetLocalPosZ(Transition, 0f);

            Transition.gameObject.SetActive(true);
            // The curtain slides from 0 to -16, and TransitionInComplete then hides it;
            // TransitionOut leaves it active.
            Transition.DOLocalMoveZ(-16f, .5f).SetEase(Ease.InCubic).OnComplete(TransitionInComplete);
        } else {

            firstLoad = false;
            TransitionInComplete();
        }
    }

    void TransitionInComplete()
    {
        isAnimating = false;

        Transition.gameObject.SetActive(false);

        if (OnTransitionInCallback != null)
            OnTransitionInCallback();
    }

}
