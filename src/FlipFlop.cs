/*
 * Drives a flip-flop tile that points in one of four directions. It reverses when AnimateBlockOut
 * receives a move direction equal to the one it points. Setup maps a 0–3 option to a direction
 * string and a rotation. AnimateBlockIn tilts, lowers and shrinks the tile and clears isEnabled.
 * AnimateBlockOut restores the tile, flipping currDirection first when needed. Both animation
 * calls kill earlier tweens on the transform so in and out don't overlap.
 */
using UnityEngine;
using DG.Tweening;

public class FlipFlop : MonoBehaviour
{

    public string currDirection;
    public bool isEnabled = true;

    public void Setup(int options)
    {
        transform.localRotation = FindRotation(options);
        currDirection = FindDirection(options);

        UpdateArrow();
    }

    void UpdateArrow()
    {
        tk2dSprite sprite = transform.Find("Icon").GetComponent<tk2dSprite>();

        // The sprite name is built from the lower-case direction, e.g. mechanic-flipflop-left.
        sprite.SetSprite("mechanic-flipflop-" + currDirection.ToLower());
    }

    public void AnimateBlockIn()
    {
        CuriousSound.instance.PlaySound("switch-block", CuriousSoundSFX.Game);

        isEnabled = false;


        Quaternion rotation = Quaternion.identity;

        // Vertical and horizontal directions use different tilts; an empty direction keeps the
        // identity rotation.
        if(currDirection == "Up" || currDirection == "Down") {
            rotation = Quaternion.Euler(180f, 90f, -45f);
        }

        if(currDirection == "Left" || currDirection == "Right") {
            rotation = Quaternion.Euler(180f, 0f, -45f);
        }

        //Tween into object above
        float animTime = .05f;

        DOTween.Kill(transform);
        transform.DOLocalRotateQuaternion(rotation, animTime).SetEase(Ease.Linear);
        transform.DOLocalMoveY(.501f, animTime).SetEase(Ease.Linear);
        transform.DOScale(new Vector3(.7f, .7f, 1f), animTime).SetEase(Ease.Linear);
    }

    public void AnimateBlockOut(string moveDirection)
    {
        CuriousSound.instance.PlaySound("switch-block", CuriousSoundSFX.Game);

        isEnabled = true;

        // For example, a tile pointing Up and moved Up becomes Down and settles at Euler(180, 90,
        // -90). The same tile moved Left keeps pointing Up.
        if (moveDirection == currDirection)
        {
            //Flip direction
            switch(currDirection) {
                case "Up":
                    currDirection = "Down";
                    break;
                case "Down":
                    currDirection = "Up";
                    break;
                case "Left":
                    currDirection = "Right";
                    break;
                case "Right":
                    currDirection = "Left";
                    break;
            }
            UpdateArrow();
        }

        float animTime = .05f;

        // Killing first stops a still-running AnimateBlockIn tween from overriding the restore.
        DOTween.Kill(transform);
        transform.DOLocalRotateQuaternion(FindRotation(currDirection), animTime).SetEase(Ease.Linear);
        transform.DOLocalMoveY(1f, animTime).SetEase(Ease.Linear);
        transform.DOScale(new Vector3(1f, 1f, 1f), animTime).SetEase(Ease.Linear);
    }

    string FindDirection(int value)
    {
        string direction = string.Empty;

        switch(value) {
            case 0:
                direction = "Up";
                break;
            case 1:
                direction = "Right";
                break;
            case 2:
                direction = "Down";
                break;
            case 3:
                direction = "Left";
                break;
        }

        return direction;
    }

    /// <summary>
    /// Maps a direction name onto the integer overload; unknown names give identity.
    /// </summary>
    Quaternion FindRotation(string value)
    {
        Quaternion rotation = Quaternion.identity;

        switch (value)
        {
            case "Up":
                rotation = FindRotation(0);
                break;
            case "Right":
                rotation = FindRotation(1);
                break;
            case "Down":
                rotation = FindRotation(2);
                break;
            case "Left":
                rotation = FindRotation(3);
                break;
        }

        return rotation;
    }

    /// <summary>
    /// The values 0–3 follow the same Up, Right, Down, Left order as FindDirection; other values
    /// give identity.
    /// </summary>
    Quaternion FindRotation(int value)
    {
        Quaternion rotation = Quaternion.identity;

        switch(value) {
            case 0:
                rotation = Quaternion.Euler(180f, 90f, 0f);
                break;
            case 1:
                rotation = Quaternion.Euler(180f, 0f, -90f);
                break;
            case 2:
                rotation = Quaternion.Euler(180f, 90f, -90f);
                break;
            case 3:
                rotation = Quaternion.Euler(180f, 0f, 0f);
                break;
        }
        
        return rotation;
    }
}
