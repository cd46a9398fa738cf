/*
 * Shows one locally saved level as a card and loads it only while it is near the view. Each frame,
 * unless the manager is zoomed, Update loads the card when its world y is within ±4000 and unloads
 * it otherwise. Loading reads dataName.json from the logged-in user's folder into levelJSON,
 * rebuilds the level, sets the play button and mechanics, then shows the top text. The edit and
 * play buttons hand levelJSON to SaveManager before switching scene.
 */
using System.Collections;
using System.IO;
using DG.Tweening;
using SimpleJSON;
using UnityEngine;

public class MakeItem : CardBase {
	
	public string dataName;
	public MakeManager manager;

	Vector3 HomePos;

	Tween fadeTween;

	public bool isReady = true;
	/// <summary>
	/// Starts true so the Unload call in Start runs its teardown once and leaves the card unloaded
	/// until Update loads it.
	/// </summary>
	bool isLoaded = true;

	override protected void HandleClick(tk2dUIItem item) {
		switch (item.name) {
		case "EditButton":
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
			if (AnalyticsManager.instance != null) {
				AnalyticsManager.instance.TagEvent("Level Editted");
			}
			SaveManager.LoadData = levelJSON;
			PersistantUI.instance.LoadScene("Create");
			break;
		case "PlayButton":
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
			if (AnalyticsManager.instance != null) {
				AnalyticsManager.instance.TagEvent("Level Played Editor");
			}
			SaveManager.LoadData = levelJSON;
			SaveManager.TestingLevel = true;
			PersistantUI.instance.LoadScene("Game");
			break;
		}
	}

	public void DeleteLevel() {
		string userFolderPath = Application.persistentDataPath + "/localuser/" + NetworkManager.loggedInUserID;
		if (!Directory.Exists (userFolderPath)) {
			Directory.CreateDirectory (userFolderPath);
		}
		string filePath = userFolderPath + "/" + dataName + ".json";
		CuriousSound.instance.PlaySound ("delete-level", CuriousSoundSFX.All);

		// Must run before File.Delete, because it reads the block list from this file.
		RestoreBlocks (filePath);

		File.Delete (filePath);

		manager.DestroyCard(this.transform);

		SaveManager.SaveGame ();
	}

	void RestoreBlocks (string path) {
		JSONNode json = JSONNode.LoadFromFile (path);

		// Each entry of objects is read as a block ID, and IDs missing from SaveManager.Blocks are
		// skipped. Example: objects [3, 3, 7] with Blocks {3: 0} ends with Blocks {3: 2}.
		foreach(JSONNode item in json ["objects"].AsArray) {
			int blockID = item.AsInt;

			if (SaveManager.Blocks.ContainsKey (blockID)) {
				SaveManager.Blocks [blockID]++;
			}

		}
	}

	void Start() {
		DisableItems ();
		Unload ();
		HomePos = transform.localPosition;
	}

	public void SetNewHome(Vector3 pos) {
		HomePos = pos;
	}

	public void ReturnHome() {
		transform.DOLocalMove (HomePos, 0.25f).SetEase (Ease.OutSine);
	}

	protected override void Update() {
		bool isZoomed = false;
		if (manager != null) {
			isZoomed = manager.isZoomed;
		}
		// While zoomed, the card keeps whatever load state it already has.
		if (!isZoomed) {
			float LOAD_Y = 4000;
			// Bounds are strict: y = 3999 loads, y = 4000 unloads.
			if (transform.position.y < LOAD_Y && transform.position.y > -LOAD_Y) {
				Load ();
			} else {
				Unload ();
			}
		}
		base.Update ();
	}

	void Load() {
		if (isLoaded) {
			return;
		}

		isLoaded = true;

		LoadStart ();

		DeactivateCardTop ();

		// Keeps a single DownloadData coroutine running for this card.
		StopAllCoroutines ();
		StartCoroutine (DownloadData ());
	}

	IEnumerator DownloadData() {
		string userFolderPath = Application.persistentDataPath + "/localuser/" + NetworkManager.loggedInUserID;
		if (!Directory.Exists (userFolderPath)) {
			Directory.CreateDirectory (userFolderPath);
		}
		string filePath = userFolderPath + "/" + dataName + ".json";

		levelJSON = JSONNode.LoadFromFile (filePath);

		// Waits for the level to be rebuilt before the play button and mechanics are set.
		yield return StartCoroutine (ReconstructLevel ());

		SetPlayButton ();

		SetMechanics ();

		DoneLoading ();

		yield return null;
	}

	void DoneLoading() {
		// Only Unload resets isReady, so this runs once per load.
		if (isReady) {
			return;
		}

		isReady = true;

		LoadStop ();

		ActivateCardTop ();
	}

	void Unload() {
		if (!isLoaded) {
			return;
		}

		isLoaded = false;
		isReady = false;

		// Stops a pending DownloadData so it cannot finish and show the card after unloading.
		StopAllCoroutines ();

		levelJSON = null;

		DestroyLevel ();

		LoadStart ();

		LoaderDisabled ();

		DeactivateCardTop ();
	}

	void ActivateCardTop() {
		transform.Find ("Card/Top/Text").gameObject.SetActive (true);
	}

	void DeactivateCardTop() {
		transform.Find ("Card/Top/Text").gameObject.SetActive (false);
	}

	void SetPlayButton () {
		Collider2D buttonCollider = transform.Find ("Card/PlayButton").GetComponent<Collider2D> ();
		tk2dSlicedSprite playButton = transform.Find ("Card/PlayButton").GetComponent<tk2dSlicedSprite> ();
		tk2dSprite playIcon = transform.Find ("Card/PlayButton/Icon").GetComponent<tk2dSprite> ();

		// Without canTest the collider is destroyed, so the button takes no clicks, and both
		// sprites are drawn grey (113, 113, 113).
		if (canTest) {
			playButton.GetComponent<TintObject>().enabled = true;
			playButton.GetComponent<TintObject>().Tint();

			playIcon.GetComponent<TintObject>().enabled = true;
			playIcon.GetComponent<TintObject>().Tint();
		} else {
			Destroy (buttonCollider);

			playButton.GetComponent<TintObject>().enabled = false;
			playButton.color = CuriousUtilities.GetRGBColor(113f, 113f, 113f, 1f);

			playIcon.GetComponent<TintObject>().enabled = false;
			playIcon.color = CuriousUtilities.GetRGBColor(113f, 113f, 113f, 1f);
		}

	}

}
