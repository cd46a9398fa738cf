/*
 * Runs the level editor's on-screen controls: it subscribes tk2d UI items to handlers while
 * enabled, spaces the toolbar, tracks which tool is selected, and slides the color, seesaw and
 * mechanic trays in and out with DOTween. Tool, color, seesaw and mechanic picks are passed on to
 * the GenerateEditor in Editor, while public methods such as ShowColorMenu, ShowSelection,
 * ShowMechanicChosen and ShowTestButton let other code drive the visuals. Each tray keeps its own
 * showing flag, so repeated show or hide calls return early. Leaving the scene saves through
 * SaveManager and Editor.SaveLevel before another scene loads. One-time tutorial hand animations
 * are queued through LazloController, keyed by tutorial ids that SaveManager records as seen.
 */
using UnityEngine;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class CreateUIManager : MonoBehaviour {

	public GenerateEditor Editor;
	public Camera UICam, GameCam;
	public Transform[] SpacingButtons;
	public Transform SpacingAnchor;
	public Transform TestButton, MechanicButton;
	public Transform Selection;
	/// <summary>
	/// Object currently marked by the bouncing Selection marker; ShowSelection compares against it
	/// to skip repeat calls, and HideSelection sets it back to null.
	/// </summary>
	private GameObject currSelection;

	/// <summary>
	/// Item names act as keys: handlers call int.Parse on colorItems, seesawItems and every
	/// mechanicItems name except "Add", so those names must be integers. Only items get down and
	/// release handlers as well as click.
	/// </summary>
	public tk2dUIItem[] items, menuItems, colorItems, seesawItems, mechanicItems;
	public Transform colorMenu, seesawMenu, mechanicMenu;
	public Text infoText;
	public Transform infoMenu, infoSelection;
	public Transform mechanicChosen;
	/// <summary>
	/// Mechanic id last passed to ShowMechanicChosen, reset to 0 by HideMechanicChosen and read
	/// back through CheckMechanic.
	/// </summary>
	private int currMechanic = 0;

	/// <summary>
	/// Name of the highlighted menu item, or empty when none; SwitchSelected toggles it.
	/// </summary>
	public string selectedItem = string.Empty;
	/// <summary>
	/// Shared by all three trays, so hiding any one tray sets it false even if another tray is
	/// still open.
	/// </summary>
	public bool isShowing = false;
	private bool isColorShowing = false;
	private bool isSeesawShowing = false;
	private bool isMechanicShowing = false;

	/// <summary>
	/// Pairs with OnDisable. Removing a handler that is no longer attached does nothing, so
	/// OnDisable can also be called directly by HandleClick and SaveAndQuit and then run again when
	/// Unity disables the object.
	/// </summary>
	void OnEnable() {

		PersistantUI.instance.OnAndroidBack += SaveAndQuit;

		foreach(tk2dUIItem item in items) {
			item.OnClickUIItem += HandleClick;
			item.OnDownUIItem += HandleDown;
			item.OnReleaseUIItem += HandleRelease;
		}
		foreach(tk2dUIItem item in menuItems) {
			item.OnClickUIItem += HandleMenuClick;
		}
		foreach(tk2dUIItem item in colorItems) {
			item.OnClickUIItem += HandleColorClick;
		}
		foreach(tk2dUIItem item in seesawItems) {
			item.OnClickUIItem += HandleSeesawClick;
		}
		foreach(tk2dUIItem item in mechanicItems) {
			item.OnClickUIItem += HandleMechanicClick;
		}
	}
	
	void OnDisable() {

		PersistantUI.instance.OnAndroidBack -= SaveAndQuit;
		
		foreach(tk2dUIItem item in items) {
			item.OnClickUIItem -= HandleClick;
			item.OnDownUIItem -= HandleDown;
			item.OnReleaseUIItem -= HandleRelease;
		}
		foreach(tk2dUIItem item in menuItems) {		
			item.OnClickUIItem -= HandleMenuClick;
		}
		foreach(tk2dUIItem item in colorItems) {
			item.OnClickUIItem -= HandleColorClick;
		}
		foreach(tk2dUIItem item in seesawItems) {
			item.OnClickUIItem -= HandleSeesawClick;
		}
		foreach(tk2dUIItem item in mechanicItems) {
			item.OnClickUIItem -= HandleMechanicClick;
		}
	}

	/// <summary>
	/// Sets the test button to scale zero with its collider off before the first frame, so it only
	/// appears once ShowTestButton is called.
	/// </summary>
	void Awake() {
		HideTestButton(true);
	}

	/// <summary>
	/// UpdateMechanicCount(0) refreshes the tray counters but leaves the chosen-mechanic counter
	/// alone, because 0 fails its final check. The tray Hide calls return at once here, since their
	/// flags start false, while HideSelection and HideMechanicChosen always run.
	/// </summary>
	void Start() {
		
		SpaceOutButtons();
		UpdateMechanicCount(0);

		HideSelection();
		HideColorMenu();
		HideSeesawMenu();
		HideMechanicMenu();
		HideMechanicChosen();
		
		// tutorial
		if(!SaveManager.CheckTutorialSeen("create-intro")) {

			// Marking the tutorial seen before it plays means it runs only on the first visit.
			SaveManager.AddTutorialSeen("create-intro");

			List<AnimationQueue> hand = new List<AnimationQueue> {
				new HandAnimationQueue("create-1", GameObject.Find("BlockButton").transform, Vector3.zero, Vector3.right * 825, 2f, 0.5f, -15, true)
			};

			LazloController.instance.PlayAnimationQueue(hand);
		}
	}
	
	/// <summary>
	/// Spreads the buttons evenly and centers them on x = 0. len = 2 * anchorX - 450 and space =
	/// len / count, and button i goes to space * i - space * (count - 1) / 2. Example: anchor x
	/// 1000 with 4 buttons gives len 1550 and space 387.5, so the buttons land at -581.25, -193.75,
	/// 193.75 and 581.25. With an empty array the loop does not run.
	/// </summary>
	void SpaceOutButtons() {
		float len = (SpacingAnchor.localPosition.x * 2) - 450;
		float space = len / SpacingButtons.Length;
		for(int i = 0; i < SpacingButtons.Length; i++) {
			CuriousUtilities.SetLocalPosX(SpacingButtons[i], space * i - (space * (SpacingButtons.Length-1)) * 0.5f, false);
		}
	}

	/// <summary>
	/// Detaches every handler before acting, so a second tap can't start another save or scene load
	/// while this one is pending.
	/// </summary>
	void HandleClick(tk2dUIItem item) {
		OnDisable();
		switch(item.name) {
			case "BackButton":
				SaveAndQuit();
			break;
			case "TestButton":
				CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
				HideTestButton();
				SaveAndTest();
			break;
		}
	}
	
	/// <summary>
	/// Kills any running scale tween first, so a release tween still in progress can't overwrite
	/// the instant 0.8 press scale.
	/// </summary>
	void HandleDown(tk2dUIItem item) {
		DOTween.Kill(item.transform);
		item.transform.localScale = Vector3.one * 0.8f;
	}

	void HandleRelease(tk2dUIItem item) {
		DOTween.Kill(item.transform);
		// OutBack with an amplitude of 5 overshoots past full size before settling back at 1.
		item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5);
	}

	/// <summary>
	/// Editor.levelJSON is read only after Editor.SaveLevel has run. It is handed to the Game scene
	/// through SaveManager.LoadData, with TestingLevel set, before the scene load starts.
	/// </summary>
	void SaveAndTest() {
		if(AnalyticsManager.instance != null){
			AnalyticsManager.instance.TagEvent("Level Played Editor");
		}
		
		SaveManager.SaveGame();

		Editor.SaveLevel();

		SaveManager.LoadData = Editor.levelJSON;
		SaveManager.TestingLevel = true;
		PersistantUI.instance.LoadScene("Game");
	}

	/// <summary>
	/// Can be reached from the Android back event as well as from BackButton, so it detaches the
	/// handlers itself.
	/// </summary>
	void SaveAndQuit() {
		OnDisable();
		CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All);
		SaveManager.SaveGame();
		Editor.SaveLevel();
		PersistantUI.instance.LoadScene("Make");
	}

	/// <summary>
	/// Only the level is saved on quit; SaveManager.SaveGame is not called here.
	/// </summary>
	void OnApplicationQuit() {
		Editor.SaveLevel();
	}

	/// <summary>
	/// Closes every tray, the selection marker and the chosen-mechanic panel before switching.
	/// SwitchSelected then reopens only the mechanic tray, and only when MechanicButton becomes
	/// selected.
	/// </summary>
	void HandleMenuClick(tk2dUIItem item) {
		HideSelection();
		HideColorMenu();
		HideSeesawMenu();
		HideMechanicMenu();
		HideMechanicChosen();
		SwitchSelected(item.name);
	}
	
	void HandleColorClick(tk2dUIItem item) {
		CuriousSound.instance.PlaySound("editor-colour-select", CuriousSoundSFX.Create);
		// The item name is the color index passed to the editor.
		int color = int.Parse(item.name);
		Editor.SetPlacementDelay(0.25f);
		Editor.CheckColor(color);
	}
	void HandleSeesawClick(tk2dUIItem item) {
		Editor.SetPlacementDelay(0.25f);
		Editor.CheckSeesaw(item.name);
	}
	/// <summary>
	/// "Add" skips the lock check. Any other mechanic is locked while SaveManager.Level is below
	/// its required level. Example: required level 3 at player level 1 shows "... level 03. ..."
	/// through ToString("00"), and the editor is not told about the tap.
	/// </summary>
	void HandleMechanicClick(tk2dUIItem item) {
		
		int mechanicLevel = 0;
		bool doShowMessage = false;

		if(item.name != "Add") {
			mechanicLevel = SaveManager.GetJSONMechanicLevel(int.Parse(item.name));
			if(SaveManager.Level < mechanicLevel) {
				doShowMessage = true;
			}
		}

		if(doShowMessage) {
			ShowInfoMessage(item.transform, CuriousLocalization.GetLocalizedString("create/info-1") + " level " + mechanicLevel.ToString("00") + ". " + CuriousLocalization.GetLocalizedString("create/info-2"));
		}else {
			Editor.SetPlacementDelay(0.25f);
			Editor.CheckMechanic(item.name);
		}
	}

	/// <summary>
	/// Puts the infoSelection marker at the item's local x and y but keeps the marker's own z. The
	/// panel snaps to -980 and slides to -1250 in 0.25 s. A second tween on the same axis waits
	/// 2.25 s, so the first has finished before it slides the panel back and hides the marker.
	/// Killing infoMenu first restarts this timing when messages come quickly.
	/// </summary>
	void ShowInfoMessage(Transform item, string value) {
		infoText.text = value;
		infoSelection.localPosition = new Vector3(item.localPosition.x, item.localPosition.y, infoSelection.localPosition.z);
		infoSelection.gameObject.SetActive(true);
		// content
		DOTween.Kill(infoMenu);
		CuriousUtilities.SetLocalPosY(infoMenu, -980);
		infoMenu.DOLocalMoveY(-1250, 0.25f).SetEase(Ease.InOutSine);
		infoMenu.DOLocalMoveY(-980, 0.25f).SetEase(Ease.InOutSine).SetDelay(2.25f).OnComplete(HideInfoSelection);
	}
	void HideInfoSelection() {
		infoSelection.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Choosing the item that is already selected clears the selection without a sound. Menu
	/// sprites are tinted with the theme color for the selected item and grey 103 for the others,
	/// so none is highlighted when the selection is cleared. Each tool's tutorial hand plays once.
	/// </summary>
	public void SwitchSelected(string value) {
		Editor.SetPlacementDelay(0.25f);
		if(selectedItem != value) {
			selectedItem = value;
			CuriousSound.instance.PlaySound("tool-select", CuriousSoundSFX.Create);
		}else {
			selectedItem = string.Empty;
		}
		if(selectedItem == "MechanicButton") {
			ShowMechanicMenu();
		}
		foreach(tk2dUIItem item in menuItems) {
			tk2dSprite sprite = item.GetComponent<tk2dSprite>();
			if(item.name == selectedItem) {
				sprite.color = SaveManager.ThemeColor;
			}else {
				sprite.color = CuriousUtilities.GetRGBColor(103, 103, 103);
			}
		}
		
		string uuid = string.Empty;

		switch(selectedItem) {
			case "BlockButton":
				if(!SaveManager.CheckTutorialSeen("create-block")) {
					SaveManager.AddTutorialSeen("create-block");
					uuid = "create-2";
					List<AnimationQueue> hand = new List<AnimationQueue> {
						new HandAnimationQueue(uuid, GameObject.Find("BlockButton").transform, Vector3.zero, Vector3.zero, 0, 0, -25, true)
					};
					LazloController.instance.PlayAnimationQueue(hand);
				}
			break;
			case "BlopButton":
				if(!SaveManager.CheckTutorialSeen("create-blop")) {
					SaveManager.AddTutorialSeen("create-blop");
					uuid = "create-3";
					List<AnimationQueue> hand = new List<AnimationQueue> {
						new HandAnimationQueue(uuid, GameObject.Find("BlopButton").transform, Vector3.zero, Vector3.zero, 0, 0, -25, true)
					};
					LazloController.instance.PlayAnimationQueue(hand);
				}
			break;
			case "DropButton":
				if(!SaveManager.CheckTutorialSeen("create-drop")) {
					SaveManager.AddTutorialSeen("create-drop");
					uuid = "create-4";
					List<AnimationQueue> hand = new List<AnimationQueue> {
						new HandAnimationQueue(uuid, GameObject.Find("DropButton").transform, Vector3.zero, Vector3.zero, 0, 0, -25, true)
					};
					LazloController.instance.PlayAnimationQueue(hand);
				}
			break;
			case "EraseButton":
				if(!SaveManager.CheckTutorialSeen("create-erase")) {
					SaveManager.AddTutorialSeen("create-erase");
					uuid = "create-5";
					List<AnimationQueue> hand = new List<AnimationQueue> {
						new HandAnimationQueue(uuid, GameObject.Find("EraseButton").transform, Vector3.zero, Vector3.zero, 0, 0, -15, false)
					};
					LazloController.instance.PlayAnimationQueue(hand);
				}
			break;
			case "MechanicButton":
				// Builds up to three hand steps in one queue. The intro is added on first use,
				// then either the unlocked pair (Level >= 1) or the locked hint, each also once.
				// GameObject.Find only finds active objects, so MechanicMenuBG must be active
				// here.
				List<AnimationQueue> handMechanic = new List<AnimationQueue>();
				if(!SaveManager.CheckTutorialSeen("create-mechanic-intro")) {
					SaveManager.AddTutorialSeen("create-mechanic-intro");
					handMechanic.Add(new HandAnimationQueue("mechanic-1", GameObject.Find("MechanicMenuBG").transform.Find("5"), Vector3.zero, Vector3.down * 610, 1f, 0.5f, -25, true));
				}
				if(SaveManager.Level >= 1) {
					if(!SaveManager.CheckTutorialSeen("create-mechanic-unlocked")) {
						SaveManager.AddTutorialSeen("create-mechanic-unlocked");
						handMechanic.Add(new HandAnimationQueue("mechanic-2", GameObject.Find("MechanicMenuBG").transform.Find("4"), Vector3.zero, Vector3.zero, 0, 0, -25, true));
						handMechanic.Add(new HandAnimationQueue("mechanic-3", GameObject.Find("MechanicMenuBG").transform.Find("Add"), Vector3.zero, Vector3.zero, 0, 0, -25, true));
					}
				}else {
					if(!SaveManager.CheckTutorialSeen("create-mechanic-locked")) {
						SaveManager.AddTutorialSeen("create-mechanic-locked");
						handMechanic.Add(new HandAnimationQueue("mechanic-none-1", GameObject.Find("MechanicMenuBG").transform.Find("15"), Vector3.down * 305, Vector3.zero, 0, 0, -15, true));
					}
				}

				// Once all three tutorials have been seen the list stays empty and nothing is
				// played.
				if(handMechanic.Count > 0) {
					LazloController.instance.PlayAnimationQueue(handMechanic);
				}
			break;
		}
	}

	/// <summary>
	/// Colors are placed by their position in activeColors, not by their value: x = -675 + 225 *
	/// index. Example: [4, 1] puts item "4" at -675 and item "1" at -450. Items not in the list are
	/// deactivated.
	/// </summary>
	public void ShowColorMenu(List<int> activeColors) {
		if(isColorShowing) {
			return;
		}
		isColorShowing = true;
		CuriousSound.instance.PlaySound("editor-colour-tray-slide-down", CuriousSoundSFX.Create);

		float start = -675;
		float space = 225;
		foreach(tk2dUIItem item in colorItems) {
			int value = int.Parse(item.name);
			if(activeColors.Contains(value)) {
				item.gameObject.SetActive(true);
				CuriousUtilities.SetLocalPosX(item.transform, start + (space * activeColors.IndexOf(value)), false);
			}else {
				item.gameObject.SetActive(false);
			}
		}

		isShowing = true;

		foreach(tk2dUIItem item in colorItems) {
			item.GetComponent<Collider2D>().enabled = true;
		}

		// content
		DOTween.Kill(colorMenu);
		colorMenu.DOLocalMoveY(-235, 0.5f).SetEase(Ease.OutCubic);

		// tutorial
		if(!SaveManager.CheckTutorialSeen("create-color")) {
			
			SaveManager.AddTutorialSeen("create-color");
			
			List<AnimationQueue> hand = new List<AnimationQueue> {
				new HandAnimationQueue("create-color-1", GameObject.Find("ColorMenuBG").transform.Find("3"), Vector3.zero, Vector3.zero, 0, 0, -25, true)
			};
			
			LazloController.instance.PlayAnimationQueue(hand);
		}
	}

	/// <summary>
	/// Turning the colliders off keeps the raised tray from taking taps.
	/// </summary>
	public void HideColorMenu() {
		if(!isColorShowing) {
			return;
		}
		isColorShowing = false;
		CuriousSound.instance.PlaySound("editor-colour-tray-slide-up", CuriousSoundSFX.Create);
		isShowing = false;

		foreach(tk2dUIItem item in colorItems) {
			item.GetComponent<Collider2D>().enabled = false;
		}

		// content
		DOTween.Kill(colorMenu);
		colorMenu.DOLocalMoveY(0, 0.5f).SetEase(Ease.OutCubic);
	}

	/// <summary>
	/// option is passed on to UpdateSeesawMenu to mark the current link.
	/// </summary>
	public void ShowSeesawMenu(int option) {
		if(isSeesawShowing) {
			return;
		}
		isSeesawShowing = true;
		CuriousSound.instance.PlaySound("editor-colour-tray-slide-down", CuriousSoundSFX.Create);

		isShowing = true;

		foreach(tk2dUIItem item in seesawItems) {
			item.GetComponent<Collider2D>().enabled = true;
		}

		UpdateSeesawMenu(option);

		// content
		DOTween.Kill(seesawMenu);
		seesawMenu.DOLocalMoveY(-235, 0.5f).SetEase(Ease.OutCubic);
	}

	public void HideSeesawMenu() {
		if(!isSeesawShowing) {
			return;
		}
		isSeesawShowing = false;
		CuriousSound.instance.PlaySound("editor-colour-tray-slide-up", CuriousSoundSFX.Create);
		isShowing = false;

		foreach(tk2dUIItem item in seesawItems) {
			item.GetComponent<Collider2D>().enabled = false;
		}

		// content
		DOTween.Kill(seesawMenu);
		seesawMenu.DOLocalMoveY(425, 0.5f).SetEase(Ease.OutCubic);
	}

	/// <summary>
	/// For each item, availability means Editor.AvailableSeesawLinks contains the item's number.
	/// Unavailable items show and tint the Border and tint the Icon, while available items hide the
	/// Border and grey the Icon to 113. A matching option then overrides this: Border shown,
	/// background tinted, Icon dark. Only children named "Icon" are recolored. An option of 0
	/// highlights nothing; example: option 2 highlights item "2".
	/// </summary>
	public void UpdateSeesawMenu(int option = 0) {
		foreach(tk2dUIItem item in seesawItems) {
			tk2dSlicedSprite bg = item.GetComponent<tk2dSlicedSprite>();
			tk2dSprite tintBorderSprite = item.transform.Find("Border").GetComponent<tk2dSprite>();
			tk2dSprite[] sprites = item.GetComponentsInChildren<tk2dSprite>();
			
			bool isAvailable = Editor.AvailableSeesawLinks.Contains(int.Parse(item.name));
			
			if(!isAvailable) {
				tintBorderSprite.gameObject.SetActive(true);
				tintBorderSprite.GetComponent<TintObject>().Tint();
				bg.color = CuriousUtilities.GetRGBColor(54, 54, 54);
				foreach(tk2dSprite sprite in sprites) {
					if(sprite.name != "Icon") {
						continue;
					}
					sprite.GetComponent<TintObject>().Tint();
				}
			}else {
				tintBorderSprite.gameObject.SetActive(false);
				bg.color = CuriousUtilities.GetRGBColor(54, 54, 54);
				foreach(tk2dSprite sprite in sprites) {
					if(sprite.name != "Icon") {
						continue;
					}
					sprite.color = CuriousUtilities.GetRGBColor(113, 113, 113);
				}
			}
			
			if(option != 0 && option.ToString() == item.name) {
				tintBorderSprite.gameObject.SetActive(true);
				tintBorderSprite.GetComponent<TintObject>().Tint();
				bg.GetComponent<TintObject>().Tint();
				foreach(tk2dSprite sprite in sprites) {
					if(sprite.name != "Icon") {
						continue;
					}
					sprite.color = CuriousUtilities.GetRGBColor(54, 54, 54);
				}
			}
		}
	}

	/// <summary>
	/// Locked items show Lock, hide the counter, and disable the icon's TintObject so the dark 35
	/// grey stays. Unlocked items read SaveManager.Blocks[id]: a positive count shows the number,
	/// and zero shows the counter's Icon instead of the text. Their TintObject is re-enabled and
	/// applied.
	/// </summary>
	public void UpdateMechanicCount(int selectedMechanic) {
		foreach(tk2dUIItem item in mechanicItems) {
			if(item.name == "Add") {
				continue;
			}
			bool isLocked = SaveManager.Level < SaveManager.GetJSONMechanicLevel(int.Parse(item.name));
			if(isLocked) {
				item.enabled = true;
				item.transform.Find("Counter").gameObject.SetActive(false);
				item.transform.Find("Counter/Icon").gameObject.SetActive(false);
				item.transform.Find("Lock").gameObject.SetActive(true);
				Text counterText = item.transform.Find("Counter/Text").GetComponent<Text>();
				counterText.gameObject.SetActive(false);
				tk2dSprite sprite = item.transform.Find("Icon").GetComponent<tk2dSprite>();
				sprite.GetComponent<TintObject>().enabled = false;
				sprite.color = CuriousUtilities.GetRGBColor(35, 35, 35);
			}else {
				item.enabled = true;
				int count = SaveManager.Blocks[int.Parse(item.name)];
				if(count > 0) {
					item.transform.Find("Counter").gameObject.SetActive(true);
					item.transform.Find("Counter/Icon").gameObject.SetActive(false);
					item.transform.Find("Lock").gameObject.SetActive(false);
					Text counterText = item.transform.Find("Counter/Text").GetComponent<Text>();
					counterText.gameObject.SetActive(true);
					counterText.text = count.ToString();
				}else {
					item.transform.Find("Counter").gameObject.SetActive(true);
					item.transform.Find("Counter/Icon").gameObject.SetActive(true);
					item.transform.Find("Lock").gameObject.SetActive(false);
					Text counterText = item.transform.Find("Counter/Text").GetComponent<Text>();
					counterText.gameObject.SetActive(false);
					counterText.text = string.Empty;
				}
				tk2dSprite sprite = item.transform.Find("Icon").GetComponent<tk2dSprite>();
				sprite.GetComponent<TintObject>().enabled = true;
				sprite.GetComponent<TintObject>().Tint();
			}
		}

		// The chosen-panel counter is updated only for mechanics at or above BLOCKER_DOWN; 0 and
		// lower ids leave its text as it was.
		if(selectedMechanic != 0 && selectedMechanic >= (int)VariableManager.MechanicEnum.BLOCKER_DOWN) {
			Text txt = mechanicChosen.Find("Counter/Text").GetComponent<Text>();
			txt.text = SaveManager.Blocks[selectedMechanic].ToString();
		}
	}

	/// <summary>
	/// Resets scale and text color first, so overlapping calls start from rest. Two yoyo loops make
	/// each pulse go there and back, about 0.3 s. The color tween uses the text object's instance
	/// id as its tween id, so the next call kills only that tween.
	/// </summary>
	public void NotEnoughBlocks() {
		CuriousSound.instance.PlaySound("no-block-type-error", CuriousSoundSFX.Create);
		DOTween.Kill(mechanicChosen);
		mechanicChosen.localScale = Vector3.one;
		mechanicChosen.DOScale(Vector3.one * 0.9f, 0.15f).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo);
		Text txt = mechanicChosen.Find("Counter/Text").GetComponent<Text>();
		DOTween.Kill(txt.gameObject.GetInstanceID());
		txt.color = Color.white;
		DOTween.To(()=> txt.color, x=> txt.color = x, SaveManager.ThemeColor, 0.15f).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo).SetId(txt.gameObject.GetInstanceID());
	}
	
	/// <summary>
	/// Asks the editor to reset its mechanic selection when the tray opens, and rotates the arrow
	/// to -90.
	/// </summary>
	public void ShowMechanicMenu() {
		if(isMechanicShowing) {
			return;
		}

		isMechanicShowing = true;
		CuriousSound.instance.PlaySound("special-block-select-1", CuriousSoundSFX.Create);

		isShowing = true;

		Editor.ResetMechanicSelected();

		foreach(tk2dUIItem item in mechanicItems) {
			item.GetComponent<Collider2D>().enabled = true;
		}

		// content
		DOTween.Kill(mechanicMenu);
		mechanicMenu.DOLocalMoveY(-235, 0.5f).SetEase(Ease.OutCubic);

		// arrow
		DOTween.Kill(MechanicButton);
		MechanicButton.DOLocalRotate(new Vector3(0, 0, -90), 0.5f).SetEase(Ease.OutCubic);
	}

	/// <summary>
	/// Also returns the info panel to -980, which replaces any pending message tween, and hides the
	/// info marker once it arrives.
	/// </summary>
	public void HideMechanicMenu() {
		if(!isMechanicShowing) {
			return;
		}
		isMechanicShowing = false;
		CuriousSound.instance.PlaySound("special-block-select-2", CuriousSoundSFX.Create);
		isShowing = false;

		foreach(tk2dUIItem item in mechanicItems) {
			item.GetComponent<Collider2D>().enabled = false;
		}

		// content
		DOTween.Kill(mechanicMenu);
		mechanicMenu.DOLocalMoveY(1020, 0.5f).SetEase(Ease.OutCubic);

		// arrow
		DOTween.Kill(MechanicButton);
		MechanicButton.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutCubic);

		// info
		DOTween.Kill(infoMenu);
		infoMenu.DOLocalMoveY(-980, 0.5f).SetEase(Ease.InOutSine).OnComplete(HideInfoSelection);
	}
	
	/// <summary>
	/// Stores the id, refreshes all counters including the chosen one, takes the icon's sprite name
	/// from SaveManager.GetJSONMechanicImage, and slides the panel in to x -150.
	/// </summary>
	public void ShowMechanicChosen(int selectedMechanic) {
		currMechanic = selectedMechanic;

		UpdateMechanicCount(selectedMechanic);

		string sprName = SaveManager.GetJSONMechanicImage(selectedMechanic);
		tk2dSprite spr = mechanicChosen.Find("Icon").GetComponent<tk2dSprite>();
		spr.SetSprite(sprName);

		// content
		DOTween.Kill(mechanicChosen);
		mechanicChosen.DOLocalMoveX(-150, 0.5f).SetEase(Ease.OutCubic);

		// arrow
		DOTween.Kill(MechanicButton);
		MechanicButton.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutCubic);
	}

	public int CheckMechanic() {
		return currMechanic;
	}

	/// <summary>
	/// Setting currMechanic to 0 makes CheckMechanic report that no mechanic is chosen; the panel
	/// slides out to x 150.
	/// </summary>
	public void HideMechanicChosen() {
		currMechanic = 0;
		// content
		DOTween.Kill(mechanicChosen);
		mechanicChosen.DOLocalMoveX(150, 0.5f).SetEase(Ease.OutCubic);
		// arrow
		DOTween.Kill(MechanicButton);
		MechanicButton.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutCubic);
	}

	/// <summary>
	/// Converts the object's position from game-camera world space to screen space, then into
	/// UI-camera world space. It is raised by 100 and set to z 20. Returning early for the same
	/// object keeps its looping bob from restarting. The bob is an endless relative -50 yoyo, so
	/// any old loop is killed before the marker moves.
	/// </summary>
	public void ShowSelection(GameObject obj) {
		if(currSelection == obj) {
			return;
		}
		currSelection = obj;
		Vector3 screenPos = UICam.ScreenToWorldPoint(GameCam.WorldToScreenPoint(obj.transform.position));
		screenPos.y += 100;
		screenPos.z = 20;
		DOTween.Kill(Selection);
		Selection.position = screenPos;
		Selection.DOLocalMoveY(-50, 0.5f).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Yoyo).SetRelative(true);
		Selection.gameObject.SetActive(true);
	}
	public GameObject CheckSelection() {
		return currSelection;
	}
	public void HideSelection() {
		currSelection = null;
		Selection.gameObject.SetActive(false);
	}

	/// <summary>
	/// The collider is turned back on at once, so the button can be tapped while it is still
	/// growing.
	/// </summary>
	public void ShowTestButton() {
		TestButton.GetComponent<Collider2D>().enabled = true;
		DOTween.Kill(TestButton);
		TestButton.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
	}

	public void HideTestButton(bool instant = false) {
		// The collider is turned off at once, even when shrinking is animated, so the button can't
		// be tapped while it disappears.
		TestButton.GetComponent<Collider2D>().enabled = false;
		DOTween.Kill(TestButton);
		if(instant) {
			TestButton.localScale = Vector3.zero;
		}else {
			TestButton.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack);
		}
	}
}
