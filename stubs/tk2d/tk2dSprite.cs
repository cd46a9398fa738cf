// Stand-in for 2D Toolkit's tk2dSprite (not the library): a plain sprite component.
public class tk2dSprite : tk2dBaseSprite
{
}
