/*
 * UploadData holds one online level entry, and UploadManager runs one tab of an online level
 * browser whose behavior is chosen by type. It requests pages of loadLimit levels from
 * NetworkManager, turns each JSON response into UploadData in files, and lays new entries out as
 * cards in a two-column grid. Its isDownloading flag is mirrored onto the shared TabManager.
 * StartManager fetches the first page, Update fetches further pages when the scroller reaches its
 * end, and ResetSearch clears everything before a new search. Tapping a card zooms it while the
 * other cards are pushed away, and closing it sends them home.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// shareUsername and shareNew default to empty and false, which is what search results always get.
/// </summary>
public struct UploadData {

	public int levelid;
	public string username;
	public int userid;
	public JSONNode json;
	/// <summary>
	/// Short date string in the current culture, derived from the seconds-since-1970 value in the
	/// response.
	/// </summary>
	public string date;
	public int par;
	public int score;
	public int record;
	public int plays;
	public int likes;
	public bool liked;
	public bool flagged;
	public bool unlocked;
	public string shareUsername;
	public bool shareNew;

	public UploadData (int _levelid, string _username, int _userid, JSONNode _json, string _date, int _par, int _score, int _record, int _plays, int _likes, bool _liked, bool _flagged, bool _unlocked, string _shareUsername = "", bool _shareNew = false) {
		levelid = _levelid;
		username = _username;
		userid = _userid;
		json = _json;
		date = _date;
		par = _par;
		score = _score;
		record = _record;
		plays = _plays;
		likes = _likes;
		liked = _liked;
		flagged = _flagged;
		unlocked = _unlocked;
		shareUsername = _shareUsername;
		shareNew = _shareNew;
	}

}

public class UploadManager : MonoBehaviour {

	[HideInInspector]
	public TabManager manager;
	[HideInInspector]
	public string type;
	[HideInInspector]
	public Dictionary<string, string> QueryList;

	public GameObject LevelItemPrefab;
	public GameObject SharedItemPrefab;
	public Transform Content;
	public tk2dUIScrollableArea Scroller;
	public Text InfoText;

	List<LevelItem> cards = new List<LevelItem>();
	Tween infoTween;

	/// <summary>
	/// A grid cell's local position is (startX + offsetX * col, startY - offsetY * row), and the
	/// Shared tab moves the start down and spreads the rows by 150 more.
	/// </summary>
	float startX = -380f;
	float startY = -585f;
	float offsetX = 760f;
	float offsetY = 1305f;

	tk2dUIItem[] items;
	/// <summary>
	/// Next free grid cell; col alternates 0 and 1, and row grows each time col wraps.
	/// </summary>
	int col;
	int row;

	/// <summary>
	/// Cleared by an empty or failed response so that Update stops asking for pages; only
	/// ResetSearch sets it back.
	/// </summary>
	bool canLoad = true;
	int loadLimit = 10;
	/// <summary>
	/// Count of entries in files that already have cards, also sent as the server offset of the
	/// next page.
	/// </summary>
	int totalLoaded;

	bool isDownloading;
	bool isLoading;

	List<UploadData> files = new List<UploadData>();

	void Awake () {
		// Press and release on the scroll background track dragging, so that a drag ending over a
		// card does not open it.
		Scroller.backgroundUIItem.OnDown += HandleScroll;
		Scroller.backgroundUIItem.OnRelease += HandleScrollRelease;
	}

	void Start () {
		StartManager();
	}

	public void StartManager () {
		// The info text starts fully transparent and is faded in only when a request fails or is
		// empty.
		InfoText.color = new Color(InfoText.color.r, InfoText.color.g, InfoText.color.b, 0f);

		Scroller.enabled = false;
		// The content is kept one unit longer than the visible area, the same minimum that
		// LoadMore enforces.
		Scroller.ContentLength = Scroller.VisibleAreaLength + 1f;

		// Shared rows need more height for the share item placed above each card.
		if (type == "Shared") {
			startY += -150f;
			offsetY += 150f;

			// The tutorial is marked seen before it plays, so it runs once.
			if (!SaveManager.CheckTutorialSeen("share-intro")) {
				SaveManager.AddTutorialSeen("share-intro");

				List<AnimationQueue> queue = new List<AnimationQueue> {
					new HandAnimationQueue("share-1", GameObject.Find("Shared").transform, Vector3.right * 250f, Vector3.zero, 0f, 0f, -25f)
				};
				LazloController.instance.PlayAnimationQueue(queue);
			}
		}

		AttemptDownload(loadLimit);
	}

	/// <summary>
	/// Prepares the tab for a new search: it shows the search prompt, destroys the cards, stops
	/// pending requests and rewinds paging. No request is started here.
	/// </summary>
	public void ResetSearch () {
		InfoText.text = CuriousLocalization.GetLocalizedString("play/search-parameters",-1);

		infoTween.Kill();
		InfoText.color = new Color(InfoText.color.r, InfoText.color.g, InfoText.color.b, 1f);

		LevelItem[] levels = transform.Find("Content").GetComponentsInChildren<LevelItem>();
		foreach (LevelItem level in levels) {
			Destroy(level.gameObject);
		}

		// This stops every coroutine running on NetworkManager, not only this tab's request.
		NetworkManager.instance.StopAllCoroutines();
		// A stopped request never answers, so its handlers and download flags are cleared here.
		NetworkManager.instance.OnSearchLevelsSuccess -= HandleSearchLevelsSuccess;
		NetworkManager.instance.OnSearchLevelsFailed -= HandleLevelsFailed;
		isDownloading = false;
		manager.isDownloading = false;

		// Resetting the offset and grid cell makes the next page request start from 0, and its
		// cards start at the top-left cell.
		Scroller.Value = 0f;
		files = new List<UploadData>();
		canLoad = true;
		totalLoaded = 0;
		col = 0;
		row = 0;
	}

	/// <summary>
	/// Allows one request at a time. It subscribes this tab's handlers for its type and starts the
	/// matching NetworkManager coroutine with offset totalLoaded and page size load.
	/// </summary>
	void AttemptDownload (int load) {
		if (isDownloading) {
			return;
		}
		isDownloading = true;
		manager.isDownloading = true;

		switch (type) {
			case "Featured":
				NetworkManager.instance.OnFeaturedLevelsSuccess += HandleLevelsSuccess;
				NetworkManager.instance.OnFeaturedLevelsFailed += HandleLevelsFailed;
				NetworkManager.instance.StartCoroutine(NetworkManager.instance.FeaturedLevels(totalLoaded, load));
				break;
			case "Newest":
				NetworkManager.instance.OnLatestLevelsSuccess += HandleLevelsSuccess;
				NetworkManager.instance.OnLatestLevelsFailed += HandleLevelsFailed;
				NetworkManager.instance.StartCoroutine(NetworkManager.instance.LatestLevels(totalLoaded, load));
				break;
			case "History":
				NetworkManager.instance.OnRecentLevelsSuccess += HandleLevelsSuccess;
				NetworkManager.instance.OnRecentLevelsFailed += HandleLevelsFailed;
				NetworkManager.instance.StartCoroutine(NetworkManager.instance.RecentLevels(totalLoaded, load));
				break;
			case "Liked":
				NetworkManager.instance.OnLikedLevelsSuccess += HandleLevelsSuccess;
				NetworkManager.instance.OnLikedLevelsFailed += HandleLevelsFailed;
				NetworkManager.instance.StartCoroutine(NetworkManager.instance.LikedLevels(totalLoaded, load));
				break;
			case "Shared":
				NetworkManager.instance.OnSharedLevelsSuccess += HandleLevelsSuccess;
				NetworkManager.instance.OnSharedLevelsFailed += HandleLevelsFailed;
				NetworkManager.instance.StartCoroutine(NetworkManager.instance.SharedLevels(totalLoaded, load));
				break;
			case "Search":
				NetworkManager.instance.OnSearchLevelsSuccess += HandleSearchLevelsSuccess;
				NetworkManager.instance.OnSearchLevelsFailed += HandleLevelsFailed;
				NetworkManager.instance.StartCoroutine(NetworkManager.instance.SearchLevels(totalLoaded, load, QueryList));
				break;
		}
	}
		
	/// <summary>
	/// Returns the distance between two par values, for example 5 and 8 give 3.
	/// </summary>
	int CustomSorting (int chosenPar, int levelPar) {
		return Mathf.Abs(chosenPar - levelPar);
	}

	/// <summary>
	/// Handles the search success.
	/// </summary>
	/// <param name="response">Response.</param>
	void HandleSearchLevelsSuccess (JSONNode response) {
		isDownloading = false;
		manager.isDownloading = false;

		if (response.Count > 0) {
			foreach (JSONNode level in response.Childs) {
				// The level's file field is Base64 text decoded into a JSON node.
				JSONNode data = JSONNode.LoadFromBase64(level["file"].Value);

				DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				dt = dt.AddSeconds(level["date"].AsInt);

				// The liked, flagged and unlocked flags arrive as integers, and any nonzero value
				// counts as true.
				files.Add(new UploadData(level["id"].AsInt, level["username"].Value, level["userid"].AsInt, data, dt.ToShortDateString(), level["par"].AsInt, level["score"].AsInt, level["record"].AsInt, level["plays"].AsInt, level["likes"].AsInt, level["liked"].AsInt != 0 ? true : false, level["flagged"].AsInt != 0 ? true : false, level["unlocked"].AsInt != 0 ? true : false));
			}

			// LoadMore builds cards for every entry past totalLoaded, so with 20 files and 10
			// loaded it adds 10.
			LoadMore(files.Count - totalLoaded);
		} else {
			// An empty page ends paging and shows the tab's failure text.
			canLoad = false;

			HandleLevelsFailed("Empty");
		}
	}

	/// <summary>
	/// Handles the levels success.
	/// </summary>
	/// <param name="response">Response.</param>
	void HandleLevelsSuccess (JSONNode response) {
		isDownloading = false;
		manager.isDownloading = false;

		if (response.Count > 0) {
			foreach (JSONNode level in response.Childs) {
				// fromusername and new are optional keys and fall back to empty and false when
				// absent.
				string fromuser = level["fromusername"] != null ? level["fromusername"].Value : string.Empty;
				bool isnew = level["new"] != null ? level["new"].AsBool : false; 
				JSONNode data = JSONNode.LoadFromBase64(level["file"].Value);

				DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				dt = dt.AddSeconds(level["date"].AsInt);

				files.Add(new UploadData(level["id"].AsInt, level["username"].Value, level["userid"].AsInt, data, dt.ToShortDateString(), level["par"].AsInt, level["score"].AsInt, level["record"].AsInt, level["plays"].AsInt, level["likes"].AsInt, level["liked"].AsInt != 0 ? true : false, level["flagged"].AsInt != 0 ? true : false, level["unlocked"].AsInt != 0 ? true : false, fromuser, isnew));
			}

			LoadMore(files.Count - totalLoaded);
		} else {
			canLoad = false;

			HandleLevelsFailed("Empty");
		}
		// A failed or empty page clears this flag inside HandleLevelsFailed instead.
		manager.isDownloadingMore = false;
	}

	/// <summary>
	/// Handles the levels failed.
	/// </summary>
	/// <param name="error">Error.</param>
	void HandleLevelsFailed (string error) {
		Scroller.enabled = true;
		canLoad = false;
		isDownloading = false;
		manager.isDownloading = false;

		// When the failure comes from loading a further page, the text is still replaced but stays
		// at the alpha LoadMore faded it to, so the existing cards stay uncovered.
		if (!manager.isDownloadingMore) {
			infoTween.Kill();
			infoTween = InfoText.DOFade(1f, 0.25f).SetEase(Ease.OutCubic);
		}
		manager.isDownloadingMore = false;

		switch (type) {
			case "Featured":
				InfoText.text = CuriousLocalization.GetLocalizedString("play/featured-fail",-1);
				break;
			case "Newest":
				InfoText.text = CuriousLocalization.GetLocalizedString("play/newest-fail",-1);
				break;
			case "History":
				InfoText.text = CuriousLocalization.GetLocalizedString("play/history-fail",-1);
				break;
			case "Liked":
				InfoText.text = CuriousLocalization.GetLocalizedString("play/liked-fail",-1);
				break;
			case "Shared":
				InfoText.text = CuriousLocalization.GetLocalizedString("play/shared-fail",-1);
				break;
			case "Search":
				InfoText.text = CuriousLocalization.GetLocalizedString("play/search-fail",-1);
				break;
			default:
				InfoText.text = CuriousLocalization.GetLocalizedString("play/download-fail",-1);
				break;
		}
	}

	/// <summary>
	/// Loads more upload elements.
	/// </summary>
	/// <param name="load">Load.</param>
	void LoadMore (int load) {
		// The isLoading guard stops reentry. The loop counts the entries without cards: with 25
		// files and 20 loaded, loadCount becomes 5, totalLoaded becomes 25, and cards are built
		// for indices 20 to 24.
		if (isLoading) {
			return;
		}
		isLoading = true;

		int loadCount = 0;
		while (totalLoaded < files.Count) {
			loadCount++;
			totalLoaded++;
		}

		if (loadCount > 0) {
			infoTween.Kill();
			infoTween = InfoText.DOFade(0f, 0.25f).SetEase(Ease.OutCubic);

			for (int i = totalLoaded - loadCount; i < totalLoaded; i++) {
				GameObject card = Instantiate(LevelItemPrefab);
				card.name = "Level Item";
				card.transform.SetParent(Content);
				// For example, col 1 and row 2 give (-380 + 760, -585 - 2 * 1305) = (380, -3195).
				card.transform.localPosition = new Vector3(startX + offsetX * col, startY - offsetY * row, 0f);
				card.transform.localScale = Vector3.zero;
				// Cards grow to half size, the grid size, which ShowCard later doubles. The k-th
				// new card waits 0.25 + 0.1 * k seconds, so the batch pops in one after another.
				card.transform.DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.OutCubic).SetDelay(0.25f + 0.1f * (i - (totalLoaded - loadCount)));
				card.GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleRelease;
				// The close button sits two levels below the card root, which HandleClose reverses
				// with parent.parent.
				card.transform.Find("Card/CloseButton").GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleClose;

				LevelItem cardLevel = card.GetComponent<LevelItem>();
				cardLevel.uploadManager = this;
				cardLevel.isOnline = true;
				cardLevel.SetOnlineData(files[i]);

				if (type == "Shared") {
					GameObject share = Instantiate(SharedItemPrefab);
					share.name = "Share Item";
					share.transform.SetParent(Content);
					// The share item is placed up and to the left of its card and slightly in
					// front on z.
					share.transform.localPosition = card.transform.localPosition + new Vector3(-206f, 545f, -5f);
					share.transform.localScale = Vector3.zero;
					share.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutCubic).SetDelay(0.4f + 0.1f * (i - (totalLoaded - loadCount)));

					UpdateShareAlert(share.transform, files[i].shareNew);

					Text text = share.transform.Find("Text").GetComponent<Text>();
					text.text = files[i].shareUsername;
					cardLevel.shareItem = share.transform;
				}

				col++;
				if (col > 1) {
					col = 0;
					row++;
				}
			}

			// A half-filled row counts as a full row: 3 cards leave row 1 and col 1, so the length
			// is (1 + 1) * 1305 = 2610, raised to at least the visible length plus one.
			float newLength = row * offsetY + col * offsetY;
			if (newLength <= Scroller.VisibleAreaLength + 1f) {
				newLength = Scroller.VisibleAreaLength + 1f;
			}
			Scroller.ContentLength = newLength;
			Scroller.enabled = true;
		}
		isLoading = false;
	}

	/// <summary>
	/// New shares get an enabled tint, the alert badge and the alert icon. Seen shares get a fixed
	/// grey at 113 and the plain icon, which ShowCard applies when a card is opened.
	/// </summary>
	void UpdateShareAlert (Transform share, bool isNew) {
		tk2dSprite background = share.GetComponent<tk2dSprite>();
		tk2dSprite icon = share.Find("Icon").GetComponent<tk2dSprite>();
		tk2dSprite alert = share.Find("Icon/Alert").GetComponent<tk2dSprite>();

		if (isNew) {
			background.GetComponent<TintObject>().enabled = true;
			background.GetComponent<TintObject>().Tint();
			alert.gameObject.SetActive(true);
			icon.SetSprite("share-alert-circle");
		} else {
			background.GetComponent<TintObject>().enabled = false;
			background.color = CuriousUtilities.GetRGBColor(113f, 113f, 113f, 1f);
			alert.gameObject.SetActive(false);
			icon.SetSprite("share-old");
		}
	}

	#region Show/Hide card

	float scrollerStart;
	bool didScroll;
	bool isScrollDown;

	/// <summary>
	/// Handles the scroll.
	/// </summary>
	void HandleScroll () {
		// Records where the press started so that Update can measure the drag distance.
		scrollerStart = Input.mousePosition.y;
		didScroll = false;
		isScrollDown = true;
	}

	/// <summary>
	/// Handles the scroll release.
	/// </summary>
	void HandleScrollRelease () {
		didScroll = false;
		isScrollDown = false;
		manager.isScrolling = false;
	}

	/// <summary>
	/// Handles the release.
	/// </summary>
	/// <param name="item">Item.</param>
	void HandleRelease (tk2dUIItem item) {
		// A release opens the card only if the press did not move past the drag threshold checked
		// in Update.
		if (!didScroll) {
			ShowCard(item.transform);
		}
	}

	/// <summary>
	/// Handles the close.
	/// </summary>
	/// <param name="item">Item.</param>
	void HandleClose (tk2dUIItem item) {
		CuriousSound.instance.PlaySound("play-level-window-close");
		HideCard(item.transform.parent.parent);
	}

	/// <summary>
	/// isShowing clears as soon as a hide begins, but isZoomed stays true until the shrink tween
	/// finishes and calls ResetZoom.
	/// </summary>
	public bool isZoomed;
	bool isShowing;

	/// <summary>
	/// Gets a value indicating whether this instance is showing a card.
	/// </summary>
	/// <returns><c>true</c> if this instance is showing a card; otherwise, <c>false</c>.</returns>
	public bool GetShowingCard () {
		return isShowing;
	}

	/// <summary>
	/// Shows the card.
	/// </summary>
	/// <param name="t">T.</param>
	void ShowCard (Transform t) {
		// A card does not open while the manager is loading, while the card is not ready or in
		// error, or while another card is shown.
		LevelItem c = t.GetComponent<LevelItem>();
		if (manager.isLoading) {
			return;
		}
		if (c != null && !c.isReady) {
			return;
		}
		if (c != null && c.isError) {
			return;
		}
		if (isShowing) {
			return;
		}

		isShowing = true;
		isZoomed = true;
        CuriousSound.instance.PlaySound("play-level-window");
		Scroller.enabled = false;

		if (c != null) {
			c.UnlockTutorial();
		}

		if (c.shareItem != null) {
			UpdateShareAlert(c.shareItem, false);
		}

		// Every other child of Content, share items included, is pushed 3500 units away from the
		// chosen card along the line joining them.
		foreach (Transform other in Content) {
			if (other != t) {
				Vector3 direction = other.position - t.position;
				Debug.DrawRay(other.position, direction, Color.red, 5f);
				direction.Normalize();

				other.DOMove(direction *3500f, 0.25f).SetEase(Ease.OutSine).SetRelative(true);
			}
		}

		t.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
		// The chosen card scales to full size and moves to world (0, -225), keeping its own z.
		t.DOMove(new Vector3(0f, -225f, t.position.z), 0.25f).SetEase(Ease.OutSine);
		// The card's own items are enabled only after its inner Card has slid into place.
		t.Find("Card").DOLocalMoveY(0f, 0.25f).SetEase(Ease.OutSine).OnComplete(delegate {
			ShowClose(t);
		});
	}

	/// <summary>
	/// Shows the close.
	/// </summary>
	/// <param name="t">T.</param>
	void ShowClose (Transform t) {
		LevelItem item = t.GetComponent<LevelItem>();
		if (item != null) {
			item.EnableItems();
		}
	}

	/// <summary>
	/// Hides the card.
	/// </summary>
	/// <param name="t">T.</param>
	void HideCard (Transform t) {
		// Does nothing unless a card is shown. Every card and share item is sent home, and the
		// chosen card shrinks back to grid size while its inner Card slides down to -2144.
		LevelItem item = t.GetComponent<LevelItem>();

		if (!isShowing) {
			return;
		}
		isShowing = false;
		if (item != null) {
			item.DisableItems();
		}

		Scroller.enabled = true;

		LevelItem[] cards = transform.Find("Content").GetComponentsInChildren<LevelItem>();
		foreach (LevelItem card in cards) {
			card.ReturnHome();
		}

		ShareItem[] shares = transform.Find("Content").GetComponentsInChildren<ShareItem>();
		foreach (ShareItem share in shares) {
			share.ReturnHome();
		}

		t.DOScale(Vector3.one * 0.5f, 0.25f).SetEase(Ease.OutSine).OnComplete(ResetZoom);
		t.Find("Card").DOLocalMoveY(-2144f, 0.25f).SetEase(Ease.OutSine);
	}

	void ResetZoom () {
		isZoomed = false;
	}

	#endregion
		
	void Update () {
		if (isScrollDown) {
			// A press becomes a drag after moving more than 1% of the screen height, for example
			// 19.2 pixels on a 1920-pixel-high screen.
			if (Mathf.Abs(scrollerStart - Input.mousePosition.y) > Screen.height * 0.01f) {
				didScroll = true;
				manager.isScrolling = true;
			}
		}

		// The content offset plus 150 is passed to the manager's refresh check each frame.
		float offsetBanner = Scroller.contentContainer.transform.localPosition.y + 150f;
		manager.CheckRefresh(offsetBanner);

		if (canLoad) {
			// A Value of 1 means the scroller is at its end. Repeated calls while it stays there
			// return early in AttemptDownload until a response clears isDownloading.
			if (Scroller.Value >= 1f) {
				manager.isDownloadingMore = true;
				AttemptDownload(loadLimit);
			}
		}
	}

}
