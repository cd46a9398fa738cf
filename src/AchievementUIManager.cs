/*
 * Builds and runs an achievements screen. On Start it tints the camera with the saved theme colour
 * and makes one row per key in the "achievements" JSON resource, filling each row with localized
 * text and a progress circle from saved progress. Listed items shrink when pressed and spring back
 * on release. The back button or Android back plays a click and loads the Title scene. Handlers
 * added in OnEnable are removed in OnDisable.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AchievementUIManager : MonoBehaviour
{
	public tk2dUIItem[] items;
	public GameObject AchievementItemPrefab;
	public tk2dUIScrollableArea scrollableArea;
	
	void OnEnable()
	{
		// The unsubscribes in OnDisable must match these subscriptions, or handlers stay attached
		// to the persistent UI after this screen is gone.
		PersistantUI.instance.OnAndroidBack += HandleBack;

		foreach (tk2dUIItem item in items) {
			item.OnClickUIItem += HandleClick;
			item.OnDownUIItem += HandleDown;
			item.OnReleaseUIItem += HandleRelease;
		}
	}
	
	void OnDisable()
	{
		PersistantUI.instance.OnAndroidBack -= HandleBack;
		
		foreach (tk2dUIItem item in items) {
			item.OnClickUIItem -= HandleClick;
			item.OnDownUIItem -= HandleDown;
			item.OnReleaseUIItem -= HandleRelease;
		}
	}

	void Start ()
	{
		Camera cam = GetComponent<Camera>();
		cam.backgroundColor = SaveManager.ThemeColor;

		GenerateAchievements();
	}

	void HandleBack()
	{
		CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All, 1f, 1f);
		PersistantUI.instance.LoadScene("Title");
	}
	
	void HandleClick(tk2dUIItem item)
	{
		switch (item.name) {
		case "BackButton":
			HandleBack();
			break;
		}
	}
	
	void HandleDown(tk2dUIItem item)
	{
		// Killing any running scale tween first stops a release tween from overriding this snap to
		// 0.8.
		item.transform.DOKill(false);
		item.transform.localScale = Vector3.one * 0.8f;
	}
	
	void HandleRelease(tk2dUIItem item)
	{
		item.transform.DOKill(false);
		item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
	}

	void GenerateAchievements()
	{
		TextAsset text_asset = Resources.Load<TextAsset>("achievements");
		JSONClass achievements = JSON.Parse(text_asset.text) as JSONClass;

		// Rows go downward at init_y + height * index: row 0 at -310, row 1 at -630, row 2 at
		// -950.
		float init_y = -310f;
		float height = -320f;
		int index = 0;
		foreach (string key in achievements.GetChilds().Keys) {
			GameObject achievementItem = Instantiate(AchievementItemPrefab);
			achievementItem.name = "AchievementItem";
			achievementItem.transform.SetParent(scrollableArea.contentContainer.transform);
			achievementItem.transform.localPosition = new Vector3(0, init_y + height * index, 0);

			// Incrementing after placing the row makes index equal the number of rows once the
			// loop ends, which sets the scroll length below.
			index++;

			Text title_label = achievementItem.transform.Find("Text/Title").GetComponent<Text>();
			Text body_label = achievementItem.transform.Find("Text/Body").GetComponent<Text>();
			Text percent_label = achievementItem.transform.Find("Circle/Percent").GetComponent<Text>();
			tk2dSprite trophy = achievementItem.transform.Find("Circle/Trophy").GetComponent<tk2dSprite>();
			tk2dSprite block = achievementItem.transform.Find("Circle/Block").GetComponent<tk2dSprite>();
			tk2dClippedSprite fill = achievementItem.transform.Find("Circle/Fill").GetComponent<tk2dClippedSprite>();
			
			JSONNode item = CuriousLocalization.GetLocalizedJSONNode("achievements", achievements[key]["id"].AsInt);
			title_label.text = item["title"].Value.ToUpper();
			body_label.text = item["body"].Value;

			float percent = SaveManager.CheckAchievement(key);
			// For example, 0.456 shows "45%", and the clip rect shows 45.6% of the fill's height.
			percent_label.text = Mathf.Floor(percent * 100f).ToString() + "%";
			fill.ClipRect = new Rect(0f, 0f, 1f, percent);

			// Complete rows show the trophy, partial rows show the percentage, and rows at zero
			// show the block.
			if (percent >= 1f) {
				trophy.gameObject.SetActive(true);
				block.gameObject.SetActive(false);
				percent_label.gameObject.SetActive(false);
			} else if (percent > 0) {
				trophy.gameObject.SetActive(false);
				block.gameObject.SetActive(false);
				percent_label.gameObject.SetActive(true);
			} else {
				trophy.gameObject.SetActive(false);
				block.gameObject.SetActive(true);
				percent_label.gameObject.SetActive(false);
			}
		}

		// With three rows this is |-310 - 960| = 1270, one row step past the last row's position.
		scrollableArea.ContentLength = Mathf.Abs(init_y + height * index);
	}
}
