/*
 * Runs the end-of-level results screen. Setup stores the result, fills in the level's stats and
 * starts the out-transition. When the transition ends, TransitionComplete may first play a
 * LazloController reaction. It then uploads the score if the level was passed. Either score
 * callback re-enables input and picks the title and trophy through UpdateEnding. The like and flag
 * buttons send rate requests, with a busy flag for each. The shuffle button requests a random
 * level, plays a key-unlock sequence, then loads the Game scene with the returned level, keeping
 * the server reply in randomJSON between those steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using CuriousUI;
using DG.Tweening;
using SimpleJSON;

public class EndManager : EndScreen {

	/// <summary>
	/// Holds the current level's JSON, which is reused by the Replay and Next buttons.
	/// </summary>
	public GenerateLevel Level;

	/// <summary>
	/// Generic buttons; HandleRelease tells them apart by GameObject name ("MenuButton",
	/// "ShareButton", "ReplayButton", "NextButton").
	/// </summary>
	public tk2dUIItem[] items;
	public tk2dUIItem likeButton;
	public tk2dUIItem flagButton;
	public tk2dUIItem shuffleButton;

	public tk2dSpriteAnimator trophyAnimator;

	/// <summary>
	/// Server reply kept from HandleRandomSuccess until GoToRandomLevel reads its "data" node,
	/// after the unlock animations.
	/// </summary>
	private JSONNode randomJSON;
	/// <summary>
	/// While true, presses on that button are ignored until HandleRateSuccess or HandleRateFailed
	/// clears the flag.
	/// </summary>
	private bool isLiking,isFlagging;

	// delayed results
	private bool endPass;
	private int endScore;
	private int endPar;

	/// <summary>
	/// Each subscription here has a matching removal in OnDisable, so re-enabling the screen does
	/// not call any handler twice.
	/// </summary>
	void OnEnable(){
		PersistantUI.instance.OnAndroidBack += HandleBack;

		likeButton.OnDownUIItem += HandleLikeDown;
		likeButton.OnReleaseUIItem += HandleLikeRelease;

		flagButton.OnDownUIItem += HandleFlagDown;
		flagButton.OnReleaseUIItem += HandleFlagRelease;

		shuffleButton.OnDownUIItem += HandleShuffleDown;
		shuffleButton.OnReleaseUIItem += HandleShuffleRelease;

		foreach(tk2dUIItem i in items){
			i.OnDownUIItem += HandleDown;
			i.OnReleaseUIItem += HandleRelease;
		}
	}

	void OnDisable(){
		PersistantUI.instance.OnAndroidBack -= HandleBack;

		likeButton.OnDownUIItem -= HandleLikeDown;
		likeButton.OnReleaseUIItem -= HandleLikeRelease;

		flagButton.OnDownUIItem -= HandleFlagDown;
		flagButton.OnReleaseUIItem -= HandleFlagRelease;

		shuffleButton.OnDownUIItem -= HandleShuffleDown;
		shuffleButton.OnReleaseUIItem -= HandleShuffleRelease;

		foreach(tk2dUIItem i in items){
			i.OnDownUIItem -= HandleDown;
			i.OnReleaseUIItem -= HandleRelease;
		}
	}

	/// <summary>
	/// Entry point for showing the screen. The result is stored in the end* fields because the
	/// title and trophy are only chosen later, once the score upload answers.
	/// </summary>
	public void Setup(bool passed, int score = 0, int par = 0){
		
		endPass = passed;
		endScore = score;
		endPar = par;

		Text title = transform.Find("Title").GetComponent<Text>();
		Text resultScore = transform.Find("Score").GetComponent<Text>();

		Text playerPar = transform.Find("Info/Trophy/Text").GetComponent<Text>();
		Text levelOwner = transform.Find("Username").GetComponent<Text>();

		// The par is shown at once; the score text waits for UpdateEnding.
		playerPar.text = par.ToString();
		levelOwner.text = SaveManager.LevelData.username;

		// Plays are counted here, on the local LevelData, once per Setup call.
		UpdateRecord(passed,score);
		UpdatePlays();
		UpdateLikes();

		// Passing false only sets the icons from the saved state, without changing the like count.
		ChangeLike(SaveManager.LevelData.liked,false);
		ChangeFlag(SaveManager.LevelData.flagged,false);

		transform.Find("NextButton").gameObject.SetActive(false);
		transform.Find("ShuffleButton").gameObject.SetActive(true);

		transform.Find("ShareButton").gameObject.SetActive(true);
		transform.Find("ShareBlock").gameObject.SetActive(false);

		// Score upload and reactions start from TransitionComplete, after the out-transition
		// finishes.
		LevelTransition.instance.OnTransitionOutCallback += TransitionComplete;
		LevelTransition.instance.TransitionOut();
	}

	/// <summary>
	/// Chooses the title text and trophy animation from the stored result. setRecord wins over
	/// every other passing case. Example: pass with score 3 and par 4 gives "trophy-birdie", while
	/// pass with score 5 and par 4 gives the "end/failed" title and "trophy-lose". A failed level
	/// shows no score text.
	/// </summary>
	void UpdateEnding(bool setRecord){

		Text title = transform.Find("Title").GetComponent<Text>();
		Text resultScore = transform.Find("Score").GetComponent<Text>();

		if(endPass){
			resultScore.text = endScore.ToString()+"/"+endPar.ToString();
			if(setRecord){
				title.text = CuriousLocalization.GetLocalizedString("end/passed");
				// Stops any pending DelayedTrophyAnim so that only the latest trophy choice is
				// played.
				StopAllCoroutines();
				StartCoroutine(DelayedTrophyAnim(0.5f,"trophy-best"));
			}else if(endScore == endPar){
				title.text = CuriousLocalization.GetLocalizedString("end/passed");
				StopAllCoroutines();
				StartCoroutine(DelayedTrophyAnim(0.5f,"trophy-regular"));
			}else if(endScore < endPar){
				title.text = CuriousLocalization.GetLocalizedString("end/passed");
				StopAllCoroutines();
				StartCoroutine(DelayedTrophyAnim(0.5f,"trophy-birdie"));
			}else{
				title.text = CuriousLocalization.GetLocalizedString("end/failed");
				StopAllCoroutines();
				StartCoroutine(DelayedTrophyAnim(0.5f,"trophy-lose"));
			}
		}else{
			resultScore.text = string.Empty;
			title.text = CuriousLocalization.GetLocalizedString("end/failed");
			StopAllCoroutines();
			StartCoroutine(DelayedTrophyAnim(0.5f,"trophy-lose"));
		}
	}

	void TransitionComplete(){
		// LazloReaction returns true when it has started an animation; in that case LazloComplete
		// is left to the animation's finish event.
		if(!LazloReaction()){
			LazloComplete();
		}
	}

	/// <summary>
	/// Passed levels go to the server, and the reply is handled by HandleScoreSuccess or
	/// HandleScoreFailed. Failed levels skip the upload and take the failure path directly.
	/// </summary>
	void LazloComplete(){
		
		if(endPass){
			NetworkManager.instance.OnScoreSuccess += HandleScoreSuccess;
			NetworkManager.instance.OnScoreFailed += HandleScoreFailed;
			
			NetworkManager.instance.StartCoroutine(NetworkManager.instance.UploadScore(SaveManager.LoadID,endScore));
		}else{
			HandleScoreFailed("Failed");
		}
	}

	/// <summary>
	/// Plays a reaction only every few endings. The shared counter is decremented each call; for
	/// example, 3 becomes 2 and no reaction plays, while 1 becomes 0 and one does. After a
	/// reaction, the counter is reset to 2, 3 or 4, because Unity's int Random.Range excludes its
	/// maximum.
	/// </summary>
	bool LazloReaction(){
		SaveManager.LazloReactionCount--;
		if(SaveManager.LazloReactionCount > 0){
			return false;
		}
		SaveManager.LazloReactionCount = Random.Range(2,5);

		// A failed level keeps "Poor", the same as passing above par.
		string result = "Poor";
		if(endPass){
			if(endScore == endPar){
				result = "Par";
			}else if(endScore < endPar){
				result = "Good";
			}else{
				result = "Poor";
			}
		}

		string anim = string.Empty;
		List<string> animations = new List<string>();

		switch(result){
			case "Good":
				animations = new List<string>{
					"good-1",
					"good-2",
					"good-3",
					"good-4",
					"good-5",
					"good-6"
				};
				// Removing the animation played last time keeps the same clip from repeating twice
				// in a row. If the last one is not in the list, Remove changes nothing and all six
				// stay eligible.
				animations.Remove(LazloController.instance.lastGoodAnim);
				anim = animations[Random.Range(0,animations.Count)];
				LazloController.instance.lastGoodAnim = anim;
				break;
			case "Par":
				animations = new List<string>{
					"par-0",
					"par-1",
					"par-2",
					"par-3",
					"par-4",
					"par-5"
				};
				animations.Remove(LazloController.instance.lastParAnim);
				anim = animations[Random.Range(0,animations.Count)];
				LazloController.instance.lastParAnim = anim;
				break;
			case "Poor":
				animations = new List<string>{
					"poor-1",
					"poor-2",
					"poor-3",
					"poor-4",
					"poor-5"
				};
				animations.Remove(LazloController.instance.lastPoorAnim);
				anim = animations[Random.Range(0,animations.Count)];
				LazloController.instance.lastPoorAnim = anim;
				break;
		}

		LazloController.instance.PlayAnimation(anim);
		// LazloController drops its finish handlers as it calls them, so LazloComplete runs once,
		// when the playing animation finishes.
		LazloController.instance.OnFinishAnimation += LazloComplete;

		return true;
	}

	/// <summary>
	/// Hides the trophy, waits the given seconds, then plays the sound and the clip of the same
	/// name and shows it. "trophy-best" also turns on the trophy text straight away.
	/// </summary>
	IEnumerator DelayedTrophyAnim(float delay,string anim){
		if(anim == "trophy-best"){
			transform.Find("Trophy/Text").gameObject.SetActive(true);
		}

		trophyAnimator.gameObject.SetActive(false);
		yield return new WaitForSeconds(delay);
		CuriousSound.instance.PlaySound(anim,CuriousSoundSFX.Game,1f,1f);

		trophyAnimator.Play(anim);
		trophyAnimator.gameObject.SetActive(true);
	}

	/// <summary>
	/// Only a passing run can lower the stored record. Example: record 12 and 9 moves shows 9 and
	/// saves 9, while 14 moves keeps showing 12.
	/// </summary>
	void UpdateRecord(bool passed, int moves){
		Text userRecord = transform.Find("Info/World/Text").GetComponent<Text>();
		if(passed){
			if(moves < SaveManager.LevelData.record){
				userRecord.text = moves.ToString();
				SaveManager.LevelData.record = moves;
			}else{
				userRecord.text = SaveManager.LevelData.record.ToString();
			}
		}else{
			userRecord.text = SaveManager.LevelData.record.ToString();
		}
	}

	/// <summary>
	/// Counts this play before displaying it. Values of 1000 or more are shown in thousands with
	/// one decimal; for example, 1234 becomes "1.2k", while 999 stays "999".
	/// </summary>
	void UpdatePlays(){
		SaveManager.LevelData.plays ++;

		Text plays = transform.Find("Info/Plays/Text").GetComponent<Text>();
		if(SaveManager.LevelData.plays >= 1000){
			float thousands = SaveManager.LevelData.plays / 1000f;
			plays.GetComponent<Text>().text = thousands.ToString("0.0")+"k";
		}else{
			plays.GetComponent<Text>().text = SaveManager.LevelData.plays.ToString();
		}
	}

	void UpdateLikes(){
		Text likes = transform.Find("Info/Likes/Text").GetComponent<Text>();
		if(SaveManager.LevelData.likes >= 1000){
			float thousands = SaveManager.LevelData.likes / 1000f;
			likes.GetComponent<Text>().text = thousands.ToString("0.0")+"k";
		}else{
			likes.GetComponent<Text>().text = SaveManager.LevelData.likes.ToString();
		}
	}

	/// <summary>
	/// Sets the icon to match value. With response true it also stores the server state, changing
	/// the like count only on a real change. Example: not liked before and liked now adds one;
	/// liked before and liked now adds nothing.
	/// </summary>
	void ChangeLike(bool value,bool response){
		tk2dSprite icon = transform.Find("LikeButton/Icon").GetComponent<tk2dSprite>();
		if(value){
			icon.SetSprite("liked-fill");
		}else{
			icon.SetSprite("liked");
		}
		if(response){
			if(value){
				if(!SaveManager.LevelData.liked){
					SaveManager.LevelData.likes ++;
				}
				SaveManager.LevelData.liked = true;
			}else{
				if(SaveManager.LevelData.liked){
					SaveManager.LevelData.likes --;
				}
				SaveManager.LevelData.liked = false;
			}
			UpdateLikes();
		}
	}

	/// <summary>
	/// Same pattern as ChangeLike, but without a counter; response true stores the flagged state.
	/// </summary>
	void ChangeFlag(bool value,bool response){
		tk2dSprite icon = transform.Find("FlagButton/Icon").GetComponent<tk2dSprite>();
		if(value){
			icon.SetSprite("liked-fill");
		}else{
			icon.SetSprite("liked");
		}
		if(response){
			if(value){
				SaveManager.LevelData.flagged = true;
			}else{
				SaveManager.LevelData.flagged = false;
			}
		}
	}

	/// <summary>
	/// One pair of rate handlers serves both buttons, so both busy flags are cleared. Both states
	/// are then applied from the reply, where any nonzero int counts as true.
	/// </summary>
	void HandleRateSuccess(JSONNode response){
		isLiking = false;
		isFlagging = false;

		ChangeFlag(response["flagged"].AsInt != 0 ? true : false,true);
		ChangeLike(response["liked"].AsInt != 0 ? true : false,true);
	}

	void HandleRateFailed(string error){
		isLiking = false;
		isFlagging = false;
	}

	void HandleScoreSuccess(JSONNode response, int levelID){
		if(AnalyticsManager.instance != null){
			AnalyticsManager.instance.TagEvent("Completed Level",new Dictionary<string,object>{
				{"Level ID",levelID}
			});
		}

		// Input is turned back on here and in HandleScoreFailed, whichever callback arrives.
		tk2dUIManager.Instance.InputEnabled = true;

		AnimateEnding();
		bool isRecord = response["setrecord"].AsBool;

		UpdateEnding(isRecord);

		// Level and XP are read before they are overwritten, so the drop-earn queue receives the
		// previous values.
		int oldLevel = SaveManager.Level;
		int oldXP = SaveManager.XP;

		SaveManager.Level = response["userdata"]["level"].AsInt;
		SaveManager.XP = response["userdata"]["xp"].AsInt;

		SaveManager.Drops = response["userdata"]["currency_drops"].AsInt;
		SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;

		SaveManager.UpdateProfileAchievements();

		int dropReward = response["dropreward"].AsInt;
		int keyReward = response["keyreward"].AsInt;

		if(dropReward > 0){
			PersistantUI.instance.AddEarnDropQueue(dropReward,oldLevel,oldXP);
		}
		if(keyReward > 0){
			PersistantUI.instance.AddEarnKeyQueue(keyReward);
		}

		print("MISSIONS UPDATED: "+response["missiondata"].Count);

		// Each mission update is queued for display. A mission whose current count reaches its
		// required count sets HasNewMissions. With required 0 and current above 0, the float
		// division gives infinity, which also sets it.
		if(response["missiondata"].Count > 0){
			foreach(JSONNode mission in response["missiondata"].Childs){
				float percent = (float)mission["current"].AsInt / (float)mission["required"].AsInt;
				if(percent >= 1f){
					SaveManager.HasNewMissions = true;
				}
				PersistantUI.instance.AddMissionQueue(
					mission["missionid"].AsInt,
					mission["type"].Value,
					mission["previous"].AsInt,
					mission["current"].AsInt,
					mission["required"].AsInt
					);
			}
		}

		// The drops intro is queued only when drops were earned; the shuffle intro below is queued
		// every time.
		if(dropReward > 0){
			List<AnimationQueue> dropQueue = new List<AnimationQueue>{
				new HandAnimationQueue("drops-1",GameObject.Find("PaintContainer").transform.Find("Paint"),
					Vector3.zero,Vector3.zero,0f,0f,-15f,false,false)
			};
			PersistantUI.instance.AddLazloQueue("drops-intro",dropQueue);
		}

		List<AnimationQueue> shuffleQueue = new List<AnimationQueue>{
			new HandAnimationQueue("random-1",GameObject.Find("ShuffleButton").transform,Vector3.zero,
				Vector3.zero,0f,0f,15f,false,false)
		};

		PersistantUI.instance.AddLazloQueue("shuffle-intro",shuffleQueue);
	}

	void HandleScoreFailed(string error){
		tk2dUIManager.Instance.InputEnabled = true;

		AnimateEnding();
		UpdateEnding(false);
	}

	#region UI Events

	/// <summary>
	/// Press feedback: stops running tweens on the button and shrinks it to 0.9. Ignored while a
	/// like request is pending.
	/// </summary>
	void HandleLikeDown(tk2dUIItem item){
		if(isLiking){return;}

		DOTween.Kill(item.transform,false);
		item.transform.localScale = Vector3.one * 0.9f;
	}

	/// <summary>
	/// Sets the busy flag first, so further releases do nothing until the rate reply arrives. Then
	/// sends a "liked" rate request for the loaded level.
	/// </summary>
	void HandleLikeRelease(tk2dUIItem item){
		if(isLiking){return;}
		isLiking = true;

		CuriousSound.instance.PlaySound("like-level",CuriousSoundSFX.All,1f,1f);
		if(AnalyticsManager.instance != null){
			AnalyticsManager.instance.TagEvent("End Clicked Like Button");
		}

		DOTween.Kill(item.transform,false);
		item.transform.DOScale(Vector3.one * 1f,0.25f).SetEase(Ease.OutBack,5f);

		// Rate handlers are added on every press; NetworkManager drops them when the request ends.
		NetworkManager.instance.OnRateSuccess += HandleRateSuccess;
		NetworkManager.instance.OnRateFailed += HandleRateFailed;

		NetworkManager.instance.StartCoroutine(NetworkManager.instance.RateLevel(SaveManager.LoadID,"liked"));
	}

	void HandleFlagDown(tk2dUIItem item){
		if(isFlagging){return;}

		DOTween.Kill(item.transform,false);
		item.transform.localScale = Vector3.one * 0.9f;
	}

	/// <summary>
	/// Same flow as HandleLikeRelease, but with the flag busy state and a "flagged" request.
	/// </summary>
	void HandleFlagRelease(tk2dUIItem item){
		if(isFlagging){return;}
		isFlagging = true;

		CuriousSound.instance.PlaySound("click-1",CuriousSoundSFX.All,1f,1f);
		if(AnalyticsManager.instance != null){
			AnalyticsManager.instance.TagEvent("End Clicked Flag Button");
		}

		DOTween.Kill(item.transform,false);
		item.transform.DOScale(Vector3.one * 1f,0.25f).SetEase(Ease.OutBack,5f);

		NetworkManager.instance.OnRateSuccess += HandleRateSuccess;
		NetworkManager.instance.OnRateFailed += HandleRateFailed;

		NetworkManager.instance.StartCoroutine(NetworkManager.instance.RateLevel(SaveManager.LoadID,"flagged"));
	}

	void HandleDown(tk2dUIItem item){
		DOTween.Kill(item.transform,false);
		item.transform.localScale = Vector3.one * 0.8f;
	}

	/// <summary>
	/// Returns to the Make scene when the level was started from there, and to Play otherwise. Also
	/// used by the Android back button and the menu button.
	/// </summary>
	void HandleBack(){
		CuriousSound.instance.PlaySound("click-2",CuriousSoundSFX.All,1f,1f);

		if(SaveManager.MakePlayingLevel){
			PersistantUI.instance.LoadScene("Make");
		}else{
			PersistantUI.instance.LoadScene("Play");
		}
	}

	/// <summary>
	/// Springs the button back to full size and plays a fill effect. Fill-Black grows over 0.25 s
	/// and is then reset to scale 0. Fill-Color starts growing at 0.125 s and fades out from 0.25 s
	/// to 0.5 s, then resets. The button's action then runs according to its name.
	/// </summary>
	void HandleRelease(tk2dUIItem item){
		DOTween.Kill(item.transform,false);
		item.transform.DOScale(Vector3.one * 1f,0.25f).SetEase(Ease.OutBack,5f);

		float time = 0.25f;
		DOTween.Kill(item.transform.Find("Fill-Black"),false);
		DOTween.Kill(item.transform.Find("Fill-Color"),false);
		item.transform.Find("Fill-Black").localScale = Vector3.zero;
		item.transform.Find("Fill-Color").localScale = Vector3.zero;

		item.transform.Find("Fill-Black").DOScale(Vector3.one,time).SetEase(Ease.OutCubic).OnComplete(() => {
			ResetScale(item.transform.Find("Fill-Black"));
		});
		item.transform.Find("Fill-Color").DOScale(Vector3.one,time).SetEase(Ease.OutCubic).SetDelay(time * 0.5f);

		tk2dSlicedSprite resetsprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();
		// The fade tween is tagged with the sprite's instance ID, so a quick second press kills
		// the old fade before alpha is restored to 1.
		DOTween.Kill(resetsprite.gameObject.GetInstanceID(),false);
		resetsprite.color = new Color(resetsprite.color.r,resetsprite.color.g,resetsprite.color.b,1f);
		DOTween.ToAlpha(()=> resetsprite.color,x=> resetsprite.color = x,0f,time).SetEase(Ease.OutCubic).SetDelay(time).OnComplete(()=>{
			ResetScale(item.transform.Find("Fill-Color"));
		}).SetId(resetsprite.gameObject.GetInstanceID());

		switch(item.name){
			case "MenuButton":
				HandleBack();
				break;
			case "ShareButton":
				CuriousSound.instance.PlaySound("click-1",CuriousSoundSFX.All,1f,1f);
				if(AnalyticsManager.instance != null){
					AnalyticsManager.instance.TagEvent("End Clicked Share Button");
				}
				PersistantUI.instance.ShowShareDialog(SaveManager.LoadID);
				break;
			case "ReplayButton":
				CuriousSound.instance.PlaySound("click-1",CuriousSoundSFX.All,1f,1f);
				if(AnalyticsManager.instance != null){
					AnalyticsManager.instance.TagEvent("Level Replayed");
				}
				SaveManager.LoadData = Level.levelJSON;
				SaveManager.TestingLevel = false;
				PersistantUI.instance.LoadScene("Game");
				break;
			case "NextButton":
				CuriousSound.instance.PlaySound("click-1",CuriousSoundSFX.All,1f,1f);
				if(AnalyticsManager.instance != null){
					AnalyticsManager.instance.TagEvent("Level Next Local");
				}
				
				// Moves to the next story level by name; if there is none, the Story scene is
				// loaded instead.
				StoryData data = SaveManager.GetNextStoryLevel(Level.levelJSON["name"].Value);
				if(data.levelJSON != null){
					SaveManager.LoadData = data.levelJSON;
					SaveManager.LoadWorld = data.world;
					SaveManager.TestingLevel = false;
					PersistantUI.instance.LoadScene("Game");
				}else{
					PersistantUI.instance.LoadScene("Story");
				}
				break;
		}
	}

	void HandleShuffleDown(tk2dUIItem item){
		DOTween.Kill(item.transform,false);
		item.transform.localScale = Vector3.one * 0.9f;
	}

	/// <summary>
	/// Input stays disabled while the random-level request and its unlock animation run;
	/// HandleRandomFailed turns it back on.
	/// </summary>
	void HandleShuffleRelease(tk2dUIItem item){
		DOTween.Kill(item.transform,false);
		item.transform.DOScale(Vector3.one * 1f,0.25f).SetEase(Ease.OutBack,5f);

		tk2dUIManager.Instance.InputEnabled = false;
		CuriousSound.instance.PlaySound("key-unlock-click",CuriousSoundSFX.All,1f,1f);
		NetworkManager.instance.OnRandomSuccess += HandleRandomSuccess;
		NetworkManager.instance.OnRandomFailed += HandleRandomFailed;
		// The current level's id is passed along with the request.
		NetworkManager.instance.StartCoroutine(NetworkManager.instance.RandomLevel(SaveManager.LevelData.levelid));
	}

	/// <summary>
	/// Saves the reply for GoToRandomLevel and updates the key count. It slides the fill, fades out
	/// the icons, then fades in the lock, whose completion calls PlayUnlock.
	/// </summary>
	void HandleRandomSuccess(JSONNode response){
		SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;

		randomJSON = response;

		tk2dSprite icon = shuffleButton.transform.Find("Icon").GetComponent<tk2dSprite>();
		tk2dSprite keyicon = shuffleButton.transform.Find("KeyIcon").GetComponent<tk2dSprite>();
		tk2dSprite unlock = shuffleButton.transform.Find("Unlock").GetComponent<tk2dSprite>();

		CuriousSound.instance.PlaySound("key-unlock-slide-open",CuriousSoundSFX.All,1f,1f);
		float delay = 0.25f;
		shuffleButton.transform.Find("Fill-Black").DOLocalMove(new Vector3(0,0,1f),delay).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(()=> icon.color,x=> icon.color = x,0f,delay).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(()=> keyicon.color,x=> keyicon.color = x,0f,delay).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(()=> unlock.color,x=> unlock.color = x,1f,delay).SetEase(Ease.OutCubic).SetDelay(delay).OnComplete(PlayUnlock);
	}

	/// <summary>
	/// A "not enough keys" error opens the key purchase dialog, with the text compared
	/// case-insensitively. Any other error fades the button into its blocked look and removes its
	/// press handlers, so it cannot be pressed again on this screen.
	/// </summary>
	void HandleRandomFailed(string error){

		tk2dUIManager.Instance.InputEnabled = true;
		if(error.ToLower().Contains("not enough keys")){
			PersistantUI.instance.ShowPurchaseKeyDialog(CuriousLocalization.GetLocalizedString("purchase/random-level"));
		}else{
			tk2dSlicedSprite border = shuffleButton.GetComponent<tk2dSlicedSprite>();
			tk2dSprite icon = shuffleButton.transform.Find("Icon").GetComponent<tk2dSprite>();
			tk2dSprite keyicon = shuffleButton.transform.Find("KeyIcon").GetComponent<tk2dSprite>();
			tk2dSlicedSprite fill = shuffleButton.transform.Find("Fill-Black").GetComponent<tk2dSlicedSprite>();
			tk2dTiledSprite block = shuffleButton.transform.Find("Block").GetComponent<tk2dTiledSprite>();

			float delay = 0.25f;
			DOTween.ToAlpha(()=> border.color,x=> border.color = x,0f,delay).SetEase(Ease.OutCubic);
			DOTween.ToAlpha(()=> icon.color,x=> icon.color = x,0f,delay).SetEase(Ease.OutCubic);
			DOTween.ToAlpha(()=> keyicon.color,x=> keyicon.color = x,0f,delay).SetEase(Ease.OutCubic);
			DOTween.ToAlpha(()=> fill.color,x=> fill.color = x,0f,delay).SetEase(Ease.OutCubic);
			DOTween.ToAlpha(()=> block.color,x=> block.color = x,1f,delay).SetEase(Ease.OutCubic);

			shuffleButton.OnDownUIItem -= HandleShuffleDown;
			shuffleButton.OnReleaseUIItem -= HandleShuffleRelease;
		}
	}

	/// <summary>
	/// Queues the key-spend display and continues to UnlockComplete once that queue reports it is
	/// done.
	/// </summary>
	void PlayUnlock(){
		PersistantUI.instance.AddSpendKeyQueue();
		PersistantUI.instance.OnSpendKeyQueueComplete += UnlockComplete;
	}

	/// <summary>
	/// Plays the lock animation from its first frame and loads the random level when the clip ends.
	/// </summary>
	void UnlockComplete(){
		tk2dUIManager.Instance.InputEnabled = false;
		CuriousSound.instance.PlaySound("key-unlock-turn",CuriousSoundSFX.All,1f,1f);
		tk2dSpriteAnimator keyanim = shuffleButton.transform.Find("Unlock").GetComponent<tk2dSpriteAnimator>();
		keyanim.PlayFromFrame(0);
		keyanim.AnimationCompleted += UnlockAnimationComplete;
	}

	void UnlockAnimationComplete(tk2dSpriteAnimator anim,tk2dSpriteAnimationClip clip){
		// The handler is removed before the level loads, so a later run of the clip cannot trigger
		// a second load.
		anim.AnimationCompleted -= UnlockAnimationComplete;
		GoToRandomLevel();
	}

	/// <summary>
	/// Builds an UploadData from the saved reply and makes it the level to play. The file field is
	/// decoded from Base64 into level JSON. The date is read as seconds since 1970-01-01 and shown
	/// as a short date. Any nonzero int flag counts as true.
	/// </summary>
	void GoToRandomLevel(){
		if(AnalyticsManager.instance != null){
			AnalyticsManager.instance.TagEvent("Level Next Random");
		}
		
		JSONNode data = randomJSON["data"];
		JSONNode levelData = JSONNode.LoadFromBase64(data["file"].Value);
		System.DateTime createdDate = new System.DateTime(1970,1,1,0,0,0,0).AddSeconds(data["date"].AsInt);
		
		UploadData randomLevel = new UploadData(
			data["id"].AsInt,
			data["username"].Value,
			data["userid"].AsInt,
			levelData,
			createdDate.ToShortDateString(),
			data["par"].AsInt,
			data["score"].AsInt,
			data["record"].AsInt,
			data["plays"].AsInt,
			data["likes"].AsInt,
			data["liked"].AsInt != 0 ? true : false,
			data["flagged"].AsInt != 0 ? true : false,
			data["unlocked"].AsInt != 0 ? true : false,
			string.Empty,
			false
			);

		// Records whether the player came from the Make scene, so HandleBack in the next game
		// returns to the right place.
		SaveManager.MakePlayingLevel = Application.loadedLevelName == "Make";
		
		SaveManager.LevelData = randomLevel;
		SaveManager.LoadID = randomLevel.levelid;
		SaveManager.LoadData = randomLevel.json;
		SaveManager.TestingLevel = false;

		PersistantUI.instance.LoadScene("Game");

		// The three achievements count only random levels made by a different user than the
		// logged-in one.
		if(randomLevel.userid != NetworkManager.loggedInUserID){
			SaveManager.UpdateAchievement("achievement4",1);
			SaveManager.UpdateAchievement("achievement5",1);
			SaveManager.UpdateAchievement("achievement6",1);
		}
	}

	/// <summary>
	/// Used by tween completions to collapse a fill back to zero scale, ready for the next press.
	/// </summary>
	void ResetScale(Transform t){
		t.localScale = Vector3.zero;
	}

	#endregion
}
