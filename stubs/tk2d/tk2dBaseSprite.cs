// Stand-in for 2D Toolkit's tk2dBaseSprite (not the library): holds the colour, scale and current sprite the code sets.
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		LowerLeft, LowerCenter, LowerRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		UpperLeft, UpperCenter, UpperRight
	}

	static tk2dSpriteCollectionData blankCollection;

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	// No sprite until one is set: the shared blank collection's first name is not this sprite's.
	public int spriteId = -1;
	tk2dSpriteCollectionData collection;

	// Without an assigned collection the sprites share one blank collection that names sprites as they are set.
	public tk2dSpriteCollectionData Collection
	{
		get
		{
			if (collection != null)
			{
				return collection;
			}
			if (blankCollection == null)
			{
				blankCollection = new tk2dSpriteCollectionData();
			}
			return blankCollection;
		}
		set { collection = value; }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return Collection.GetSpriteDefinition(spriteId); }
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		return CurrentSprite;
	}

	public void SetSprite(string spriteName)
	{
		spriteId = Collection.GetSpriteIdByName(spriteName);
	}
}
