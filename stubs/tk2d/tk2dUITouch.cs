// Stand-in for 2D Toolkit's tk2dUITouch (not the library): the screen position of the touch on an item.
using UnityEngine;

public struct tk2dUITouch
{
	public Vector2 position;
}
