/*
 * Drives the game's dialogs and menu screens end to end. A test registers a user on the test
 * server and enters the title screen, or taps the guest button. It then presses tk2dUIItem and
 * Button controls as a user would, advancing simulated time between steps. Afterwards it checks
 * what changed: dialogs parented under PersistantUI's DialogAnchor, scenes recorded in
 * Engine.LoadedScenes, PlayerPrefs and the prefs file, opened URLs and logged Facebook events. The
 * helpers below handle the login and lookups, compare colours as hex text, and build the JSON and
 * PNG bytes the test server hands out.
 */
using System.IO;
using System.Linq;
using System.Text;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DialogTests
{
	/// <summary>
	/// Registers user ann, with an optional save JSON that the server returns on load, and logs in.
	/// It then runs two simulated seconds before any title button is pressed.
	/// </summary>
	static void ToTitle(TestWorld world, string save = null)
	{
		world.Server.AddUser("ann", "pw", "ann@example.com").Save = save;
		world.EnterTitle("ann", "pw");
		Engine.Run(2f);
	}

	static void PressTitle(string button)
	{
		// First throws if no title item has that name, so a renamed button fails loudly.
		TitleUIManager.instance.items.First(i => i.name == button).Press();
	}

	/// <summary>
	/// Searches only the direct children of DialogAnchor. A null result means that dialog is not
	/// open, which the tests assert with Assert.Null.
	/// </summary>
	static Transform Dialog(string name)
	{
		foreach (Transform child in PersistantUI.instance.DialogAnchor)
		{
			if (child.name == name)
			{
				return child;
			}
		}
		return null;
	}

	static string Hex(Color c)
	{
		return CuriousUtilities.ColorToHex(c);
	}

	[Fact]
	public void ThemeColourIsEquippedAndEveryTintFollows()
	{
		using (TestWorld world = new TestWorld())
		{
			ToTitle(world);
			// Clearing the log first means the later Contains check only sees events from this
			// theme change.
			FB.LoggedEvents.Clear();
			PressTitle("SettingsButton");
			Engine.Run(1f);
			Transform dialog = Dialog("SettingsDialog");
			ThemeMenuItem[] tiles = dialog.GetComponent<SettingsDialogManager>().scrollArea.contentContainer.GetComponentsInChildren<ThemeMenuItem>();
			// There is one tile per entry in SaveManager.ThemeColors.
			Assert.Equal(SaveManager.ThemeColors.Length, tiles.Length);
			// Single throws unless exactly one tile is equipped before the change.
			ThemeMenuItem old = tiles.Single(t => t.Equipped);
			ThemeMenuItem pick = tiles.First(t => !t.Equipped);

			pick.GetComponent<tk2dUIItem>().Press();
			Assert.Equal(Hex(pick.Color), Hex(SaveManager.ThemeColor));
			Assert.True(pick.Equipped);
			Assert.False(old.Equipped);
			Assert.Equal(Hex(pick.Color), Hex(pick.transform.Find("CheckIcon").GetComponent<tk2dSprite>().color));
			// The check icon of a tile that is not equipped turns grey (113, 113, 113). The muted
			// sound icon below uses the same grey.
			Assert.Equal(Hex(CuriousUtilities.GetRGBColor(113, 113, 113, 1)), Hex(old.transform.Find("CheckIcon").GetComponent<tk2dSprite>().color));
			// The dialog's menu stripe follows the new theme colour at once.
			Assert.Equal(Hex(pick.Color), Hex(dialog.Find("Dialog/MenuStripe").GetComponent<tk2dSprite>().color));
			Assert.Contains(FB.LoggedEvents, e => e.Name == "Changed Theme Color");
			// The first change earns the Painter achievement, shown as a banner.
			Assert.True(Engine.RunUntil(() => PersistantUI.instance.AchievementEarned.activeSelf, 5f));
			Assert.Equal("PAINTER", PersistantUI.instance.AchievementEarned.transform.Find("Achievement/Text/Title").GetComponent<Text>().text);
		}
	}

	[Fact]
	public void GuestLogOutAsksFirstAndConfirmingReturnsToLogin()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			// The guest path skips the test server's login and goes straight to the title scene.
			LoginUIManager.instance.GuestButton.Press();
			Assert.True(world.WaitScene("Title"));
			Engine.Run(2f);
			PressTitle("SettingsButton");
			Engine.Run(1f);
			Dialog("SettingsDialog").Find("Dialog/LogoutButton").GetComponent<tk2dUIItem>().Press();
			Engine.Run(1f);
			Assert.Null(Dialog("SettingsDialog"));
			// Logging out as a guest swaps the settings dialog for a confirmation instead of
			// leaving at once.
			Transform confirm = Dialog("ConfirmDialog");
			Assert.Equal("Log out", confirm.Find("Dialog/Title").GetComponent<Text>().text);
			// The stored username survives until the confirmation is accepted.
			Assert.NotEqual("", PlayerPrefs.GetString("lastUsername"));

			confirm.Find("Dialog/ConfirmButton").GetComponent<tk2dUIItem>().Press();
			// Login appears twice in LoadedScenes: once from booting and once after logging out.
			Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.Count(s => s == "Login") == 2, 10f));
			Assert.Equal("", PlayerPrefs.GetString("lastUsername"));
		}
	}

	[Fact]
	public void CancellingTheGuestShopQuestionStillOpensTheShop()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			LoginUIManager.instance.GuestButton.Press();
			Assert.True(world.WaitScene("Title"));
			Engine.Run(2f);
			PressTitle("ShopButton");
			Engine.Run(1f);
			// For a guest, the shop button shows a confirmation first rather than the shop.
			Assert.Null(Dialog("ShopDialog"));
			Dialog("ConfirmDialog").Find("Dialog/CancelButton").GetComponent<tk2dUIItem>().Press();
			Engine.Run(1f);
			Assert.Null(Dialog("ConfirmDialog"));
			Assert.NotNull(Dialog("ShopDialog"));
			// Cancelling goes on to the shop and never loads the Migrate scene.
			Assert.DoesNotContain("Migrate", Engine.LoadedScenes);
		}
	}

	[Fact]
	public void SoundDialogSavesVolumesAndMutesReadBackAtTheNextStart()
	{
		string prefs;
		using (TestWorld world = new TestWorld())
		{
			ToTitle(world);
			PressTitle("SoundButton");
			Engine.Run(1f);
			// The sound dialog lives on TitleUIManager rather than under DialogAnchor.
			SoundDialogManager sound = TitleUIManager.instance.SoundDialog.GetComponent<SoundDialogManager>();
			Assert.True(sound.isActiveAndEnabled);
			tk2dUIItem sfxIcon = sound.SFXStripe.Find("SFXIcon").GetComponent<tk2dUIItem>();
			sfxIcon.Press();
			Assert.True(CuriousSound.instance.IsSFXMuted);
			Assert.Equal(Hex(CuriousUtilities.GetRGBColor(113, 113, 113, 1)), Hex(sfxIcon.GetComponent<tk2dSprite>().color));

			// Drag the music handle to world x 45 of the -285..375 bar (the UI camera is 1152 units wide): half volume.
			tk2dUIItem musicBar = sound.MusicStripe.Find("BarFill-Music").GetComponent<tk2dUIItem>();
			// The screen centre is world x 0, so an offset of 45/1152 of the screen width lands at
			// world x 45. On the bar, (45 − (−285)) / (375 − (−285)) = 330 / 660 = 0.5.
			Input.SetMousePosition(new Vector3(Screen.width * (0.5f + 45f / 1152f), Screen.height / 2f, 0f));
			musicBar.Down();
			// The item is held for a tenth of a second so the drag can read the pointer position
			// through its touch.
			Engine.Run(0.1f);
			musicBar.Release();
			// The volume is checked to three decimal places.
			Assert.Equal(0.5f, CuriousSound.instance.GetMusicChannelVolume(), 3);
			// Dragging changes the live volume but does not store it. The preference is written
			// only when the dialog closes, as the checks after closing show.
			Assert.False(PlayerPrefs.HasKey("musicVolume"));

			PressTitle("SoundCloseButton");
			Engine.Run(1f);
			Assert.False(TitleUIManager.instance.SoundDialog.activeSelf);
			Assert.Equal(0.5f, PlayerPrefs.GetFloat("musicVolume"), 3);
			Assert.Equal("True", PlayerPrefs.GetString("sfxMuted"));
			// The prefs file is read before this world is disposed, so the next world can start
			// with it.
			prefs = File.ReadAllText(Path.Combine(world.DataPath, "prefs.json"));
		}
		// A fresh launch with those preferences.
		using (TestWorld world = new TestWorld())
		{
			// The file is written before Engine.Reset and Boot, so the new boot reads these
			// preferences.
			File.WriteAllText(Path.Combine(world.DataPath, "prefs.json"), prefs);
			Engine.Reset();
			world.Boot();
			Assert.True(CuriousSound.instance.IsSFXMuted);
			// Only the effects were muted, so the music must come back unmuted at half volume.
			Assert.False(CuriousSound.instance.IsMusicMuted);
			Assert.Equal(0.5f, CuriousSound.instance.GetMusicChannelVolume(), 3);
		}
	}

	[Fact]
	public void AchievementsScreenShowsEachProgressThenBackToTitle()
	{
		// In this save, achievement1 is unlocked and achievement2 has progress 5 but is still
		// locked. Every other achievement is absent.
		string save = "{\"theme\":\"FF8000FF\",\"achievements\":{\"achievement1\":{\"current\":1,\"unlocked\":true},\"achievement2\":{\"current\":5,\"unlocked\":false}}}";
		using (TestWorld world = new TestWorld())
		{
			ToTitle(world, save);
			PressTitle("AchievementsButton");
			Assert.True(world.WaitScene("Achievements"));
			Engine.Run(1f);
			AchievementUIManager ui = Object.FindObjectOfType<AchievementUIManager>();
			Transform rows = ui.scrollableArea.contentContainer.transform;
			// There are twenty rows, one per achievement, whatever the save holds.
			Assert.Equal(20, rows.childCount);
			// The content length is 310 plus 320 per row: 310 + 320 × 20 = 6710.
			Assert.Equal(310f + 320f * 20, ui.scrollableArea.ContentLength);
			Assert.Equal("FIRST BUILD", rows.GetChild(0).Find("Text/Title").GetComponent<Text>().text);
			// An unlocked achievement shows its trophy.
			Assert.True(rows.GetChild(0).Find("Circle/Trophy").gameObject.activeSelf);
			// A locked achievement with progress shows a percentage. Here, achievement2's progress
			// of 5 shows as 50%.
			Assert.Equal("50%", rows.GetChild(1).Find("Circle/Percent").GetComponent<Text>().text);
			Assert.True(rows.GetChild(1).Find("Circle/Percent").gameObject.activeSelf);
			// An achievement absent from the save shows the block icon.
			Assert.True(rows.GetChild(2).Find("Circle/Block").gameObject.activeSelf);
			Assert.Equal("Make 50 levels.", rows.GetChild(2).Find("Text/Body").GetComponent<Text>().text);

			ui.items[0].Press();
			// Title is counted twice: once on entering it and once on returning from this screen.
			Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.Count(s => s == "Title") == 2, 10f));
		}
	}

	[Fact]
	public void CreditsScrollByThemselvesUntilTouched()
	{
		using (TestWorld world = new TestWorld())
		{
			ToTitle(world);
			PressTitle("CreditsButton");
			Assert.True(world.WaitScene("Credits"));
			Engine.Run(1f);
			CreditsUIManager ui = Object.FindObjectOfType<CreditsUIManager>();
			Assert.StartsWith("<b>Design</b>\nExample Studio\n\n<b>Programming</b>", ui.CreditsText.text);
			// Together with the second before, four simulated seconds pass and the credits still
			// have not moved.
			Engine.Run(3f);
			Assert.Equal(0f, ui.scrollableArea.Value);
			Engine.Run(2f);
			// By six seconds after the scene opened, the credits have begun scrolling on their
			// own.
			Assert.True(ui.scrollableArea.Value > 0f);

			// A tap on the background stops the automatic scroll, so the value stays put for the
			// next second.
			ui.scrollableArea.backgroundUIItem.Press();
			float stopped = ui.scrollableArea.Value;
			Engine.Run(1f);
			Assert.Equal(stopped, ui.scrollableArea.Value);
			ui.items[0].Press();
			Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.Count(s => s == "Title") == 2, 10f));
		}
	}

	// A PNG's signature and header: enough for its size to be read.
	static byte[] Png(int width, int height)
	{
		// The 33 bytes are an 8-byte signature, a 4-byte chunk length, a 4-byte chunk type, 13
		// bytes of header data and 4 more. The width sits big-endian in bytes 16 to 19 and the
		// height in 20 to 23. Everything not set here stays zero.
		byte[] png = new byte[33];
		new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
		// Only the low two bytes of each size are set, so sizes above 65535 do not fit. For
		// example, width 512 gives byte 18 = 2 and byte 19 = 0.
		png[18] = (byte)(width >> 8);
		png[19] = (byte)width;
		png[22] = (byte)(height >> 8);
		png[23] = (byte)height;
		return png;
	}

	static string App(string name, string image, string text)
	{
		// Builds one manifest entry. Its values go into the JSON unescaped, so they must not
		// contain quotes or backslashes.
		return "{\"name\":\"" + name + "\",\"image\":\"" + image + "\",\"text\":\"" + text + "\",\"ioslink\":\"https://apps.example/ios/" + name
			+ "\",\"androidlink\":\"https://apps.example/android/" + name + "\",\"bgcolor\":\"255,0,0\",\"fgcolor\":\"0,255,0\",\"fadecolor\":\"0,0,255\"}";
	}

	[Fact]
	public void MoreAppsShowsTheServedAppsAsCards()
	{
		using (TestWorld world = new TestWorld())
		{
			string host = "http://127.0.0.1:" + world.Server.Port + "/moreapps/";
			// Four apps are served. Beta's image is never added to the server, and Beta's text has
			// no string entry.
			world.Server.AddFile("moreapps/Manifest.json", Encoding.UTF8.GetBytes("[" + App("paint-puzzle", host + "self.png", "self-text") + ","
				+ App("Alpha", host + "alpha.png", "alpha-text") + "," + App("Beta", host + "missing.png", "beta-text") + "," + App("Gamma", host + "gamma.png", "gamma-text") + "]"));
			world.Server.AddFile("moreapps/LinkManifest.json", Encoding.UTF8.GetBytes("{\"facebookURL\":\"https://social.example/studio\"}"));
			world.Server.AddFile("moreapps/strings/en_strings.json", Encoding.UTF8.GetBytes("{\"all-apps\":\"Every app\",\"alpha-text\":\"Paint with Alpha\",\"gamma-text\":\"Paint with Gamma\"}"));
			world.Server.AddFile("moreapps/self.png", Png(4, 4));
			world.Server.AddFile("moreapps/alpha.png", Png(512, 256));
			world.Server.AddFile("moreapps/gamma.png", Png(256, 512));
			world.Server.AddUser("ann", "pw", "ann@example.com");
			// The saved login lets Boot reach the title scene without EnterTitle, as WaitScene
			// below shows.
			world.SaveLogin("ann", "pw");
			world.Boot();
			// Preloading finishes before the title scene. Only Alpha and Gamma end up with
			// downloaded images: Beta's image is never served, and paint-puzzle's 4 by 4 image
			// does not appear among the downloads either.
			Assert.True(Engine.RunUntil(() => CuriousMoreApps_Init.instance.isContentPreloaded, 10f));
			Assert.Equal(new[] { "Alpha", "Gamma" }, CuriousMoreApps_Init.instance.ImageDownloads.Keys.OrderBy(k => k).ToArray());
			Assert.True(world.WaitScene("Title"));
			Engine.Run(2f);

			PressTitle("MoreAppsButton");
			Engine.Run(1f);
			CuriousMoreApps screen = CuriousMoreApps_Init.instance.GetComponentInChildren<CuriousMoreApps>();
			Assert.False(screen.isLandscape);
			Text[] cards = screen.Content.GetComponentsInChildren<Text>();
			// Only the two apps with a downloaded image and a translated text become cards.
			Assert.Equal(new[] { "Paint with Alpha", "Paint with Gamma" }, cards.Select(t => t.text).OrderBy(t => t).ToArray());
			Assert.Equal("Every app", screen.AllAppsText[0].text);
			// The card's texture takes its width, 512, from the served PNG header.
			Assert.Equal(512, cards.Single(t => t.text == "Paint with Alpha").transform.parent.GetComponent<Image>().sprite.texture.width);

			// The centred card opens its store page; another card is centred first.
			Button alpha = cards.Single(t => t.text == "Paint with Alpha").transform.parent.GetComponent<Button>();
			Button gamma = cards.Single(t => t.text == "Paint with Gamma").transform.parent.GetComponent<Button>();
			alpha.Press();
			gamma.Press();
			// Tracing the presses: alpha's first press opens Alpha's page, and gamma's first press
			// opens nothing, so exactly one URL is recorded. Gamma's second press opens its page.
			// Each opened link is the Android one.
			Assert.Equal(new[] { "https://apps.example/android/Alpha" }, Engine.OpenedURLs.ToArray());
			gamma.Press();
			Assert.Equal("https://apps.example/android/Gamma", Engine.OpenedURLs.Last());
			screen.Buttons.Single(b => b.name == "FacebookButton").Press();
			Assert.Equal("https://social.example/studio", Engine.OpenedURLs.Last());

			screen.Buttons.Single(b => b.name == "CloseButton").Press();
			Engine.Run(0.1f);
			// Closing removes the screen within a tenth of a second.
			Assert.Null(CuriousMoreApps_Init.instance.GetComponentInChildren<CuriousMoreApps>());
		}
	}

	[Fact]
	public void MoreAppsWithNothingServedShowsNoCardsAndTakesInput()
	{
		using (TestWorld world = new TestWorld())
		{
			ToTitle(world);
			PressTitle("MoreAppsButton");
			Engine.Run(1f);
			CuriousMoreApps screen = CuriousMoreApps_Init.instance.GetComponentInChildren<CuriousMoreApps>();
			// With no manifest served, the screen opens with no cards.
			Assert.Equal(0, screen.Content.childCount);
			// The loader stays hidden at zero scale.
			Assert.Equal(Vector3.zero, screen.Loader.transform.localScale);
			// The private inputsEnabled flag is read through TestWorld.Field to show the screen
			// still takes input.
			Assert.True(TestWorld.Field<bool>(screen, "inputsEnabled"));
		}
	}
}
