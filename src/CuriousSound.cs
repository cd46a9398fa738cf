/*
 * Plays music, sound effects and voice lines from three asset bundles, one per category, through a
 * single persistent component reached via the static instance property. Setup opens the
 * default-language bundles from streaming assets. The load methods read each bundle's text
 * manifest to find clip paths and cache the clips in nested dictionaries keyed by set path and
 * clip name; the play methods only work on clips already in those caches. DownloadAssetBundle can
 * later swap any bundle for a localized one taken from streaming assets, persistent data or a
 * download, and then reloads every cached set from the new bundle. Update polls the audio sources
 * each frame to finish deferred loads, raise completion events and advance voice chains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// All audio sources live on the GameObject that holds this component: one for music, one for
/// non-looping effects and one for voice, plus one added per looping effect. A set enum value maps
/// to a set path by replacing "__" with "/" in its name, and back by the reverse replacement, so a
/// value named a__b stands for the folder a/b.
/// </summary>
public class CuriousSound : MonoBehaviour
{
	/// <summary>
	/// Backing field for the lazily created singleton; stays null until the instance property first
	/// runs.
	/// </summary>
	private static CuriousSound _instance = null;

	/// <summary>
	/// Music clips keyed by set path (for example "a/b") and then by clip name. A clip value is
	/// null while a deferred request for it is still pending.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, Dictionary<string, AudioClip>> StoredMusicSets = new Dictionary<string, Dictionary<string, AudioClip>>();

	/// <summary>
	/// Same layout as StoredMusicSets, holding sound effect clips.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, Dictionary<string, AudioClip>> StoredSFXSets = new Dictionary<string, Dictionary<string, AudioClip>>();

	/// <summary>
	/// Same layout as StoredMusicSets, holding voice clips.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, Dictionary<string, AudioClip>> StoredVOSets = new Dictionary<string, Dictionary<string, AudioClip>>();

	/// <summary>
	/// Filename given to the last PlaySoundOverride call, which IsSoundIDPlaying compares against.
	/// It is set even when that call fails to find the clip.
	/// </summary>
	[HideInInspector]
	public string CurrentSFXID;

	/// <summary>
	/// Identifier compared by IsVOIDPlaying and passed to the VO completion events. It holds the
	/// filename for a single PlayVO, or the last filename of a chain.
	/// </summary>
	[HideInInspector]
	public string CurrentVOID;

	[HideInInspector]
	public bool IsMusicMuted;

	/// <summary>
	/// Read when a looping effect source is created, so a new loop starts enabled or disabled to
	/// match. The SetDebugMute methods leave this flag untouched.
	/// </summary>
	[HideInInspector]
	public bool IsSFXMuted;

	[HideInInspector]
	public bool IsVOMuted;

	/// <summary>
	/// Result slot written by the CheckStreamingFileExists coroutine, because a coroutine cannot
	/// return a value; it is read right after yielding to that coroutine.
	/// </summary>
	private bool StreamingAssetsFileExists;

	/// <summary>
	/// Counts deferred clip requests started since the last LoadSounds; compared with assetsLoaded
	/// to detect when the batch is complete.
	/// </summary>
	private int assetRequests;

	/// <summary>
	/// Counts deferred requests that have finished, whether or not their set was unloaded
	/// meanwhile.
	/// </summary>
	private int assetsLoaded;

	/// <summary>
	/// True only after LoadSounds has started all its requests, so completion is not reported while
	/// requests are still being counted; cleared once completion is reported.
	/// </summary>
	[HideInInspector]
	private bool isLoading;

	/// <summary>
	/// Bundle that the music manifest and all music clips are read from. It is replaced, after
	/// Unload(true), when a localized music bundle is found.
	/// </summary>
	private AssetBundle BundleMusic;

	private AssetBundle BundleSFX;

	private AssetBundle BundleVO;

	/// <summary>
	/// Set and filename of the last music requested by PlayMusic or a crossfade. An empty filename
	/// after a crossfade means the music was faded out and stopped.
	/// </summary>
	private CuriousSoundMusicData CurrentMusic = default(CuriousSoundMusicData);

	private CuriousSoundSFXData CurrentSFX = default(CuriousSoundSFXData);

	private CuriousSoundVOData CurrentVO = default(CuriousSoundVOData);

	/// <summary>
	/// Settings asset loaded from Resources in Setup; every path, folder name and localization
	/// switch comes from it.
	/// </summary>
	private CuriousSound_Settings Settings;

	/// <summary>
	/// Build platform folder used in bundle paths and download URLs. It stays "Android" when no
	/// entry in Settings.RuntimePlatforms matches the running platform.
	/// </summary>
	private string Platform;

	/// <summary>
	/// Language folder used both in the bundle file name and in asset paths inside the bundle;
	/// starts as Settings.DefaultAudioPath.
	/// </summary>
	private string MusicLanguage;

	private string SFXLanguage;

	private string VOLanguage;

	private AudioMixer CuriousSoundMixer;

	private AudioSource MusicSource;

	private AudioSource SFXSource;

	private AudioSource VOSource;

	/// <summary>
	/// Looping effect sources keyed by the set path joined directly to the filename, so set "a/b"
	/// and file "hum" give the key "a/bhum".
	/// </summary>
	private Dictionary<string, AudioSource> LoopingSources = new Dictionary<string, AudioSource>();

	/// <summary>
	/// Queue of voice lines for a chain, where element 0 is the line playing now. Null or empty
	/// means no chain is running, which sends Update to the single-VO completion branch.
	/// </summary>
	private List<CuriousSoundVOChain> VOChain;

	/// <summary>
	/// Handle of the running music fade, so a new crossfade or fade can stop the previous one
	/// instead of letting both change the volume.
	/// </summary>
	private Coroutine musicCoroutine;

	/// <summary>
	/// Guards Setup so that the instance getter and Load can both call it without adding the
	/// sources twice.
	/// </summary>
	private bool isSetup;

	/// <summary>
	/// Raised from Update once all requests started by LoadSounds have finished.
	/// </summary>
	public event Action OnDeferredLoadComplete;

	/// <summary>
	/// Raised from Update when the music source has stopped with a clip still assigned; crossfades
	/// of non-looping music add their callback here.
	/// </summary>
	public event Action OnMusicComplete;

	public event Action<string> OnVOComplete;

	public event Action<string> OnVOChainComplete;

	/// <summary>
	/// Receives a value from 0 to 1 while localized bundles are located or downloaded.
	/// </summary>
	public event Action<float> OnAssetBundleProgress;

	/// <summary>
	/// Receives true when every localized bundle was found or downloaded, and false when any
	/// download failed.
	/// </summary>
	public event Action<bool> OnAssetBundleComplete;

	/// <summary>
	/// First access creates a GameObject that survives scene loads, adds this component to it and
	/// runs Setup, so callers never place the component in a scene themselves.
	/// </summary>
	public static CuriousSound instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject gameObject = new GameObject("Curious Sound");
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
				_instance = gameObject.AddComponent<CuriousSound>();
				_instance.Setup();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Runs before the first scene loads, so the singleton, its sources and the default bundles
	/// exist before any scene code uses them. The Setup call here does nothing extra because the
	/// getter has already run Setup.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Load()
	{
		instance.Setup();
	}

	/// <summary>
	/// Builds the audio sources and opens the default bundles. Settings must be loaded before the
	/// platform lookup and the bundle paths, since both read from it.
	/// </summary>
	private void Setup()
	{
		if (!isSetup)
		{
			isSetup = true;
			base.gameObject.AddComponent<AudioListener>();
			MusicSource = base.gameObject.AddComponent<AudioSource>();
			SFXSource = base.gameObject.AddComponent<AudioSource>();
			VOSource = base.gameObject.AddComponent<AudioSource>();
			CuriousSoundMixer = Resources.Load<AudioMixer>("Mixers/CuriousSoundMixer");
			// FindMatchingGroups returns every group matching the path and the first match is
			// taken, so the mixer must contain groups named Music, SFX and VO or the index throws.
			MusicSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups("Music")[0];
			SFXSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups("SFX")[0];
			VOSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups("VO")[0];
			Settings = Resources.Load<CuriousSound_Settings>("CuriousSoundSettings");
			Platform = "Android";
			foreach (CuriousSoundPlatformData runtimePlatform in Settings.RuntimePlatforms)
			{
				if (Application.platform == runtimePlatform.runtimePlatform)
				{
					Platform = runtimePlatform.buildPlatformFolder;
					break;
				}
			}
			SetMusicLanguageFallback();
			SetSFXLanguageFallback();
			SetVOLanguageFallback();
			// Opens the default-language bundles, for example
			// streamingAssets/AssetBundles/<BundleVersion>/<Platform>/<DefaultAudioPath>_music.
			// Path.AltDirectorySeparatorChar is always '/', so the path uses forward slashes on
			// every platform.
			BundleMusic = AssetBundle.LoadFromFile(Application.streamingAssetsPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + Settings.DefaultAudioPath + "_music");
			BundleSFX = AssetBundle.LoadFromFile(Application.streamingAssetsPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + Settings.DefaultAudioPath + "_sfx");
			BundleVO = AssetBundle.LoadFromFile(Application.streamingAssetsPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + Settings.DefaultAudioPath + "_vo");
		}
	}

	/// <summary>
	/// Used at start and after a failed download, so that asset paths point at the default-language
	/// folder again.
	/// </summary>
	private void SetMusicLanguageFallback()
	{
		MusicLanguage = Settings.DefaultAudioPath;
	}

	private void SetSFXLanguageFallback()
	{
		SFXLanguage = Settings.DefaultAudioPath;
	}

	private void SetVOLanguageFallback()
	{
		VOLanguage = Settings.DefaultAudioPath;
	}

	/// <summary>
	/// The language set here names both the bundle file to look for and the folder inside it, so it
	/// must be set before DownloadAssetBundle builds its paths. The value kept is whatever
	/// CuriousLocalization.GetLanguage(true) returns.
	/// </summary>
	private void SetMusicLanguage()
	{
		MusicLanguage = Settings.DefaultAudioPath;
		MusicLanguage = CuriousLocalization.GetLanguage(true);
	}

	private void SetSFXLanguage()
	{
		SFXLanguage = Settings.DefaultAudioPath;
		SFXLanguage = CuriousLocalization.GetLanguage(true);
	}

	private void SetVOLanguage()
	{
		VOLanguage = Settings.DefaultAudioPath;
		VOLanguage = CuriousLocalization.GetLanguage(true);
	}

	/// <summary>
	/// The name is matched against enum value names, which use "__" rather than "/". A name defined
	/// in several category enums unloads the set from each of them.
	/// </summary>
	public void UnloadSounds(string folderName)
	{
		if (Enum.IsDefined(typeof(CuriousSoundMusic), folderName))
		{
			CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), folderName);
			UnloadMusicSet(set);
		}
		if (Enum.IsDefined(typeof(CuriousSoundSFX), folderName))
		{
			CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), folderName);
			UnloadSFXSet(set);
		}
		if (Enum.IsDefined(typeof(CuriousSoundVO), folderName))
		{
			CuriousSoundVO set = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), folderName);
			UnloadVOSet(set);
		}
	}

	/// <summary>
	/// Resets the counters and then starts asynchronous loads for every named set, in each category
	/// that defines the name, so progress covers only this batch. Subscribe to
	/// OnDeferredLoadComplete to learn when the batch is done. If every clip was already cached, no
	/// request starts and the event fires on the next Update, because 0 &gt;= 0.
	/// </summary>
	public void LoadSounds(string[] folderNames)
	{
		assetRequests = 0;
		assetsLoaded = 0;
		isLoading = false;
		foreach (string folderName in folderNames)
		{
			if (Enum.IsDefined(typeof(CuriousSoundMusic), folderName))
			{
				CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), folderName);
				LoadMusicSetDefered(set);
			}
			if (Enum.IsDefined(typeof(CuriousSoundSFX), folderName))
			{
				CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), folderName);
				LoadSFXSetDefered(set);
			}
			if (Enum.IsDefined(typeof(CuriousSoundVO), folderName))
			{
				CuriousSoundVO set = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), folderName);
				LoadVOSetDefered(set);
			}
		}
		// Set only after the loop, so Update cannot see assetsLoaded >= assetRequests while
		// requests are still being added.
		isLoading = true;
	}

	/// <summary>
	/// Returns true only once per batch: the flag is cleared on success, so Update raises
	/// OnDeferredLoadComplete a single time.
	/// </summary>
	private bool LoadDeferredComplete()
	{
		if (isLoading && assetsLoaded >= assetRequests)
		{
			isLoading = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Loads every set named in the music manifest synchronously. A set appears once per clip line,
	/// so LoadMusicSet runs several times for the same set, and later runs skip clips already
	/// cached. Enum.Parse throws if a manifest folder has no matching enum value.
	/// </summary>
	public void LoadAllMusic()
	{
		TextAsset textAsset = BundleMusic.LoadAsset<TextAsset>(Settings.AudioMusicFolder.ToLower() + "-manifest.txt");
		// Manifest lines look like folder/sub/file.ext, one per line. Trim drops leading and
		// trailing whitespace, so a trailing newline does not produce an empty last entry.
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			// Everything before the last slash is the set path, so "a/b/hum.wav" gives "a/b",
			// which maps to the enum name "a__b".
			string folder = text.Substring(0, text.LastIndexOf("/"));
			CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), folder.Replace("/", "__"));
			LoadMusicSet(set);
		}
	}

	public void LoadAllSFX()
	{
		TextAsset textAsset = BundleSFX.LoadAsset<TextAsset>(Settings.AudioSFXFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), folder.Replace("/", "__"));
			LoadSFXSet(set);
		}
	}

	public void LoadAllVO()
	{
		TextAsset textAsset = BundleVO.LoadAsset<TextAsset>(Settings.AudioVOFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			CuriousSoundVO set = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), folder.Replace("/", "__"));
			LoadVOSet(set);
		}
	}

	/// <summary>
	/// Copies the keys first because UnloadMusicSet removes entries from StoredMusicSets, which
	/// would break a live enumeration of the dictionary.
	/// </summary>
	public void UnloadAllMusic()
	{
		List<string> list = StoredMusicSets.Keys.ToList();
		foreach (string item in list)
		{
			CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), item.Replace("/", "__"));
			UnloadMusicSet(set);
		}
	}

	public void UnloadAllSFX()
	{
		List<string> list = StoredSFXSets.Keys.ToList();
		foreach (string item in list)
		{
			CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), item.Replace("/", "__"));
			UnloadSFXSet(set);
		}
	}

	public void UnloadAllVO()
	{
		List<string> list = StoredVOSets.Keys.ToList();
		foreach (string item in list)
		{
			CuriousSoundVO set = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), item.Replace("/", "__"));
			UnloadVOSet(set);
		}
	}

	/// <summary>
	/// Deferred form of LoadMusicSet: instead of loading each clip now, it starts one coroutine per
	/// clip not yet cached. The set entry is created up front so that the coroutines can add their
	/// placeholders to it.
	/// </summary>
	public void LoadMusicSetDefered(CuriousSoundMusic set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (!StoredMusicSets.ContainsKey(setPath))
		{
			StoredMusicSets.Add(setPath, new Dictionary<string, AudioClip>());
		}
		TextAsset textAsset = BundleMusic.LoadAsset<TextAsset>(Settings.AudioMusicFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			// Only manifest lines whose folder equals this set path exactly belong to it;
			// subfolders of the set count as other sets.
			if (!(folder == setPath))
			{
				continue;
			}
			// The clip name is the text between the last slash and the last dot. For "a/b/hum.wav"
			// the slash is at 3 and the dot at 7, so Substring(4, 7 - 1 - 3 = 3) gives "hum".
			string fileSplit = text.Substring(text.LastIndexOf("/") + 1, text.LastIndexOf(".") - 1 - text.LastIndexOf("/"));
			// Clips already cached, or already requested and holding a null placeholder, are
			// skipped, so repeated calls do not start duplicate requests.
			if (!StoredMusicSets[setPath].ContainsKey(fileSplit))
			{
				// Asset path inside the bundle: Assets/<RootFolder>/<MusicLanguage>/<music folder
				// in lower case>/<manifest line>.
				string path = "Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + text;
				StartCoroutine(RequestMusicAsset(setPath, fileSplit, path));
			}
		}
	}

	/// <summary>
	/// Same flow as LoadMusicSetDefered, using the SFX bundle, manifest, folder and language.
	/// </summary>
	public void LoadSFXSetDefered(CuriousSoundSFX set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(setPath))
		{
			StoredSFXSets.Add(setPath, new Dictionary<string, AudioClip>());
		}
		TextAsset textAsset = BundleSFX.LoadAsset<TextAsset>(Settings.AudioSFXFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			if (!(folder == setPath))
			{
				continue;
			}
			string fileSplit = text.Substring(text.LastIndexOf("/") + 1, text.LastIndexOf(".") - 1 - text.LastIndexOf("/"));
			if (!StoredSFXSets[setPath].ContainsKey(fileSplit))
			{
				string path = "Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + text;
				StartCoroutine(RequestSFXAsset(setPath, fileSplit, path));
			}
		}
	}

	/// <summary>
	/// Same flow as LoadMusicSetDefered, using the VO bundle, manifest, folder and language.
	/// </summary>
	public void LoadVOSetDefered(CuriousSoundVO set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (!StoredVOSets.ContainsKey(setPath))
		{
			StoredVOSets.Add(setPath, new Dictionary<string, AudioClip>());
		}
		TextAsset textAsset = BundleVO.LoadAsset<TextAsset>(Settings.AudioVOFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			if (!(folder == setPath))
			{
				continue;
			}
			string fileSplit = text.Substring(text.LastIndexOf("/") + 1, text.LastIndexOf(".") - 1 - text.LastIndexOf("/"));
			if (!StoredVOSets[setPath].ContainsKey(fileSplit))
			{
				string path = "Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + text;
				StartCoroutine(RequestVOAsset(setPath, fileSplit, path));
			}
		}
	}

	/// <summary>
	/// StartCoroutine runs this body synchronously up to the yield. The request count and the null
	/// placeholder are therefore in place before the caller checks the next clip and before
	/// LoadSounds sets isLoading.
	/// </summary>
	private IEnumerator RequestMusicAsset(string setPath, string fileSplit, string path)
	{
		assetRequests++;
		// The placeholder marks the clip as requested. Add throws if the key already exists, which
		// the caller's ContainsKey check prevents.
		StoredMusicSets[setPath].Add(fileSplit, null);
		AssetBundleRequest request = BundleMusic.LoadAssetAsync<AudioClip>(path);
		yield return request;
		// The set may have been unloaded while the request ran; in that case the clip is dropped
		// instead of recreating the set entry.
		if (StoredMusicSets.ContainsKey(setPath))
		{
			StoredMusicSets[setPath][fileSplit] = request.asset as AudioClip;
		}
		// Counted even when the result was dropped, so the batch still completes.
		assetsLoaded++;
	}

	private IEnumerator RequestSFXAsset(string setPath, string fileSplit, string path)
	{
		assetRequests++;
		StoredSFXSets[setPath].Add(fileSplit, null);
		AssetBundleRequest request = BundleSFX.LoadAssetAsync<AudioClip>(path);
		yield return request;
		if (StoredSFXSets.ContainsKey(setPath))
		{
			StoredSFXSets[setPath][fileSplit] = request.asset as AudioClip;
		}
		assetsLoaded++;
	}

	private IEnumerator RequestVOAsset(string setPath, string fileSplit, string path)
	{
		assetRequests++;
		StoredVOSets[setPath].Add(fileSplit, null);
		AssetBundleRequest request = BundleVO.LoadAssetAsync<AudioClip>(path);
		yield return request;
		if (StoredVOSets.ContainsKey(setPath))
		{
			StoredVOSets[setPath][fileSplit] = request.asset as AudioClip;
		}
		assetsLoaded++;
	}

	/// <summary>
	/// Synchronous counterpart of LoadMusicSetDefered: each clip not yet cached is loaded from the
	/// bundle immediately and stored under its name without the extension.
	/// </summary>
	public void LoadMusicSet(CuriousSoundMusic set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (!StoredMusicSets.ContainsKey(setPath))
		{
			StoredMusicSets.Add(setPath, new Dictionary<string, AudioClip>());
		}
		TextAsset textAsset = BundleMusic.LoadAsset<TextAsset>(Settings.AudioMusicFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			if (!(folder == setPath))
			{
				continue;
			}
			string fileSplit = text.Substring(text.LastIndexOf("/") + 1, text.LastIndexOf(".") - 1 - text.LastIndexOf("/"));
			if (!StoredMusicSets[setPath].ContainsKey(fileSplit))
			{
				StoredMusicSets[setPath].Add(fileSplit, BundleMusic.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + text));
			}
		}
	}

	public void LoadSFXSet(CuriousSoundSFX set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(setPath))
		{
			StoredSFXSets.Add(setPath, new Dictionary<string, AudioClip>());
		}
		TextAsset textAsset = BundleSFX.LoadAsset<TextAsset>(Settings.AudioSFXFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			if (!(folder == setPath))
			{
				continue;
			}
			string fileSplit = text.Substring(text.LastIndexOf("/") + 1, text.LastIndexOf(".") - 1 - text.LastIndexOf("/"));
			if (!StoredSFXSets[setPath].ContainsKey(fileSplit))
			{
				StoredSFXSets[setPath].Add(fileSplit, BundleSFX.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + text));
			}
		}
	}

	public void LoadVOSet(CuriousSoundVO set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (!StoredVOSets.ContainsKey(setPath))
		{
			StoredVOSets.Add(setPath, new Dictionary<string, AudioClip>());
		}
		TextAsset textAsset = BundleVO.LoadAsset<TextAsset>(Settings.AudioVOFolder.ToLower() + "-manifest.txt");
		string[] manifest = textAsset.text.Trim().Split("\n"[0]);
		foreach (string text in manifest)
		{
			string folder = text.Substring(0, text.LastIndexOf("/"));
			if (!(folder == setPath))
			{
				continue;
			}
			string fileSplit = text.Substring(text.LastIndexOf("/") + 1, text.LastIndexOf(".") - 1 - text.LastIndexOf("/"));
			if (!StoredVOSets[setPath].ContainsKey(fileSplit))
			{
				StoredVOSets[setPath].Add(fileSplit, BundleVO.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + text));
			}
		}
	}

	/// <summary>
	/// Releases each clip's audio data and the asset itself, then drops the set entry. Null
	/// placeholders from pending deferred requests are skipped, and their coroutines later find the
	/// set missing and discard the result. UnloadUnusedAssets runs even when the set was not
	/// loaded.
	/// </summary>
	public void UnloadMusicSet(CuriousSoundMusic set)
	{
		string key = set.ToString().Replace("__", "/");
		if (StoredMusicSets.ContainsKey(key))
		{
			List<AudioClip> list = StoredMusicSets[key].Values.ToList();
			foreach (AudioClip item in list)
			{
				if (item != null)
				{
					item.UnloadAudioData();
					Resources.UnloadAsset(item);
				}
			}
			StoredMusicSets.Remove(key);
		}
		Resources.UnloadUnusedAssets();
	}

	public void UnloadSFXSet(CuriousSoundSFX set)
	{
		string key = set.ToString().Replace("__", "/");
		if (StoredSFXSets.ContainsKey(key))
		{
			List<AudioClip> list = StoredSFXSets[key].Values.ToList();
			foreach (AudioClip item in list)
			{
				if (item != null)
				{
					item.UnloadAudioData();
					Resources.UnloadAsset(item);
				}
			}
			StoredSFXSets.Remove(key);
		}
		Resources.UnloadUnusedAssets();
	}

	public void UnloadVOSet(CuriousSoundVO set)
	{
		string key = set.ToString().Replace("__", "/");
		if (StoredVOSets.ContainsKey(key))
		{
			List<AudioClip> list = StoredVOSets[key].Values.ToList();
			foreach (AudioClip item in list)
			{
				if (item != null)
				{
					item.UnloadAudioData();
					Resources.UnloadAsset(item);
				}
			}
			StoredVOSets.Remove(key);
		}
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Loads a single clip rather than a whole set. The manifest must list the set, and
	/// CheckFileExists must return the clip's file name with its extension; a null or empty result
	/// logs and loads nothing. The clip is cached under filename exactly as passed, while the set
	/// loaders use names without extension, so the same string must be given later to PlayMusic.
	/// </summary>
	public void LoadMusicClips(string filename, CuriousSoundMusic set)
	{
		string setPath = set.ToString().Replace("__", "/");
		TextAsset textAsset = BundleMusic.LoadAsset<TextAsset>(Settings.AudioMusicFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		if (!manifest.CheckSetExists(setPath))
		{
			Log("Music Set Does Not Exist: " + setPath);
			return;
		}
		string fileWithExtension = manifest.CheckFileExists(filename);
		if (string.IsNullOrEmpty(fileWithExtension))
		{
			Log("Music File Does Not Exist: " + setPath + "/" + filename);
		}
		else
		{
			if (!StoredMusicSets.ContainsKey(setPath))
			{
				StoredMusicSets.Add(setPath, new Dictionary<string, AudioClip>());
			}
			if (!StoredMusicSets[setPath].ContainsKey(filename))
			{
				// The path is built from the set path plus the returned file name, so set "a/b"
				// and "hum.wav" give .../a/b/hum.wav.
				StoredMusicSets[setPath].Add(filename, BundleMusic.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
			}
		}
	}

	/// <summary>
	/// Applies the same checks as the single-file overload to each name. A missing set is logged
	/// once per filename because the set check sits inside the loop.
	/// </summary>
	public void LoadMusicClips(string[] filenames, CuriousSoundMusic set)
	{
		string setPath = set.ToString().Replace("__", "/");
		TextAsset textAsset = BundleMusic.LoadAsset<TextAsset>(Settings.AudioMusicFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		foreach (string filename in filenames)
		{
			if (!manifest.CheckSetExists(setPath))
			{
				Log("Music Set Does Not Exist: " + setPath);
				continue;
			}
			string fileWithExtension = manifest.CheckFileExists(filename);
			if (string.IsNullOrEmpty(fileWithExtension))
			{
				Log("Music File Does Not Exist: " + setPath + "/" + filename);
			}
			else
			{
				if (!StoredMusicSets.ContainsKey(setPath))
				{
					StoredMusicSets.Add(setPath, new Dictionary<string, AudioClip>());
				}
				if (!StoredMusicSets[setPath].ContainsKey(filename))
				{
					StoredMusicSets[setPath].Add(filename, BundleMusic.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
				}
			}
		}
	}

	/// <summary>
	/// filenames[i] is paired with sets[i], so sets must have at least as many entries as
	/// filenames.
	/// </summary>
	public void LoadMusicClips(string[] filenames, CuriousSoundMusic[] sets)
	{
		TextAsset textAsset = BundleMusic.LoadAsset<TextAsset>(Settings.AudioMusicFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		for (int i = 0; i < filenames.Length; i++)
		{
			string filename = filenames[i];
			string setPath = sets[i].ToString().Replace("__", "/");
			if (!manifest.CheckSetExists(setPath))
			{
				Log("Music Set Does Not Exist: " + setPath);
				continue;
			}
			string fileWithExtension = manifest.CheckFileExists(filename);
			if (string.IsNullOrEmpty(fileWithExtension))
			{
				Log("Music File Does Not Exist: " + setPath + "/" + filename);
			}
			else
			{
				if (!StoredMusicSets.ContainsKey(setPath))
				{
					StoredMusicSets.Add(setPath, new Dictionary<string, AudioClip>());
				}
				if (!StoredMusicSets[setPath].ContainsKey(filename))
				{
					StoredMusicSets[setPath].Add(filename, BundleMusic.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
				}
			}
		}
	}

	/// <summary>
	/// Removes one clip. When the set's dictionary becomes empty the set entry is removed as well,
	/// after which the play calls report the set as not loaded.
	/// </summary>
	public void UnloadMusicClips(string filename, CuriousSoundMusic set)
	{
		string text = set.ToString().Replace("__", "/");
		if (StoredMusicSets.ContainsKey(text))
		{
			if (StoredMusicSets[text].ContainsKey(filename))
			{
				AudioClip audioClip = StoredMusicSets[text][filename];
				if (audioClip != null)
				{
					audioClip.UnloadAudioData();
					Resources.UnloadAsset(audioClip);
				}
				StoredMusicSets[text].Remove(filename);
			}
			if (StoredMusicSets[text].Count <= 0)
			{
				StoredMusicSets.Remove(text);
			}
		}
		Resources.UnloadUnusedAssets();
	}

	public void UnloadMusicClips(string[] filenames, CuriousSoundMusic set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (StoredMusicSets.ContainsKey(setPath))
		{
			foreach (string filename in filenames)
			{
				if (StoredMusicSets[setPath].ContainsKey(filename))
				{
					AudioClip audioClip = StoredMusicSets[setPath][filename];
					if (audioClip != null)
					{
						audioClip.UnloadAudioData();
						Resources.UnloadAsset(audioClip);
					}
					StoredMusicSets[setPath].Remove(filename);
				}
			}
			if (StoredMusicSets[setPath].Count <= 0)
			{
				StoredMusicSets.Remove(setPath);
			}
		}
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Pairs filenames[i] with sets[i], and checks each set for emptiness right after its own clip
	/// is removed.
	/// </summary>
	public void UnloadMusicClips(string[] filenames, CuriousSoundMusic[] sets)
	{
		for (int i = 0; i < filenames.Length; i++)
		{
			string filename = filenames[i];
			string setPath = sets[i].ToString().Replace("__", "/");
			if (StoredMusicSets.ContainsKey(setPath))
			{
				if (StoredMusicSets[setPath].ContainsKey(filename))
				{
					AudioClip audioClip = StoredMusicSets[setPath][filename];
					if (audioClip != null)
					{
						audioClip.UnloadAudioData();
						Resources.UnloadAsset(audioClip);
					}
					StoredMusicSets[setPath].Remove(filename);
				}
				if (StoredMusicSets[setPath].Count <= 0)
				{
					StoredMusicSets.Remove(setPath);
				}
			}
		}
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// SFX counterpart of LoadMusicClips, with the same manifest checks and the same caching under
	/// the name as passed.
	/// </summary>
	public void LoadSFXClips(string filename, CuriousSoundSFX set)
	{
		string setPath = set.ToString().Replace("__", "/");
		TextAsset textAsset = BundleSFX.LoadAsset<TextAsset>(Settings.AudioSFXFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		if (!manifest.CheckSetExists(setPath))
		{
			Log("SFX Set Does Not Exist: " + setPath);
			return;
		}
		string fileWithExtension = manifest.CheckFileExists(filename);
		if (string.IsNullOrEmpty(fileWithExtension))
		{
			Log("SFX File Does Not Exist: " + setPath + "/" + filename);
		}
		else
		{
			if (!StoredSFXSets.ContainsKey(setPath))
			{
				StoredSFXSets.Add(setPath, new Dictionary<string, AudioClip>());
			}
			if (!StoredSFXSets[setPath].ContainsKey(filename))
			{
				StoredSFXSets[setPath].Add(filename, BundleSFX.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
			}
		}
	}

	public void LoadSFXClips(string[] filenames, CuriousSoundSFX set)
	{
		string setPath = set.ToString().Replace("__", "/");
		TextAsset textAsset = BundleSFX.LoadAsset<TextAsset>(Settings.AudioSFXFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		foreach (string filename in filenames)
		{
			if (!manifest.CheckSetExists(setPath))
			{
				Log("SFX Set Does Not Exist: " + setPath);
				continue;
			}
			string fileWithExtension = manifest.CheckFileExists(filename);
			if (string.IsNullOrEmpty(fileWithExtension))
			{
				Log("SFX File Does Not Exist: " + setPath + "/" + filename);
			}
			else
			{
				if (!StoredSFXSets.ContainsKey(setPath))
				{
					StoredSFXSets.Add(setPath, new Dictionary<string, AudioClip>());
				}
				if (!StoredSFXSets[setPath].ContainsKey(filename))
				{
					StoredSFXSets[setPath].Add(filename, BundleSFX.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
				}
			}
		}
	}

	public void LoadSFXClips(string[] filenames, CuriousSoundSFX[] sets)
	{
		TextAsset textAsset = BundleSFX.LoadAsset<TextAsset>(Settings.AudioSFXFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		for (int i = 0; i < filenames.Length; i++)
		{
			string filename = filenames[i];
			string setPath = sets[i].ToString().Replace("__", "/");
			if (!manifest.CheckSetExists(setPath))
			{
				Log("SFX Set Does Not Exist: " + setPath);
				continue;
			}
			string fileWithExtension = manifest.CheckFileExists(filename);
			if (string.IsNullOrEmpty(fileWithExtension))
			{
				Log("SFX File Does Not Exist: " + setPath + "/" + filename);
			}
			else
			{
				if (!StoredSFXSets.ContainsKey(setPath))
				{
					StoredSFXSets.Add(setPath, new Dictionary<string, AudioClip>());
				}
				if (!StoredSFXSets[setPath].ContainsKey(filename))
				{
					StoredSFXSets[setPath].Add(filename, BundleSFX.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
				}
			}
		}
	}

	public void UnloadSFXClips(string filename, CuriousSoundSFX set)
	{
		string text = set.ToString().Replace("__", "/");
		if (StoredSFXSets.ContainsKey(text))
		{
			if (StoredSFXSets[text].ContainsKey(filename))
			{
				AudioClip audioClip = StoredSFXSets[text][filename];
				if (audioClip != null)
				{
					audioClip.UnloadAudioData();
					Resources.UnloadAsset(audioClip);
				}
				StoredSFXSets[text].Remove(filename);
			}
			if (StoredSFXSets[text].Count <= 0)
			{
				StoredSFXSets.Remove(text);
			}
		}
		Resources.UnloadUnusedAssets();
	}

	public void UnloadSFXClips(string[] filenames, CuriousSoundSFX set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (StoredSFXSets.ContainsKey(setPath))
		{
			foreach (string filename in filenames)
			{
				if (StoredSFXSets[setPath].ContainsKey(filename))
				{
					AudioClip audioClip = StoredSFXSets[setPath][filename];
					if (audioClip != null)
					{
						audioClip.UnloadAudioData();
						Resources.UnloadAsset(audioClip);
					}
					StoredSFXSets[setPath].Remove(filename);
				}
			}
			if (StoredSFXSets[setPath].Count <= 0)
			{
				StoredSFXSets.Remove(setPath);
			}
		}
		Resources.UnloadUnusedAssets();
	}

	public void UnloadSFXClips(string[] filenames, CuriousSoundSFX[] sets)
	{
		for (int i = 0; i < filenames.Length; i++)
		{
			string filename = filenames[i];
			string setPath = sets[i].ToString().Replace("__", "/");
			if (StoredSFXSets.ContainsKey(setPath))
			{
				if (StoredSFXSets[setPath].ContainsKey(filename))
				{
					AudioClip audioClip = StoredSFXSets[setPath][filename];
					if (audioClip != null)
					{
						audioClip.UnloadAudioData();
						Resources.UnloadAsset(audioClip);
					}
					StoredSFXSets[setPath].Remove(filename);
				}
				if (StoredSFXSets[setPath].Count <= 0)
				{
					StoredSFXSets.Remove(setPath);
				}
			}
		}
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// VO counterpart of LoadMusicClips, with the same manifest checks and the same caching under
	/// the name as passed.
	/// </summary>
	public void LoadVOClips(string filename, CuriousSoundVO set)
	{
		string setPath = set.ToString().Replace("__", "/");
		TextAsset textAsset = BundleVO.LoadAsset<TextAsset>(Settings.AudioVOFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		if (!manifest.CheckSetExists(setPath))
		{
			Log("VO Set Does Not Exist: " + setPath);
			return;
		}
		string fileWithExtension = manifest.CheckFileExists(filename);
		if (string.IsNullOrEmpty(fileWithExtension))
		{
			Log("VO File Does Not Exist: " + setPath + "/" + filename);
		}
		else
		{
			if (!StoredVOSets.ContainsKey(setPath))
			{
				StoredVOSets.Add(setPath, new Dictionary<string, AudioClip>());
			}
			if (!StoredVOSets[setPath].ContainsKey(filename))
			{
				StoredVOSets[setPath].Add(filename, BundleVO.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
			}
		}
	}

	public void LoadVOClips(string[] filenames, CuriousSoundVO set)
	{
		string setPath = set.ToString().Replace("__", "/");
		TextAsset textAsset = BundleVO.LoadAsset<TextAsset>(Settings.AudioVOFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		foreach (string filename in filenames)
		{
			if (!manifest.CheckSetExists(setPath))
			{
				Log("VO Set Does Not Exist: " + setPath);
				continue;
			}
			string fileWithExtension = manifest.CheckFileExists(filename);
			if (string.IsNullOrEmpty(fileWithExtension))
			{
				Log("VO File Does Not Exist: " + setPath + "/" + filename);
			}
			else
			{
				if (!StoredVOSets.ContainsKey(setPath))
				{
					StoredVOSets.Add(setPath, new Dictionary<string, AudioClip>());
				}
				if (!StoredVOSets[setPath].ContainsKey(filename))
				{
					StoredVOSets[setPath].Add(filename, BundleVO.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
				}
			}
		}
	}

	public void LoadVOClips(string[] filenames, CuriousSoundVO[] sets)
	{
		TextAsset textAsset = BundleVO.LoadAsset<TextAsset>(Settings.AudioVOFolder.ToLower() + "-manifest.txt");
		List<string> manifest = textAsset.text.Trim().Split("\n"[0]).ToList();
		for (int i = 0; i < filenames.Length; i++)
		{
			string filename = filenames[i];
			string setPath = sets[i].ToString().Replace("__", "/");
			if (!manifest.CheckSetExists(setPath))
			{
				Log("VO Set Does Not Exist: " + setPath);
				continue;
			}
			string fileWithExtension = manifest.CheckFileExists(filename);
			if (string.IsNullOrEmpty(fileWithExtension))
			{
				Log("VO File Does Not Exist: " + setPath + "/" + filename);
			}
			else
			{
				if (!StoredVOSets.ContainsKey(setPath))
				{
					StoredVOSets.Add(setPath, new Dictionary<string, AudioClip>());
				}
				if (!StoredVOSets[setPath].ContainsKey(filename))
				{
					StoredVOSets[setPath].Add(filename, BundleVO.LoadAsset<AudioClip>("Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + setPath + "/" + fileWithExtension));
				}
			}
		}
	}

	public void UnloadVOClips(string filename, CuriousSoundVO set)
	{
		string text = set.ToString().Replace("__", "/");
		if (StoredVOSets.ContainsKey(text))
		{
			if (StoredVOSets[text].ContainsKey(filename))
			{
				AudioClip audioClip = StoredVOSets[text][filename];
				if (audioClip != null)
				{
					audioClip.UnloadAudioData();
					Resources.UnloadAsset(audioClip);
				}
				StoredVOSets[text].Remove(filename);
			}
			if (StoredVOSets[text].Count <= 0)
			{
				StoredVOSets.Remove(text);
			}
		}
		Resources.UnloadUnusedAssets();
	}

	public void UnloadVOClips(string[] filenames, CuriousSoundVO set)
	{
		string setPath = set.ToString().Replace("__", "/");
		if (StoredVOSets.ContainsKey(setPath))
		{
			foreach (string filename in filenames)
			{
				if (StoredVOSets[setPath].ContainsKey(filename))
				{
					AudioClip audioClip = StoredVOSets[setPath][filename];
					if (audioClip != null)
					{
						audioClip.UnloadAudioData();
						Resources.UnloadAsset(audioClip);
					}
					StoredVOSets[setPath].Remove(filename);
				}
			}
			if (StoredVOSets[setPath].Count <= 0)
			{
				StoredVOSets.Remove(setPath);
			}
		}
		Resources.UnloadUnusedAssets();
	}

	public void UnloadVOClips(string[] filenames, CuriousSoundVO[] sets)
	{
		for (int i = 0; i < filenames.Length; i++)
		{
			string filename = filenames[i];
			string setPath = sets[i].ToString().Replace("__", "/");
			if (StoredVOSets.ContainsKey(setPath))
			{
				if (StoredVOSets[setPath].ContainsKey(filename))
				{
					AudioClip audioClip = StoredVOSets[setPath][filename];
					if (audioClip != null)
					{
						audioClip.UnloadAudioData();
						Resources.UnloadAsset(audioClip);
					}
					StoredVOSets[setPath].Remove(filename);
				}
				if (StoredVOSets[setPath].Count <= 0)
				{
					StoredVOSets.Remove(setPath);
				}
			}
		}
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Plays from the shared set named by Settings.AudioSharedFolder; if no music enum value has
	/// that name, it logs and returns.
	/// </summary>
	public void PlayMusic(string filename, float volume = 1f, bool isLooping = true)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundMusic), Settings.AudioSharedFolder))
		{
			Log("Music Set Not Loaded: " + Settings.AudioSharedFolder);
			return;
		}
		CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), Settings.AudioSharedFolder);
		PlayMusic(filename, set, volume, isLooping);
	}

	/// <summary>
	/// Replaces whatever the music source was playing, and the clip must already be cached by one
	/// of the load methods. CurrentMusic is updated only after both lookups succeed.
	/// </summary>
	public void PlayMusic(string filename, CuriousSoundMusic set, float volume = 1f, bool isLooping = true)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredMusicSets.ContainsKey(text))
		{
			Log("Music Set Not Loaded: " + text);
			return;
		}
		if (!StoredMusicSets[text].ContainsKey(filename))
		{
			Log("Music File Not Loaded: " + filename);
			return;
		}
		CurrentMusic = new CuriousSoundMusicData(filename, set);
		MusicSource.clip = StoredMusicSets[text][filename];
		MusicSource.volume = volume;
		MusicSource.loop = isLooping;
		MusicSource.Play();
	}

	/// <summary>
	/// Returns the live source itself, so changes made through it take effect directly on music
	/// playback.
	/// </summary>
	public AudioSource GetMusicSource()
	{
		return MusicSource;
	}

	/// <summary>
	/// Leaves the clip assigned, so Update sees a stopped source with a clip and raises
	/// OnMusicComplete if anything has subscribed.
	/// </summary>
	public void StopMusic()
	{
		MusicSource.Stop();
	}

	/// <summary>
	/// Removes every OnMusicComplete subscriber, including the loop callbacks added by crossfades,
	/// which are not removed anywhere else.
	/// </summary>
	public void ClearMusicCallbacks()
	{
		this.OnMusicComplete = null;
	}

	/// <summary>
	/// A null or empty filename means fade the current music out and then stop. A request for what
	/// CurrentMusic already holds is ignored with a log, so calling this every frame does not
	/// restart the fade.
	/// </summary>
	public void PlayMusicCrossFade(string filename, float volume = 1f, float fadeOutSpeed = 1f, float fadeInSpeed = 1f, bool isLooping = true, Action loopCallback = null)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundMusic), Settings.AudioSharedFolder))
		{
			Log("Music Set Not Loaded: " + Settings.AudioSharedFolder);
			return;
		}
		CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), Settings.AudioSharedFolder);
		if (string.IsNullOrEmpty(filename))
		{
			filename = string.Empty;
		}
		if (CurrentMusic.filename == filename && CurrentMusic.set == set)
		{
			if (string.IsNullOrEmpty(filename))
			{
				Log("No Crossfade. Music is stopped.");
			}
			else
			{
				Log("No Crossfade. Already playing music: " + set.ToString() + "/" + filename);
			}
		}
		else
		{
			// CurrentMusic is updated before the fade starts, so a repeat call made during the
			// fade is already treated as a duplicate.
			CurrentMusic = new CuriousSoundMusicData(filename, set);
			// Stopping the previous fade keeps two coroutines from driving MusicSource.volume at
			// once; the new fade starts from whatever volume the old one reached.
			if (musicCoroutine != null)
			{
				StopCoroutine(musicCoroutine);
			}
			musicCoroutine = StartCoroutine(MusicCrossFade(filename, set, volume, fadeOutSpeed, fadeInSpeed, isLooping, loopCallback));
		}
	}

	public void PlayMusicCrossFade(string filename, CuriousSoundMusic set, float volume = 1f, float fadeOutSpeed = 1f, float fadeInSpeed = 1f, bool isLooping = true, Action loopCallback = null)
	{
		if (string.IsNullOrEmpty(filename))
		{
			filename = string.Empty;
		}
		if (CurrentMusic.filename == filename && CurrentMusic.set == set)
		{
			if (string.IsNullOrEmpty(filename))
			{
				Log("No Crossfade. Music is stopped.");
			}
			else
			{
				Log("No Crossfade. Already playing music: " + set.ToString() + "/" + filename);
			}
			return;
		}
		CurrentMusic = new CuriousSoundMusicData(filename, set);
		if (musicCoroutine != null)
		{
			StopCoroutine(musicCoroutine);
		}
		musicCoroutine = StartCoroutine(MusicCrossFade(filename, set, volume, fadeOutSpeed, fadeInSpeed, isLooping, loopCallback));
	}

	/// <summary>
	/// Fades the current music down, swaps the clip, then fades it up. MoveTowards moves at most
	/// Time.deltaTime * speed per frame, so a speed of 1 takes one second to go from 1 to 0 and a
	/// speed of 2 takes half a second. Speeds must be positive or the loops never reach their
	/// targets.
	/// </summary>
	private IEnumerator MusicCrossFade(string filename, CuriousSoundMusic set, float volume = 1f, float fadeOutSpeed = 1f, float fadeInSpeed = 1f, bool isLooping = true, Action loopCallback = null)
	{
		while (MusicSource.volume > 0f)
		{
			MusicSource.volume = Mathf.MoveTowards(MusicSource.volume, 0f, Time.deltaTime * fadeOutSpeed);
			yield return null;
		}
		MusicSource.volume = 0f;
		if (string.IsNullOrEmpty(filename))
		{
			StopMusic();
			yield break;
		}
		// Starts the new clip at volume 0 so that the fade-in below begins silent.
		PlayMusic(filename, set, 0f, isLooping);
		// The callback is attached only to one-shot music, since looping music never stops by
		// itself. It stays subscribed until ClearMusicCallbacks is called.
		if (!isLooping && loopCallback != null)
		{
			OnMusicComplete += loopCallback;
		}
		while (MusicSource.volume < volume)
		{
			MusicSource.volume = Mathf.MoveTowards(MusicSource.volume, volume, Time.deltaTime * fadeInSpeed);
			yield return null;
		}
		MusicSource.volume = volume;
	}

	/// <summary>
	/// Fades the volume to 0 without stopping the source or clearing the clip, so playback
	/// continues silently and PlayMusicFadeIn can bring it back.
	/// </summary>
	public void PlayMusicFadeOut(float fadeOutSpeed = 1f)
	{
		if (musicCoroutine != null)
		{
			StopCoroutine(musicCoroutine);
		}
		musicCoroutine = StartCoroutine(MusicFadeOut(fadeOutSpeed));
	}

	private IEnumerator MusicFadeOut(float fadeOutSpeed = 1f)
	{
		while (MusicSource.volume > 0f)
		{
			MusicSource.volume = Mathf.MoveTowards(MusicSource.volume, 0f, Time.deltaTime * fadeOutSpeed);
			yield return null;
		}
		MusicSource.volume = 0f;
	}

	public void PlayMusicFadeIn(float volume = 1f, float fadeInSpeed = 1f)
	{
		if (musicCoroutine != null)
		{
			StopCoroutine(musicCoroutine);
		}
		musicCoroutine = StartCoroutine(MusicFadeIn(volume, fadeInSpeed));
	}

	private IEnumerator MusicFadeIn(float volume = 1f, float fadeInSpeed = 1f)
	{
		while (MusicSource.volume < volume)
		{
			MusicSource.volume = Mathf.MoveTowards(MusicSource.volume, volume, Time.deltaTime * fadeInSpeed);
			yield return null;
		}
		MusicSource.volume = volume;
	}

	/// <summary>
	/// Enum.Parse throws if Settings.AudioSharedFolder is not a music enum name, since this
	/// overload has no IsDefined check.
	/// </summary>
	public bool IsMusicPlaying(string filename)
	{
		CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), Settings.AudioSharedFolder);
		return IsMusicPlaying(filename, set);
	}

	/// <summary>
	/// Compares against CurrentMusic, which records the last request, and also requires the source
	/// to be playing; a clip faded to volume 0 still counts as playing.
	/// </summary>
	public bool IsMusicPlaying(string filename, CuriousSoundMusic set)
	{
		bool result = false;
		if (MusicSource.isPlaying && CurrentMusic.filename == filename && CurrentMusic.set == set)
		{
			result = true;
		}
		return result;
	}

	public void PlaySound(string filename, float volume = 1f, float pitch = 1f)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		PlaySound(filename, set, volume, pitch);
	}

	/// <summary>
	/// PlayOneShot lets several effects overlap on SFXSource. The volume and pitch are set on that
	/// shared source just before each one-shot.
	/// </summary>
	public void PlaySound(string filename, CuriousSoundSFX set, float volume = 1f, float pitch = 1f)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
			return;
		}
		if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
			return;
		}
		SFXSource.volume = volume;
		SFXSource.pitch = pitch;
		SFXSource.PlayOneShot(StoredSFXSets[text][filename]);
	}

	public CuriousSoundSFXType PlaySoundOverride(string filename, float volume = 1f, float delay = 0f, float pitch = 1f)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return null;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		return PlaySoundOverride(filename, set, volume, delay, pitch);
	}

	/// <summary>
	/// Unlike PlaySound, this assigns SFXSource.clip, so it replaces the previous override clip;
	/// the returned object wraps this instance. A null return means the set or clip was not cached.
	/// </summary>
	public CuriousSoundSFXType PlaySoundOverride(string filename, CuriousSoundSFX set, float volume = 1f, float delay = 0f, float pitch = 1f)
	{
		// Set before the lookups, so even a failed call changes the ID that IsSoundIDPlaying
		// compares.
		CurrentSFXID = filename;
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
			return null;
		}
		if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
			return null;
		}
		CurrentSFX = new CuriousSoundSFXData(filename, set);
		SFXSource.clip = StoredSFXSets[text][filename];
		SFXSource.volume = volume;
		SFXSource.pitch = pitch;
		// PlayDelayed takes the delay in seconds; a delay of 0 starts playback at once.
		SFXSource.PlayDelayed(delay);
		return new CuriousSoundSFXType(this);
	}

	public bool IsSoundPlaying(string filename)
	{
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		return IsSoundPlaying(filename, set);
	}

	/// <summary>
	/// Uses CurrentSFX, which only PlaySoundOverride sets; one-shots from PlaySound never change
	/// it.
	/// </summary>
	public bool IsSoundPlaying(string filename, CuriousSoundSFX set)
	{
		bool result = false;
		if (SFXSource.isPlaying && CurrentSFX.filename == filename && CurrentSFX.set == set)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Matches the ID from the last PlaySoundOverride while SFXSource is playing, regardless of
	/// which clip is actually on the source.
	/// </summary>
	public bool IsSoundIDPlaying(string id)
	{
		bool result = false;
		if (SFXSource.isPlaying && CurrentSFXID == id)
		{
			result = true;
		}
		return result;
	}

	public void PlaySoundLooping(string filename, float volume = 1f, float delay = 0f, float pitch = 1f)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		PlaySoundLooping(filename, set, volume, delay, pitch);
	}

	/// <summary>
	/// Each looping effect gets its own AudioSource, so loops can run side by side with separate
	/// volume and pitch. Starting a clip that is already looping only updates its volume, and the
	/// pitch and delay are ignored.
	/// </summary>
	public void PlaySoundLooping(string filename, CuriousSoundSFX set, float volume = 1f, float delay = 0f, float pitch = 1f)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
			return;
		}
		if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
			return;
		}
		if (LoopingSources.ContainsKey(text + filename))
		{
			Log("Setting Volume Only. SFX Already Looping: " + filename);
			SetSoundLoopingVolume(filename, set, volume);
			return;
		}
		AudioSource audioSource = base.gameObject.AddComponent<AudioSource>();
		// Routed to the same mixer group as SFXSource, so the SFX channel volume also applies to
		// loops.
		audioSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups("SFX")[0];
		LoopingSources.Add(text + filename, audioSource);
		// Takes the mute state at creation time; SetMuteSFX called afterwards changes only
		// SFXSource, not existing loops.
		audioSource.enabled = !IsSFXMuted;
		audioSource.loop = true;
		audioSource.clip = StoredSFXSets[text][filename];
		audioSource.volume = volume;
		audioSource.pitch = pitch;
		audioSource.PlayDelayed(delay);
	}

	public bool IsSoundLoopPlaying(string filename)
	{
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		return IsSoundLoopPlaying(filename, set);
	}

	public bool IsSoundLoopPlaying(string filename, CuriousSoundSFX set)
	{
		string text = set.ToString().Replace("__", "/");
		bool result = false;
		if (LoopingSources.ContainsKey(text + filename) && LoopingSources[text + filename].isPlaying)
		{
			result = true;
		}
		return result;
	}

	public void SetSoundLoopingVolume(string filename, float volume)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		SetSoundLoopingVolume(filename, set, volume);
	}

	/// <summary>
	/// The set and clip must still be cached, even though the looping source already holds the
	/// clip; after the set is unloaded this only logs and leaves the loop unchanged.
	/// </summary>
	public void SetSoundLoopingVolume(string filename, CuriousSoundSFX set, float volume)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
		}
		else if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
		}
		else if (!LoopingSources.ContainsKey(text + filename))
		{
			Log("SFX Not Looping: " + filename);
		}
		else
		{
			LoopingSources[text + filename].volume = volume;
		}
	}

	public float GetSoundLoopingVolume(string filename)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return 0f;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		return GetSoundLoopingVolume(filename, set);
	}

	/// <summary>
	/// Returns 0 when the set, clip or loop is missing, which cannot be told apart from a loop
	/// playing at volume 0.
	/// </summary>
	public float GetSoundLoopingVolume(string filename, CuriousSoundSFX set)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
			return 0f;
		}
		if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
			return 0f;
		}
		if (!LoopingSources.ContainsKey(text + filename))
		{
			Log("SFX Not Looping: " + filename);
			return 0f;
		}
		return LoopingSources[text + filename].volume;
	}

	public void SetSoundLoopingPitch(string filename, float pitch)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		SetSoundLoopingPitch(filename, set, pitch);
	}

	public void SetSoundLoopingPitch(string filename, CuriousSoundSFX set, float pitch)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
		}
		else if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
		}
		else if (!LoopingSources.ContainsKey(text + filename))
		{
			Log("SFX Not Looping: " + filename);
		}
		else
		{
			LoopingSources[text + filename].pitch = pitch;
		}
	}

	public float GetSoundLoopingPitch(string filename)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return 0f;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		return GetSoundLoopingPitch(filename, set);
	}

	/// <summary>
	/// Returns 0 when the set, clip or loop is missing, so 0 is never a real pitch reported here.
	/// </summary>
	public float GetSoundLoopingPitch(string filename, CuriousSoundSFX set)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
			return 0f;
		}
		if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
			return 0f;
		}
		if (!LoopingSources.ContainsKey(text + filename))
		{
			Log("SFX Not Looping: " + filename);
			return 0f;
		}
		return LoopingSources[text + filename].pitch;
	}

	public void StopSoundLooping(string filename)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundSFX), Settings.AudioSharedFolder))
		{
			Log("SFX Set Not Loaded: " + Settings.AudioSharedFolder);
			return;
		}
		CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), Settings.AudioSharedFolder);
		StopSoundLooping(filename, set);
	}

	/// <summary>
	/// Requires the set and clip to still be cached before the loop can be stopped. Destroy removes
	/// the AudioSource component at the end of the frame, while the key is removed now, so a new
	/// loop for the same clip can start at once.
	/// </summary>
	public void StopSoundLooping(string filename, CuriousSoundSFX set)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredSFXSets.ContainsKey(text))
		{
			Log("SFX Set Not Loaded: " + text);
		}
		else if (!StoredSFXSets[text].ContainsKey(filename))
		{
			Log("SFX File Not Loaded: " + filename);
		}
		else if (!LoopingSources.ContainsKey(text + filename))
		{
			Log("SFX Not Looping: " + filename);
		}
		else
		{
			if (LoopingSources.ContainsKey(text + filename))
			{
				AudioSource audioSource = LoopingSources[text + filename];
				audioSource.Stop();
				UnityEngine.Object.Destroy(audioSource);
				LoopingSources.Remove(text + filename);
			}
		}
	}

	/// <summary>
	/// Sources are destroyed while the dictionary is enumerated and the dictionary is replaced
	/// afterwards, because removing entries inside the foreach would invalidate the enumerator.
	/// Loops stop here even if their sets were unloaded.
	/// </summary>
	public void StopAllSoundLooping()
	{
		foreach (KeyValuePair<string, AudioSource> loopingSource in LoopingSources)
		{
			AudioSource value = loopingSource.Value;
			value.Stop();
			UnityEngine.Object.Destroy(value);
		}
		LoopingSources = new Dictionary<string, AudioSource>();
	}

	public CuriousSoundVOType PlayVO(string filename, float volume = 1f, float delay = 0f)
	{
		if (!Enum.IsDefined(typeof(CuriousSoundVO), Settings.AudioSharedFolder))
		{
			Log("VO Set Not Loaded: " + Settings.AudioSharedFolder);
			return null;
		}
		CuriousSoundVO set = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), Settings.AudioSharedFolder);
		return PlayVO(filename, set, volume, delay);
	}

	/// <summary>
	/// A call with isChain false discards any running chain and sets CurrentVOID to this filename;
	/// chain steps pass true to keep both. Any running FadeVO is cancelled, and the volume passed
	/// here replaces whatever level the fade reached.
	/// </summary>
	public CuriousSoundVOType PlayVO(string filename, CuriousSoundVO set, float volume = 1f, float delay = 0f, bool isChain = false)
	{
		// StopCoroutine by name only stops coroutines that were started by name, which is how
		// FadeVO starts FadeVORoutine.
		StopCoroutine("FadeVORoutine");
		if (!isChain)
		{
			// An empty list, rather than null, leaves Update in the single-VO branch, so
			// OnVOComplete fires when this line ends.
			VOChain = new List<CuriousSoundVOChain>();
			CurrentVOID = filename;
		}
		string text = set.ToString().Replace("__", "/");
		if (!StoredVOSets.ContainsKey(text))
		{
			Log("VO Set Not Loaded: " + text);
			return null;
		}
		if (!StoredVOSets[text].ContainsKey(filename))
		{
			Log("VO File Not Loaded: " + filename);
			return null;
		}
		CurrentVO = new CuriousSoundVOData(filename, set);
		VOSource.clip = StoredVOSets[text][filename];
		VOSource.volume = volume;
		VOSource.PlayDelayed(delay);
		return new CuriousSoundVOType(this);
	}

	/// <summary>
	/// Stopping by name before starting means only one fade runs at a time.
	/// </summary>
	public void FadeVO()
	{
		StopCoroutine("FadeVORoutine");
		StartCoroutine("FadeVORoutine");
	}

	/// <summary>
	/// Fades at one volume unit per second, so from full volume it takes one second. It then calls
	/// StopVO, which clears the chain and the clip, so no VO completion event fires.
	/// </summary>
	private IEnumerator FadeVORoutine()
	{
		while (VOSource.volume > 0f)
		{
			VOSource.volume = Mathf.MoveTowards(VOSource.volume, 0f, Time.deltaTime);
			yield return null;
		}
		VOSource.volume = 0f;
		instance.StopVO();
	}

	/// <summary>
	/// Returns the length in seconds of a cached voice clip, or logs and returns 0 when the set or
	/// clip is not cached.
	/// </summary>
	public float GetVOTime(string filename, CuriousSoundVO set)
	{
		string text = set.ToString().Replace("__", "/");
		if (!StoredVOSets.ContainsKey(text))
		{
			Log("VO Set Not Loaded: " + text);
			return 0f;
		}
		if (!StoredVOSets[text].ContainsKey(filename))
		{
			Log("VO File Not Loaded: " + filename);
			return 0f;
		}
		return StoredVOSets[text][filename].length;
	}

	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to Length -
	/// 1; filenames must not be empty.
	/// </summary>
	public CuriousSoundVOType PlayVORandom(string[] filenames, CuriousSoundVO set, float volume = 1f, float delay = 0f)
	{
		int index = UnityEngine.Random.Range(0, filenames.Length);
		return PlayVO(filenames[index], set, volume, delay);
	}

	/// <summary>
	/// The same random index also selects the set, so sets must be at least as long as filenames.
	/// </summary>
	public CuriousSoundVOType PlayVORandom(string[] filenames, CuriousSoundVO[] sets, float volume = 1f, float delay = 0f)
	{
		int index = UnityEngine.Random.Range(0, filenames.Length);
		return PlayVO(filenames[index], sets[index], volume, delay);
	}

	/// <summary>
	/// Builds the whole queue with one volume and delay for every line and plays its first entry;
	/// Update then plays the rest in order. filenames must not be empty, because CurrentVOID takes
	/// the last entry and playback starts with the first.
	/// </summary>
	public CuriousSoundVOType PlayVOChain(string[] filenames, CuriousSoundVO set, float volume = 1f, float delay = 0f)
	{
		// Because this is the last line's name, IsVOIDPlaying with that name is true for the whole
		// chain, and OnVOChainComplete receives it.
		CurrentVOID = filenames[filenames.Length - 1];
		VOChain = new List<CuriousSoundVOChain>();
		for (int i = 0; i < filenames.Length; i++)
		{
			VOChain.Add(new CuriousSoundVOChain(filenames[i], set, volume, delay));
		}
		return PlayVO(VOChain[0].filename, VOChain[0].set, VOChain[0].volume, VOChain[0].delay, true);
	}

	public CuriousSoundVOType PlayVOChain(string[] filenames, CuriousSoundVO[] sets, float volume = 1f, float delay = 0f)
	{
		CurrentVOID = filenames[filenames.Length - 1];
		VOChain = new List<CuriousSoundVOChain>();
		for (int i = 0; i < filenames.Length; i++)
		{
			VOChain.Add(new CuriousSoundVOChain(filenames[i], sets[i], volume, delay));
		}
		return PlayVO(VOChain[0].filename, VOChain[0].set, VOChain[0].volume, VOChain[0].delay, true);
	}

	/// <summary>
	/// Sums only the clip lengths, without the per-line delays, and a line whose clip is not cached
	/// adds 0. Clips of 1.5 s and 2 s give 3.5.
	/// </summary>
	public float GetVOChainTime(string[] filenames, CuriousSoundVO set)
	{
		float totalTime = 0f;
		for (int i = 0; i < filenames.Length; i++)
		{
			totalTime += GetVOTime(filenames[i], set);
		}
		return totalTime;
	}

	public float GetVOChainTime(string[] filenames, CuriousSoundVO[] sets)
	{
		float totalTime = 0f;
		for (int i = 0; i < filenames.Length; i++)
		{
			totalTime += GetVOTime(filenames[i], sets[i]);
		}
		return totalTime;
	}

	/// <summary>
	/// True for any clip on the voice source, whether from a single line or a chain.
	/// </summary>
	public bool IsAnyVOPlaying()
	{
		return VOSource.isPlaying;
	}

	public bool IsVOPlaying(string filename)
	{
		CuriousSoundVO set = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), Settings.AudioSharedFolder);
		return IsVOPlaying(filename, set);
	}

	public bool IsVOPlaying(string filename, CuriousSoundVO set)
	{
		bool result = false;
		if (VOSource.isPlaying && CurrentVO.filename == filename && CurrentVO.set == set)
		{
			result = true;
		}
		return result;
	}

	public bool IsVOIDPlaying(string id)
	{
		bool result = false;
		if (VOSource.isPlaying && CurrentVOID == id)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Clearing the clip as well as the chain keeps Update from treating this stop as a natural
	/// end, so neither OnVOComplete nor OnVOChainComplete fires.
	/// </summary>
	public void StopVO()
	{
		VOChain = null;
		VOSource.clip = null;
		VOSource.Stop();
	}

	public AudioSource GetVOSource()
	{
		return VOSource;
	}

	/// <summary>
	/// Returns a yield instruction built around this instance, for use inside a coroutine.
	/// </summary>
	public CustomYieldInstruction WaitForCuriousSoundVOComplete()
	{
		return new WaitForCuriousSoundVOComplete(this);
	}

	public CustomYieldInstruction WaitForCuriousSoundVOChainComplete()
	{
		return new WaitForCuriousSoundVOChainComplete(this);
	}

	/// <summary>
	/// Polls every frame because AudioSource raises no event when a clip ends. A stopped source
	/// with a clip still assigned is taken as finished, and the clip is cleared before the event is
	/// raised so that it fires only once.
	/// </summary>
	private void Update()
	{
		if (LoadDeferredComplete() && this.OnDeferredLoadComplete != null)
		{
			this.OnDeferredLoadComplete();
		}
		// This needs a subscriber. Without one the clip stays assigned, and the event fires on the
		// first later frame in which a subscriber exists.
		if (!MusicSource.isPlaying && MusicSource.clip != null && this.OnMusicComplete != null)
		{
			MusicSource.clip = null;
			this.OnMusicComplete();
		}
		if (VOChain != null && VOChain.Count > 0)
		{
			// Element 0 has finished. Removing it either ends the chain or starts the next line
			// through PlayVO with isChain true, which keeps the list.
			if (!VOSource.isPlaying && VOSource.clip != null)
			{
				VOChain.RemoveAt(0);
				// With no OnVOChainComplete subscriber the clip stays and the list is empty, so on
				// a later frame the single-VO branch below can raise OnVOComplete instead.
				if (VOChain.Count <= 0)
				{
					if (this.OnVOChainComplete != null)
					{
						VOSource.clip = null;
						this.OnVOChainComplete(CurrentVOID);
					}
				}
				else
				{
					PlayVO(VOChain[0].filename, VOChain[0].set, VOChain[0].volume, VOChain[0].delay, true);
				}
			}
		}
		else if (!VOSource.isPlaying && VOSource.clip != null && this.OnVOComplete != null)
		{
			VOSource.clip = null;
			this.OnVOComplete(CurrentVOID);
		}
	}

	/// <summary>
	/// Resets the shared flag, so an earlier true result is not reused, then sets it to true only
	/// when the WWW request for the path finishes with an empty error.
	/// </summary>
	private IEnumerator CheckStreamingFileExists(string path)
	{
		StreamingAssetsFileExists = false;
		WWW localFile = new WWW(path);
		yield return localFile;
		if (string.IsNullOrEmpty(localFile.error))
		{
			StreamingAssetsFileExists = true;
		}
		localFile.Dispose();
	}

	/// <summary>
	/// Swaps each category whose settings ask for localization to a language-specific bundle,
	/// trying streaming assets first, then persistent data, then a download from
	/// Settings.DownloadURL. Each time a bundle is replaced, the old one is unloaded with all its
	/// assets and the cached sets are reloaded from the new one. Run it as a coroutine; the outcome
	/// is reported through OnAssetBundleProgress and OnAssetBundleComplete.
	/// </summary>
	public IEnumerator DownloadAssetBundle()
	{
		// Languages must be chosen first because the file names below include them.
		if (Settings.UseLocalizedMusic)
		{
			SetMusicLanguage();
		}
		if (Settings.UseLocalizedSFX)
		{
			SetSFXLanguage();
		}
		if (Settings.UseLocalizedVO)
		{
			SetVOLanguage();
		}
		// A category not set for localization counts as found at every stage, so only localized
		// categories can prevent an early finish.
		bool streamingMusicFound = false;
		bool streamingSFXFound = false;
		bool streamingVOFound = false;
		string directoryPath = Application.streamingAssetsPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform;
		string musicPath = Application.streamingAssetsPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + MusicLanguage + "_music";
		string sfxPath = Application.streamingAssetsPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + SFXLanguage + "_sfx";
		string voPath = Application.streamingAssetsPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + VOLanguage + "_vo";
		if (Settings.UseLocalizedMusic)
		{
			yield return CheckStreamingFileExists(musicPath);
			if (StreamingAssetsFileExists)
			{
				// Unload(true) destroys every asset loaded from the old bundle, so ReloadMusic
				// must run to refill the cache from the new one.
				BundleMusic.Unload(true);
				BundleMusic = AssetBundle.LoadFromFile(musicPath);
				ReloadMusic();
				streamingMusicFound = true;
			}
		}
		else
		{
			streamingMusicFound = true;
		}
		if (Settings.UseLocalizedSFX)
		{
			yield return CheckStreamingFileExists(sfxPath);
			if (StreamingAssetsFileExists)
			{
				BundleSFX.Unload(true);
				BundleSFX = AssetBundle.LoadFromFile(sfxPath);
				ReloadSFX();
				streamingSFXFound = true;
			}
		}
		else
		{
			streamingSFXFound = true;
		}
		if (Settings.UseLocalizedVO)
		{
			yield return CheckStreamingFileExists(voPath);
			if (StreamingAssetsFileExists)
			{
				BundleVO.Unload(true);
				BundleVO = AssetBundle.LoadFromFile(voPath);
				ReloadVO();
				streamingVOFound = true;
			}
		}
		else
		{
			streamingVOFound = true;
		}
		// Everything needed was in streaming assets, so full progress and success are reported and
		// the coroutine ends.
		if (streamingMusicFound && streamingSFXFound && streamingVOFound)
		{
			if (this.OnAssetBundleProgress != null)
			{
				this.OnAssetBundleProgress(1f);
			}
			if (this.OnAssetBundleComplete != null)
			{
				this.OnAssetBundleComplete(true);
			}
			yield break;
		}
		// Second stage: bundles kept in persistent data from an earlier download.
		directoryPath = Application.persistentDataPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform;
		musicPath = Application.persistentDataPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + MusicLanguage + "_music";
		sfxPath = Application.persistentDataPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + SFXLanguage + "_sfx";
		voPath = Application.persistentDataPath + Path.AltDirectorySeparatorChar + "AssetBundles" + Path.AltDirectorySeparatorChar + Settings.BundleVersion + Path.AltDirectorySeparatorChar + Platform + Path.AltDirectorySeparatorChar + VOLanguage + "_vo";
		bool persistantMusicFound = false;
		bool persistantSFXFound = false;
		bool persistantVOFound = false;
		// Not gated on streamingMusicFound, so a category already loaded from streaming assets is
		// loaded again if a persistent copy also exists.
		if (Settings.UseLocalizedMusic)
		{
			if (File.Exists(musicPath))
			{
				BundleMusic.Unload(true);
				BundleMusic = AssetBundle.LoadFromFile(musicPath);
				ReloadMusic();
				persistantMusicFound = true;
			}
		}
		else
		{
			persistantMusicFound = true;
		}
		if (Settings.UseLocalizedSFX)
		{
			if (File.Exists(sfxPath))
			{
				BundleSFX.Unload(true);
				BundleSFX = AssetBundle.LoadFromFile(sfxPath);
				ReloadSFX();
				persistantSFXFound = true;
			}
		}
		else
		{
			persistantSFXFound = true;
		}
		if (Settings.UseLocalizedVO)
		{
			if (File.Exists(voPath))
			{
				BundleVO.Unload(true);
				BundleVO = AssetBundle.LoadFromFile(voPath);
				ReloadVO();
				persistantVOFound = true;
			}
		}
		else
		{
			persistantVOFound = true;
		}
		if (persistantMusicFound && persistantSFXFound && persistantVOFound)
		{
			if (this.OnAssetBundleProgress != null)
			{
				this.OnAssetBundleProgress(1f);
			}
			if (this.OnAssetBundleComplete != null)
			{
				this.OnAssetBundleComplete(true);
			}
		}
		else
		{
			// The URL layout mirrors the local folders:
			// <DownloadURL>/AssetBundles/<BundleVersion>/<Platform>/<language>_music.
			string musicURL = Settings.DownloadURL + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + MusicLanguage + "_music";
			string sfxURL = Settings.DownloadURL + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + SFXLanguage + "_sfx";
			string voURL = Settings.DownloadURL + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + VOLanguage + "_vo";
			bool downloadMusicFound = false;
			bool downloadSFXFound = false;
			bool downloadVOFound = false;
			int currDownload = 0;
			int totalDownloads = 0;
			if (Settings.UseLocalizedMusic)
			{
				totalDownloads++;
			}
			if (Settings.UseLocalizedSFX)
			{
				totalDownloads++;
			}
			if (Settings.UseLocalizedVO)
			{
				totalDownloads++;
			}
			// Each localized category gets an equal share of the progress bar, even if it was
			// found locally and is not downloaded. With three categories each share is 1/3, so the
			// second download at 50% reports 1 * 1/3 + 0.5 * 1/3 = 0.5. totalDownloads is at least
			// 1 here, because this branch is reached only when some localized category is still
			// missing.
			float percentChunk = 1f / totalDownloads;
			if (Settings.UseLocalizedMusic && !streamingMusicFound && !persistantMusicFound)
			{
				WWW request = new WWW(musicURL);
				while (!request.isDone)
				{
					float progress = currDownload * percentChunk + request.progress * percentChunk;
					if (this.OnAssetBundleProgress != null)
					{
						this.OnAssetBundleProgress(progress);
					}
					yield return null;
				}
				// Counts only finished downloads, so each later download's share starts after the
				// downloads actually fetched.
				currDownload++;
				if (string.IsNullOrEmpty(request.error))
				{
					Directory.CreateDirectory(directoryPath);
					// Saved to persistent data so that the second stage finds the bundle on later
					// runs without downloading it.
					File.WriteAllBytes(musicPath, request.bytes);
					BundleMusic.Unload(true);
					BundleMusic = request.assetBundle;
					ReloadMusic();
					downloadMusicFound = true;
				}
				else
				{
					// On failure the loaded bundle stays as it was and the language reverts to the
					// default, so later asset paths match the bundle still in use.
					SetMusicLanguageFallback();
				}
				request.Dispose();
			}
			else
			{
				downloadMusicFound = true;
			}
			if (Settings.UseLocalizedSFX && !streamingSFXFound && !persistantSFXFound)
			{
				WWW request = new WWW(sfxURL);
				while (!request.isDone)
				{
					float progress = currDownload * percentChunk + request.progress * percentChunk;
					if (this.OnAssetBundleProgress != null)
					{
						this.OnAssetBundleProgress(progress);
					}
					yield return null;
				}
				currDownload++;
				if (string.IsNullOrEmpty(request.error))
				{
					Directory.CreateDirectory(directoryPath);
					File.WriteAllBytes(sfxPath, request.bytes);
					BundleSFX.Unload(true);
					BundleSFX = request.assetBundle;
					ReloadSFX();
					downloadSFXFound = true;
				}
				else
				{
					SetSFXLanguageFallback();
				}
				request.Dispose();
			}
			else
			{
				downloadSFXFound = true;
			}
			if (Settings.UseLocalizedVO && !streamingVOFound && !persistantVOFound)
			{
				WWW request = new WWW(voURL);
				while (!request.isDone)
				{
					float progress = currDownload * percentChunk + request.progress * percentChunk;
					if (this.OnAssetBundleProgress != null)
					{
						this.OnAssetBundleProgress(progress);
					}
					yield return null;
				}
				currDownload++;
				if (string.IsNullOrEmpty(request.error))
				{
					Directory.CreateDirectory(directoryPath);
					File.WriteAllBytes(voPath, request.bytes);
					BundleVO.Unload(true);
					BundleVO = request.assetBundle;
					ReloadVO();
					downloadVOFound = true;
				}
				else
				{
					SetVOLanguageFallback();
				}
				request.Dispose();
			}
			else
			{
				downloadVOFound = true;
			}
			// Success is reported only when every attempted download worked. Any failure reports
			// false, although categories found locally stay swapped.
			if (downloadMusicFound && downloadSFXFound && downloadVOFound)
			{
				if (this.OnAssetBundleComplete != null)
				{
					this.OnAssetBundleComplete(true);
				}
			}
			else if (this.OnAssetBundleComplete != null)
			{
				this.OnAssetBundleComplete(false);
			}
		}
	}

	/// <summary>
	/// Records which sets were cached, empties the cache, then reloads each recorded set in full
	/// from the current bundle. A set that held only single clips from LoadMusicClips therefore
	/// comes back with every clip in the manifest.
	/// </summary>
	private void ReloadMusic()
	{
		List<string> list = StoredMusicSets.Keys.ToList();
		UnloadAllMusic();
		foreach (string item in list)
		{
			CuriousSoundMusic set = (CuriousSoundMusic)Enum.Parse(typeof(CuriousSoundMusic), item.Replace("/", "__"));
			LoadMusicSet(set);
		}
	}

	private void ReloadSFX()
	{
		List<string> list = StoredSFXSets.Keys.ToList();
		UnloadAllSFX();
		foreach (string item in list)
		{
			CuriousSoundSFX set = (CuriousSoundSFX)Enum.Parse(typeof(CuriousSoundSFX), item.Replace("/", "__"));
			LoadSFXSet(set);
		}
	}

	private void ReloadVO()
	{
		List<string> list = StoredVOSets.Keys.ToList();
		UnloadAllVO();
		foreach (string item in list)
		{
			CuriousSoundVO set = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), item.Replace("/", "__"));
			LoadVOSet(set);
		}
	}

	/// <summary>
	/// Changes only the sources' enabled state and leaves the Is*Muted flags untouched, so looping
	/// effects created later ignore a debug mute.
	/// </summary>
	public void SetDebugMuteMaster(bool mute)
	{
		MusicSource.enabled = !mute;
		SFXSource.enabled = !mute;
		VOSource.enabled = !mute;
	}

	public void SetDebugMuteMusic(bool mute)
	{
		MusicSource.enabled = !mute;
	}

	public void SetDebugMuteSFX(bool mute)
	{
		SFXSource.enabled = !mute;
	}

	public void SetDebugMuteVO(bool mute)
	{
		VOSource.enabled = !mute;
	}

	/// <summary>
	/// Updates the flags and the three main sources; existing looping effect sources keep their
	/// current enabled state.
	/// </summary>
	public void SetMuteMaster(bool mute)
	{
		IsMusicMuted = mute;
		IsSFXMuted = mute;
		IsVOMuted = mute;
		MusicSource.enabled = !IsMusicMuted;
		SFXSource.enabled = !IsSFXMuted;
		VOSource.enabled = !IsVOMuted;
	}

	public void SetMuteMusic(bool mute)
	{
		IsMusicMuted = mute;
		MusicSource.enabled = !IsMusicMuted;
	}

	public void SetMuteSFX(bool mute)
	{
		IsSFXMuted = mute;
		SFXSource.enabled = !IsSFXMuted;
	}

	public void SetMuteVO(bool mute)
	{
		IsVOMuted = mute;
		VOSource.enabled = !IsVOMuted;
	}

	/// <summary>
	/// Takes a linear level from 0 to 1 and writes it in decibels to the mixer's exposed parameter
	/// "masterVolume"; the mixer must expose parameters with these names.
	/// </summary>
	public void SetMasterChannelVolume(float volume)
	{
		CuriousSoundMixer.SetFloat("masterVolume", CalculateDecibels(volume));
	}

	/// <summary>
	/// Reads the exposed parameter back in decibels and converts it to a linear level; value stays
	/// 0 dB, reading as 1, if GetFloat finds no such parameter.
	/// </summary>
	public float GetMasterChannelVolume()
	{
		float value = 0f;
		CuriousSoundMixer.GetFloat("masterVolume", out value);
		return CalculateVolume(value);
	}

	public void SetMusicChannelVolume(float volume)
	{
		CuriousSoundMixer.SetFloat("musicVolume", CalculateDecibels(volume));
	}

	public float GetMusicChannelVolume()
	{
		float value = 0f;
		CuriousSoundMixer.GetFloat("musicVolume", out value);
		return CalculateVolume(value);
	}

	public void SetSFXChannelVolume(float volume)
	{
		CuriousSoundMixer.SetFloat("sfxVolume", CalculateDecibels(volume));
	}

	public float GetSFXChannelVolume()
	{
		float value = 0f;
		CuriousSoundMixer.GetFloat("sfxVolume", out value);
		return CalculateVolume(value);
	}

	public void SetVOChannelVolume(float volume)
	{
		CuriousSoundMixer.SetFloat("voVolume", CalculateDecibels(volume));
	}

	public float GetVOChannelVolume()
	{
		float value = 0f;
		CuriousSoundMixer.GetFloat("voVolume", out value);
		return CalculateVolume(value);
	}

	/// <summary>
	/// Maps a linear level to decibels as 40 * log10(level): 1 gives 0 dB, 0.5 gives about -12 dB
	/// and 0.1 gives -40 dB. Log10 of zero or a negative input gives -Infinity or NaN, so such
	/// input is replaced by -80 dB.
	/// </summary>
	private float CalculateDecibels(float volumePercent)
	{
		float minDecibels = -80f;
		float decibels = 40f * Mathf.Log10(volumePercent);
		if (volumePercent <= 0f)
		{
			decibels = minDecibels;
		}
		return decibels;
	}

	/// <summary>
	/// Inverse of CalculateDecibels, computing 10^(dB / 40), so -12 dB reads back as about 0.5. A
	/// level stored as -80 dB reads back as 0.01 rather than 0.
	/// </summary>
	private float CalculateVolume(float volumeDecibels)
	{
		return Mathf.Pow(10f, volumeDecibels / 40f);
	}

	/// <summary>
	/// Wraps the message in a rich-text color tag so that these messages stand out in the Unity
	/// console.
	/// </summary>
	private void Log(string value)
	{
		Debug.Log("<color=yellow>" + value + "</color>");
	}
}
