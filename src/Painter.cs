/*
 * Moves one paint blob across a tile grid and animates it. A swipe picks a direction, and Movement
 * then walks GenerateLevel.instance.TileMap one tile at a time, building a DOTween sequence whose
 * callbacks react to walls, exits, pits, teleporters, rebounds, boosts, flip-flops, lasers,
 * pushers and other blobs. The grid position x and y is updated while the sequence is being
 * planned, so it is ahead of the visible animation. Callbacks such as CollideRebound, CollideBoost
 * and TeleportMove start further Movement calls, so one swipe can chain many moves. The Mobius
 * fields watch those chains for repeated visits and pop the blob when a loop is found.
 * GenerateLevel.instance.isMoving is a lock shared by all blobs, and input is ignored while it is
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Painter : MonoBehaviour
{
    /// <summary>
    /// Index into SaveManager.GameColors; FindMix combines these indices and index 7 pops the blob
    /// in LerpColor.
    /// </summary>
    [HideInInspector]
    public int color;
    /// <summary>
    /// Grid cell in TileMap. Movement writes the final cell as soon as a move is planned, so other
    /// blobs see the new cell before this one arrives.
    /// </summary>
    public int x, y;

    /// <summary>
    /// Rebuilt by every Movement call; a chained move started from a callback replaces it.
    /// </summary>
    Sequence moveSeq;
    /// <summary>
    /// Sequences killed by CleanSequences whenever a new collide or mix animation takes over either
    /// blob.
    /// </summary>
    Sequence collideSeq;
    Sequence mixSeq;
    Sequence breakawaySeq;

    /// <summary>
    /// Seconds each single-tile DOMove takes inside moveSeq.
    /// </summary>
    private float speed = 0.08f;

    /// <summary>
    /// Direction of the last move that actually started. Update uses it for facing, TeleportMove
    /// repeats it, and Movement keeps the previous value for ForcedMovement.
    /// </summary>
    private int lastXMove;
    private int lastYMove;
    private int inputX;
    private int inputY;

    public bool isMixed = false;
    public bool isDead = false;
    public bool isExit = false;
    public bool isPopping = false;

    /// <summary>
    /// Set by Explode so LerpColor stops recoloring a blob that is already turning gray.
    /// </summary>
    private bool isExploding = false;
    /// <summary>
    /// Set by FlagExit when the drop into an exit begins; from then on AddLaser ignores new lasers.
    /// </summary>
    private bool isExiting = false;

    private Vector2 StartPos;

    /// <summary>
    /// Screen-space pixels the pointer must travel before a press counts as a swipe instead of a
    /// tap.
    /// </summary>
    private float MoveThreshold = 50f;
    private bool isMoving = false;

    /// <summary>
    /// True between an accepted HandleDown and its HandleRelease; Update drives the stretch preview
    /// only while it is set.
    /// </summary>
    private bool isDown = false;
    
    /// <summary>
    /// Yaw in degrees picked by AnticipateRebound; Update turns toward it while PaintDeform reports
    /// a rebound deform.
    /// </summary>
    private int reboundDirection;
    /// <summary>
    /// Snapped drag direction from the previous frame; a change re-pivots the Rotator.
    /// </summary>
    private Vector2 CurrDirection;
    private Transform Rotator;
    [HideInInspector]
    public Transform Blop;
    /// <summary>
    /// Sides found blocked when the press started; Update skips the stretch toward those sides.
    /// </summary>
    private List<string> AdjacentBlocks;

    /// <summary>
    /// One entry per AddLaser call; duplicates are allowed and RemoveLaser takes out a single
    /// matching entry.
    /// </summary>
    private List<int> laserColors = new List<int>();

    /// <summary>
    /// Loop trackers that hold the first visit since the last reset. Reaching the same object again
    /// in the same direction means the chain has looped, and MobiusPop ends it.
    /// </summary>
    private MobiusData MobiusTeleport = null;
    private MobiusData MobiusRebound = null;
    private MobiusData MobiusBoost = null;

    /// <summary>
    /// Cleared only by ResetMobiusFlipFlop, not by ResetMobius, so it survives the ResetMobius call
    /// made when a flip-flop is passed.
    /// </summary>
    private MobiusData MobiusFlipFlop = null;
    /// <summary>
    /// Every rebound or boost hit in the current chain. When one object and direction pair appears
    /// twice, the list is emptied and that entry becomes the new anchor.
    /// </summary>
    private List<MobiusData> MobiusReboundList = new List<MobiusData>();
    private List<MobiusData> MobiusBoostList = new List<MobiusData>();
    /// <summary>
    /// Hit counters that raise the sound pitch in CollideRebound and CollideBoost; ResetMobius sets
    /// them back to zero.
    /// </summary>
    private int MobiusReboundCount = 0;
    private int MobiusBoostCount = 0;

    /// <summary>
    /// Must run before any other member, because it resolves Rotator and Blop, which nearly every
    /// method uses. It expects a child named "Rotator" that holds a child named "Blop".
    /// </summary>
    public void Setup(int _x, int _y, int _color)
    {
        Rotator = transform.Find("Rotator");
        Blop = Rotator.Find("Blop");
        // Instantiate gives this blob its own copy of the mesh asset named by the saved form, so
        // changes to this blob's mesh do not reach the shared asset.
        Blop.GetComponent<MeshFilter>().mesh = Instantiate(Resources.Load<Mesh>("Blop/Form/" + SaveManager.Form));

        // The decal name "blank" clears the pattern texture instead of loading one.
        if (SaveManager.Decal != "blank")
            Blop.GetComponent<Renderer>().material.SetTexture("_Pattern", Resources.Load<Texture>("Blop/Decal/" + SaveManager.Decal));
        else
            Blop.GetComponent<Renderer>().material.SetTexture("_Pattern", null);
        // Reading Renderer.material makes a per-renderer material instance, so the color and
        // texture changes made here and later affect only this blob.
        Blop.GetComponent<Renderer>().material.SetFloat("_PatternScale", 6f);
        Blop.GetComponent<Renderer>().material.SetFloat("_PanSpeed", 0.5f);

        x = _x;
        y = _y;
        // SetColor also picks the face and schedules a laser recolor, so Blop must already be set.
        SetColor(_color);
    }

    /// <summary>
    /// With doMix false the color is set directly, and indices 4, 5 and 6 mark the blob as mixed at
    /// full scale; for example, Setup with 5 sets isMixed and scale 1. With doMix true (from Mix),
    /// the first mix grows the blob to full scale with an elastic tween and plays the mix particle.
    /// </summary>
    public void SetColor(int c, bool doMix = false)
    {
        if (!isMixed && doMix)
        {
            isMixed = true;
            transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutElastic);
        }
        
        if (!doMix)
        {
            if (c == 4 || c == 5 || c == 6)
            {
                isMixed = true;
                transform.localScale = Vector3.one;
            }
        }

        color = c;
        Blop.GetComponent<Renderer>().material.color = SaveManager.GameColors[c];

        if (isMixed)
            MixFace();
        else
            NormalFace();

        // Runs after color is stored so that the particle takes the new color.
        if (isMixed && doMix)
            MixExplode();

        // Restarting by name leaves at most one pending ColorLaserDelay, so several calls in one
        // step lead to a single recolor.
        StopCoroutine("ColorLaserDelay");
        StartCoroutine("ColorLaserDelay");
    }

    /// <summary>
    /// After FlagExit a blob that is dropping into an exit takes no new laser colors.
    /// </summary>
    public void AddLaser(int c)
    {
        if (isExiting)
            return;

        laserColors.Add(c);

        StopCoroutine("ColorLaserDelay");
        StartCoroutine("ColorLaserDelay");
    }

    /// <summary>
    /// Removing does not restore the previous color. ColorLaser with an empty list leaves the
    /// current color in place.
    /// </summary>
    public void RemoveLaser(int c)
    {
        laserColors.Remove(c);

        StopCoroutine("ColorLaserDelay");
        StartCoroutine("ColorLaserDelay");
    }

    /// <summary>
    /// Waits for the next fixed update so that all laser additions and removals in that step are
    /// mixed together once.
    /// </summary>
    IEnumerator ColorLaserDelay()
    {
        yield return new WaitForFixedUpdate();
        ColorLaser();
    }

    /// <summary>
    /// Combines every active laser color. For example, lasers 1 and 3 give FindMix 4. ignoreMix
    /// keeps isMixed and the scale unchanged.
    /// </summary>
    void ColorLaser()
    {
        if (laserColors.Count > 0)
        {
            int newColor = FindMix(laserColors);
            LerpColor(newColor, true);
        }
    }

    /// <summary>
    /// The field color changes at once, but the visible color tweens over 0.25 s. An unchanged
    /// index returns early, so the face is not refreshed. Dead or exploding blobs are never
    /// recolored.
    /// </summary>
    void LerpColor(int c, bool ignoreMix)
    {
        if (isDead)
            return;

        if (isExploding)
            return;

        if (color == c)
            return;

        color = c;

        Color newColor = SaveManager.GameColors[c];

        Blop.GetComponent<Renderer>().material.DOColor(newColor, 0.25f).SetEase(Ease.OutCubic);

        // With ignoreMix false the mixed state follows the index: 4, 5 or 6 gives full scale, any
        // other gives 0.9.
        if (!ignoreMix)
        {
            if (c == 4 || c == 5 || c == 6)
            {
                isMixed = true;
                transform.localScale = Vector3.one;
            }
            else
            {
                isMixed = false;
                transform.localScale = Vector3.one * 0.9f;
            }

        }

        if (isMixed)
            MixFace();
        else
            NormalFace();

        // Index 7 ends the blob through StopAndPop, which guards against running twice.
        if(c == 7)
            StopAndPop();
    }

    /// <summary>
    /// Subscribes to the tk2d press and release events. OnDisable undoes this, and CollideExit and
    /// CollidePit call it directly to stop input.
    /// </summary>
    void OnEnable()
    {
        tk2dUIItem uiItem = GetComponent<tk2dUIItem>();

        if (uiItem != null)
        {
            uiItem.OnDownUIItem += HandleDown;
            uiItem.OnReleaseUIItem += HandleRelease;
        }
    }

    /// <summary>
    /// Removing a handler that is not subscribed does nothing in C#, so repeated calls cause no
    /// harm.
    /// </summary>
    void OnDisable()
    {
        tk2dUIItem uiItem = GetComponent<tk2dUIItem>();

        if (uiItem != null)
        {
            uiItem.OnDownUIItem -= HandleDown;
            uiItem.OnReleaseUIItem -= HandleRelease;
        }
    }

    /// <summary>
    /// Presses are ignored while the tube or level transition animates, or while any blob is
    /// moving.
    /// </summary>
    void HandleDown(tk2dUIItem clickedItem)
    {
        if (BlopTube.instance.isAnimating || LevelTransition.instance.isAnimating)
            return;

        if (GenerateLevel.instance.isMoving)
            return;

        if (GenerateLevel.instance.isMovingBlock)
            return;

        CuriousSound.instance.PlaySound("blop-tap", CuriousSoundSFX.Game);
        // The blob is lifted to 1.5 while held and the collider center is moved down;
        // HandleRelease puts both back to 1 and zero.
        transform.localPosition = new Vector3(transform.localPosition.x, 1.5f, transform.localPosition.z);
        transform.Find("BlopCollider").GetComponent<SphereCollider>().center = new Vector3(0f, -0.75f, 0f);

        // Built once per press by probing the four neighbours; Update reads it each frame for the
        // stretch preview.
        AdjacentBlocks = new List<string>();

        if (FindAdjacent(x, y, 1, 0))
            AdjacentBlocks.Add("Right");

        if (FindAdjacent(x, y, -1, 0))
            AdjacentBlocks.Add("Left");

        if (FindAdjacent(x, y, 0, 1))
            AdjacentBlocks.Add("Up");

        if (FindAdjacent(x, y, 0, -1))
            AdjacentBlocks.Add("Down");

        // Screen position; both Update and HandleRelease measure the drag from here.
        StartPos = Input.mousePosition;

        // Stops any leftover Rotator scale tween from the last release so Update can set the scale
        // directly.
        DOTween.Kill(Rotator);

        isDown = true;
    }

    /// <summary>
    /// The isDown check makes sure the release belongs to a press that HandleDown accepted.
    /// </summary>
    void HandleRelease(tk2dUIItem clickedItem)
    {
        if (BlopTube.instance.isAnimating || LevelTransition.instance.isAnimating)
            return;

        if (GenerateLevel.instance.isMoving)
            return;

        if (GenerateLevel.instance.isMovingBlock)
            return;

        if (!isDown)
            return;

        // Both locks are set before the tap check; the tap branch releases them again.
        DisableInteraction();
        DisableMove();

        isDown = false;
        transform.localPosition = new Vector3(transform.localPosition.x, 1f, transform.localPosition.z);
        transform.Find("BlopCollider").GetComponent<SphereCollider>().center = new Vector3(0f, 0f, 0f);

        CurrDirection = Vector2.zero;

        DOTween.Kill(Rotator);
        Rotator.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);

        // Release distance below MoveThreshold is a tap: only the drop sound plays and no move is
        // counted.
        float dist = Vector2.Distance(StartPos, Input.mousePosition);

        if (dist < MoveThreshold)
        {
            CuriousSound.instance.PlaySound("blop-drop", CuriousSoundSFX.Game);
            EnableInteraction();
            EnableMove();
            return;
        }

        // dir points from the pointer back to the start, so each component is negated to get the
        // move. Example: a drag from (100,100) to (100,20) gives dir (0,1), so Movement(0,-1)
        // moves down. A 45° drag rounds to (1,1), and the vertical axis wins because dir.y is
        // tested first.
        Vector2 dir = (StartPos - (Vector2)Input.mousePosition).normalized;
        dir = new Vector2(Mathf.Round(dir.x), Mathf.Round(dir.y));

        inputX = -(int)dir.x;
        inputY = -(int)dir.y;

        if(dir.y != 0)
            Movement(0, -(int)dir.y);
        else
            Movement(-(int)dir.x, 0);
    }

    /// <summary>
    /// Called every frame, so the Lerp with deltaTime*10 brings the yaw back to 0 over several
    /// frames while the stretch resets at once.
    /// </summary>
    private void ResetPainter()
    {
        Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, 0, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
        Rotator.localScale = new Vector3(1,1,1);
    }

    /// <summary>
    /// While pressed, the blob stretches toward the drag. Otherwise it turns toward a rebound,
    /// snaps forward when idle, or faces the direction of travel.
    /// </summary>
    void Update()
    {
        if (isDown)
        {
            float dist = Vector2.Distance(StartPos, Input.mousePosition);

            if (dist < MoveThreshold)
            {
                ResetPainter();
            }
            else
            {
                // The stretch grows with drag length: scale = 1 + distance × 0.001, so a 200 px
                // drag gives 1.2 along the drag axis.
                float currDist = Vector2.Distance(StartPos, Input.mousePosition);
                Vector2 dir = (StartPos - (Vector2)Input.mousePosition).normalized;
                dir = new Vector2(Mathf.Round(dir.x), Mathf.Round(dir.y));

                // Ignore diagonals
                if (dir.y != 0)
                    dir.x = 0;

                // Re-pivots only when the snapped direction changes. Rotator moves half a tile
                // off-center along the drag axis, and Blop is re-parented around that move so it
                // keeps its world position. Scaling the Rotator then stretches Blop away from the
                // pivot.
                if (CurrDirection != dir)
                {
                    CurrDirection = dir;
                    Rotator.localPosition = Vector3.zero;
                    Blop.localPosition = Vector3.zero;
                    Rotator.localScale = Vector3.one;

                    if (dir.y != 0)
                    {
                        if (dir.y > 0)
                        {
                            Blop.parent = transform;
                            Rotator.localPosition = new Vector3(0, 0, 0.5f);
                            Blop.parent = Rotator;
                        }
                        else
                        {
                            Blop.parent = transform;
                            Rotator.localPosition = new Vector3(0, 0, -0.5f);
                            Blop.parent = Rotator;
                        }
                    }
                    else
                    {
                        if (dir.x > 0)
                        {
                            Blop.parent = transform;
                            Rotator.localPosition = new Vector3(0.5f, 0, 0);
                            Blop.parent = Rotator;
                        }
                        else
                        {
                            Blop.parent = transform;
                            Rotator.localPosition = new Vector3(-0.5f, 0, 0);
                            Blop.parent = Rotator;
                        }
                    }
                }

                float animThreshold = 0.001f;

                // dir is the reverse of the move, so a positive dir.y is a downward move. That is
                // why it checks "Down" and dir.x > 0 checks "Left".
                if (dir.y != 0)
                {
                    if (dir.y > 0)
                    {
                        if (!AdjacentBlocks.Contains("Down"))
                        {
                            Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, 0, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                            Rotator.localScale = new Vector3(1, 1, 1 + (currDist * animThreshold));
                        }
                        else
                        {
                            ResetPainter();
                        }
                    }
                    else
                    {
                        if (!AdjacentBlocks.Contains("Up"))
                        {
                            Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, 180f, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                            Rotator.localScale = new Vector3(1, 1, 1 + (currDist * animThreshold));
                        }
                        else
                        {
                            ResetPainter();
                        }
                    }
                }
                else
                {
                    if (dir.x > 0)
                    {
                        if (!AdjacentBlocks.Contains("Left"))
                        {
                            Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, 90f, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                            Rotator.localScale = new Vector3(1 + (currDist * animThreshold), 1, 1);
                        }
                        else
                        {
                            ResetPainter();
                        }
                    }
                    else
                    {
                        if (!AdjacentBlocks.Contains("Right"))
                        {
                            Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, -90f, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                            Rotator.localScale = new Vector3(1 + (currDist * animThreshold), 1, 1);
                        }
                        else
                        {
                            ResetPainter();
                        }
                    }
                }
            }
        }
        else
        {
            // A rebound deform turns toward reboundDirection twice as fast as normal travel turns.
            if(Blop.GetComponent<PaintDeform>().isReboundDeforming)
            {
                Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, reboundDirection, Blop.localRotation.eulerAngles.z), Time.deltaTime * 20f);
            }
            else if (!isMoving)
            {
                Blop.localRotation = Quaternion.Euler(Blop.localRotation.eulerAngles.x, 0, Blop.localRotation.eulerAngles.z);
            }
            else
            {
                // The yaw follows the planned move: right gives -90, left 90, up 180 and down 0.
                // The same mapping is used in the drag preview above.
                if (lastXMove > 0)
                {
                    Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, -90, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                }
                else if (lastXMove < 0)
                {
                    Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, 90, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                }
                else if (lastYMove > 0)
                {
                    Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, 180f, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                }
                else if (lastYMove < 0)
                {
                    Blop.localRotation = Quaternion.Lerp(Blop.localRotation, Quaternion.Euler(Blop.localRotation.eulerAngles.x, 0, Blop.localRotation.eulerAngles.z), Time.deltaTime * 10f);
                }
            }
        }
    }

    /// <summary>
    /// Global lock shared by all blobs through GenerateLevel; HandleDown and HandleRelease return
    /// early while it is set.
    /// </summary>
    void DisableInteraction()
    {
        GenerateLevel.instance.isMoving = true;
    }

    void EnableInteraction()
    {
        GenerateLevel.instance.isMoving = false;
    }

    /// <summary>
    /// Per-blob flag; Update uses it only to choose between idle facing and travel facing.
    /// </summary>
    void DisableMove()
    {
        isMoving = true;
    }

    void EnableMove()
    {
        isMoving = false;
    }

    /// <summary>
    /// Marks the end of a whole chain of moves by clearing every loop tracker, including the
    /// flip-flop one.
    /// </summary>
    public void MovementComplete()
    {
        ResetMobius();
        ResetMobiusFlipFlop();
    }

    /// <summary>
    /// Runs as a moveSeq callback when the blob stops in front of a blocker. x and y already hold
    /// the stop cell because Movement updated them while planning.
    /// </summary>
    void EndMove(string direction)
    {
        EnableInteraction(); 
        EnableMove();

        Blop.GetComponent<PaintDeform>().DeformMesh(direction);

        bool doComplete = true;

        TileData currData = GenerateLevel.instance.TileMap[x, y];

        // Check for Breakaway
        if (currData.obj.name == "Breakaway" && !currData.obj.GetComponent<Breakaway>().Filled)
        {
            doComplete = false;
            DisableInteraction();

            CleanSequences();

            breakawaySeq = DOTween.Sequence();
            breakawaySeq.AppendInterval(0.5f);
            breakawaySeq.AppendCallback(() => CollideBreakaway(currData.obj));
            breakawaySeq.Append(transform.DOLocalMoveY(-1.5f, 0.25f, false).SetEase(Ease.InSine));
            breakawaySeq.AppendCallback(() => CollidePit(currData.obj));

            breakawaySeq.Play();
        }

        if (doComplete)
            MovementComplete();
    }

    /// <summary>
    /// Reports whether the neighbour at (currX+dx, currY+dy) stops a move into it. Walls, lasers,
    /// enabled blockers and live Pathers block. Other painters do not block here, because Movement
    /// turns them into mixes.
    /// </summary>
    bool FindAdjacent(int currX, int currY, int dx, int dy)
    {
        TileData tile = GenerateLevel.instance.TileMap[currX + dx, currY + dy];

        if(tile.obj.name == "Wall" || tile.obj.name == "Laser")
        {
            return true;
        }
        else if (tile.obj.name == "BlockerDown" || tile.obj.name == "BlockerUp" || tile.obj.name == "BlockerUpDown" || tile.obj.name == "Seesaw")
        {
            Blocker b = tile.obj.GetComponent<Blocker>();

            if (b.isEnabled)
                return true;
        }

        else if(tile.obj.name == "Rebound")
        {
            Rebound rebound = tile.obj.GetComponent<Rebound>();

            // For a rebound the key checked is on the side facing the mover: moving right (dx = 1)
            // is blocked when the rebound has a "Left" entry.
            if (dx == 1 && rebound.Directions.ContainsKey("Left"))
                return true;
            if (dx == -1 && rebound.Directions.ContainsKey("Right"))
                return true;
            if (dy == 1 && rebound.Directions.ContainsKey("Down"))
                return true;
            if (dy == -1 && rebound.Directions.ContainsKey("Up"))
                return true;
        }
        else if (tile.obj.name == "FlipFlop")
        {
            FlipFlop flipflop = tile.obj.GetComponent<FlipFlop>();

            // An enabled flip-flop blocks unless its currDirection equals the direction of the
            // move.
            if (flipflop.isEnabled)
            {
                if (dx == 1 && flipflop.currDirection != "Right")
                    return true;
                if (dx == -1 && flipflop.currDirection != "Left")
                    return true;
                if (dy == 1 && flipflop.currDirection != "Up")
                    return true;
                if (dy == -1 && flipflop.currDirection != "Down")
                    return true;
            }
        }

        // Check for Pushers
        foreach (Pusher p in GenerateLevel.instance.Pushers)
        {
            if (p.isDead)
                continue;

            if (p.x == currX + dx && p.y == currY + dy)
            {
                if (FindAdjacent(p.x, p.y, dx, dy))
                {
                    return true;
                }
            }
        }

        // Check for Paintbrushes
        foreach (Pathers p in GenerateLevel.instance.Pathers)
        {
            if (p.isDead)
                continue;

            if (p.x == currX + dx && p.y == currY + dy)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reverses the given direction. For example, a rebound that launched up after a move of (1,0)
    /// and is blocked becomes Movement(-1,0,true).
    /// </summary>
    void ForcedMovement(int dX, int dY)
    {
        Movement(dX * -1, dY * -1, true);
    }

    /// <summary>
    /// ignoreMoves marks an automatic move from a teleporter, rebound or boost: no move count and
    /// no move sound, and a move that cannot start completes the chain itself. cannotStop (rebounds
    /// only) bounces back instead of stopping.
    /// </summary>
    void Movement(int dX = 0, int dY = 0, bool ignoreMoves = false, bool cannotStop = false)
    {
        // Kept because lastXMove and lastYMove are overwritten below once the move is known to
        // start.
        int savedLastX = lastXMove;
        int savedLastY = lastYMove;

        DisableInteraction();
        DisableMove();

        // A zero direction cannot happen from a swipe but can arrive from a chained move; it just
        // drops in place.
        if (dX == 0 && dY == 0)
        {
            CuriousSound.instance.PlaySound("blop-drop", CuriousSoundSFX.Game);
            EnableInteraction();
            EnableMove();

            if (ignoreMoves)
                MovementComplete();

            return;
        }

        // Check adjacent
        if (FindAdjacent(x, y, dX, dY))
        {
            CuriousSound.instance.PlaySound("blop-drop", CuriousSoundSFX.Game);
            EnableInteraction();
            EnableMove();

            if (cannotStop)
            {
                ForcedMovement(savedLastX, savedLastY);
            }
            else
            {
                if (ignoreMoves)
                    MovementComplete();
            }

            return;
        }

        // These checks come after the blocked test, so a dead or exited blob plans no move and no
        // sequence.
        if (isDead)
            return;

        if (isExit)
            return;

        lastXMove = dX;
        lastYMove = dY;

        // Only one of dX and dY is non-zero, so exactly one name is chosen.
        string direction = string.Empty;

        if (dX > 0)
            direction = "Right";
        if (dX < 0)
            direction = "Left";
        if (dY > 0)
            direction = "Up";
        if (dY < 0)
            direction = "Down";

        moveSeq = DOTween.Sequence();
        moveSeq.SetEase(Ease.InSine);

        // Leaving a flip-flop tile plays its out animation first.
        TileData currData = GenerateLevel.instance.TileMap[x, y];
        if (currData.obj.name == "FlipFlop")
        {
            moveSeq.AppendCallback(() => CollideFlipFlopOut(currData.obj, direction));
        }

        // The loop looks at the tile at start + i × (dX,dY) and stops only through a break. When a
        // blocker stops the blob, i is stepped back by one so it lands on the last free tile.
        // Exits, pits, teleporters, rebounds, boosts and other blobs are landed on directly.
        // Example: from (2,3) moving right over Grid, Grid, Wall, i reaches 3 at the wall, drops
        // to 2, and x becomes 4.
        int i = 1;

        Vector3 prevVector = transform.position;

        // Set when the move ends in a mix, so the paint-grate check is skipped.
        bool skipPaintGrate = false;

        // The flip-flop crossed on the previous tile. If the next tile holds a blob, its out
        // animation still has to play.
        GameObject prevFlopObj = null;

        while (true)
        {
            bool passFlipFlop = false;

            // Get Current Tile
            TileData data = GenerateLevel.instance.TileMap[x + (i * dX), y + (i * dY)];
            Vector3 moveVector = new Vector3(data.obj.transform.position.x, 1f, data.obj.transform.position.z);

            Debug.DrawRay(data.obj.transform.position, Vector3.up, Color.red, 5f);

            bool doBreak = false;

            // Check for Painters
            foreach (Painter painter in GenerateLevel.instance.Painters)
            {
                if (painter.isExit || painter.isDead)
                    continue;

                // Hitting a live blob ends the move on its cell. CheckMix hops the blob onto it
                // and then mixes or explodes.
                if (painter.x == x + (i * dX) && painter.y == y + (i * dY))
                {
                    moveSeq.AppendCallback(() => CheckMix(prevVector, moveVector, painter));
                    
                    if(prevFlopObj != null)
                        moveSeq.AppendCallback(() => CollideFlipFlopOut(prevFlopObj, direction));

                    x += (i * dX);
                    y += (i * dY);

                    doBreak = true;
                    skipPaintGrate = true;
                    break;
                }
            }

            if (doBreak)
                break;

            // Check for Pushers
            foreach (Pusher pusher in GenerateLevel.instance.Pushers)
            {
                if (pusher.isDead)
                    continue;

                // The blob stops one tile short. EndMove runs before CollidePusher, so the pusher
                // moves in the same direction after the stop.
                if (pusher.x == x + (i * dX) && pusher.y == y + (i * dY))
                {
                    moveSeq.AppendCallback(() => EndMove(direction));
                    moveSeq.AppendCallback(() => CollidePusher(pusher, dX, dY));
                    i--;
                    x += (i * dX);
                    y += (i * dY);

                    doBreak = true;
                    break;
                }
            }

            if (doBreak)
                break;

            // Check for Paintbrushes
            foreach (Pathers p in GenerateLevel.instance.Pathers)
            {
                if (p.isDead)
                    continue;

                if (p.x == x + (i * dX) && p.y == y + (i * dY))
                {
                    moveSeq.AppendCallback(() => EndMove(direction));
                    i--;
                    x += (i * dX);
                    y += (i * dY);

                    doBreak = true;
                    break;
                }
            }

            if (doBreak)
                break;

            // Cleared once the tile after the flip-flop holds no blob; prevFlopObj is only needed
            // for that one tile.
            prevFlopObj = null;

            // Check for Grid
            if (data.obj.name == "Grid" || data.obj.name == "PaintGrate")
            {
                moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
            }
            else if (data.obj.name == "Wall")
            {
                moveSeq.AppendCallback(() => EndMove(direction));
                i--;
                x += (i * dX);
                y += (i * dY);

                break;
            }
            else if (data.obj.name == "Exit")
            {
                Exit exit = data.obj.GetComponent<Exit>();

                // An empty exit takes the blob. The path arcs one unit above the midpoint, reaches
                // the tile, and sinks 1.5 below. An occupied exit is rolled over like plain grid.
                if (exit.Blop == null)
                {
                    Vector3 midPoint = Vector3.Lerp(prevVector, moveVector, 0.5f);
                    Vector3[] path = new[] { midPoint + (Vector3.up * 1f), moveVector, moveVector + (Vector3.down * 1.5f) };

                    moveSeq.AppendCallback(() => FlagExit());
                    moveSeq.Append(transform.DOPath(path, 0.5f, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear));

                    moveSeq.AppendCallback(() => CollideExit(data.obj));
                    x += (i * dX);
                    y += (i * dY);

                    break;
                }
                else
                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
            }
            else if (data.obj.name == "BlockerDown" || data.obj.name == "BlockerUp" || data.obj.name == "BlockerUpDown" || data.obj.name == "Seesaw")
            {
                Blocker blocker = data.obj.GetComponent<Blocker>();

                if (blocker.isEnabled)
                {
                    moveSeq.AppendCallback(() => EndMove(direction));
                    i--;
                    x += (i * dX);
                    y += (i * dY);

                    break;
                }
                else
                {
                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                }
            }
            else if (data.obj.name == "Tarpit")
            {
                Tarpit tar = data.obj.GetComponent<Tarpit>();

                // A filled tarpit is passable. An empty one with no blob swallows this blob. An
                // empty one that already holds a blob adds no tween, and the loop goes on to the
                // next tile.
                if (tar.Filled)
                {
                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                }
                else
                {
                    if (tar.Blop == null)
                    {
                        Vector3 midPoint = Vector3.Lerp(prevVector, moveVector, 0.5f);
                        Vector3[] path = new[] { midPoint + (Vector3.up * 1f), moveVector, moveVector + (Vector3.down * 1.5f) };

                        moveSeq.Append(transform.DOPath(path, 0.5f, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear));
                        moveSeq.AppendCallback(() => CollidePit(data.obj));

                        x += (i * dX);
                        y += (i * dY);

                        break;
                    }
                }
            }
            else if (data.obj.name == "Teleporter")
            {
                // Seed Teleport Data
                if (MobiusTeleport == null)
                {
                    MobiusTeleport = new MobiusData();
                    MobiusTeleport.originalObj = data.obj;
                    MobiusTeleport.originalDirection = direction;
                }
                else
                {
                    if (data.obj == MobiusTeleport.originalObj && direction == MobiusTeleport.originalDirection)
                    {
                        print("Pop Teleport");
                        MobiusPop();
                    }
                }

                moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                moveSeq.AppendCallback(() => CollideTeleporter(data.obj));

                x += (i * dX);
                y += (i * dY);

                break;
            }
            else if (data.obj.name == "Rebound")
            {
                // Directions maps the incoming direction to the outgoing one; a rebound without
                // the incoming key acts as a blocker.
                if (data.obj.GetComponent<Rebound>().Directions.ContainsKey(direction))
                {
                    MobiusData d = new MobiusData();
                    d.originalObj = data.obj;
                    d.originalDirection = direction;
                    MobiusReboundList.Add(d);

                    // Seed Rebound Data
                    if (MobiusRebound == null)
                    {
                        MobiusRebound = d;
                    }
                    else
                    {
                        if (data.obj == MobiusRebound.originalObj && direction == MobiusRebound.originalDirection)
                        {
                            print("Pop Rebound");
                            MobiusPop();
                        }

                        // Looks for two list entries with the same object and direction. Example:
                        // S, then A, B and A again; the second A makes A the anchor and empties
                        // the list, so the next A hit in that direction pops.
                        MobiusData resolvePair = null;
                        foreach (MobiusData m in MobiusReboundList)
                        {
                            foreach(MobiusData m2 in MobiusReboundList)
                            {
                                if(MobiusReboundList.IndexOf(m) != MobiusReboundList.IndexOf(m2) && m.originalObj == m2.originalObj && m.originalDirection == m2.originalDirection)
                                {
                                    resolvePair = m2;
                                    break;
                                }
                            }

                            if (resolvePair != null)
                                break;
                        }

                        if (resolvePair != null)
                        {
                            MobiusReboundList = new List<MobiusData>();
                            MobiusRebound = resolvePair;
                        }                     
                    }

                    moveSeq.AppendCallback(() => AnticipateRebound(data.obj, direction));
                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                    moveSeq.AppendCallback(() => CollideRebound(data.obj, direction));

                    x += (i * dX);
                    y += (i * dY);

                    break;
                }
                else
                {
                    moveSeq.AppendCallback(() => EndMove(direction));
                    i--;
                    x += (i * dX);
                    y += (i * dY);

                    break;
                }
            }
            else if (data.obj.name == "Boost")
            {
                Boost boost = data.obj.GetComponent<Boost>();

                // Tracking is keyed by the boost's own Direction. A boost that already points the
                // way the blob travels is rolled over without a re-launch.
                if (boost.Direction != direction)
                {
                    string savedDirection = data.obj.GetComponent<Boost>().Direction;

                    MobiusData d = new MobiusData();
                    d.originalObj = data.obj;
                    d.originalDirection = savedDirection;
                    MobiusBoostList.Add(d);

                    // Seed Boost Data
                    if (MobiusBoost == null)
                    {
                        MobiusBoost = d;
                    }
                    else
                    {
                        if (data.obj == MobiusBoost.originalObj && savedDirection == MobiusBoost.originalDirection)
                        {
                            print("Pop Boost");
                            MobiusPop();
                        }

                        MobiusData resolvePair = null;
                        foreach (MobiusData m in MobiusBoostList)
                        {
                            foreach (MobiusData m2 in MobiusBoostList)
                            {
                                if (MobiusBoostList.IndexOf(m) != MobiusBoostList.IndexOf(m2) && m.originalObj == m2.originalObj && m.originalDirection == m2.originalDirection)
                                {
                                    resolvePair = m2;
                                    break;
                                }
                            }

                            if (resolvePair != null)
                                break;
                        }

                        if (resolvePair != null)
                        {
                            MobiusBoostList = new List<MobiusData>();
                            MobiusBoost = resolvePair;
                        }
                    }

                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                    moveSeq.AppendCallback(() => CollideBoost(data.obj, direction));

                    x += (i * dX);
                    y += (i * dY);

                    break;
                }
                else
                {
                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                }
            }
            else if (data.obj.name == "FlipFlop")
            {
                FlipFlop flipflop = data.obj.GetComponent<FlipFlop>();

                // A flip-flop lets the blob through only when its currDirection equals the travel
                // direction; otherwise the blob stops in front of it.
                if(flipflop.currDirection != direction)
                {
                    moveSeq.AppendCallback(() => EndMove(direction));
                    i--;
                    x += (i * dX);
                    y += (i * dY);

                    break;
                }
                else
                {
                    // Seed FlipFlop Data
                    ResetMobius();

                    if (MobiusFlipFlop == null)
                    {
                        MobiusFlipFlop = new MobiusData();
                        MobiusFlipFlop.originalObj = data.obj;
                        MobiusFlipFlop.originalDirection = direction;
                    }
                    else
                    {
                        if (data.obj == MobiusFlipFlop.originalObj && direction == MobiusFlipFlop.originalDirection)
                        {
                            print("Pop Flip Flop");
                            MobiusPop();
                        }
                    }

                    prevFlopObj = data.obj;
                    passFlipFlop = true;
                    moveSeq.AppendCallback(() => CollideFlipFlopIn(data.obj, direction));

                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                }
            }
            else if (data.obj.name == "Breakaway")
            {
                Breakaway breakaway = data.obj.GetComponent<Breakaway>();

                // A covered breakaway is crossed and breaks after the blob arrives. A filled one
                // is plain ground. An open one with no blob swallows this blob. An open one that
                // already holds a blob adds nothing, and the loop goes on.
                if (breakaway.Covered)
                {
                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                    moveSeq.AppendCallback(() => CollideBreakaway(data.obj));
                }
                else if(breakaway.Filled)
                {
                    moveSeq.Append(transform.DOMove(moveVector, speed, false).SetEase(Ease.Linear));
                }
                else
                {
                    if (breakaway.Blop == null)
                    {
                        Vector3 midPoint = Vector3.Lerp(prevVector, moveVector, 0.5f);
                        Vector3[] path = new[] { midPoint + (Vector3.up * 1f), moveVector, moveVector + (Vector3.down * 1.5f) };

                        moveSeq.Append(transform.DOPath(path, 0.5f, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear));
                        moveSeq.AppendCallback(() => CollidePit(data.obj));

                        x += (i * dX);
                        y += (i * dY);

                        break;
                    }
                }
            }
            else if (data.obj.name == "Laser")
            {
                moveSeq.AppendCallback(() => EndMove(direction));
                i--;
                x += (i * dX);
                y += (i * dY);

                break;
            }

            // The next arc (exit, pit or mix) starts from this tile's position.
            prevVector = moveVector;
            i++;

            // i already points past the flip-flop. If the blob will carry on through that tile,
            // the out animation is queued now; otherwise it stays in the flip-flop, and a later
            // Movement starting there plays it.
            if (passFlipFlop)
            {
                // PASS ONWARDS check if Blop can travel through
                bool isFlipFlopOut = true;
                TileData nextData = GenerateLevel.instance.TileMap[x + (i * dX), y + (i * dY)];

                if (nextData.obj.name == "Wall")
                {
                    isFlipFlopOut = false;
                }
                else if (nextData.obj.name == "BlockerDown" || nextData.obj.name == "BlockerUp" || nextData.obj.name == "BlockerUpDown" || nextData.obj.name == "Seesaw")
                {
                    Blocker b = nextData.obj.GetComponent<Blocker>();

                    if (b.isEnabled)
                        isFlipFlopOut = false;
                }
                else if (nextData.obj.name == "Rebound")
                {
                    Rebound rebound = nextData.obj.GetComponent<Rebound>();

                    if (!rebound.Directions.ContainsKey(direction))
                        isFlipFlopOut = false;
                }
                else if (nextData.obj.name == "FlipFlop")
                {
                    FlipFlop flipflop = nextData.obj.GetComponent<FlipFlop>();

                    if (flipflop.currDirection != direction)
                        isFlipFlopOut = false;
                }
                else if (nextData.obj.name == "Laser")
                {
                    isFlipFlopOut = false;
                }

                // Check for Painters
                foreach (Painter painter in GenerateLevel.instance.Painters)
                {
                    if (painter.isExit || painter.isDead)
                        continue;

                    if (painter.x == nextData.x && painter.y == nextData.y)
                    {
                        isFlipFlopOut = false;
                        break;
                    }
                }

                // Check for Pushers
                foreach (Pusher p in GenerateLevel.instance.Pushers)
                {
                    if (p.isDead)
                        continue;

                    if (p.x == nextData.x && p.y == nextData.y)
                    {
                        isFlipFlopOut = false;
                        break;
                    }
                }

                // Check for Paintbrushes
                foreach (Pathers p in GenerateLevel.instance.Pathers)
                {
                    if (p.isDead)
                        continue;

                    if (p.x == nextData.x && p.y == nextData.y)
                    {
                        isFlipFlopOut = false;
                        break;
                    }
                }

                if(isFlipFlopOut)
                {
                    moveSeq.AppendCallback(() => CollideFlipFlopOut(data.obj, direction));
                }
            }
        }

        // i is 0 only when the first tile stopped the blob with a step back, so the blob never
        // left its cell. A rebound-launched move then reverses through ForcedMovement.
        if(cannotStop && i <= 0)
        {
            ResetMobius();
            ForcedMovement(savedLastX, savedLastY);
        }

        if (!skipPaintGrate)
            moveSeq.AppendCallback(() => CollidePaintGrate());

        moveSeq.Play();

        // Only player swipes count as moves; chained moves pass ignoreMoves.
        if (!ignoreMoves)
        {
            CuriousSound.instance.PlaySound("blop-move", CuriousSoundSFX.Game);

            GenerateLevel.instance.TotalMoves++;
            GenerateLevel.instance.Manager.UpdateMoves();
        }
    }

    void ResetMobiusFlipFlop()
    {
        MobiusFlipFlop = null;
    }

    /// <summary>
    /// Leaves MobiusFlipFlop alone; MovementComplete clears both.
    /// </summary>
    void ResetMobius()
    {
        MobiusTeleport = null;
        MobiusRebound = null;
        MobiusBoost = null;
        MobiusReboundList = new List<MobiusData>();
        MobiusBoostList = new List<MobiusData>();
        MobiusReboundCount = 0;
        MobiusBoostCount = 0;
    }

    void FlagExit()
    {
        isExiting = true;
    }

    /// <summary>
    /// Input and tweens are removed before the blob is parented to the exit, so it stays with that
    /// object. The blob registers with Exit, releases the global lock, and ends the chain before
    /// CheckExits runs.
    /// </summary>
    void CollideExit(GameObject obj)
    {
        OnDisable();
        Cleanup();

        transform.parent = obj.transform;
        isExit = true;

        CuriousSound.instance.PlaySound("blop-paint", CuriousSoundSFX.Game);

        ParticleSystem ps = obj.transform.Find("Paint Particle").GetComponent<ParticleSystem>();
        ps.Play();

        obj.GetComponent<Exit>().Blop = this;

        EnableInteraction();
        EnableMove();
        MovementComplete();

        GenerateLevel.instance.CheckExits();
    }

    /// <summary>
    /// Used for tarpits and breakaways alike, so each needs a Pit component. The blob is marked
    /// dead and a loss is triggered after 2 s.
    /// </summary>
    void CollidePit(GameObject obj)
    {
        OnDisable();
        Cleanup();

        transform.parent = obj.transform;
        isDead = true;
        isMoving = false;

        ParticleSystem ps = obj.transform.Find("Paint Particle").GetComponent<ParticleSystem>();
        ps.Play();

        obj.GetComponent<Pit>().Blop = this;
        obj.GetComponent<Pit>().Lose();

        GenerateLevel.instance.TriggerLose(2f);
    }

    void CollideBreakaway(GameObject obj)
    {
        obj.GetComponent<Breakaway>().Break();
    }

    /// <summary>
    /// Scans the grid column by column and takes the first other Teleport. Example: entering (1,4)
    /// with others at (6,2) and (3,3), column 3 is reached before column 6, so the blob goes to
    /// (3,3). With no partner, the blob shrinks and the level is lost.
    /// </summary>
    void CollideTeleporter(GameObject obj)
    {
        GameObject sister = null;
        int teleportX = 0;
        int teleportY =0;

        // Find other teleporter
        TileData data;
        TileData[,] tiles = GenerateLevel.instance.TileMap;
        var width = tiles.GetLength(0);
        var height = tiles.GetLength(1);

        for (int j = 0; j < width; j++)
        {
            for (int l = 0; l < height; l++)
            {
                data = tiles[j, l];

                if (data.obj.GetComponent<Teleport>() && data.obj != obj)
                {
                    sister = data.obj;
                    teleportX = data.x;
                    teleportY = data.y;
                    break;
                }
            }

            if (sister != null)
                break;
        }

        if(sister == null)
        {
            transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack);

            GenerateLevel.instance.TriggerLose(2f);
        }
        else
        {
            CuriousSound.instance.PlaySound("game-teleport-out", CuriousSoundSFX.Game);

            transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(() => TeleportComplete(sister, teleportX, teleportY));
        }
    }

    /// <summary>
    /// Used when a teleport lands on a blob. Both blobs' tweens are killed first so old tweens do
    /// not fight the new ones. If either blob is mixed, both explode and the level is lost;
    /// otherwise the other blob absorbs this one. Each shrink waits 0.15 s and then runs for 0.15
    /// s.
    /// </summary>
    void CollidePainter(Painter painter)
    {
        // Replace collideSeq
        CleanSequences();
        painter.CleanSequences();

        collideSeq = DOTween.Sequence();

        if (painter.isMixed || isMixed)
        {
            float speed = 0.3f;
            // If paintbrushes are mixed, destroy these paintbrushes.
            collideSeq.Append(transform.DOScale(Vector3.zero, speed * 0.5f).SetEase(Ease.OutSine).SetDelay(speed * 0.5f));
            collideSeq.Join(painter.transform.DOScale(new Vector3(1.3f, 0.5f, 1.3f), speed * 0.5f).SetEase(Ease.OutBack).SetDelay(speed * 0.5f));
            collideSeq.AppendCallback(() => PlaySoundAnim("blop-mix"));
            collideSeq.AppendCallback(() => CollidePainterExplode());
            collideSeq.AppendCallback(() => painter.Explode());
        }
        else
        {
            float speed = 0.3f;

            // Move both Paintbrushes to new location and mix
            collideSeq.Append(transform.DOScale(Vector3.zero, speed * 0.5f).SetEase(Ease.OutSine).SetDelay(speed * 0.5f));
            collideSeq.Join(painter.transform.DOScale(new Vector3(1.2f, 0.5f, 1.2f), speed * 0.5f).SetEase(Ease.OutBack).SetDelay(speed * 0.5f));
            collideSeq.AppendCallback(() => painter.Mix(this));
        }

        collideSeq.Play();
    }

    /// <summary>
    /// A live blob on the target cell turns the arrival into a collision. Otherwise the blob
    /// appears there, grows back to 0.9 (or 1 if mixed), and goes on in its last direction.
    /// </summary>
    void TeleportComplete(GameObject obj, int teleportX, int teleportY)
    {
        foreach (Painter painter in GenerateLevel.instance.Painters)
        {
            if (painter.isDead)
                continue;

            if (painter.x == teleportX && painter.y == teleportY && gameObject != painter.gameObject)
            {
                CollidePainter(painter);
                return;
            }
        }

        x = teleportX;
        y = teleportY;
        Vector3 targetPos = new Vector3(obj.transform.position.x, 1f, obj.transform.position.z);

        // Change position
        transform.localPosition = targetPos;

        CuriousSound.instance.PlaySound("game-teleport-in", CuriousSoundSFX.Game);

        float newScale = 0.9f;
        if (isMixed)
            newScale = 1f;

        transform.DOScale(Vector3.one * newScale, 0.5f).SetEase(Ease.OutBack).OnComplete(()=>TeleportMove());
    }

    void TeleportMove()
    {
        // Continues the same direction as an automatic move, so a teleport does not add to the
        // move count.
        Movement(lastXMove, lastYMove, true);
    }

    void AnticipateRebound(GameObject obj, string direction)
    {
        // Rounded, so a rotation that reads back as 89.99 still counts as 90.
        int angle = Mathf.RoundToInt(obj.transform.localRotation.eulerAngles.y) % 360;
        // Angles other than these four leave reboundDirection at its previous value.
        switch (angle)
        {
            case 0:
                reboundDirection = -135;
                break;
            case 90:
                reboundDirection = 135;
                break;
            case 180:
                reboundDirection = -135;
                break;
            case 270:
                reboundDirection = 135;
                break;
        }

        Rebound rebound = obj.GetComponent<Rebound>();

        if (rebound.Directions.ContainsKey(direction))
        {
            Blop.GetComponent<PaintDeform>().DeformMeshRebound(angle);
        }
    }

    void CollideRebound(GameObject obj, string direction)
    {
        Rebound rebound = obj.GetComponent<Rebound>();

        // The pitch rises 0.2 per hit in the chain and is clamped at 1.5: hits 0 to 4 give 0.7,
        // 0.9, 1.1, 1.3, 1.5.
        float pitch = Mathf.Clamp(0.7f + (MobiusReboundCount * 0.2f), 0f, 1.5f);

        CuriousSound.instance.PlaySound("blop-corner", CuriousSoundSFX.Game, 1, pitch);

        MobiusReboundCount++;

        // cannotStop is true, so a blocked exit sends the blob back the way it came instead of
        // stopping it.
        switch(rebound.Directions[direction])
        {
            case "Up":
                Movement(0, 1, true, true);
                break;
            case "Down":
                Movement(0, -1, true, true);
                break;
            case "Right":
                Movement(1, 0, true, true);
                break;
            case "Left":
                Movement(-1, 0, true, true);
                break;
        }
    }

    void CollideBoost(GameObject obj, string direction)
    {
        Boost boost = obj.GetComponent<Boost>();

        // The pitch starts at 0.8 and rises 0.05 per hit; it reaches the 1.2 clamp on the ninth
        // hit.
        float pitch = Mathf.Clamp(0.8f + (MobiusBoostCount * 0.05f), 0f, 1.2f);

        CuriousSound.instance.PlaySound("blop-boost", CuriousSoundSFX.Game, 1, pitch);
        MobiusBoostCount++;

        boost.AnimateBlock(Blop.GetComponent<Renderer>().material.color);

        // The boost sends the blob in its own Direction, with no bounce-back if that way is
        // blocked.
        switch (boost.Direction)
        {
            case "Up":
                Movement(0, 1, true);
                break;
            case "Down":
                Movement(0, -1, true);
                break;
            case "Right":
                Movement(1, 0, true);
                break;
            case "Left":
                Movement(-1, 0, true);
                break;
        }
    }

    void CollideFlipFlopIn(GameObject obj, string direction)
    {
        FlipFlop flipflop = obj.GetComponent<FlipFlop>();

        flipflop.AnimateBlockIn();
    }

    void CollideFlipFlopOut(GameObject obj, string direction)
    {
        FlipFlop flipflop = obj.GetComponent<FlipFlop>();

        flipflop.AnimateBlockOut(direction);
    }

    void CollidePusher(Pusher pusher, int dX, int dY)
    {
        pusher.Movement(dX, dY);
    }

    /// <summary>
    /// Runs at the end of every move that is not a mix, at the final x and y. Tiles without a
    /// PaintGrate do nothing. ignoreMix keeps the mixed state, but a grate color of 7 still pops
    /// the blob.
    /// </summary>
    void CollidePaintGrate()
    {
        PaintGrate pg = GenerateLevel.instance.TileMap[x, y].obj.GetComponent<PaintGrate>();

        if(pg != null)
        {
            CuriousSound.instance.PlaySound("game-spray-stop", CuriousSoundSFX.Game);
            LerpColor(pg.paintColor, true);

            ParticleSystem ps = pg.transform.Find("Paint Particle").GetComponent<ParticleSystem>();
            ps.Play();
        }
    }

    void PlaySoundAnim(string sfx)
    {
        CuriousSound.instance.PlaySound(sfx, CuriousSoundSFX.Game);
    }

    /// <summary>
    /// isPopping makes this run once. Killing moveSeq stops the blob where it is before it
    /// explodes.
    /// </summary>
    void StopAndPop()
    {
        if (isPopping)
            return;

        isPopping = true;

        if (moveSeq != null)
            moveSeq.Kill(false);

        Explode(0f);

        GenerateLevel.instance.TriggerLose(2f);
    }

    /// <summary>
    /// Unlike StopAndPop, moveSeq is left alone, because this runs while Movement is still building
    /// the sequence that then plays.
    /// </summary>
    void MobiusPop()
    {
        if (isPopping)
            return;

        isPopping = true;

        Explode(0f);

        GenerateLevel.instance.TriggerLose(2f);
    }

    /// <summary>
    /// Setting isDead here makes a later Deactivate on this blob return early.
    /// </summary>
    void CollidePainterExplode()
    {
        if (isDead)
            return;

        isDead = true;

        Cleanup();
        
        GenerateLevel.instance.TriggerLose(2f);
    }

    /// <summary>
    /// Runs from moveSeq when the mover reaches the tile next to the target. It hops along an arc
    /// onto the target's cell and then mixes or explodes, with the same outcomes as CollidePainter.
    /// </summary>
    void CheckMix(Vector3 prevVector, Vector3 moveVector, Painter painter)
    {
        // Replace mixSeq
        CleanSequences();
        painter.CleanSequences();

        mixSeq = DOTween.Sequence();

        if (painter.isMixed || isMixed)
        {
            Vector3 midPoint = Vector3.Lerp(prevVector, moveVector, 0.5f);
            Vector3[] path = new[] { midPoint + (Vector3.up * 1f), moveVector };

            float speed = 0.3f;
            mixSeq.Append(transform.DOPath(path, speed, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear));
            mixSeq.Join(transform.DOScale(Vector3.zero, speed * 0.5f).SetEase(Ease.OutSine).SetDelay(speed * 0.5f));
            mixSeq.Join(painter.transform.DOScale(new Vector3(1.3f, 0.5f, 1.3f), speed * 0.5f).SetEase(Ease.OutBack).SetDelay(speed * 0.5f));
            mixSeq.AppendCallback(() => PlaySoundAnim("blop-mix"));
            mixSeq.AppendCallback(() => CollidePainterExplode());
            mixSeq.AppendCallback(()=>painter.Explode());
        }
        else
        {
            Vector3 midPoint = Vector3.Lerp(prevVector, moveVector, 0.5f);
            Vector3[] path = new[] { midPoint + (Vector3.up * 1f), moveVector };

            float speed = 0.3f;

            mixSeq.Append(transform.DOPath(path, speed, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.Linear));
            mixSeq.Join(transform.DOScale(Vector3.zero, speed * 0.5f).SetEase(Ease.OutSine).SetDelay(speed * 0.5f));
            mixSeq.Join(painter.transform.DOScale(new Vector3(1.2f, 0.5f, 1.2f), speed * 0.5f).SetEase(Ease.OutBack).SetDelay(speed * 0.5f));
            mixSeq.AppendCallback(() => painter.Mix(this));
        }

        mixSeq.Play();
    }

    /// <summary>
    /// Called on the blob that stays. It releases the global lock, ends the mover's chain, hides
    /// the mover, and recolors itself. Example: 1 and 3 give 4, and SetColor with doMix makes it
    /// mixed and plays the mix particle.
    /// </summary>
    public void Mix(Painter p)
    {
        CuriousSound.instance.PlaySound("blop-mix", CuriousSoundSFX.Game);

        EnableInteraction();
        EnableMove();
        p.MovementComplete();
        p.Deactivate();

        int color1 = color;
        int color2 = p.color;
        int newColor;

        List<int> colors = new List<int>();
        colors.Add(color1);
        colors.Add(color2);

        newColor = FindMix(colors);
        
        SetColor(newColor, true);
    }

    /// <summary>
    /// Each later rule overrides the earlier ones, and counts above one act like one. Example:
    /// [1,2] gives 6, [1,2,3] gives 7, and any 7 gives 7. Indices other than 1, 2, 3 and 7 are
    /// ignored, so [4,1] gives 1 and a list with none of them gives 0.
    /// </summary>
    int FindMix(List<int> colors)
    {
        int r = 0;
        int g = 0;
        int b = 0;
        int k = 0;

        foreach(int i in colors)
        {
            if (i == 1)
                r++;
            if (i == 2)
                g++;
            if (i == 3)
                b++;
            if (i == 7)
                k++;
        }

        //red
        int final = 0;
        if (r > 0)
            final = 1;

        //green
        if (g > 0)
            final = 2;

        //blue
        if (b > 0)
            final = 3;

        //red blue = purple
        if (r > 0 && b > 0)
            final = 4;

        //blue green
        if (b > 0 && g > 0)
            final = 5;

        //red green = yellow
        if (r > 0 && g > 0)
            final = 6;

        //rgb = gray
        if (r > 0 && g > 0 && b > 0)
            final = 7;

        // black = black
        if (k > 0)
            final = 7;

        return final;
    }

    /// <summary>
    /// The material tweens to gray over 0.5 s; the dead face is set when it starts, and
    /// ExplodeComplete runs when it ends. A 2 s elastic swell to 1.1 runs alongside.
    /// </summary>
    public void Explode(float delay = 0f)
    {
        isExploding = true;

        Material mat = Blop.GetComponent<Renderer>().material;
        DOTween.To(() => mat.color, x => mat.color = x, new Color(0.4f, 0.4f, 0.4f, 1f), 0.5f).SetEase(Ease.OutSine).SetDelay(delay).OnStart(()=>DeadFace()).OnComplete(() => ExplodeComplete());
        transform.DOScale(Vector3.one * 1.1f, 2f).SetEase(Ease.OutElastic).SetDelay(delay);
    }

    /// <summary>
    /// Face textures are looked up by this prefix plus a mood suffix; the "cat" form has its own
    /// set.
    /// </summary>
    string FindFace()
    {
        string face = "face";

        if (SaveManager.Form == "cat")
            face = "cat";

        return face;
    }

    public void DeadFace()
    {
        Blop.GetComponent<Renderer>().material.SetTexture("_Face", Resources.Load<Texture>("Textures/Faces/blop-" + FindFace() + "-dead"));
    }

    void MixFace()
    {
        Blop.GetComponent<Renderer>().material.SetTexture("_Face", Resources.Load<Texture>("Textures/Faces/blop-" + FindFace() + "-superhappy"));
    }

    void NormalFace()
    {
        Blop.GetComponent<Renderer>().material.SetTexture("_Face", Resources.Load<Texture>("Textures/Faces/blop-" + FindFace() + "-happy"));
    }

    /// <summary>
    /// The particle is parented under the level's "Particles" child and tinted with the color just
    /// set.
    /// </summary>
    void MixExplode()
    {
        GameObject particle = Instantiate(GenerateLevel.instance.MixParticlePrefab);
        particle.name = "Mix Particle";
        particle.transform.position = transform.position;
        particle.transform.SetParent(GenerateLevel.instance.transform.Find("Particles"));
        particle.GetComponent<Renderer>().material.color = SaveManager.GameColors[color];
        particle.GetComponent<ParticleSystem>().Play();
    }

    /// <summary>
    /// Hides the blob and leaves a particle tinted with GameColors[7] in its place.
    /// </summary>
    void ExplodeComplete()
    {
        CuriousSound.instance.PlaySound("blop-explode", CuriousSoundSFX.Game);
        Deactivate();

        GameObject particle = Instantiate(GenerateLevel.instance.ExplodeParticlePrefab);
        particle.name = "Explode Particle";
        particle.transform.position = transform.position;
        particle.transform.SetParent(GenerateLevel.instance.transform.Find("Particles"));
        particle.GetComponent<Renderer>().material.color = SaveManager.GameColors[7];
        particle.GetComponent<ParticleSystem>().Play();
    }

    /// <summary>
    /// Guarded by isDead so it runs once; hiding Blop removes the blob from view, while the object
    /// itself stays.
    /// </summary>
    public void Deactivate()
    {
        if(isDead)
            return;

        isDead = true;
        Cleanup();
        Blop.gameObject.SetActive(false);
    }

    /// <summary>
    /// Kills every tween on this transform and the collide, mix and breakaway sequences, but leaves
    /// moveSeq to Cleanup.
    /// </summary>
    public void CleanSequences()
    {
        DOTween.Kill(transform);

        if (collideSeq != null)
            collideSeq.Kill(false);

        if (mixSeq != null)
            mixSeq.Kill(false);

        if (breakawaySeq != null)
            breakawaySeq.Kill(false);
    }

    /// <summary>
    /// Called when a blob leaves play. Unity's Destroy takes effect at the end of the frame, after
    /// which the blob has no rigidbody, no collider and no BlopCollider child.
    /// </summary>
    void Cleanup()
    {
        if (moveSeq != null)
            moveSeq.Kill(false);

        CleanSequences();

        DOTween.Kill(transform);
        Destroy(GetComponent<Rigidbody>());
        Destroy(GetComponent<Collider>());
        Destroy(transform.Find("BlopCollider").gameObject);
    }
}
