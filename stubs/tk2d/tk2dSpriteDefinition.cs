// Stand-in for 2D Toolkit's tk2dSpriteDefinition (not the library): a named sprite of a collection, with its untrimmed bounds (centre, size) when known.
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
	public Vector3[] untrimmedBoundsData;
}
