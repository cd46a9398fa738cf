using System;
using UnityEngine;

// Maps a runtime platform to the folder under StreamingAssets/AssetBundles/<BundleVersion>/ that holds its sound bundles.
[Serializable]
public class CuriousSoundPlatformData
{
	public RuntimePlatform runtimePlatform;
	public string buildPlatformFolder;
}
