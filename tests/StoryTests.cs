/*
 * Follows story mode from Title's Story button into the Game scene's level map. It covers playing
 * a level and moving on, opening a key barrier by dragging the keycard, and being offered keys
 * when short of them. EnterStory waits until the map menu is open over the template level. Save
 * builds a cloud save that places the player on a given level with the intro seen, and it is set
 * on the server account before login so the game loads it.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryTests
{
	static GenerateLevel Level { get { return GenerateLevel.instance; } }

	static StoryLevelSelect Map { get { return StoryLevelSelect.instance; } }

	// The player logs in and takes Title's Story entry to the level map.
	static void EnterStory(TestWorld world)
	{
		world.EnterTitle("pia", "pw");
		// Waits for input after the Title entrance, so the Story press is not lost.
		Assert.True(Engine.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 10f));
		System.Array.Find(TitleUIManager.instance.items, i => i.name == "StoryButton").Press();
		Assert.True(world.WaitScene("Game"));
		GameTests.Ready();
		Assert.True(Map.GetMenuOpen());
		// Until a level is chosen, the template level is loaded behind the map.
		Assert.Equal("level_template", Level.levelJSON["name"].Value);
	}

	// A save that has seen the map's intro and stands on the given level.
	static string Save(int level)
	{
		// Only the level number varies; it is joined into savedstory as a JSON number.
		return "{\"form\":\"sphere\",\"theme\":\"FF8000FF\",\"savedstory\":" + level + ",\"tutorials\":[\"story-intro\"]}";
	}

	[Fact]
	public void StoryPlaysTheChosenLevelThenGoesOnToTheNext()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account pia = world.Server.AddUser("pia", "pw", "pia@example.com");
			EnterStory(world);
			Assert.Equal(1, Map.GetCurrentLevel());
			Map.screenItem.Press();
			GameTests.Ready();
			Assert.Equal("level1", Level.levelJSON["name"].Value);
			Assert.False(Map.GetMenuOpen());
			GameTests.Swipe(GameTests.PainterAt(1, 1), 1, 0);
			// The next level loading shows level1 was won; 40 seconds cover the win sequence.
			Assert.True(Engine.RunUntil(() => Level.levelJSON["name"].Value == "level2", 40f));
			Assert.True(SaveManager.CheckCompletedStoryLevel("level1"));
			// The server's copy of the save lists level1 under completedstorylevels.
			Assert.NotNull(JsonNode.Parse(pia.Save)["completedstorylevels"]["level1"]);
			Assert.Equal(world.Server.StoryDrops, pia.Drops);
			Assert.Equal(2, Map.GetCurrentLevel());
		}
	}

	[Fact]
	public void DraggingTheKeycardUpSpendsKeysAndOpensTheBarrier()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account pia = world.Server.AddUser("pia", "pw", "pia@example.com");
			pia.Save = Save(8);
			EnterStory(world);
			Assert.Equal(8, Map.GetCurrentLevel());
			Assert.True(Map.insertKeyText.gameObject.activeSelf);
			// Dragging works only once the keycard's collider is enabled.
			Assert.True(Engine.RunUntil(() => Map.keycard.GetComponent<Collider2D>().enabled, 5f));
			int keys = pia.Keys;
			// Moving the pointer from y 200 to y 700 between Down and Release drags the card up.
			Input.SetMousePosition(new Vector3(540f, 200f, 0f));
			Map.keycardItem.Down();
			Engine.Run(0.1f);
			Input.SetMousePosition(new Vector3(540f, 700f, 0f));
			Engine.Run(0.2f);
			Map.keycardItem.Release();
			Assert.True(Engine.RunUntil(() => SaveManager.GetStoryBarrierUnlocked("barrier-world2"), 10f));
			// Both balances fall by the barrier's cost as SaveManager reads it.
			Assert.Equal(keys - SaveManager.GetJSONStoryBarrierCost("barrier-world2"), pia.Keys);
			Assert.Equal(pia.Keys, SaveManager.Keys);
			// The spend banner's card slides 150 to the left here (its anchors stand at 0): one arrow.
			int arrows = 0;
			Assert.True(Engine.RunUntil(() =>
			{
				// Keeps the largest count of Arrow children seen while the banner runs.
				arrows = Mathf.Max(arrows, PersistantUI.instance.SpendKeys.transform.Cast<Transform>().Count(t => t.name == "Arrow"));
				// The wait ends when the level text is back and input is on again.
				return Map.levelText.gameObject.activeSelf && tk2dUIManager.Instance.InputEnabled;
			}, 20f));
			Assert.Equal(1, arrows);
			Map.screenItem.Press();
			Assert.True(Engine.RunUntil(() => Level.levelJSON["name"].Value == "level8", 10f));
		}
	}

	[Fact]
	public void ABarrierWithoutEnoughKeysOffersToBuyKeys()
	{
		using (TestWorld world = new TestWorld())
		{
			LevelServer.Account pia = world.Server.AddUser("pia", "pw", "pia@example.com");
			pia.Save = Save(8);
			pia.Keys = 0;
			EnterStory(world);
			// Substring(1) drops the text's first character before the comparison.
			Assert.Equal(CuriousLocalization.GetLocalizedString("story/keys-needed"), Map.insertKeyText.text.Substring(1));
			Map.screenItem.Press();
			// With zero keys, pressing the screen opens the purchase dialog with the barrier text
			// instead of a level.
			Assert.NotNull(PersistantUI.instance.DialogAnchor.GetComponentInChildren<PurchaseKeyDialogManager>());
			Assert.Equal(CuriousLocalization.GetLocalizedString("purchase/barrier"), PersistantUI.instance.DialogAnchor.Find("PurchaseKeyDialog/Dialog/Body").GetComponent<Text>().text);
			Engine.Run(1f);
			// A second later the template level is still loaded and the barrier is still locked.
			Assert.Equal("level_template", Level.levelJSON["name"].Value);
			Assert.False(SaveManager.GetStoryBarrierUnlocked("barrier-world2"));
		}
	}
}
