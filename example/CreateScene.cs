// The Create scene's content, as the engine would load it.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the level editor scene: the mascot with its tutorial sequences, a UI camera, a top-down
/// game camera, the GenerateEditor with one prefab per grid piece, and the CreateUIManager with its
/// tool bar and its color, seesaw and mechanic menus. The same two cameras go to the editor, the
/// manager and the mascot's arm container, so all three read the pointer through one pair. Piece
/// gathers each prefab into a shared list, which Build registers and then empties. Inspector.Fill
/// runs last on the editor and manager, so it only adds blank objects to fields still unset.
/// </summary>
public static class CreateScene
{
	public static void Build()
	{
		// The arm container comes from the mascot Scenes.Lazlo builds, so it can be given both
		// cameras below.
		LazloArmFollow arm = Scenes.Lazlo("tutorial-idle", "tutorial-fly-in", "tutorial-fly-off").LazloArmContainer;
		Inspector.Make<LazloCamera>("LazloCamera");

		// The UI camera looks at the tool bars along the top; the game camera looks down on the grid.
		Camera ui = new GameObject("UICamera").AddComponent<Camera>();
		ui.orthographic = true;
		ui.orthographicSize = 1024;
		ui.transform.position = new Vector3(0, 0, -10);
		// An orthographic size of 9 shows 18 world units vertically; the camera sits 20 units up
		// and is pitched 90 degrees on X, so it looks straight down the Y axis onto the grid.
		Camera game = new GameObject("GameCamera").AddComponent<Camera>();
		game.orthographic = true;
		game.orthographicSize = 9;
		game.transform.position = new Vector3(0, 20, 0);
		game.transform.rotation = Quaternion.Euler(90, 0, 0);

		GenerateEditor editor = new GameObject("GenerateEditor").AddComponent<GenerateEditor>();
		CreateUIManager manager = new GameObject("CreateUIManager").AddComponent<CreateUIManager>();
		manager.transform.position = new Vector3(0, 1024, 0);
		// The chained assignments run right to left, so all three objects end up with the same
		// camera.
		editor.UICam = manager.UICam = arm.uiCam = ui;
		editor.GameCam = manager.GameCam = arm.gameCam = game;

		editor.GridPrefab = Piece("Grid");
		editor.PainterPrefab = Piece("Painter", typeof(PainterEditor));
		// The blob's PaintDeform sits under the painter prefab's Rotator child.
		Inspector.Make<PaintDeform>("Blop", editor.PainterPrefab.transform.Find("Rotator"));
		editor.ExitPrefab = Piece("Exit");
		editor.BlockerDownPrefab = Piece("BlockerDown");
		editor.BlockerUpPrefab = Piece("BlockerUp");
		editor.BlockerUpDownPrefab = Piece("BlockerUpDown");
		editor.SeesawPrefab = Piece("Seesaw", typeof(SeesawEditor));
		for (int i = 1; i <= 4; i++)
		{
			editor.SeesawPrefab.transform.Find("Icon" + i);
		}
		editor.TarpitPrefab = Piece("Tarpit");
		editor.TeleporterPrefab = Piece("Teleporter");
		editor.ReboundPrefab = Piece("Rebound", typeof(Rebound));
		editor.BoostPrefab = Piece("Boost", typeof(Boost));
		Boost boost = editor.BoostPrefab.GetComponent<Boost>();
		// Six arrows, found as Arrow0 through Arrow5.
		boost.Arrows = new GameObject[6];
		for (int i = 0; i < boost.Arrows.Length; i++)
		{
			boost.Arrows[i] = editor.BoostPrefab.transform.Find("Arrow" + i).gameObject;
		}
		editor.PaintGratePrefab = Piece("PaintGrate", typeof(PaintGrate));
		editor.FlipFlopPrefab = Piece("FlipFlop", typeof(FlipFlop));
		editor.PusherPrefab = Piece("Pusher", typeof(Pusher));
		editor.PatherPrefab = Piece("Pather", typeof(Pather));
		editor.PatrolPrefab = Piece("Patrol", typeof(Patrol));
		editor.BreakawayPrefab = Piece("Breakaway");
		editor.LaserPrefab = Piece("Laser", typeof(Laser));
		// Each piece is registered under its name, e.g. "Prefabs/Editor/Seesaw". Clearing the
		// static list afterwards keeps a later Build from registering these objects again.
		foreach (GameObject piece in pieces)
		{
			Engine.RegisterResource("Prefabs/Editor/" + piece.name, piece);
		}
		pieces.Clear();

		manager.items = Scenes.Buttons(manager.transform, "BackButton", "TestButton");
		// Buttons keeps the order of the names, so items[1] is TestButton.
		manager.TestButton = manager.items[1].transform;
		manager.menuItems = Scenes.Buttons(manager.transform.Find("Menu"), "BlockButton", "BlopButton", "DropButton", "EraseButton", "MechanicButton");
		manager.SpacingButtons = Array.ConvertAll(manager.menuItems, i => i.transform);
		// menuItems[4] is MechanicButton.
		manager.MechanicButton = manager.menuItems[4].transform.Find("Arrow");
		manager.colorMenu = manager.transform.Find("ColorMenu");
		manager.colorItems = Scenes.Buttons(manager.colorMenu.Find("ColorMenuBG"), "0", "1", "2", "3", "4", "5", "6", "7");
		manager.seesawMenu = manager.transform.Find("SeesawMenu");
		manager.seesawItems = Scenes.Buttons(manager.seesawMenu.Find("SeesawMenuBG"), "1", "11", "2", "22", "3", "33", "4", "44");
		// Each seesaw button gets a TintObject. Its Border and Icon get one as well, along with a
		// tk2dSprite.
		foreach (tk2dUIItem item in manager.seesawItems)
		{
			item.gameObject.AddComponent<TintObject>();
			Tinted(item.transform.Find("Border"));
			Tinted(item.transform.Find("Icon"));
		}
		manager.mechanicMenu = manager.transform.Find("MechanicMenu");
		// Sixteen buttons: "4" through "18", then "Add".
		manager.mechanicItems = Scenes.Buttons(manager.mechanicMenu.Find("MechanicMenuBG"), "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15", "16", "17", "18", "Add");
		foreach (tk2dUIItem item in manager.mechanicItems)
		{
			Tinted(item.transform.Find("Icon"));
		}
		Inspector.Fill(editor);
		Inspector.Fill(manager);
	}

	/// <summary>
	/// Shared by Piece, which adds to it, and Build, which registers and clears it.
	/// </summary>
	static readonly List<GameObject> pieces = new List<GameObject>();

	// A piece of the grid, as its prefab holds it: a box the pointer's ray finds and the components the editor sets up.
	static GameObject Piece(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<BoxCollider>();
		foreach (Type t in components)
		{
			// For example, Piece("Seesaw", typeof(SeesawEditor)) ends up with a BoxCollider and a
			// SeesawEditor.
			go.AddComponent(t);
		}
		pieces.Add(go);
		return go;
	}

	/// <summary>
	/// Gives a child both a sprite and a TintObject.
	/// </summary>
	static void Tinted(Transform t)
	{
		t.gameObject.AddComponent<tk2dSprite>();
		t.gameObject.AddComponent<TintObject>();
	}
}
