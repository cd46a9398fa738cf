// Stand-in for 2D Toolkit's tk2dSpriteCollectionSize (not the library): the pixels-per-meter setting.
public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter = 100;
}
