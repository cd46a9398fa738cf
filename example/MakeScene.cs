// The Make scene's content, as the engine would load it.
using UnityEngine;

public static class MakeScene
{
	public static void Build()
	{
	}
}
