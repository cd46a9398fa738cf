// The saved scenes' content, as the engine would load it: each scene's project components with
// their inspector fields filled (blank objects stand in for art).
using System;
using UnityEngine;

/// <summary>
/// Registers each scene's builder with the engine and holds what several scenes share: the
/// persistent UI, the mascot and rows of buttons. RegisterAll must run before any scene loads,
/// because it records a prefab's components in Inspector.Prefabs and builds the More Apps prefabs
/// once. Login builds the persistent objects before its own screen; the other builders only make
/// their scene's objects. Throughout, Inspector.Place creates parents first so later calls can nest
/// under them, and Fill runs after the explicit fields are set, so it only fills the remaining
/// ones.
/// </summary>
public static class Scenes
{
	public static void RegisterAll()
	{
		// Set before the settings dialog is filled, so its MenuItemPrefab carries both a
		// tk2dUIItem and a ThemeMenuItem.
		Inspector.Prefabs["SettingsDialogManager.MenuItemPrefab"] = new[] { typeof(tk2dUIItem), typeof(ThemeMenuItem) };

		// Built once at registration, not on each scene load.
		MoreAppsPrefabs.Build();
		Engine.RegisterScene("Login", Login);
		Engine.RegisterScene("Migrate", Migrate);
		Engine.RegisterScene("Title", Title);
		Engine.RegisterScene("Play", PlayScene.Build);
		Engine.RegisterScene("Make", MakeScene.Build);
		Engine.RegisterScene("Create", CreateScene.Build);
		Engine.RegisterScene("Game", GameScene.Build);
		Engine.RegisterScene("Achievements", AchievementsScene.Build);
		Engine.RegisterScene("Credits", CreditsScene.Build);
	}

	// The objects that live across scenes; a second copy destroys itself on Awake.
	static void Persistent()
	{
		PersistantUI ui = new GameObject("PersistantUI").AddComponent<PersistantUI>();
		ui.Pulldown = new[] { ui.transform.Find("Pulldown") };
		SettingsDialogManager settings = new GameObject("SettingsDialog").AddComponent<SettingsDialogManager>();
		settings.items = Buttons(settings.transform.Find("Dialog"), "CloseButton", "LogoutButton", "MigrateButton");
		Inspector.Make<TintObject>("MenuStripe", settings.transform.Find("Dialog"));
		// Asset fills the dialog, which creates MenuItemPrefab, so the CheckIcon can only be added
		// afterwards.
		ui.SettingsDialogPrefab = Inspector.Asset(settings);
		Inspector.Make<TintObject>("CheckIcon", settings.MenuItemPrefab.transform);
		ConfirmDialogManager confirm = new GameObject("ConfirmDialog").AddComponent<ConfirmDialogManager>();
		confirm.items = Buttons(confirm.transform.Find("Dialog"), "CloseButton", "ConfirmButton", "CancelButton");
		ui.ConfirmDialogPrefab = Inspector.Asset(confirm);
		RateDialogManager rate = new GameObject("RateDialog").AddComponent<RateDialogManager>();
		rate.items = Buttons(rate.transform.Find("Dialog"), "CloseButton");
		rate.rateButton = Inspector.Make<tk2dUIItem>("RateButton", rate.transform.Find("Dialog"));
		rate.ratingBox = Inspector.Make<tk2dUIItem>("RatingBox", rate.transform.Find("Dialog"));
		ui.RateDialogPrefab = Inspector.Asset(rate);
		ShopDialogs.Build(ui);
		ShareDialogs.Build(ui);
		// Fill runs after the dialog prefabs are set. It creates Blocker, SpendKeys and
		// fateLoader, which the next lines use.
		Inspector.Fill(ui);
		ui.Blocker.SetActive(false);
		// The keycard spawner starts disabled.
		Inspector.Make<KeycardSpawner>("Keycard", ui.SpendKeys.transform).enabled = false;
		Camera uiCamera = ui.gameObject.AddComponent<Camera>();
		uiCamera.orthographic = true;
		uiCamera.orthographicSize = 1024;
		// The loader gets a single "loading" sequence.
		FateBake.Bake(ui.fateLoader, "loading");
		Inspector.Make<NetworkManager>("NetworkManager");
		Inspector.Make<PushManager>("PushManager");
	}

	static void Login()
	{
		// The persistent objects are built before the login screen.
		Persistent();
		LoginUIManager login = new GameObject("LoginUIManager").AddComponent<LoginUIManager>();
		// The panels have to exist before the following calls place their contents under them.
		Inspector.Place(login, login.transform, "AutoLoginPanel", "LoginPanel", "CreatePanel", "RecoverPanel", "RecoverCodePanel", "TopPanel");
		Inspector.Place(login, login.AutoLoginPanel, "AutoLoginInformation", "AutoLoginCheckmark");
		Inspector.Place(login, login.LoginPanel, "LoginInputName", "LoginInputPass", "SubmitButton", "GuestButton", "RecoverPasswordButton");
		// The checkmark nests under the submit button.
		Inspector.Place(login, login.SubmitButton.transform, "LoginCheckmark");
		Inspector.Place(login, login.CreatePanel, "CreateInputName", "CreateInputPass", "CreateInputEmail", "CreateButton");
		Inspector.Place(login, login.CreateButton.transform, "CreateCheckmark");
		Inspector.Place(login, login.RecoverPanel, "RecoverInputEmail", "RecoverButton", "RecoverBackButton");
		Inspector.Place(login, login.RecoverCodePanel, "RecoverInputCode", "RecoverInputPass", "RecoverCodeButton", "RecoverCodeBackButton");
		Inspector.Place(login, login.RecoverCodeButton.transform, "RecoverCodeCheckmark");
		Inspector.Place(login, login.TopPanel, "LoginButton", "SignupButton", "LoginToggle");
		Inspector.Fill(login);
		// Set after Fill, which leaves an empty array. The eight inputs are listed in order:
		// login, create, then recover.
		login.InputFields = new[] { login.LoginInputName, login.LoginInputPass, login.CreateInputName, login.CreateInputPass, login.CreateInputEmail, login.RecoverInputEmail, login.RecoverInputCode, login.RecoverInputPass };
	}

	static void Migrate()
	{
		MigrateUIManager migrate = Inspector.Make<MigrateUIManager>("MigrateUIManager");
		// Make fills the manager, which creates the three inputs listed here.
		migrate.InputFields = new[] { migrate.MigrateInputName, migrate.MigrateInputPass, migrate.MigrateInputEmail };
	}

	static void Title()
	{
		TitleUIManager title = new GameObject("TitleUIManager").AddComponent<TitleUIManager>();
		// Ten buttons. items[0] (PlayButton) gets the PlayAlert, and items[9] (SoundCloseButton)
		// is moved into the sound dialog.
		title.items = Buttons(title.transform, "PlayButton", "StoryButton", "MakeButton", "SettingsButton", "SoundButton", "ShopButton", "AchievementsButton", "CreditsButton", "MoreAppsButton", "SoundCloseButton");
		Inspector.Place(title, title.items[0].transform, "PlayAlert");
		SoundDialogManager sound = new GameObject("SoundDialog").AddComponent<SoundDialogManager>();
		sound.transform.SetParent(title.transform, false);
		Transform box = sound.transform.Find("Dialog");
		// Passing false to SetParent keeps the button's local position under the box.
		title.items[9].transform.SetParent(box, false);
		Inspector.Place(sound, box, "SFXStripe", "MusicStripe");
		Inspector.Place(sound, sound.SFXStripe, "SFXBar", "SFXSlider");
		Inspector.Place(sound, sound.MusicStripe, "MusicBar", "MusicSlider");
		foreach (Component c in new Component[] { sound.SFXBar, sound.SFXSlider, sound.MusicBar, sound.MusicSlider })
		{
			c.gameObject.AddComponent<TintObject>();
		}
		// Order: SFX icon, SFX bar fill, music icon, music bar fill.
		sound.items = new[] { Inspector.Make<tk2dUIItem>("SFXIcon", sound.SFXStripe), Inspector.Make<tk2dUIItem>("BarFill-SFX", sound.SFXStripe),
			Inspector.Make<tk2dUIItem>("MusicIcon", sound.MusicStripe), Inspector.Make<tk2dUIItem>("BarFill-Music", sound.MusicStripe) };
		Inspector.Fill(sound);
		title.SoundDialog = sound.gameObject;
		// Hidden only after being filled; the title screen keeps a reference to it as SoundDialog.
		sound.gameObject.SetActive(false);
		LeakDialogManager leak = new GameObject("LeakDialog").AddComponent<LeakDialogManager>();
		Transform sheet = leak.transform.Find("Dialog");
		leak.closeItem = Inspector.Make<tk2dUIItem>("CloseButton", sheet);
		// Five day objects, Day1 through Day5, taken from the sheet.
		leak.days = Array.ConvertAll(new[] { "Day1", "Day2", "Day3", "Day4", "Day5" }, n => sheet.Find(n).gameObject);
		// Asset fills the leak dialog and registers it as "Prefabs/LeakDialog".
		title.LeakDialogPrefab = Inspector.Asset(leak);
		Inspector.Fill(title);
		Lazlo("welcome");
	}

	// Lazlo, the tutorial mascot, with the sequences this scene plays; his arm and vignette sit on the UI.
	public static LazloController Lazlo(params string[] sequences)
	{
		GameObject go = new GameObject("Lazlo");
		FateAnimator fate = go.AddComponent<FateAnimator>();
		LazloController lazlo = go.AddComponent<LazloController>();
		Transform ui = new GameObject("LazloUI").transform;
		// The arm container, anchor and vignette go under a separate LazloUI root. The arm is then
		// placed inside the container.
		Inspector.Place(lazlo, ui, "LazloArmContainer", "anchor", "Vignette");
		Inspector.Place(lazlo, lazlo.LazloArmContainer.transform, "LazloArm");
		// Filled before baking, so the baked animation is added to the controller's already set-up
		// object.
		Inspector.Fill(lazlo);
		FateBake.Bake(fate, sequences);
		return lazlo;
	}

	// Named buttons, as a scene holds them.
	public static tk2dUIItem[] Buttons(Transform parent, params string[] names)
	{
		// One tk2dUIItem per name, under the parent, in the order given, so callers can index by
		// position.
		return Array.ConvertAll(names, n => Inspector.Make<tk2dUIItem>(n, parent));
	}
}
