/*
 * Stores a collider depth, a collider layer name defaulting to Default, and a game name as an
 * asset.
 */
using UnityEngine;

public class CuriousMoreApps_Settings : ScriptableObject {
	public float ColliderDepth;
	public string ColliderLayer = "Default";
	public string CurrentGameName = string.Empty;
}
