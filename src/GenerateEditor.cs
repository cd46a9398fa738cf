/*
 * Runs a grid-based level editor. It builds a tile map from level JSON, taken either from a
 * template resource or from data handed over through SaveManager, spawns GameObjects for every
 * cell, and writes the map back out as JSON under the user's persistent data folder. Each cell's
 * TileData holds an object layer (the mechanic id), an options layer (colour, direction or link
 * value) and references to its spawned object and floor tile. Update turns mouse input into
 * placing, erasing, selecting or cycling options; these all go through AddTile or ClearTile, which
 * edit the cell and call GenerateTile to rebuild it. Along the way the code charges and refunds
 * shared counters for exits, seesaw link values, teleporters and SaveManager's block inventory,
 * and CheckTilemap decides after each rebuild whether the test button may show.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

/// <summary>
/// Editor component exposed through the static instance set in Awake. Every editing scan (AddTile,
/// ClearTile, FindPos, SelectTile, CheckSeesaw, CheckTilemap) skips the outer ring of cells, so
/// border cells stay walls and can never be changed from the editor.
/// </summary>
public class GenerateEditor : MonoBehaviour {

    #region VARIABLES
    /// <summary>
    /// Camera whose screen ray CheckSelect tests against 2D colliders. A hit there means the click
    /// landed on UI, so no tile is picked.
    /// </summary>
    public Camera UICam;
    /// <summary>
    /// Camera whose screen ray is cast into the 3D scene to find the tile object under the pointer,
    /// for both placement and selection.
    /// </summary>
    public Camera GameCam;

    /// <summary>
    /// UI controller that receives menu, selection, counter and test-button updates. Its
    /// selectedItem string decides which tool Update applies while the button is held.
    /// </summary>
    public CreateUIManager Manager;

    // Map Generator
    public TileData[,] TileMap;

    /// <summary>
    /// Cell counts read from the level JSON. They size TileMap and set the centring offset applied
    /// to every spawned object.
    /// </summary>
    private int mapWidth;
    private int mapHeight;

    // Prefabs
    public Material GridDarkMat;

    /// <summary>
    /// Prefab reused for floor tiles, border walls, the extra framing walls outside the map and
    /// WALL cells.
    /// </summary>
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

    // Seesaw Options
    public List<int> AvailableSeesawLinks = new List<int> { 1, 11, 2, 22, 3, 33, 4, 44 };

    // Other Global Accessible
    private List<GameObject> TeleportsPlaced = new List<GameObject>();
    /// <summary>
    /// Object picked through SelectTile. CheckColor and CheckSeesaw read its name and then clear
    /// it, so a selection must be in place when the UI calls them.
    /// </summary>
    private GameObject selectedObject;
    /// <summary>
    /// Mechanic id placed by the "Mechanic" tool. CheckMechanic sets it and ResetMechanicSelected
    /// puts it back to BLANK.
    /// </summary>
    private int selectedMechanic = 0;
    public Text maxExitText;
    /// <summary>
    /// Number of exits still placeable. It starts at 6, drops for every DROP cell loaded or placed,
    /// and rises when an exit is replaced or erased. With two exits in a loaded level the label
    /// reads 4.
    /// </summary>
    private int maxExits = 6;
    /// <summary>
    /// Seconds left before Update handles map input again. SetPlacementDelay sets it, and Update
    /// counts it down and clamps it at 0.
    /// </summary>
    private float placementDelay;
    /// <summary>
    /// Set on the first option change of a press and cleared on mouse release. Holding the button
    /// over a rotatable mechanic therefore advances its option only once, even though AddTile runs
    /// every frame.
    /// </summary>
    private bool isDown = false;
    /// <summary>
    /// Set when the button is held during a camera skip and cleared on release. It blocks selection
    /// and placement for the rest of that press.
    /// </summary>
    private bool preventInput;

    /// <summary>
    /// Cell last handled during a drag. CheckPlacement ignores further hits on the same cell, and
    /// Update resets it to (0,0) on release so the next press acts again.
    /// </summary>
    private Vector2 prevHit;

    /// <summary>
    /// Level last loaded from SaveManager or last saved. SaveLevel reuses its "name", so repeated
    /// saves overwrite one file.
    /// </summary>
    public JSONNode levelJSON;
    #endregion

    #region INSTANCE
    private static GenerateEditor _instance = null;
    public static GenerateEditor instance { get { return _instance; } }

    /// <summary>
    /// Registers this component as the static instance. If a second editor wakes, it replaces the
    /// first.
    /// </summary>
    private void Awake()
    {
        _instance = this;
    }
    #endregion

    #region BUILD MAP
    // Use this for initialization
    void Start () {        
        Application.targetFrameRate = 60;
    
        // Level data handed in through SaveManager is consumed once and the static is cleared. A
        // later entry into the editor then falls back to the template unless new data is set.
        if(SaveManager.LoadData != null)
        {
            levelJSON = SaveManager.LoadData;
            SaveManager.LoadData = null;
            // The existing Objects and Decoration children are swapped for empty ones before the
            // loaded level spawns into them.
            DeleteLevel();
            LoadLevel(levelJSON);
        }
        else
            LoadLevel(null);
    }

    /// <summary>
    /// Fills TileMap from a level JSON and spawns every cell. A null argument means a new level,
    /// and the "level_template" text asset supplies width, height and both layers.
    /// </summary>
    private void LoadLevel(JSONNode json)
    {
        if (json == null)
        {
            TextAsset levelAsset = Resources.Load("level_template") as TextAsset;
            json = JSON.Parse(levelAsset.text);
        }

        // Create Two Arrays out of single ones
        mapWidth = json["width"].AsInt;
        // The map array is sized before any cell is written. Both layer arrays must hold width *
        // height entries in the row order described below.
        mapHeight = json["height"].AsInt;
        TileMap = new TileData[mapWidth, mapHeight];


        // Rows run from the top (y = height - 1) downward, left to right within a row. With width
        // 3 and height 2, entries 0-2 fill y = 1 and entries 3-5 fill y = 0. SaveLevel writes the
        // same order.
        int yInc = mapHeight - 1;
        int xInc = 0;
        foreach(JSONNode item in json["objects"].AsArray)
        {      
            // The cell stores its own x and y because GenerateTile positions objects from these
            // fields, not from its loop indices.
            TileMap[xInc, yInc].objectLayer = item.AsInt;
            TileMap[xInc, yInc].x = xInc;
            TileMap[xInc, yInc].y = yInc;

            // Each exit in the loaded level uses up one of the exit allowance, and the label is
            // refreshed to match.
            if (item.AsInt == (int)VariableManager.MechanicEnum.DROP)
            {
                maxExits--;
                UpdateExitCount();
            }

            xInc += 1;
            if (xInc >= mapWidth) { xInc = 0; yInc -= 1; }
        }

        yInc = mapHeight - 1;
        xInc = 0;
        // "options" is laid out in the same order as "objects", so each value lands on the cell
        // whose mechanic it configures.
        foreach (JSONNode item in json["options"].AsArray)
        {
            TileMap[xInc, yInc].optionsLayer = item.AsInt;

            xInc += 1;
            if (xInc >= mapWidth) { xInc = 0; yInc -= 1; }
        }

        // Cells are spawned only after both layers are filled, because GenerateTile reads the
        // options layer for colours, directions and seesaw links.
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                GenerateTile(i, j, false);
            }
        }              
    }

    /// <summary>
    /// Uses DestroyImmediate because Destroy removes objects only at the end of the frame. A
    /// following transform.Find("Objects") would otherwise still return the old child and new
    /// objects would land in it.
    /// </summary>
    private void DeleteLevel()
    {
        DestroyImmediate(transform.Find("Objects").gameObject);
        DestroyImmediate(transform.Find("Decoration").gameObject);

        // The new containers must keep these exact names, since GenerateTile looks them up by name
        // for every object it spawns.
        GameObject Objects = new GameObject("Objects");
        Objects.transform.SetParent(transform);

        GameObject Grid = new GameObject("Decoration");
        Grid.transform.SetParent(transform);
    }
    #endregion

    #region SAVE LEVEL
    /// <summary>
    /// Writes the current map as JSON into a per-user folder under persistentDataPath, creating the
    /// folder if needed. The file name is the level id.
    /// </summary>
    public void SaveLevel()
    {
        string path = Application.persistentDataPath + "/localuser/" + NetworkManager.loggedInUserID;

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // Create id
        string deviceId = SystemInfo.deviceUniqueIdentifier;
        string timeStamp = System.DateTime.Now.ToBinary().ToString();
        string randomName = Path.GetRandomFileName();

        // A fresh id joins the device id, the binary-encoded local time and a random file name.
        // Slashes are stripped so the id stays a single path segment.
        string id = deviceId + timeStamp + randomName;
        id = id.Replace("/", string.Empty);

        // A level that was loaded or saved before keeps its existing name, so saving again
        // overwrites its file instead of adding a new one.
        if (levelJSON != null)
            id = levelJSON["name"].Value;

        JSONClass levelData = new JSONClass();
        levelData["name"] = id;
        levelData["time"].AsInt = CuriousUtilities.ToUnixTimestamp();
        levelData["width"].AsInt = mapWidth;
        levelData["height"].AsInt = mapHeight;
        levelData["par"].AsInt = 99;

        // Rows are written from the top down and left to right, the order LoadLevel reads, so a
        // saved map loads back in the same layout. In SimpleJSON, indexing with -1 appends a new
        // array element.
        for (int y = mapHeight - 1; y >= 0; y--)
        {
            for (int x = 0; x < mapWidth; x++)
            {
                levelData["objects"][-1].AsInt = TileMap[x, y].objectLayer;
                levelData["options"][-1].AsInt = TileMap[x, y].optionsLayer;
            }
        }

        // Keeping the saved data means the next SaveLevel reuses this id.
        levelJSON = levelData;

        levelData.SaveToFile(path + "/" + id + ".json");
    }
    #endregion

    #region TILE MANAGER
    /// <summary>
    /// Spawns every object for one cell from its stored layers and stores the updated TileData back
    /// into TileMap. It only adds objects, so callers must destroy the cell's previous grid and obj
    /// first. Each position is shifted by half of (size - 1) to centre the map on this transform:
    /// with width 5, x = 0 lands at -2 and x = 4 at +2.
    /// </summary>
    private void GenerateTile(int x, int y, bool select = false) {

        // currentTile is edited locally and stored back near the end with TileMap[x, y] =
        // currentTile, which is how grid, obj and any seesaw link reach the map.
        TileData currentTile = TileMap[x, y];

        GameObject currentObject = null;
        // Per-mechanic y positions. Floor tiles sit at 0, walls and WALL cells one unit up, and
        // exits, tarpits and breakaways half a unit below.
        float painterHeight = 1f;
        float exitDepth = -0.5f;
        float wallSize = 1f;
        float downBlockerHeight = 1f;
        float upBlockerHeight = 0.01f;
        float upDownBlockerHeight = 1f;
        float seesawHeight = 1f;
        float teleporterHeight = 0.75f;
        float reboundHeight = 1f;
        float boostHeight = 0f;
        float paintGrateHeight = 0f;
        float flipflopHeight = 1f;
        float pusherHeight = 1f;
        float patherHeight = 1f;
        float patrolHeight = 1f;
        float breakawayHeight = -0.5f;
        float laserHeight = 0.5f;

        // Mechanics that sit in or flush with the floor get no floor tile under them; every other
        // cell gets one. It is stored in grid so AddTile and ClearTile can destroy it and so
        // clicks on it can be matched to the cell.
        if (currentTile.objectLayer != (int)VariableManager.MechanicEnum.DROP
            && currentTile.objectLayer != (int)VariableManager.MechanicEnum.TARPIT
            && currentTile.objectLayer != (int)VariableManager.MechanicEnum.BOOST
            && currentTile.objectLayer != (int)VariableManager.MechanicEnum.PAINTGRATE
            && currentTile.objectLayer != (int)VariableManager.MechanicEnum.BREAKAWAY) {
            currentObject = Instantiate(GridPrefab);
            currentObject.name = "Grid";
            currentObject.transform.parent = transform.Find("Decoration");
            currentObject.transform.localPosition = new Vector3(currentTile.x, 0, currentTile.y);
            currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
            currentObject.isStatic = true;
            currentObject.GetComponent<Renderer>().material = GridDarkMat;
            currentTile.grid = currentObject;
        }

        // Border cells get a raised wall. For a border cell whose layer matches no case below,
        // this wall also ends up as the cell's obj.
        if (currentTile.x == 0 || currentTile.y == 0 || currentTile.x == mapWidth - 1 || currentTile.y == mapHeight - 1) {
            currentObject = Instantiate(GridPrefab);
            currentObject.name = "Wall";
            currentObject.transform.parent = transform.Find("Decoration");
            currentObject.transform.localPosition = new Vector3(currentTile.x, wallSize, currentTile.y);
            currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
            currentObject.isStatic = true;
        }

        // The left and right borders each get one more wall column outside the map.
        if (currentTile.x == 0) {
            GameObject otherWall = Instantiate(GridPrefab);
            otherWall.name = "ExtraWall";
            otherWall.transform.parent = transform.Find("Decoration");
            otherWall.transform.localPosition = new Vector3(currentTile.x - 1, wallSize, currentTile.y);
            otherWall.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
            otherWall.isStatic = true;
        }
        if (currentTile.x == mapWidth - 1) {
            GameObject otherWall = Instantiate(GridPrefab);
            otherWall.name = "ExtraWall";
            otherWall.transform.parent = transform.Find("Decoration");
            otherWall.transform.localPosition = new Vector3(currentTile.x + 1, wallSize, currentTile.y);
            otherWall.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
            otherWall.isStatic = true;
        }

        // The top and bottom rows add three wall rows beyond the map, and the corner cells extend
        // those rows past the side columns, framing the map with solid wall on every side.
        if (currentTile.y == mapHeight - 1) {
            for (int i = 1; i <= 3; i++)
            {
                GameObject otherWall = Instantiate(GridPrefab);
                otherWall.name = "ExtraWall";
                otherWall.transform.parent = transform.Find("Decoration");
                otherWall.transform.localPosition = new Vector3(currentTile.x, wallSize, currentTile.y + i);
                otherWall.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                otherWall.isStatic = true;

                if (currentTile.x == 0)
                {
                    GameObject otherWalls = Instantiate(GridPrefab);
                    otherWalls.name = "ExtraWall";
                    otherWalls.transform.parent = transform.Find("Decoration");
                    otherWalls.transform.localPosition = new Vector3(currentTile.x - 1, wallSize, currentTile.y + i);
                    otherWalls.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                    otherWalls.isStatic = true;
                }
                else if (currentTile.x == mapWidth - 1)
                {
                    GameObject otherWalls = Instantiate(GridPrefab);
                    otherWalls.name = "ExtraWall";
                    otherWalls.transform.parent = transform.Find("Decoration");
                    otherWalls.transform.localPosition = new Vector3(currentTile.x + 1, wallSize, currentTile.y + i);
                    otherWalls.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                    otherWalls.isStatic = true;
                }
            }            
        }
        if (currentTile.y == 0) {
            for (int i = 1; i <= 3; i++)
            {
                GameObject otherWall = Instantiate(GridPrefab);
                otherWall.name = "ExtraWall";
                otherWall.transform.parent = transform.Find("Decoration");
                otherWall.transform.localPosition = new Vector3(currentTile.x, wallSize, currentTile.y - i);
                otherWall.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                otherWall.isStatic = true;

                if (currentTile.x == 0)
                {
                    GameObject otherWalls = Instantiate(GridPrefab);
                    otherWalls.name = "ExtraWall";
                    otherWalls.transform.parent = transform.Find("Decoration");
                    otherWalls.transform.localPosition = new Vector3(currentTile.x - 1, wallSize, currentTile.y - i);
                    otherWalls.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                    otherWalls.isStatic = true;
                }
                else if (currentTile.x == mapWidth - 1)
                {
                    GameObject otherWalls = Instantiate(GridPrefab);
                    otherWalls.name = "ExtraWall";
                    otherWalls.transform.parent = transform.Find("Decoration");
                    otherWalls.transform.localPosition = new Vector3(currentTile.x + 1, wallSize, currentTile.y - i);
                    otherWalls.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                    otherWalls.isStatic = true;
                }
            }
            
        }

        // When the layer matches no case, as for plain floor, currentObject keeps the last object
        // made above. For interior floor cells obj is then the floor tile itself, which is what
        // lets a click on empty floor be matched to its cell.
        switch (currentTile.objectLayer) {
            case (int)VariableManager.MechanicEnum.PAINTER:
                currentObject = Instantiate(PainterPrefab);
                currentObject.name = "Painter";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, painterHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                // The painter component is configured from the options layer.
                PainterEditor pe = currentObject.GetComponent<PainterEditor>();
                pe.Setup(currentTile.optionsLayer);
                break;

            case (int)VariableManager.MechanicEnum.DROP:
                currentObject = Instantiate(ExitPrefab);
                currentObject.name = "Exit";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, exitDepth, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                // The exit's colour is SaveManager.GameColors indexed by the options layer.
                currentObject.GetComponent<Renderer>().material.color = SaveManager.GameColors[currentTile.optionsLayer];
                break;

            case (int)VariableManager.MechanicEnum.WALL:
                currentObject = Instantiate(GridPrefab);
                currentObject.name = "Wall";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, wallSize, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                break;

            case (int)VariableManager.MechanicEnum.BLOCKER_DOWN:
                currentObject = Instantiate(BlockerDownPrefab);
                currentObject.name = "BlockerDown";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, downBlockerHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                break;

            case (int)VariableManager.MechanicEnum.BLOCKER_UP:
                currentObject = Instantiate(BlockerUpPrefab);
                currentObject.name = "BlockerUp";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, upBlockerHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                break;

            case (int)VariableManager.MechanicEnum.BLOCKER_UPDOWN:
                currentObject = Instantiate(BlockerUpDownPrefab);
                currentObject.name = "BlockerUpDown";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, upDownBlockerHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                break;

            case (int)VariableManager.MechanicEnum.SEESAW:
                currentObject = Instantiate(SeesawPrefab);
                currentObject.name = "Seesaw";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, seesawHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                // A seesaw with no link takes the first free value from the sorted pool; for
                // example, with pool [1, 11, 2, ...] it gets 1 and the pool becomes [11, 2, ...].
                // Remove then takes a loaded or chosen value out of the pool as well, and does
                // nothing if the value is not there.
                if (currentTile.optionsLayer == 0)
                {
                    currentTile.optionsLayer = AvailableSeesawLinks[0];
                    AvailableSeesawLinks.RemoveAt(0);
                }
                AvailableSeesawLinks.Remove(currentTile.optionsLayer);
                
                SeesawEditor se = currentObject.GetComponent<SeesawEditor>();
                se.Setup(currentTile.optionsLayer);
                // The pool is re-sorted and the seesaw menu refreshed after every seesaw spawn,
                // including each one during loading.
                SortSeesawLinks();
                break;

            case (int)VariableManager.MechanicEnum.TARPIT:
                currentObject = Instantiate(TarpitPrefab);
                currentObject.name = "Tarpit";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, exitDepth, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                currentObject.transform.Find("Paint").GetComponent<Renderer>().material.color = SaveManager.GameColors[7];
                break;

            case (int)VariableManager.MechanicEnum.TELEPORTER:
                currentObject = Instantiate(TeleporterPrefab);
                currentObject.name = "Teleporter";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, teleporterHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                // Teleporters are listed in spawn order. AddTile clears the first entry when
                // another is placed while two are listed.
                TeleportsPlaced.Add(currentObject);
                break;

            case (int)VariableManager.MechanicEnum.REBOUND:
                currentObject = Instantiate(ReboundPrefab);
                currentObject.name = "Rebound";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, reboundHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                Rebound re = currentObject.GetComponent<Rebound>();
                re.Setup(currentTile.optionsLayer);
                break;

            case (int)VariableManager.MechanicEnum.BOOST:
                currentObject = Instantiate(BoostPrefab);
                currentObject.name = "Boost";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, boostHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
             
                Boost bs = currentObject.GetComponent<Boost>();
                bs.Setup(currentTile.optionsLayer);
                break;

            case (int)VariableManager.MechanicEnum.PAINTGRATE:
                currentObject = Instantiate(PaintGratePrefab);
                currentObject.name = "PaintGrate";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, paintGrateHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                currentObject.transform.Find("Paint").GetComponent<Renderer>().material.color = SaveManager.GameColors[currentTile.optionsLayer];
                currentObject.transform.Find("Paint Particle").GetComponent<Renderer>().material.color = SaveManager.GameColors[currentTile.optionsLayer];

                // The grate component keeps the colour index as well as the tinted renderers.
                currentObject.GetComponent<PaintGrate>().paintColor = currentTile.optionsLayer;
                break;

            case (int)VariableManager.MechanicEnum.FLIPFLOP:
                currentObject = Instantiate(FlipFlopPrefab);
                currentObject.name = "FlipFlop";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, flipflopHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                FlipFlop ff = currentObject.GetComponent<FlipFlop>();
                ff.Setup(currentTile.optionsLayer);
                break;

            case (int)VariableManager.MechanicEnum.PUSHER:
                currentObject = Instantiate(PusherPrefab);
                currentObject.name = "Pusher";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, pusherHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                Pusher p = currentObject.GetComponent<Pusher>();
                // The pusher receives grid coordinates, not its world position.
                p.Setup(currentTile.x, currentTile.y);
                break;

            case (int)VariableManager.MechanicEnum.PATHER:
                currentObject = Instantiate(PatherPrefab);
                currentObject.name = "Pather";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, patherHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                Pathers paw = currentObject.GetComponent<Pathers>();
                // Pather and Patrol share the Pathers component, and both receive grid coordinates
                // plus the option.
                paw.Setup(currentTile.x, currentTile.y, currentTile.optionsLayer);
                break;

            case (int)VariableManager.MechanicEnum.PATROL:
                currentObject = Instantiate(PatrolPrefab);
                currentObject.name = "Patrol";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, patrolHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                Pathers pw = currentObject.GetComponent<Pathers>();
                pw.Setup(currentTile.x, currentTile.y, currentTile.optionsLayer);
                break;

            case (int)VariableManager.MechanicEnum.BREAKAWAY:
                currentObject = Instantiate(BreakawayPrefab);
                currentObject.name = "Breakaway";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, breakawayHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));
                currentObject.transform.Find("Paint").GetComponent<Renderer>().material.color = SaveManager.GameColors[7];
                break;

            case (int)VariableManager.MechanicEnum.LASER:
                currentObject = Instantiate(LaserPrefab);
                currentObject.name = "Laser";
                currentObject.transform.parent = transform.Find("Objects");
                currentObject.transform.localPosition = new Vector3(currentTile.x, laserHeight, currentTile.y);
                currentObject.transform.localPosition += (Vector3.left * ((mapWidth - 1) * 0.5f)) + (Vector3.back * ((mapHeight - 1) * 0.5f));

                Laser las = currentObject.GetComponent<Laser>();
                las.Setup(currentTile.optionsLayer);
                break;
        }

        currentTile.obj = currentObject;
        TileMap[x, y] = currentTile;

        // With select set, SelectTile runs with autoSelect true and opens the colour menu for
        // painters, exits, grates and lasers, or the link menu for seesaws.
        if (select)
        {
            SelectTile(currentObject, true);
        }

        // The test button is re-evaluated after every cell rebuild, including once per cell while
        // a level loads.
        CheckTilemap();
    }

    /// <summary>
    /// Shows the number of exits still placeable on the UI label.
    /// </summary>
    private void UpdateExitCount()
    {
        maxExitText.text = maxExits.ToString();
    }

    /// <summary>
    /// Scans the interior cells and shows the test button only when they contain at least one
    /// PAINTER and at least one DROP; any other mix hides it.
    /// </summary>
    private void CheckTilemap()
    {
        Dictionary<int, int> ObjectList = new Dictionary<int, int>();
        bool foundBlop = false;
        bool foundDrop = false;

        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                if (i == 0 || j == 0 || i == mapWidth - 1 || j == mapHeight - 1)
                    continue;

                TileData currentTile = TileMap[i, j];

                if (ObjectList.ContainsKey(currentTile.objectLayer)) { ObjectList[currentTile.objectLayer]++; }
                else { ObjectList.Add(currentTile.objectLayer, 1); }

                if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.PAINTER) foundBlop = true;
                if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.DROP) foundDrop = true;
            }
        }

        if(foundBlop && foundDrop)
            Manager.ShowTestButton();
        else
            Manager.HideTestButton();
    }
    #endregion
    #region SEESAW OPTIONS
    /// <summary>
    /// Sorts by decimal text rather than numeric value, so each single digit is followed by its
    /// doubled form: [3, 1, 22, 11] becomes [1, 11, 22, 3]. The manager is then asked to rebuild
    /// the seesaw menu.
    /// </summary>
    private void SortSeesawLinks()
    {
        AvailableSeesawLinks = AvailableSeesawLinks.OrderBy(x => x.ToString()).ToList();
        Manager.UpdateSeesawMenu(0);
    }
    #endregion

    #region CHANGE TILE
    /// <summary>
    /// Puts mechanic tile with option on the interior cell whose obj or grid is obj, charges and
    /// refunds the shared counters, and rebuilds the cell. Reapplying the same rotatable mechanic
    /// cycles its option instead of keeping it. placed marks a drag placement from CheckPlacement
    /// and forces a rebuild even when type and option already match.
    /// </summary>
    private void AddTile(GameObject obj, int tile, int option = 0, bool select = false, bool placed = false) {
        // Check if user can place
        if (tile == (int)VariableManager.MechanicEnum.SEESAW && AvailableSeesawLinks.Count <= 0) { return; }

        // Change Tile
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                if (i == 0 || j == 0 || i == mapWidth - 1 || j == mapHeight - 1)
                    continue;

                TileData currentTile = TileMap[i, j];
                // For lasers, laserOption holds the first digit of the two-digit option while the
                // second digit is cycled.
                int laserOption = 0;

                // sameLaser is set when the manager reports this cell's object as its selection or
                // reports LASER as its mechanic. In that case the laser's option is not cycled
                // below.
                bool sameLaser = false;
                if (tile == (int)VariableManager.MechanicEnum.LASER)
                {
                    if (currentTile.obj == Manager.CheckSelection() || tile ==  Manager.CheckMechanic())
                    {
                        sameLaser = true;
                    }                 
                }

                bool sameTile = currentTile.objectLayer == tile;

                // Matching on grid as well as obj lets a click on the floor tile beneath a
                // mechanic select that same cell.
                if (currentTile.obj == obj || currentTile.grid == obj) {
                    // Rotatable mechanics: when the same type is applied again, the cell's stored
                    // option is read back and advanced instead of using the passed option.
                    if (tile == (int)VariableManager.MechanicEnum.REBOUND ||
                        tile == (int)VariableManager.MechanicEnum.BOOST ||
                        tile == (int)VariableManager.MechanicEnum.FLIPFLOP ||
                        tile == (int)VariableManager.MechanicEnum.PATHER ||
                        tile == (int)VariableManager.MechanicEnum.PATROL ||
                        tile == (int)VariableManager.MechanicEnum.LASER)
                    {
                        if(!sameLaser && sameTile)
                        {                       
                            if (tile == (int)VariableManager.MechanicEnum.LASER)
                            {
                                // A laser option of 72 splits into laserOption 7 and option 2.
                                // Only the second digit is cycled.
                                laserOption = int.Parse(currentTile.optionsLayer.ToString()[0].ToString());
                                option = int.Parse(currentTile.optionsLayer.ToString()[1].ToString());
                            }
                            else
                            {
                                option = currentTile.optionsLayer;
                            }

                            // Only the first call of a press advances the option. Later drag calls
                            // in the same press reapply the unchanged value.
                            if (!isDown)
                            {
                                isDown = true;
                         
                                option++;

                                CuriousSound.instance.PlaySound("rotate-block", CuriousSoundSFX.Create, 1f, 1f);
                            }

                            if (tile == (int)VariableManager.MechanicEnum.REBOUND ||
                                tile == (int)VariableManager.MechanicEnum.BOOST ||
                                tile == (int)VariableManager.MechanicEnum.FLIPFLOP ||
                                tile == (int)VariableManager.MechanicEnum.PATHER ||
                                tile == (int)VariableManager.MechanicEnum.LASER)
                            {
                                // These mechanics have four options (0-3), so 3 advances to 4 and
                                // wraps to 0. Patrol has eight (0-7).
                                if (option > 3)
                                {
                                    option = 0;
                                }
                            }
                            else if(tile == (int)VariableManager.MechanicEnum.PATROL)
                            {
                                if (option > 7)
                                {
                                    option = 0;
                                }
                            }
                        }
                    }
                }

                if (currentTile.obj == obj || currentTile.grid == obj) {
                    // Nothing changes when type and option already match, unless placed forces a
                    // rebuild.
                    if (currentTile.objectLayer != tile || currentTile.optionsLayer != option || placed) {
                       
                        // Placing a teleporter on a cell that holds none, while two are already
                        // listed, first erases the oldest.
                        if (tile == (int)VariableManager.MechanicEnum.TELEPORTER && !sameTile && TeleportsPlaced.Count >= 2) {
                            ClearTile(TeleportsPlaced[0]);
                        }

                        // Mechanic ids from BLOCKER_DOWN upward are inventory blocks. Switching a
                        // cell to one costs one from SaveManager.Blocks[tile]; with none left, the
                        // placement aborts with the NotEnoughBlocks notice and the cell is left
                        // unchanged.
                        if (tile >= (int)VariableManager.MechanicEnum.BLOCKER_DOWN && !sameTile)
                        {
                            if(SaveManager.Blocks[tile] > 0)
                            {
                                CuriousSound.instance.PlaySound("tool-misc-block", CuriousSoundSFX.Create, 1f, 1f);
                                SaveManager.Blocks[tile]--;
                                Manager.UpdateMechanicCount(tile);
                            }
                            else
                            {               
                                Manager.NotEnoughBlocks();
                                return;
                            }
                        }
                        else if (!sameTile) {
                            if (tile == (int)VariableManager.MechanicEnum.WALL)
                            {
                                CuriousSound.instance.PlaySound("tool-wall-block", CuriousSoundSFX.Create, 1f, 1f);
                            }
                            else if (tile == (int)VariableManager.MechanicEnum.PAINTER)
                            {
                                CuriousSound.instance.PlaySound("tool-smoosh", CuriousSoundSFX.Create, 1f, 1f);
                            }
                            else
                            {
                                CuriousSound.instance.PlaySound("tool-misc-block", CuriousSoundSFX.Create, 1f, 1f);
                            }
                        }

                        // An exit being replaced is refunded before a new one is charged, so
                        // recolouring an exit (DROP over DROP) nets zero even with none left.
                        // Placing a new exit when the count is 0 returns without changing the
                        // cell.
                        if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.DROP)
                        {
                            maxExits++;
                            UpdateExitCount();
                        }

                        if (tile == (int)VariableManager.MechanicEnum.DROP)
                        {
                            if (maxExits > 0)
                            {
                                maxExits--;
                                UpdateExitCount();
                            }
                            else
                            {
                                print("Reached Max Exits!");
                                return;
                            }
                        }

                        // The old tile's seesaw link and teleporter slot are returned only once the
                        // new tile is allowed, so a failed placement leaves them as they were.
                        if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.SEESAW)
                        {
                            AvailableSeesawLinks.Add(currentTile.optionsLayer);
                            SortSeesawLinks();
                        }
                        if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.TELEPORTER)
                        {
                            TeleportsPlaced.Remove(currentTile.obj);
                        }

                        // The old inventory block goes back to stock only when the type changes.
                        // Changing just the option keeps the original charge.
                        if (currentTile.objectLayer >= (int)VariableManager.MechanicEnum.BLOCKER_DOWN && !sameTile)
                        {
                            SaveManager.Blocks[currentTile.objectLayer]++;
                            Manager.UpdateMechanicCount(tile);
                        }

                        // Rejoins the laser digits: laserOption 7 and option 3 give "73", which
                        // parses to 73. When no rotation ran, laserOption is 0 and the option
                        // passes through unchanged, since "0" + "30" parses to 30.
                        if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.LASER)
                        {
                            option = int.Parse(laserOption.ToString() + option.ToString());
                        }

                        // The old objects are destroyed before GenerateTile spawns the
                        // replacements. A new grid is recorded only for mechanics that take a
                        // floor tile.
                        Destroy(currentTile.grid);
                        Destroy(currentTile.obj);

                        currentTile.objectLayer = tile;
                        currentTile.optionsLayer = option;
                        TileMap[i, j] = currentTile;
                        GenerateTile(i, j, select);

                        // Painter, exit and paint grate act as one-shot tools: after one is
                        // placed, the toolbar selection is cleared.
                        if(tile == (int)VariableManager.MechanicEnum.PAINTER
                            || tile == (int)VariableManager.MechanicEnum.DROP
                            || tile == (int)VariableManager.MechanicEnum.PAINTGRATE)
                        {
                            Manager.SwitchSelected(string.Empty);
                        }

                        if (tile == (int)VariableManager.MechanicEnum.LASER && sameLaser)
                        {
                            Manager.SwitchSelected(string.Empty);
                        }
                        // Tutorial animations are queued for first-time events. Each flag is
                        // recorded as seen at once, so every animation plays only once.
                        List<AnimationQueue> queueList = new List<AnimationQueue>();

                        if (SaveManager.OptionBlocks.Contains(tile))
                        {
                            if (!SaveManager.CheckTutorialSeen("create-mechanic-placed"))
                            {
                                SaveManager.AddTutorialSeen("create-mechanic-placed");
                                queueList.Add(new HandAnimationQueue("mechanic-4", TileMap[i, j].obj.transform));                    
                            }
                        }

                        // Inventory mechanics that have an entry in gifData play a GIF tutorial
                        // sequence the first time one is placed.
                        if (tile >= (int)VariableManager.MechanicEnum.BLOCKER_DOWN)
                        {
                            if (SaveManager.gifData.ContainsKey(tile))
                            {
                                string gifName = SaveManager.gifData[tile];
                                if (!SaveManager.CheckTutorialSeen("tutorial-gif-" + gifName))
                                {
                                    SaveManager.AddTutorialSeen("tutorial-gif-" + gifName);

                                    queueList.Add(new StartGIFQueue(gifName));
                                    queueList.Add(new LazloAnimationQueue("tutorial-fly-in"));
                                    queueList.Add(new GIFAnimationQueue(3f));
                                    queueList.Add(new LazloAnimationQueue("tutorial-fly-off"));
                                    queueList.Add(new EndGIFQueue());
                                }
                            }
                        }

			            if (queueList.Count > 0)
			            {
			                LazloController.instance.PlayAnimationQueue(queueList);
			            }

			            // Leaves the inner loop once the cell is handled; the outer loop still
			            // walks the remaining columns.
			            break;
                    }
                }
            }
        }     
    }

    /// <summary>
    /// Resets the interior cell whose obj is obj to FLOOR with option 0, returns its seesaw link,
    /// teleporter slot, inventory block or exit to the shared counters, and rebuilds the cell.
    /// Floor cells, and hits that only match a mechanic's floor tile, are left alone.
    /// </summary>
    private void ClearTile(GameObject obj) {
        // Change Tile
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                if (i == 0 || j == 0 || i == mapWidth - 1 || j == mapHeight - 1)
                    continue;

                TileData currentTile = TileMap[i, j];

                if (currentTile.obj == obj && currentTile.objectLayer != (int)VariableManager.MechanicEnum.FLOOR) {

                    CuriousSound.instance.PlaySound("erase-tool", CuriousSoundSFX.Create, 1f, 1f);

                    if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.SEESAW)
                    {
                        AvailableSeesawLinks.Add(currentTile.optionsLayer);
                        SortSeesawLinks();
                    }
                    if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.TELEPORTER)
                    {
                        TeleportsPlaced.Remove(currentTile.obj);
                    }

                    // Erasing an inventory mechanic returns one block of that type to stock.
                    if (currentTile.objectLayer >= (int)VariableManager.MechanicEnum.BLOCKER_DOWN)
                    {
                        SaveManager.Blocks[currentTile.objectLayer]++;
                        Manager.UpdateMechanicCount(0);
                    }

                    if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.DROP)
                    {
                        maxExits++;
                        UpdateExitCount();
                    }

                    Destroy(currentTile.grid);
                    Destroy(currentTile.obj);
                    currentTile.objectLayer = (int)VariableManager.MechanicEnum.FLOOR;
                    currentTile.optionsLayer = 0;
                    TileMap[i, j] = currentTile;
                    GenerateTile(i, j);                       
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Finds the interior cell whose obj or grid is the collider's object. (0,0) is a border cell
    /// that is never matched, so it doubles as "no cell" for a null collider or a hit outside the
    /// editable area, the same value prevHit is reset to.
    /// </summary>
    private Vector2 FindPos(Collider collide)
    {
        if (collide == null)
        {
            return new Vector2(0, 0);
        }

        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                if (i == 0 || j == 0 || i == mapWidth - 1 || j == mapHeight - 1)
                    continue;

                TileData currentTile = TileMap[i, j];

                if (currentTile.obj == collide.gameObject || currentTile.grid == collide.gameObject)
                {
                    return new Vector2(i, j);
                }
            }
        }

        return new Vector2(0, 0);
    }

    /// <summary>
    /// Closes every menu, finds the interior cell whose obj is obj and reacts according to the
    /// object's name. Painters, exits and grates open the colour menu and seesaws open the link
    /// menu. Rebound, Boost, FlipFlop, Pather and Patrol go to AddTile with their current option,
    /// which advances them one step per press.
    /// </summary>
    private void SelectTile(GameObject obj, bool autoSelect)
    {
        Manager.HideSelection();
        Manager.HideColorMenu();
        Manager.HideSeesawMenu();
        Manager.HideMechanicMenu();
        Manager.HideMechanicChosen();
        selectedObject = null;

        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                if (i == 0 || j == 0 || i == mapWidth - 1 || j == mapHeight - 1)
                    continue;

                TileData currentTile = TileMap[i, j];

                if (currentTile.obj == obj)
                {
                    CuriousSound.instance.PlaySound("tool-select", CuriousSoundSFX.Create, 1f, 1f);
                    TileMap[i, j] = currentTile;
                    selectedObject = obj;

                    if (selectedObject.name == "Painter")
                    {
                        // Index lists for the manager's colour menu. Painters and exits share one
                        // list, and lasers and paint grates share another.
                        Manager.ShowColorMenu(new List<int>{ 1, 4, 3, 5, 2, 6, 0 });
                        Manager.ShowSelection(selectedObject);
                    }
                    else if (selectedObject.name == "Exit")
                    {
                        Manager.ShowColorMenu(new List<int>{ 1, 4, 3, 5, 2, 6, 0 });
                        Manager.ShowSelection(selectedObject);
                    }
                    else if (selectedObject.name == "Seesaw")
                    {
                        Manager.ShowSeesawMenu(currentTile.optionsLayer);
                        Manager.ShowSelection(selectedObject);
                    }
                    else if (selectedObject.name == "Rebound")
                    {
                        AddTile(selectedObject, (int)VariableManager.MechanicEnum.REBOUND, currentTile.optionsLayer);
                    }
                    else if (selectedObject.name == "Boost")
                    {
                        AddTile(selectedObject, (int)VariableManager.MechanicEnum.BOOST, currentTile.optionsLayer);
                    }
                    else if (selectedObject.name == "FlipFlop")
                    {
                        AddTile(selectedObject, (int)VariableManager.MechanicEnum.FLIPFLOP, currentTile.optionsLayer);
                    }
                    else if (selectedObject.name == "Pather")
                    {
                        AddTile(selectedObject, (int)VariableManager.MechanicEnum.PATHER, currentTile.optionsLayer);
                    }
                    else if (selectedObject.name == "Patrol")
                    {
                        AddTile(selectedObject, (int)VariableManager.MechanicEnum.PATROL, currentTile.optionsLayer);
                    }
                    else if (selectedObject.name == "Laser")
                    {
                        // Right after a laser is placed, autoSelect opens its colour menu. A later
                        // click on it goes through AddTile and turns it instead.
                        if (!autoSelect)
                        {
                            AddTile(selectedObject, (int)VariableManager.MechanicEnum.LASER, currentTile.optionsLayer);
                        }
                        else
                        {
                            Manager.ShowColorMenu(new List<int> { 1, 3, 2, 7});
                            Manager.ShowSelection(selectedObject);
                        }
                    }
                    else if (selectedObject.name == "PaintGrate")
                    {
                        Manager.ShowColorMenu(new List<int> { 1, 3, 2, 7 });
                        Manager.ShowSelection(selectedObject);
                    }
                    break;
                }
            }
        }
    }
    #endregion

    #region MOUSE CALCULATION
    /// <summary>
    /// Called every frame while the button is held with a tool active. It casts from the game
    /// camera and applies the tool only when the pointer reaches a different cell than last time,
    /// so dragging paints each cell once.
    /// </summary>
    private void CheckPlacement(string type)
    {                                        
        Ray ray = GameCam.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit))
        {
            Vector2 hitPos = FindPos(hit.collider);
            if (hitPos != prevHit)
            {
                prevHit = hitPos;
                switch (type)
                {
                    case "Block":
                        AddTile(hit.collider.gameObject, (int)VariableManager.MechanicEnum.WALL, 0, false, true);
                        break;
                    case "Blop":
                        AddTile(hit.collider.gameObject, (int)VariableManager.MechanicEnum.PAINTER, 0, true, true);
                        break;
                    case "Drop":
                        AddTile(hit.collider.gameObject, (int)VariableManager.MechanicEnum.DROP, 0, true, true);
                        break;
                    case "Erase":
                        ClearTile(hit.collider.gameObject);
                        break;
                    case "Mechanic":
                        // Lasers start at option 70, first digit 7 and direction 0. Lasers,
                        // grates, painters and exits are selected after placement so their colour
                        // menu opens at once.
                        if (selectedMechanic == (int)VariableManager.MechanicEnum.LASER)
                        {
                            AddTile(hit.collider.gameObject, selectedMechanic, 70, true, true);
                        }
                        else if(selectedMechanic == (int)VariableManager.MechanicEnum.PAINTGRATE)
                        {
                            AddTile(hit.collider.gameObject, selectedMechanic, 0, true, true);
                        }
                        else
                        {
                            AddTile(hit.collider.gameObject, selectedMechanic, 0, false, true);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Physics2D.Raycast with a zero direction tests only the point under the cursor in UI-camera
    /// space. If a UI collider is there, the 3D pick is skipped.
    /// </summary>
    private void CheckSelect()
    {
        RaycastHit2D result = Physics2D.Raycast(UICam.ScreenPointToRay(Input.mousePosition).origin, Vector2.zero);
        if (result.collider == null)
        {
            Ray ray = GameCam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                SelectTile(hit.collider.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Applies a colour chosen in the menu by re-adding the selected object's tile with that
    /// option, then closes all menus. For a laser the colour becomes the first digit and the
    /// direction resets to 0: 3 becomes "30", which parses to 30.
    /// </summary>
    public void CheckColor(int option)
    {
        // The name is read first because selectedObject is cleared in each branch, and the
        // tutorial coroutine needs the name to find the rebuilt object.
        string name = selectedObject.name;

        if (selectedObject.name == "Painter")
        {
            AddTile(selectedObject, (int)VariableManager.MechanicEnum.PAINTER, option);
            Manager.HideSelection();
            Manager.HideColorMenu();
            Manager.HideSeesawMenu();
            Manager.HideMechanicMenu();
            Manager.HideMechanicChosen();
            selectedObject = null;
        }
        else if (selectedObject.name == "Exit")
        {
            AddTile(selectedObject, (int)VariableManager.MechanicEnum.DROP, option);
            Manager.HideSelection();
            Manager.HideColorMenu();
            Manager.HideSeesawMenu();
            Manager.HideMechanicMenu();
            Manager.HideMechanicChosen();
            selectedObject = null;
        }
        else if(selectedObject.name == "PaintGrate")
        {
            AddTile(selectedObject, (int)VariableManager.MechanicEnum.PAINTGRATE, option);
            Manager.HideSelection();
            Manager.HideColorMenu();
            Manager.HideSeesawMenu();
            Manager.HideMechanicMenu();
            Manager.HideMechanicChosen();
            selectedObject = null;
        }
        else if (selectedObject.name == "Laser")
        {                     
            AddTile(selectedObject, (int)VariableManager.MechanicEnum.LASER, int.Parse(option.ToString() + 0));
            Manager.HideSelection();
            Manager.HideColorMenu();
            Manager.HideSeesawMenu();
            Manager.HideMechanicMenu();
            Manager.HideMechanicChosen();
            selectedObject = null;
        }
        // Restarting the coroutine keeps only one pending tutorial check when colours are picked
        // in quick succession.
        StopAllCoroutines();
        StartCoroutine(ColorDelayTutorial(name));
    }

    /// <summary>
    /// Waits until the end of the frame, then, on the first colour change ever, points a hand
    /// animation at the object found by name. GameObject.Find returns any active object with that
    /// name, which with several painters may not be the edited one.
    /// </summary>
    IEnumerator ColorDelayTutorial(string type)
    {
        yield return new WaitForEndOfFrame();

        if (!SaveManager.CheckTutorialSeen("create-color-change"))
        {
            SaveManager.AddTutorialSeen("create-color-change");

            List<AnimationQueue> queueList = new List<AnimationQueue>
            {
                new HandAnimationQueue("create-color-2", GameObject.Find(type).transform)
            };

            LazloController.instance.PlayAnimationQueue(queueList);
        }
    }

    /// <summary>
    /// Sets the link value of the selected seesaw. A one-digit value pairs with its doubled form (3
    /// with 33) and a two-digit value with its first digit (33 with 3). Any other seesaw already
    /// holding the value is erased first, and its cell then gets the partner value if no seesaw holds
    /// it.
    /// </summary>
    public void CheckSeesaw(string value)
    {
        // The value arrives as text so its digit count can decide the partner value.
        int option = int.Parse(value);

        if (selectedObject.name == "Seesaw")
        {
            int partnerOption = 0;

            // "3" gives partner 33, and "33" gives partner 3.
            if (value.Length == 1)
            {
                partnerOption = int.Parse(value + value);
            }
            if(value.Length == 2)
            {
                partnerOption = int.Parse(value[0].ToString());
            }

            int clearedX = 0;
            int clearedY = 0;
            bool hasLink = false;

            for (int i = 0; i < mapWidth; i++)
            {
                for (int j = 0; j < mapHeight; j++)
                {
                    if (i == 0 || j == 0 || i == mapWidth - 1 || j == mapHeight - 1)
                        continue;

                    TileData currentTile = TileMap[i, j];                   

                    // Any other seesaw already holding the chosen value is erased and its cell
                    // remembered. If several match, the last one scanned is remembered.
                    if (currentTile.objectLayer == (int)VariableManager.MechanicEnum.SEESAW && currentTile.optionsLayer == option)
                    {
                        if (currentTile.obj != selectedObject)
                        {
                            clearedX = i;
                            clearedY = j;
                            hasLink = true;
                            ClearTile(currentTile.obj);
                        }
                    }                  

                }
            }

            // The selected seesaw takes the value. Its old value is returned to the pool inside
            // AddTile.
            AddTile(selectedObject, (int)VariableManager.MechanicEnum.SEESAW, option);
         
            // After ClearTile, the erased cell's obj is its new floor tile, so AddTile on it
            // places a seesaw there carrying the partner value, but only when no seesaw already
            // holds the partner. For example, choosing 3 erases the old 3, and that cell becomes
            // 33 if no 33 exists.
            if (hasLink)
            {
                bool foundSeesaw = false;
                for(int i = 0; i < mapWidth; i++)
                {
                    for (int j = 0; j < mapHeight; j++)
                    {
                        if (i == 0 || j == 0 || i == mapWidth - 1 || j == mapHeight - 1)
                            continue;

                        TileData partnerTile = TileMap[i, j];

                        if(partnerTile.objectLayer == (int)VariableManager.MechanicEnum.SEESAW && partnerTile.optionsLayer == partnerOption)
                        {
                            foundSeesaw = true;
                            // This break leaves only the inner loop, but foundSeesaw stays true,
                            // which is all that is checked afterward.
                            break;
                        }
                    }
                }

                if (!foundSeesaw)
                {
                    AddTile(TileMap[clearedX, clearedY].obj, (int)VariableManager.MechanicEnum.SEESAW, partnerOption);
                }               
            }

            Manager.HideSelection();
            Manager.HideColorMenu();
            Manager.HideSeesawMenu();
            Manager.HideMechanicMenu();
            Manager.HideMechanicChosen();
            selectedObject = null;
        }
    }

    /// <summary>
    /// value is a mechanic id as text, or "Add". "Add", or a mechanic with no blocks left in stock,
    /// opens the shop dialog; otherwise the mechanic becomes the active one for the "Mechanic"
    /// tool.
    /// </summary>
    public void CheckMechanic(string value)
    {
        int tileCount = 0;

        if (value != "Add")
        {
            tileCount = SaveManager.Blocks[int.Parse(value)];
        }

        if (value == "Add" || tileCount <= 0)
        {
            PersistantUI.instance.ShowShopDialog("MakeButton", this);
        }
        else
        {
            selectedMechanic = int.Parse(value);
            Manager.HideSelection();
            Manager.HideColorMenu();
            Manager.HideSeesawMenu();
            Manager.HideMechanicMenu();

            // Choosing BLANK hides the chosen-mechanic display and clears the toolbar selection,
            // so no tool is active afterward.
            if(selectedMechanic != (int)VariableManager.MechanicEnum.BLANK)
            {
                Manager.ShowMechanicChosen(selectedMechanic);
            }
            else
            {
                Manager.HideMechanicChosen();
                Manager.SwitchSelected(string.Empty);
            }
        }
    }
    #endregion
    #region OTHER
    /// <summary>
    /// Blocks map input for the given number of seconds, counted down in Update.
    /// </summary>
    public void SetPlacementDelay(float delay)
    {
        placementDelay = delay;
    }

    public void ResetMechanicSelected()
    {
        selectedMechanic = (int)VariableManager.MechanicEnum.BLANK;
    }

    /// <summary>
    /// Calls Setup(-1) on every PainterEditor under this object, inactive ones included, because of
    /// the true argument to GetComponentsInChildren.
    /// </summary>
    public void UpdatePainters()
    {
        foreach(PainterEditor pa in transform.GetComponentsInChildren<PainterEditor>(true))
        {
            pa.Setup(-1);
        }
    }
    #endregion
    #region UPDATE
    /// <summary>
    /// Starts blocking input if the button is held while the camera reports skipping. Releasing the
    /// button clears the block, so it lasts for the rest of that press.
    /// </summary>
    private void UpdatePrevention()
    {
        if(Input.GetMouseButton(0) && LazloCamera.instance.GetIsSkipping())
        {
            preventInput = true;
        }

        if (Input.GetMouseButtonUp(0))
        {                     
            preventInput = false;
        }
    }

    /// <summary>
    /// Each frame this counts down the placement delay, updates the input block and then handles
    /// the mouse: a press with no tool selects, a release resets the drag state, and holding
    /// applies the active tool.
    /// </summary>
    void Update () {

        placementDelay -= Time.deltaTime;
        if (placementDelay <= 0) { placementDelay = 0; }

        UpdatePrevention();

        // Map input is handled only after the delay has run out, while the manager's isShowing is
        // false and tk2d UI input is enabled.
        if (placementDelay <= 0 && !Manager.isShowing && tk2dUIManager.Instance.InputEnabled) {       

            if (Input.GetMouseButtonDown(0) && !preventInput)
            {              
                // Selection happens only when no tool is active. With a tool active, the hold
                // branch below handles the press instead.
                if (string.IsNullOrEmpty(Manager.selectedItem))
                    CheckSelect();
            }

            // Release ends the press: the next press may rotate again, and the next drag acts even
            // on the cell where the last one stopped.
            if (Input.GetMouseButtonUp(0))
            {
                isDown = false;
                prevHit = Vector2.zero;
            }

            // Runs every frame the button is held. Each tool button name maps to one
            // CheckPlacement action, and any other value does nothing.
            if (Input.GetMouseButton(0) && !preventInput) {
                
                if (Manager.selectedItem == "BlockButton")
                {
                    CheckPlacement("Block");
                }

                if (Manager.selectedItem == "BlopButton")
                {
                    CheckPlacement("Blop");
                }

                if (Manager.selectedItem == "DropButton")
                {
                    CheckPlacement("Drop");
                }
                
                if (Manager.selectedItem == "EraseButton")
                {
                    CheckPlacement("Erase");
                }
                
                if (Manager.selectedItem == "MechanicButton")
                {
                    CheckPlacement("Mechanic");
                }
            }                       
        }
    }
    #endregion
}
