// The Achievements scene's content, as the engine would load it.
using UnityEngine;

public static class AchievementsScene
{
	public static void Build()
	{
	}
}
