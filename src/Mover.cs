/*
 * Slides this block across the level grid in one direction until something stops it, by building a
 * DOTween sequence of tile-by-tile moves and callbacks and then playing it. Movement reads
 * GenerateLevel.instance.TileMap and its Painters, Pushers and Pathers lists. It sets the shared
 * isMovingBlock flag, which EndMove clears. The tile's name picks the reaction: pass over, stop
 * one tile short, drop into a hole, exit, or set off a pusher or flip-flop. The fields x and y are
 * updated right away, while the visible motion and collisions happen later as the sequence plays.
 */
using UnityEngine;
using DG.Tweening;

public class Mover : MonoBehaviour
{
    /// <summary>
    /// Grid cell of the block, used to index TileMap and to match other pieces' x and y.
    /// </summary>
    public int x;
    public int y;
    /// <summary>
    /// Set once the block has dropped into a pit or hole or gone into an exit.
    /// </summary>
    public bool isDead;

    /// <summary>
    /// Seconds per one-tile step, so a five-tile slide takes about 0.4 seconds of movement.
    /// </summary>
    private float speed = 0.08f;

    /// <summary>
    /// Sets only the grid cell; the transform is not moved here.
    /// </summary>
    public void Setup(int _x, int _y)
    {
        x = _x;
        y = _y;
    }

    private void DisableInteraction()
    {
        GenerateLevel.instance.isMovingBlock = true;
    }
    private void EnableInteraction()
    {
        GenerateLevel.instance.isMovingBlock = false;
    }

    /// <summary>
    /// Expects one of dX or dY to be plus or minus one. The loop moves outward from (x, y) and only
    /// ends when a tile or piece stops it.
    /// </summary>
    public void Movement(int dX = 0, int dY = 0)
    {
        DisableInteraction();

        // Later checks win, so if both deltas were nonzero the vertical name would be kept. With
        // both zero the string stays empty.
        string direction = string.Empty;
        if (dX > 0) { direction = "Right"; }
        if (dX < 0) { direction = "Left"; }
        if (dY > 0) { direction = "Up"; }
        if (dY < 0) { direction = "Down"; }

        Sequence mySequence = DOTween.Sequence();
        mySequence.SetEase(Ease.InSine);

        // A block leaving a flip-flop first plays its exit animation, in the direction of travel.
        TileData currData = GenerateLevel.instance.TileMap[x, y];

        if (currData.obj.name == "FlipFlop")
        {
            mySequence.AppendCallback(() => {
                CollideFlipFlopOut(currData.obj, direction);
            });
        }


        // multi is the distance in tiles from the start cell to the tile being checked. After the
        // loop it equals the number of tiles actually moved.
        int multi = 1;
        Vector3 prevMovePos = transform.position;
        while (true)
        {
            bool isFlipFlopped = false;

            // Candidate tile, e.g. x = 2, dX = 1, multi = 3 gives column 5.
            TileData data = GenerateLevel.instance.TileMap[x + multi * dX, y + multi * dY];
            // Keeps the block at height 1 above the tile's x and z position.
            Vector3 movePos = new Vector3(data.obj.transform.position.x, 1, data.obj.transform.position.z);
            Debug.DrawRay(data.obj.transform.position, Vector3.up, Color.red, 5);

            bool isDone = false;

            // A live painter on the candidate tile stops the block one tile short. With x = 2, dX
            // = 1 and a painter found at multi = 3, multi becomes 2 and x becomes 4.
            foreach (Painter painter in GenerateLevel.instance.Painters)
            {
                if (painter.isExit || painter.isDead) { continue; }

                if (painter.x == x + multi * dX && painter.y == y + multi * dY)
                {
                    mySequence.AppendCallback(EndMove);
                    multi--;
                    x += multi * dX;
                    y += multi * dY;
                    isDone = true;
                    break;
                }
            }
            if (isDone) { break; }
            
            // The block stops before a pusher and then passes its own direction on, so the pusher
            // starts its own move after EndMove.
            foreach (Pusher pusher in GenerateLevel.instance.Pushers)
            {
                if (pusher.isDead) { continue; }

                if (pusher.x == x + multi * dX && pusher.y == y + multi * dY)
                {
                    mySequence.AppendCallback(EndMove);
                    mySequence.AppendCallback(() => {
                        CollidePusher(pusher, dX, dY);
                    });
                    multi--;
                    x += multi * dX;
                    y += multi * dY;
                    isDone = true;
                    break;
                }
            }
            if (isDone) { break; }

            foreach (Pathers pather in GenerateLevel.instance.Pathers)
            {
                if (pather.isDead) { continue; }

                if (pather.x == x + multi * dX && pather.y == y + multi * dY)
                {
                    mySequence.AppendCallback(EndMove);
                    multi--;
                    x += multi * dX;
                    y += multi * dY;
                    isDone = true;
                    break;
                }
            }
            if (isDone) { break; }

            // Plain floor tiles add one linear step and the walk goes on.
            if (data.obj.name == "Grid" || data.obj.name == "PaintGrate")
            {
                mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
            }

            else if (data.obj.name == "Wall")
            {
                mySequence.AppendCallback(EndMove);
                multi--;
                x += multi * dX;
                y += multi * dY;
                break;
            }

            else if (data.obj.name == "Exit")
            {
                // An exit with no Blop takes the block in. Unlike the stop cases, multi is not
                // decremented, because the block ends on the exit tile itself. Otherwise the block
                // passes over the exit.
                if (data.obj.GetComponent<Exit>().Blop == null)
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                    mySequence.AppendCallback(() =>
                    {
                        CollideExit(data.obj);
                    });
                    x += multi * dX;
                    y += multi * dY;
                    break;
                }
                else
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                }
            }

            else if (data.obj.name == "BlockerDown" || data.obj.name == "BlockerUp" || data.obj.name == "BlockerUpDown" || data.obj.name == "Seesaw")
            {
                // Blockers and seesaws stop the block only while enabled.
                if (data.obj.GetComponent<Blocker>().isEnabled)
                {
                    mySequence.AppendCallback(EndMove);
                    multi--;
                    x += multi * dX;
                    y += multi * dY;
                    break;
                }
                else
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                }
            }

            else if (data.obj.name == "Tarpit")
            {
                // A filled tarpit is floor. An empty one swallows the block on that tile, so x and
                // y include it.
                if (data.obj.GetComponent<Tarpit>().Filled)
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                }
                else
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                    mySequence.AppendCallback(() =>
                    {
                        CollidePit(data.obj);
                    });
                    mySequence.AppendCallback(EndMove);
                    x += multi * dX;
                    y += multi * dY;
                    break;
                }
            }
            
            else if (data.obj.name == "Teleporter")
            {
                // Teleporters and rebounds stop the block before them.
                mySequence.AppendCallback(EndMove);
                multi--;
                x += multi * dX;
                y += multi * dY;
                break;
            }

            else if (data.obj.name == "Rebound")
            {
                mySequence.AppendCallback(EndMove);
                multi--;
                x += multi * dX;
                y += multi * dY;
                break;
            }

            else if (data.obj.name == "Boost")
            {
                mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
            }

            else if (data.obj.name == "FlipFlop")
            {
                // A flip-flop can only be entered when its current direction matches the direction
                // of travel.
                if (data.obj.GetComponent<FlipFlop>().currDirection != direction)
                {
                    mySequence.AppendCallback(EndMove);
                    multi--;
                    x += multi * dX;
                    y += multi * dY;
                    break;
                }
                else
                {
                    // Marks that the block is inside a flip-flop, so that the tile after it is
                    // checked below.
                    isFlipFlopped = true;
                    mySequence.AppendCallback(() => {
                        CollideFlipFlopIn(data.obj, direction);
                    });

                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                }
            }

            else if (data.obj.name == "Breakaway")
            {
                // A covered breakaway is crossed and broken behind the block. A filled one is
                // floor. An open one acts like an empty pit.
                if (data.obj.GetComponent<Breakaway>().Covered)
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                    mySequence.AppendCallback(() =>
                    {
                        CollideBreakaway(data.obj);
                    });
                }
                else if (data.obj.GetComponent<Breakaway>().Filled)
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                }
                else
                {
                    mySequence.Append(transform.DOMove(movePos, speed).SetEase(Ease.Linear));
                    mySequence.AppendCallback(() =>
                    {
                        CollidePit(data.obj);
                    });
                    mySequence.AppendCallback(EndMove);
                    x += multi * dX;
                    y += multi * dY;
                    break;
                }
            }

            else if (data.obj.name == "Laser")
            {
                mySequence.AppendCallback(EndMove);
                multi--;
                x += multi * dX;
                y += multi * dY;
                break;
            }

            prevMovePos = movePos;
            // Advance to the next candidate tile. The flip-flop check below already uses this new
            // distance.
            multi++;

            // Looks one tile past the flip-flop. If that tile is blocked, the exit animation is
            // skipped and the next pass of the loop stops the block on the flip-flop.
            if (isFlipFlopped)
            {
                bool isFlipFlopOut = true;

                TileData tData = GenerateLevel.instance.TileMap[x + multi * dX, y + multi * dY];
                if (tData.obj.name == "Wall")
                {
                    isFlipFlopOut = false;
                }
                else if (tData.obj.name == "BlockerDown" || tData.obj.name == "BlockerUp" || tData.obj.name == "BlockerUpDown" || tData.obj.name == "Seesaw")
                {
                    if (tData.obj.GetComponent<Blocker>().isEnabled) { isFlipFlopOut = false; }
                }
                else if (tData.obj.name == "Rebound")
                {
                    if (!tData.obj.GetComponent<Rebound>().Directions.ContainsKey(direction)) { isFlipFlopOut = false; }
                }
                else if (tData.obj.name == "FlipFlop")
                {
                    if (tData.obj.GetComponent<FlipFlop>().currDirection != direction) { isFlipFlopOut = false; }
                }

                else if (tData.obj.name == "Laser")
                {
                    isFlipFlopOut = false;
                }

                // Any live piece on the next tile also keeps the block inside the flip-flop.
                foreach (Painter painter in GenerateLevel.instance.Painters)
                {
                    if (painter.isExit || painter.isDead) { continue; }

                    if (painter.x == tData.x && painter.y == tData.y)
                    {
                        isFlipFlopOut = false;
                        break;
                    }
                }
                foreach (Pusher pusher in GenerateLevel.instance.Pushers)
                {
                    if (pusher.isDead) { continue; }

                    if (pusher.x == tData.x && pusher.y == tData.y)
                    {
                        isFlipFlopOut = false;
                        break;
                    }
                }
                foreach (Pathers pather in GenerateLevel.instance.Pathers)
                {
                    if (pather.isDead) { continue; }

                    if (pather.x == tData.x && pather.y == tData.y)
                    {
                        isFlipFlopOut = false;
                        break;
                    }
                }

                if (isFlipFlopOut)
                {
                    mySequence.AppendCallback(() => {
                        CollideFlipFlopOut(data.obj, direction);
                    });
                }
            }
        }

        // Plays only after the whole path is queued, so x and y already hold the final cell when
        // the animation begins.
        mySequence.Play();

        // Moving 3 or more tiles plays the long slide sound, 1 or 2 tiles the short one, and a
        // block stopped at once is silent.
        if (multi > 0)
        {
            if (multi > 2)
            {
                CuriousSound.instance.PlaySound("block-slide-long", CuriousSoundSFX.Game, 1f, 1f);
            }
            else
            {
                CuriousSound.instance.PlaySound("block-slide-short", CuriousSoundSFX.Game, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Runs at the end of a queued move. It clears the shared flag and then checks whether the
    /// resting tile is a covered breakaway.
    /// </summary>
    protected virtual void EndMove()
    {
        EnableInteraction();
        TileData currData = GenerateLevel.instance.TileMap[x, y];

        if (currData.obj.name == "Breakaway" && currData.obj.GetComponent<Breakaway>().Covered)
        {
            // Holds the flag again while the breakaway breaks and the block drops into it. The
            // closing EndMove repeats this check for the new tile state.
            DisableInteraction();

            Sequence mySequence = DOTween.Sequence();
            mySequence.AppendCallback(() => {
                CollideBreakaway(currData.obj);
            });
            mySequence.AppendCallback(() => {
                CollidePit(currData.obj);
            });
            mySequence.AppendCallback(EndMove);
            mySequence.Play();
        }
    }

    private void CollidePusher(Pusher pusher, int dX, int dY)
    {
        // Starts a new Movement on the pusher in the same direction the block was travelling.
        pusher.Movement(dX, dY);
    }

    private void CollideFlipFlopIn(GameObject obj, string direction)
    {
        FlipFlop ff = obj.GetComponent<FlipFlop>();
        ff.AnimateBlockIn();
    }
    private void CollideFlipFlopOut(GameObject obj, string direction)
    {
        FlipFlop ff = obj.GetComponent<FlipFlop>();
        ff.AnimateBlockOut(direction);
    }

    /// <summary>
    /// Makes the collider a trigger and stops tweens on the transform. It then lowers the block to
    /// local height 0 over 0.15 s after a 0.1 s delay, making the collider solid again at the end.
    /// </summary>
    private void CollidePit(GameObject obj)
    {
        Deactivate();

        DOTween.Kill(transform);
        transform.DOLocalMoveY(0, 0.15f).SetEase(Ease.InSine).SetDelay(0.1f).OnComplete(Activate);

        ParticleSystem paintPart = obj.transform.Find("Paint Particle").GetComponent<ParticleSystem>();
        paintPart.Play();

        isDead = true;
        FadeSprites();
        // Marks the pit Filled, so that later blocks cross this tile as floor.
        obj.GetComponent<Pit>().Filled = true;
    }
    private void CollideBreakaway(GameObject obj)
    {
        obj.GetComponent<Breakaway>().Break();
    }
    /// <summary>
    /// Same drop and fade as a pit, but the exit is not marked filled, and a lose is triggered
    /// after 0.75 s.
    /// </summary>
    private void CollideExit(GameObject obj)
    {
        Deactivate();

        DOTween.Kill(transform);
        transform.DOLocalMoveY(0, 0.15f).SetEase(Ease.InSine).SetDelay(0.1f).OnComplete(Activate);

        ParticleSystem paintPart = obj.transform.Find("Paint Particle").GetComponent<ParticleSystem>();
        paintPart.Play();

        isDead = true;
        FadeSprites();

        GenerateLevel.instance.TriggerLose(0.75f);
    }

    /// <summary>
    /// Turns the trigger off, so the collider is solid again.
    /// </summary>
    private void Activate()
    {
        GetComponent<Collider>().isTrigger = false;
    }
    private void Deactivate()
    {
        GetComponent<Collider>().isTrigger = true;
    }

    /// <summary>
    /// Fades every child tk2dSprite to zero alpha over 0.25 s after a 0.25 s delay.
    /// </summary>
    private void FadeSprites()
    {
        foreach (tk2dSprite sprite in transform.GetComponentsInChildren<tk2dSprite>())
        {
            // Each fade uses the sprite's instance ID as its tween ID, so a fade already running
            // on that sprite is killed first.
            DOTween.Kill(sprite.GetInstanceID());
            DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, 0.25f).SetEase(Ease.OutCubic).SetId(sprite.GetInstanceID()).SetDelay(0.25f);
        }
    }
}
