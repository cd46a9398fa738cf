/*
 * Each frame, places this object over a target's on-screen position, plus an offset. The target's
 * screen point comes from the game camera in 3D mode or the persistent UI camera otherwise, and is
 * turned into a world point of the UI camera.
 */
using UnityEngine;

public class LazloArmFollow : MonoBehaviour
{
    public static LazloArmFollow instance;
    public Camera uiCam;
    public Camera gameCam;
    Camera persistantCam;
    bool is3D;

    Transform currTarget;
    Vector3 currOffset;
    
    private void Awake()
    {
        // Only the first instance registers itself; later ones are left out of instance.
        if (instance == null) { instance = this; }
    }

    private void Start()
    {
        persistantCam = PersistantUI.instance.GetComponent<Camera>();
        // Starts inactive, so Update does nothing until other code activates it. With no target
        // set, the object stays where it is.
        this.gameObject.SetActive(false);
    }

    void Update()
    {
        UpdateTarget();
    }

    private void UpdateTarget()
    {
        if (currTarget != null)
        {
            if (is3D)
            {
                Vector3 newPos = uiCam.ScreenToWorldPoint(gameCam.WorldToScreenPoint(currTarget.position));
                this.transform.position = newPos + currOffset;
            }
            else
            {
                Vector3 newPos = uiCam.ScreenToWorldPoint(persistantCam.WorldToScreenPoint(currTarget.position));
                this.transform.position = newPos + currOffset;
            }
        }
    }

    public Vector3 ConvertWorldPoint3D(Vector3 worldPoint)
    {
        Vector3 newPos = uiCam.ScreenToWorldPoint(gameCam.WorldToScreenPoint(worldPoint));

        return newPos;
    }

    public void SetNewTarget(Transform target, Vector3 offset, bool _is3D = false)
    {
        currTarget = target;
        currOffset = offset;
        is3D = _is3D;
    }
}
