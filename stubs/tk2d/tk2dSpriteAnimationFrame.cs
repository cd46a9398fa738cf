// Stand-in for 2D Toolkit's tk2dSpriteAnimationFrame (not the library): the sprite one frame shows.
public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}
