/*
 * Builds a grid puzzle level from JSON and runs what happens when it ends. LoadLevel clears the
 * previous level and reads width, height, par and two row-major integer arrays into TileMap.
 * GenerateTile then places floor, border walls and one prefab per object code, and collects
 * painters, exits, pushers and pathers into lists that CheckExits and other scripts read.
 * CheckExits decides win or loss from the blop colors at the exits. WinGame or LoseGame, guarded
 * by the shared isEnding flag, then transitions out in story mode, records the editor par, or
 * shows the end screen. SubmitLevel uploads a level and reports the result through
 * OnUploadFinishCallback.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DG.Tweening;
using SimpleJSON;

public class GenerateLevel : MonoBehaviour
{
    /// <summary>
    /// Shape of the upload result handler: success with the server level id, or failure with
    /// levelid left at -1 and an error message, as UploadSuccess and UploadFailed call it.
    /// </summary>
    public delegate void UploadFinishCallback(bool success, int levelid = -1, string error = "");

    /// <summary>
    /// Indexed [x, y] with y = 0 as the bottom row, because LoadLevel fills from y = mapHeight - 1
    /// downward and the first JSON row ends up at the top.
    /// </summary>
    public TileData[,] TileMap;
    int mapWidth;
    int mapHeight;
    public GameUIManager Manager;

    public Camera GameCam;
    public Camera UICam;

    /// <summary>
    /// Smoothed upload progress in percent, reset to 0 at each upload start and eased toward the
    /// reported value in HandleUploadLevelProgress.
    /// </summary>
    float displayPercent = 0;

    /// <summary>
    /// HideTopBar slides each of these up by 250 local units when a non-story level ends.
    /// </summary>
    public Transform[] TopBar;

    public GameObject EndUI;
    public GameObject EditorWinUI;
    public GameObject EditorLoseUI;
    public GameObject ExplodeParticlePrefab;
    public GameObject MixParticlePrefab;

    public Material GridDarkMat;
    public GameObject GridPrefab;
    public GameObject PainterPrefab;
    public GameObject ExitPrefab;
    public GameObject BlockerDownPrefab;
    public GameObject BlockerUpPrefab;
    public GameObject BlockerUpDownPrefab;
    public GameObject SeesawPrefab;
    public GameObject TarpitPrefab;
    public GameObject TeleporterPrefab;
    public GameObject ReboundPrefab;
    public GameObject BoostPrefab;
    public GameObject PaintGratePrefab;
    public GameObject FlipFlopPrefab;
    public GameObject PusherPrefab;
    public GameObject PatherPrefab;
    public GameObject PatrolPrefab;
    public GameObject BreakawayPrefab;
    public GameObject LaserPrefab;

    public Transform ExitContainer;
    public GameObject ExitUIPrefab;

    /// <summary>
    /// Backing field for instance; Awake overwrites it, so with several GenerateLevel components
    /// the last one awoken wins.
    /// </summary>
    private static GenerateLevel _instance = null;

    public UploadFinishCallback OnUploadFinishCallback { get; set; }

    public static GenerateLevel instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// CleanupLevel clears both flags on every load.
    /// </summary>
    public bool isMoving = false;
    public bool isMovingBlock = false;
    /// <summary>
    /// Rebuilt on each load: CleanupLevel swaps in empty lists and GenerateTile adds one entry per
    /// matching tile, so their order follows the column-by-column scan (x outer, y inner).
    /// </summary>
    public List<Painter> Painters = new List<Painter>();
    public List<Exit> Exits = new List<Exit>();
    public List<Pusher> Pushers = new List<Pusher>();
    public List<Pathers> Pathers = new List<Pathers>();

    /// <summary>
    /// TotalMoves goes back to 0 on each load, and TotalPar is read from the level's "par" value.
    /// </summary>
    public int TotalMoves = 0;
    public int TotalPar = 0;

    /// <summary>
    /// Removes every delegate from the invocation list one by one. GetInvocationList returns an
    /// array built before the loop, so the removals do not disturb the iteration, and the property
    /// ends up null.
    /// </summary>
    public void CleanAllCallbacks()
    {
        if (OnUploadFinishCallback != null)
        {
            foreach (UploadFinishCallback item in OnUploadFinishCallback.GetInvocationList())
            {
                OnUploadFinishCallback -= item;
            }
        }
    }

    /// <summary>
    /// Registers the singleton in Awake, which Unity runs before any Start, so other scripts' Start
    /// methods can already use GenerateLevel.instance.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Caps rendering at 60 frames per second for every path below.
        Application.targetFrameRate = 60;

        // Three entry paths: a story level, level data handed over through SaveManager.LoadData,
        // or the built-in demo level when neither applies.
        if(SaveManager.StoryPlayingLevel)
        {
            // Exit icons are hidden in story mode; LoadLevel still builds them under the hidden
            // container.
            ExitContainer.gameObject.SetActive(false);

            Manager.SetupStory();
            LoadLevel("level_template", 0);
        }
        else if (SaveManager.LoadData != null)
        {
            LoadLevel(SaveManager.LoadData, SaveManager.LoadWorld);
            // Cleared after use so a later scene start does not load the same data again.
            SaveManager.LoadData = null;

            // Testing and normal play each show a one-time hand tutorial. The seen key is stored
            // before the animation plays, so it is not shown again even if the player leaves part
            // way.
            if (SaveManager.TestingLevel)
            {
                if (!SaveManager.CheckTutorialSeen("test-intro"))
                {
                    SaveManager.AddTutorialSeen("test-intro");

                    // GameObject.Find matches the names GenerateTile assigns, so the loaded level
                    // needs at least one painter and one exit; with several, whichever object Find
                    // returns is used.
                    Transform follow = GameObject.Find("Painter").transform;
                    Transform end = GameObject.Find("Exit").transform;

                    // Both points are converted into the arm's space so the offset is measured
                    // there, with the target one unit above the exit. For example, a painter
                    // mapped to (1,2,0) and a raised exit mapped to (4,2,0) give an offset of
                    // (3,0,0).
                    Vector3 startPoint = LazloArmFollow.instance.ConvertWorldPoint3D(follow.position);
                    Vector3 endPoint = LazloArmFollow.instance.ConvertWorldPoint3D(end.position + Vector3.up);
                    Vector3 endOffset = endPoint - startPoint;

                    List<AnimationQueue> queue = new List<AnimationQueue>
                        {
                            new HandAnimationQueue("test-1", follow, Vector3.zero, endOffset , 3f, 1f, 15f, true, true)
                        };
                    LazloController.instance.PlayAnimationQueue(queue);
                }
            }
            else
            {
                if (!SaveManager.CheckTutorialSeen("game-intro"))
                {
                    SaveManager.AddTutorialSeen("game-intro");

                    Transform follow = GameObject.Find("Painter").transform;
                    Transform end = GameObject.Find("Exit").transform;

                    Vector3 startPoint = LazloArmFollow.instance.ConvertWorldPoint3D(follow.position);
                    Vector3 endPoint = LazloArmFollow.instance.ConvertWorldPoint3D(end.position + Vector3.up);
                    Vector3 endOffset = endPoint - startPoint;

                    // Normal play adds a second step that points at the object named "Trophy".
                    List<AnimationQueue> queue = new List<AnimationQueue>
                        {
                            new HandAnimationQueue("game-1", follow, Vector3.zero, endOffset , 2f, 1f, 15f, true, true),
                            new HandAnimationQueue("game-2", GameObject.Find("Trophy").transform, Vector3.zero, Vector3.zero, 0f, 0f, -15f, true, false)
                        };
                    LazloController.instance.PlayAnimationQueue(queue);
                }
            }
        }
        else
        {
            // Fallback level when there is no story flag and no handed-over data.
            LoadLevel("level_demo", 0);
        }

        // Refreshes the move counter and ribbon once the level is built.
        Manager.UpdateMoves();
        Manager.UpdateRibbon();
    }

    /// <summary>
    /// Resets per-level state and replaces the three child containers with empty ones. The scene
    /// must already hold children named Objects, Decoration and Particles, since each is looked up
    /// and destroyed before being recreated.
    /// </summary>
    private void CleanupLevel()
    {
        // Clearing isEnding here is what lets WinGame or LoseGame act again on the next level.
        isEnding = false;
        isMoving = false;
        isMovingBlock = false;
        TotalMoves = 0;
        Manager.UpdateMoves();

        // Exit icons are built from ExitUIPrefab under ExitContainer; this collects their sprites,
        // including each icon's Fill child.
        tk2dSprite[] exits = ExitContainer.GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite exit in exits)
        {
            // Destroying an icon at once also destroys its Fill child, which comes later in the
            // array. Unity's overloaded null check then reports that child as null, so it is
            // skipped.
            if(exit != null)
            {
                DestroyImmediate(exit.gameObject);
            }
        }

        // Fresh lists, refilled by GenerateTile as tiles are placed.
        Painters = new List<Painter>();
        Exits = new List<Exit>();
        Pushers = new List<Pusher>();
        Pathers = new List<Pathers>();

        // DestroyImmediate removes the old containers now, so the transform.Find calls in
        // GenerateTile can only resolve to the new containers created below. A deferred Destroy
        // would leave the old ones in place until the end of the frame.
        DestroyImmediate(transform.Find("Objects").gameObject);
        DestroyImmediate(transform.Find("Decoration").gameObject);
        DestroyImmediate(transform.Find("Particles").gameObject);

        GameObject objectContainer = new GameObject("Objects");
        objectContainer.transform.SetParent(transform);

        GameObject decorationContainer = new GameObject("Decoration");
        decorationContainer.transform.SetParent(transform);

        GameObject particleContainer = new GameObject("Particles");
        particleContainer.transform.SetParent(transform);
    }

    /// <summary>
    /// Kept from the last LoadLevel so a story loss can reload the same level, and so par saving,
    /// score upload and level upload can work on it.
    /// </summary>
    public int levelWorld;
    public JSONNode levelJSON;

    /// <summary>
    /// Loads a level asset by name from a Resources folder and parses it; the asset must exist.
    /// </summary>
    public void LoadLevel(string levelName, int world)
    {
        TextAsset asset = Resources.Load<TextAsset>(levelName);

        JSONNode node = SimpleJSON.JSON.Parse(asset.text);

        LoadLevel(node, world);
    }

    /// <summary>
    /// Order matters here. CleanupLevel must run before TileMap and the tiles are rebuilt, and the
    /// exit icons and the optional tube animation need the Exits and Painters lists that
    /// GenerateTile fills.
    /// </summary>
    public void LoadLevel(JSONNode json, int world, bool useTube = false)
    {
        Manager.ResetIdle();
        levelWorld = world;
        levelJSON = json;

        CleanupLevel();

        mapWidth = json["width"].AsInt;
        mapHeight = json["height"].AsInt;
        TotalPar = json["par"].AsInt;

        // A fresh map sized from the JSON; cells not covered by the arrays keep default values.
        TileMap = new TileData[mapWidth, mapHeight];



        // Both arrays are row-major from the top row. With width 3 and height 2, items 0 to 2 go
        // to y = 1 at x = 0, 1, 2, and items 3 to 5 go to y = 0.
        int y = mapHeight - 1;
        int x = 0;

        foreach (JSONNode item in json["objects"].AsArray)
        {
            //Create Object Map
            TileMap[x, y].objectLayer = item.AsInt;
            // The coordinates are stored in the tile because GenerateTile positions everything
            // from these fields, not from its parameters.
            TileMap[x, y].x = x;
            TileMap[x, y].y = y;
            x++;
            if (x >= mapWidth)
            {
                x = 0;
                y--;
            }
        }

        y = mapHeight - 1;
        x = 0;

        // Options are walked in the same order as objects, so each one lines up with the object at
        // the same index. It is used as a palette index for exits and paint grates and passed to
        // Setup for other objects.
        foreach (JSONNode item in json["options"].AsArray)
        {
            //Create Options Map
            TileMap[x, y].optionsLayer = item.AsInt;
            x++;
            if (x >= mapWidth)
            {
                x = 0;
                y--;
            }
        }

        // Every cell is generated, with x outer and y inner, which fixes the order of the object
        // lists.
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                //GenerateLevel Tile
                GenerateTile(i, j);
            }
        }

        //Start Exits
        float w = 110;
        // exitIndex starts at -1, so after the loop it holds Exits.Count - 1, the last icon's index.
        int exitIndex = -1;
        // Each exit gets one icon, spaced w apart and tinted with the exit's material color; its
        // Fill sprite is handed to the exit as LinkedUI.
        foreach (Exit exit in Exits)
        {
            exitIndex++;
            GameObject exitUI = Instantiate(ExitUIPrefab);
            exitUI.name = "ExitUIPrefab";
            exitUI.transform.parent = ExitContainer;
            exitUI.transform.localPosition = new Vector3(exitIndex * w, 0, 0);
            exitUI.GetComponent<tk2dSprite>().color = exit.GetComponent<Renderer>().material.color;
            exitUI.transform.Find("Fill").GetComponent<tk2dSprite>().color = exit.GetComponent<Renderer>().material.color;
            exit.GetComponent<Exit>().LinkedUI = exitUI.transform.Find("Fill").GetComponent<tk2dSprite>();
        }

        // Centers the row of icons. With 3 exits the icons sit at 0, 110 and 220 and exitIndex is
        // 2, so the container moves to -110 and the middle icon lands at 0. With no exits
        // exitIndex stays -1 and the shift is +55.
        ExitContainer.SetLocalPosX(exitIndex * w * -0.5f);

        string levelName = levelJSON["name"].Value;

        // The transition-in is skipped for a level whose JSON name is "level_template".
        if (levelName != "level_template")
            LevelTransition.instance.TransitionIn();

        // Runs last so BlopTube receives the full Painters list.
        if (useTube)
            BlopTube.instance.AnimateBlops(Painters);
    }

    /// <summary>
    /// Builds the visuals for one cell. Every spawn sits at the cell's x and z, shifted by half the
    /// map size so the grid is centered on this object: with width 5, x = 0 lands at -2 and x = 4
    /// at +2. tileObject is reused, so obj keeps the last value assigned: the spawned object for
    /// most codes, otherwise the border wall or the floor tile.
    /// </summary>
    private void GenerateTile(int x, int y)
    {
        // The tile is copied into a local, edited, and written back at the end, which is how grid
        // and obj reach TileMap.
        TileData currentTile = TileMap[x, y];

        GameObject tileObject = null;

        // Exit, tarpit, boost, paint grate and breakaway cells get no dark floor tile.
        if (currentTile.objectLayer != SaveManager.BlockExit &&
            currentTile.objectLayer != SaveManager.BlockTarpit &&
            currentTile.objectLayer != SaveManager.BlockBoost &&
            currentTile.objectLayer != SaveManager.BlockPaintGrate &&
            currentTile.objectLayer != SaveManager.BlockBreakaway)
        {
            tileObject = Instantiate(GridPrefab);
            tileObject.name = "Grid";
            tileObject.transform.parent = transform.Find("Decoration");
            tileObject.transform.localPosition = new Vector3(currentTile.x, 0, currentTile.y);
            tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
            tileObject.isStatic = true;
            tileObject.GetComponent<Renderer>().material = GridDarkMat;

            currentTile.grid = tileObject;
        }

        // Outer-ring cells also get a wall block one unit up, on top of any floor or object.
        if (currentTile.x == 0 || currentTile.y == 0 || currentTile.x == mapWidth - 1 || currentTile.y == mapHeight - 1)
        {
            tileObject = Instantiate(GridPrefab);
            tileObject.name = "Wall";
            tileObject.transform.parent = transform.Find("Decoration");
            tileObject.transform.localPosition = new Vector3(currentTile.x, 1, currentTile.y);
            tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
            tileObject.isStatic = true;
        }

        // Left and right columns get one more wall block just outside the map.
        if (currentTile.x == 0)
        {
            GameObject extraWall = Instantiate(GridPrefab);
            extraWall.name = "ExtraWall";
            extraWall.transform.parent = transform.Find("Decoration");
            extraWall.transform.localPosition = new Vector3(-1, 1, currentTile.y);
            extraWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
            extraWall.isStatic = true;
        }

        if (currentTile.x == mapWidth - 1)
        {
            GameObject extraWall = Instantiate(GridPrefab);
            extraWall.name = "ExtraWall";
            extraWall.transform.parent = transform.Find("Decoration");
            extraWall.transform.localPosition = new Vector3(currentTile.x + 1, 1, currentTile.y);
            extraWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
            extraWall.isStatic = true;
        }

        // Top and bottom rows extend three more blocks outward. In the corner columns a block is
        // also placed one step further out, so the border stays closed. Example: in a 5 by 4 map
        // the top row adds walls at y = 4, 5 and 6, and the corners add them at x = -1 and x = 5
        // on those rows.
        if (currentTile.y == mapHeight - 1)
        {
            for (int i = 1; i <= 3; i++)
            {
                GameObject extraWall = Instantiate(GridPrefab);
                extraWall.name = "ExtraWall";
                extraWall.transform.parent = transform.Find("Decoration");
                extraWall.transform.localPosition = new Vector3(currentTile.x, 1, currentTile.y + i);
                extraWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                extraWall.isStatic = true;

                if (currentTile.x == 0)
                {
                    GameObject cornerWall = Instantiate(GridPrefab);
                    cornerWall.name = "ExtraWall";
                    cornerWall.transform.parent = transform.Find("Decoration");
                    cornerWall.transform.localPosition = new Vector3(currentTile.x - 1, 1, currentTile.y + i);
                    cornerWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                    cornerWall.isStatic = true;
                }
                else if (currentTile.x == mapWidth - 1)
                {
                    GameObject cornerWall = Instantiate(GridPrefab);
                    cornerWall.name = "ExtraWall";
                    cornerWall.transform.parent = transform.Find("Decoration");
                    cornerWall.transform.localPosition = new Vector3(currentTile.x + 1, 1, currentTile.y + i);
                    cornerWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                    cornerWall.isStatic = true;
                }
            }
        }

        // The same padding below the bottom row, at y = -1, -2 and -3.
        if (currentTile.y == 0)
        {
            for (int i = 1; i <= 3; i++)
            {
                GameObject extraWall = Instantiate(GridPrefab);
                extraWall.name = "ExtraWall";
                extraWall.transform.parent = transform.Find("Decoration");
                extraWall.transform.localPosition = new Vector3(currentTile.x, 1, currentTile.y - i);
                extraWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                extraWall.isStatic = true;

                if (currentTile.x == 0)
                {
                    GameObject cornerWall = Instantiate(GridPrefab);
                    cornerWall.name = "ExtraWall";
                    cornerWall.transform.parent = transform.Find("Decoration");
                    cornerWall.transform.localPosition = new Vector3(currentTile.x - 1, 1, currentTile.y - i);
                    cornerWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                    cornerWall.isStatic = true;
                }
                else if (currentTile.x == mapWidth - 1)
                {
                    GameObject cornerWall = Instantiate(GridPrefab);
                    cornerWall.name = "ExtraWall";
                    cornerWall.transform.parent = transform.Find("Decoration");
                    cornerWall.transform.localPosition = new Vector3(currentTile.x + 1, 1, currentTile.y - i);
                    cornerWall.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                    cornerWall.isStatic = true;
                }
            }
        }

        // Object codes are SaveManager constants. A code with no case spawns nothing here and
        // leaves tileObject as set above.
        switch (currentTile.objectLayer)
        {
            case SaveManager.BlockPainter:
                //Painter
                GameObject painter = Instantiate(PainterPrefab);
                painter.name = "Painter";
                painter.transform.parent = transform.Find("Objects");
                // GetHeight is looked up by the name set on the line above, so the name must be
                // assigned first.
                painter.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(painter.name), currentTile.y);
                painter.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                // Painter, Pusher, Pather and Patrol spawns use their own locals, so for those
                // cells obj stays the floor or wall object.
                painter.GetComponent<Painter>().Setup(currentTile.x, currentTile.y, currentTile.optionsLayer);
                Painters.Add(painter.GetComponent<Painter>());
                break;
            case SaveManager.BlockExit:
                //Exit
                tileObject = Instantiate(ExitPrefab);
                tileObject.name = "Exit";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                // The exit's color is the palette entry chosen by the options value, and
                // CheckExits later compares blop colors against this material color; the particle
                // copies it.
                tileObject.GetComponent<Renderer>().material.color = SaveManager.GameColors[currentTile.optionsLayer];
                tileObject.transform.Find("Paint Particle").GetComponent<Renderer>().material.color = tileObject.GetComponent<Renderer>().material.color;
                Exits.Add(tileObject.GetComponent<Exit>());
                break;
            case SaveManager.BlockWall:
                //Wall
                tileObject = Instantiate(GridPrefab);
                tileObject.name = "Wall";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;

                break;
            case SaveManager.BlockDown:
                //Blocker Down
                tileObject = Instantiate(BlockerDownPrefab);
                tileObject.name = "BlockerDown";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                // The three blocker kinds differ only in the flags passed to Setup; the seesaw
                // below uses the same component and also passes the options value.
                tileObject.GetComponent<Blocker>().Setup(currentTile.x, currentTile.y, false, true, 0, true);

                break;
            case SaveManager.BlockUp:
                //Blocker Up
                tileObject = Instantiate(BlockerUpPrefab);
                tileObject.name = "BlockerUp";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.GetComponent<Blocker>().Setup(currentTile.x, currentTile.y, true, false, 0, false);

                break;
            case SaveManager.BlockUpDown:
                //Blocker Up Down
                tileObject = Instantiate(BlockerUpDownPrefab);
                tileObject.name = "BlockerUpDown";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.GetComponent<Blocker>().Setup(currentTile.x, currentTile.y, true, true, 0, true);

                break;
            case SaveManager.BlockSeesaw:
                //Seesaw
                tileObject = Instantiate(SeesawPrefab);
                tileObject.name = "Seesaw";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.GetComponent<Blocker>().Setup(currentTile.x, currentTile.y, true, true, currentTile.optionsLayer, true);

                break;
            case SaveManager.BlockTarpit:
                //Tarpit
                tileObject = Instantiate(TarpitPrefab);
                tileObject.name = "Tarpit";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                // Tarpit and breakaway paint use the fixed palette entry 7 rather than the options
                // value.
                tileObject.transform.Find("Paint").GetComponent<Renderer>().material.color = SaveManager.GameColors[7];
                tileObject.transform.Find("Paint Particle").GetComponent<Renderer>().material.color = SaveManager.GameColors[7];

                break;
            case SaveManager.BlockTeleporter:
                //Teleporter
                tileObject = Instantiate(TeleporterPrefab);
                tileObject.name = "Teleporter";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;

                break;
            case SaveManager.BlockRebound:
                //Rebound
                tileObject = Instantiate(ReboundPrefab);
                tileObject.name = "Rebound";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.GetComponent<Rebound>().Setup(currentTile.optionsLayer);

                break;
            case SaveManager.BlockBoost:
                //Boost
                tileObject = Instantiate(BoostPrefab);
                tileObject.name = "Boost";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.GetComponent<Boost>().Setup(currentTile.optionsLayer);

                break;
            case SaveManager.BlockPaintGrate:
                //PaintGrate
                tileObject = Instantiate(PaintGratePrefab);
                tileObject.name = "PaintGrate";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.transform.Find("Paint").GetComponent<Renderer>().material.color = SaveManager.GameColors[currentTile.optionsLayer];
                tileObject.transform.Find("Paint Particle").GetComponent<Renderer>().material.color = SaveManager.GameColors[currentTile.optionsLayer];
                // The grate stores the palette index, not the color itself.
                tileObject.GetComponent<PaintGrate>().paintColor = currentTile.optionsLayer;

                break;
            case SaveManager.BlockFlipFlop:
                //FlipFlop
                tileObject = Instantiate(FlipFlopPrefab);
                tileObject.name = "FlipFlop";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.GetComponent<FlipFlop>().Setup(currentTile.optionsLayer);

                break;
            case SaveManager.BlockPusher:
                //Pusher
                GameObject pusher = Instantiate(PusherPrefab);
                pusher.name = "Pusher";
                pusher.transform.parent = transform.Find("Objects");
                pusher.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(pusher.name), currentTile.y);
                pusher.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                pusher.GetComponent<Pusher>().Setup(currentTile.x, currentTile.y);
                Pushers.Add(pusher.GetComponent<Pusher>());
                break;
            case SaveManager.BlockPather:
                //Pather
                GameObject pather = Instantiate(PatherPrefab);
                pather.name = "Pather";
                pather.transform.parent = transform.Find("Objects");
                pather.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(pather.name), currentTile.y);
                pather.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                // Pather and Patrol share the Pathers component and the Pathers list.
                pather.GetComponent<Pathers>().Setup(currentTile.x, currentTile.y, currentTile.optionsLayer);
                Pathers.Add(pather.GetComponent<Pathers>());
                break;
            case SaveManager.BlockPatrol:
                //Patrol
                GameObject patrol = Instantiate(PatrolPrefab);
                patrol.name = "Patrol";
                patrol.transform.parent = transform.Find("Objects");
                patrol.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(patrol.name), currentTile.y);
                patrol.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                patrol.GetComponent<Pathers>().Setup(currentTile.x, currentTile.y, currentTile.optionsLayer);
                Pathers.Add(patrol.GetComponent<Pathers>());
                break;
            case SaveManager.BlockBreakaway:
                //Breakaway
                tileObject = Instantiate(BreakawayPrefab);
                tileObject.name = "Breakaway";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.transform.Find("Paint").GetComponent<Renderer>().material.color = SaveManager.GameColors[7];
                tileObject.transform.Find("Paint Particle").GetComponent<Renderer>().material.color = SaveManager.GameColors[7];

                break;
            case SaveManager.BlockLaser:
                //Laser
                tileObject = Instantiate(LaserPrefab);
                tileObject.name = "Laser";
                tileObject.transform.parent = transform.Find("Objects");
                tileObject.transform.localPosition = new Vector3(currentTile.x, SaveManager.GetHeight(tileObject.name), currentTile.y);
                tileObject.transform.localPosition += Vector3.left * (mapWidth - 1) * 0.5f + Vector3.back * (mapHeight - 1) * 0.5f;
                tileObject.GetComponent<Laser>().Setup(currentTile.optionsLayer);

                break;
        }

        currentTile.obj = tileObject;

        TileMap[x, y] = currentTile;
    }

    /// <summary>
    /// Decides the outcome from the exits. Example: with two exits, one holding a blop of the
    /// matching color and one empty, there is no mismatch but allExits is false, so nothing happens
    /// yet. If the second then fills with another color, that exit loses and the level is lost at
    /// once.
    /// </summary>
    public void CheckExits()
    {
        bool allExits = true;
        bool painterExits = true;

        foreach (Exit exit in Exits)
        {
            if (exit.Blop != null)
            {
                // Colors are compared through the renderer materials, so the blop's and the exit's
                // material colors must match exactly.
                if (exit.Blop.Blop.GetComponent<Renderer>().material.color != exit.GetComponent<Renderer>().material.color)
                {
                    painterExits = false;
                    exit.Lose();
                }
                else
                {
                    exit.Win();
                }
            }
            else
            {
                allExits = false;
            }
        }

        bool allPainted = true;

        foreach (Painter p in Painters)
        {
            // Dead painters are ignored; every living painter must have reached an exit (isExit)
            // for a win.
            if (p.isDead) continue;

            if (!p.isExit)
            {
                allPainted = false;
            }
        }

        // A wrong color loses at once, even while other exits are still empty. A full set of
        // correct exits wins only if no living painter is left outside; otherwise it loses.
        if (painterExits)
        {
            if (allExits)
            {
                //Complete Level
                if (allPainted)
                {
                    print("You Win!");
                    StartCoroutine(WinGame());
                }
                else
                {
                    print("You Lose!");
                    StartCoroutine(LoseGame());
                }
            }
        }
        else
        {
            print("You Lose!");
            StartCoroutine(LoseGame());
        }
    }

    /// <summary>
    /// Lets other scripts end the level as lost; the default 2 second delay is the same one
    /// CheckExits uses.
    /// </summary>
    public void TriggerLose(float delay = 2f)
    {
        StartCoroutine(LoseGame(delay));
    }

    void HideTopBar()
    {
        foreach (Transform item in TopBar)
        {
            // SetRelative makes 250 an offset from the current position, so each call moves the
            // bar a further 250.
            item.DOLocalMoveY(250, 0.5f).SetEase(Ease.OutCubic).SetRelative();
        }
    }

    /// <summary>
    /// Records the test result as the level's par. TotalMoves replaces "par" in levelJSON, and the
    /// JSON is written to persistentDataPath/localuser/&lt;user id&gt;/&lt;name&gt;.json, creating
    /// the folder if needed.
    /// </summary>
    void SaveEditorPar()
    {
        string folderPath = Application.persistentDataPath + "/localuser/" + NetworkManager.loggedInUserID;
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        levelJSON["par"].AsInt = TotalMoves;
        string levelName = levelJSON["name"].Value;
        levelJSON.SaveToFile(folderPath + "/" + levelName + ".json");
    }

    bool isEnding = false;
    public bool GetEnding()
    {
        return isEnding;
    }

    /// <summary>
    /// Only the first of WinGame or LoseGame acts, because isEnding blocks the other until
    /// CleanupLevel clears it. Input stays off during the 2 second wait.
    /// </summary>
    IEnumerator WinGame()
    {
        if (isEnding) yield break;
        isEnding = true;

        tk2dUIManager.Instance.InputEnabled = false;

        yield return new WaitForSeconds(2f);

        if (SaveManager.StoryPlayingLevel)
        {
            // The handler unsubscribes itself when called, so each win adds it only once.
            LevelTransition.instance.OnTransitionOutCallback += TransitionOutWinComplete;
            LevelTransition.instance.TransitionOut();
            yield break;
        }
        else
        {
            HideTopBar();

            if (SaveManager.TestingLevel)
            {
                // Par is saved first, so the editor win screen receives TotalMoves twice: once as
                // the moves and once as the just-written par.
                SaveEditorPar();
                EditorWinUI.GetComponent<EditorWinManager>().Setup(TotalMoves, levelJSON["par"].AsInt);
            }
            else
            {
                // Plain play shows the end screen with the moves and the par from the level file.
                EndUI.GetComponent<EndManager>().Setup(true, TotalMoves, TotalPar);
            }
        }

    }

    /// <summary>
    /// Same flow as WinGame with a configurable delay; a story loss reloads the level instead of
    /// uploading a score.
    /// </summary>
    IEnumerator LoseGame(float delay = 2f)
    {
        if (isEnding) yield break;
        isEnding = true;

        tk2dUIManager.Instance.InputEnabled = false;

        yield return new WaitForSeconds(delay);

        if (SaveManager.StoryPlayingLevel)
        {
            LevelTransition.instance.OnTransitionOutCallback += TransitionOutLoseComplete;
            LevelTransition.instance.TransitionOut();
            yield break;
        }
        else
        {
            HideTopBar();

            if (SaveManager.TestingLevel)
            {
                EditorLoseUI.GetComponent<EditorLoseManager>().Setup();
            }
            else
            {
                EndUI.GetComponent<EndManager>().Setup(false, TotalMoves, TotalPar);
            }
        }
    }

    /// <summary>
    /// Continues a story win once the transition has finished. It unsubscribes itself, then has
    /// NetworkManager upload the score for this level and world, and the reply comes back through
    /// the two handlers.
    /// </summary>
    private void TransitionOutWinComplete()
    {
        LevelTransition.instance.OnTransitionOutCallback -= TransitionOutWinComplete;

        NetworkManager.instance.OnScoreLocalSuccess += HandleScoreLocalSuccess;
        NetworkManager.instance.OnScoreLocalFailed += HandleScoreLocalFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.UploadLocalScore(levelJSON["name"].Value, levelWorld, 0, 0));
    }

    /// <summary>
    /// Restores input and rebuilds the same level from the remembered JSON, which also resets the
    /// move count and isEnding.
    /// </summary>
    private void TransitionOutLoseComplete()
    {
        LevelTransition.instance.OnTransitionOutCallback -= TransitionOutLoseComplete;
        tk2dUIManager.Instance.InputEnabled = true;
        LoadLevel(levelJSON, levelWorld);
    }

    /// <summary>
    /// Applies the server's reply after a story win. Level and XP are read before they are
    /// overwritten, so the drop reward display receives the values from before this win.
    /// </summary>
    private void HandleScoreLocalSuccess(JSONNode response, string levelName)
    {
        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Completed Story Level", new Dictionary<string, object>() { { "Level", levelName } });
        }

        tk2dUIManager.Instance.InputEnabled = true;
        SaveManager.LoadCompletedStoryLevels(response["userdata"]["savedata"]);

        int currentLevel = SaveManager.Level;
        int currentXP = SaveManager.XP;

        SaveManager.Level = response["userdata"]["level"].AsInt;
        SaveManager.XP = response["userdata"]["xp"].AsInt;
        SaveManager.Drops = response["userdata"]["currency_drops"].AsInt;
        SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;

        SaveManager.UpdateProfileAchievements();

        //Rewards
        int dropCurrency = response["dropreward"].AsInt;
        int keyCurrency = response["keyreward"].AsInt;

        // A drop reward queues the earn display and a hand tutorial keyed "drops-intro" on the
        // Paint object, and defers EarnComplete until PersistantUI reports its queue complete.
        // Without drops, EarnComplete runs at once, even when a key reward was queued.
        if (dropCurrency > 0)
        {
            PersistantUI.instance.AddEarnDropQueue(dropCurrency, currentLevel, currentXP);
        }

        if (keyCurrency > 0)
        {
            PersistantUI.instance.AddEarnKeyQueue(keyCurrency);
        }

        if (dropCurrency > 0)
        {
            List<AnimationQueue> queue = new List<AnimationQueue>
            {
                new HandAnimationQueue("drops-1", GameObject.Find("PaintContainer").transform.Find("Paint"), Vector3.zero, Vector3.zero, 0f, 0f, -15f, false, false)
            };
            PersistantUI.instance.AddLazloQueue("drops-intro", queue);
        }

        if (dropCurrency > 0)
        {
            PersistantUI.instance.OnQueueComplete += EarnComplete;
        }
        else
        {
            EarnComplete();
        }
    }

    /// <summary>
    /// On failure, input comes back and the story level menu opens instead of moving on.
    /// </summary>
    private void HandleScoreLocalFailed(string error)
    {
        tk2dUIManager.Instance.InputEnabled = true;
        StoryLevelSelect.instance.OpenMenu();
    }

    /// <summary>
    /// Hands over to the story level select to check for the next level.
    /// </summary>
    private void EarnComplete()
    {
        StoryLevelSelect.instance.CheckNextLevel();
    }

    /// <summary>
    /// Starts uploading the current levelJSON; the result arrives through OnUploadFinishCallback.
    /// </summary>
    public void SubmitLevel()
    {
        StartCoroutine(UploadLevel());
    }

    /// <summary>
    /// Input is turned off for the whole upload. The upload coroutine is started on NetworkManager,
    /// so it belongs to that component rather than this one.
    /// </summary>
    IEnumerator UploadLevel()
    {
        tk2dUIManager.Instance.InputEnabled = false;

        yield return new WaitForSeconds(0.5f);
        displayPercent = 0;
        NetworkManager.instance.OnUploadLevelSuccess += HandleUploadLevelSuccess;
        NetworkManager.instance.OnUploadLevelFailed += HandleUploadLevelFailed;
        NetworkManager.instance.OnUploadLevelProgress += HandleUploadLevelProgress;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.UploadLevel(levelJSON));
    }

    /// <summary>
    /// On success the local file at persistentDataPath/localuser/&lt;user id&gt;/&lt;name&gt;.json
    /// is deleted, with the folder created first if missing, and the game is saved. After a one
    /// second pause, input is restored and the callback receives the server id.
    /// </summary>
    IEnumerator UploadSuccess(int levelid)
    {
        string folderPath = Application.persistentDataPath + "/localuser" + "/" + NetworkManager.loggedInUserID;
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        string levelName = levelJSON["name"].Value;

        File.Delete(folderPath + "/" + levelName + ".json");


        SaveManager.SaveGame();

        yield return new WaitForSeconds(1f);

        tk2dUIManager.Instance.InputEnabled = true;

        if (OnUploadFinishCallback != null)
        {
            OnUploadFinishCallback(true, levelid);
        }
    }

    /// <summary>
    /// On failure, after a second, input is restored and StopAllCoroutines stops the coroutines
    /// running on this component. This method has no later yield, so the callback below still runs,
    /// with levelid -1.
    /// </summary>
    IEnumerator UploadFailed(string error)
    {
        yield return new WaitForSeconds(1f);

        tk2dUIManager.Instance.InputEnabled = true;

        StopAllCoroutines();

        if (OnUploadFinishCallback != null)
        {
            OnUploadFinishCallback(false, -1, error);
        }
    }

    /// <summary>
    /// The server id comes from the reply's "id" field.
    /// </summary>
    void HandleUploadLevelSuccess(JSONNode response)
    {
        StartCoroutine(UploadSuccess(response["id"].AsInt));
    }

    void HandleUploadLevelFailed(string error)
    {
        StartCoroutine(UploadFailed(error));
    }

    /// <summary>
    /// Progress is scaled to percent and eased. At 60 fps the factor is about 0.33, so moving from
    /// 0 toward 50 gives about 16.7 after one call. Lerp clamps the factor at 1 when a frame takes
    /// longer than 0.05 seconds.
    /// </summary>
    void HandleUploadLevelProgress(float progress)
    {
        float newProgress = progress * 100;
        displayPercent = Mathf.Lerp(displayPercent, newProgress, Time.deltaTime * 20f);
    }
}
