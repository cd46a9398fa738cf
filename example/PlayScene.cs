// The Play scene's content, as the engine would load it.
using UnityEngine;

public static class PlayScene
{
	// The mechanic icons of a card's preview and the search window's filters, named as the code matches them.
	static readonly string[] Mechanics = { "Mechanic-down", "Mechanic-up", "Mechanic-updown", "Mechanic-seesaw", "Mechanic-tarpit", "Mechanic-teleporter", "Mechanic-rebound", "Mechanic-boost", "Mechanic-paintgrate", "Mechanic-flipflop", "Mechanic-pusher", "Mechanic-pather", "Mechanic-patrol", "Mechanic-breakaway", "Mechanic-laser" };

	public static void Build()
	{
		Inspector.Prefabs["TabManager.MissionBGPrefab"] = new[] { typeof(MissionUIBG) };

		// The tab manager sits on the scene's camera, which it tints per tab.
		TabManager tabs = new GameObject("TabManager").AddComponent<TabManager>();
		Camera cam = tabs.gameObject.AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographic = true;
		cam.orthographicSize = 1024f;
		GameObject card = LevelItem();
		ShareItem share = new GameObject("ShareItem").AddComponent<ShareItem>();
		share.gameObject.AddComponent<TintObject>();
		GameObject shareItem = Inspector.Asset(share);
		tabs.MissionManagerPrefab = Missions();
		tabs.UploadManagerPrefab = Uploads(new GameObject("UploadManager").AddComponent<UploadManager>(), card, shareItem);
		SearchManager search = new GameObject("SearchManager").AddComponent<SearchManager>();
		search.SearchWindowPrefab = Window();
		tabs.SearchManagerPrefab = Uploads(search, card, shareItem);
		Inspector.Fill(tabs);
		Scroll(tabs.TabScroller).scrollAxes = tk2dUIScrollableArea.Axes.XAxis;

		PlayUIManager play = new GameObject("PlayUIManager").AddComponent<PlayUIManager>();
		play.items = Scenes.Buttons(play.transform, "BackButton", "SearchButton");
		Inspector.Fill(play);

		Lazlo(cam);
	}

	// A scroll area's background item, which takes the drags.
	public static tk2dUIScrollableArea Scroll(tk2dUIScrollableArea area)
	{
		area.backgroundUIItem = Inspector.Make<tk2dUIItem>("Background", area.transform);
		return area;
	}

	// The level card: its buttons on the card face, the level preview built from BlockPrefab.
	static GameObject LevelItem()
	{
		LevelItem item = new GameObject("LevelItem").AddComponent<LevelItem>();
		item.gameObject.AddComponent<tk2dUIItem>();
		Transform card = item.transform.Find("Card");
		item.items = Scenes.Buttons(card, "PlayButton", "UnlockButton", "LikeButton", "ShareButton", "FlagButton");
		item.closeButton = Inspector.Make<tk2dUIItem>("CloseButton", card);
		item.likeButton = Inspector.Make<tk2dUIItem>("Like", item.transform);
		item.mechanicScroller = Scroll(Inspector.Make<tk2dUIScrollableArea>("MechanicScroller", card));
		item.mechanicScroller.contentContainer = new GameObject("Content");
		item.mechanicScroller.contentContainer.transform.SetParent(item.mechanicScroller.transform, false);
		foreach (string name in Mechanics)
		{
			new GameObject(name).transform.SetParent(item.mechanicScroller.contentContainer.transform, false);
		}
		item.BlockPrefab = Inspector.Prefab("CardBase.BlockPrefab");
		Inspector.Make<TintObject>("Bar", item.transform.Find("Loader"));
		Engine.RegisterResource("Prefabs/LevelItem", item.gameObject);
		return item.gameObject;
	}

	static GameObject Uploads(UploadManager manager, GameObject card, GameObject share)
	{
		manager.LevelItemPrefab = card;
		manager.SharedItemPrefab = share;
		Inspector.Fill(manager);
		Scroll(manager.Scroller).contentContainer = manager.Content.gameObject;
		return Inspector.Asset(manager);
	}

	static GameObject Missions()
	{
		MissionUIManager missions = new GameObject("MissionManager").AddComponent<MissionUIManager>();
		missions.MissionItemPrefab = Inspector.Asset(new GameObject("MissionItem").AddComponent<tk2dUIItem>());
		Inspector.Fill(missions);
		Scroll(missions.scrollArea);
		return Inspector.Asset(missions);
	}

	// The search window: keyword, order toggles, par slider between its bars, mechanic filters.
	static GameObject Window()
	{
		SearchWindow window = new GameObject("SearchWindow").AddComponent<SearchWindow>();
		Transform content = window.transform.Find("Content");
		window.items = Scenes.Buttons(content, "SearchButton");
		window.toggles = Scenes.Buttons(content, "NewToggle", "PopularToggle");
		window.mechanics = Scenes.Buttons(content, Mechanics);
		Inspector.Place(window, content, "KeywordField", "keywordErase", "slider", "leftBar", "rightBar");
		Inspector.Fill(window);
		Scroll(window.scrollArea);
		window.leftBar.localPosition = new Vector3(-500f, 0f, 0f);
		window.rightBar.localPosition = new Vector3(500f, 0f, 0f);
		return Inspector.Asset(window);
	}

	// The tutorial mascot and its pointing arm, drawn by the scene's camera.
	static void Lazlo(Camera cam)
	{
		LazloArmFollow arm = new GameObject("LazloArmContainer").AddComponent<LazloArmFollow>();
		arm.uiCam = cam;
		arm.gameCam = cam;
		GameObject lazlo = new GameObject("Lazlo");
		FateBake.Bake(Inspector.Add<FateAnimator>(lazlo), new[] { "jet base under", "jet base over", "screen", "antennea ball" }, "tutorial-idle", "tutorial-fly-in", "tutorial-fly-off");
		LazloController controller = lazlo.AddComponent<LazloController>();
		Inspector.Place(controller, arm.transform, "LazloArm");
		Inspector.Fill(controller);
	}
}
