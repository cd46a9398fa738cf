// The Shop dialog prefabs that PersistantUI opens, as the saved scene held them.
using UnityEngine;

public static class ShopDialogs
{
	public static void Build(PersistantUI ui)
	{
		// AddMenuItem reads tk2dUIItem and ShowTab reads the typed item from each copy, so each
		// prefab carries both components.
		Inspector.Prefabs["ShopDialogManager.FormItemPrefab"] = new[] { typeof(tk2dUIItem), typeof(FormMenuItem) };
		Inspector.Prefabs["ShopDialogManager.DecalItemPrefab"] = new[] { typeof(tk2dUIItem), typeof(DecalMenuItem) };
		Inspector.Prefabs["ShopDialogManager.MakeItemPrefab"] = new[] { typeof(tk2dUIItem), typeof(MakeMenuItem) };
		Inspector.Prefabs["ShopDialogManager.SupplyItemPrefab"] = new[] { typeof(tk2dUIItem), typeof(SupplyMenuItem) };

		ShopDialogManager shop = new GameObject("ShopDialog").AddComponent<ShopDialogManager>();
		Transform dialog = shop.transform.Find("Dialog");
		// These names match ShopDialogManager's click cases. The first three are the tabs that its
		// shop-intro hints point at.
		shop.items = Scenes.Buttons(dialog, "BlopButton", "MakeButton", "SupplyButton", "CloseButton");
		Inspector.Place(shop, dialog, "scrollArea", "painterDialog");
		Inspector.Make<PaintDeform>("Blop", shop.painterDialog.transform.Find("Rotator"));
		ui.ShopDialogPrefab = Inspector.Asset(shop);

		PurchaseKeyDialogManager purchase = new GameObject("PurchaseKeyDialog").AddComponent<PurchaseKeyDialogManager>();
		purchase.items = Scenes.Buttons(purchase.transform.Find("Dialog"), "CloseButton", "BuyButton", "WatchButton");
		Inspector.Fill(purchase);
		purchase.Blocker.SetActive(false);
		ui.PurchaseKeyDialogPrefab = Inspector.Asset(purchase);
	}
}
