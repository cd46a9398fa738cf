// The Game scene's content, as the engine would load it.
using UnityEngine;

public static class GameScene
{
	public static void Build()
	{
	}
}
