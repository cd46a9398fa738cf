// The Play scene's content, as the engine would load it.
using UnityEngine;

public static class PlayScene
{
	public static void Build()
	{
	}
}
