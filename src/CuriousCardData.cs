// What CuriousMoreApps keeps for one app card.
using System;
using UnityEngine;

[Serializable]
public class CuriousCardData
{
	public Vector2 homePos;
	public string appName;
	public string iosLink;
	public string androidLink;
	public Color bgColor;
	public Color fgColor;
	public Color fadeColor;
}
