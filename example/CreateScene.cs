// The Create scene's content, as the engine would load it.
using UnityEngine;

public static class CreateScene
{
	public static void Build()
	{
	}
}
