/*
 * Runs the play screen's buttons: it saves the game on start, shows a one-time hand hint on the
 * search button, and sends back and search presses to scene loading and the tab manager. Handlers
 * are attached in OnEnable and removed in OnDisable. Every item in items shrinks when pressed and
 * bounces back when released.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class PlayUIManager : MonoBehaviour
{
	public tk2dUIItem[] items;
	public TabManager manager;

	void Start()
	{
		SaveManager.SaveGame();

		// The hint needs mission-intro already seen. search-intro is recorded before the animation
		// is queued, so the hint never plays a second time.
		if (SaveManager.CheckTutorialSeen("mission-intro") && !SaveManager.CheckTutorialSeen("search-intro"))
		{
			SaveManager.AddTutorialSeen("search-intro");

			List<AnimationQueue> animations = new List<AnimationQueue>
			{
				new HandAnimationQueue("play-2", GameObject.Find("SearchButton").transform, Vector3.zero, Vector3.zero, 0f, 0f, -15f, false, false),
			};

			LazloController.instance.PlayAnimationQueue(animations);
		}
	}

	void OnEnable()
	{
		PersistantUI.instance.OnAndroidBack += HandleBack;

		foreach(tk2dUIItem item in items)
		{
			item.OnClickUIItem += HandleClick;
			item.OnDownUIItem += HandleDown;
			item.OnReleaseUIItem += HandleRelease;
		}
	}

	void OnDisable()
	{
		PersistantUI.instance.OnAndroidBack -= HandleBack;

		foreach (tk2dUIItem item in items)
		{
			item.OnClickUIItem -= HandleClick;
			item.OnDownUIItem -= HandleDown;
			item.OnReleaseUIItem -= HandleRelease;
		}
	}

	void HandleBack()
	{
		CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All, 1, 1);
		PersistantUI.instance.LoadScene("Title");
	}

	void HandleClick(tk2dUIItem item)
	{
		// Dispatch is by GameObject name, so renaming a button in the scene stops its case from
		// matching.
		switch(item.name)
		{
		case "BackButton":
			HandleBack();
			break;

		case "SearchButton":
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);
			manager.ToggleSearch();
			break;
		}
	}

	void HandleDown(tk2dUIItem item)
	{
		DOTween.Kill(item.transform, false);
		item.transform.localScale = Vector3.one * 0.8f;
	}

	void HandleRelease(tk2dUIItem item)
	{
		DOTween.Kill(item.transform, false);
		item.transform.DOScale(Vector3.one * 1, 0.25f).SetEase(Ease.OutBack, 5);
	}
}
