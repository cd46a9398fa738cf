/*
 * Configures a directional boost tile from a 0–3 option and plays its trigger animation. Setup
 * stores the direction as a string, picks the matching icon sprite and shows a subset of the six
 * Arrows objects. AnimateBlock later reads that string to tilt the tile toward the direction while
 * flashing its icon to a given colour and back. The icon's starting colour is captured in Start
 * and restored before each flash.
 */
using UnityEngine;
using DG.Tweening;

public class Boost : MonoBehaviour
{

    public string Direction;

    Color startColor;

    /// <summary>
    /// This array must hold at least six entries, since Setup indexes 0 through 5.
    /// </summary>
    public GameObject[] Arrows;

    // Use this for initialization
    void Start()
    {
        Transform t = transform.Find("Icon");
        startColor = t.GetComponent<tk2dSprite>().color;
    }

    public void Setup(int options)
    {
        Direction = string.Empty;
        // Options outside 0–3 leave Direction empty and the sprite and arrows unchanged.
        switch (options)
        {
            case 0:
                Direction = "Up";

                foreach (Transform t in transform)
                {
                    if (t.name == "Icon")
                    {
                        tk2dSprite sprite = t.GetComponent<tk2dSprite>();
                        sprite.SetSprite("mechanic-boost-up");
                    }
                }


                // Up and Down share one arrow layout (0, 2, 4 and 5 on), and Right and Left share
                // the other (0 through 3 on).
                Arrows[0].SetActive(true);
                Arrows[1].SetActive(false);
                Arrows[2].SetActive(true);
                Arrows[3].SetActive(false);
                Arrows[4].SetActive(true);
                Arrows[5].SetActive(true);
                break;
            case 1:
                Direction = "Right";

                foreach (Transform t in transform)
                {
                    if (t.name == "Icon")
                    {
                        tk2dSprite sprite = t.GetComponent<tk2dSprite>();
                        sprite.SetSprite("mechanic-boost-right");
                    }
                }

                Arrows[0].SetActive(true);
                Arrows[1].SetActive(true);
                Arrows[2].SetActive(true);
                Arrows[3].SetActive(true);
                Arrows[4].SetActive(false);
                Arrows[5].SetActive(false);
                break;
            case 2:
                Direction = "Down";


                foreach (Transform t in transform)
                {
                    if (t.name == "Icon")
                    {
                        tk2dSprite sprite = t.GetComponent<tk2dSprite>();
                        sprite.SetSprite("mechanic-boost-down");
                    }
                }


                Arrows[0].SetActive(true);
                Arrows[1].SetActive(false);
                Arrows[2].SetActive(true);
                Arrows[3].SetActive(false);
                Arrows[4].SetActive(true);
                Arrows[5].SetActive(true);
                break;
            case 3:
                Direction = "Left";

                foreach (Transform t in transform)
                {
                    if (t.name == "Icon")
                    {
                        tk2dSprite sprite = t.GetComponent<tk2dSprite>();
                        sprite.SetSprite("mechanic-boost-left");
                    }
                }

                Arrows[0].SetActive(true);
                Arrows[1].SetActive(true);
                Arrows[2].SetActive(true);
                Arrows[3].SetActive(true);
                Arrows[4].SetActive(false);
                Arrows[5].SetActive(false);
                break;
        }
    }

    public void AnimateBlock(Color c)
    {
        // Rotation is reset first so each trigger tilts from flat rather than adding to the last
        // tilt. An empty Direction leaves both angles at zero.
        transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        float xRot = 0f;
        float zRot = 0f;

        switch (Direction)
        {
            case "Left":
                zRot = 90f;
                break;
            case "Right":
                zRot = -90f;
                break;
            case "Up":
                xRot = 90f;
                break;
            case "Down":
                xRot = -90f;
                break;
        }

        transform.DOLocalRotate(new Vector3(xRot, 0f, zRot), .5f, RotateMode.Fast).SetEase(Ease.OutCubic);

        //Fade Color
        foreach(Transform t in transform) {
            if(t.name == "Icon") {
                tk2dSprite sprite = t.GetComponent<tk2dSprite>();
                // Killing the tween by the sprite's instance id and resetting to startColor
                // restarts a flash that is still running instead of stacking two.
                DOTween.Kill(sprite.gameObject.GetInstanceID());
                sprite.color = startColor;
                // Two yoyo loops of .25 s go to c and back, .5 s in total, which matches the tilt
                // duration.
                DOTween.To(() => sprite.color, x => sprite.color = x, c, .25f).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo).SetId(sprite.gameObject.GetInstanceID());
            }
        }
    }
}
