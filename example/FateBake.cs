// The exported animation a FateAnimator would carry: a blank one with the sequences and layers the code asks for by name.
using System.Collections.Generic;
using UnityEngine;

public static class FateBake
{
	// Each sequence lasts Frames / Fps seconds.
	public const int Fps = 24;
	public const int Frames = 12;

	public static void Bake(FateAnimator animator, params string[] sequenceNames)
	{
		Bake(animator, new[] { "layer" }, sequenceNames);
	}

	// One library symbol; every sequence has every layer, each holding that symbol, visible, from its first frame.
	public static void Bake(FateAnimator animator, string[] layerNames, params string[] sequenceNames)
	{
		List<string> layers = new List<string>();
		foreach (string layer in layerNames)
		{
			layers.Add("{\"name\":\"" + layer + "\",\"frames\":[{\"frameIndex\":0,\"id\":1,\"loop\":\"single\",\"firstFrame\":0,\"alpha\":1,\"visible\":true,"
				+ "\"x\":0,\"y\":0,\"scaleX\":1,\"scaleY\":1,\"skewX\":0,\"skewY\":0}]}");
		}
		List<string> sequences = new List<string>();
		foreach (string sequence in sequenceNames)
		{
			sequences.Add("{\"name\":\"" + sequence + "\",\"fps\":" + Fps + ",\"frames\":" + Frames + ",\"layers\":[" + string.Join(",", layers) + "]}");
		}
		animator.jsonText = new TextAsset("{\"library\":[{\"id\":1,\"name\":\"blank\",\"frames\":1,\"offsetX\":0,\"offsetY\":0}],"
			+ "\"sequences\":[" + string.Join(",", sequences) + "]}");
		animator.Rebuild();
	}
}
