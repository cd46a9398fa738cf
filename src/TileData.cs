// One board cell as GenerateLevel/GenerateEditor keep it; a struct, so callers copy it and store it back.
using UnityEngine;

public struct TileData
{
	public int x;
	public int y;
	public int objectLayer;
	public int optionsLayer;
	public GameObject grid;
	public GameObject obj;
}
