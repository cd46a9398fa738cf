/*
 * Holds the shared more-apps state in a lazily created singleton that survives scene loads and is
 * set up automatically after the first scene loads. Setup loads settings, prefabs and the bundled
 * default strings, then starts Preload. Preload fetches localised strings, the link manifest, the
 * app manifest and one image per listed app, in that order. The panel reads manifest, strings,
 * ImageDownloads and the link fields from this object. Open spawns the landscape or portrait
 * panel, and Close runs the registered close callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class CuriousMoreApps_Init : MonoBehaviour
{
  // The content host comes from the server setting; it serves the manifests under moreapps/.
  static string ContentURL { get { return NetworkManager.ServerURL + "moreapps/"; } }
  /// <summary>
  /// These initialisers read ContentURL once, when the component is created, so a later change to
  /// the server URL does not reach these three fields.
  /// </summary>
  [HideInInspector]
  public string manifestURL = ContentURL + "Manifest.json";
  [HideInInspector]
  public string linkmanifestURL = ContentURL + "LinkManifest.json";
  [HideInInspector]
  public string stringFolderURL = ContentURL + "strings";

  /// <summary>
  /// Defaults for the link fields. A successful link-manifest download replaces all eight of them.
  /// </summary>
  [HideInInspector]
  public string facebookURL = "https://www.facebook.com/ExampleStudio/";
  [HideInInspector]
  public string twitterURL = "https://twitter.com/example_studio";
  [HideInInspector]
  public string instagramURL = "https://www.instagram.com/example_studio/";
  [HideInInspector]
  public string websiteURL = "http://www.studio.example";
  [HideInInspector]
  public string allappsURL = "http://www.studio.example/misc/all-apps-redirect/";
  [HideInInspector]
  public string allappsURLios = "http://appstore.com/examplestudio";
  [HideInInspector]
  public string allappsURLandroid = "http://play.google.com/store/apps/dev?id=DEVELOPER_ID";
  [HideInInspector]
  public string subscribeURL = "http://newsletter.studio.example/subscribe";

  [HideInInspector]
  public CuriousMoreApps_Settings Settings;

  GameObject LandscapePrefab;
  GameObject PortraitPrefab;

  /// <summary>
  /// Set to true only after every image has been tried. It stays false if the manifest download
  /// fails.
  /// </summary>
  [HideInInspector]
  public bool isContentPreloaded = false;
  [HideInInspector]
  public SimpleJSON.JSONNode manifest = new SimpleJSON.JSONArray();
  [HideInInspector]
  public Dictionary<string, Texture2D> ImageDownloads;
  [HideInInspector]
  public SimpleJSON.JSONNode strings;

  public delegate void CloseCallback();
  public static CloseCallback OnCloseCallback { get; set; }

  static CuriousMoreApps_Init _instance = null;
  /// <summary>
  /// Any access creates the object if it does not exist yet. DontDestroyOnLoad keeps the downloads
  /// and state across scene changes.
  /// </summary>
  public static CuriousMoreApps_Init instance
  {
    get
    {
      if (_instance == null)
      {
        GameObject _obj = new GameObject("Curious More Apps");
        DontDestroyOnLoad(_obj);
        _instance = _obj.AddComponent<CuriousMoreApps_Init>();
      }

      return _instance;
    }
  }

  [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
  static void Load()
  {
    instance.Setup();
  }

  /// <summary>
  /// The bundled strings stay in use as a fallback whenever the localised download fails.
  /// </summary>
  public void Setup()
  {
    Settings = Resources.Load<CuriousMoreApps_Settings>("CuriousMoreAppsSettings");

    LandscapePrefab = Resources.Load<GameObject>("Prefabs/CuriousMoreApps_Landscape");
    PortraitPrefab = Resources.Load<GameObject>("Prefabs/CuriousMoreApps_Portrait");

    strings = SimpleJSON.JSON.Parse(Resources.Load<TextAsset>("default_strings").text);

    Debug.LogWarning("Curious More Apps - Flurry Not Setup.\nPlease add CURIOUSMOREAPPS to Scripting Define Symbols for Flurry Support.");

    // Stopping first ensures that only one Preload runs on this object.
    StopAllCoroutines();
    StartCoroutine(Preload());
  }

  public IEnumerator Preload()
  {
    print("Content Not Preloaded. Starting Preload...");
    isContentPreloaded = false;
    ImageDownloads = new Dictionary<string, Texture2D>();
    // Appends the current local time, down to milliseconds, as a query string. Each request URL
    // then differs from earlier ones, so cached copies are not reused.
    string antiCache = "?" + DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00") + DateTime.Now.Millisecond.ToString("00");

    string Language = CuriousLocalization.GetLanguage(true);

    WWW stringsDownload = new WWW(stringFolderURL + "/" + Language + "_strings.json" + antiCache);
    yield return stringsDownload;
    // A failed strings or link download is skipped silently, and the earlier values stay.
    if (string.IsNullOrEmpty(stringsDownload.error))
    {
      strings = SimpleJSON.JSON.Parse(stringsDownload.text);
    }

    WWW linkmanifestDownload = new WWW(linkmanifestURL + antiCache);
    yield return linkmanifestDownload;
    if (string.IsNullOrEmpty(linkmanifestDownload.error))
    {
      SimpleJSON.JSONNode linkManifest = SimpleJSON.JSON.Parse(linkmanifestDownload.text);
      facebookURL = linkManifest["facebookURL"].Value;
      twitterURL = linkManifest["twitterURL"].Value;
      instagramURL = linkManifest["instagramURL"].Value;
      websiteURL = linkManifest["websiteURL"].Value;
      allappsURL = linkManifest["allappsURL"].Value;
      allappsURLios = linkManifest["allappsURLios"].Value;
      allappsURLandroid = linkManifest["allappsURLandroid"].Value;
      subscribeURL = linkManifest["subscribeURL"].Value;
    }

    WWW manifestDownload = new WWW(manifestURL + antiCache);
    yield return manifestDownload;
    // Ends with isContentPreloaded still false, so the panel's Download will run Preload again.
    if (!string.IsNullOrEmpty(manifestDownload.error))
    {
      print("Failed Manifest Download. Quitting...");
      yield break;
    }

    manifest = SimpleJSON.JSON.Parse(manifestDownload.text);

    // Images download one after another. A failed image is only logged, so the panel leaves out
    // that app's card. Add throws if two manifest entries share a name.
    foreach (SimpleJSON.JSONNode child in manifest.Childs)
    {
      if (child["name"].Value == Settings.CurrentGameName) continue;

      WWW imageDownload = new WWW(child["image"].Value);
      yield return imageDownload;
      if (!string.IsNullOrEmpty(imageDownload.error))
      {
        print("Failed Image Download");
      }
      else
      {
        ImageDownloads.Add(child["name"].Value, imageDownload.texture);
      }
      imageDownload.Dispose();
    }

    print("Content Preloaded!");
    isContentPreloaded = true;
  }

  /// <summary>
  /// Removes every delegate from the close callback one by one.
  /// </summary>
  public void CleanAllCallbacks()
  {
    if (OnCloseCallback != null)
    {
      if (OnCloseCallback.GetInvocationList() != null)
      {
        foreach (CloseCallback method in OnCloseCallback.GetInvocationList())
        {
          OnCloseCallback -= method;
        }
      }
    }
  }

  /// <summary>
  /// A ratio above 1 opens landscape, so a square screen gets portrait. The panel is parented to
  /// this persistent object.
  /// </summary>
  public void Open()
  {
    float ar = (float)Screen.width / (float)Screen.height;
    if (ar > 1f)
    {
      GameObject clone = Instantiate(LandscapePrefab);
      clone.name = "CuriousMoreApps_Landscape";
      clone.transform.SetParent(transform);
      clone.transform.position = Vector3.zero;
    }
    else
    {
      GameObject clone = Instantiate(PortraitPrefab);
      clone.name = "CuriousMoreApps_Portrait";
      clone.transform.SetParent(transform);
      clone.transform.position = Vector3.zero;
    }
  }

  /// <summary>
  /// Only runs the callbacks. The panel has already destroyed itself in QuitMoreApps before calling
  /// this.
  /// </summary>
  public void Close()
  {
    if (OnCloseCallback != null)
    {
      OnCloseCallback();
    }
  }
}
