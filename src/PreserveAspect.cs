/*
 * On wake, scales the camera's orthographic size by (1 + 0.75 − aspect), so narrower screens show
 * more and wider ones less.
 */
using UnityEngine;
using DG.Tweening;

public class PreserveAspect : MonoBehaviour {
    float baseAspect = 0.75f;

    void Awake() {
        Camera camera = GetComponent<Camera>();

        float aspectGap = baseAspect - camera.aspect;
        var diff = camera.orthographicSize * aspectGap;
        
        camera.orthographicSize += diff;
    }
}
