// The start: does the engine's part (the scenes' content, the frame loop) and runs the game from
// its first scene, Login.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		float seconds = 60f;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--seconds")
			{
				seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		Engine.Echo = true;
		Scenes.RegisterAll();
		Engine.LoadScene("Login");
		Engine.RunUntil(() => Engine.QuitRequested, seconds);
		Console.WriteLine("Stopped after " + Time.time.ToString("0.0") + " s in " + Engine.LoadedScenes[Engine.LoadedScenes.Count - 1]);
		return 0;
	}
}
