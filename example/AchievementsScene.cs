// The Achievements scene's content, as the engine would load it: the screen's manager on its camera, a
// back button and the scroll list the rows go in.
using UnityEngine;

public static class AchievementsScene
{
	public static void Build()
	{
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographic = true;
		cam.orthographicSize = 1024;
		AchievementUIManager ui = cam.gameObject.AddComponent<AchievementUIManager>();
		ui.items = Scenes.Buttons(ui.transform, "BackButton");
		Inspector.Fill(ui);
	}
}
