// Stand-in for 2D Toolkit's tk2dClippedSprite (not the library): a sprite holding its clip rectangle.
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect = new Rect(0, 0, 1, 1);
}
