using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using SimpleJSON;

public struct UnlockedItem {
	public string category;
	public string key;
	public JSONNode value;

	public UnlockedItem(string _category = "", string _key = "", JSONNode _value = null) {
		category = _category;
		key = _key;
		value = _value;
	}
}

public struct StoryData {
	public JSONNode levelJSON;
	public int world;

	public StoryData(JSONNode _levelJSON, int _world) {
		levelJSON = _levelJSON;
		world = _world;
	}
}

public struct HeightData {
	public float startHeight;
	public float endHeight;

	public HeightData(float _startHeight, float _endHeight) {
		startHeight = _startHeight;
		endHeight = _endHeight;
	}
}

public struct AchievementData {
	public int current;
	public bool unlocked;

	public AchievementData(int _current, bool _unlocked) {
		current = _current;
		unlocked = _unlocked;
	}
}

public class SaveManager {
    #region VARIABLES

    public const bool IgnoreLevelCheck = false;
    public const bool IAPEnabled = true;
    public const bool NetworkDebugLogs = false;

    public const string Version = "1.0.3";
    public const int BuildNumber = 35;
    public static int ClientVersion = 1;
    public const string StoreIOS = "https://itunes.apple.com/us/app/keynote/id1171418786?mt=8";
    public const string StoreAndroid = "https://play.google.com/store/apps/details?id=com.minotia.smooshlabs";

    public const int TotalWorlds = 5;
	public static Color[] GameColors = new Color[] {
		Color.white,
		CuriousUtilities.GetRGBColor(252, 98, 62),
		CuriousUtilities.GetRGBColor(93, 223, 215),
		CuriousUtilities.GetRGBColor(255, 226, 86),
		CuriousUtilities.GetRGBColor(255, 157, 42),
		CuriousUtilities.GetRGBColor(174, 239, 92),
		CuriousUtilities.GetRGBColor(196, 131, 234),
		CuriousUtilities.GetRGBColor(66, 66, 66)
	};

	public static Color[] ThemeColors = new Color[] {
		CuriousUtilities.GetRGBColor(252, 98, 62),
		CuriousUtilities.GetRGBColor(255, 157, 42),
		CuriousUtilities.GetRGBColor(255, 226, 86),
		CuriousUtilities.GetRGBColor(174, 239, 92),
		CuriousUtilities.GetRGBColor(93, 223, 215),
		CuriousUtilities.GetRGBColor(196, 131, 234),
		CuriousUtilities.GetRGBColor(255, 112, 223),
	};

    public const int MechanicBlocks = 4; //Only the "MechanicBlocks" amount of blocks will show in the Editor/Tutorial

    public const int BlockFloor = 0;
    public const int BlockPainter = 1;
    public const int BlockExit = 2;
    public const int BlockWall = 3;
    public const int BlockDown = 4;
    public const int BlockUp = 5;
    public const int BlockUpDown = 6;
    public const int BlockSeesaw = 7;
    public const int BlockTarpit = 8;
    public const int BlockTeleporter = 9;
	public const int BlockRebound = 10;
	public const int BlockBoost = 11;
	public const int BlockPaintGrate = 12;
	public const int BlockFlipFlop = 13;
	public const int BlockPusher = 14;
    public const int BlockPather = 15;
    public const int BlockPatrol = 16;
    public const int BlockBreakaway = 17;
    public const int BlockLaser = 18;
	public static List<int> OptionBlocks = new List<int> {
		BlockSeesaw,
		BlockRebound,
		BlockBoost,
		BlockPaintGrate,
		BlockFlipFlop,
        BlockPather,
        BlockPatrol,
        BlockLaser
	};

	public static Dictionary<string, HeightData> heightData = new Dictionary<string, HeightData>() {
		{ "Painter", new HeightData(0.01f, 1f) },
		{ "Exit", new HeightData(-0.5f, -0.5f) },
		{ "Wall", new HeightData(0.01f, 1f) },
		{ "BlockerDown", new HeightData(0.01f, 1f) },
		{ "BlockerUp", new HeightData(0.01f, 0.01f) },
		{ "BlockerUpDown", new HeightData(0.01f, 1f) },
		{ "Seesaw", new HeightData(0.01f, 1f) },
		{ "Tarpit", new HeightData(-0.5f, -0.5f) },
		{ "Teleporter", new HeightData(0.01f, 0.75f) },
		{ "Rebound", new HeightData(0.01f, 1f) },
		{ "Boost", new HeightData(0f, 0f) },
		{ "PaintGrate", new HeightData(0f, 0f) },
		{ "FlipFlop", new HeightData(0.01f, 1f) },
		{ "Pusher", new HeightData(0.01f, 1f) },
        { "Pather", new HeightData(0.01f, 1f) },
        { "Patrol", new HeightData(0.01f, 1f) },
        { "Breakaway", new HeightData(-0.5f, -0.5f) },
        { "Laser", new HeightData(0.01f, 0.5f) }
    };

	public static Dictionary<int, string> gifData = new Dictionary<int, string>() {
		{ BlockUpDown, "2way" },
		{ BlockBoost, "boost" },
        { BlockBreakaway, "breakaway" },
		{ BlockDown, "down" },
		{ BlockFlipFlop, "flipflop" },
		{ BlockPaintGrate, "grate" },
        { BlockLaser, "laser" },
		{ BlockPather, "path" },
        { BlockPatrol, "patrol" },
		{ BlockTarpit, "pit" },
		{ BlockPusher, "push" },
        { BlockRebound, "rebound" },
		{ BlockSeesaw, "seesaw" },
		{ BlockTeleporter, "teleporter" },
        { BlockUp, "up" },
    };

    /// <summary>
    /// Keeps track of the highest level possible for the player.
    /// </summary>
    public static int MaxLevel = 0;

    /// <summary>
    /// Keeps track of the highest currency possible for the player.
    /// </summary>
    public static int MaxCurrency = 0;

    #endregion

    static JSONNode loadedJSON;

	/// <summary>
	/// Throws for a name not in heightData. Only the start height is used.
	/// </summary>
	public static float GetHeight(string blockName) {
		return heightData[blockName].startHeight;
	}

	#region UPDATE LEVEL DATA
	public static UploadData LevelData;
	public static int LoadID = 0;
	public static JSONNode LoadData;
    public static int LoadWorld = 0;

	public static bool TestingLevel = false;
	public static bool MakePlayingLevel = false;
	public static bool StoryPlayingLevel = false;
    #endregion

    #region UPDATE GAME DATA
    public static bool HasNewMissions = false;
	public static bool HasNewShared = false;
	public static bool DidLazloWelcome = false;
	public static bool IsOutdated = false;
	public static int LazloReactionCount = 0;
	#endregion

	#region CLIENT DATA
	public static bool DidGuestShopConfirm = false;
	public static bool DidGuestMakeConfirm = false;
	public static bool DidSeeSplash = false;
	#endregion

	#region GAME DATA
	/// <summary>
	/// Static fields initialise in textual order, so this must stay below ThemeColors. Index 2
	/// matches the default restored by ResetGame.
	/// </summary>
	public static Color ThemeColor = ThemeColors[2];
	public static string Form = "sphere";
	public static string Decal = "blank";
	public static int SavedStory;
	public static int SavedTab;
	public static int Drops;
    public static int Keys;
    public static int Level;
	public static int XP;
    public static Dictionary<int, int> Blocks = new Dictionary<int, int>() {
        { BlockDown, 0 },
        { BlockUp, 0 },
        { BlockUpDown, 0 },
        { BlockSeesaw, 0 },
        { BlockTarpit, 0 },
        { BlockTeleporter, 0 },
		{ BlockRebound, 0 },
		{ BlockBoost, 0 },
		{ BlockPaintGrate, 0 },
		{ BlockFlipFlop, 0 },
		{ BlockPusher, 0 },
		{ BlockPather, 0 },
		{ BlockPatrol, 0 },
		{ BlockBreakaway, 0 },
        { BlockLaser, 0 }
    };
    public static List<string> PurchasedForms = new List<string> { "sphere" };
    public static List<string> PurchasedDecals = new List<string> { "blank" };
    public static List<string> ShopItemsViewed = new List<string> { "blank", "sphere" };
    public static List<string> ShareFriends = new List<string>();
    public static List<string> Tutorials = new List<string>();
	public static List<string> StoryBarriersUnlocked = new List<string>();
	public static Dictionary<string, AchievementData> Achievements = new Dictionary<string, AchievementData>();
	public static Dictionary<string, int> CompletedStoryLevels = new Dictionary<string, int>();
	#endregion

	#region UPDATE CLIENT | JSON
	/// <summary>
	/// Updates a list of blocks.
	/// </summary>
	/// <param name="json"></param>
	public static void UpdateGameBlocks(JSONNode json) {
		foreach (JSONNode child in json["blocks"].Childs) {
			// Merges into Blocks, so types not listed keep their amounts.
			Blocks[child["type"].AsInt] = child["amount"].AsInt;
		}
	}

	/// <summary>
	/// Updates the current form. Also updates the purchased forms and achievements.
	/// </summary>
	/// <param name="json"></param>
	public static void UpdateGameForm(JSONNode json) {
		Form = json["form"].Value;

		PurchasedForms = new List<string>();
		foreach (JSONNode item in json["purchasedforms"].Childs) {
			PurchasedForms.Add(item.Value);
		}

		// Count less one, so the single entry seeded by ResetGame is not counted. An empty list
		// stores -1 for an id not yet present.
		SetAchievement("achievement17", PurchasedForms.Count - 1, true);
		SetAchievement("achievement18", PurchasedForms.Count - 1, true);
	}

	/// <summary>
	/// Updates the current decal. Also updates the purchased decals and achievements.
	/// </summary>
	/// <param name="json"></param>
	public static void UpdateGameDecal(JSONNode json) {
		Decal = json["decal"].Value;
		
		PurchasedDecals = new List<string>();
		foreach (JSONNode item in json["purchaseddecals"].Childs) {
			PurchasedDecals.Add(item.Value);
		}

		SetAchievement("achievement15", PurchasedDecals.Count - 1, true);
		SetAchievement("achievement16", PurchasedDecals.Count - 1, true);
	}

	/// <summary>
	/// Adds an item that the player has viewed the NEW! text over.
	/// </summary>
	/// <param name="item"></param>
	public static void AddShopItemViewed(string item) {
		if (!ShopItemsViewed.Contains(item)) {
			ShopItemsViewed.Add(item);
		}
	}

	/// <summary>
	/// Returns whether the item has been viewed or not.
	/// </summary>
	/// <param name="item"></param>
	public static bool GetShopItemViewed(string item) {
		return ShopItemsViewed.Contains(item);
	}

	/// <summary>
	/// Saves a list of the player's cloud friends.
	/// </summary>
	/// <param name="value"></param>
	public static void UpdateFriends(List<string> value) {
		// Stores the caller's list itself, so later changes to that list show up here.
		ShareFriends = value;
	}

	/// <summary>
	/// Returns a list of the player's cloud friends.
	/// </summary>
	public static List<string> GetFriends() {
		return ShareFriends;
	}

	/// <summary>
	/// Adds a tutorial to the list of completed tutorials.
	/// </summary>
	/// <param name="value"></param>
	public static void AddTutorialSeen(string value) {
		if (!Tutorials.Contains(value)) {
			Tutorials.Add(value);
		}
	}

	/// <summary>
	/// Returns whether the player has seen this tutorial or not.
	/// </summary>
	/// <param name="value"></param>
	public static bool CheckTutorialSeen(string value) {
		return Tutorials.Contains(value);
	}

	/// <summary>
	/// Returns if the player has completed this story level to get to the next barrier.
	/// </summary>
	/// <param name="value"></param>
	/// <returns></returns>
	public static bool GetStoryBarrierUnlocked(string value) {
		return StoryBarriersUnlocked.Contains(value);
	}

	/// <summary>
	/// Loads all of the story barriers the player has unlocked.
	/// </summary>
	public static void UpdateStoryBarriers(JSONNode json) {
		StoryBarriersUnlocked = new List<string>();
		foreach (JSONNode item in json["barriers"].Childs) {
			StoryBarriersUnlocked.Add(item.Value);
		}
	}

	/// <summary>
	/// Updates the value for the achievement. Each achievement will check to see if it has been unlocked and alert the player.
	/// </summary>
	/// <param name="id"></param>
	/// <param name="value"></param>
	/// <param name="isHigherOnly">If the value can only be higher than the current number. Used for achievements that should always be higher than, like the ones that count the number of levels completed.</param>
	public static void SetAchievement(string id, int value, bool isHigherOnly) {
		if (Achievements.ContainsKey(id)) {
			// AchievementData is a struct, so this is a copy and must be written back below for
			// the change to stick.
			AchievementData data = Achievements[id];
			if (isHigherOnly) {
				if (value > data.current) {
					data.current = value;
				}
			}
			else {
				data.current = value;
			}
			Achievements[id] = data;
		}
		else {
			// A new id stores the value as given, even when isHigherOnly is set, and starts
			// locked.
			Achievements.Add(id, new AchievementData(value, false));
		}

		CheckAchievementsEarned();
	}

	/// <summary>
	/// Updates the value for the achievement. The added value is added to the current value. Each achievement will check to see if it has been unlocked and alert the player.
	/// </summary>
	/// <param name="id"></param>
	/// <param name="added"></param>
	public static void UpdateAchievement(string id, int added) {
		if (Achievements.ContainsKey(id)) {
			AchievementData data = Achievements[id];
			data.current += added;
			Achievements[id] = data;
		}
		else {
			Achievements.Add(id, new AchievementData(added, false));
		}

		CheckAchievementsEarned();
	}

	/// <summary>
	/// Sets the level achievement.
	/// </summary>
	public static void UpdateProfileAchievements() {
		SetAchievement("achievement20", Level, true);
	}

	/// <summary>
	/// Loops through the achievements to check if any is full at 100%, becoming unlocked. The unlocked value makes it only true once.
	/// </summary>
	static void CheckAchievementsEarned() {
		// The achievements file is loaded and parsed again on every call, and every achievement
		// change calls this.
		TextAsset asset = Resources.Load("achievements") as TextAsset;
		JSONClass json = JSON.Parse(asset.text) as JSONClass;

		// The keys are copied first because writing Achievements[key] inside the loop would change
		// the dictionary being enumerated and throw.
		List<string> keys = Achievements.Keys.ToList();
		foreach (string key in keys) {
			AchievementData data = Achievements[key];

			// The progress ratio is current over the file's req, clamped to 0..1 below, so
			// overshooting the requirement still counts as exactly full.
			float value = data.current / json[key]["req"].AsFloat;

			if (value <= 0) {
				value = 0;
			}
			if (value >= 1) {
				value = 1;
			}

			// The unlocked flag makes the alert fire once per achievement, even though progress
			// stays at 1 on later checks.
			if (value >= 1f && !data.unlocked) {
				data.unlocked = true;

				JSONNode node = CuriousLocalization.GetLocalizedJSONNode("achievements", json[key]["id"].AsInt);
				PersistantUI.instance.AddAchievementQueue(node["title"].Value.ToUpper(), node["body"].Value);
			}

			Achievements[key] = data;
		}
	}

	/// <summary>
	/// Called by the Achievements screen to get the percent value of the requested achievement.
	/// </summary>
	/// <param name="id"></param>
	public static float CheckAchievement(string id) {
		TextAsset asset = Resources.Load("achievements") as TextAsset;
		JSONClass json = JSON.Parse(asset.text) as JSONClass;

		float value = 0;
		// An achievement with no recorded progress reports 0.
		if (Achievements.ContainsKey(id)) {
			value = Achievements[id].current / json[id]["req"].AsFloat;
		}

		if (value <= 0) {
			value = 0;
		}
		if (value >= 1) {
			value = 1;
		}

		return value;
	}

	/// <summary>
	/// Loads the list of completed story Levels. This is also used to update achievements.
	/// </summary>
	/// <param name="json"></param>
	public static void LoadCompletedStoryLevels(JSONNode json) {
		CompletedStoryLevels = new Dictionary<string, int>();
		JSONClass jsonClass = json["completedstorylevels"] as JSONClass;
		if (jsonClass != null) {
			foreach (string child in jsonClass.GetChilds().Keys) {
				CompletedStoryLevels.Add(child, jsonClass[child]["score"].AsInt);
			}
		}

		SetAchievement("achievement10", CompletedStoryLevels.Count, true);
		SetAchievement("achievement11", CompletedStoryLevels.Count, true);
		SetAchievement("achievement12", CompletedStoryLevels.Count, true);
		SetAchievement("achievement13", CompletedStoryLevels.Count, true);
		SetAchievement("achievement14", CompletedStoryLevels.Count, true);
	}

	/// <summary>
	/// Returns whether the player has completed this story level or not.
	/// </summary>
	/// <param name="level"></param>
	public static bool CheckCompletedStoryLevel(string level) {
		return CompletedStoryLevels.ContainsKey(level);
	}
	#endregion

	#region FETCH LEVEL DATA
	/// <summary>
	/// When the playing level is over, this is called to fetch data based off of the current level name.
	/// </summary>
	/// <param name="levelname"></param>
	public static StoryData GetNextStoryLevel(string levelname) {
		bool lookingForNext = false;
		// A null or empty name makes the very first file of world 1 the result.
		if (string.IsNullOrEmpty(levelname)) {
			lookingForNext = true;
		}

		for (int i = 1; i <= TotalWorlds; i++) {
			// Files are sorted by the number in their name, so level10 comes after level9. A file
			// whose name does not reduce to an integer makes int.Parse throw.
			TextAsset[] files = Resources.LoadAll<TextAsset>("Levels/World" + i).OrderBy(x => int.Parse(x.name.Replace("level", string.Empty).Replace(".json", string.Empty))).ToArray();

			foreach (TextAsset file in files) {
				if (file.name == levelname) {
					lookingForNext = true;
				}
				else {
					if (lookingForNext) {
						Stream stream = new MemoryStream(file.bytes);
						JSONNode json = JSONNode.LoadFromStream(stream);
						// The search runs across worlds, so the last level of one world leads to
						// the first of the next.
						return new StoryData(json, i);
					}
				}
			}
		}

		// Returned when the name is not found or is the last level of the last world.
		return new StoryData(null, 0);
	}
	#endregion

	#region HARD SAVE
	/// <summary>
	/// Loads all the data from the saved json.
	/// </summary>
	/// <param name="json"></param>
	public static void LoadGame(JSONNode json) {
		ThemeColor = CuriousUtilities.HexToColor(json["theme"].Value);
		Form = json["form"].Value;
        Decal = json["decal"].Value;
		SavedStory = json["savedstory"].AsInt;
		SavedTab = json["savedtab"].AsInt;
        
		// Blocks is merged, not replaced. Types missing from the json keep their current amounts.
		// The type is read from each child, not from its key.
		foreach (JSONNode child in json["blocks"].Childs) {
			Blocks[child["type"].AsInt] = child["amount"].AsInt;
		}

		// The lists are replaced outright, so a field absent from the json leaves its list empty
		// rather than holding the ResetGame defaults.
		PurchasedForms = new List<string>();
		foreach (JSONNode item in json["purchasedforms"].Childs) {
			PurchasedForms.Add(item.Value);
		}
		PurchasedDecals = new List<string>();
		foreach (JSONNode item in json["purchaseddecals"].Childs) {
			PurchasedDecals.Add(item.Value);
		}
		ShopItemsViewed = new List<string>();
		foreach (JSONNode item in json["shopitemsviewed"].Childs) {
			ShopItemsViewed.Add(item.Value);
		}
		ShareFriends = new List<string>();
		foreach (JSONNode item in json["sharefriends"].Childs) {
			ShareFriends.Add(item.Value);
		}
		Tutorials = new List<string>();
		foreach (JSONNode item in json["tutorials"].Childs) {
			Tutorials.Add(item.Value);
		}
		StoryBarriersUnlocked = new List<string>();
		foreach (JSONNode item in json["barriers"].Childs) {
			StoryBarriersUnlocked.Add(item.Value);
		}
		Achievements = new Dictionary<string, AchievementData>();
		JSONClass achievementsJSON = json["achievements"] as JSONClass;
		if (achievementsJSON != null) {
			foreach (string child in achievementsJSON.GetChilds().Keys) {
				Achievements.Add(child, new AchievementData(achievementsJSON[child]["current"].AsInt, achievementsJSON[child]["unlocked"].AsBool));
			}
		}
		// This must run after Achievements is rebuilt above, or the story counts it sets would be
		// wiped.
		LoadCompletedStoryLevels(json);
	}

	/// <summary>
	/// Clears the remembered login so the next launch does not reuse it.
	/// </summary>
	public static void ResetLoginSaved() {
		PlayerPrefs.SetString("lastUsername", string.Empty);
		PlayerPrefs.SetString("lastPassword", string.Empty);
		PlayerPrefs.SetString("lastIV", string.Empty);
	}

	/// <summary>
	/// Saves all of the game data to be used in the next launch.
	/// </summary>
	public static void SaveGame() {
		// Achievement counts are refreshed before serialising so the saved record carries the
		// current values.
		SetAchievement("achievement10", CompletedStoryLevels.Count, true);
		SetAchievement("achievement11", CompletedStoryLevels.Count, true);
		SetAchievement("achievement12", CompletedStoryLevels.Count, true);
		SetAchievement("achievement13", CompletedStoryLevels.Count, true);
		SetAchievement("achievement14", CompletedStoryLevels.Count, true);
		SetAchievement("achievement15", PurchasedDecals.Count - 1, true);
		SetAchievement("achievement16", PurchasedDecals.Count - 1, true);
		SetAchievement("achievement17", PurchasedForms.Count - 1, true);
		SetAchievement("achievement18", PurchasedForms.Count - 1, true);

		JSONClass json = new JSONClass();
		json["theme"] = CuriousUtilities.ColorToHex(ThemeColor);
		json["form"] = Form;
        json["decal"] = Decal;
		json["savedstory"].AsInt = SavedStory;
		json["savedtab"].AsInt = SavedTab;

		foreach (KeyValuePair<int, int> pair in Blocks) {
			JSONClass child = new JSONClass();
			child["type"].AsInt = pair.Key;
			child["amount"].AsInt = pair.Value;
			// Each block is keyed by its type as a string and also stores the type inside, which
			// is the field LoadGame reads back.
			json["blocks"].Add(pair.Key.ToString(), child);
		}
		foreach (string item in PurchasedForms) {
			// Index -1 appends to the array. An empty list writes no key at all, which LoadGame
			// reads back as an empty list.
			json["purchasedforms"][-1] = item;
		}
		foreach (string item in PurchasedDecals) {
			json["purchaseddecals"][-1] = item;
		}
		foreach (string item in ShopItemsViewed) {
			json["shopitemsviewed"][-1] = item;
		}
		foreach (string item in ShareFriends) {
			json["sharefriends"][-1] = item;
		}
		foreach (string item in Tutorials) {
			json["tutorials"][-1] = item;
		}
		foreach (string item in StoryBarriersUnlocked) {
			json["barriers"][-1] = item;
		}
		foreach (KeyValuePair<string, AchievementData> pair in Achievements) {
			JSONClass child = new JSONClass();
			child["current"].AsInt = pair.Value.current;
			child["unlocked"].AsBool = pair.Value.unlocked;
			json["achievements"].Add(pair.Key, child);
		}
		foreach (KeyValuePair<string, int> pair in CompletedStoryLevels) {
			JSONClass child = new JSONClass();
			child["score"].AsInt = pair.Value;
			json["completedstorylevels"].Add(pair.Key, child);
		}

		// Saving ends here with no local copy written, and it needs NetworkManager.instance to
		// exist.
		NetworkManager.instance.StartCoroutine(NetworkManager.instance.CloudSave(json));
	}

	/// <summary>
	/// Resets all of the save data to their default. This is used when a user logs out and logs into a different account.
	/// </summary>
	public static void ResetGame() {
		ThemeColor = ThemeColors[2];
		Form = "sphere";
		Decal = "blank";
		// SavedStory starts at 1 and Keys at 5, unlike the field initialisers, which leave both at
		// 0.
		SavedStory = 1;
		SavedTab = 0;
        Drops = 0;
        Keys = 5;
        Level = 0;
		XP = 0;
        // The counted types are 4 to 18, matching BlockDown through BlockLaser. A new block type
        // needs an entry here and in the initialiser above.
        Blocks = new Dictionary<int, int>() {
            { BlockDown, 0 },
			{ BlockUp, 0 },
			{ BlockUpDown, 0 },
			{ BlockSeesaw, 0 },
			{ BlockTarpit, 0 },
			{ BlockTeleporter, 0 },
			{ BlockRebound, 0 },
			{ BlockBoost, 0 },
			{ BlockPaintGrate, 0 },
			{ BlockFlipFlop, 0 },
			{ BlockPusher, 0 },
            { BlockPather, 0 },
            { BlockPatrol, 0 },
            { BlockBreakaway, 0 },
            { BlockLaser, 0 }
        };
        PurchasedForms = new List<string> { "sphere" };
        PurchasedDecals = new List<string> { "blank" };
        ShopItemsViewed = new List<string> { "blank", "sphere" };
        ShareFriends = new List<string>();
        Tutorials = new List<string>();
		StoryBarriersUnlocked = new List<string>();
		Achievements = new Dictionary<string, AchievementData>();
		CompletedStoryLevels = new Dictionary<string, int>();
    }
    #endregion

    #region JSON LOADING
    /// <summary>
    /// The items file is parsed once and cached for the rest of the session.
    /// </summary>
    static void LoadJSON() {
        if (loadedJSON != null) {
            return;
        }

        TextAsset asset = Resources.Load("items") as TextAsset;
        loadedJSON = JSON.Parse(asset.text);
    }

	/// <summary>
	/// Returns just one category from the items JSON.
	/// </summary>
	/// <param name="section"></param>
	public static JSONClass GetJSONData(string section) {
		LoadJSON();
		return loadedJSON[section] as JSONClass;
	}

	/// <summary>
	/// Returns the cost for this story item.
	/// </summary>
	/// <param name="value"></param>
	public static int GetJSONStoryBarrierCost(string value) {
		LoadJSON();
		JSONClass jsonClass = loadedJSON["Story"] as JSONClass;
		foreach (KeyValuePair<string, JSONNode> child in jsonClass.GetChilds()) {
			if (child.Key == value) {
				return child.Value["cost"].AsInt;
			}
		}
		// 0 is also returned for an unknown barrier, which looks the same as a free one.
		return 0;
	}

	/// <summary>
	/// Returns the level this Mechanic is unlocked at.
	/// </summary>
	public static int GetJSONMechanicLevel(int block) {
        LoadJSON();
        JSONClass jsonClass = loadedJSON["Mechanics"] as JSONClass;
        foreach (KeyValuePair<string, JSONNode> child in jsonClass.GetChilds()) {
            if (child.Value["block"].AsInt == block) {
                return child.Value["level"].AsInt;
            }
        }
        // 0 is returned when no mechanic has this block.
        return 0;
    }

    /// <summary>
    /// Returns the image name to display when removing this Mechanic from the Tutorial level.
    /// </summary>
    public static string GetJSONMechanicImage(int block) {
        LoadJSON();
        JSONClass jsonClass = loadedJSON["Mechanics"] as JSONClass;
        foreach (KeyValuePair<string, JSONNode> child in jsonClass.GetChilds()) {
            // Entries without a block field are skipped rather than read as block 0.
            if (child.Value["block"] != null && child.Value["block"].AsInt == block) {
                return child.Key;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns an item that is unlocked at this level.
    /// </summary>
    /// <param name="level"></param>
    public static UnlockedItem GetJSONUnlockedItem(int level) {
        LoadJSON();
        JSONClass jsonClass = loadedJSON as JSONClass;
        // Only the first match in file order is returned, so a second item at the same level is
        // never reported here.
        foreach (KeyValuePair<string, JSONNode> child in jsonClass.GetChilds()) {
            JSONClass categoryClass = child.Value as JSONClass;
            // Every top-level entry of items must be an object, or categoryClass is null and this
            // throws.
            foreach (KeyValuePair<string, JSONNode> grandchild in categoryClass.GetChilds()) {
                if (grandchild.Value["level"] != null && grandchild.Value["level"].AsInt == level) {
                    return new UnlockedItem(child.Key, grandchild.Key, grandchild.Value);
                }
            }
        }
        // A parameterless new on a struct bypasses the constructor with optional arguments, so
        // category, key and value are all null here, not empty strings.
        return new UnlockedItem();
    }

    /// <summary>
    /// Returns every unlocked item since starting the game at level zero.
    /// </summary>
    /// <param name="level"></param>
    public static List<UnlockedItem> GetJSONAllUnlockedItems(int level) {
		return GetJSONAllUnlockedItemsInCategory(level, string.Empty);
	}

	/// <summary>
	/// Returns every unlocked item in the category while starting the game at level zero.
	/// </summary>
	/// <param name="level"></param>
	/// <param name="category"></param>
	/// <returns></returns>
	public static List<UnlockedItem> GetJSONAllUnlockedItemsInCategory(int level, string category) {
		LoadJSON();

		List<UnlockedItem> unlockedItems = new List<UnlockedItem>();
		JSONClass jsonClass = loadedJSON as JSONClass;
		foreach (KeyValuePair<string, JSONNode> child in jsonClass.GetChilds()) {
			//Not looking for this item? Skip
			if (!string.IsNullOrEmpty(category) && child.Key != category) {
				continue;
			}
			//Loop through all unlocked items for this category.
			JSONClass categoryClass = child.Value as JSONClass;
			foreach (KeyValuePair<string, JSONNode> grandchild in categoryClass.GetChilds()) {
				// The comparison is inclusive, so items unlocked exactly at this level are
				// included.
				if (grandchild.Value["level"] != null && grandchild.Value["level"].AsInt <= level) {
					unlockedItems.Add(new UnlockedItem(child.Key, grandchild.Key, grandchild.Value));
				}
			}
		}
		return unlockedItems;
	}
	#endregion

	#region LEVEL HELPERS
	/// <summary>
	/// Threshold for a level is 100 × (level + 1) + (5 × level)². Level 0 gives 100, level 1 gives
	/// 200 + 25 = 225, level 2 gives 300 + 100 = 400, and level 3 gives 400 + 225 = 625. Any
	/// negative level gives 0.
	/// </summary>
	public static int GetLevelXP(int level) {
		if (level < 0) {
			return 0; //Failsafe
		}
		return Mathf.RoundToInt(100.0f * (level + 1) + Mathf.Pow(5 * level, 2));
	}

	/// <summary>
	/// Returns the first level whose threshold reaches xp. For example, 150 xp passes 100 (level 0)
	/// but not 225 (level 1), so it returns 1, and exactly 100 xp returns 0. Zero or negative xp
	/// returns -1, because the first pass checks GetLevelXP(-1), which is 0. Past the threshold of
	/// MaxLevel - 1 it returns MaxLevel, so with MaxLevel at 0 any positive xp gives 0.
	/// </summary>
	public static int GetLevelForXP(int xp) {
		for (int i = 0; i <= MaxLevel; i++) {
			if (GetLevelXP(i - 1) >= xp) {
				return i - 1;
			}
		}
		return MaxLevel;
	}
	#endregion
}
