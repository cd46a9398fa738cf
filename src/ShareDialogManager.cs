/*
 * Runs a dialog for sharing one level with other players. Setup records the level id and builds a
 * scrolling list from the saved friends. The share button opens a pullout where rows can be added,
 * checked or swiped away. Typed names are checked with NetworkManager, and the send button posts
 * the checked names with the level id. Every row is kept as a ShareUserData in users, and
 * UpdateShare lays out the list from that list's order. Closing saves the names, unsubscribes
 * every handler, shrinks the dialog and destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShareDialogManager : MonoBehaviour 
{
	/// <summary>
	/// Cloned once per row, both for saved friends and for rows the player adds; its children
	/// Input, Box/Icon, Box/Fill, Mask and Delete/Icon/Top are looked up by path.
	/// </summary>
	public GameObject ShareUserItemPrefab;
	/// <summary>
	/// Each item gets press-scale, release and click handlers; clicks are routed by object name in
	/// HandleClick.
	/// </summary>
	public tk2dUIItem[] items;

	public tk2dUIItem addButton;
	public tk2dUIItem shareButton;
	public tk2dUIItem sendButton;

	public EventSystem eventSystem;

	public Transform sharePullout;
	public tk2dUIScrollableArea shareScroller;

	/// <summary>
	/// Holds the delayed close started after the send checkmark animation, so OnDisable can stop
	/// it.
	/// </summary>
	Coroutine sendCloseCoroutine;

	/// <summary>
	/// Tracks whether the dialog is raised for the on-screen keyboard, so the move tween starts
	/// once per change rather than every frame.
	/// </summary>
	bool isKeyboard = false;
	Tween contentTween;
	float scrollerStart;

	/// <summary>
	/// didScroll is set when a press on the scroll background moves vertically; it blocks the
	/// swipe-to-delete of the pressed row.
	/// </summary>
	bool didScroll = false;
	bool isScrollDown = false;
	/// <summary>
	/// Set once a row has been dragged sideways, which stops scroll detection and row toggling
	/// until the next press.
	/// </summary>
	bool isDeleting = false;

	Vector2 startPos;
	bool isDown = false;
	tk2dUIItem downItem;
	/// <summary>
	/// Sideways drag of the pressed row as a fraction of 1250 world units, clamped to 0..1; 0.7 or
	/// more deletes the row on release.
	/// </summary>
	float movePercent;

	/// <summary>
	/// Set after a successful send; after that, row taps no longer toggle rows.
	/// </summary>
	bool didShare = false;
	/// <summary>
	/// Row 0 is the top of the list; a newly added row is inserted at index 0 and the name check
	/// handlers act on users[0].
	/// </summary>
	List<ShareUserData> users = new List<ShareUserData>();
	int shareid;

    public void Setup(int levelid)
	{
		CuriousSound.instance.PlaySound("open-window-box", CuriousSoundSFX.All);

		//fade is fullscreen, adjust height
		tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
		// Stretches the fade to the screen height plus the offset above and below, e.g. 1920 + 2 ×
		// 60 = 2040.
		fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight() + (PersistantUI.instance.FindOffset() * 2));

		shareid = levelid;

		//start state
		sharePullout.gameObject.SetActive(false);
		shareButton.transform.Find("Borders").gameObject.SetActive(false);
		CuriousUtilities.SetLocalPosY(sharePullout, -396f);
		CuriousUtilities.SetLocalPosY(sendButton.transform, -400f);
		sendButton.GetComponent<Collider2D>().enabled = false;
		shareButton.GetComponent<Collider2D>().enabled = true;

		PopulateShare();
	}

	void OnEnable()
	{
		// Every subscription here has a matching removal in OnDisable, which HandleBack also calls
		// directly.
		sendButton.transform.Find("Checkmark").GetComponent<tk2dSpriteAnimator>().AnimationCompleted += UnlockAnimationComplete;

		shareScroller.backgroundUIItem.OnDown += HandleScrollDown;
		shareScroller.backgroundUIItem.OnRelease += HandleScrollRelease;

		PersistantUI.instance.OnAndroidBack += HandleBack;

		addButton.OnClickUIItem += HandleClick;
		shareButton.OnClickUIItem += HandleClick;
		sendButton.OnDownUIItem += HandleDown;
		sendButton.OnClickUIItem += HandleClick;
		sendButton.OnReleaseUIItem += HandleSendRelease;

		foreach(tk2dUIItem item in items)
		{
			item.OnDownUIItem += HandleDown;
			item.OnUpUIItem += HandleUp;
			item.OnClickUIItem += HandleClick;
		}
	}

	void OnDisable()
	{
		// Stops a pending close so SendCloseDelay cannot call HandleBack after the dialog is
		// disabled.
		if(sendCloseCoroutine != null)
			StopCoroutine(sendCloseCoroutine);

		sendButton.transform.Find("Checkmark").GetComponent<tk2dSpriteAnimator>().AnimationCompleted -= UnlockAnimationComplete;

		shareScroller.backgroundUIItem.OnDown -= HandleScrollDown;
		shareScroller.backgroundUIItem.OnRelease -= HandleScrollRelease;

		PersistantUI.instance.OnAndroidBack -= HandleBack;

		addButton.OnClickUIItem -= HandleClick;
		shareButton.OnClickUIItem -= HandleClick;
		sendButton.OnDownUIItem -= HandleDown;
		sendButton.OnClickUIItem -= HandleClick;
		sendButton.OnReleaseUIItem -= HandleSendRelease;

		foreach(tk2dUIItem item in items)
		{
			item.OnDownUIItem -= HandleDown;
			item.OnUpUIItem -= HandleUp;
			item.OnClickUIItem -= HandleClick;
		}
	}

	void HandleScrollDown()
	{
		// Stores the pointer height at the press; UpdateScroll compares later frames with it.
		scrollerStart = Input.mousePosition.y;
		didScroll = false;

		isScrollDown = true;
	}

	void HandleScrollRelease()
	{
		didScroll = false;
		isScrollDown = false;
	}

	void HandleSendRelease(tk2dUIItem item)
	{
		// Plays a pop on the send button: it scales back to full size, the black fill grows and
		// then resets to zero, and the colored fill grows half a step later and fades out.
		DOTween.Kill(item.transform);
		item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);

		float aniTime = 0.25f;

		DOTween.Kill(item.transform.Find("Fill-Black"));
		DOTween.Kill(item.transform.Find("Fill-Color"));
		item.transform.Find("Fill-Black").localScale = Vector3.zero;
		item.transform.Find("Fill-Color").localScale = Vector3.zero;

		item.transform.Find("Fill-Black").DOScale(Vector3.one, aniTime).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			ResetScale(item.transform.Find("Fill-Black"));
			});

		item.transform.Find("Fill-Color").DOScale(Vector3.one, aniTime).SetEase(Ease.OutCubic).SetDelay(aniTime * 0.5f);

		tk2dSlicedSprite sprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();
		// The fade is tagged with the sprite's instance id so the next release can kill it before
		// restarting; otherwise two fades would fight over the alpha.
		DOTween.Kill(sprite.gameObject.GetInstanceID());

		sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
		DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0f, aniTime).SetEase(Ease.OutCubic).SetDelay(aniTime).OnComplete(() =>
		{
			ResetScale(item.transform.Find("Fill-Color"));
			}).SetId(sprite.gameObject.GetInstanceID());
	}

	void ResetScale(Transform t)
	{
		t.localScale = Vector3.zero;
	}

	void Update()
	{
		// Checked every frame; ShiftUI and ReturnUI each return early while the state is
		// unchanged.
		if(TouchScreenKeyboard.visible == true)
			ShiftUI();
		else
			ReturnUI();

		UpdateScroll();
		UpdateItemDelete();
	}

	void ShiftUI()
	{
		if(isKeyboard == true)
			return;

		isKeyboard = true;
		DOTween.Kill(transform.Find("Dialog"));
		// Raises the dialog 550 units so the row being typed stays above the keyboard.
		transform.Find("Dialog").DOLocalMoveY(550f, 0.5f).SetEase(Ease.OutCubic);
	}

	void ReturnUI()
	{
		if(isKeyboard == false)
			return;

		isKeyboard = false;
		DOTween.Kill(transform.Find("Dialog"));
		transform.Find("Dialog").DOLocalMoveY(0f, 0.5f).SetEase(Ease.InCubic);
	}

	void HandleDown(tk2dUIItem item)
	{
		DOTween.Kill(item.transform);
		item.transform.localScale = Vector3.one * 0.8f;
	}

	void HandleUp(tk2dUIItem item)
	{
		DOTween.Kill(item.transform);
		item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
	}

	void HandleClick(tk2dUIItem item)
	{
		// Items are told apart by GameObject name, so renaming a button in the scene disconnects
		// it here.
		switch(item.name)
		{
			case "CloseButton":
				HandleBack();
				break;
			case "ShareButton":
				CuriousSound.instance.PlaySound("tap-to-share", CuriousSoundSFX.All);
				OpenShare();
				break;
			case "AddButton":
				CuriousSound.instance.PlaySound("add-new", CuriousSoundSFX.All);
				AddShareItem();
				break;
			case "SendButton":
				CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
				HandleShare();
				break;
		}
	}

	void AddShareItem()
	{
		// Input stays off until FinishedEditting runs, so no second row can be added while
		// users[0] is still the row being typed.
		tk2dUIManager.Instance.InputEnabled = false;

		GameObject newitem = Instantiate<GameObject>(ShareUserItemPrefab);
		newitem.name = "ShareUserItem";
		newitem.transform.SetParent(shareScroller.contentContainer.transform);
		// Starts at y 112, above the first slot at -112, so UpdateShare slides it down into place
		// while the other rows move one slot lower.
		newitem.transform.localPosition = new Vector3(0f, 112f, -0.5f);
		newitem.transform.localScale = Vector3.one;

		InputField inputField = newitem.transform.Find("Input").GetComponent<InputField>();
		inputField.onEndEdit.AddListener(FinishedEditting);
		inputField.text = string.Empty;

		tk2dUIItem uiItem = newitem.GetComponent<tk2dUIItem>();
		uiItem.ManuallySetParent(shareScroller.backgroundUIItem);
		uiItem.OnClickUIItem += HandleShareClick;
		uiItem.OnDownUIItem += HandleShareDown;
		uiItem.OnReleaseUIItem += HandleShareRelease;

		tk2dSprite icon = newitem.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
		Transform fill = newitem.transform.Find("Box/Fill");
		icon.color = CuriousUtilities.SetAlpha(icon.color, 0f);
		fill.localScale = Vector3.zero;

		inputField.Select();
		// Scrolls the list to the top so the new row is visible.
		DOTween.To(() => shareScroller.Value, x => shareScroller.Value = x, 0f, 0.25f).SetEase(Ease.OutCubic);

		ShareUserData user = new ShareUserData(string.Empty, newitem);
		// Index 0 matters: FinishedEditting and both name check handlers act on users[0].
		users.Insert(0, user);

		UpdateShare();
	}

	void FinishedEditting(string value)
	{
		tk2dUIManager.Instance.InputEnabled = true;

		// Relies on users[0] still being the row made by AddShareItem.
		InputField inputField = users[0].userObj.transform.Find("Input").GetComponent<InputField>();

		// Locks the field after editing unless the event system is in the middle of a selection
		// change.
		if(eventSystem.alreadySelecting == false)
			inputField.interactable = false;

		if(string.IsNullOrEmpty(value) == false)
		{
			CheckUserExists(value);
			// Shows the row as checked while the check runs; the icon spins as a loading sign
			// until a reply arrives.
			ActivateUserItem(users[0].userObj.transform);

			//animate icon
			tk2dSprite icon = users[0].userObj.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
			icon.SetSprite("load-icon");
			icon.scale = Vector3.one * 0.75f;
			DOTween.Kill(icon.transform);
			icon.transform.DOLocalRotate(new Vector3(0f, 0f, -360f), 0.5f, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
		}
		else
		{
			// An empty name removes the new row through the same path as an unknown user.
			HandleUserExistsFailed("Empty");
		}
	}

	void CheckUserExists(string username)
	{
		tk2dUIManager.Instance.InputEnabled = false;

		// Subscribed again on each check; the reply handlers read users[0] and do not use the
		// typed text.
		NetworkManager.instance.OnUserExistsSuccess += HandleUserExistsSuccess;
		NetworkManager.instance.OnUserExistsFailed += HandleUserExistsFailed;

		NetworkManager.instance.StartCoroutine(NetworkManager.instance.UserExists(username));
	}

	void HandleUserExistsSuccess(JSONNode response)
	{
		tk2dUIManager.Instance.InputEnabled = true;

		//reset icon/animaton
		tk2dSprite icon = users[0].userObj.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
		DOTween.Kill(icon.transform);
		icon.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

		// The stored name is taken from the reply, not from the typed text, and the row becomes
		// active so it is included in the next send.
		if(response["exists"].AsBool == true)
		{
			icon.SetSprite("checkmark");
			icon.scale = Vector3.one;

			ShareUserData data = users[0];
			data.user = response["username"].Value;
			data.isActive = true;
			users[0] = data;
		}
		else
		{
			icon.SetSprite("close-icon");
			icon.scale = Vector3.one * 0.75f;

			// The close icon set here is seen only briefly, since the row then slides up and is
			// destroyed.
			HandleUserExistsFailed("Username does not exist.");
		}
	}

	void HandleUserExistsFailed(string error)
	{
		tk2dUIManager.Instance.InputEnabled = true;

		GameObject deleteObj = users[0].userObj;
		// The row slides up to 112 and is destroyed when the tween ends. It is removed from users
		// at once, so UpdateShare closes the gap without it.
		users[0].userObj.transform.DOLocalMoveY(112f, 0.25f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			DestroyObject(deleteObj);
		});
		users.RemoveAt(0);

		UpdateShare();
	}

	void OpenShare()
	{
		float aniTime = 0.25f;

		sharePullout.gameObject.SetActive(true);
		shareButton.transform.Find("Borders").gameObject.SetActive(true);
		sharePullout.DOLocalMoveY(740f, aniTime).SetEase(Ease.OutCubic);
		sendButton.transform.DOLocalMoveY(-925f, aniTime).SetEase(Ease.OutCubic);
		sendButton.GetComponent<Collider2D>().enabled = true;
		shareButton.GetComponent<Collider2D>().enabled = false;

		Text text = shareButton.transform.Find("Text").GetComponent<Text>();

		tk2dSprite icon = shareButton.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
		tk2dSlicedSprite box = shareButton.transform.Find("Box").GetComponent<tk2dSlicedSprite>();
		DOTween.ToAlpha(() => icon.color, x => icon.color = x, 0f, aniTime).SetEase(Ease.OutCubic);
		DOTween.To(() => box.dimensions, x => box.dimensions = x, new Vector2(1250f, box.dimensions.y), aniTime).SetEase(Ease.OutCubic);
		text.DOText(CuriousLocalization.GetLocalizedString("share/share-who"), aniTime, false, ScrambleMode.Lowercase).SetEase(Ease.OutCubic);

		// Moves the scroll 400 units down before tweening it back to 0, so the list slides in as
		// the pullout opens. E.g. content 1145 and visible 345 give 400 / 800 = 0.5.
		shareScroller.Value = 400f / (shareScroller.ContentLength - shareScroller.VisibleAreaLength);
		// The delay of 0.8 × 0.25 = 0.2 s lets the pullout's own 0.25 s move finish first.
		DOTween.To(() => shareScroller.Value, x => shareScroller.Value = x, 0f, aniTime).SetEase(Ease.OutCubic).SetDelay(aniTime * 0.8f);
	}

	void PopulateShare()
	{
		List<string> friends = SaveManager.GetFriends();

		foreach(string friend in friends)
		{
			GameObject newitem = Instantiate<GameObject>(ShareUserItemPrefab);
			newitem.name = "ShareUserItem";
			newitem.transform.SetParent(shareScroller.contentContainer.transform);
			// Placed at y 0 for now; UpdateShare moves each row to its slot.
			newitem.transform.localPosition = new Vector3(0f, 0f, -0.5f);
			newitem.transform.localScale = Vector3.one;

			InputField inputField = newitem.transform.Find("Input").GetComponent<InputField>();
			// Saved friends are read-only rows that start unchecked; the icon is hidden and the
			// fill shrunk to zero.
			inputField.interactable = false;
			inputField.text = friend;

			tk2dUIItem uiItem = newitem.GetComponent<tk2dUIItem>();
			uiItem.ManuallySetParent(shareScroller.backgroundUIItem);
			uiItem.OnClickUIItem += HandleShareClick;
			uiItem.OnDownUIItem += HandleShareDown;
			uiItem.OnReleaseUIItem += HandleShareRelease;

			tk2dSprite icon = newitem.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
			Transform fill = newitem.transform.Find("Box/Fill");
			icon.color = CuriousUtilities.SetAlpha(icon.color, 0f);
			fill.localScale = Vector3.zero;

			users.Add(new ShareUserData(friend, newitem));
		}

		UpdateShare();
	}

	/// <summary>
	/// Recomputes every row from the order of users: row i moves to -112 + (-225 × i), e.g. row 2
	/// goes to -562. Even rows get the lighter color and odd rows the darker one, and failed rows a
	/// darker shade of each.
	/// </summary>
	void UpdateShare()
	{
		float startY = -112f;
		float itemY = -225f;

		int i = 0;
		float aniTime = 0.25f;
		foreach(ShareUserData user in users)
		{
			//inputfield
			Image inputBox = user.userObj.transform.Find("Input").GetComponent<Image>();
			// Each color tween is tagged with its image's instance id, so a later call replaces it
			// instead of stacking.
			DOTween.Kill(inputBox.gameObject.GetInstanceID());
			if(i % 2 == 0)
			{
				Color lightColor = CuriousUtilities.GetRGBColor(255f, 255f, 255f, 1f);
				if(user.isFail == true)
					lightColor = CuriousUtilities.GetRGBColor(219f, 219f, 219f, 1f);

				DOTween.To(() => inputBox.color, x => inputBox.color = x, lightColor, aniTime).SetEase(Ease.OutCubic).SetId(inputBox.gameObject.GetInstanceID());
			}
			else
			{
				Color darkColor = CuriousUtilities.GetRGBColor(237f, 237f, 237f, 1f);
				if(user.isFail == true)
					darkColor = CuriousUtilities.GetRGBColor(201f, 201f, 201f, 1f);

				DOTween.To(() => inputBox.color, x => inputBox.color = x, darkColor, aniTime).SetEase(Ease.OutCubic).SetId(inputBox.gameObject.GetInstanceID());
			}

			DOTween.Kill(user.userObj.transform);
			user.userObj.transform.DOLocalMoveY(startY + (itemY * i), aniTime).SetEase(Ease.OutCubic);

			i++;
		}

		DOTween.Kill(contentTween);
		// Tweens the scroll length from its current value to 225 × rows + 20, e.g. 3 rows give
		// 695, so scrolling follows the rows' movement.
		contentTween = DOVirtual.Float(shareScroller.ContentLength, Mathf.Abs(itemY * i) + 20f, aniTime, UpdateContentLength).SetEase(Ease.OutCubic);
	}

	void UpdateContentLength(float value)
	{
		shareScroller.ContentLength = value;
	}

	void HandleShareClick(tk2dUIItem item)
	{
		// Taps are ignored after a successful send, and while the press has turned into a swipe.
		if(didShare == true)
			return;

		if(isDeleting == true)
			return;

		// If the tapped row is not in users, isActive stays false and the row only gets the
		// unchecked animation.
		bool isActive = false;

		for(int i=0; i<users.Count; i++)
		{
			ShareUserData data = users[i];
			if(data.userObj == item.gameObject)
			{
				data.isActive = !data.isActive;
				isActive = data.isActive;
				users[i] = data;
				break;
			}
		}

		if(isActive == true)
			ActivateUserItem(item.transform);
		else
			DeactivateUserItem(item.transform);
	}

	/// <summary>
	/// Fades the check icon in and grows the fill to full size; the icon's alpha tween is tagged
	/// with the icon's instance id so DeactivateUserItem can cut it off.
	/// </summary>
	void ActivateUserItem(Transform t)
	{
		float aniTime = 0.25f;

		tk2dSprite icon = t.Find("Box/Icon").GetComponent<tk2dSprite>();
		Transform fill = t.Find("Box/Fill");

		DOTween.Kill(icon.gameObject.GetInstanceID());
		DOTween.Kill(fill);

		DOTween.ToAlpha(() => icon.color, x => icon.color = x, 1f, aniTime).SetEase(Ease.OutCubic).SetId(icon.gameObject.GetInstanceID());
		fill.DOScale(Vector3.one, aniTime).SetEase(Ease.OutCubic);
	}

	void DeactivateUserItem(Transform t)
	{
		float aniTime = 0.25f;

		tk2dSprite icon = t.Find("Box/Icon").GetComponent<tk2dSprite>();
		Transform fill = t.Find("Box/Fill");

		DOTween.Kill(icon.gameObject.GetInstanceID());
		DOTween.Kill(fill);

		DOTween.ToAlpha(() => icon.color, x => icon.color = x, 0f, aniTime).SetEase(Ease.OutCubic).SetId(icon.gameObject.GetInstanceID());
		fill.DOScale(Vector3.zero, aniTime).SetEase(Ease.OutCubic);
	}

	void HandleShareDown(tk2dUIItem item)
	{
		// Press position in world units, compared with the current touch each frame in
		// UpdateItemDelete.
		startPos = Camera.main.ScreenToWorldPoint(item.Touch.position);
		isDown = true;
		downItem = item;
		isDeleting = false;

		tk2dUIMask mask = downItem.transform.Find("Mask").GetComponent<tk2dUIMask>();
		Transform delete = downItem.transform.Find("Delete/Icon/Top");
		DOTween.Kill(mask.GetInstanceID());
		DOTween.Kill(delete);

		// Resets the delete icon top to closed; the kills above stop a close animation still
		// running from the last release.
		CuriousUtilities.SetLocalPosY(delete, 0f);
	}

	void UpdateScroll()
	{
		if(isDeleting == false)
		{
			if(isScrollDown == true)
			{
				// A move of more than 1% of the screen height counts as a scroll, e.g. 19.2 px on
				// a 1920 px screen. It is skipped once a swipe has begun, so a swipe cannot turn
				// into a scroll.
				if(Mathf.Abs(scrollerStart - Input.mousePosition.y) > Screen.height * 0.01f)
					didScroll = true;
			}
		}
	}

	void UpdateItemDelete()
	{
		if(isDown == true)
		{
			if(didScroll == false)
			{
				Vector2 currPos = Camera.main.ScreenToWorldPoint(downItem.Touch.position);
				tk2dUIMask mask = downItem.transform.Find("Mask").GetComponent<tk2dUIMask>();
				Transform delete = downItem.transform.Find("Delete/Icon/Top");

				// E.g. a 500 unit drag to the right gives 0.4, and 875 reaches the 0.7 delete
				// mark. Leftward drags clamp to 0.
				movePercent = (currPos.x - startPos.x) / 1250f;
				if(movePercent < 0f)
					movePercent = 0f;

				if(movePercent > 1f)
					movePercent = 1f;

				if(movePercent >= 0.01f)
				{
					isDeleting = true;
					// From 1% of sideways drag on, the scroller is locked so vertical movement
					// does not scroll the list during the swipe.
					shareScroller.enabled = false;
				}

				if(movePercent >= 0.7f)
				{
					DOTween.Kill(delete);
					// Past 0.7 the delete icon's lid lifts 20 units to show that releasing will
					// delete.
					delete.DOLocalMoveY(20f, 0.25f).SetEase(Ease.OutCubic);
				}
				else
				{
					DOTween.Kill(delete);
					delete.DOLocalMoveY(0f, 0.25f).SetEase(Ease.OutCubic);
				}

				// The mask grows with the drag to match the fraction, e.g. 0.4 × 1250 = 500 units
				// wide.
				mask.size = new Vector2(movePercent * 1250f, mask.size.y);
				mask.Build();
			}
		}
	}

	/// <summary>
	/// Tweens the swiped row's mask to value × 1250 wide and the icon lid to value × 20. It reads
	/// the mask from the downItem field and passes item to ShareDelete, which only removes the row
	/// when value is 1.
	/// </summary>
	void MoveShareElements(tk2dUIItem item, float value)
	{
		tk2dUIMask mask = downItem.transform.Find("Mask").GetComponent<tk2dUIMask>();
		Transform delete = downItem.transform.Find("Delete/Icon/Top");
		DOTween.Kill(delete);
		delete.DOLocalMoveY(value * 20f, 0.25f).SetEase(Ease.OutCubic);

		DOTween.Kill(mask.GetInstanceID());
		// The mask is rebuilt on every tween step, since changing its size alone does not redraw
		// it.
		DOTween.To(() => mask.size, x => mask.size = x, new Vector2(value * 1250f, mask.size.y), 0.25f).SetEase(Ease.OutCubic).SetId(mask.GetInstanceID()).OnUpdate(() =>
		{
			UpdateMask(mask);
		}).OnComplete(() =>
		{
			ShareDelete(item, value);
		});
	}

	void HandleShareRelease(tk2dUIItem item)
	{
		// Always starts the tween back to 0, and a later call with 1 kills it by id. These calls
		// must come before downItem is cleared below, since MoveShareElements reads that field.
		MoveShareElements(downItem, 0f);

		if(movePercent >= 0.7f)
		{
			// Input stays off until DestroyShareObject runs after the row has slid out.
			tk2dUIManager.Instance.InputEnabled = false;
			MoveShareElements(downItem, 1f);
		}

		movePercent = 0f;
		isDown = false;
		downItem = null;
		shareScroller.enabled = true;
	}

	void UpdateMask(tk2dUIMask mask)
	{
		mask.Build();
	}

	void ShareDelete(tk2dUIItem item, float value)
	{
		if(value >= 1f)
		{
			for(int i=0; i<users.Count; i++)
			{
				if(users[i].userObj == item.gameObject)
				{
					GameObject deleteObj = users[i].userObj;
					// The row slides off to the right at x 1250 and is removed from users at once;
					// UpdateShare runs after the object is destroyed.
					users[i].userObj.transform.DOLocalMoveX(1250f, 0.25f).SetEase(Ease.OutCubic).OnComplete(() =>
					{
						DestroyShareObject(deleteObj);
					});
					users.RemoveAt(i);
					--i;
					break;
				}
			}
		}
	}

	void DestroyShareObject(GameObject obj)
	{
		// Turns input back on after HandleShareRelease turned it off for a delete.
		tk2dUIManager.Instance.InputEnabled = true;
		CuriousSound.instance.PlaySound("delete-level", CuriousSoundSFX.All);
		Destroy(obj);

		UpdateShare();
	}


	#region NETWORK
	void HandleShare()
	{
		//collect all activated usernames
		List<string> usernames = new List<string>();
		// Only checked rows are sent; each one's icon changes to a spinner until the reply.
		foreach(ShareUserData user in users)
		{
			if(user.isActive == true)
			{
				//animate icon
				tk2dSprite icon = user.userObj.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
				icon.SetSprite("load-icon");
				icon.scale = Vector3.one * 0.75f;
				DOTween.Kill(icon.transform);
				icon.transform.DOLocalRotate(new Vector3(0f, 0f, -360f), 0.5f, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);

				usernames.Add(user.user);
			}
		}

		// With no checked rows nothing is sent and the controls stay as they are.
		if(usernames.Count <= 0)
			return;

		tk2dUIManager.Instance.InputEnabled = false;
		// The UI event system is cleared and turned off so no input field can take focus during
		// the send; both reply handlers turn it back on.
		eventSystem.SetSelectedGameObject(null);
		eventSystem.enabled = false;
		sendButton.GetComponent<Collider2D>().enabled = false;
		sendButton.transform.Find("Text").GetComponent<Text>().enabled = false;
		sendButton.transform.Find("Load").gameObject.SetActive(true);

		DOTween.Kill(sendButton.transform.Find("Load"));
		sendButton.transform.Find("Load").DOLocalRotate(new Vector3(0f, 0f, -360f), 0.5f, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);

		// These handlers are added on each send; NetworkManager drops them when the send ends.
		NetworkManager.instance.OnShareSuccess += HandleShareSuccess;
		NetworkManager.instance.OnShareFailed += HandleShareFailed;

		NetworkManager.instance.StartCoroutine(NetworkManager.instance.ShareLevel(shareid, usernames));
	}

	void HandleShareSuccess(JSONNode response)
	{
		tk2dUIManager.Instance.InputEnabled = true;
		eventSystem.enabled = true;
		didShare = true;

		addButton.GetComponent<Collider2D>().enabled = false;
		addButton.gameObject.SetActive(false);

		Text text = shareButton.transform.Find("Text").GetComponent<Text>();
		text.DOText(CuriousLocalization.GetLocalizedString("share/level-share"), 0.25f, false, ScrambleMode.Lowercase).SetEase(Ease.OutCubic);

		//update success/fail status by usernames
		for(int i=0; i<users.Count; i++)
		{
			// Names are matched to users_success without regard to case. Checked rows that are
			// missing get the close icon and isFail, which UpdateShare shows as a darker row.
			ShareUserData data = users[i];
			if(data.isActive == true)
			{
				bool isSuccess = false;
				foreach(JSONNode success in response["users_success"].Childs)
				{
					if(success["username"].Value.ToLower() == data.user.ToLower())
					{
						isSuccess = true;
						break;
					}
				}

				tk2dSprite icon = data.userObj.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
				DOTween.Kill(icon.transform);
				icon.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				if(isSuccess == true)
				{
					icon.SetSprite("sent-icon");
					icon.scale = Vector3.one;
				}
				else
				{
					icon.SetSprite("close-icon");
					icon.scale = Vector3.one * 0.75f;

					data.isFail = true;
					users[i] = data;
				}
			}
		}

		UpdateShare();

		CuriousSound.instance.PlaySound("check-mark-plus", CuriousSoundSFX.All);

		sendButton.transform.Find("Load").gameObject.SetActive(false);
		sendButton.transform.Find("Checkmark").gameObject.SetActive(true);
		// When the checkmark animation ends, UnlockAnimationComplete waits 0.5 s and then closes
		// the dialog.
		sendButton.transform.Find("Checkmark").GetComponent<tk2dSpriteAnimator>().PlayFromFrame(0);

		SaveManager.UpdateAchievement("achievement7", 1);
		SaveManager.UpdateAchievement("achievement8", 1);
	}

	void UnlockAnimationComplete(tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
	{
		sendCloseCoroutine = StartCoroutine(SendCloseDelay());
	}

	IEnumerator SendCloseDelay()
	{
		yield return new WaitForSeconds(0.5f);

		HandleBack();
	}

	/// <summary>
	/// Restores the send button and puts the checkmark back on each checked row; the rows stay
	/// checked, so another send posts the same names.
	/// </summary>
	void HandleShareFailed(string error)
	{
		tk2dUIManager.Instance.InputEnabled = true;
		eventSystem.enabled = true;
		sendButton.GetComponent<Collider2D>().enabled = true;
		sendButton.transform.Find("Text").GetComponent<Text>().enabled = true;
		sendButton.transform.Find("Load").gameObject.SetActive(false);

		DOTween.Kill(sendButton.transform.Find("Load"));
		sendButton.transform.Find("Load").localRotation = Quaternion.Euler(0f, 0f, 0f);

		foreach(ShareUserData user in users)
		{
			if(user.isActive == true)
			{
				//reset icon
				tk2dSprite icon = user.userObj.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
				icon.SetSprite("checkmark");
				icon.scale = Vector3.one;
				DOTween.Kill(icon.transform);
				icon.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
		}
	}
	#endregion

	/// <summary>
	/// Saves the names of all rows in list order, checked or not, so rows added this time come
	/// first next time.
	/// </summary>
	void SaveUsers()
	{
		List<string> usernames = new List<string>();
		foreach(ShareUserData user in users)
		{
			usernames.Add(user.user);
		}

		SaveManager.UpdateFriends(usernames);
		SaveManager.SaveGame();
	}

	void HandleBack()
	{
		CuriousSound.instance.PlaySound("close-window-box", CuriousSoundSFX.All);

		SaveUsers();

		// Unsubscribes every handler and stops the pending close before the 0.25 s shrink, so
		// clicks, Android back and replies during the animation find nothing to call.
		OnDisable();
		transform.Find("Dialog").DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.InBack).OnComplete(DestroySelf);
	}

	void DestroyObject(GameObject obj)
	{
		Destroy(obj);
	}

	void DestroySelf()
	{
		Destroy(gameObject);
		// Frees assets that the destroyed dialog no longer uses.
		Resources.UnloadUnusedAssets();
	}
}
