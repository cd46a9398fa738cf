// The Make scene's content, as the engine would load it.
using UnityEngine;

public static class MakeScene
{
	public static readonly string[] Mechanics = { "down", "up", "updown", "seesaw", "tarpit", "teleporter", "rebound", "boost", "paintgrate", "flipflop", "pusher", "pather", "patrol", "breakaway", "laser" };

	public static void Build()
	{
		Lazlo("make-1");
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographic = true;
		cam.orthographicSize = 1024;

		MakeUIManager ui = new GameObject("MakeUIManager").AddComponent<MakeUIManager>();
		ui.items = Scenes.Buttons(ui.transform, "BackButton");
		Inspector.Fill(ui);

		MakeManager make = new GameObject("MakeManager").AddComponent<MakeManager>();
		make.Scroller = Scroller("Scroller", make.transform);
		make.Content = make.Scroller.contentContainer.transform;

		tk2dUIItem create = Inspector.Make<tk2dUIItem>("CreateItem");
		create.gameObject.AddComponent<CreateItem>();
		create.transform.Find("Icon");
		make.CreateItemPrefab = Register(create.gameObject);
		make.MakeItemPrefab = Register(Card<MakeItem>("MakeItem", "EditButton", "PlayButton").gameObject);
		LevelItem level = Card<LevelItem>("LevelItem", "PlayButton", "UnlockButton", "LikeButton", "ShareButton", "FlagButton");
		level.likeButton = level.items[2];
		make.LevelItemPrefab = Register(level.gameObject);
		Inspector.Fill(make);
	}

	static GameObject Register(GameObject prefab)
	{
		Engine.RegisterResource("Prefabs/" + prefab.name, prefab);
		return prefab;
	}

	// A scroll area with its content and the background item that takes the drag.
	public static tk2dUIScrollableArea Scroller(string name, Transform parent)
	{
		tk2dUIScrollableArea area = Inspector.Make<tk2dUIScrollableArea>(name, parent);
		area.contentContainer = area.transform.Find("Content").gameObject;
		area.backgroundUIItem = Inspector.Make<tk2dUIItem>("Background", area.transform);
		return area;
	}

	// A level card: its buttons on the Card, the close button, the screenshot loader and the mechanics strip.
	public static T Card<T>(string name, params string[] buttons) where T : CardBase
	{
		GameObject go = new GameObject(name);
		go.AddComponent<tk2dUIItem>();
		T card = go.AddComponent<T>();
		Transform top = go.transform.Find("Card");
		card.items = Scenes.Buttons(top, buttons);
		card.closeButton = Inspector.Make<tk2dUIItem>("CloseButton", top);
		go.transform.Find("Card/PlayButton").gameObject.AddComponent<TintObject>();
		go.transform.Find("Card/PlayButton/Icon").gameObject.AddComponent<TintObject>();
		go.transform.Find("Loader/Bar").gameObject.AddComponent<TintObject>();
		go.transform.Find("Screenshot");
		go.transform.Find("DeleteMask").gameObject.AddComponent<tk2dUIMask>();
		card.mechanicScroller = Scroller("Mechanics", top);
		foreach (string mechanic in Mechanics)
		{
			new GameObject("Mechanic-" + mechanic).transform.SetParent(card.mechanicScroller.contentContainer.transform, false);
		}
		card.BlockPrefab = new GameObject("Block");
		card.BlockPrefab.AddComponent<tk2dSprite>();
		Register(card.BlockPrefab);
		return card;
	}

	// Lazlo, the tutorial mascot, with the sequences this scene plays; his arm and vignette sit on the UI.
	public static LazloController Lazlo(params string[] sequences)
	{
		GameObject go = new GameObject("Lazlo");
		FateAnimator fate = go.AddComponent<FateAnimator>();
		LazloController lazlo = go.AddComponent<LazloController>();
		Transform ui = new GameObject("LazloUI").transform;
		Inspector.Place(lazlo, ui, "LazloArmContainer", "anchor", "Vignette");
		Inspector.Place(lazlo, lazlo.LazloArmContainer.transform, "LazloArm");
		Inspector.Fill(lazlo);
		FateBake.Bake(fate, sequences);
		return lazlo;
	}
}
