/*
 * Drives the shop dialog, a mechanic purchase from the editor, in-app key packs and the
 * key-purchase dialog against the local LevelServer. Each test checks balances both on the server
 * account and in SaveManager. LogIn seeds the account and auto-logs into Title, and
 * OpenShopFromTitle then opens the shop and waits out the mascot's tutorial. Buttons are pressed
 * through their tk2dUIItem, and results are awaited with Engine.RunUntil because purchases
 * complete over later frames.
 */
using System;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;
using Object = UnityEngine.Object;

public class ShopTests
{
	// A registered player with drops and XP (700 XP is level 4), on the Title screen.
	static LevelServer.Account LogIn(TestWorld world, int drops)
	{
		LevelServer.Account ann = world.Server.AddUser("ann", "pw1", "ann@example.com");
		ann.Drops = drops;
		ann.XP = 700;
		world.EnterTitle("ann", "pw1");
		// Two simulated seconds let Title finish its entrance before the test presses anything.
		Engine.Run(2f);
		return ann;
	}

	static void OpenShopFromTitle()
	{
		GameObject.Find("ShopButton").GetComponent<tk2dUIItem>().Press();
		Engine.Run(1f);
		// The first open plays a tutorial; TestWorld.Idle waits until input is back on and the
		// mascot has stopped animating.
		Assert.True(Engine.RunUntil(TestWorld.Idle, 30f));
	}

	static tk2dUIItem ShopButton(string name)
	{
		// Dialogs sit under the persistent DialogAnchor, so buttons are found by path from there;
		// a wrong path makes Find return null and GetComponent throw.
		return PersistantUI.instance.DialogAnchor.Find("ShopDialog/Dialog/" + name).GetComponent<tk2dUIItem>();
	}

	static T Item<T>(Predicate<T> match) where T : Component
	{
		// Returns the first matching object of type T, or null; FindObjectsOfType leaves out
		// inactive objects.
		return Array.Find(Object.FindObjectsOfType<T>(), match);
	}

	[Fact]
	public void BuyAFormWithDropsEquipsItAndSaves()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account ann = LogIn(world, 150);
			GameObject.Find("ShopButton").GetComponent<tk2dUIItem>().Press();
			// The first open points at each tab in turn, the supply tab last.
			Assert.True(Engine.RunUntil(() => TestWorld.Hand() != null && TestWorld.Hand().name == "SupplyButton", 30f));
			Assert.True(Engine.RunUntil(TestWorld.Idle, 30f));
			FormMenuItem cube = Item<FormMenuItem>(f => f.Form == "cube");
			Assert.False(cube.Locked);
			Assert.True(Item<FormMenuItem>(f => f.Form == "cat").Locked);
			// Opening the shop marks the unlocked cube as viewed but not the locked cat.
			Assert.True(SaveManager.GetShopItemViewed("cube"));
			Assert.False(SaveManager.GetShopItemViewed("cat"));
			cube.GetComponent<tk2dUIItem>().Press();
			Assert.True(Engine.RunUntil(() => SaveManager.Form == "cube", 10f));
			// 150 drops minus the price leaves 50, so the cube costs 100; the server and local
			// balances must agree.
			Assert.Equal(50, ann.Drops);
			Assert.Equal(50, SaveManager.Drops);
			Assert.Contains("form/cube", ann.Purchases);
			Assert.Contains("cube", SaveManager.PurchasedForms);
			Assert.True(cube.Purchased && cube.Equipped);
			// The cloud save reaches the server later than the purchase, so it is awaited
			// separately.
			Assert.True(Engine.RunUntil(() => ann.Save != null && ann.Save.Contains("cube"), 10f));
			ShopButton("CloseButton").Press();
			Engine.Run(1f);
			// The dialog is gone once its closing has run for a second.
			Assert.Null(Object.FindObjectOfType<ShopDialogManager>());
		}
	}

	[Fact]
	public void TooFewDropsBuysNothing()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account ann = LogIn(world, 50);
			OpenShopFromTitle();
			Item<FormMenuItem>(f => f.Form == "cube").GetComponent<tk2dUIItem>().Press();
			// With 50 drops against a price of 100, the press ends with input back on and nothing
			// changed, and sphere stays the form.
			Assert.True(Engine.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 10f));
			Assert.Equal(50, ann.Drops);
			Assert.Equal(50, SaveManager.Drops);
			Assert.Empty(ann.Purchases);
			Assert.Equal("sphere", SaveManager.Form);
			Assert.DoesNotContain("cube", SaveManager.PurchasedForms);
		}
	}

	[Fact]
	public void MechanicStockBoughtFromTheEditorRaisesItsCounter()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account ann = LogIn(world, 100);
			// The editor and its buttons, as the Create scene joins them; kept inactive so the
			// editor builds no level here.
			GameObject root = new GameObject("Editor");
			root.SetActive(false);
			GenerateEditor editor = root.AddComponent<GenerateEditor>();
			editor.Manager = root.AddComponent<CreateUIManager>();
			editor.Manager.Editor = editor;
			tk2dUIItem down = Scenes.Buttons(root.transform, "4")[0];
			down.transform.Find("Icon").gameObject.AddComponent<TintObject>();
			editor.Manager.mechanicItems = new[] { down };
			// Asking about mechanic 4 brings up the menu whose MakeMenuItem is pressed next, after
			// the tutorial wait.
			editor.CheckMechanic("4");
			Engine.Run(1f);
			Assert.True(Engine.RunUntil(TestWorld.Idle, 30f));
			Item<MakeMenuItem>(m => m.Mechanic == 4).GetComponent<tk2dUIItem>().Press();
			// The stock of mechanic 4 reaches 5 and the button's counter follows; 100 drops become
			// 90, a price of 10.
			Assert.True(Engine.RunUntil(() => SaveManager.Blocks[4] == 5, 10f));
			Assert.Equal("5", down.transform.Find("Counter/Text").GetComponent<Text>().text);
			Assert.Equal(90, ann.Drops);
			Assert.Contains("mechanic/4", ann.Purchases);
		}
	}

	[Fact]
	public void InAppPackUnpaidOrRejectedGivesNoKeys()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account ann = LogIn(world, 0);
			int keys = ann.Keys;
			OpenShopFromTitle();
			ShopButton("SupplyButton").Press();
			Engine.Run(1f);
			tk2dUIItem pack = Item<SupplyMenuItem>(s => s.ProductID == "keys.small").GetComponent<tk2dUIItem>();
			pack.Press();
			Engine.Run(1f);
			// Without payment, the store attempt is recorded but grants nothing and input comes
			// back.
			Assert.Equal("keys.small", NPBinding.Billing.PurchaseAttempts[0].ProductIdentifier);
			Assert.Equal(keys, SaveManager.Keys);
			Assert.True(tk2dUIManager.Instance.InputEnabled);
			// Paid in the store: input waits on the server, which finds the receipt invalid.
			NPBinding.Billing.SetPaid(true);
			pack.Press();
			// Input must switch off within a second and then come back on within ten, once the
			// server has answered.
			Assert.True(Engine.RunUntil(() => !tk2dUIManager.Instance.InputEnabled, 1f));
			Assert.True(Engine.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 10f));
			// The rejected receipt leaves the key count unchanged on both sides.
			Assert.Equal(keys, ann.Keys);
			Assert.Equal(keys, SaveManager.Keys);
		}
	}

	[Fact]
	public void NotEnoughKeysBuyOpensTheSupplyTab()
	{
		using (TestWorld world = new TestWorld())
		{
			LogIn(world, 0);
			PersistantUI.instance.ShowPurchaseKeyDialog("need keys");
			Engine.Run(1f);
			PersistantUI.instance.DialogAnchor.Find("PurchaseKeyDialog/Dialog/BuyButton").GetComponent<tk2dUIItem>().Press();
			// 1.5 seconds cover the purchase dialog closing and the shop opening on its supply
			// tab.
			Engine.Run(1.5f);
			Assert.Null(Object.FindObjectOfType<PurchaseKeyDialogManager>());
			// Three supply items and no form items show that the supply tab is the one open.
			Assert.Equal(3, Object.FindObjectsOfType<SupplyMenuItem>().Length);
			Assert.Empty(Object.FindObjectsOfType<FormMenuItem>());
		}
	}

	[Fact]
	public void NotEnoughKeysWatchRewardsOnlyACompletedVideo()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account ann = LogIn(world, 0);
			int keys = ann.Keys;
			// The count of shown videos is static and cumulative, so it is taken before the press.
			int shown = Chartboost.ShownRewardedVideos.Count;
			PersistantUI.instance.ShowPurchaseKeyDialog("need keys");
			Engine.Run(1f);
			PersistantUI.instance.DialogAnchor.Find("PurchaseKeyDialog/Dialog/WatchButton").GetComponent<tk2dUIItem>().Press();
			Engine.Run(2f);
			Assert.Equal(shown + 1, Chartboost.ShownRewardedVideos.Count);
			// Showing the video alone pays nothing.
			Assert.Equal(keys, SaveManager.Keys);
			Chartboost.CompleteRewardedVideo(CBLocation.Default, 0);
			// Completing the video pays exactly one key, first locally and then on the server
			// account.
			Assert.True(Engine.RunUntil(() => SaveManager.Keys == keys + 1, 10f));
			Assert.Equal(keys + 1, ann.Keys);
			// After the reward the dialog is still present, but its blocker is hidden.
			Assert.False(Object.FindObjectOfType<PurchaseKeyDialogManager>().Blocker.activeSelf);
		}
	}
}
