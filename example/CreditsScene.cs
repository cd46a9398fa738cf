// The Credits scene's content, as the engine would load it: the screen's manager on its camera, a back
// button and the scroll area holding the credits text, with the background item a touch stops.
using UnityEngine;

public static class CreditsScene
{
	public static void Build()
	{
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographic = true;
		cam.orthographicSize = 1024;
		CreditsUIManager ui = cam.gameObject.AddComponent<CreditsUIManager>();
		ui.items = Scenes.Buttons(ui.transform, "BackButton");
		Inspector.Place(ui, ui.transform, "scrollableArea");
		Inspector.Place(ui, ui.scrollableArea.contentContainer.transform, "CreditsText");
		Inspector.Fill(ui);
	}
}
