// Stand-in for 2D Toolkit's tk2dCameraAnchor (not the library): holds the anchor's pixel offset; the host places the anchor.
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
	public Vector2 AnchorOffsetPixels;
}
