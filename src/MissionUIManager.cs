/*
 * Builds and maintains a scrollable list of missions from the server, split into a completed
 * section where a tap claims the reward and an incomplete section where a rightward swipe deletes.
 * Start requests the list. The success handler stores the JSON and runs the LoadMissions
 * coroutine, which creates new rows and headers or slides existing ones to new positions, tracked
 * in missionObjects. Reward and delete responses remove the entry from the stored JSON, animate
 * its row out and rerun LoadMissions over what remains. Each frame, Update first decides whether a
 * drag on the background is a scroll, and only if it isn't lets the pressed row's mask follow the
 * finger's horizontal travel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using SimpleJSON;

public class MissionUIManager : MonoBehaviour {

	public GameObject MissionItemPrefab;
	public GameObject MissionHeaderPrefab;
	public tk2dUIScrollableArea scrollArea;
	public Text InfoText;
	[HideInInspector]
	public TabManager manager;

	/// <summary>
	/// Last list from the server; UpdateMissions removes claimed or deleted entries from it in
	/// place before the next layout.
	/// </summary>
	private JSONNode missionJSON;

	private bool isDownloading = false;

	/// <summary>
	/// Rows on screen keyed by "MissionItem" plus server id, and headers keyed by their names.
	/// LoadMissions reuses an existing entry instead of creating a new one, and RemoveObject drops
	/// the entry before its exit tween finishes.
	/// </summary>
	private Dictionary<string, GameObject> missionObjects = new Dictionary<string, GameObject>();

	/// <summary>
	/// Tween handles are kept so that a new fade or length tween can kill the old one before
	/// starting.
	/// </summary>
	private Tween infoTween;

	private Tween contentTween;

	/// <summary>
	/// Scroll gesture state: pointer y at press on the background, whether the drag has passed the
	/// scroll threshold, and whether the background is held.
	/// </summary>
	private float scrollerStart = 0f;
	private bool didScroll = false;
	private bool isScrollDown = false;

	/// <summary>
	/// Swipe state: isDeleting is set once a swipe passes 1%, startPos is the world point at press,
	/// and movePercent is the swipe fraction from 0 to 1.
	/// </summary>
	private bool isDeleting = false;
	private Vector2 startPos;
	private bool isDown = false;
	private tk2dUIItem downItem;
	private float movePercent = 0f;

	// Use this for initialization
	void Start () {

		// Text starts fully transparent so NoMissionsText can fade it in and a successful download
		// can fade it out.
		InfoText.color = new Color(InfoText.color.r, InfoText.color.g, InfoText.color.b, 0f);

		// Scrolling stays off until the first layout's length tween completes or the download
		// fails; this length floor is the same one LoadMissions applies.
		scrollArea.enabled = false;
		scrollArea.ContentLength = scrollArea.VisibleAreaLength + 1f;

		AttemptDownload();

	}

	void OnEnable () {

		scrollArea.backgroundUIItem.OnDown += HandleScrollDown;
		scrollArea.backgroundUIItem.OnRelease += HandleScrollRelease;

	}

	void OnDisable () {

		scrollArea.backgroundUIItem.OnDown -= HandleScrollDown;
		scrollArea.backgroundUIItem.OnRelease -= HandleScrollRelease;

	}

	void HandleScrollDown () {

		scrollerStart = Input.mousePosition.y;
		didScroll = false;
		isScrollDown = true;

	}

	void HandleScrollRelease () {

		didScroll = false;
		isScrollDown = false;

		manager.isScrolling = false;

	}

	void AttemptDownload () {

		// Repeat calls while a request is pending return early.
		if (isDownloading) {
			return;
		}

		isDownloading = true;
		manager.isDownloading = true;

		NetworkManager.instance.OnMissionsSuccess += HandleMissionsSuccess;
		NetworkManager.instance.OnMissionsFailed += HandleMissionsFailed;
		// The request runs as a coroutine on NetworkManager, so the StopAllCoroutines calls in
		// this component don't stop it.
		NetworkManager.instance.StartCoroutine(NetworkManager.instance.Missions());

	}

	void HandleMissionsSuccess (JSONNode response) {

		isDownloading = false;
		manager.isDownloading = false;

		// Kills the previous fade so two tweens don't drive the alpha at once.
		infoTween.Kill();
		infoTween = DOTween.ToAlpha(()=> InfoText.color, x=> InfoText.color = x, 0f, 0.25f).SetEase(Ease.OutCubic);

		missionJSON = response;

		// Stops a layout pass still in progress so only one pass positions rows.
		StopAllCoroutines();
		StartCoroutine(LoadMissions(missionJSON));

	}

	void HandleMissionsFailed (string error) {

		// No layout pass runs on failure, so StartScroll will not be called and scrolling is
		// enabled here.
		scrollArea.enabled = true;

		isDownloading = false;
		manager.isDownloading = false;

		NoMissionsText(0f);

	}

	void NoMissionsText (float animTime) {

		InfoText.text = CuriousLocalization.GetLocalizedString("missions/come-back");

		infoTween.Kill();
		infoTween = DOTween.ToAlpha(()=> InfoText.color, x=> InfoText.color = x, 1f, animTime).SetEase(Ease.OutCubic);

	}

	/// <summary>
	/// Lays the list out top to bottom in three passes over the same JSON: counting, completed
	/// rows, then incomplete rows. It yields a frame after each header or row so they appear in
	/// sequence. A row is complete when current / required is at least 1; for example, current 3
	/// and required 5 gives 0.6, which goes in the incomplete section.
	/// </summary>
	IEnumerator LoadMissions (JSONNode json) {

		int incompleteMissions = 0;
		int completeMissions = 0;

		foreach (JSONNode node in json.Childs) {

			float percent = (float)node["current"].AsInt / node["required"].AsInt;

			if (percent >= 1f) {
				completeMissions += 1;
			} else {
				incompleteMissions += 1;
			}

		}

		// An empty list fades in the come-back message, and layout still runs so stale headers are
		// removed.
		if (completeMissions <= 0 && incompleteMissions <= 0) {
			NoMissionsText(0.5f);
		}

		float scaleAnimTime = 0.25f;

		float moveAnimTime = 0.25f;

		// Y positions descend from -230: 237 below a header, 330 between rows, and 318 before the
		// incomplete header. With two complete rows and one incomplete row: header at -230, rows
		// at -467 and -797, second header at -1115, and its row at -1352.
		float yStart = -230f;
		float yOffset = yStart;

		float missionOffset = -330f;
		float beforeHeaderOffset = -318f;
		float afterHeaderoffset = -237f;

		int i = 0;
		// i restarts per section and names rows, so the first incomplete row is "MissionItem0"
		// (completed rows are "CompleteMissionItem" plus i); count runs across both sections to
		// stagger the "new" animations.
		int count = 0;

		if (completeMissions > 0) {
			if (!missionObjects.ContainsKey("CompleteMissionHeader")) {
				GameObject obj = Instantiate(MissionHeaderPrefab);
				obj.name = "CompleteMissionHeader";
				obj.transform.SetParent(scrollArea.contentContainer.transform);
				obj.transform.localPosition = new Vector3(-700f, yOffset, 0f);
				obj.transform.localScale = Vector3.zero;

				obj.transform.DOScale(Vector3.one, scaleAnimTime).SetEase(Ease.OutCubic);

				obj.GetComponent<Text>().text = CuriousLocalization.GetLocalizedString("missions/header-complete");

				missionObjects.Add("CompleteMissionHeader", obj);
			} else {
				// An existing header slides to its new y instead of being recreated.
				missionObjects["CompleteMissionHeader"].transform.DOLocalMoveY(yOffset, moveAnimTime).SetEase(Ease.OutCubic);
				missionObjects["CompleteMissionHeader"].transform.localScale = Vector3.one;
			}
			yOffset += afterHeaderoffset;
			yield return null;
		} else {
			// The header is removed when its section is empty, for example after the last reward
			// is claimed.
			RemoveObject("CompleteMissionHeader");
		}

		foreach (JSONNode node in json.Childs) {

			float percent = (float)node["current"].AsInt / node["required"].AsInt;

			if (percent < 1f) {
				continue;
			}

			// The first row of a section sits right under the header; each later row adds another
			// 330.
			if (i != 0) {
				yOffset += missionOffset;
			}

			// The key uses the server id, so a reload finds the same row even when its position
			// changes.
			if (!missionObjects.ContainsKey("MissionItem" + node["id"].AsInt)) {
				GameObject obj = Instantiate(MissionItemPrefab);
				obj.name = "CompleteMissionItem" + i;
				obj.transform.SetParent(scrollArea.contentContainer.transform);
				obj.transform.localPosition = new Vector3(0f, yOffset, 0f);
				obj.transform.localScale = Vector3.zero;

				obj.transform.DOScale(Vector3.one, scaleAnimTime).SetEase(Ease.OutCubic);

				missionObjects.Add("MissionItem" + node["id"].AsInt, obj);

				Sequence sequence = DOTween.Sequence().SetId(obj.GetInstanceID());
				// Completed rows shake forever to invite a tap; RemoveObject kills the shake by the
				// row's instance id.
				sequence.SetLoops(-1, LoopType.Restart);

				sequence.AppendInterval(0.5f);
				sequence.AppendCallback(ShakeSFX);
				sequence.Append(obj.transform.DOLocalRotate(new Vector3(0f, 0f, 2f), 0.2f));
				sequence.Append(obj.transform.DOLocalRotate(new Vector3(0f, 0f, -2f), 0.2f));
				sequence.Append(obj.transform.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.2f));

				sequence.Play();

				MissionItem item = obj.AddComponent<MissionItem>();
				item.uniqueID = node["id"].AsInt;

				SetInfo(obj.transform, node["missionid"].AsInt, node["type"].Value, node["reward"].AsInt);
				SetPercent(obj.transform, percent);

				// Completed rows respond to a click that claims the reward; incomplete rows
				// instead get down and release handlers for the swipe.
				obj.GetComponent<tk2dUIItem>().OnClickUIItem += HandleMissionClick;

				// Masks are set to AnimateNew's starting scales whether or not the row is new.
				HideNew(obj.transform);

				// count runs across both sections, so reveals stagger by 0.25 s per row.
				if (node["new"].AsInt != 0) {
					AnimateNew(obj.transform, count);
				}
			} else {
				// An existing row moves to its new y and is not rebuilt.
				missionObjects["MissionItem" + node["id"].AsInt].transform.DOLocalMoveY(yOffset, moveAnimTime).SetEase(Ease.OutCubic);
				missionObjects["MissionItem" + node["id"].AsInt].transform.localScale = Vector3.one;
			}

			i += 1;
			count += 1;
			yield return null;

		}

		if (incompleteMissions > 0) {
			// The 318 gap is added only when a completed section sits above.
			if (completeMissions > 0) {
				yOffset += beforeHeaderOffset;
			}
			if (!missionObjects.ContainsKey("IncompleteMissionHeader")) {
				GameObject obj = Instantiate(MissionHeaderPrefab);
				obj.name = "IncompleteMissionHeader";
				obj.transform.SetParent(scrollArea.contentContainer.transform);
				obj.transform.localPosition = new Vector3(-700f, yOffset, 0f);
				obj.transform.localScale = Vector3.zero;

				obj.transform.DOScale(Vector3.one, scaleAnimTime).SetEase(Ease.OutCubic);

				obj.GetComponent<Text>().text = CuriousLocalization.GetLocalizedString("missions/header-incomplete");

				missionObjects.Add("IncompleteMissionHeader", obj);
			} else {
				missionObjects["IncompleteMissionHeader"].transform.DOLocalMoveY(yOffset, moveAnimTime).SetEase(Ease.OutCubic);
				missionObjects["IncompleteMissionHeader"].transform.localScale = Vector3.one;
			}
			yOffset += afterHeaderoffset;
			yield return null;
		} else {
			RemoveObject("IncompleteMissionHeader");
		}

		i = 0;

		foreach (JSONNode node in json.Childs) {

			float percent = (float)node["current"].AsInt / node["required"].AsInt;

			if (percent >= 1f) {
				continue;
			}

			if (i != 0) {
				yOffset += missionOffset;
			}

			if (!missionObjects.ContainsKey("MissionItem" + node["id"].AsInt)) {
				GameObject obj = Instantiate(MissionItemPrefab);
				obj.name = "MissionItem" + i;
				obj.transform.SetParent(scrollArea.contentContainer.transform);
				obj.transform.localPosition = new Vector3(0f, yOffset, 0f);
				obj.transform.localScale = Vector3.zero;

				obj.transform.DOScale(Vector3.one, scaleAnimTime).SetEase(Ease.OutCubic);

				missionObjects.Add("MissionItem" + node["id"].AsInt, obj);

				MissionItem item = obj.AddComponent<MissionItem>();
				item.uniqueID = node["id"].AsInt;

				SetInfo(obj.transform, node["missionid"].AsInt, node["type"].Value, node["reward"].AsInt);
				SetPercent(obj.transform, percent);

				obj.GetComponent<tk2dUIItem>().OnDownUIItem += HandleMissionDown;
				obj.GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleMissionRelease;

				HideNew(obj.transform);

				if (node["new"].AsInt != 0) {
					AnimateNew(obj.transform, count);
				}
			} else {
				missionObjects["MissionItem" + node["id"].AsInt].transform.DOLocalMoveY(yOffset, moveAnimTime).SetEase(Ease.OutCubic);
				missionObjects["MissionItem" + node["id"].AsInt].transform.localScale = Vector3.one;
			}

			i += 1;
			count += 1;
			yield return null;

		}

		// Content length runs from 140 above the origin down to the last y, with a floor just over
		// the visible area; in the example above, |-1352 - 140| = 1492.
		float contentLength = Mathf.Abs(yOffset - 140f);

		if (contentLength <= scrollArea.VisibleAreaLength + 1f) {
			contentLength = scrollArea.VisibleAreaLength + 1f;
		}

		contentTween.Kill();
		// Length tweens from its current value, and scrolling resumes only on completion.
		contentTween = DOVirtual.Float(scrollArea.ContentLength, contentLength, moveAnimTime, UpdateContentLength).SetEase(Ease.OutCubic).OnComplete(StartScroll);

		// Shown once: the saved flag is set before the queue plays, and only when incomplete rows
		// exist.
		if (incompleteMissions > 0 && !SaveManager.CheckTutorialSeen("mission-intro")) {

			SaveManager.AddTutorialSeen("mission-intro");

			// Waits for a view with the incomplete header and an incomplete row named
			// "MissionItem0".
			List<AnimationQueue> queue = new List<AnimationQueue>() {
				new HandAnimationQueue("mission-1", GameObject.Find("IncompleteMissionHeader").transform, (Vector3.right * 800f) + (Vector3.up * 150f), Vector3.zero, 0f, 0f, -15f, true, false),
				new HandAnimationQueue("mission-2", GameObject.Find("MissionItem0").transform, (Vector3.left * 500f) + (Vector3.up * 50f), Vector3.right * 900f, 0.5f, 0.5f, -15f, true, false),
				new HandAnimationQueue("play-1", GameObject.Find("Missions").transform, (Vector3.right * 250f), Vector3.right * 500f, 1f, 1f, -25f, false, false),
			};

			LazloController.instance.PlayAnimationQueue(queue);

		}

	}

	/// <summary>
	/// Runs once per loop of each completed row's shake sequence.
	/// </summary>
	void ShakeSFX () {

		CuriousSound.instance.PlaySoundOverride("mission-shake", CuriousSoundSFX.All);

	}

	void StartScroll () {

		scrollArea.enabled = true;

	}

	void UpdateContentLength (float value) {

		scrollArea.ContentLength = value;

	}

	/// <summary>
	/// Sets the scales AnimateNew animates from: the left mask at 0 and the right mask at 1.
	/// </summary>
	void HideNew (Transform item) {

		CuriousUtilities.SetScaleX(item.Find("NewMaskLeft"), 0f);
		CuriousUtilities.SetScaleX(item.Find("NewMaskRight"), 1f);

	}

	/// <summary>
	/// Marks the row busy so UpdateMissionDelete ignores it, then waits 0.25 s plus 0.25 s per
	/// earlier row (count 2 waits 0.75 s). It then plays the sound, shrinks the right mask over 0.5
	/// s, holds for 1 s and grows the left mask over 0.5 s, clearing the flag on completion.
	/// </summary>
	void AnimateNew (Transform item, int count) {

		item.GetComponent<MissionItem>().isAnimating = true;

		float delay = 0.25f + (count * 0.25f);

		Sequence sequence = DOTween.Sequence();
		sequence.AppendInterval(delay);
		sequence.AppendCallback(PlayNewMissionSFX);

		sequence.Append(item.Find("NewMaskRight").DOScaleX(0f, 0.5f).SetEase(Ease.OutCubic));
		sequence.AppendInterval(1f);
		sequence.Append(item.Find("NewMaskLeft").DOScaleX(1f, 0.5f).SetEase(Ease.InCubic));

		sequence.OnComplete(()=> { AnimateNewComplete(item); });

		sequence.Play();

	}

	void PlayNewMissionSFX () {

		CuriousSound.instance.PlaySound("new-mission");

	}

	void AnimateNewComplete (Transform item) {

		item.GetComponent<MissionItem>().isAnimating = false;

	}

	void SetInfo (Transform item, int missionid, string type, int reward) {

		Text title = item.Find("Mission/Reveal/Title").GetComponent<Text>();
		Text body = item.Find("Mission/Reveal/Body").GetComponent<Text>();
		Text reward_text = item.Find("Mission/Reveal/PaintStripe/Text").GetComponent<Text>();

		// The title key uses the lower-cased type and is displayed upper-case; the body is looked
		// up by type + "-missions" with missionid as the second argument.
		title.text = CuriousLocalization.GetLocalizedString("missions/" + type.ToLower()).ToUpper();
		body.text = CuriousLocalization.GetLocalizedString(type + "-missions", missionid);
		reward_text.text = reward.ToString();

	}

	/// <summary>
	/// Floors the fraction to a whole percent. At 100 or more it shows the check icon with full
	/// fill, and at 0 or less the off icon with empty fill. Otherwise it shows the text with fill
	/// scaled to the raw fraction: 0.456 shows "45%" with fill 0.456, while 0.004 floors to 0 and
	/// shows the off icon.
	/// </summary>
	void SetPercent (Transform item, float percent) {

		Text text = item.Find("Mission/Reveal/Box/Percent").GetComponent<Text>();
		Transform fill = item.Find("Mission/Reveal/Box/Fill");
		GameObject checkIcon = item.Find("Mission/Reveal/Box/CheckIcon").gameObject;
		GameObject offIcon = item.Find("Mission/Reveal/Box/OffIcon").gameObject;

		int computePercent = Mathf.FloorToInt(percent * 100f);

		if (computePercent >= 100) {
			text.gameObject.SetActive(false);
			CuriousUtilities.SetScaleY(fill, 1f);
			checkIcon.SetActive(true);
			offIcon.SetActive(false);
		} else if (computePercent <= 0) {
			text.gameObject.SetActive(false);
			CuriousUtilities.SetScaleY(fill, 0f);
			checkIcon.SetActive(false);
			offIcon.SetActive(true);
		} else {
			text.gameObject.SetActive(true);
			text.text = computePercent.ToString() + "%";
			CuriousUtilities.SetScaleY(fill, percent);
			checkIcon.SetActive(false);
			offIcon.SetActive(false);
		}

	}

	/// <summary>
	/// Starts a swipe on an incomplete row and cancels mask and icon tweens from an earlier release
	/// so UpdateMissionDelete can set them directly.
	/// </summary>
	void HandleMissionDown (tk2dUIItem item) {

		startPos = Camera.main.ScreenToWorldPoint(item.Touch.position);
		isDown = true;
		downItem = item;
		isDeleting = false;

		tk2dUIMask mask = downItem.transform.Find("Mask").GetComponent<tk2dUIMask>();
		Transform delete = downItem.transform.Find("Delete/Icon/Top");

		DOTween.Kill(mask.GetInstanceID(), false);
		DOTween.Kill(delete, false);

		// Resets the icon top so a new press starts from the lowered position.
		CuriousUtilities.SetLocalPosY(delete, 0f);

	}

	/// <summary>
	/// Order matters: UpdateScroll runs first, so a drag that crosses the threshold this frame sets
	/// didScroll before UpdateMissionDelete checks it.
	/// </summary>
	void Update () {

		UpdateScroll();

		float relativePos = scrollArea.contentContainer.transform.localPosition.y + 150f;

		manager.CheckRefresh(relativePos);

		UpdateMissionDelete();

	}

	void UpdateScroll () {

		// Once a row swipe has taken over, vertical movement no longer counts as scrolling.
		if (isDeleting || !isScrollDown) {
			return;
		}

		// The threshold is 1% of screen height, for example 19.2 pixels on a 1920-pixel screen.
		if (Mathf.Abs(scrollerStart - Input.mousePosition.y) > Screen.height * 0.01f) {
			didScroll = true;
			manager.isScrolling = true;
		}

	}

	void UpdateMissionDelete () {

		// Skipped when no row is held or the press became a scroll, and ignored while the row's
		// reveal animation is playing.
		if (!isDown || didScroll) {
			return;
		}

		if (downItem.GetComponent<MissionItem>().isAnimating) {
			return;
		}

		Vector2 pos = Camera.main.ScreenToWorldPoint(downItem.Touch.position);

		tk2dUIMask mask = downItem.transform.Find("Mask").GetComponent<tk2dUIMask>();
		Transform delete = downItem.transform.Find("Delete/Icon/Top");

		// Rightward travel over 1450 world units, clamped to 0..1, so leftward travel gives 0; for
		// example, 725 units right gives 0.5.
		movePercent = (pos.x - startPos.x) / 1450f;
		if (movePercent < 0f) {
			movePercent = 0f;
		}
		if (movePercent > 1f) {
			movePercent = 1f;
		}

		// Past 1% the swipe owns the gesture, so scrolling is disabled until release.
		if (movePercent >= 0.01f) {
			manager.isInteracting = true;
			isDeleting = true;
			scrollArea.enabled = false;
		}

		// At 70% the icon top lifts by 20, matching the release threshold for deletion; below 70%
		// it returns to 0.
		if (movePercent >= 0.7f) {
			DOTween.Kill(delete, false);
			delete.DOLocalMoveY(20f, 0.25f).SetEase(Ease.OutCubic);
		} else {
			DOTween.Kill(delete, false);
			delete.DOLocalMoveY(0f, 0.25f).SetEase(Ease.OutCubic);
		}

		mask.size = new Vector2(movePercent * 1450f, mask.size.y);
		mask.Build();

	}

	void UpdateMask (tk2dUIMask mask) {

		mask.Build();

	}

	/// <summary>
	/// Tweens the pressed row's mask to value × 1450 wide and the icon top to value × 20 over 0.25
	/// s. When the mask tween finishes, MissionDelete runs with the same value, so 0 only snaps
	/// back and 1 sends the delete. The tween is tagged with the mask's instance id so a later
	/// press or call can kill it.
	/// </summary>
	void MoveMissionElements (tk2dUIItem item, float value) {

		tk2dUIMask mask = downItem.transform.Find("Mask").GetComponent<tk2dUIMask>();
		Transform delete = downItem.transform.Find("Delete/Icon/Top");

		DOTween.Kill(delete, false);
		delete.DOLocalMoveY(value * 20f, 0.25f).SetEase(Ease.OutCubic);

		DOTween.Kill(mask.GetInstanceID(), false);
		DOTween.To(()=> mask.size, x=> mask.size = x, new Vector2(value * 1450f, mask.size.y), 0.25f).SetEase(Ease.OutCubic).SetId(mask.GetInstanceID()).OnUpdate(()=> { UpdateMask(mask); }).OnComplete(()=> { MissionDelete(item, value); });

	}

	void MissionDelete (tk2dUIItem item, float value) {

		// Only a full-width finish sends the delete request.
		if (value >= 1f) {

			int id = item.GetComponent<MissionItem>().uniqueID;

			NetworkManager.instance.OnMissionDeleteSuccess += HandleMissionDeleteSuccess;
			NetworkManager.instance.OnMissionDeleteFailed += HandleMissionDeleteFailed;
			NetworkManager.instance.StartCoroutine(NetworkManager.instance.MissionDelete(id));

		}

	}

	void HandleMissionRelease (tk2dUIItem item) {

		// The snap-back starts first. If the swipe reached 70%, the second call kills it by id and
		// animates to full width, and input stays off until the delete response arrives.
		MoveMissionElements(downItem, 0f);

		if (movePercent >= 0.7f) {
			tk2dUIManager.Instance.InputEnabled = false;
			MoveMissionElements(downItem, 1f);
		}

		movePercent = 0f;
		manager.isInteracting = false;
		isDeleting = false;

		isDown = false;
		// The tween callbacks have already captured the row, so clearing downItem here doesn't
		// affect them.
		downItem = null;

		scrollArea.enabled = true;

	}

	void HandleMissionDeleteSuccess (JSONNode response) {

		tk2dUIManager.Instance.InputEnabled = true;
		CuriousSound.instance.PlaySound("delete-level");
		// The response carries the deleted id, which is removed from the JSON and the layout.
		UpdateMissions(response["id"].AsInt);

	}

	void HandleMissionDeleteFailed (string error) {

		tk2dUIManager.Instance.InputEnabled = true;
		// Runs the layout again with no removal.
		UpdateMissions();

	}

	void HandleMissionClick (tk2dUIItem item) {

		CuriousSound.instance.PlaySound("click-1");

		// Input stays disabled until the reward request succeeds or fails.
		tk2dUIManager.Instance.InputEnabled = false;

		int id = item.GetComponent<MissionItem>().uniqueID;

		NetworkManager.instance.OnMissionRewardSuccess += HandleMissionRewardSuccess;
		NetworkManager.instance.OnMissionRewardFailed += HandleMissionRewardFailed;
		NetworkManager.instance.StartCoroutine(NetworkManager.instance.MissionReward(id));

	}

	/// <summary>
	/// -1 means no removal. Otherwise the first node with that id is removed from the stored JSON
	/// and its row animated out before the layout reruns.
	/// </summary>
	void UpdateMissions (int removalID = -1) {

		if (removalID != -1) {
			foreach (JSONNode node in missionJSON.Childs) {
				if (node["id"].AsInt == removalID) {
					missionJSON.Remove(node);
					break;
				}
			}

			RemoveObject("MissionItem" + removalID);
		}

		StopAllCoroutines();
		StartCoroutine(LoadMissions(missionJSON));

	}

	/// <summary>
	/// Unknown names return quietly. It kills tweens tagged with the object's instance id, such as
	/// a completed row's shake, then shrinks the object and slides it to x 2048 over 0.25 s,
	/// destroying it when the shrink completes.
	/// </summary>
	void RemoveObject (string name) {

		if (!missionObjects.ContainsKey(name)) {
			return;
		}

		GameObject obj = missionObjects[name];
		missionObjects.Remove(name);
		DOTween.Kill(obj.GetInstanceID());

		obj.transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.OutCubic).OnComplete(()=> { DestroyObject(obj); });
		obj.transform.DOLocalMoveX(2048f, 0.25f).SetEase(Ease.OutCubic);

	}

	void DestroyObject (GameObject obj) {

		Destroy(obj);

	}

	void HandleMissionRewardSuccess (JSONNode response) {

		CuriousSound.instance.PlaySound("mission-completed");

		tk2dUIManager.Instance.InputEnabled = true;

		UpdateMissions(response["id"].AsInt);

		// Level and XP are read before they are overwritten from the response, and are passed with
		// the drop reward.
		int oldLevel = SaveManager.Level;
		int oldXP = SaveManager.XP;

		SaveManager.Level = response["userdata"]["level"].AsInt;
		SaveManager.XP = response["userdata"]["xp"].AsInt;

		SaveManager.Drops = response["userdata"]["currency_drops"].AsInt;
		SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;

		SaveManager.UpdateProfileAchievements();

		int dropreward = response["dropreward"].AsInt;
		int keyreward = response["keyreward"].AsInt;

		if (dropreward > 0) {
			PersistantUI.instance.AddEarnDropQueue(dropreward, oldLevel, oldXP);
		}

		if (keyreward > 0) {
			PersistantUI.instance.AddEarnKeyQueue(keyreward);
		}

	}

	void HandleMissionRewardFailed (string error) {

		tk2dUIManager.Instance.InputEnabled = true;

	}

}
