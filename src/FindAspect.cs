/*
 * At start, compares the screen x of a world target with that of a UI target and scales every
 * listed object by the resulting factor.
 */
using UnityEngine;

// Script used to figure out padding
public class FindAspect : MonoBehaviour
{
    public Camera worldCam;
    public Transform worldTarget;

    public Camera uiCam;
    public Transform uiTarget;

    public Transform[] scaleObjects;

    void Start()
    {
        Vector3 w = worldCam.WorldToScreenPoint(worldTarget.position);
        Vector3 u = uiCam.WorldToScreenPoint(uiTarget.position);

        float ratio = w.x / u.x;
        // A ratio of 0.9 gives a diff of 0.2 and a scaler of 0.8.
        float diff = (1 - ratio) * 2;
        float scaler = 1 - diff;

        foreach (var o in scaleObjects)
        {
            o.localScale = Vector3.one * scaler;
        }
    }
}
