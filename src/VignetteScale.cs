/*
 * At start, sizes the sliced vignette from the anchor's position minus its pixel offset, plus one;
 * the result is doubled, divided by the sprite scale and rounded up.
 */
using UnityEngine;

public class VignetteScale : MonoBehaviour
{
	public tk2dCameraAnchor anchor;

	// Use this for initialization
	void Start ()
	{
		tk2dSlicedSprite sprite = GetComponent<tk2dSlicedSprite>();
		sprite.dimensions = new Vector2(Mathf.Ceil((anchor.transform.localPosition.x-anchor.AnchorOffsetPixels.x+1)*2/sprite.scale.x), Mathf.Ceil((anchor.transform.localPosition.y-anchor.AnchorOffsetPixels.y+1)*2/sprite.scale.y));
	}
}
