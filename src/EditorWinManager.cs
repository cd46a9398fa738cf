/*
 * Runs the end screen for a level built in the editor: it shows moves over par and the current UTC
 * date, then, after the transition out, turns input back on and may queue a one-time tutorial hand
 * animation. Pressing a button scales it down, and releasing it bounces it back, plays a fill
 * flash, then acts by the button's GameObject name. To submit, the player holds the submit button
 * while its Mask shrinks, and letting go early grows the Mask back. A finished hold uploads
 * through GenerateLevel, and UploadComplete then swaps the back and replay buttons for share,
 * marks the level as a duplicate, or resets for a retry.
 */
using UnityEngine;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine.SceneManagement;
using System;

public class EditorWinManager : EndScreen {

	public GenerateLevel Level;
	public tk2dUIItem[] items;

	public tk2dUIItem submitButton;
	public tk2dUIItem checkButton;

	/// <summary>
	/// isSubmitting becomes true in SubmitComplete and is cleared only on a non-duplicate upload
	/// error. While it is true, both submit handlers return at once. isHolding pairs each submit
	/// press with its release.
	/// </summary>
	bool isSubmitting;
	bool isHolding;

	/// <summary>
	/// Stays -1 until an upload succeeds, and ShareLevel does nothing while it is -1.
	/// </summary>
	int submittedID = -1;
	
	/// <summary>
	/// Every subscription here is removed in OnDisable. A handler added here without its removal
	/// there would run twice after the object is disabled and enabled again.
	/// </summary>
	void OnEnable(){
		PersistantUI.instance.OnAndroidBack += HandleBack;
		
		submitButton.OnDownUIItem += HandleSubmitDown;
		submitButton.OnReleaseUIItem += HandleSubmitRelease;

		checkButton.OnDownUIItem += HandleCheckDown;
		checkButton.OnReleaseUIItem += HandleCheckRelease;	

		foreach(tk2dUIItem item in items){
			item.OnDownUIItem += HandleDown;
			item.OnReleaseUIItem += HandleRelease;
		}
	}


	

	void OnDisable(){
		PersistantUI.instance.OnAndroidBack -= HandleBack;

		submitButton.OnDownUIItem -= HandleSubmitDown;
		submitButton.OnReleaseUIItem -= HandleSubmitRelease; 

		checkButton.OnDownUIItem -= HandleCheckDown;
		checkButton.OnReleaseUIItem -= HandleCheckRelease;
				
		foreach(tk2dUIItem item in items){
			item.OnDownUIItem -= HandleDown;
			item.OnReleaseUIItem -= HandleRelease;
		}
	}

	/// <summary>
	/// Shows moves/par, for example moves 12 and par 10 give "12/10". It then subscribes
	/// TransitionComplete before starting the transition out, so the callback is in place when the
	/// transition ends.
	/// </summary>
	public void Setup(int moves = 0, int par = 0){
		
		UnityEngine.UI.Text scoreText = transform.Find("Score").GetComponent<UnityEngine.UI.Text>();
		UnityEngine.UI.Text dateText = transform.Find("Date").GetComponent<UnityEngine.UI.Text>();
		
		scoreText.text = moves.ToString() + "/" + par.ToString();
		dateText.text = System.DateTime.UtcNow.ToShortDateString();

		LevelTransition.instance.OnTransitionOutCallback += TransitionComplete;
		LevelTransition.instance.TransitionOut();
	}

	void TransitionComplete(){	
		tk2dUIManager.Instance.InputEnabled = true;

		AnimateEnding();

		// The tutorial is marked seen before its queue is built, so it plays only on the first win
		// that reaches this point.
		if(!SaveManager.CheckTutorialSeen("submit-intro")){
			
			SaveManager.AddTutorialSeen("submit-intro");

			List<AnimationQueue> queue = new List<AnimationQueue>();

			queue.Add(new HandAnimationQueue("submit-1", GameObject.Find("Editor_Pass").transform.Find("Score"), Vector3.zero, Vector3.zero, 0f, 0f, -25f));
			queue.Add(new HandAnimationQueue("submit-2", GameObject.Find("SubmitButton").transform, Vector3.zero, Vector3.zero, 0f, 0f, 15f));
			
			
			LazloController.instance.PlayAnimationQueue(queue);	
		}
	}



	void HandleCheckDown(tk2dUIItem item){
		// Killing running tweens first stops a bounce from the last release from overriding the
		// 0.8 press scale.
		DOTween.Kill(item.transform);
		
		item.transform.localScale = Vector3.one * 0.8f;
	}

	void HandleCheckRelease(tk2dUIItem item){
		DOTween.Kill(item.transform);
	
		// OutBack with overshoot 5 makes the button swing well past full size before it settles at
		// 1 in 0.25s.
		item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
		
		HandleBackMenu();
	}

	void HandleDown(tk2dUIItem item){
		DOTween.Kill(item.transform);
		
		item.transform.localScale = Vector3.one * 0.8f;
	}

	void HandleRelease(tk2dUIItem item){
		DOTween.Kill(item.transform);
	
		item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);

		
		// Timeline with duration 0.25: Fill-Black grows from 0 to 1 over 0.00–0.25s and is then
		// reset to zero. Fill-Color grows over 0.125–0.375s, and its alpha fades from 1 to 0 over
		// 0.25–0.50s before its scale is reset.
		float duration = 0.25f;

		DOTween.Kill(item.transform.Find("Fill-Black"));
		DOTween.Kill(item.transform.Find("Fill-Color"));

		item.transform.Find("Fill-Black").localScale = Vector3.zero;
		item.transform.Find("Fill-Color").localScale = Vector3.zero;

		item.transform.Find("Fill-Black").DOScale(Vector3.one, duration).SetEase(Ease.OutCubic).OnComplete(()=>ResetScale(item.transform.Find("Fill-Black")));
		item.transform.Find("Fill-Color").DOScale(Vector3.one, duration).SetEase(Ease.OutCubic).SetDelay(duration*0.5f);

		tk2dSlicedSprite sprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();
		
		// The alpha tween has no transform target, so it is tagged with the sprite's instance id;
		// that id lets the next press kill it. Alpha is then set back to 1 so that a flash cut off
		// halfway still starts fully opaque.
		DOTween.Kill(sprite.gameObject.GetInstanceID()); // unique ID, please
		
		sprite.color = new Color(sprite.color.r, sprite.color.g,sprite.color.b, 1f);
		
		DOTween.ToAlpha(()=> sprite.color, x=> sprite.color = x, 0f, duration)
			.SetEase(Ease.OutCubic)
			.SetDelay(duration)
			.OnComplete(()=>ResetScale(item.transform.Find("Fill-Color")))
			.SetId(sprite.gameObject.GetInstanceID());

		// Items whose name matches no case get only the press animation.
		switch(item.name){
			case "BackButton":
			HandleBack();
			break;

			case "MenuButton":
			HandleBackMenu();
			break;

			case "ReplayButton":
			
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
			

			if(AnalyticsManager.instance != null){
                AnalyticsManager.instance.TagEvent("Level Replayed Editor");
            }



			// Replay hands the level JSON to the Game scene with TestingLevel set to true.
			SaveManager.LoadData = Level.levelJSON;
			SaveManager.TestingLevel = true;

			PersistantUI.instance.LoadScene("Game");
			break;

			case "ShareButton":

			

			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);



			ShareLevel();
			break;
		}

	}

	void HandleSubmitDown(tk2dUIItem item){
		// Ignored during an upload or while a hold is already running, so the looping sound and
		// Mask tween never start twice.
		if(isSubmitting)return;
		
		if(isHolding)return;
		isHolding = true;

		CuriousSound.instance.PlaySoundLooping("menu-slide-click", CuriousSoundSFX.All, 1f, 0f, 1f);
		
		DOTween.Kill(submitButton.transform.Find("Mask"));
		
		// Shrinks the Mask from its current width to zero over 0.5s. SubmitComplete runs only if
		// this tween finishes without being killed.
		submitButton.transform.Find("Mask").DOScaleX(0f, 0.5f).SetEase(Ease.Linear).OnComplete(SubmitComplete);
	}

	void HandleSubmitRelease(tk2dUIItem item){
		if(isSubmitting)return;
		// A release without a matching hold is ignored. Killing the Mask tween is what cancels a
		// submit that was started but not finished.
		if(!isHolding)return;
		
		isHolding = false;

		
		

		CuriousSound.instance.StopSoundLooping("menu-slide-click", CuriousSoundSFX.All);

		DOTween.Kill(submitButton.transform.Find("Mask"));
		
		submitButton.transform.Find("Mask").DOScaleX(1f, 0.5f).SetEase(Ease.Linear);
	}

	void SubmitComplete(){

		CuriousSound.instance.StopSoundLooping("menu-slide-click", CuriousSoundSFX.All);

		
		CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
		
		// The collider is disabled and the label hidden so nothing more can be pressed. The Load
		// spinner adds -360° every 0.5s and loops until UploadComplete hides it.
		isSubmitting = true;

		if(AnalyticsManager.instance != null){
            AnalyticsManager.instance.TagEvent("Level Submitted");
        }

		submitButton.GetComponent<Collider2D>().enabled = false;
		submitButton.transform.Find("ColorText").GetComponent<UnityEngine.UI.Text>().enabled = false;

		submitButton.transform.Find("Load").gameObject.SetActive(true);
		DOTween.Kill(submitButton.transform.Find("Load"));
		submitButton.transform.Find("Load").DOLocalRotate(new Vector3(0,0,-360), 0.5f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(-1);

		// CleanAllCallbacks is called before UploadComplete subscribes, and the upload starts only
		// after that.
		GenerateLevel.instance.CleanAllCallbacks();
		GenerateLevel.instance.OnUploadFinishCallback += UploadComplete;
		GenerateLevel.instance.SubmitLevel();

		
	}



	void ShareLevel(){
		// Sharing needs the id returned by a successful upload.
		if(submittedID == -1)return;

		if(AnalyticsManager.instance != null){
            AnalyticsManager.instance.TagEvent("Submit Clicked Share Button");
        }

		PersistantUI.instance.ShowShareDialog(submittedID);
	}


	void HandleBack(){
		CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All, 1f, 1f);
				
		// Also runs for the Android back event. It passes the level JSON with TestingLevel false
		// and loads the Create scene.
		SaveManager.LoadData = Level.levelJSON;
		SaveManager.TestingLevel = false;

		PersistantUI.instance.LoadScene("Create");
	}

	void HandleBackMenu(){
		
		CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);
		
		
		// Unlike HandleBack, this does not set LoadData.
		SaveManager.TestingLevel = false;
		PersistantUI.instance.LoadScene("Make");
	}

	/// <summary>
	/// There are three outcomes: success, a duplicate found by matching the error text, or any
	/// other error.
	/// </summary>
	void UploadComplete(bool success, int levelid, string error){
		if(success){
			
			if(AnalyticsManager.instance != null){
                AnalyticsManager.instance.TagEvent("Level Uploaded");
            }

			submittedID = levelid;

			//fade buttons


			transform.Find("BackButton").GetComponent<Collider2D>().enabled = false;

			// Back and replay lose their colliders, their block sprites fade in to alpha 1, and
			// the buttons fade out. Share gets the opposite: its collider is enabled, its block
			// fades out, and the button fades in.
			tk2dTiledSprite backTileSprite = transform.Find("BackBlock").GetComponent<tk2dTiledSprite>();

			DOTween.ToAlpha(()=> backTileSprite.color, x=> backTileSprite.color = x, 1f, 0.25f)
				.SetEase(Ease.OutCubic);

			FadeButton(transform.Find("BackButton"), 0f);


			transform.Find("ReplayButton").GetComponent<Collider2D>().enabled = false;
			
			tk2dTiledSprite replayTileSprite = transform.Find("ReplayBlock").GetComponent<tk2dTiledSprite>();

			DOTween.ToAlpha(()=> replayTileSprite.color, x=> replayTileSprite.color = x, 1f, 0.25f)
				.SetEase(Ease.OutCubic);


			FadeButton(transform.Find("ReplayButton"), 0f);


			transform.Find("ShareButton").GetComponent<Collider2D>().enabled = true;

			tk2dTiledSprite shareTileSprite = transform.Find("ShareBlock").GetComponent<tk2dTiledSprite>();

			DOTween.ToAlpha(()=> shareTileSprite.color, x=> shareTileSprite.color = x, 0f, 0.25f)
				.SetEase(Ease.OutCubic);


			FadeButton(transform.Find("ShareButton"), 1f);

			CuriousSound.instance.PlaySound("check-mark-plus" ,CuriousSoundSFX.All, 1f, 1f);

			// The checkmark animation starts from frame 0 before its object is shown, and the
			// spinner is hidden with its rotation reset.
			tk2dSpriteAnimator anim = submitButton.transform.Find("Checkmark").GetComponent<tk2dSpriteAnimator>();
			anim.PlayFromFrame(0);
			anim.gameObject.SetActive(true);


			submitButton.GetComponent<Collider2D>().enabled = false;
			submitButton.transform.Find("ColorText").GetComponent<UnityEngine.UI.Text>().enabled = false;

			
			submitButton.transform.Find("Load").gameObject.SetActive(false);
			submitButton.transform.Find("Load").localRotation = Quaternion.Euler(0f,0f,0f);
		}
		else{
			
			// For a duplicate, isSubmitting stays true and the collider stays off, so the button
			// cannot be held again. Its label shows the localized message instead.
			if(error.Contains("You already made that level, pal.")){
				//invalid
				submitButton.GetComponent<Collider2D>().enabled = false;
				submitButton.transform.Find("ColorText").GetComponent<UnityEngine.UI.Text>().enabled = true;
				submitButton.transform.Find("ColorText").GetComponent<UnityEngine.UI.Text>().text = CuriousLocalization.GetLocalizedString("editor/duplicate");
				

				submitButton.transform.Find("Load").gameObject.SetActive(false);
				submitButton.transform.Find("Load").localRotation = Quaternion.Euler(0f,0f,0f);
			}	
			else{
				// Any other error clears both flags, re-enables the button and grows the Mask back
				// over 0.25s so the player can hold again.
				isHolding = false;
				isSubmitting = false;
				//submit error
				submitButton.GetComponent<Collider2D>().enabled = true;
				submitButton.transform.Find("ColorText").GetComponent<UnityEngine.UI.Text>().enabled = true;

				
				submitButton.transform.Find("Load").gameObject.SetActive(false);
				submitButton.transform.Find("Load").localRotation = Quaternion.Euler(0f,0f,0f);
				
				DOTween.Kill(submitButton.transform.Find("Mask"));
		
				submitButton.transform.Find("Mask").DOScaleX(1f, 0.25f).SetEase(Ease.Linear);
			}

		}
	}




	/// <summary>
	/// Fades the button's own sliced sprite and its Icon, Fill-Black and Fill-Color children to
	/// alpha over 0.25s. All three children must exist.
	/// </summary>
	void FadeButton(Transform t, float alpha){
		tk2dSlicedSprite sprite = t.GetComponent<tk2dSlicedSprite>();
		tk2dSprite icon = t.Find("Icon").GetComponent<tk2dSprite>();
		tk2dSlicedSprite fillBlack = t.Find("Fill-Black").GetComponent<tk2dSlicedSprite>();
		tk2dSlicedSprite fillColor = t.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();

		DOTween.ToAlpha(()=> sprite.color, x=> sprite.color = x, alpha, 0.25f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(()=> icon.color, x=> icon.color = x, alpha, 0.25f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(()=> fillBlack.color, x=> fillBlack.color = x, alpha, 0.25f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(()=> fillColor.color, x=> fillColor.color = x, alpha, 0.25f).SetEase(Ease.OutCubic);
	}

	/// <summary>
	/// Sets a fill piece back to zero scale after its flash so the next press starts from nothing.
	/// </summary>
	void ResetScale(Transform t){
		t.localScale = Vector3.zero;
	} 
}
