// Stand-in for 2D Toolkit's tk2dSpriteCollectionData (not the library): a plain list of named sprites; an unknown name is added, so ids stay stable.
using System.Collections.Generic;

public class tk2dSpriteCollectionData
{
	public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

	public int GetSpriteIdByName(string spriteName)
	{
		int id = spriteDefinitions.FindIndex(d => d.name == spriteName);
		if (id < 0)
		{
			spriteDefinitions.Add(new tk2dSpriteDefinition { name = spriteName });
			id = spriteDefinitions.Count - 1;
		}
		return id;
	}

	// The id's definition; a blank placeholder when the id is not in the collection.
	public tk2dSpriteDefinition GetSpriteDefinition(int id)
	{
		if (id >= 0 && id < spriteDefinitions.Count)
		{
			return spriteDefinitions[id];
		}
		return new tk2dSpriteDefinition { name = "" };
	}
}
