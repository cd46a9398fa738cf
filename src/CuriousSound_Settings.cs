using UnityEngine;

// CuriousSound's settings asset, loaded from Resources/CuriousSoundSettings.
public class CuriousSound_Settings : ScriptableObject
{
	// Bundle folder per platform; an unlisted platform uses "Android".
	public CuriousSoundPlatformData[] RuntimePlatforms;
	// Bundles live in StreamingAssets/AssetBundles/<BundleVersion>/<platform>/<DefaultAudioPath>_music|_sfx|_vo.
	public string BundleVersion;
	public string DefaultAudioPath;
	// Clip asset paths are Assets/<RootFolder>/<language>/<folder in lower case>/<manifest line>.
	public string RootFolder;
	// Each bundle's manifest is "<folder in lower case>-manifest.txt".
	public string AudioMusicFolder;
	public string AudioSFXFolder;
	public string AudioVOFolder;
	// The set used when a call names none (an enum name such as "All").
	public string AudioSharedFolder;
	public bool UseLocalizedMusic;
	public bool UseLocalizedSFX;
	public bool UseLocalizedVO;
	// Base address DownloadAssetBundle fetches missing localized bundles from.
	public string DownloadURL;
}
