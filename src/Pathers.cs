/*
 * Pather and Pathers make a tile that steps through a repeating list of directions, one step per
 * tap. Setup fills the path and the arrow sprite from an option number. A tap moves the tile one
 * step through the Mover base while the level is idle, then advances currPath cyclically. EndMove
 * fades the icon over to the next direction.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Pather : Pathers
{
    public override void Setup(int _x, int _y, int _options)
    {
        x = _x;
        y = _y;

        switch (_options)
        {
            // Options 0 and 2 alternate vertically and options 1 and 3 horizontally; each pair
            // differs only in its first step. Any other value leaves path empty.
            case 0: arrowType = "mechanic-pather-vertical"; path.Add("Up"); path.Add("Down"); break;
            case 1: arrowType = "mechanic-pather-horizontal"; path.Add("Right"); path.Add("Left"); break;
            case 2: arrowType = "mechanic-pather-vertical"; path.Add("Down"); path.Add("Up"); break;
            case 3: arrowType = "mechanic-pather-horizontal"; path.Add("Left"); path.Add("Right"); break;
        }

        // The instant update shows the first arrow without a fade.
        UpdateArrows(true);
    }
}

public class Pathers : Mover 
{
    /// <summary>
    /// Entries are "Up", "Down", "Left" or "Right". The icon sprite name is arrowType plus the
    /// lowercased entry, for example "mechanic-pather-vertical-up".
    /// </summary>
    public List<string> path = new List<string>();

    private int currPath;
    protected string arrowType = string.Empty;

    private Sequence arrowSeq;

    public virtual void Setup(int _x, int _y, int _options) { }

    protected void UpdateArrows(bool instant)
    {
        var background = transform.Find("Background").GetComponent<tk2dSprite>();
        background.SetSprite(arrowType);

        var arrowSprite = transform.Find("Background/Icon").GetComponent<tk2dSprite>();

        // Killing the previous sequence stops a half-finished fade from running after this update.
        arrowSeq.Kill();
        if (instant)
        {
            arrowSprite.SetSprite(arrowType + "-" + path[currPath].ToLower());
            arrowSprite.color = SaveManager.ThemeColor;
        }
        else
        {
            // Fades out over 0.1 s, swaps the sprite while it is invisible, then fades back in
            // over 0.1 s.
            arrowSeq = DOTween.Sequence();
            arrowSeq.Append(DOTween.ToAlpha(() => arrowSprite.color, x => arrowSprite.color = x, 0, 0.1f).SetEase(Ease.OutSine));
            arrowSeq.AppendCallback(UpdateSprite);
            arrowSeq.Append(DOTween.ToAlpha(() => arrowSprite.color, x => arrowSprite.color = x, 1f, 0.1f).SetEase(Ease.InSine));

            arrowSeq.Play();
        }
    }

    private void UpdateSprite()
    {
        var arrowSprite = transform.Find("Background/Icon").GetComponent<tk2dSprite>();
        arrowSprite.SetSprite(arrowType + "-" + path[currPath].ToLower());
        // Alpha is set to 0 so the new sprite starts hidden until the following tween fades it in.
        arrowSprite.color = new Color(SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b, 0);
    }

    private void OnEnable()
    {
        tk2dUIItem button = GetComponent<tk2dUIItem>();
        // Subscribing here and unsubscribing in OnDisable keeps a disabled tile from reacting to
        // taps and prevents duplicate handlers after it is re-enabled.
        if (button != null) { button.OnDownUIItem += HandleClick; }
    }

    private void OnDisable()
    {
        tk2dUIItem button = GetComponent<tk2dUIItem>();
        if (button != null) { button.OnDownUIItem -= HandleClick; }
    }

    private void HandleClick(tk2dUIItem clickedItem)
    {
        // Taps are ignored while the level is ending, an animation or move is running, or this
        // tile is dead.
        if (GenerateLevel.instance.GetEnding()) { return; }

        if (BlopTube.instance.isAnimating || LevelTransition.instance.isAnimating) { return; }
        if (GenerateLevel.instance.isMoving) { return; }
        if (GenerateLevel.instance.isMovingBlock) { return; }
        if (isDead) { return; }

        switch (path[currPath])
        {
            case "Up": Movement(0, 1); break;
            case "Down": Movement(0, -1); break;
            case "Left": Movement(-1, 0); break;
            case "Right": Movement(1, 0); break;
        }

        GenerateLevel.instance.TotalMoves++;
        GenerateLevel.instance.Manager.UpdateMoves();
        currPath++;

        // currPath wraps to 0 after the last entry. With two entries, it alternates 0, 1, 0, 1.
        if (currPath >= path.Count){
            currPath = 0;
        }
        
    }
    protected override void EndMove()
    {
        // The arrows update before the base end-of-move logic runs, showing the direction the next
        // tap will take.
        UpdateArrows(false);
        base.EndMove();
    }
}
