// The More Apps prefabs that CuriousMoreApps_Init and its screen load from Resources: the portrait and
// landscape screens (their buttons, texts and card row) and the app card.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class MoreAppsPrefabs
{
	public static void Build()
	{
		Panel("CuriousMoreApps_Portrait", false);
		Panel("CuriousMoreApps_Landscape", true);

		GameObject card = new GameObject("CuriousMoreApps_Card");
		card.AddComponent<Image>();
		card.AddComponent<Button>();
		card.AddComponent<CuriousMoreApps_Button>();
		Inspector.Make<Text>("Text", card.transform);
		Inspector.Make<Image>("Overlay", card.transform);
		Engine.RegisterResource("Prefabs/CuriousMoreApps_Card", card);
	}

	static void Panel(string name, bool landscape)
	{
		// Made inactive so the screen's scripts don't run before it is an asset (they start on Open).
		GameObject go = new GameObject(name);
		go.SetActive(false);
		CuriousMoreApps apps = go.AddComponent<CuriousMoreApps>();
		apps.isLandscape = landscape;
		apps.MainContent = Rect("MainContent", apps.transform);
		apps.Content = Rect("Content", apps.MainContent);
		apps.TopGroup = Rect("TopGroup", apps.transform);
		apps.TopBG = Rect("TopBG", apps.TopGroup);
		apps.TopLeft = Rect("TopLeft", apps.TopGroup);
		apps.TopRight = Rect("TopRight", apps.TopGroup);
		apps.Logo = Rect("Logo", apps.TopGroup);
		apps.Buttons = new List<Button>();
		foreach (string button in new[] { "CloseButton", "FacebookButton", "TwitterButton", "InstagramButton", "WebsiteButton", "AllAppsButton", "SubscribeButton" })
		{
			Button b = Inspector.Make<Button>(button, button == "CloseButton" ? apps.TopGroup : apps.MainContent);
			b.gameObject.AddComponent<CuriousMoreApps_Button>();
			apps.Buttons.Add(b);
		}
		apps.WebsiteText = new[] { Inspector.Make<Text>("Text", apps.Buttons[4].transform) };
		apps.AllAppsText = new[] { Inspector.Make<Text>("Text", apps.Buttons[5].transform) };
		apps.SubscribeText = new[] { Inspector.Make<Text>("Text", apps.Buttons[6].transform) };
		Inspector.Place(apps, apps.MainContent, "Loader");
		Inspector.Asset(apps);
		go.SetActive(true);
	}

	static RectTransform Rect(string name, Transform parent)
	{
		RectTransform rect = new GameObject(name).GetComponent<RectTransform>();
		rect.SetParent(parent, false);
		return rect;
	}
}
