/*
 * Drives one level card in a scrolling list: it fills the card from server data (SetOnlineData) or
 * a local file (SetOfflineData), then loads or unloads its level preview as the card moves into or
 * out of a vertical window in Update. Load starts DownloadData, which rebuilds the level and
 * finishes in DoneLoading; Unload resets the isLoaded, isReady and isError flags and tears the
 * preview down. Button clicks send like, flag and unlock requests through NetworkManager and react
 * to its success and failure events. Playing copies the level into SaveManager before the Game
 * scene loads.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.IO;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelItem : CardBase
{
	public tk2dUIItem likeButton;
	public string dataName;
	public bool isOnline;

	public UploadManager uploadManager;
	public MakeManager makeManager;

	/// <summary>
	/// Set true by DoneLoading and false by Unload, so DoneLoading acts once per load cycle.
	/// </summary>
	public bool isReady = true;
	/// <summary>
	/// Unload clears this before each load; if it is still false after the JSON is fetched, the
	/// level is rebuilt, otherwise the error view is shown.
	/// </summary>
	public bool isError = true;

	private UploadData levelData;
	/// <summary>
	/// Starts true so the Unload call in Start passes its guard and resets the card into the
	/// unloaded state.
	/// </summary>
	private bool isLoaded = true;
	private int levelID;

	private bool isFlagging;
	private bool isLiking;

	/// <summary>
	/// While non-null, Update eases the loader bar's X scale toward this request's progress.
	/// </summary>
	private WWW download;

	/// <summary>
	/// Position the card slides back to in ReturnHome; captured in Start and replaceable through
	/// SetNewHome.
	/// </summary>
	private Vector3 HomePos;

	/// <summary>
	/// Whichever of the Top-Lock, Top-Make or Top-Level children is active; stats and visibility
	/// toggles read from it.
	/// </summary>
	private Transform cardTop;

	[HideInInspector]
	public Transform shareItem;

	/// <summary>
	/// Plays the like sound and sends the like request without the analytics event that the
	/// LikeButton case in HandleClick adds.
	/// </summary>
	void HandleLikeClick(tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound("like-level", CuriousSoundSFX.All, 1, 1);
		AttemptLikeLevel ();
	}

	public override void EnableItems()
	{
		likeButton.OnClickUIItem -= HandleLikeClick;
		base.EnableItems ();
	}

	public override void DisableItems()
	{
		likeButton.OnClickUIItem += HandleLikeClick;
		base.DisableItems ();
	}

	void AttemptLikeLevel()
	{
		// Ignores repeat taps while a like request is pending; HandleRateSuccess or
		// HandleRateFailed clears the flag.
		if (isLiking)
			return;

		// A handler is added on every attempt; NetworkManager drops both when the request ends.
		isLiking = true;

		NetworkManager.instance.OnRateSuccess += HandleRateSuccess;
		NetworkManager.instance.OnRateFailed += HandleRateFailed;
		NetworkManager.instance.StartCoroutine (NetworkManager.instance.RateLevel (levelID, "liked"));
	}

	/// <summary>
	/// Uses the same rate events as liking, so either flag is cleared by whichever rate response
	/// comes back.
	/// </summary>
	void AttemptFlagLevel()
	{
		if (isFlagging)
			return;

		isFlagging = true;

		NetworkManager.instance.OnRateSuccess += HandleRateSuccess;
		NetworkManager.instance.OnRateFailed += HandleRateFailed;
		NetworkManager.instance.StartCoroutine (NetworkManager.instance.RateLevel (levelID, "flagged"));
	}

	protected override void HandleClick(tk2dUIItem item)
	{
		// Buttons are told apart by GameObject name, so renaming a button in the scene silently
		// disables its case.
		switch (item.name)
		{
		case "LikeButton":
			CuriousSound.instance.PlaySound("like-level", CuriousSoundSFX.All, 1, 1);
			if (AnalyticsManager.instance != null)
			{
				AnalyticsManager.instance.TagEvent("Level Clicked Like Button");
			}
			AttemptLikeLevel();
			break;
		case "ShareButton":
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);
			if (AnalyticsManager.instance != null)
			{
				AnalyticsManager.instance.TagEvent("Level Clicked Share Button");
			}
			PersistantUI.instance.ShowShareDialog(levelID);
			break;
		case "FlagButton":
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);
			if (AnalyticsManager.instance != null)
			{
				AnalyticsManager.instance.TagEvent("Level Clicked Flag Button");
			}
			AttemptFlagLevel();
			break;
		case "PlayButton":
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);
			if (AnalyticsManager.instance != null)
			{
				AnalyticsManager.instance.TagEvent("Level Played");
			}
			LoadCard();
			break;
		case "UnlockButton":
			CuriousSound.instance.PlaySound("key-unlock-click", CuriousSoundSFX.All, 1, 1);

			if (AnalyticsManager.instance != null)
			{
				AnalyticsManager.instance.TagEvent("Level Unlocked");
			}

			UnlockCard();
			break;
		}
	}

	/// <summary>
	/// Input stays off while the scene switches, so no other card can be tapped during the load.
	/// </summary>
	void LoadCard()
	{
		tk2dUIManager.Instance.InputEnabled = false;
		PlayLevel ();
	}

	void PlayLevel()
	{

		// Records whether play started from the Make scene, read from the current scene name.
		SaveManager.MakePlayingLevel = Application.loadedLevelName == "Make";

		SaveManager.LevelData = levelData;
		SaveManager.LoadID = levelID;
		SaveManager.LoadData = levelJSON;
		SaveManager.TestingLevel = false;

		PersistantUI.instance.LoadScene ("Game");

		// The achievement counters advance only when the level belongs to another user.
		if(levelData.userid != NetworkManager.loggedInUserID)
		{
			SaveManager.UpdateAchievement("achievement4", 1);
			SaveManager.UpdateAchievement("achievement5", 1);
			SaveManager.UpdateAchievement("achievement6", 1);
		}
	}

	/// <summary>
	/// Input is disabled until the request fails (HandleUnlockFailed) or the unlock animation
	/// finishes and the level starts.
	/// </summary>
	void UnlockCard()
	{
		tk2dUIManager.Instance.InputEnabled = false;

		NetworkManager.instance.OnUnlockSuccess += HandleUnlockSuccess;
		NetworkManager.instance.OnUnlockFailed += HandleUnlockFailed;
		NetworkManager.instance.StartCoroutine (NetworkManager.instance.UnlockLevel (levelID));
	}

	void HandleUnlockSuccess (JSONNode response)
	{
		// The server's reply carries the user's new key balance, which replaces the local count.
		SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;

		PlayUnlockAnimation (response);
	}

	void HandleUnlockFailed (string error)
	{
		tk2dUIManager.Instance.InputEnabled = true;

		// Matched case-insensitively; any other error just restores input.
		if(error.ToLower().Contains("not enough keys"))
			PersistantUI.instance.ShowPurchaseKeyDialog (CuriousLocalization.GetLocalizedString("purchase/level"));
	}

	/// <summary>
	/// The overlay starts on top of the unlock button, then over 0.5s slides to the card centre and
	/// grows to the card's size; after that 0.5s delay the key sprite fades in over 0.25s, and the
	/// start of that fade calls ShowSpend.
	/// </summary>
	void PlayUnlockAnimation(JSONNode response)
	{
		CuriousSound.instance.PlaySound ("key-unlock-slide-open", CuriousSoundSFX.All, 1, 1);

		tk2dUIManager.Instance.InputEnabled = false;

		DisableItems ();

		tk2dSlicedSprite card = transform.Find ("Card").GetComponent<tk2dSlicedSprite> ();

		tk2dSlicedSprite unlockButton = transform.Find ("Card/UnlockButton").GetComponent<tk2dSlicedSprite>();

		tk2dSlicedSprite overlay = transform.Find ("Card/UnlockOverlay").GetComponent<tk2dSlicedSprite> ();

		tk2dSpriteAnimator unlock = transform.Find ("Card/UnlockOverlay/Unlock").GetComponent<tk2dSpriteAnimator> ();
		unlock.Sprite.color = unlock.Sprite.color.SetAlpha (0f);

		// Taking the button's position and dimensions first makes the overlay appear to expand out
		// of the button.
		overlay.transform.localPosition = unlockButton.transform.localPosition;
		overlay.transform.SetLocalPosZ (-10);

		overlay.dimensions = unlockButton.dimensions;

		closeButton.gameObject.SetActive (false);

		overlay.gameObject.SetActive (true);
		overlay.transform.DOLocalMove (new Vector3 (0, 0, -10), .5f, false).SetEase (Ease.OutCubic);
		DOTween.To (() => overlay.dimensions, x => overlay.dimensions = x, card.dimensions, .5f).SetEase (Ease.OutCubic);
		DOTween.ToAlpha (() => unlock.Sprite.color, x => unlock.Sprite.color = x, 1, .25f).SetEase (Ease.OutCubic).SetDelay (.5f).OnStart (ShowSpend);
	}

	/// <summary>
	/// UnlockComplete runs once the queued key-spend display reports completion.
	/// </summary>
	void ShowSpend()
	{
		PersistantUI.instance.AddSpendKeyQueue ();

		PersistantUI.instance.OnSpendKeyQueueComplete += UnlockComplete;
	}

	void UnlockComplete()
	{
		tk2dUIManager.Instance.InputEnabled = false;

		PlayUnlock();
	}

	void PlayUnlock()
	{
		CuriousSound.instance.PlaySound ("key-unlock-turn", CuriousSoundSFX.All, 1, 1);
		tk2dSpriteAnimator anim = transform.Find ("Card/UnlockOverlay/Unlock").GetComponent<tk2dSpriteAnimator> ();
		anim.PlayFromFrame (0);
		anim.AnimationCompleted += UnlockAnimationComplete;
	}

	void UnlockAnimationComplete(tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
	{
		// Unsubscribing first keeps a later replay of this animator from starting the level again.
		anim.AnimationCompleted -= UnlockAnimationComplete;

		PlayLevel ();
	}

	void Start()
	{
		// Unload runs fully here because isLoaded starts true; the card then waits for Update to
		// load it.
		DisableItems ();
		Unload ();

		HomePos = transform.localPosition;
	}
	
	public void SetNewHome(Vector3 pos)
	{
		HomePos = pos;
	}
	
	public void ReturnHome()
	{
		transform.DOLocalMove (HomePos, .25f).SetEase (Ease.OutSine);
	}
	
	protected override void Update ()
	{
		// When both managers are set, makeManager's zoom state wins because it is read last.
		bool zoomedIn = false;

		if (uploadManager != null)
			zoomedIn = uploadManager.isZoomed;

		if (makeManager != null)
			zoomedIn = makeManager.isZoomed;

		// Loading and unloading are paused while zoomed so the zoomed card keeps its state.
		if(!zoomedIn)
		{
			float range = 4000;
			
			// A card loads only while its world Y lies strictly between -4000 and 4000, so cards
			// scrolled far away release their previews.
			if(transform.position.y < range && transform.position.y > -range)
			{
				Load();
			}
			else
			{
				Unload();
			}
		}

		if (download != null) 
		{
			transform.Find("Loader/Bar").GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 1);
			// Lerping with Time.deltaTime * 20 closes about a third of the gap per frame at 60
			// fps, smoothing jumps in reported progress.
			transform.Find("Loader/Bar").SetScaleX (Mathf.Lerp (transform.Find("Loader/Bar").localScale.x, download.progress, Time.deltaTime * 20));
		}
		
		base.Update ();
	}
	
	void Load()
	{
		// Update calls this every frame while in range, so the flag makes it run once until Unload
		// clears it.
		if(isLoaded)
			return;
		
		isLoaded = true;

		LoadStart();
		DeactivateCardTop ();
		
		// Stopping earlier coroutines keeps a previous download from finishing after this one
		// starts.
		StopAllCoroutines();
		StartCoroutine (DownloadData ());
	}

	/// <summary>
	/// Local levels always use the Top-Level header, with rating buttons and the play, record and
	/// like counters hidden.
	/// </summary>
	public void SetOfflineData()
	{
		transform.Find ("Card/Top-Lock").gameObject.SetActive (false);
		transform.Find ("Card/Top-Make").gameObject.SetActive (false);
		transform.Find ("Card/Top-Level").gameObject.SetActive (false);
		
		cardTop = transform.Find ("Card/Top-Level");
		
		cardTop.gameObject.SetActive (true);

		transform.Find("Lock").gameObject.SetActive(false);

		transform.Find("Card/PlayButton").gameObject.SetActive(true);
		transform.Find("Card/UnlockButton").gameObject.SetActive(false);

		transform.Find("Card/LikeButton").gameObject.SetActive(false);
		transform.Find("Card/FlagButton").gameObject.SetActive(false);
		
		cardTop.Find ("Plays").GetComponent<Renderer> ().enabled = false;
		cardTop.Find ("Record").GetComponent<Renderer> ().enabled = false;
		cardTop.Find ("Liked").GetComponent<Renderer> ().enabled = false;

		cardTop.Find ("Plays/Text").GetComponent<Renderer> ().enabled = false;
		cardTop.Find ("Record/Text").GetComponent<Renderer> ().enabled = false;
		cardTop.Find ("Liked/Text").GetComponent<Renderer> ().enabled = false;
	}

	public void UnlockTutorial()
	{
		// Shown once per user: only for a locked online card and only until "unlock-intro" is
		// recorded as seen.
		if(isOnline && !levelData.unlocked && !SaveManager.CheckTutorialSeen ("unlock-intro"))
		{
			SaveManager.AddTutorialSeen ("unlock-intro");
			
			// Two hand steps: the first points at the key counter, the second at this card's
			// unlock button offset 100 units right.
			List<AnimationQueue> queue = new List<AnimationQueue>
			{
				new HandAnimationQueue("unlock-1", 
				                       GameObject.Find ("KeyContainer").transform.Find ("Key"),
				                       Vector3.zero, 
				                       Vector3.zero,
				                       0,
				                       0,
				                       -90+75, 
				                       true, 
				                       false),
			
				new HandAnimationQueue("unlock-2", 
				                       transform.Find ("Card/UnlockButton"),
				                       Vector3.right * 100, 
				                       Vector3.zero,
				                       0, 
				                       0,
				                       -90+65,
				                       true, 
				                       false )
			};
			
			LazloController.instance.PlayAnimationQueue (queue);
		}
	}

	public void SetOnlineData(UploadData data)
	{
		bool isMyCard = (data.userid == NetworkManager.loggedInUserID);
		
		transform.Find ("Card/Top-Lock").gameObject.SetActive (false);
		transform.Find ("Card/Top-Make").gameObject.SetActive (false);
		transform.Find ("Card/Top-Level").gameObject.SetActive (false);
		
		// Locked cards use Top-Lock, unlocked cards owned by the logged-in user use Top-Make, and
		// all others use Top-Level.
		if (!data.unlocked) 
		{
			cardTop = transform.Find ("Card/Top-Lock");
		} 
		else if (isMyCard) 
		{
			cardTop = transform.Find ("Card/Top-Make");
		} 
		else 
		{
			cardTop = transform.Find ("Card/Top-Level");
		}
		
		cardTop.gameObject.SetActive (true);
		
		levelData = data;
		
		transform.Find("Card/Block").gameObject.SetActive(!data.unlocked);
		transform.Find("Card/PlayButton").gameObject.SetActive(data.unlocked);
		transform.Find("Card/UnlockButton").gameObject.SetActive(!data.unlocked);
		
		transform.Find("Card/LikeButton").gameObject.SetActive(data.unlocked);
		transform.Find("Card/ShareButton").gameObject.SetActive(data.unlocked);
		transform.Find("Card/FlagButton").gameObject.SetActive(data.unlocked);
		
		transform.Find("Lock").gameObject.SetActive(!data.unlocked);
		transform.Find("Like").gameObject.SetActive(data.unlocked);
		
		levelID = data.levelid;
		
		transform.Find ("Card/Username/Text").GetComponent<Text> ().text = data.username;
		
		// Online cards get their JSON here; DownloadData does not fetch it again.
		levelJSON = data.json;
		
		if (isMyCard) 
		{
			cardTop.Find ("Date").GetComponent<Text> ().text = data.date;
		}

		// Owners and locked cards show only par; others show their score over par, for example
		// "3/5", or "-/5" when the score is 0.
		if (isMyCard || !data.unlocked)
		{
			cardTop.Find ("Par/Text").GetComponent<Text> ().text = data.par.ToString ();
		} 
		else 
		{
			if(data.score == 0)
				cardTop.Find ("Par/Text").GetComponent<Text> ().text = "-/" + data.par.ToString ();
			else
				cardTop.Find ("Par/Text").GetComponent<Text> ().text = data.score.ToString () + "/" + data.par.ToString ();
		}
		
		cardTop.Find ("Record/Text").GetComponent<Text> ().text = data.record.ToString ();
		
		if (data.unlocked) 
		{
			UpdatePlays();
			UpdateLikes();
		} 
		else 
		{
			// The cost is fixed at 1 and fills both the header text and the unlock button label.
			int estimatedCost = GetEstimatedKeyCost();

			cardTop.Find ("Keys/Text").GetComponent<Text> ().text = estimatedCost.ToString() + CuriousLocalization.GetLocalizedString("purchase/key-unlock");
			transform.Find("Card/UnlockButton/Amount").GetComponent<Text>().text = estimatedCost.ToString();
		}
		
		// Passing false only sets the icons, so the cached like count is not changed.
		ChangeLike (data.liked, false);
		ChangeFlag (data.flagged, false);
	}

	int GetEstimatedKeyCost()
	{
		int cost = 1;

		return cost;
	}

	void UpdatePlays()
	{
		if (!cardTop.Find ("Plays/Text"))
			return;
		
		// Counts of 1000 or more are shown in thousands with one decimal, e.g. 1234 gives "1.2k",
		// 999 stays "999".
		if (levelData.plays >= 1000) 
		{
			float thousands = levelData.plays / 1000f;
			
			cardTop.Find ("Plays/Text").GetComponent<Text> ().text = thousands.ToString ("0.0") + "k";
		} 
		else 
		{
			cardTop.Find ("Plays/Text").GetComponent<Text> ().text = levelData.plays.ToString ();
		}
	}
	
	void UpdateLikes()
	{
		if (!cardTop.Find ("Liked/Text"))
			return;
		
		if (levelData.likes >= 1000) 
		{
			float thousands = levelData.likes / 1000f;
			
			cardTop.Find ("Liked/Text").GetComponent<Text> ().text = thousands.ToString ("0.0") + "k";
		} 
		else 
		{
			cardTop.Find ("Liked/Text").GetComponent<Text> ().text = levelData.likes.ToString ();
		}
	}
	
	/// <summary>
	/// The flag icon uses the same filled and outline sprites as the like icon; the cached flagged
	/// state changes only when response is true.
	/// </summary>
	void ChangeFlag(bool value, bool response)
	{
		tk2dSprite icon = transform.Find ("Card/FlagButton/Icon").GetComponent<tk2dSprite> ();
		
		if (value) 
		{
			icon.SetSprite("liked-fill");
		} 
		else 
		{
			icon.SetSprite("liked");
		}
		
		if (response) 
		{
			if (value) 
			{
				levelData.flagged = true;
			} 
			else 
			{
				levelData.flagged = false;
			}
		}
	}
	
	void ChangeLike(bool value, bool response)
	{
		tk2dSprite icon = transform.Find ("Card/LikeButton/Icon").GetComponent<tk2dSprite> ();
		tk2dSprite iconBottom = transform.Find ("Like/Icon").GetComponent<tk2dSprite> ();
		
		if (value) 
		{
			icon.SetSprite("liked-fill");
			iconBottom.SetSprite("liked-fill");
		} 
		else 
		{
			icon.SetSprite("liked");
			iconBottom.SetSprite("liked");
		}
		
		// The count changes only on a real transition: with 10 likes and liked false, a liked
		// reply makes it 11, and a second liked reply leaves it at 11.
		if (response) 
		{
			//DO RESPONSE TO LIKE RATING
			if (value) 
			{
				if(!levelData.liked)
					levelData.likes++;

				levelData.liked = true;
			} 
			else 
			{
				if(levelData.liked)
					levelData.likes--;

				levelData.liked = false;
			}
			
			UpdateLikes();
		}
	}
	
	/// <summary>
	/// Either pending flag is cleared, since like and flag share these events; the reply's integer
	/// fields count as true when non-zero.
	/// </summary>
	void HandleRateSuccess (JSONNode response)
	{
		isLiking = false;
		isFlagging = false;
		
		ChangeFlag (response["flagged"].AsInt == 0 ? false : true, true);
		ChangeLike (response["liked"].AsInt == 0 ? false : true, true);
	}

	void HandleRateFailed (string error)
	{
		isLiking = false;
		isFlagging = false;
	}
	
	IEnumerator DownloadData()
	{
		if(isOnline)
		{
		}
		else
		{
			//LEVEL OFFLINE
			string path = Application.persistentDataPath + "/localuser/" + NetworkManager.loggedInUserID;
			
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			
			levelJSON = JSONNode.LoadFromFile(path + "/" + dataName + ".json");
		}

		// Level reconstruction must finish before mechanics are set, so it is awaited as a nested
		// coroutine.
		if(!isError)
		{
			yield return StartCoroutine (ReconstructLevel ());
			SetMechanics ();
		}

		DoneLoading ();
		
		yield return null;
	}

	/// <summary>
	/// Shows the error view or reveals the card header, but only once per cycle because of isReady.
	/// </summary>
	void DoneLoading()
	{
		if(isReady)
			return;
		
		isReady = true;
		
		if (isError) 
		{
			LoadError();
			DeactivateCardTop();
		} 
		else 
		{
			LoadStop();
			ActivateCardTop();
		}
	}
	
	void Unload()
	{
		if (!isLoaded)
			return;

		isLoaded = false;
		isReady = false;
		
		isError = false;

		// Stops a running DownloadData so it cannot call DoneLoading after the card is unloaded.
		StopAllCoroutines ();

		// Only the local JSON is dropped; online JSON comes from SetOnlineData and is not fetched
		// again by DownloadData.
		if (!isOnline) 
		{
			levelJSON = null;
		}

		DestroyLevel();
		
		LoadStart();
		LoaderDisabled ();
		
		DeactivateCardTop ();
	}
	
	/// <summary>
	/// Each child is checked first because the three header variants have different sets of
	/// children.
	/// </summary>
	void ActivateCardTop()
	{
		if (cardTop.Find ("Keys"))
			cardTop.Find ("Keys").gameObject.SetActive (true);
		if (cardTop.Find ("Date"))
			cardTop.Find ("Date").gameObject.SetActive (true);
		if (cardTop.Find ("Key"))
			cardTop.Find ("Key").gameObject.SetActive (true);
		if (cardTop.Find ("Par"))
			cardTop.Find ("Par").gameObject.SetActive (true);
		if (cardTop.Find ("Record"))
			cardTop.Find ("Record").gameObject.SetActive (true);
		if (cardTop.Find ("Plays"))
			cardTop.Find ("Plays").gameObject.SetActive (true);
		if (cardTop.Find ("Liked"))
			cardTop.Find ("Liked").gameObject.SetActive (true);
	}
	
	void DeactivateCardTop()
	{
		if (cardTop.Find ("Keys"))
			cardTop.Find ("Keys").gameObject.SetActive (false);
		if (cardTop.Find ("Date"))
			cardTop.Find ("Date").gameObject.SetActive (false);
		if (cardTop.Find ("Key"))
			cardTop.Find ("Key").gameObject.SetActive (false);
		if (cardTop.Find ("Par"))
			cardTop.Find ("Par").gameObject.SetActive (false);
		if (cardTop.Find ("Record"))
			cardTop.Find ("Record").gameObject.SetActive (false);
		if (cardTop.Find ("Plays"))
			cardTop.Find ("Plays").gameObject.SetActive (false);
		if (cardTop.Find ("Liked"))
			cardTop.Find ("Liked").gameObject.SetActive (false);
	}
}
