/*
 * Carries each given painter through the tube and sets it back down where it stood, then plays a
 * level's story scene. AnimateBlops builds a single DOTween sequence. It begins with a pause. For
 * each painter the tube then slides over that painter's spot while the painter, now a child of the
 * tube, follows the waypoint path. Callbacks then return the painter to the level, play sounds and
 * squish its mesh. A last move sends the tube back to where Awake found it, and completion clears
 * isAnimating and picks the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class BlopTube : MonoBehaviour
{
    public GenerateLevel Level;
    public static BlopTube instance;
    public Transform[] pathWaypoints;
    [HideInInspector]
    public bool isAnimating;
    Vector3 tubeStartPos = new Vector3();
    /// <summary>
    /// Keyed by painter object, this holds its original x and z with y fixed at 1. It is the tube's
    /// destination and also where RestoreBlop puts the painter back. Entries are added with Add and
    /// never removed, so a painter already present makes Add throw.
    /// </summary>
    private Dictionary<GameObject, Vector3> startPos = new Dictionary<GameObject, Vector3>();

    private void Awake()
    {
        instance = this;
        tubeStartPos = transform.position;
    }

    public void AnimateBlops(List<Painter> painters)
    {
        isAnimating = true;

        Vector3[] pathPositions = new Vector3[pathWaypoints.Length];

        for (var i = 0; i < pathWaypoints.Length; ++i)
        {
            // Local positions are used because the painter is parented to the tube and moved with
            // DOLocalPath, so the path travels with the tube.
            pathPositions[i] = pathWaypoints[i].localPosition;
        }

        float animTime = 0.5f;
        Sequence seq = DOTween.Sequence();
        seq.OnComplete(AnimateComplete);
        // With two painters the sequence lasts at least 0.75 + 2 × 0.5 + 0.5 = 2.25 seconds before
        // AnimateComplete runs.
        seq.AppendInterval(0.75f);

        foreach(Painter painter in painters)
        {
            GameObject obj = painter.gameObject;
            startPos.Add(obj, new Vector3(painter.transform.position.x, 1, painter.transform.position.z));
            // The painter is parented before the tube moves, so it rides along. Its collider stays
            // off until RestoreBlop turns it back on.
            painter.transform.SetParent(this.transform);
            painter.transform.localPosition = pathWaypoints[0].localPosition;
            painter.GetComponent<BoxCollider>().enabled = false;
            
            seq.Append(transform.DOMove(new Vector3(startPos[obj].x, transform.position.y, startPos[obj].z), animTime).SetEase(Ease.InOutCubic));
            seq.AppendCallback(() => { PlaySFX("tube-move"); });
            // Runs as a coroutine outside the sequence timeline, so the drop sound plays half of
            // animTime (0.25 s) after this callback fires.
            seq.AppendCallback(() => { DelayedSFX("tube-drop", animTime * 0.5f); });
            // Joined rather than appended, so DOTween places the path beside the step before it
            // instead of queuing it after.
            seq.Join(painter.transform.DOLocalPath(pathPositions, animTime).SetEase(Ease.Linear));
            // These three callbacks are appended after the joined path, so they fire only after
            // both the move and the path have finished. Each pass of the loop declares its own
            // obj, so each lambda acts on its own painter.
            seq.AppendCallback(() => { RestoreBlop(obj); });
            seq.AppendCallback(() => { PlaySFX("blop-hit"); });
            seq.AppendCallback(() => { BlopSquish(obj); });
        }

        seq.Append(transform.DOMove(tubeStartPos, animTime).SetEase(Ease.InOutCubic));
        seq.Play();
    }

    private void BlopSquish(GameObject obj)
    {
        obj.GetComponentInChildren<PaintDeform>().DeformMeshTube();
    }

    private void DelayedSFX(string value, float delay)
    {
        StartCoroutine(DelaySFX(value, delay));
    }

    /// <summary>
    /// The coroutine belongs to this component, so deactivating or destroying the tube's GameObject
    /// before the delay ends drops the sound.
    /// </summary>
    private System.Collections.IEnumerator DelaySFX(string value, float delay)
    {
        yield return new WaitForSeconds(delay);

        PlaySFX(value);
    }

    private void PlaySFX(string value)
    {
        CuriousSound.instance.PlaySound(value, CuriousSoundSFX.Game, 1, 1);
    }

    private void RestoreBlop(GameObject obj)
    {
        // The painter goes back under the level's Objects child. Setting the world position after
        // reparenting puts it at its stored spot.
        obj.transform.SetParent(Level.transform.Find("Objects"));
        obj.transform.position = startPos[obj];
        obj.GetComponent<BoxCollider>().enabled = true;
    }

    private void AnimateComplete()
    {
        isAnimating = false;

        var animationName = string.Empty;

        // Scenes only exist for levels 1, 6, 11 … 96 and 100. Other levels leave animationName
        // empty and play nothing.
        switch (StoryLevelSelect.instance.GetCurrentLevel())
        {
            case 1:
                animationName = "1-blops";
                break;
            case 6:
                animationName = "6-mix";
                break;
            case 11:
                animationName = "11-mix";
                break;
            case 16:
                animationName = "16-down";
                break;
            case 21:
                animationName = "21-updownblocks";
                break;
            case 26:
                animationName = "26-seesaw";
                break;
            case 31:
                animationName = "31-tarpit";
                break;
            case 36:
                animationName = "36-trapdoor";
                break;
            case 41:
                animationName = "41-rebound";
                break;
            case 46:
                animationName = "46-flipflop";
                break;
            case 51:
                animationName = "51-teleporter";
                break;
            case 56:
                animationName = "56-boost";
                break;
            case 61:
                animationName = "61-pusher";
                break;
            case 66:
                animationName = "66-paintgrate";
                break;
            case 71:
                animationName = "71-pathblocks";
                break;
            case 76:
                animationName = "76-patrol";
                break;
            case 81:
                animationName = "81-laser";
                break;
            case 86:
                animationName = "86-all";
                break;
            case 91:
                animationName = "ending-1";
                break;
            case 96:
                animationName = "ending-2";
                break;
            case 100:
                animationName = "ending-3";
                break;
        }

        if (!string.IsNullOrEmpty(animationName))
        {
            LazloController.instance.PlayAnimation(animationName);
        }
    }

    /// <summary>
    /// Draws the path in the tube's local space, the same space DOLocalPath uses for these values.
    /// The first segment has zero length because prev starts at waypoint 0.
    /// </summary>
    void OnDrawGizmos()
    {
        if (pathWaypoints != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.matrix = transform.localToWorldMatrix;

            Vector3 prev = pathWaypoints[0].localPosition;

            foreach (Transform waypoint in pathWaypoints)
            {
                Gizmos.DrawLine(prev, waypoint.localPosition);
                prev = waypoint.localPosition;
            }
        }
    }
}
