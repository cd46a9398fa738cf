// The Game scene's content, as the engine would load it: the board (GenerateLevel with its piece
// prefabs), the HUD, the story level map, the end panels, the blop tube and the mascot.
using UnityEngine;

public static class GameScene
{
	// Every sequence the code plays on the mascot.
	static readonly string[] LazloSequences = { "tutorial-idle", "tutorial-fly-in", "tutorial-fly-off", "welcome", "make-1", "story-intro-1",
		"good-1", "good-2", "good-3", "good-4", "good-5", "good-6", "par-0", "par-1", "par-2", "par-3", "par-4", "par-5",
		"poor-1", "poor-2", "poor-3", "poor-4", "poor-5", "1-blops", "6-mix", "11-mix", "16-down", "21-updownblocks", "26-seesaw",
		"31-tarpit", "36-trapdoor", "41-rebound", "46-flipflop", "51-teleporter", "56-boost", "61-pusher", "66-paintgrate",
		"71-pathblocks", "76-patrol", "81-laser", "86-all", "ending-1", "ending-2", "ending-3", "ending-4" };

	public static void Build()
	{
		Camera gameCam = new GameObject("GameCamera").AddComponent<Camera>();
		// The UI camera is the main one: the keycard drag reads the pointer through it, in screen pixels.
		Camera uiCam = new GameObject("UICamera").AddComponent<Camera>();
		uiCam.tag = "MainCamera";
		uiCam.orthographic = true;
		uiCam.orthographicSize = Screen.height * 0.5f;

		// The board: the level and its transition share the object holding the pieces.
		GenerateLevel level = new GameObject("Level").AddComponent<GenerateLevel>();
		level.gameObject.AddComponent<LevelTransition>().Transition = Child("Transition", level.transform);
		foreach (string container in new[] { "Objects", "Decoration", "Particles" })
		{
			Child(container, level.transform);
		}
		level.GameCam = gameCam;
		level.UICam = uiCam;
		Pieces(level);

		GameUIManager ui = new GameObject("GameUI").AddComponent<GameUIManager>();
		Transform topBar = Child("TopBar", ui.transform);
		level.TopBar = new[] { topBar };
		level.ExitContainer = Child("ExitContainer", topBar);
		Inspector.Place(ui, Child("Moves", topBar), "movesText");
		Inspector.Place(ui, Child("Ribbon", topBar), "ribbonSprite", "ribbonText");
		ui.items = Scenes.Buttons(topBar, "BackButton", "RestartButton", "LevelSelectButton");
		ui.levelSelectButton = ui.items[2].gameObject;
		ui.levelSelectButton.SetActive(false);
		// The map starts hidden, so the HUD is handed it rather than finding it.
		ui.levelSelect = Story(level);
		Inspector.Fill(ui);

		EndManager end = new GameObject("EndUI").AddComponent<EndManager>();
		end.items = Scenes.Buttons(end.transform, "MenuButton", "ShareButton", "ReplayButton", "NextButton");
		end.likeButton = Inspector.Make<tk2dUIItem>("LikeButton", end.transform);
		end.flagButton = Inspector.Make<tk2dUIItem>("FlagButton", end.transform);
		end.shuffleButton = Inspector.Make<tk2dUIItem>("ShuffleButton", end.transform);
		level.EndUI = Hidden(end);
		EditorWinManager win = new GameObject("Editor_Pass").AddComponent<EditorWinManager>();
		win.items = Scenes.Buttons(win.transform, "BackButton", "MenuButton", "ReplayButton", "ShareButton");
		win.submitButton = Inspector.Make<tk2dUIItem>("SubmitButton", win.transform);
		level.EditorWinUI = Hidden(win);
		EditorLoseManager lose = new GameObject("EditorLoseUI").AddComponent<EditorLoseManager>();
		lose.items = Scenes.Buttons(lose.transform, "MenuButton", "ReplayButton", "EditButton");
		level.EditorLoseUI = Hidden(lose);
		// The level is not filled: its fields are all set here, and its TileMap is the code's own.
		level.Manager = ui;

		BlopTube tube = new GameObject("BlopTube").AddComponent<BlopTube>();
		tube.Level = level;
		tube.pathWaypoints = new[] { Child("Waypoint1", tube.transform), Child("Waypoint2", tube.transform) };

		LazloArmFollow arm = new GameObject("LazloArmContainer").AddComponent<LazloArmFollow>();
		arm.uiCam = uiCam;
		arm.gameCam = gameCam;
		GameObject lazlo = new GameObject("Lazlo");
		FateBake.Bake(Inspector.Add<FateAnimator>(lazlo), LazloSequences);
		LazloController controller = lazlo.AddComponent<LazloController>();
		Inspector.Place(controller, arm.transform, "LazloArm");
		Inspector.Fill(controller);
	}

	// The board pieces, one prefab each, carrying what GenerateLevel and the pieces take from them.
	static void Pieces(GenerateLevel level)
	{
		GameObject grid = Asset("Grid");
		grid.AddComponent<BoxCollider>();
		level.GridPrefab = grid;

		GameObject painter = Asset("Painter", typeof(Painter), typeof(tk2dUIItem));
		// The whole blob takes taps; only the sphere inside stops a laser beam.
		painter.AddComponent<BoxCollider>().isTrigger = true;
		new GameObject("Blop").AddComponent<PaintDeform>().transform.SetParent(Child("Rotator", painter.transform), false);
		Child("BlopCollider", painter.transform).gameObject.AddComponent<SphereCollider>();
		level.PainterPrefab = painter;

		level.ExitPrefab = Asset("Exit", typeof(Exit));
		level.BlockerDownPrefab = Asset("BlockerDown", typeof(Blocker), typeof(tk2dUIItem));
		level.BlockerUpPrefab = Asset("BlockerUp", typeof(Blocker), typeof(tk2dUIItem));
		level.BlockerUpDownPrefab = Asset("BlockerUpDown", typeof(Blocker), typeof(tk2dUIItem));
		level.SeesawPrefab = Asset("Seesaw", typeof(Blocker), typeof(tk2dUIItem));
		foreach (string icon in new[] { "Icon1", "Icon2", "Icon3" })
		{
			Child(icon, level.SeesawPrefab.transform);
		}
		level.TarpitPrefab = Asset("Tarpit", typeof(Tarpit));
		level.TeleporterPrefab = Asset("Teleporter", typeof(Teleport));
		level.ReboundPrefab = Asset("Rebound", typeof(Rebound));
		// Its reflecting face, turned 45 degrees on the laid-flat mesh (whose up is its z) and named as the beam looks for it.
		BoxCollider face = Child("Rebound", level.ReboundPrefab.transform).gameObject.AddComponent<BoxCollider>();
		face.transform.localRotation = Quaternion.Euler(0f, 0f, -45f);
		face.size = new Vector3(0.1f, 1.4f, 1f);
		level.BoostPrefab = Asset("Boost", typeof(Boost));
		Boost boost = level.BoostPrefab.GetComponent<Boost>();
		boost.Arrows = new GameObject[6];
		for (int i = 0; i < boost.Arrows.Length; i++)
		{
			boost.Arrows[i] = Child("Arrow" + (i + 1), boost.transform).gameObject;
		}
		level.PaintGratePrefab = Asset("PaintGrate", typeof(PaintGrate));
		level.FlipFlopPrefab = Asset("FlipFlop", typeof(FlipFlop));
		level.PusherPrefab = Asset("Pusher", typeof(Pusher), typeof(BoxCollider));
		level.PatherPrefab = Asset("Pather", typeof(Pather), typeof(tk2dUIItem), typeof(BoxCollider));
		level.PatrolPrefab = Asset("Patrol", typeof(Patrol), typeof(tk2dUIItem), typeof(BoxCollider));
		level.BreakawayPrefab = Asset("Breakaway", typeof(Breakaway));
		Child("Cover", level.BreakawayPrefab.transform);
		level.LaserPrefab = Asset("Laser", typeof(Laser));
		// The beam leaves at the blobs' height.
		Child("Beam", level.LaserPrefab.transform).localPosition = Vector3.up * 0.5f;
		level.ExplodeParticlePrefab = Asset("ExplodeParticle");
		level.MixParticlePrefab = Asset("MixParticle");
		level.ExitUIPrefab = Asset("ExitUI", typeof(tk2dSprite));
		Child("Fill", level.ExitUIPrefab.transform).gameObject.AddComponent<tk2dSprite>();
		foreach (System.Reflection.FieldInfo f in typeof(GenerateLevel).GetFields())
		{
			if (f.Name.EndsWith("Prefab"))
			{
				Engine.RegisterResource("Prefabs/GenerateLevel." + f.Name, (GameObject)f.GetValue(level));
			}
		}
	}

	// The story level map, shown by the HUD in story mode: the screen, arrows and keycard on the extender arm.
	static StoryLevelSelect Story(GenerateLevel level)
	{
		Inspector.Prefabs["StoryLevelSelect.LevelDotPrefab"] = new[] { typeof(tk2dSprite), typeof(StoryItem) };
		StoryLevelSelect story = new GameObject("StoryLevelSelect").AddComponent<StoryLevelSelect>();
		story.Level = level;
		story.levelSelect = Child("LevelSelect", story.transform);
		story.screenItem = Inspector.Make<tk2dUIItem>("Screen", story.levelSelect);
		story.screenItem.gameObject.AddComponent<BoxCollider2D>();
		story.items = Scenes.Buttons(story.levelSelect, "BackButton", "NextButton");
		story.keycardItem = Inspector.Make<tk2dUIItem>("Keycard", story.levelSelect);
		story.keycardItem.gameObject.AddComponent<BoxCollider2D>();
		story.keycard = story.keycardItem.transform;
		Inspector.Place(story, story.keycard, "keycardText", "keycardShadow");
		Inspector.Place(story, story.levelSelect, "levelText", "insertKeyText", "unlockAnim", "viewMask", "levelContainer", "nextButtonIcon", "backButtonIcon", "insertKeyIcon", "Electricity", "ResetButton");
		story.viewObjs = new[] { story.levelText.transform, story.insertKeyText.transform, story.unlockAnim.transform };
		story.fateExtender = Inspector.Make<FateAnimator>("Extender", story.transform);
		FateBake.Bake(story.fateExtender, new[] { "cord_png", "arm_cover" }, "in");
		Inspector.Fill(story);
		story.gameObject.SetActive(false);
		return story;
	}

	// A piece prefab with its components (registered once built); its fields are its own, not filled from the scene.
	static GameObject Asset(string name, params System.Type[] components)
	{
		GameObject go = new GameObject(name);
		foreach (System.Type t in components)
		{
			go.AddComponent(t);
		}
		return go;
	}

	// An end panel, filled and hidden until a level ends.
	static GameObject Hidden(Component panel)
	{
		Inspector.Fill(panel);
		panel.gameObject.SetActive(false);
		return panel.gameObject;
	}

	static Transform Child(string name, Transform parent)
	{
		Transform t = new GameObject(name).transform;
		t.SetParent(parent, false);
		return t;
	}
}
