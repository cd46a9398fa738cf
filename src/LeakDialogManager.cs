/*
 * Shows a popup for a run of leak days. Setup stores the day count, the increase flag and the key
 * reward, then spawns an animated keycard, fills the day sheet and shows a one-time tutorial hand
 * on the card. Pressing the close item or the Android back button hands the reward to
 * PersistantUI's earn queue and shrinks the dialog before destroying it. The looping card shake is
 * kept in a field so that a press can stop it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LeakDialogManager : MonoBehaviour {
	public GameObject[] days;
	public tk2dUIItem closeItem;
	public Transform earnParent;
	public Text infoText;
	public GameObject KeycardPrefab;

	private int leakdays;
	private bool leakincrease;
	private int keyreward;
	private int consecutiveKeyReward = 2;

	private Sequence seq;

	public void Setup(int _leakdays, bool _leakincrease, int _keyreward){
		CuriousSound.instance.PlaySound("open-window-box", CuriousSoundSFX.All, 1.0f, 1.0f);
		tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
		// Stretches the dim backdrop to the full screen height plus the offset on both edges.
		fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight()+PersistantUI.instance.FindOffset()*2);

		leakdays = _leakdays;
		leakincrease = _leakincrease;
		keyreward = _keyreward;

		SaveManager.SetAchievement("achievement9", leakdays, true);
		// This must run before the tutorial check, because the hand animation finds the card by
		// the name "Keycard" that SetupLeak gives it.
		SetupLeak();
		if (!SaveManager.CheckTutorialSeen("leak-intro")){
			// The tutorial is marked seen before it plays, so the hand appears only the first
			// time.
			SaveManager.AddTutorialSeen("leak-intro");
			List<AnimationQueue> queue = new List<AnimationQueue>
			{
				new HandAnimationQueue("keys-1", GameObject.Find("Keycard").transform, Vector3.zero, Vector3.zero, 0, 0, -25, true)
			};
			LazloController.instance.PlayAnimationQueue(queue);
		}
	}

	private void SetupLeak() {
		infoText.text = CuriousLocalization.GetLocalizedString("leak/refill");
		GameObject key = Instantiate(KeycardPrefab);
		key.name = "Keycard";
		key.transform.SetParent(earnParent);
		key.transform.localPosition = Vector3.zero;
		key.transform.localRotation = Quaternion.Euler(0, 0, -45);
		key.transform.localScale = Vector3.zero;
		// The card starts at zero scale and -45 degrees. After a 0.5 s delay it grows and
		// straightens over 0.5 s, and the endless shake begins only when the rotation ends.
		key.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).SetDelay(0.5f);
		key.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(()=>{ShakeObject(key);});

		Text keyText = key.transform.Find("Text").GetComponent<Text>();
		keyText.text = keyreward.ToString("N0");

		// setup sheet
		for (int i=0; i<days.Length; i++) {
			// Each day shows an odd key count: days 1, 2 and 3 give 1, 3 and 5.
			int currentKeys = consecutiveKeyReward*(i+1)-1;
			days[i].transform.Find("Text").GetComponent<Text>().text = currentKeys.ToString("N0");
			// Days before leakdays are filled at once, and the day equal to leakdays is filled or
			// animated depending on leakincrease. Later days stay as they are, and a leakdays of
			// zero fills none.
			if (i+1<leakdays) {
				//set past day
				SetDay(days[i]);
			} else if (i+1==leakdays) {
				//set this day
				if (leakincrease) {
					//animate day
					AnimateDay(days[i]);
				} else {
					//set day
					SetDay(days[i]);
				}
			}
		}
	}

	private void ShakeObject(GameObject obj) {
		seq = DOTween.Sequence();
		seq.SetDelay(0.5f);
		// Loops forever at 0.6 s per cycle until HandleDown kills seq.
		seq.SetLoops(-1, LoopType.Restart);
		seq.Append(obj.transform.DOLocalRotate(new Vector3 (0, 0, 2f), 0.2f));
		seq.Append(obj.transform.DOLocalRotate(new Vector3 (0, 0, -2f), 0.2f));
		seq.Append(obj.transform.DOLocalRotate(new Vector3 (0, 0, 0), 0.2f));
		seq.Play();
	}

	private void SetDay(GameObject obj) {
		tk2dSpriteAnimator icon = obj.transform.Find("Icon").GetComponent<tk2dSpriteAnimator>();
		tk2dSlicedSprite fillTop = obj.transform.Find("Fill-Black").GetComponent<tk2dSlicedSprite>();
		tk2dSlicedSprite tops = obj.transform.Find("Top").GetComponent<tk2dSlicedSprite>();
		icon.Sprite.SetSprite("check-mark-only0008");
		fillTop.transform.localScale = Vector3.one;
		CuriousUtilities.SetLocalPosY(tops.transform, 134);
	}

	private void AnimateDay(GameObject obj) {
		tk2dSlicedSprite fillTop = obj.transform.Find("Fill-Black").GetComponent<tk2dSlicedSprite>();
		tk2dSlicedSprite tops = obj.transform.Find("Top").GetComponent<tk2dSlicedSprite>();
		float dur = 0.5f;
		float dly = 1.0f;
		// Reaches the same end state as SetDay, but after a 1 s delay, and plays the icon
		// animation only once the fill tween finishes.
		fillTop.transform.DOScale(Vector3.one, dur).SetEase(Ease.OutCubic).SetDelay(dly).OnComplete(()=>{PlayAnimation(obj);});
		// sheet reset
		tops.transform.DOLocalMoveY(134, dur).SetEase(Ease.OutCubic).SetDelay(dly);
	}

	private void PlayAnimation(GameObject obj) {
		tk2dSpriteAnimator icon = obj.transform.Find("Icon").GetComponent<tk2dSpriteAnimator>();
		icon.Play();
    }

	void OnEnable(){
		PersistantUI.instance.OnAndroidBack += HandleBack;
		closeItem.OnDownUIItem += HandleDown;
		closeItem.OnReleaseUIItem += HandleRelease;
	}

	void OnDisable(){
		PersistantUI.instance.OnAndroidBack -= HandleBack;
		closeItem.OnDownUIItem -= HandleDown;
		closeItem.OnReleaseUIItem -= HandleRelease;
	}

	void HandleBack() {
		CuriousSound.instance.PlaySound("key-leak-click", CuriousSoundSFX.All, 1.0f, 1.0f);
		TitleUIManager.instance.LazloWelcome();
		CuriousSound.instance.PlaySound("close-window-box", CuriousSoundSFX.All, 1.0f, 1.0f);
		// Detaches the handlers at once, so another press during the 0.25 s shrink can't queue the
		// reward again.
		OnDisable();
		ShowEarnings();
		transform.Find("Dialog").DOScale(Vector3.one*0.5f, 0.25f).SetEase(Ease.InBack).OnComplete(DestroySelf);
	}

	void DestroySelf(){
		Destroy(this.gameObject);
		Resources.UnloadUnusedAssets();
	}

	void ShowEarnings(){
		if (keyreward>0){
			PersistantUI.instance.AddEarnKeyQueue(keyreward);
		}
	}

	void HandleDown(tk2dUIItem item) {
		if (seq!=null){
			seq.Kill();
		}
		// Any press on the close item stops the shake and leaves the card upright.
		earnParent.Find("Keycard").localRotation = Quaternion.Euler(0,0,0);
		DOTween.Kill(earnParent);
		earnParent.localScale = Vector3.one*0.9f;
	}

	void HandleRelease(tk2dUIItem item) {
		DOTween.Kill(earnParent);
		// Springs back from the 0.9 press scale, and only an item named CloseButton goes on to
		// close the dialog.
		earnParent.DOScale(Vector3.one*1f, 0.25f).SetEase(Ease.OutBack, 5f);

		switch(item.name) {
			case "CloseButton":
			HandleBack();
			break;
		}
	}
}
