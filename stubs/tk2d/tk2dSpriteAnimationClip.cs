// Stand-in for 2D Toolkit's tk2dSpriteAnimationClip (not the library): a named clip of frames at a rate.
public class tk2dSpriteAnimationClip
{
	public enum WrapMode
	{
		Loop, LoopSection, Once, PingPong, RandomFrame, RandomLoop, Single
	}

	public string name = "";
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30;
	public WrapMode wrapMode = WrapMode.Loop;
}
