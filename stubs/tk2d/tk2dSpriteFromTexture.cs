// Stand-in for 2D Toolkit's tk2dSpriteFromTexture (not the library): holds the texture, anchor and size a sprite is built from.
using UnityEngine;

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();

	public void ForceBuild()
	{
	}
}
