/*
 * Runs the more-apps panel. On Start it lays out the header and puts full-screen colliders behind
 * the panel. It also fades every Image in from transparent, then waits for the shared preloader
 * before building a horizontal row of cards from the downloaded manifest. Swipes and card taps
 * only change currentCard, and SetNewCard turns that index into a target scroll offset and three
 * target colours. Each frame, Update eases card positions, overlay fade, material effect and scale
 * toward those targets. Closing destroys the panel and its colliders and then calls the init
 * singleton's Close.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class CuriousMoreApps : MonoBehaviour
{
  public bool isLandscape;
  public Image BG;
  public Image FG;
  public Image Loader;
  public RectTransform Content;

  public List<Button> Buttons;
  
  public Text[] AllAppsText;
  public Text[] SubscribeText;
  public Text[] WebsiteText;

  public RectTransform MainContent;
  public RectTransform TopLeft;
  public RectTransform TopRight;
  public RectTransform TopBG;
  public RectTransform TopGroup;
  public RectTransform Logo;

  public GameObject[] HotSwap;

  GameObject CardPrefab;

  /// <summary>
  /// Pairs each created card with its data. currentCard is an index into Keys.ToList(), taken in
  /// the dictionary's enumeration order.
  /// </summary>
  Dictionary<GameObject, CuriousCardData> CardContent;

  /// <summary>
  /// When set, the selected card grows to cardCenterScale and the other cards shrink toward 1 as
  /// they move away from the centre (see Update).
  /// </summary>
  public bool doesCenterScale = true;
  public float cardCenterScale = 1.12f;

  int currentCard;
  Color currentBGColor = Color.white;
  Color currentFGColor = Color.white;
  Color currentFadeColor = Color.white;
  /// <summary>
  /// The selected card's homePos.x. Update subtracts it from every card's homePos, so the selected
  /// card settles at x = 0.
  /// </summary>
  float offset;

  /// <summary>
  /// Both speeds are lerp factors multiplied by Time.deltaTime. At 60 fps, moveSpeed 10 closes
  /// about a sixth of the remaining gap each frame.
  /// </summary>
  float moveSpeed = 10f;
  float colorSpeed = 5f;

  float cardScale = 1f;
  /// <summary>
  /// Extra gap added per card on top of the 1024 stride. SetupCards overrides it in portrait.
  /// </summary>
  public float cardSpacing = 125f;

  bool isDown;
  bool didScroll;
  Vector2 startPos;
  /// <summary>
  /// Fraction of screen width a drag must pass to count as a swipe. On a 1080-pixel-wide screen
  /// that is 32.4 pixels.
  /// </summary>
  float moveThreshold = .03f;

  /// <summary>
  /// isEnabled lets Update animate once the cards exist. inputsEnabled follows half a second later,
  /// so taps during the entrance are ignored.
  /// </summary>
  bool isEnabled;
  bool inputsEnabled;

  GameObject collider3d;
  GameObject collider2d;

  /// <summary>
  /// Each listener captures its own copy of the button's GameObject name, and HandleClick switches
  /// on that name. A button whose name matches no case only logs.
  /// </summary>
  void OnEnable()
  {
    PersistantUI.instance.OnAndroidBack += HandleBack;

    foreach (Button button in Buttons)
    {
      string btnName = button.name;
      button.onClick.AddListener(() => HandleClick(btnName));
    }
  }

  /// <summary>
  /// RemoveAllListeners also drops any non-persistent listeners added elsewhere, not just the ones
  /// added in OnEnable.
  /// </summary>
  void OnDisable()
  {
    PersistantUI.instance.OnAndroidBack -= HandleBack;

    foreach (Button button in Buttons)
    {
      button.onClick.RemoveAllListeners();
    }
  }

  /// <summary>
  /// Stops Download before teardown. The two colliders were created as separate root objects rather
  /// than as children, so they are destroyed explicitly here.
  /// </summary>
  void QuitMoreApps()
  {
    StopAllCoroutines();
    Destroy(collider2d);
    Destroy(collider3d);
    Destroy(gameObject);
    Resources.UnloadUnusedAssets();

    CuriousMoreApps_Init.instance.Close();
  }

  void LogEvent(string eventName, Dictionary<string, string> eventParms = null, bool isTimed = false)
  {
  }

  void HandleBack()
  {
    QuitMoreApps();
  }

  /// <summary>
  /// The AllApps button opens the Android store URL whatever the platform.
  /// </summary>
  void HandleClick(string btnName)
  {
    Dictionary<string, string> eventParms = new Dictionary<string, string> { { "BtnName", btnName } };
    LogEvent("More Apps Button", eventParms);

    switch (btnName)
    {
      case "CloseButton":
        HandleBack();
        break;

      case "FacebookButton":
        Application.OpenURL(CuriousMoreApps_Init.instance.facebookURL);
        break;

      case "TwitterButton":
        Application.OpenURL(CuriousMoreApps_Init.instance.twitterURL);
        break;

      case "InstagramButton":
        Application.OpenURL(CuriousMoreApps_Init.instance.instagramURL);
        break;

      case "WebsiteButton":
        Application.OpenURL(CuriousMoreApps_Init.instance.websiteURL);
        break;

      case "AllAppsButton":
        Application.OpenURL(CuriousMoreApps_Init.instance.allappsURLandroid);
        break;

      case "SubscribeButton":
        Application.OpenURL(CuriousMoreApps_Init.instance.subscribeURL);
        break;
    }
  }

  void EnableMoreApps()
  {
    Content.gameObject.SetActive(true);
  }

  void DisableMoreApps()
  {
    Content.gameObject.SetActive(false);
  }

  /// <summary>
  /// Killing the loader's tweens first stops a running show or hide from fighting the new tween.
  /// The scale snaps to zero so the loader always pops up from nothing.
  /// </summary>
  void ShowLoader()
  {
    DOTween.Kill(Loader.transform);
    Loader.transform.localScale = Vector3.zero;
    Loader.transform.DOScale(Vector3.one, .25f).SetEase(Ease.OutBack);
  }

  void HideLoader()
  {
    DOTween.Kill(Loader.transform);
    Loader.transform.DOScale(Vector3.zero, .25f).SetEase(Ease.InBack);
  }

  /// <summary>
  /// Builds a 3D box and a 2D box at the origin on the configured layer and depth, 2852 by 1536
  /// units, with the two sides swapped in portrait. Raycasts from either physics system reach these
  /// boxes instead of whatever lies behind them at greater depth.
  /// </summary>
  void CreateColliders()
  {
    collider3d = new GameObject("BlockInput3D");
    collider3d.layer = LayerMask.NameToLayer(CuriousMoreApps_Init.instance.Settings.ColliderLayer);
    collider3d.transform.position = new Vector3(0f, 0f, CuriousMoreApps_Init.instance.Settings.ColliderDepth);
    collider3d.transform.localScale = Vector3.one;
    var box3d = collider3d.AddComponent<BoxCollider>();

    if (isLandscape)
    {
      box3d.size = new Vector3(2852, 1536, 1);
    }
    else
    {
      box3d.size = new Vector3(1536, 2852, 1);
    }

    collider2d = new GameObject("BlockInput2D");
    collider2d.layer = LayerMask.NameToLayer(CuriousMoreApps_Init.instance.Settings.ColliderLayer);
    collider2d.transform.position = new Vector3(0f, 0f, CuriousMoreApps_Init.instance.Settings.ColliderDepth);
    collider2d.transform.localScale = Vector3.one;
    var box2d = collider2d.AddComponent<BoxCollider2D>();

    if (isLandscape)
    {
      box2d.size = new Vector2(2852, 1536);
    }
    else
    {
      box2d.size = new Vector2(1536, 2852);
    }
  }

  /// <summary>
  /// In landscape, insets the main content by value on both sides, flattens the top bar, and sizes
  /// TopRight to the width left over. For example, a 2048-wide root with value 100 and a 300-wide
  /// logo gives 2048 - (100 + 300) = 1648. In portrait, the content shrinks from the top and the
  /// header moves down by value instead.
  /// </summary>
  void SetupOffset(float value)
  {
    if (isLandscape)
    {
      MainContent.offsetMin = new Vector2(value, 0f);
      MainContent.offsetMax = new Vector2(-value, 0f);

      TopGroup.anchoredPosition = new Vector2(TopGroup.anchoredPosition.x, 0f);
      TopBG.sizeDelta = new Vector2(TopBG.sizeDelta.x, 0f);
      TopLeft.sizeDelta = new Vector2(value, TopLeft.sizeDelta.y);
      TopRight.sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x - (value + Logo.sizeDelta.x), TopRight.sizeDelta.y);
    }
    else
    {
      MainContent.offsetMin = new Vector2(0f, 0f);
      MainContent.offsetMax = new Vector2(0f, -value);

      TopGroup.anchoredPosition = new Vector2(TopGroup.anchoredPosition.x, -value);
      TopBG.sizeDelta = new Vector2(TopBG.sizeDelta.x, value);
      TopLeft.sizeDelta = new Vector2(0f, TopLeft.sizeDelta.y);
      TopRight.sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x - Logo.sizeDelta.x, TopRight.sizeDelta.y);
    }
  }

  void Start()
  {
    // These colours apply until the first card's colours arrive. Content has no cards yet, so
    // SetColors only sets BG and FG here.
    SetupOffset(0f);

    CardPrefab = Resources.Load<GameObject>("Prefabs/CuriousMoreApps_Card");
    CreateColliders();
    DisableMoreApps();
    HotSwapPortrait();

    currentBGColor = new Color(30f / 255f, 174f / 255f, 251f / 255f);
    currentFGColor = new Color(5f / 255f, 155f / 255f, 236f / 255f);
    currentFadeColor = new Color(1f / 255f, 84f / 255f, 162f / 255f);
    SetColors();

    // Fades in every active Image in the loaded scenes, not just this panel's, by zeroing each
    // alpha and tweening it back to the stored colour.
    Image[] images = FindObjectsOfType<Image>();
    foreach (Image image in images)
    {
      Color originalColor = image.color;

      Color transparentColor = image.color;
      transparentColor.a = 0;
      image.color = transparentColor;
      image.DOColor(originalColor, .25f).SetEase(Ease.OutCubic);
    }

    ShowLoader();
    StopAllCoroutines();
    StartCoroutine(Download());
  }

  /// <summary>
  /// If the singleton's preload has not finished or has failed, its coroutines are stopped and
  /// Preload is run again, and this coroutine waits for it. Cards are then built from whatever
  /// Preload left. After a failed manifest download the manifest keeps its earlier value, starting
  /// as an empty array, so no cards appear.
  /// </summary>
  IEnumerator Download()
  {
    if (!CuriousMoreApps_Init.instance.isContentPreloaded)
    {
      print("Content Not Preloaded. Restarting Download...");
      CuriousMoreApps_Init.instance.StopAllCoroutines();
      yield return CuriousMoreApps_Init.instance.StartCoroutine(CuriousMoreApps_Init.instance.Preload());
    }

    SetupButtons();
    SetupCards();
    HideLoader();
    EnableMoreApps();
    isEnabled = true;
    // Inputs wait half a second after the cards appear, which matches the cards' 0.5 s entrance
    // tween.
    yield return new WaitForSeconds(.5f);
    inputsEnabled = true;
  }

  /// <summary>
  /// Parses "r,g,b" with components from 0 to 255 into an opaque Color. For example, "30,174,251"
  /// gives about (0.118, 0.682, 0.984). Fewer than three parts, or text that is not a number, makes
  /// it throw.
  /// </summary>
  Color StringToColor(string colorString)
  {
    string[] components = colorString.Split(',');
    return new Color((float.Parse(components[0]) / 255f), (float.Parse(components[1]) / 255f), (float.Parse(components[2]) / 255f));
  }

  void SetupButtons()
  {
    foreach (Text text in AllAppsText)
    {
      text.text = CuriousMoreApps_Init.instance.strings["all-apps"].Value;
    }

    foreach (Text text in SubscribeText)
    {
      text.text = CuriousMoreApps_Init.instance.strings["subscribe"].Value;
    }

    foreach (Text text in WebsiteText)
    {
      text.text = CuriousMoreApps_Init.instance.strings["website"].Value;
    }
  }

  /// <summary>
  /// Portrait layout is chosen by isSlim, and landscape keeps the Inspector values. A card's
  /// homePos.x is childPos * 1024 plus the running spacing, which already includes this card's gap.
  /// With cardSpacing 50 the first three cards sit at 50, 1124 and 2198.
  /// </summary>
  void SetupCards()
  {
    CardContent = new Dictionary<GameObject, CuriousCardData>();

    if (!isLandscape)
    {
      if (isSlim())
      {
        cardScale = 1.24f;
        Content.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -925f);
        cardSpacing = 300f;
      }
      else
      {
        cardScale = 1f;
        Content.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -825f);
        cardSpacing = 50f;
      }
    }

    float spacing = 0f;
    int childPos = 0;

    foreach (SimpleJSON.JSONNode child in CuriousMoreApps_Init.instance.manifest.Childs)
    {
      // Skips the current game and any app whose image failed to download, so childPos counts only
      // the cards actually created.
      if (child["name"].Value == CuriousMoreApps_Init.instance.Settings.CurrentGameName) continue;
      if (CuriousMoreApps_Init.instance.ImageDownloads.ContainsKey(child["name"].Value) == false) continue;

      GameObject card = Instantiate(CardPrefab);
      card.name = "Card";
      card.transform.SetParent(Content.transform);
      // Each new card goes first among its siblings, so it is drawn behind the cards added before
      // it.
      card.transform.SetAsFirstSibling();
      card.GetComponent<RectTransform>().localPosition = new Vector2(-Screen.width - 1024, 0f);
      spacing += cardSpacing;

      Button button = card.GetComponent<Button>();
      button.onClick.AddListener(() => HandleCardClick(card));

      Image image = card.GetComponent<Image>();
      Texture2D tex = CuriousMoreApps_Init.instance.ImageDownloads[child["name"].Value];
      image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
      // A material copy per card lets Update set _EffectAmount separately for each card.
      image.material = Instantiate(image.material);

      Text text = card.transform.Find("Text").GetComponent<Text>();
      text.text = CuriousMoreApps_Init.instance.strings[child["text"].Value].Value;

      CuriousCardData ccd = new CuriousCardData();
      ccd.homePos = new Vector2((childPos * 1024) + spacing, 0f);
      ccd.appName = child["name"].Value;
      ccd.iosLink = child["ioslink"].Value;
      ccd.androidLink = child["androidlink"].Value;
      ccd.bgColor = StringToColor(child["bgcolor"].Value);
      ccd.fgColor = StringToColor(child["fgcolor"].Value);
      ccd.fadeColor = StringToColor(child["fadecolor"].Value);

      CardContent.Add(card, ccd);

      // The first card starts selected, so only it gets the centre scale.
      float curScale = cardScale;
      if (doesCenterScale)
      {
        if (childPos == 0)
        {
          curScale = cardCenterScale;
        }
      }
      card.transform.localScale = Vector3.one * curScale;
      // While this tween runs, DOTween.IsTweening makes Update leave the card's position and scale
      // alone.
      card.transform.DOLocalMoveX(card.transform.localPosition.x, .5f).SetEase(Ease.OutCubic);
      childPos++;
    }

    // With no card (nothing downloaded), SetNewCard leaves the colours as they are.
    SetNewCard();
  }

  /// <summary>
  /// A tap on the selected card opens its Android link, and a tap on another card selects it. Taps
  /// are ignored once a drag has turned into a swipe or before inputs are enabled.
  /// </summary>
  void HandleCardClick(GameObject obj)
  {
    if (didScroll) return;
    if (!inputsEnabled) return;

    List<GameObject> keys = CardContent.Keys.ToList();
    int index = keys.IndexOf(obj);

    if (currentCard == index)
    {
      GameObject key = keys[currentCard];

      Dictionary<string, string> eventParms = new Dictionary<string, string> { { "AppName", CardContent[key].appName } };
      LogEvent("More Apps Card", eventParms);
      Application.OpenURL(CardContent[key].androidLink);
    }
    else
    {
      currentCard = index;
      SetNewCard();
    }
  }

  /// <summary>
  /// Clamps at the first card, so swiping past either end just reapplies the same card.
  /// </summary>
  void GoLeft()
  {
    currentCard--;
    if (currentCard < 0)
    {
      currentCard = 0;
    }
    SetNewCard();
  }

  /// <summary>
  /// With no cards, currentCard becomes -1 here. SetNewCard then returns early on the empty list.
  /// </summary>
  void GoRight()
  {
    currentCard++;
    if (currentCard >= CardContent.Count)
    {
      currentCard = CardContent.Count - 1;
    }
    SetNewCard();
  }

  /// <summary>
  /// Only sets targets; Update moves the cards and blends the colours toward them.
  /// </summary>
  void SetNewCard()
  {
    List<GameObject> keys = CardContent.Keys.ToList();
    if (keys.Count == 0) return;
    GameObject key = keys[currentCard];

    offset = CardContent[key].homePos.x;
    currentBGColor = CardContent[key].bgColor;
    currentFGColor = CardContent[key].fgColor;
    currentFadeColor = CardContent[key].fadeColor;
  }

  /// <summary>
  /// A press counts only within a band around the card row, measured from Content's y. The band is
  /// 18% of screen height, or 28% in landscape. On a 1920-high portrait screen, a press more than
  /// 345.6 pixels away is ignored.
  /// </summary>
  void OnDown()
  {
    float heightValue = .18f;
    if (isLandscape)
    {
      heightValue = .28f;
    }

    if (Mathf.Abs(Content.position.y - Input.mousePosition.y) > Screen.height * heightValue) return;

    startPos = Input.mousePosition;
    isDown = true;
    didScroll = false;
  }

  /// <summary>
  /// Dragging left makes dir positive and moves to the next card. Clearing isDown limits each press
  /// to one card step, and didScroll stays set until release so the card click is ignored.
  /// </summary>
  void OnHold()
  {
    float dir = startPos.x - Input.mousePosition.x;
    float thresh = Screen.width * moveThreshold;

    if (Mathf.Abs(dir) > thresh)
    {
      if (dir > 0f)
      {
        isDown = false;
        didScroll = true;
        GoRight();
      }
      else
      {
        isDown = false;
        didScroll = true;
        GoLeft();
      }
    }
  }

  void OnUp()
  {
    didScroll = false;
    isDown = false;
  }

  /// <summary>
  /// Overlay alpha is the card's |x| times 0.001, capped at 0.75. A card at x = 500 gets 0.5, and
  /// one at x = 1124 gets 0.75.
  /// </summary>
  void SetColors()
  {
    BG.color = new Color(currentBGColor.r, currentBGColor.g, currentBGColor.b, 1f);
    FG.color = new Color(currentFGColor.r, currentFGColor.g, currentFGColor.b, 1f);

    foreach (Transform child in Content.transform)
    {
      Image overlay = child.Find("Overlay").GetComponent<Image>();
      RectTransform rect = child.GetComponent<RectTransform>();

      float newPos = Mathf.Abs(rect.localPosition.x) * .001f;
      float newClamp = Mathf.Clamp(newPos, 0f, .75f);
      overlay.color = new Color(currentFadeColor.r, currentFadeColor.g, currentFadeColor.b, newClamp);
    }
  }

  /// <summary>
  /// Compares the width/height ratio, rounded to two decimals as text, against four fixed ratios. A
  /// 1536x2048 screen gives "0.75", which matches none of them, so it returns false.
  /// </summary>
  bool isSlim()
  {
    float ar1 = 0.4864865f;
    float ar2 = 0.46153846f;
    float ar3 = 0.625f;
    float ar4 = 0.5625f;

    float ar = (float)Screen.width / (float)Screen.height;

    if (ar.ToString("0.00") == ar4.ToString("0.00") || ar.ToString("0.00") == ar3.ToString("0.00") || ar.ToString("0.00") == ar1.ToString("0.00") || ar.ToString("0.00") == ar2.ToString("0.00"))
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  /// <summary>
  /// Runs only in portrait. A non-empty HotSwap needs at least two entries. Update calls this every
  /// frame, so a change in screen size switches the layout.
  /// </summary>
  void HotSwapPortrait()
  {
    if (!isLandscape && HotSwap != null && HotSwap.Length > 0)
    {
      if (isSlim())
      {
        HotSwap[0].SetActive(false);
        HotSwap[1].SetActive(true);
        Loader.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -100f);
      }
      else
      {
        HotSwap[0].SetActive(true);
        HotSwap[1].SetActive(false);
        Loader.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
      }
    }
  }

  void Update()
  {
    HotSwapPortrait();

    // Input runs before the isEnabled check, but inputsEnabled is only set after isEnabled.
    if (inputsEnabled)
    {
      if (Input.GetMouseButtonDown(0))
      {
        OnDown();
      }

      if (isDown)
      {
        OnHold();
      }

      if (Input.GetMouseButtonUp(0))
      {
        OnUp();
      }
    }

    if (!isEnabled) return;

    BG.color = Color.Lerp(BG.color, new Color(currentBGColor.r, currentBGColor.g, currentBGColor.b, 1f), Time.deltaTime * colorSpeed);
    FG.color = Color.Lerp(FG.color, new Color(currentFGColor.r, currentFGColor.g, currentFGColor.b, 1f), Time.deltaTime * colorSpeed);

    foreach (Transform child in Content.transform)
    {
      Image image = child.GetComponent<Image>();
      Image overlay = child.Find("Overlay").GetComponent<Image>();
      Material material = image.material;
      RectTransform rect = child.GetComponent<RectTransform>();

      // Position lerps toward homePos - offset only when no DOTween is running on the card.
      if (!DOTween.IsTweening(child))
      {
        rect.localPosition = Vector3.Lerp(rect.localPosition, CardContent[child.gameObject].homePos + (Vector2.left * offset), Time.deltaTime * moveSpeed);
      }

      float newPos = Mathf.Abs(rect.localPosition.x) * .001f;
      float newClamp = Mathf.Clamp(newPos, 0f, .75f);
      overlay.color = Color.Lerp(overlay.color, new Color(currentFadeColor.r, currentFadeColor.g, currentFadeColor.b, newClamp), Time.deltaTime * colorSpeed);

      // The effect grows with distance from the centre, capped at 1. A card at x = 1124 gets 1.
      float matPos = Mathf.Abs(rect.localPosition.x) * .001f;
      float matClamp = Mathf.Clamp(matPos, 0f, 1f);
      material.SetFloat("_EffectAmount", matClamp);
      child.GetComponent<Image>().material = material;

      // Scale is cardCenterScale minus |x| times 0.0001, clamped to between 1 and cardCenterScale.
      // With 1.12 and x = 1124 that is 1.0076. This replaces the scale SetupCards gave each card
      // once its tween ends.
      float scalePos = Mathf.Abs(rect.localPosition.x) * .0001f;
      float scaleClamp = Mathf.Clamp(cardCenterScale - scalePos, 1f, cardCenterScale);
      if (doesCenterScale)
      {
        if (!DOTween.IsTweening(child))
        {
          rect.localScale = Vector3.one * scaleClamp;
        }
      }
    }
  }
}
