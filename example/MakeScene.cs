// The Make scene's content, as the engine would load it.
using UnityEngine;

/// <summary>
/// Builds the Make screen: the mascot, a main camera, a MakeUIManager with its back button, and a
/// MakeManager whose scroll area holds level cards. The CreateItem, MakeItem and LevelItem prefabs
/// are registered under "Prefabs/" plus their name and assigned before MakeManager is filled, so
/// Fill leaves them alone. PlayScene builds its level card with Card as well.
/// </summary>
public static class MakeScene
{
	/// <summary>
	/// Fifteen mechanics. Card makes a "Mechanic-" child for each one, and PlayScene's search
	/// window makes a filter button for each.
	/// </summary>
	public static readonly string[] Mechanics = { "down", "up", "updown", "seesaw", "tarpit", "teleporter", "rebound", "boost", "paintgrate", "flipflop", "pusher", "pather", "patrol", "breakaway", "laser" };

	public static void Build()
	{
		Scenes.Lazlo("make-1");
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographic = true;
		cam.orthographicSize = 1024;

		MakeUIManager ui = new GameObject("MakeUIManager").AddComponent<MakeUIManager>();
		ui.items = Scenes.Buttons(ui.transform, "BackButton");
		Inspector.Fill(ui);

		MakeManager make = new GameObject("MakeManager").AddComponent<MakeManager>();
		// ScrollArea gives the scroller its Content child, which becomes the manager's Content.
		make.Scroller = Inspector.ScrollArea(Inspector.Make<tk2dUIScrollableArea>("Scroller", make.transform));
		make.Content = make.Scroller.contentContainer.transform;

		tk2dUIItem create = Inspector.Make<tk2dUIItem>("CreateItem");
		create.gameObject.AddComponent<CreateItem>();
		create.transform.Find("Icon");
		make.CreateItemPrefab = Register(create.gameObject);
		make.MakeItemPrefab = Register(Card<MakeItem>("MakeItem", "EditButton", "PlayButton").gameObject);
		LevelItem level = Card<LevelItem>("LevelItem", "PlayButton", "UnlockButton", "LikeButton", "ShareButton", "FlagButton");
		// Buttons keeps the name order, so items[2] is LikeButton.
		level.likeButton = level.items[2];
		make.LevelItemPrefab = Register(level.gameObject);
		Inspector.Fill(make);
	}

	/// <summary>
	/// Returns the prefab so it can be assigned in the same expression.
	/// </summary>
	static GameObject Register(GameObject prefab)
	{
		Engine.RegisterResource("Prefabs/" + prefab.name, prefab);
		return prefab;
	}

	// A level card: its buttons on the Card, the close button, the screenshot loader and the mechanics strip.
	public static T Card<T>(string name, params string[] buttons) where T : CardBase
	{
		GameObject go = new GameObject(name);
		go.AddComponent<tk2dUIItem>();
		T card = go.AddComponent<T>();
		Transform top = go.transform.Find("Card");
		// The card's buttons sit under its "Card" child, in the order given.
		card.items = Scenes.Buttons(top, buttons);
		card.closeButton = Inspector.Make<tk2dUIItem>("CloseButton", top);
		go.transform.Find("Card/PlayButton").gameObject.AddComponent<TintObject>();
		go.transform.Find("Card/PlayButton/Icon").gameObject.AddComponent<TintObject>();
		go.transform.Find("Loader/Bar").gameObject.AddComponent<TintObject>();
		go.transform.Find("Screenshot");
		go.transform.Find("DeleteMask").gameObject.AddComponent<tk2dUIMask>();
		card.mechanicScroller = Inspector.ScrollArea(Inspector.Make<tk2dUIScrollableArea>("Mechanics", top));
		foreach (string mechanic in Mechanics)
		{
			new GameObject("Mechanic-" + mechanic).transform.SetParent(card.mechanicScroller.contentContainer.transform, false);
		}
		// Each Card call makes and registers its own Block prefab under "Prefabs/Block".
		card.BlockPrefab = new GameObject("Block");
		card.BlockPrefab.AddComponent<tk2dSprite>();
		Register(card.BlockPrefab);
		return card;
	}
}
