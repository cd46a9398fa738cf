using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EndTests
{
	static GenerateLevel Level { get { return GenerateLevel.instance; } }

	// A story level file as another player would upload it, with its par.
	static JSONNode Upload(string path, int par)
	{
		JSONNode level = GameTests.StoryLevel(path);
		level["par"].AsInt = par;
		return level;
	}

	// Max uploads the levels through the game's own calls; pia (added by the test) logs in and
	// opens the first of them from the latest list, as its card does.
	static void PlayOnline(TestWorld world, params JSONNode[] levels)
	{
		world.Boot();
		world.UploadAs("max", levels);
		world.LogIn("pia");
		NetworkManager net = world.Network();
		JSONNode latest = world.Call<JSONNode>(net.LatestLevels(0, 10), a => net.OnLatestLevelsSuccess += a);
		JSONNode card = latest[latest.Count - 1];
		SaveManager.MakePlayingLevel = false;
		SaveManager.LevelData = new UploadData(card["id"].AsInt, card["username"].Value, card["userid"].AsInt, JSONNode.LoadFromBase64(card["file"].Value), "",
			card["par"].AsInt, card["score"].AsInt, card["record"].AsInt, card["plays"].AsInt, card["likes"].AsInt, false, false, true);
		SaveManager.LoadID = SaveManager.LevelData.levelid;
		SaveManager.LoadData = SaveManager.LevelData.json;
		SaveManager.TestingLevel = false;
		PersistantUI.instance.LoadScene("Game");
		Assert.True(world.WaitScene("Game"));
		GameTests.Ready();
	}

	// Wins the level (a painter at 1,1 one swipe from its drop) and waits for the end screen, its
	// banners and tutorials.
	static void Win()
	{
		GameTests.Swipe(GameTests.PainterAt(1, 1), 1, 0);
		Assert.True(Engine.RunUntil(() => Level.EndUI.activeSelf, 20f));
		Settle();
	}

	static void Settle()
	{
		Assert.True(Engine.RunUntil(() => TestWorld.Idle()
			&& TestWorld.Field<Coroutine>(PersistantUI.instance, "queueCoroutine") == null
			&& TestWorld.Field<ICollection>(PersistantUI.instance, "queue").Count == 0, 40f));
	}

	static tk2dUIItem Button(string name)
	{
		return Level.EndUI.transform.Find(name).GetComponent<tk2dUIItem>();
	}

	[Fact]
	public void WinningUploadsTheScoreAndTheRewardsComeAsBanners()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account pia = world.Server.AddUser("pia", "pw", "pia@example.com");
			PlayOnline(world, Upload("World1/level1", 2));
			GameTests.Swipe(GameTests.PainterAt(1, 1), 1, 0);
			Assert.True(Engine.RunUntil(() => PersistantUI.instance.EarnedDrops.activeSelf, 20f));
			Assert.Equal(world.Server.ClearDrops + world.Server.ParDrops, pia.Drops);
			Assert.Equal(pia.Drops, SaveManager.Drops);
			Assert.Equal(pia.Keys, SaveManager.Keys);
			Assert.True(Engine.RunUntil(() => PersistantUI.instance.EarnedKeys.activeSelf, 20f));
			Assert.True(Engine.RunUntil(() => PersistantUI.instance.MissionComplete.activeSelf, 20f));
			Assert.True(SaveManager.HasNewMissions);
			Settle();
			Assert.Equal(CuriousLocalization.GetLocalizedString("end/passed"), Level.EndUI.transform.Find("Title").GetComponent<Text>().text);
			Assert.Equal("1/2", Level.EndUI.transform.Find("Score").GetComponent<Text>().text);
		}
	}

	[Fact]
	public void ALevelUpThatUnlocksNothingShowsThenATapSkipsToTheNextBanner()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("pia", "pw", "pia@example.com").XP = 9990;
			PlayOnline(world, Upload("World1/level1", 1));
			GameTests.Swipe(GameTests.PainterAt(1, 1), 1, 0);
			Assert.True(Engine.RunUntil(() => PersistantUI.instance.LevelUp.activeSelf && !PersistantUI.instance.EarnedDrops.activeSelf, 30f));
			Assert.Equal(19, SaveManager.Level);
			Assert.False(PersistantUI.instance.LevelUp.transform.Find("Mechanic/Icon").GetComponent<Renderer>().enabled);
			Assert.False(tk2dUIManager.Instance.InputEnabled);
			// A tap skips to the next banner.
			Input.SetMouseButton(0, true);
			Engine.Step();
			Input.SetMouseButton(0, false);
			Assert.True(Engine.RunUntil(() => !PersistantUI.instance.LevelUp.activeSelf, 1f));
			Settle();
			Assert.DoesNotContain(Engine.Log, l => l.Contains("Exception"));
			Button("MenuButton").Press();
			Assert.True(world.WaitScene("Play"));
		}
	}

	[Fact]
	public void LikeAndFlagTakeTheServersAnswer()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("pia", "pw", "pia@example.com");
			PlayOnline(world, Upload("World1/level1", 1));
			Win();
			Button("LikeButton").Press();
			Assert.True(Engine.RunUntil(() => SaveManager.LevelData.liked, 10f));
			Assert.Equal(1, SaveManager.LevelData.likes);
			Assert.Equal("1", Level.EndUI.transform.Find("Info/Likes/Text").GetComponent<Text>().text);
			Button("FlagButton").Press();
			Assert.True(Engine.RunUntil(() => SaveManager.LevelData.flagged, 10f));
		}
	}

	[Fact]
	public void ShareOpensTheShareDialogForTheLevel()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("pia", "pw", "pia@example.com");
			PlayOnline(world, Upload("World1/level1", 1));
			Win();
			Button("ShareButton").Press();
			ShareDialogManager share = PersistantUI.instance.DialogAnchor.GetComponentInChildren<ShareDialogManager>();
			Assert.NotNull(share);
			Assert.Equal(SaveManager.LoadID, TestWorld.Field<int>(share, "shareid"));
		}
	}

	[Fact]
	public void ReplayPlaysTheSameLevelAgainAndMenuAfterTheRepeatWinGoesToPlay()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("pia", "pw", "pia@example.com");
			PlayOnline(world, Upload("World1/level1", 1));
			Win();
			Button("ReplayButton").Press();
			Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.FindAll(s => s == "Game").Count == 2, 20f));
			GameTests.Ready();
			Assert.False(Level.EndUI.activeSelf);
			Assert.NotNull(GameTests.PainterAt(1, 1));
			Assert.Equal(0, Level.TotalMoves);
			Win();
			Button("MenuButton").Press();
			Assert.True(world.WaitScene("Play"));
		}
	}

	[Fact]
	public void ShuffleSpendsAKeyOnAnotherPlayersLevel()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account pia = world.Server.AddUser("pia", "pw", "pia@example.com");
			PlayOnline(world, Upload("World1/level1", 1), Upload("World1/level2", 2));
			int played = SaveManager.LoadID;
			Win();
			int keys = pia.Keys;
			Button("ShuffleButton").Press();
			Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.FindAll(s => s == "Game").Count == 2, 20f));
			Assert.Equal(keys - world.Server.RandomCost, pia.Keys);
			Assert.Equal(pia.Keys, SaveManager.Keys);
			Assert.NotEqual(played, SaveManager.LoadID);
			GameTests.Ready();
			Assert.Equal(6, Level.levelJSON["width"].AsInt);
		}
	}

	[Fact]
	public void ShuffleWithoutEnoughKeysOffersToBuyKeys()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account pia = world.Server.AddUser("pia", "pw", "pia@example.com");
			world.Server.RandomCost = 50;
			PlayOnline(world, Upload("World1/level1", 1), Upload("World1/level2", 2));
			Win();
			int keys = pia.Keys;
			Button("ShuffleButton").Press();
			Assert.True(Engine.RunUntil(() => PersistantUI.instance.DialogAnchor.GetComponentInChildren<PurchaseKeyDialogManager>() != null, 10f));
			Assert.Equal(CuriousLocalization.GetLocalizedString("purchase/random-level"), PersistantUI.instance.DialogAnchor.Find("PurchaseKeyDialog/Dialog/Body").GetComponent<Text>().text);
			Assert.Equal(keys, pia.Keys);
			Assert.True(tk2dUIManager.Instance.InputEnabled);
		}
	}
}
