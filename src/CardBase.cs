/*
 * Builds a preview card for a level stored as JSON. It rebuilds the level's block grid as sprites
 * under the "Screenshot" child and highlights which mechanics the level uses in a scrollable icon
 * grid. It also animates button presses and runs a loader overlay during loading. levelJSON must
 * be set before the ReconstructLevel coroutine or SetMechanics run; ReconstructLevel advances the
 * "Loader/Bar" child while it places one block per frame. EnableItems and DisableItems add and
 * remove the same event handlers, so they must alternate. Update reads autoScrollEnabled, which
 * SetMechanics sets, plus flags that the scroller background's down and release handlers change.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using DG.Tweening;
using UnityEngine;

public class CardBase : MonoBehaviour {
    /// <summary>
    /// Buttons that get click, down and release handlers. HandleRelease looks up "Fill-Black" and
    /// "Fill-Color" children by name on each of them, so every item needs both children. A
    /// Collider2D is optional.
    /// </summary>
    public tk2dUIItem[] items;
    public tk2dUIItem closeButton;
    public tk2dUIScrollableArea mechanicScroller;
    /// <summary>
    /// Seconds the mechanic scroller has gone untouched; auto-scroll starts once this reaches
    /// scrollTime.
    /// </summary>
    private float scrollTimer;
    private float scrollTime = 2f;
    private bool autoScrollEnabled;
    private bool isUserScrolling;
    private bool isAutoScrolling;
    /// <summary>
    /// Holds either "Down" or "Up". Update flips it when the scroll value reaches an end, so
    /// auto-scroll bounces back and forth.
    /// </summary>
    private string autoScrollDirection = "Down";
    /// <summary>
    /// Distinct mechanic names the current level uses, in first-seen order. Each must equal a child
    /// name under the scroller's content container to have any effect.
    /// </summary>
    private List<string> mechanics;

    /// <summary>
    /// Each call adds handlers with +=, so calling it twice without DisableItems in between makes
    /// every press run its handlers twice.
    /// </summary>
    public virtual void EnableItems() {
        /* Enable Mechanic Scroller */
        mechanicScroller.enabled = true;
        mechanicScroller.backgroundUIItem.GetComponent<Collider2D>().enabled = true;
        mechanicScroller.backgroundUIItem.OnDownUIItem += HandleMechanicDown;
        mechanicScroller.backgroundUIItem.OnReleaseUIItem += HandleMechanicRelease;
        // The content length is recomputed each time the card is enabled, and the value is reset
        // to 0 so scrolling starts at one end.
        mechanicScroller.ContentLength = mechanicScroller.MeasureContentLength();
        mechanicScroller.Value = 0f;

        /* Animate Close Button */
        DOTween.Kill(closeButton.transform);
        closeButton.transform.localScale = Vector3.zero;
        // OutBack overshoots slightly past full size before settling, giving the close button a
        // pop-in.
        closeButton.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
        closeButton.gameObject.SetActive(true);

        /* Enable Close Button */
        closeButton.OnDownUIItem += HandleCloseDown;
        closeButton.OnReleaseUIItem += HandleCloseRelease;

        /* Enabled Items */
        foreach (tk2dUIItem item in items) {
            item.OnClickUIItem += HandleClick;
            item.OnDownUIItem += HandleDown;
            item.OnReleaseUIItem += HandleRelease;
            // Items without a Collider2D are skipped here rather than throwing.
            if(item.GetComponent<Collider2D>())
                item.GetComponent<Collider2D>().enabled = true;
        }
    }

    /// <summary>
    /// Mirrors EnableItems step for step. In C#, removing a handler that was never added does
    /// nothing, so an extra call is harmless.
    /// </summary>
    public virtual void DisableItems() {
        /* Disable Mechanic Scroller */
        mechanicScroller.enabled = false;
        mechanicScroller.backgroundUIItem.GetComponent<Collider2D>().enabled = false;
        mechanicScroller.backgroundUIItem.OnDownUIItem -= HandleMechanicDown;
        mechanicScroller.backgroundUIItem.OnReleaseUIItem -= HandleMechanicRelease;
        // Resetting the value means the next time the card opens, the list starts at the top and
        // not where it was left.
        mechanicScroller.Value = 0f;

        /* Disable Close Button */
        DOTween.Kill(closeButton.transform);
        closeButton.gameObject.SetActive(false);
        closeButton.OnDownUIItem -= HandleCloseDown;
        closeButton.OnReleaseUIItem -= HandleCloseRelease;

        /* Disable Items */
        foreach (tk2dUIItem item in items) {
            item.OnClickUIItem -= HandleClick;
            item.OnDownUIItem -= HandleDown;
            item.OnReleaseUIItem -= HandleRelease;
            if(item.GetComponent<Collider2D>())
                item.GetComponent<Collider2D>().enabled = false;
        }
    }

    /// <summary>
    /// Shrinks the button to 80% at once on press; HandleCloseRelease tweens it back.
    /// </summary>
    private void HandleCloseDown(tk2dUIItem item) {
        DOTween.Kill(item.transform);
        item.transform.localScale = Vector3.one * 0.8f;
    }
    private void HandleCloseRelease(tk2dUIItem item) {
        /* Animate Bouce */
        DOTween.Kill(item.transform);
        // The overshoot of 5 is well above DOTween's default OutBack amount, which gives a
        // stronger bounce on release.
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
    }

    /// <summary>
    /// Same instant 80% press shrink as the close button, applied to every item.
    /// </summary>
    private void HandleDown(tk2dUIItem item) {
        DOTween.Kill(item.transform);
        item.transform.localScale = Vector3.one * 0.8f;
    }

    /// <summary>
    /// Bounces the item back and plays a two-layer fill flash. The black fill grows from 0 to full
    /// over 0.25 s, then snaps back to zero. The color fill starts growing at 0.125 s, fades from
    /// opaque to clear between 0.25 s and 0.5 s, and is then scaled back to zero. Both fills end
    /// invisible, ready for the next press.
    /// </summary>
    private void HandleRelease(tk2dUIItem item) {
        /* Bounce Back */
        DOTween.Kill(item.transform);
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);

        /* Fill Animation */
        float time = 0.25f;
        // Killing and zeroing both fills first lets a quick second release restart the flash
        // cleanly instead of stacking tweens.
        DOTween.Kill(item.transform.Find("Fill-Black"));
        DOTween.Kill(item.transform.Find("Fill-Color"));

        item.transform.Find("Fill-Black").localScale = Vector3.zero;
        item.transform.Find("Fill-Color").localScale = Vector3.zero;
        item.transform.Find("Fill-Black").DOScale(Vector3.one, time).SetEase(Ease.OutCubic).OnComplete(() => ResetScale(item.transform.Find("Fill-Black")));
        item.transform.Find("Fill-Color").DOScale(Vector3.one, time).SetEase(Ease.OutCubic).SetDelay(time * 0.5f);

        tk2dSlicedSprite sprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();

        /* Fade Out Color */
        DOTween.Kill(sprite.gameObject.GetInstanceID());
        // Alpha is forced back to 1 so a fade cut short by an earlier press does not start half
        // transparent.
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
        DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, time).SetEase(Ease.OutCubic).SetDelay(time).OnComplete(() => ResetScale(item.transform.Find("Fill-Color"))).SetId(sprite.gameObject.GetInstanceID());
    }

    private void ResetScale(Transform t) {
        t.localScale = Vector3.zero;
    }

    /// <summary>
    /// Override point for subclasses; the base does nothing on click.
    /// </summary>
    protected virtual void HandleClick(tk2dUIItem item) {

    }

    /// <summary>
    /// Set by ReconstructLevel: true only when the objects layer holds at least one value 1 and at
    /// least one value 2.
    /// </summary>
    protected bool canTest;
    protected JSONNode levelJSON;
    /// <summary>
    /// Indexed [x, y] with y = 0 as the bottom row, because ReconstructLevel fills rows from the
    /// top down.
    /// </summary>
    private BlockData[,] TileMap;
    private int mapWidth;
    private int mapHeight;

    public GameObject BlockPrefab;

    /// <summary>
    /// Collects inactive children too. The search also returns the "Screenshot" transform itself,
    /// which survives unless it is named "Block". Unity's Destroy takes effect at the end of the
    /// frame, so the old blocks still exist during the rest of this frame.
    /// </summary>
    protected void DestroyLevel() {
        /* Destroy Blocks in Screenshot */
        Transform[] children = transform.Find("Screenshot").GetComponentsInChildren<Transform>(true);
        foreach (Transform child in children) {
            if (child.name == "Block")
                Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Coroutine that rebuilds the preview over many frames, one block per frame. Example: a 10 × 8
    /// level takes 80 frames.
    /// </summary>
    protected IEnumerator ReconstructLevel() {
        /* Destroy Old Level */
        DestroyLevel();

        mapWidth = levelJSON["width"].AsInt;
        mapHeight = levelJSON["height"].AsInt;

        TileMap = new BlockData[mapWidth, mapHeight];
        bool containsPainter = false;
        bool containsExit = false;

        /* Create Object Layer */
        int row = mapHeight - 1;
        int col = 0;
        foreach (JSONNode block in levelJSON["objects"].AsArray) {
            // Only this loop sets x and y, and GenerateBlock places each block from those fields
            // rather than from its loop indices.
            TileMap[col, row].objectLayer = block.AsInt;
            TileMap[col, row].x = col;
            TileMap[col, row].y = row;

            if (block.AsInt == 1)
                containsPainter = true;
            if (block.AsInt == 2)
                containsExit = true;

            col++;
            if (col >= mapWidth) {
                col = 0;
                row--;
            }
        }

        canTest = containsPainter && containsExit;

        /* Create Options Layer */
        row = mapHeight - 1;
        col = 0;
        // The options layer uses the same top-down order as the objects layer, so entry n of each
        // array describes the same cell.
        foreach (JSONNode block in levelJSON["options"].AsArray) {
            TileMap[col, row].optionsLayer = block.AsInt;

            col++;
            if (col >= mapWidth) {
                col = 0;
                row--;
            }
        }

        transform.Find("Loader/Bar").GetComponent<TintObject>().Tint();

        // The bar eases toward current/total with a factor of deltaTime × 20, so it trails the
        // real progress. current is incremented after the update, so the last target is (total −
        // 1) / total. For 80 blocks that is 79/80.
        int current = 0;
        int total = mapWidth * mapHeight;
        /* Generate Blocks */
        for (int i = 0; i < mapWidth; i++) {
            for (int ii = 0; ii < mapHeight; ii++) {
                GenerateBlock(i, ii);

                transform.Find("Loader/Bar").SetScaleX(Mathf.Lerp(transform.Find("Loader/Bar").localScale.x, (float)current / total, Time.deltaTime * 20));
                current++;

                yield return null;
            }
        }
    }

    /// <summary>
    /// Each cell is 81 units, and the whole grid is shifted so it centers on the Screenshot origin.
    /// Example: for width 5, x = 0 gives 0 − 4 × 40.5 = −162, and x = 4 gives 324 − 162 = 162. The
    /// local width and height shadow the fields and are read again from the JSON.
    /// </summary>
    private void GenerateBlock(int x, int y) {
        float blockSize = 81;

        int mapWidth = levelJSON["width"].AsInt;
        int mapHeight = levelJSON["height"].AsInt;

        BlockData data = TileMap[x, y];
        GameObject block = Instantiate(BlockPrefab);
        block.name = "Block";
        block.transform.parent = transform.Find("Screenshot");
        block.transform.localPosition = new Vector3(data.x * blockSize, data.y * blockSize, 0.0f);
        block.transform.localPosition += Vector3.left * ((mapWidth - 1) * (blockSize * 0.5f)) + Vector3.down * ((mapHeight - 1) * (blockSize * 0.5f));
        block.transform.localScale = Vector3.one;

        tk2dSprite blockSprite = block.GetComponent<tk2dSprite>();

        // Cells on the outer border are always drawn as raised blanks, whatever their object
        // value. The early return means no overlay is ever added there.
        if (data.x == 0 || data.y == 0 || data.x == mapWidth - 1 || data.y == mapHeight - 1) {
            blockSprite.SetSprite("block-blank-high");
            return;
        }

        // Cases 1, 12, 15, 16 and 18 add a second "Block" sprite at the same cell, offset to z
        // −0.1 so it is layered apart from the base sprite. DestroyLevel removes these too because
        // they share the name. An object value with no case keeps the prefab's sprite.
        switch (data.objectLayer) {
            /* Blank */
            case 0:
                blockSprite.SetSprite("block-blank-low");
                break;

            /* Painter */
            case 1:
                blockSprite.SetSprite("block-blank-low");

                GameObject paintBlock = Instantiate(BlockPrefab);
                paintBlock.name = "Block";
                paintBlock.transform.parent = transform.Find("Screenshot");
                paintBlock.transform.localPosition = new Vector3(data.x * blockSize, data.y * blockSize, -0.1f);
                paintBlock.transform.localPosition += Vector3.left * ((mapWidth - 1) * (blockSize * 0.5f)) + Vector3.down * ((mapHeight - 1) * (blockSize * 0.5f));
                paintBlock.transform.localScale = Vector3.one;
                paintBlock.GetComponent<tk2dSprite>().SetSprite("block-blop");
                // optionsLayer is used directly as an index into the color table, so it must be a
                // valid index.
                paintBlock.GetComponent<tk2dSprite>().color = SaveManager.GameColors[data.optionsLayer];
                break;

            /* Drop */
            case 2:
                blockSprite.SetSprite("block-drop");
                blockSprite.color = SaveManager.GameColors[data.optionsLayer];
                break;

            /* Wall */
            case 3:
                blockSprite.SetSprite("block-blank-high");
                break;

            /* Mech Down */
            case 4:
                blockSprite.SetSprite("block-mech-down");
                break;

            /* Mech Up */
            case 5:
                blockSprite.SetSprite("block-mech-up");
                break;

            /* Mech Up Down */
            case 6:
                blockSprite.SetSprite("block-mech-updown");
                break;

            /* Mech Seesaw */
            case 7:
                // Only the first character of the options value's decimal text is used. Example:
                // 12 gives "block-mech-seesaw-1".
                blockSprite.SetSprite("block-mech-seesaw-" + data.optionsLayer.ToString()[0]);
                break;

            /* Mech Tar Pit */
            case 8:
                blockSprite.SetSprite("block-mech-tarpit");
                break;

            /* Mech Teleporter */
            case 9:
                blockSprite.SetSprite("block-mech-teleporter");
                break;

            /* Mech Rebound */
            case 10:
                blockSprite.SetSprite("block-mech-rebound");
                // Each option step turns the sprite a further 90° clockwise: 1 → −90, 2 → −180, 3
                // → −270.
                blockSprite.transform.SetLocalRotZ(-90 * data.optionsLayer);
                break;

            /* Mech Speed Boost */
            case 11:
                blockSprite.SetSprite("block-mech-boost");
                blockSprite.transform.SetLocalRotZ(-90 * data.optionsLayer);
                break;

            /* Mech Paint Grate */
            case 12:
                blockSprite.SetSprite("block-blank-low");

                GameObject pgBlock = Instantiate(BlockPrefab);
                pgBlock.name = "Block";
                pgBlock.transform.parent = transform.Find("Screenshot");
                pgBlock.transform.localPosition = new Vector3(data.x * blockSize, data.y * blockSize, -0.1f);
                pgBlock.transform.localPosition += Vector3.left * ((mapWidth - 1) * (blockSize * 0.5f)) + Vector3.down * ((mapHeight - 1) * (blockSize * 0.5f));
                pgBlock.transform.localScale = Vector3.one;
                pgBlock.GetComponent<tk2dSprite>().SetSprite("block-mech-paintgrate");
                pgBlock.GetComponent<tk2dSprite>().color = SaveManager.GameColors[data.optionsLayer];
                break;

            /* Mech Flip Flop */
            case 13:
                blockSprite.SetSprite("block-mech-flipflop");
                // Values outside 0 to 3 leave the rotation unchanged.
                switch (data.optionsLayer) {
                    case 0:
                        blockSprite.transform.SetLocalRotZ(0);
                        break;
                    case 1:
                        blockSprite.transform.SetLocalRotZ(-90);
                        break;
                    case 2:
                        blockSprite.transform.SetLocalRotZ(180);
                        break;
                    case 3:
                        blockSprite.transform.SetLocalRotZ(90);
                        break;
                }
                break;

            /* Mech Pusher */
            case 14:
                blockSprite.SetSprite("block-mech-pusher");
                break;

            /* Mech Pather */
            case 15:
                GameObject patherArrow = Instantiate(BlockPrefab);
                patherArrow.name = "Block";
                patherArrow.transform.parent = transform.Find("Screenshot");
                patherArrow.transform.localPosition = new Vector3(data.x * blockSize, data.y * blockSize, -0.1f);
                patherArrow.transform.localPosition += Vector3.left * ((mapWidth - 1) * (blockSize * 0.5f)) + Vector3.down * ((mapHeight - 1) * (blockSize * 0.5f));
                patherArrow.transform.localScale = Vector3.one;
                patherArrow.GetComponent<tk2dSprite>().color = SaveManager.ThemeColor;

                // Only values 1 and 3 turn the base, and both by −90, so the base has two
                // orientations while the arrow has four (0, −90, 180, 90). Values outside 0 to 3
                // leave both sprites as the prefab made them.
                switch (data.optionsLayer) {
                    case 0:
                        blockSprite.SetSprite("block-mech-pather");
                        patherArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-pather-arrow");
                        patherArrow.transform.SetLocalRotZ(0);
                        break;
                    case 1:
                        blockSprite.transform.SetLocalRotZ(-90);
                        blockSprite.SetSprite("block-mech-pather");
                        patherArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-pather-arrow");
                        patherArrow.transform.SetLocalRotZ(-90);
                        break;
                    case 2:
                        blockSprite.SetSprite("block-mech-pather");
                        patherArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-pather-arrow");
                        patherArrow.transform.SetLocalRotZ(180);
                        break;
                    case 3:
                        blockSprite.transform.SetLocalRotZ(-90);
                        blockSprite.SetSprite("block-mech-pather");
                        patherArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-pather-arrow");
                        patherArrow.transform.SetLocalRotZ(90);
                        break;
                }
                break;

            /* Mech Patrol */
            case 16:
                GameObject patrolArrow = Instantiate(BlockPrefab);
                patrolArrow.name = "Block";
                patrolArrow.transform.parent = transform.Find("Screenshot");
                patrolArrow.transform.localPosition = new Vector3(data.x * blockSize, data.y * blockSize, -0.1f);
                patrolArrow.transform.localPosition += Vector3.left * ((mapWidth - 1) * (blockSize * 0.5f)) + Vector3.down * ((mapHeight - 1) * (blockSize * 0.5f));
                patrolArrow.transform.localScale = Vector3.one;
                patrolArrow.GetComponent<tk2dSprite>().color = SaveManager.ThemeColor;

                // Values 0 to 3 rotate the arrow to 90, 0, −90 and 180. Values 4 to 7 use the same
                // four angles in a different order (−90, 0, 90, 180) and also mirror both sprites
                // horizontally through a scale of (−1, 1, 1).
                switch (data.optionsLayer) {
                    case 0:
                        blockSprite.SetSprite("block-mech-patrol");
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.transform.SetLocalRotZ(90);
                        break;
                    case 1:
                        blockSprite.SetSprite("block-mech-patrol");
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.transform.SetLocalRotZ(0);
                        break;
                    case 2:
                        blockSprite.SetSprite("block-mech-patrol");
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.transform.SetLocalRotZ(-90);
                        break;
                    case 3:
                        blockSprite.SetSprite("block-mech-patrol");
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.transform.SetLocalRotZ(180);
                        break;
                    case 4:
                        blockSprite.SetSprite("block-mech-patrol");
                        blockSprite.scale = new Vector3(-1, 1, 1);
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.GetComponent<tk2dSprite>().scale = new Vector3(-1, 1, 1);
                        patrolArrow.transform.SetLocalRotZ(-90);
                        break;
                    case 5:
                        blockSprite.SetSprite("block-mech-patrol");
                        blockSprite.scale = new Vector3(-1, 1, 1);
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.GetComponent<tk2dSprite>().scale = new Vector3(-1, 1, 1);
                        patrolArrow.transform.SetLocalRotZ(0);
                        break;
                    case 6:
                        blockSprite.SetSprite("block-mech-patrol");
                        blockSprite.scale = new Vector3(-1, 1, 1);
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.GetComponent<tk2dSprite>().scale = new Vector3(-1, 1, 1);
                        patrolArrow.transform.SetLocalRotZ(90);
                        break;
                    case 7:
                        blockSprite.SetSprite("block-mech-patrol");
                        blockSprite.scale = new Vector3(-1, 1, 1);
                        patrolArrow.GetComponent<tk2dSprite>().SetSprite("block-mech-patrol-arrow");
                        patrolArrow.GetComponent<tk2dSprite>().scale = new Vector3(-1, 1, 1);
                        patrolArrow.transform.SetLocalRotZ(180);
                        break;
                }
                break;

            /* Mech Break Away */
            case 17:
                blockSprite.SetSprite("block-mech-breakaway");
                break;

            /* Mech Lasers */
            case 18:
                // The options value packs two decimal digits: the first is a color index and the
                // second is the number of −90° turns. Example: 23 gives color 2 and a rotation of
                // −180. The value needs at least two digits, or indexing [1] throws.
                int colorIndex = int.Parse(data.optionsLayer.ToString()[0].ToString());
                int rotIndex = int.Parse(data.optionsLayer.ToString()[1].ToString());

                blockSprite.SetSprite("block-mech-laser");
                blockSprite.transform.SetLocalRotZ(-90 * rotIndex);

                GameObject lasersBlock = Instantiate(BlockPrefab);
                lasersBlock.name = "Block";
                lasersBlock.transform.parent = transform.Find("Screenshot");
                lasersBlock.transform.localPosition = new Vector3(data.x * blockSize, data.y * blockSize, -0.1f);
                lasersBlock.transform.localPosition += Vector3.left * ((mapWidth - 1) * (blockSize * 0.5f)) + Vector3.down * ((mapHeight - 1) * (blockSize * 0.5f));
                lasersBlock.transform.localScale = Vector3.one;
                lasersBlock.GetComponent<tk2dSprite>().SetSprite("block-mech-laser-color");
                lasersBlock.GetComponent<tk2dSprite>().color = SaveManager.GameColors[colorIndex];
                break;
        }
    }

    /// <summary>
    /// Walks the raw objects array. Each mechanic value from 4 to 18 adds its name once, and the
    /// Contains checks drop repeats. Values below 4 are ignored.
    /// </summary>
    protected void SetMechanics() {
        mechanics = new List<string>();
        foreach (JSONNode block in levelJSON["objects"].AsArray) {
            switch (block.AsInt) {
                case 4:
                    if (!mechanics.Contains("Mechanic-down"))
                        mechanics.Add("Mechanic-down");
                    break;

                case 5:
                    if (!mechanics.Contains("Mechanic-up"))
                        mechanics.Add("Mechanic-up");
                    break;

                case 6:
                    if (!mechanics.Contains("Mechanic-updown"))
                        mechanics.Add("Mechanic-updown");
                    break;

                case 7:
                    if (!mechanics.Contains("Mechanic-seesaw"))
                        mechanics.Add("Mechanic-seesaw");
                    break;

                case 8:
                    if (!mechanics.Contains("Mechanic-tarpit"))
                        mechanics.Add("Mechanic-tarpit");
                    break;

                case 9:
                    if (!mechanics.Contains("Mechanic-teleporter"))
                        mechanics.Add("Mechanic-teleporter");
                    break;

                case 10:
                    if (!mechanics.Contains("Mechanic-rebound"))
                        mechanics.Add("Mechanic-rebound");
                    break;

                case 11:
                    if (!mechanics.Contains("Mechanic-boost"))
                        mechanics.Add("Mechanic-boost");
                    break;

                case 12:
                    if (!mechanics.Contains("Mechanic-paintgrate"))
                        mechanics.Add("Mechanic-paintgrate");
                    break;

                case 13:
                    if (!mechanics.Contains("Mechanic-flipflop"))
                        mechanics.Add("Mechanic-flipflop");
                    break;

                case 14:
                    if (!mechanics.Contains("Mechanic-pusher"))
                        mechanics.Add("Mechanic-pusher");
                    break;

                case 15:
                    if (!mechanics.Contains("Mechanic-pather"))
                        mechanics.Add("Mechanic-pather");
                    break;

                case 16:
                    if (!mechanics.Contains("Mechanic-patrol"))
                        mechanics.Add("Mechanic-patrol");
                    break;

                case 17:
                    if (!mechanics.Contains("Mechanic-breakaway"))
                        mechanics.Add("Mechanic-breakaway");
                    break;

                case 18:
                    if (!mechanics.Contains("Mechanic-laser"))
                        mechanics.Add("Mechanic-laser");
                    break;
            }
        }

        // Icons for used mechanics get a visible border and light tint; all others are dimmed.
        foreach (Transform mech in mechanicScroller.contentContainer.transform) {
            if (mechanics.Contains(mech.name))
                EnableMechanic(mech);
            else
                DisableMechanic(mech);
        }

        // Lays icons out in 5 columns, 270 apart, with each row 260 lower. Used icons go first and
        // the rest follow from the same column and row, so used ones always lead. Example: with 7
        // used, they fill row 0 and columns 0 to 1 of row 1, and unused icons start at row 1,
        // column 2. Within each group, child order decides placement, not list order.
        float gap = 270;
        float yOffset = -260;
        int row = 0;
        int col = 0;
        foreach (Transform t in mechanicScroller.contentContainer.transform) {
            if (mechanics.Contains(t.name)) {
                // The false passed to SetLocalPosX is kept as given.
                t.SetLocalPosX(gap * col, false);
                t.SetLocalPosY(yOffset * row);

                col++;
                if (col >= 5) {
                    col = 0;
                    row++;
                }
            }
        }

        foreach (Transform t in mechanicScroller.contentContainer.transform) {
            if (!mechanics.Contains(t.name)) {
                t.SetLocalPosX(gap * col, false);
                t.SetLocalPosY(yOffset * row);

                col++;
                if (col >= 5) {
                    col = 0;
                    row++;
                }
            }
        }

        /* Setup Auto Scrolling */
        if (mechanics.Count >= 10)
            autoScrollEnabled = true;
        else
            autoScrollEnabled = false;
    }

    /// <summary>
    /// Shows the border and gives both border and icon the same 113 grey.
    /// </summary>
    private void EnableMechanic(Transform mechanic) {
        tk2dSlicedSprite border = mechanic.Find("Border").GetComponent<tk2dSlicedSprite>();
        tk2dSprite icon = mechanic.Find("Icon").GetComponent<tk2dSprite>();

        border.gameObject.SetActive(true);
        border.color = CuriousUtilities.GetRGBColor(113f, 113f, 113f, 1f);
        icon.color = CuriousUtilities.GetRGBColor(113f, 113f, 113f, 1f);
    }

    /// <summary>
    /// Hides the border and darkens only the icon, to 35 grey.
    /// </summary>
    private void DisableMechanic(Transform mechanic) {
        tk2dSlicedSprite border = mechanic.Find("Border").GetComponent<tk2dSlicedSprite>();
        tk2dSprite icon = mechanic.Find("Icon").GetComponent<tk2dSprite>();

        border.gameObject.SetActive(false);
        icon.color = CuriousUtilities.GetRGBColor(35, 35, 35, 1);
    }

    /// <summary>
    /// Touching the scroller background stops auto-scroll at once and restarts the idle timer.
    /// </summary>
    private void HandleMechanicDown(tk2dUIItem item) {
        isUserScrolling = true;
        scrollTimer = 0f;
        isAutoScrolling = false;
    }

    /// <summary>
    /// Only the touch flag is cleared, so auto-scroll resumes after scrollTime seconds of idle.
    /// </summary>
    private void HandleMechanicRelease(tk2dUIItem item) {
        isUserScrolling = false;
    }

    /// <summary>
    /// While auto-scroll is on, the scroller is enabled and nobody is touching it, the idle timer
    /// accumulates; after 2 s the value sweeps at 0.15 per second. The targets 1.1 and −0.1 lie
    /// past the ends, and direction flips once the value reaches 1 or 0. A full sweep takes about 1
    /// / 0.15 ≈ 6.7 s.
    /// </summary>
    protected virtual void Update() {
        /* Handle Auto Scroll */
        if (autoScrollEnabled) {
            if (mechanicScroller.enabled && !isUserScrolling) {
                scrollTimer += Time.deltaTime;

                if (scrollTimer >= scrollTime)
                    isAutoScrolling = true;

                if (isAutoScrolling) {
                    if (autoScrollDirection == "Down") {
                        mechanicScroller.Value = Mathf.MoveTowards(mechanicScroller.Value, 1.1f, Time.deltaTime * 0.15f);

                        if (mechanicScroller.Value >= 1)
                            autoScrollDirection = "Up";
                    } else {
                        mechanicScroller.Value = Mathf.MoveTowards(mechanicScroller.Value, -0.1f, Time.deltaTime * 0.15f);

                        if (mechanicScroller.Value <= 0)
                            autoScrollDirection = "Down";
                    }
                }
            }  else {
                // A disabled scroller or an active touch resets the idle timer, so auto-scroll
                // always waits the full delay afterward.
                scrollTimer = 0f;
                isAutoScrolling = false;
            }
        }
    }

    /// <summary>
    /// Holds the loader's fade-out tween. Every Load* call kills it first, so a pending fade cannot
    /// deactivate the loader after it has been shown again.
    /// </summary>
    private Tween fadeTween;

    /// <summary>
    /// Makes the loader fully opaque, empties the bar, shows the loading bars and hides the error,
    /// then starts the bar animation.
    /// </summary>
    protected void LoadStart() {
        fadeTween.Kill();
        tk2dSlicedSprite backSprite = transform.Find("Loader").GetComponent<tk2dSlicedSprite>();
        backSprite.color = new Color(backSprite.color.r, backSprite.color.g, backSprite.color.b, 1f);
        transform.Find("Loader/Bar").SetScaleX(0);
        transform.Find("Loader/Load").gameObject.SetActive(true);
        transform.Find("Loader/Error").gameObject.SetActive(false);
        transform.Find("Loader").gameObject.SetActive(true);

        LoaderEnabled();
    }

    /// <summary>
    /// Same reset as LoadStart, but it shows the error child and stops the bar animation instead.
    /// </summary>
    protected void LoadError() {
        fadeTween.Kill();
        tk2dSlicedSprite backSprite = transform.Find("Loader").GetComponent<tk2dSlicedSprite>();
        backSprite.color = new Color(backSprite.color.r, backSprite.color.g, backSprite.color.b, 1f);
        transform.Find("Loader/Bar").SetScaleX(0);
        transform.Find("Loader/Load").gameObject.SetActive(false);
        transform.Find("Loader/Error").gameObject.SetActive(true);
        transform.Find("Loader").gameObject.SetActive(true);

        LoaderDisabled();
    }

    /// <summary>
    /// Fades the loader to clear over 0.25 s, then ResetLoader deactivates it. Load and Error are
    /// hidden at once.
    /// </summary>
    protected void LoadStop() {
        fadeTween.Kill();
        tk2dSlicedSprite sprite = transform.Find("Loader").GetComponent<tk2dSlicedSprite>();
        fadeTween = DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, 0.25f).SetEase(Ease.OutCubic).OnComplete(ResetLoader);
        transform.Find("Loader/Bar").SetScaleX(0);
        transform.Find("Loader/Load").gameObject.SetActive(false);
        transform.Find("Loader/Error").gameObject.SetActive(false);

        LoaderDisabled();
    }

    private void ResetLoader() {
        transform.Find("Loader").gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the first five bars' heights to 24, 72, 120, 72 and 24. Each bar then grows 50 units
    /// and yoyos every 0.6 s without end, with a 0.1 s step in delay that makes a wave. Bars past
    /// the fifth keep their current height, so their tween target is based on wherever they were.
    /// </summary>
    protected void LoaderEnabled() {
        int index = 0;
        foreach (Transform child in transform.Find("Loader/Load")) {
            tk2dSlicedSprite sprite = child.GetComponent<tk2dSlicedSprite>();

            if (index == 0) {
                sprite.dimensions = new Vector2(12f, 24f);
            }

            if (index == 1) {
                sprite.dimensions = new Vector2(12f, 72f);
            }

            if (index == 2) {
                sprite.dimensions = new Vector2(12f, 120f);
            }

            if (index == 3) {
                sprite.dimensions = new Vector2(12f, 72f);
            }

            if (index == 4) {
                sprite.dimensions = new Vector2(12f, 24f);
            }

            DOTween.Kill(sprite.gameObject.GetInstanceID());
            // Tagging by instance id lets LoaderDisabled and the next call kill exactly these
            // tweens.
            DOTween.To(() => sprite.dimensions, x => sprite.dimensions = x, new Vector2(12f, sprite.dimensions.y + 50f), 0.6f).SetEase(Ease.InSine).SetLoops(-1, LoopType.Yoyo).SetDelay(index * 0.1f).SetId(sprite.gameObject.GetInstanceID());

            index++;
        }
    }

    /// <summary>
    /// Stops each bar's loop; bars stay at whatever height they had when killed until LoaderEnabled
    /// resets them.
    /// </summary>
    protected void LoaderDisabled() {
        foreach (Transform child in transform.Find("Loader/Load")) {
            tk2dSlicedSprite sprite = child.GetComponent<tk2dSlicedSprite>();
            DOTween.Kill(sprite.gameObject.GetInstanceID());
        }
    }
}
