/*
 * Serializable value types describing an animated sequence: a sequence holds layers, each layer
 * holds per-frame position, scale, skew, alpha, tint and tween data, and library items record a
 * name, frame count and offset. Copying these structs copies array and object references, so the
 * copies share them.
 */
using System;
using UnityEngine;

[Serializable]
public struct FateFrameData
{
	public int symbolID;
	public int frameIndex;
	public FateFrameLoopType loop;
	public int firstFrame;
	public float alpha;
	public bool visible;
	public float x;
	public float y;
	public float scaleX;
	public float scaleY;
	public float skewX;
	public float skewY;
	public bool tint;
	public Color tintColor;
	public float tintPercent;
	public bool tween;
	public Vector2[] tweenCurve;
}

/// <summary>
/// Per-frame loop mode, kept apart from FateLoopType, which has only Once and Loop.
/// </summary>
public enum FateFrameLoopType
{
	SingleFrame = 0,
	PlayOnce = 1,
	Loop = 2,
}

[Serializable]
public struct FateLayerData
{
	public string name;
	public int layerIndex;
	public FateFrameData[] frames;
	public GameObject gameObject;
	public FateSprite sprite;
}

[Serializable]
public struct FateLibraryItemData
{
	public int id;
	public string name;
	public int frames;
	public Vector2 offset;
}

public enum FateLoopType
{
	Once = 0,
	Loop = 1,
}

[Serializable]
public struct FateSequenceData
{
	public string name;
	public float fps;
	public float duration;
	public int frames;
	public FateLayerData[] layers;
	public FateTriggerData[] triggers;
}
