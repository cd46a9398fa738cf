/*
 * Tests the Title hub: its scene buttons, Android back handling, the daily leak reward, the Play
 * alert and the rate prompt. EnterTitle auto-logs into Title and waits for the leak dialog with
 * input on. Most tests then call CloseLeak, which also waits for the mascot, before pressing
 * anything. Go counts loaded scenes before a press so it can tell a new load apart, and Back
 * reloads Title the same way and closes its leak dialog again.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests
{
	static TitleUIManager Ui { get { return TitleUIManager.instance; } }

	/// <summary>
	/// Searched anew on each access, so it turns null once the dialog is destroyed.
	/// </summary>
	static LeakDialogManager Leak { get { return UnityEngine.Object.FindObjectOfType<LeakDialogManager>(); } }

	// A saved login straight to Title, its leak sheet up and the input back on.
	static void EnterTitle(TestWorld world)
	{
		world.Server.AddUser("ann", "pw1", "ann@example.com");
		world.EnterTitle("ann", "pw1");
		Assert.True(Engine.RunUntil(() => Leak != null && Idle(), 10f));
	}

	// Closes the leak sheet and waits out the welcome.
	static void CloseLeak()
	{
		Leak.closeItem.Press();
		Assert.True(Engine.RunUntil(() => Leak == null && TestWorld.Idle(), 10f));
	}

	/// <summary>
	/// Unlike TestWorld.Idle, this checks input only and ignores the mascot.
	/// </summary>
	static bool Idle()
	{
		return tk2dUIManager.Instance.InputEnabled;
	}

	static void Press(string name)
	{
		Assert.True(Engine.RunUntil(Idle, 10f));
		Ui.items.First(i => i.name == name).Press();
	}

	// Presses a button and waits for the next scene to load.
	static string Go(string button)
	{
		int loads = Engine.LoadedScenes.Count;
		Press(button);
		Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.Count > loads, 10f));
		// The last loaded scene is the one the press brought in.
		return Engine.LoadedScenes.Last();
	}

	static void Back()
	{
		int loads = Engine.LoadedScenes.Count;
		PersistantUI.instance.LoadScene("Title");
		Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.Count > loads && Ui != null && Leak != null && Idle(), 10f));
		CloseLeak();
	}

	static bool Opened(string dialog)
	{
		// A dialog counts as open only if a direct child of DialogAnchor has its name; deeper
		// objects are not searched.
		return PersistantUI.instance.DialogAnchor.Cast<Transform>().Any(t => t.name == dialog);
	}

	[Theory]
	[InlineData("PlayButton", "Play")]
	[InlineData("StoryButton", "Game")]
	[InlineData("MakeButton", "Make")]
	[InlineData("AchievementsButton", "Achievements")]
	[InlineData("CreditsButton", "Credits")]
	public void HubButtonLoadsItsScene(string button, string scene)
	{
		using (TestWorld world = new TestWorld())
		{
			EnterTitle(world);
			CloseLeak();
			Assert.Equal(scene, Go(button));
			// Only the Story button sets StoryPlayingLevel.
			Assert.Equal(button == "StoryButton", SaveManager.StoryPlayingLevel);
		}
	}

	[Fact]
	public void AndroidBackClosesTheOpenDialogThenQuits()
	{
		using (TestWorld world = new TestWorld())
		{
			EnterTitle(world);
			CloseLeak();
			Press("SoundButton");
			// With the sound dialog open, holding Escape for half a second closes the dialog
			// without quitting.
			Input.SetKey(KeyCode.Escape, true);
			Engine.Run(0.5f);
			Input.SetKey(KeyCode.Escape, false);
			Assert.False(Ui.SoundDialog.activeSelf);
			Assert.False(Engine.QuitRequested);
			Input.SetKey(KeyCode.Escape, true);
			// With nothing left open, a single frame of Escape requests the quit.
			Engine.Step();
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void DailyLeakPaysTheKeysAndTheWelcomePlaysOnClose()
	{
		using (TestWorld world = new TestWorld())
		{
			EnterTitle(world);
			LeakDialogManager leak = Leak;
			// Private fields read through reflection: the first day of the streak, still rising,
			// paying one key.
			Assert.Equal(1, TestWorld.Field<int>(leak, "leakdays"));
			Assert.True(TestWorld.Field<bool>(leak, "leakincrease"));
			Assert.Equal(1, TestWorld.Field<int>(leak, "keyreward"));
			int keys = world.Server.FindUser("ann").Keys;
			Assert.Equal(keys, SaveManager.Keys);
			Assert.True(SaveManager.CheckTutorialSeen("leak-intro"));
			Assert.False(SaveManager.DidLazloWelcome);
			// The key is already in both balances, while the shown count stays one behind until
			// the close.
			Assert.Equal((keys - 1).ToString(), PersistantUI.instance.keyText.text);
			leak.closeItem.Press();
			// Closing marks the welcome done and starts the welcome sequence at once, and the
			// shown keys then rise to the real balance.
			Assert.True(SaveManager.DidLazloWelcome);
			Assert.Equal("welcome", LazloController.instance.GetComponent<FateAnimator>().currentSequence.name);
			Assert.True(Engine.RunUntil(() => PersistantUI.instance.keyText.text == keys.ToString(), 10f));
		}
	}

	[Fact]
	public void PlayAlertFollowsTheCloudSavesNewMissions()
	{
		using (TestWorld world = new TestWorld())
		{
			EnterTitle(world);
			CloseLeak();
			// A new account's missions are new until their list is fetched.
			Assert.True(Engine.RunUntil(() => Ui.PlayAlert.activeSelf, 5f));
			NetworkManager net = NetworkManager.instance;
			world.Call<SimpleJSON.JSONNode>(net.Missions(), a => net.OnMissionsSuccess += a);
			Back();
			Assert.True(Engine.RunUntil(() => !Ui.PlayAlert.activeSelf, 5f));
		}
	}

	[Fact]
	public void RatePromptAsksOnceFiveDaysAfterFirstEntry()
	{
		using (TestWorld world = new TestWorld())
		{
			// RateDate is stored as DateTime.ToBinary text; setting it 5.1 days back puts this
			// entry past the five days.
			PlayerPrefs.SetString("RateDate", DateTime.UtcNow.AddDays(-5.1).ToBinary().ToString());
			EnterTitle(world);
			Assert.True(Opened("RateDialog"));
			// Showing the prompt already sets Rated to 1, which keeps it from showing again after
			// Back.
			Assert.Equal(1, PlayerPrefs.GetInt("Rated"));
			UnityEngine.Object.FindObjectOfType<RateDialogManager>().rateButton.Press();
			Assert.Contains(Engine.OpenedURLs, u => u.Contains("play.google.com"));
			Assert.True(Engine.RunUntil(() => !Opened("RateDialog"), 2f));
			CloseLeak();
			Back();
			Assert.False(Opened("RateDialog"));
		}
	}

	[Fact]
	public void FirstEntryOnlyRecordsTheRateDate()
	{
		using (TestWorld world = new TestWorld())
		{
			EnterTitle(world);
			// With no stored date, the first entry only writes RateDate.
			Assert.True(PlayerPrefs.HasKey("RateDate"));
			Assert.False(Opened("RateDialog"));
		}
	}
}
