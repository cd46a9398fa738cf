// The Play scene's content, as the engine would load it.
using UnityEngine;

/// <summary>
/// Builds the Play screen. Its TabManager sits on the camera and holds its tabs as prefabs:
/// missions, uploads and search. One level card and one share item are made up front and shared by
/// the upload and search managers. Each tab manager is filled and then registered with
/// Inspector.Asset, and TabManager itself is filled only after all three prefab fields are set.
/// </summary>
public static class PlayScene
{
	public static void Build()
	{
		// The key must be set before TabManager is filled, so that Inspector.Prefab adds a
		// MissionUIBG to the prefab it makes for that field.
		Inspector.Prefabs["TabManager.MissionBGPrefab"] = new[] { typeof(MissionUIBG) };

		// The tab manager sits on the scene's camera, which it tints per tab.
		TabManager tabs = new GameObject("TabManager").AddComponent<TabManager>();
		Camera cam = tabs.gameObject.AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographic = true;
		cam.orthographicSize = 1024f;
		GameObject card = Card();
		ShareItem share = new GameObject("ShareItem").AddComponent<ShareItem>();
		share.gameObject.AddComponent<TintObject>();
		GameObject shareItem = Inspector.Asset(share);
		tabs.MissionManagerPrefab = Missions();
		tabs.UploadManagerPrefab = Uploads(new GameObject("UploadManager").AddComponent<UploadManager>(), card, shareItem);
		SearchManager search = new GameObject("SearchManager").AddComponent<SearchManager>();
		search.SearchWindowPrefab = Window();
		// Uploads takes an UploadManager, so the search manager goes through the same setup once
		// its window prefab is set.
		tabs.SearchManagerPrefab = Uploads(search, card, shareItem);
		Inspector.Fill(tabs);
		// TabScroller only exists after Fill; the tabs then scroll horizontally.
		tabs.TabScroller.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;

		PlayUIManager play = new GameObject("PlayUIManager").AddComponent<PlayUIManager>();
		play.items = Scenes.Buttons(play.transform, "BackButton", "SearchButton");
		Inspector.Fill(play);

		Scenes.Lazlo("tutorial-idle", "tutorial-fly-in", "tutorial-fly-off");
	}

	// The level card, as the Make screen's; the heart under a closed card likes it.
	static GameObject Card()
	{
		LevelItem item = MakeScene.Card<LevelItem>("LevelItem", "PlayButton", "UnlockButton", "LikeButton", "ShareButton", "FlagButton");
		// Replaces the card's likeButton with a Like item on the card's root.
		item.likeButton = Inspector.Make<tk2dUIItem>("Like", item.transform);
		Engine.RegisterResource("Prefabs/LevelItem", item.gameObject);
		return item.gameObject;
	}

	static GameObject Uploads(UploadManager manager, GameObject card, GameObject share)
	{
		manager.LevelItemPrefab = card;
		manager.SharedItemPrefab = share;
		// Fill must come first so Scroller and Content exist. The scroll area's content then
		// becomes the manager's Content object.
		Inspector.Fill(manager);
		manager.Scroller.contentContainer = manager.Content.gameObject;
		return Inspector.Asset(manager);
	}

	static GameObject Missions()
	{
		MissionUIManager missions = new GameObject("MissionManager").AddComponent<MissionUIManager>();
		// The mission item prefab is registered as "Prefabs/MissionItem".
		missions.MissionItemPrefab = Inspector.Asset(new GameObject("MissionItem").AddComponent<tk2dUIItem>());
		Inspector.Fill(missions);
		return Inspector.Asset(missions);
	}

	// The search window: keyword, order toggles, par slider between its bars, mechanic filters.
	static GameObject Window()
	{
		SearchWindow window = new GameObject("SearchWindow").AddComponent<SearchWindow>();
		Transform content = window.transform.Find("Content");
		window.items = Scenes.Buttons(content, "SearchButton");
		window.toggles = Scenes.Buttons(content, "NewToggle", "PopularToggle");
		// One filter button per mechanic, e.g. "Mechanic-down".
		window.mechanics = Scenes.Buttons(content, System.Array.ConvertAll(MakeScene.Mechanics, m => "Mechanic-" + m));
		Inspector.Place(window, content, "KeywordField", "keywordErase", "slider", "leftBar", "rightBar");
		Inspector.Fill(window);
		// Place creates the bars at the origin. Moving them to x = -500 and 500 leaves 1000 units
		// between them.
		window.leftBar.localPosition = new Vector3(-500f, 0f, 0f);
		window.rightBar.localPosition = new Vector3(500f, 0f, 0f);
		return Inspector.Asset(window);
	}
}
