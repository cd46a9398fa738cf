// Stand-in for 2D Toolkit's tk2dTiledSprite (not the library): a plain tiled sprite component.
public class tk2dTiledSprite : tk2dBaseSprite
{
}
