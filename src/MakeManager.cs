/*
 * Builds a scrolling two-column grid of level tiles. A create tile comes first, then local levels
 * read from the user's folder with the newest first, then online levels fetched a page at a time
 * whenever the scroller reaches its end. Fields col and row hold the next free grid slot and are
 * shared by LoadFirst, LoadMoreLocal, LoadMoreOnline and SortAllItems, so LoadFirst must run first
 * for the create tile to take slot 0. Tapping a tile zooms it and pushes the others away. Dragging
 * a local tile right opens a delete mask, and a drag past 80% deletes the level, after which the
 * remaining tiles are repacked.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;
using System;
using System.IO;

public class MakeManager : MonoBehaviour {
	public GameObject CreateItemPrefab;
	public GameObject MakeItemPrefab;
	public GameObject LevelItemPrefab;
	public Transform Content;
	public tk2dUIScrollableArea Scroller;
	/// <summary>
	/// Grid geometry: column 0 sits at x=-380 and column 1 at x=380 (-380+760), and each row is
	/// 1305 units below the one above it, starting at y=-585.
	/// </summary>
	private float startX = -380.0f;
	private float startY = -585.0f;
	private float offsetX = 760.0f;
	private float offsetY = 1305.0f;
	/// <summary>
	/// col only takes the values 0 and 1; each placer increments it and wraps it to 0 while
	/// advancing row.
	/// </summary>
	private int col = 0;
	private int row = 0;
	/// <summary>
	/// Count of entries in files and onlineFiles already turned into tiles; totalLoadedOnline also
	/// serves as the offset passed to UserLevels.
	/// </summary>
	private int totalLoadedLocal = 0;
	private int totalLoadedOnline = 0;
	/// <summary>
	/// Cleared when the server returns nothing or fails, which stops Update from requesting further
	/// pages.
	/// </summary>
	private bool canLoad = true;
	private bool isDownloading = false;
	private bool isLoading = false;
	private bool isShowing = false;
	public bool isZoomed = false;
	private bool firstLoad = true;
	/// <summary>
	/// The first page loads one fewer level because the create tile takes a slot, so 9 levels plus
	/// the create tile make 10 tiles.
	/// </summary>
	private int loadLimit = 10;
	private float scrollerStart = 0f;
	/// <summary>
	/// Set in Update once the pointer has moved far enough after a press on the background; release
	/// handlers use it to ignore taps that were really scrolls.
	/// </summary>
	private bool didScroll = false;
	private bool isScrollDown = false;
	private Tween contentTween;
	private bool isDeleting = false;
	private Vector2 startPos;
	private bool isDeleteDown = false;
	private tk2dUIItem downItem;
	/// <summary>
	/// Horizontal drag distance as a fraction of 710 units, clamped to 0..1.
	/// </summary>
	private float movePercent = 0f;

	private List<string> files = new List<string>(); 
	private List<UploadData> onlineFiles = new List<UploadData>(); 

	private void Start() {
		Scroller.backgroundUIItem.OnDown += HandleScrollDown;
		Scroller.backgroundUIItem.OnRelease += HandleScrollRelease;
		LoadFirst();
		var path = Application.persistentDataPath + "/localuser/" + NetworkManager.loggedInUserID;
		if(!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}
		var info = new DirectoryInfo(path);
		var fileInfo = info.GetFiles();
		List<JSONNode> levels = new List<JSONNode>();
		foreach (var file in fileInfo) {
			// Contains matches ".json" anywhere in the name, not only as the extension.
			if(file.Name.Contains(".json")) {
				JSONNode level = JSONNode.LoadFromFile(path + "/" + file.Name);
				levels.Add(level);
			}
		}
		// Newest first by the "time" field; only the names are kept, and each MakeItem receives
		// its name through dataName.
		levels = levels.OrderByDescending(x => x["time"].AsInt).ToList();
		files = new List<string>();
		foreach(JSONNode level in levels) {
			files.Add(level["name"].Value);
		}
		// Runs after files is filled; with no local levels it goes straight to downloading.
		LoadNext();
		if(!SaveManager.CheckTutorialSeen("make-intro")) {
			SaveManager.AddTutorialSeen("make-intro");
			List<AnimationQueue> queue = new List<AnimationQueue>();
			queue.Add(new LazloAnimationQueue("make-1"));
			queue.Add(new HandAnimationQueue("make-2", GameObject.Find("CreateItem").transform.Find("Icon"), Vector3.zero, Vector3.zero, 0f, 0f, -10f, true, false));
			queue.Add(new CallbackAnimationQueue(CheckGuest));
			LazloController.instance.PlayAnimationQueue(queue);
		} else if(!SaveManager.CheckTutorialSeen("make-delete") && files.Count > 0) {
			SaveManager.AddTutorialSeen("make-delete");
			List<AnimationQueue> queue = new List<AnimationQueue>();
			queue.Add(new HandAnimationQueue("make-3", GameObject.Find("MakeItem0").transform, Vector3.left * 200f, Vector3.right * 600f, 0.5f, 1f, -15f, false, false));
			queue.Add(new CallbackAnimationQueue(CheckGuest));
			LazloController.instance.PlayAnimationQueue(queue);
		} else {
			CheckGuest();
		}
	}

	private void CheckGuest() {
		// The guest confirmation is shown once, and only when no email is logged in.
		if(string.IsNullOrEmpty(NetworkManager.loggedInEmail) && !SaveManager.DidGuestMakeConfirm) {
			SaveManager.DidGuestMakeConfirm = true;
			PersistantUI.instance.ShowConfirmDialog("make-header", "make-message", PersistantUI.instance.OnConfirmMake);
		}
	}

	private void AttemptDownload(int load) {
		// Update can call LoadNext every frame while at the bottom, so this flag stops overlapping
		// requests.
		if(isDownloading) { return; }
		isDownloading = true;
		NetworkManager.instance.OnUserLevelsSuccess += HandleUserLevelsSuccess;
		NetworkManager.instance.OnUserLevelsFailed += HandleUserLevelsFailed;
		NetworkManager.instance.StartCoroutine(NetworkManager.instance.UserLevels(totalLoadedOnline, load));
	}

	private void HandleUserLevelsSuccess(JSONNode response) {
		isDownloading = false;
		if(response.Count > 0) {
			foreach(JSONNode node in response.Childs) {
				JSONNode data = JSONNode.LoadFromBase64(node["file"].Value);
				// The date is Unix seconds added to 1970-01-01.
				DateTime convertedDate = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(node["date"].AsInt);
				onlineFiles.Add(new UploadData(node["id"].AsInt, node["username"].Value, node["userid"].AsInt, data, convertedDate.ToShortDateString(), node["par"].AsInt, node["score"].AsInt, node["record"].AsInt, node["plays"].AsInt, node["likes"].AsInt, node["liked"].AsInt != 0 ? true:false, node["flagged"].AsInt != 0 ? true:false, node["unlocked"].AsInt != 0 ? true:false, string.Empty, false));
			}
			// Shows every entry not yet displayed; for example, 12 stored and 9 shown loads 3.
			LoadMoreOnline(onlineFiles.Count - totalLoadedOnline);
		} else {
			// An empty page ends paging for good.
			canLoad = false;
			HandleUserLevelsFailed("Empty");
		}
	}

	private void HandleUserLevelsFailed(string error) {
		canLoad = false;
		isDownloading = false;
	}

	private void LoadFirst() {
		GameObject t = Instantiate(CreateItemPrefab);
		t.name = "CreateItem";
		t.transform.SetParent(Content);
		t.transform.localPosition = new Vector3((startX + offsetX * col), (startY - offsetY * row), 0f);
		t.transform.localScale = Vector3.one * 0.5f;
		t.GetComponent<tk2dUIItem>().OnDownUIItem += HandleCreateDown;
		t.GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleCreateRelease;
		col ++;
		if(col > 1) {
			col = 0;
			row ++;
		}
		// Length is (row+col)*1305, so a half-filled row counts as a whole row; after the create
		// tile alone, col=1 and row=0 give 1305.
		Scroller.ContentLength = (row * offsetY) + (col * offsetY);
	}

	private void LoadNext() {
		if(totalLoadedLocal < files.Count) {
			LoadMoreLocal(firstLoad ? loadLimit-1 : loadLimit);
		} else {
			AttemptDownload(firstLoad ? loadLimit-1 : loadLimit);
		}
		// A LoadNext nested inside LoadMoreLocal runs before this line, so the first download also
		// asks for loadLimit-1.
		firstLoad = false;
	}

	private void LoadMoreLocal(int load) {
		if(isLoading) { return; }
		isLoading = true;
		int loadCount = 0;
		// Clamps the request to the remaining files; the new tiles are indices
		// totalLoadedLocal-loadCount up to totalLoadedLocal-1.
		while(load > 0 && totalLoadedLocal < files.Count) {
			load --;
			loadCount ++;
			totalLoadedLocal ++;
		}
		if(loadCount > 0) {
			for(int i = totalLoadedLocal-loadCount; i < totalLoadedLocal; i ++) {
				GameObject t = Instantiate(MakeItemPrefab);
				t.name = "MakeItem" + i;
				t.transform.SetParent(Content);
				t.transform.localPosition = new Vector3((startX + offsetX * col), (startY - offsetY * row), 0f);
				t.transform.localScale = Vector3.zero;
				// Staggered pop-in: the tile at position k in the batch waits 0.25+0.1k seconds,
				// so the third tile waits 0.45s.
				t.transform.DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.OutCubic).SetDelay(0.25f + 0.1f * (i - (totalLoadedLocal - loadCount)));
				t.GetComponent<tk2dUIItem>().OnDownUIItem += HandleDown;
				t.GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleRelease;
				// The close button on the zoomed card hides it again.
				t.transform.Find("Card/CloseButton").GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleClose;
				t.GetComponent<MakeItem>().manager = this;
				t.GetComponent<MakeItem>().dataName = files[i];
				col ++;
				if(col > 1) {
					col = 0;
					row ++;
				}
			}
			Scroller.ContentLength = (row * offsetY) + (col * offsetY);
		}
		isLoading = false;
		// Once every local file is shown, loading continues with online levels, so they always
		// follow the local ones in the grid.
		if(totalLoadedLocal >= files.Count) {
			LoadNext();
		}
	}

	private void LoadMoreOnline(int load) {
		if(isLoading) { return; }
		isLoading = true;
		int loadCount = 0;
		while(load > 0 && totalLoadedOnline < onlineFiles.Count) {
			load --;
			loadCount ++;
			totalLoadedOnline ++;
		}
		if(loadCount > 0) {
			for(int i = totalLoadedOnline-loadCount; i < totalLoadedOnline; i ++) {
				GameObject t = Instantiate(LevelItemPrefab);
				t.name = "Level Item";
				t.transform.SetParent(Content);
				t.transform.localPosition = new Vector3((startX + offsetX * col), (startY - offsetY * row), 0f);
				t.transform.localScale = Vector3.zero;
				t.transform.DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.OutCubic).SetDelay(0.25f + 0.1f * (i - (totalLoadedOnline - loadCount)));
				// Online tiles get no down handler, so they cannot be swiped for deletion.
				t.GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleRelease;
				t.transform.Find("Card/CloseButton").GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleClose;
				t.GetComponent<LevelItem>().makeManager = this;
				t.GetComponent<LevelItem>().isOnline = true;
				t.GetComponent<LevelItem>().SetOnlineData(onlineFiles[i]);
				col ++;
				if(col > 1) {
					col = 0;
					row ++;
				}
			}
			Scroller.ContentLength = (row * offsetY) + (col * offsetY);
		}
		isLoading = false;
	}

	/// <summary>
	/// Repacks from slot 0: the create tile first, then MakeItems in reading order (higher world y
	/// first, then left to right), then LevelItems.
	/// </summary>
	private void SortAllItems() {
		List<Transform> all = new List<Transform>();
		all.Add(GetComponentInChildren<CreateItem>().transform);
		MakeItem[] makes = GetComponentsInChildren<MakeItem>();
		makes = makes.OrderByDescending(h => h.transform.position.y).ThenBy(h => h.transform.position.x).ToArray();
		foreach(MakeItem m in makes) {
			all.Add(m.transform);
		}
		LevelItem[] levels = GetComponentsInChildren<LevelItem>();
		levels = levels.OrderByDescending(h => h.transform.position.y).ThenBy(h => h.transform.position.x).ToArray();
		foreach(LevelItem l in levels) {
			all.Add(l.transform);
		}
		col = 0;
		row = 0;
		foreach(Transform t in all) {
			Vector3 newPos = new Vector3((startX + offsetX * col), (startY - offsetY * row), 0f);
			// A higher target means the tile moves from column 0 up to column 1 of the previous
			// row; it exits left and re-enters from the right through SetNextPos instead of
			// cutting diagonally.
			if(newPos.y > t.localPosition.y) {
				Transform item = t;
				t.DOLocalMoveX(-1536f, 0.25f).SetEase(Ease.OutCubic).OnComplete(() => {
					SetNextPos(item, newPos);
				});
			} else {
				t.DOLocalMove(newPos, 0.25f).SetEase(Ease.OutCubic);
			}
			// The stored home is where ReturnHome sends the tile after a card is hidden.
			if(t.GetComponent<LevelItem>()) { t.GetComponent<LevelItem>().SetNewHome(newPos); }
			if(t.GetComponent<MakeItem>()) { t.GetComponent<MakeItem>().SetNewHome(newPos); }
			col ++;
			if(col > 1) {
				col = 0;
				row ++;
			}
		}
		// Restores the input that DestroyCard disabled.
		StartCoroutine(EnableInput());
	}

	private void SetNextPos(Transform t, Vector3 pos) {
		t.SetLocalPosX(1536f);
		t.SetLocalPosY(pos.y);
		t.DOLocalMoveX(pos.x, 0.25f).SetEase(Ease.OutCubic);
	}

	private void UpdateContentLength(float value) {
		Scroller.ContentLength = value;
	}

	private IEnumerator EnableInput() {
		float contentLength = (row * offsetY) + (col * offsetY);
		// Content length never drops below the visible area plus one unit.
		if(contentLength <= Scroller.VisibleAreaLength+1f) {
			contentLength = Scroller.VisibleAreaLength + 1f;
		}
		// Kills any running length tween so two tweens do not write ContentLength at once.
		contentTween.Kill();
		contentTween = DOVirtual.Float(Scroller.ContentLength, contentLength, 0.25f, UpdateContentLength).SetEase(Ease.OutCubic);
		// Waits the same 0.25s as the tile moves, so input returns only after they settle.
		yield return new WaitForSeconds(0.25f);
		tk2dUIManager.Instance.InputEnabled = true;
	}

	private void DisableInput() {
		tk2dUIManager.Instance.InputEnabled = false;
	}

	private void HandleScrollDown() {
		scrollerStart = Input.mousePosition.y;
		didScroll = false;
		isScrollDown = true;
	}

	private void HandleScrollRelease() {
		didScroll = false;
		isScrollDown = false;
	}

	private void HandleCreateDown(tk2dUIItem item) {
		// Kills the running scale tween so the press shrink is not overwritten.
		DG.Tweening.DOTween.Kill(item.transform);
		item.transform.localScale = Vector3.one * 0.45f;
	}

	private void HandleCreateRelease(tk2dUIItem item) {
		DG.Tweening.DOTween.Kill(item.transform);
		item.transform.DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.OutBack, 5f);
		// A release that ended a scroll only restores the scale.
		if(didScroll) { return; }
		PersistantUI.instance.LoadScene("Create");
		CuriousSound.instance.PlaySound("add-new");
		if(AnalyticsManager.instance != null) {
			AnalyticsManager.instance.TagEvent("Level Created");
		}
		SaveManager.UpdateAchievement("achievement1", 1);
		SaveManager.UpdateAchievement("achievement2", 1);
		SaveManager.UpdateAchievement("achievement3", 1);
	}

	private void HandleDown(tk2dUIItem item) {
		if(!item.GetComponent<MakeItem>().isReady) { return; }
		if(isShowing) { return; }
		if(isZoomed) { return; }
		// Drag distance in Update is measured from this world-space x.
		startPos = Camera.main.ScreenToWorldPoint(item.Touch.position);
		isDeleteDown = true;
		downItem = item;
		isDeleting = false;
		tk2dUIMask mask = downItem.transform.Find("DeleteMask").GetComponent<tk2dUIMask>();
		Transform icon = downItem.transform.Find("Delete/Icon/Top");
		// The mask tween is identified by the mask's instance id (set in MoveCardElements), and
		// the icon tween by its transform.
		DOTween.Kill(mask.GetInstanceID());
		DOTween.Kill(icon);
		icon.SetLocalPosY(0f);
	}

	/// <summary>
	/// Always animates downItem's mask and icon; the item argument is only handed to CardDelete. A
	/// value of 0 retracts the mask, and 1 opens it to its full 710 width and then deletes.
	/// </summary>
	private void MoveCardElements(tk2dUIItem item, float value) {
		tk2dUIMask mask = downItem.transform.Find("DeleteMask").GetComponent<tk2dUIMask>();
		Transform icon = downItem.transform.Find("Delete/Icon/Top");
		DOTween.Kill(icon);
		icon.DOLocalMoveY(value * 20f, 0.25f).SetEase(Ease.OutCubic);
		DOTween.Kill(mask.GetInstanceID());
		// The mask is rebuilt on every tween step because a size change is only applied after
		// Build, just as in Update.
		DOTween.To(() => mask.size, x => mask.size = x, new Vector2(value * 710f, mask.size.y), 0.25f).SetEase(Ease.OutCubic).SetId(mask.GetInstanceID()).OnUpdate(() => UpdateMask(mask)).OnComplete(() => CardDelete(item, value));
	}

	private void UpdateMask(tk2dUIMask mask) {
		mask.Build();
	}

	private void CardDelete(tk2dUIItem item, float value) {
		// Only a fully opened mask deletes; input disabled in HandleRelease is turned back on
		// here.
		if(value >= 1) {
			tk2dUIManager.Instance.InputEnabled = true;
			item.GetComponent<MakeItem>().DeleteLevel();
		}
	}

	private void HandleRelease(tk2dUIItem item) {
		if(!didScroll && !isDeleting) {
			ShowCard(item.transform);
		}
		// The mask is first retracted; a drag of at least 0.8 (for example 600/710≈0.85) then
		// starts a full-open tween, which replaces the retract because it shares the same id.
		if(downItem != null) {
			MoveCardElements(downItem, 0f);
			if(movePercent >= 0.8f) {
				tk2dUIManager.Instance.InputEnabled = false;
				MoveCardElements(downItem, 1f);
			}
		}
		if(!isShowing) {
			Scroller.enabled = true;
		}
		// Drag state is reset on every release, whether or not a drag occurred.
		movePercent = 0f;
		isDeleting = false;
		isDeleteDown = false;
		downItem = null;
	}

	private void HandleClose(tk2dUIItem item) {
		CuriousSound.instance.PlaySound("play-level-window-close");
		// The close button lives at Card/CloseButton, so its grandparent is the tile root.
		HideCard(item.transform.parent.parent);
	}

	private void ShowCard(Transform t) {
		LevelItem levelItem = t.GetComponent<LevelItem>();
		MakeItem makeItem = t.GetComponent<MakeItem>();
		if(levelItem != null) {
			if(!levelItem.isReady) { return; }
		}
		if(makeItem != null) {
			if(!makeItem.isReady) { return; }
		}
		// Only one card can be zoomed at a time.
		if(isShowing) { return; }
		isShowing = true;
		isZoomed = true;
		CuriousSound.instance.PlaySound("play-level-window");
		Scroller.enabled = false;
		if(levelItem != null) { levelItem.UnlockTutorial(); }
		// Every other tile moves 3500 units outward along its direction from the chosen tile.
		foreach(Transform it in Content) {
			if(it != t) {
				Vector3 dir = it.position - t.position;
				Debug.DrawRay(it.position, dir, Color.red, 5f);
				dir.Normalize();
				it.DOMove((dir * 3500), 0.25f).SetEase(Ease.OutSine).SetRelative(true);
			}
		}
		t.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
		t.DOMove(new Vector3(0f, -125f, t.position.z), 0.25f).SetEase(Ease.OutSine);
		// Item controls are enabled only after the card has slid fully into view.
		t.Find("Card").DOLocalMoveY(0f, 0.25f).SetEase(Ease.OutSine).OnComplete(() => ShowClose(t));
	}

	private void ShowClose(Transform t) {
		LevelItem levelItem = t.GetComponent<LevelItem>();
		MakeItem makeItem = t.GetComponent<MakeItem>();
		if(levelItem != null) {
			levelItem.EnableItems();
		}
		if(makeItem != null) {
			makeItem.EnableItems();
		}
	}

	private void HideCard(Transform t) {
		LevelItem levelItem = t.GetComponent<LevelItem>();
		MakeItem makeItem = t.GetComponent<MakeItem>();
		if(!isShowing) { return; }
		isShowing = false;
		if(levelItem != null) {
			levelItem.DisableItems();
		}
		if(makeItem != null) {
			makeItem.DisableItems();
		}
		Scroller.enabled = true;
		foreach(Transform it in Content) {
			if(it.GetComponent<LevelItem>()) { it.GetComponent<LevelItem>().ReturnHome(); }
			if(it.GetComponent<MakeItem>()) { it.GetComponent<MakeItem>().ReturnHome(); }
			if(it.GetComponent<CreateItem>()) { it.GetComponent<CreateItem>().ReturnHome(); }
		}
		// isZoomed stays true until the shrink finishes, so HandleDown stays blocked during the
		// hide.
		t.DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.OutSine).OnComplete(ResetZoom);
		t.Find("Card").DOLocalMoveY(-2144f, 0.25f).SetEase(Ease.OutSine);
	}

	private void ResetZoom() {
		isZoomed = false;
	}

	public void DestroyCard(Transform t) {
		DisableInput();
		GameObject obj = t.gameObject;
		HideCard(t);
		// The shrink starts 0.15s into the hide, and the object is destroyed only after it
		// completes.
		t.DOScale(Vector3.zero, 0.25f).SetEase(Ease.OutSine).SetDelay(0.15f).OnComplete(() => KillCard(obj));
	}

	private void KillCard(GameObject obj) {
		// DestroyImmediate removes the object at once, so the GetComponentsInChildren calls in
		// SortAllItems no longer find it.
		DestroyImmediate(obj);
		SortAllItems();
	}

	private void Update() {
		if(!isDeleting && isScrollDown) {
			// Movement beyond 1% of the screen height counts as a scroll, which is 19.2 pixels on
			// a 1920-pixel-tall screen.
			if(Mathf.Abs(scrollerStart - Input.mousePosition.y) > Screen.height*0.01f) {
				didScroll = true;
			}
		}
		if(canLoad) {
			// Scroller.Value reaching 1 means the bottom of the list, which requests the next
			// page.
			if(Scroller.Value >= 1f) {
				LoadNext();
			}
		}
		if(isDeleteDown && !didScroll) {
			Vector2 curPos = Camera.main.ScreenToWorldPoint(downItem.Touch.position);
			tk2dUIMask mask = downItem.transform.Find("DeleteMask").GetComponent<tk2dUIMask>();
			Transform icon = downItem.transform.Find("Delete/Icon/Top");
			// For example, a rightward drag of 355 world units gives 0.5, and a leftward drag
			// clamps to 0.
			movePercent = (curPos.x-startPos.x)/710f;
			if(movePercent < 0) { movePercent = 0f; }
			if(movePercent > 1) { movePercent = 1f; }
			// Even a 1% drag counts as a delete gesture, locks scrolling and prevents the release
			// from opening the card.
			if(movePercent >= 0.01f) {
				isDeleting = true;
				Scroller.enabled = false;
			}
			// Past 0.8 the icon lifts to signal that releasing will delete.
			if(movePercent >= 0.8f) {
				DOTween.Kill(icon);
				icon.DOLocalMoveY(20f, 0.25f).SetEase(Ease.OutCubic);
			} else {
				DOTween.Kill(icon);
				icon.DOLocalMoveY(0f, 0.25f).SetEase(Ease.OutCubic);
			}
			mask.size = new Vector2(movePercent*710f, mask.size.y);
			mask.Build();
		}
	}
}
