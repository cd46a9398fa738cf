// The Credits scene's content, as the engine would load it.
using UnityEngine;

public static class CreditsScene
{
	public static void Build()
	{
	}
}
