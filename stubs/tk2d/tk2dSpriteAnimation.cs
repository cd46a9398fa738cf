// Stand-in for 2D Toolkit's tk2dSpriteAnimation (not the library): a plain library of clips.
using System;

public class tk2dSpriteAnimation
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return Array.Find(clips, c => c != null && c.name == name);
	}
}
