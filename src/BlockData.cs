/*
 * Holds a block's grid position and two layer numbers, plus sound category enums that each start
 * at All.
 */
using UnityEngine;

public struct BlockData
{
	public int x;
	public int y;
	public int objectLayer;
	public int optionsLayer;
}

public enum CuriousSoundMusic
{
	All = 0
}

public enum CuriousSoundSFX
{
	All = 0,
	Create,
	Game,
}

public enum CuriousSoundVO
{
	All = 0,
	Create,
	Game,
	Make,
	Play,
	Title,
}
