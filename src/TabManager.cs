/*
 * Builds a horizontally scrolling strip of tab buttons and swaps in a content panel prefab for
 * whichever tab is selected. Start restores the saved index, CreateTabs lays out the buttons, and
 * LoadTab slides the old panel away, tweens the scroller and highlight, then calls FinishTab to
 * instantiate the new panel. isLoading is set by LoadTab and cleared in FinishTab, so any load
 * requested during a transition is ignored. Each frame, Update measures drag distance to tell
 * drags from clicks and drives the pull-to-refresh icon, whose release calls ReloadTab.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using System.Collections.Generic;

public class TabManager : MonoBehaviour {

  public GameObject MissionManagerPrefab;
  public GameObject MissionBGPrefab;
  public GameObject UploadManagerPrefab;
  public GameObject SearchManagerPrefab;

  /// <summary>
  /// Order defines the tab indices used by SavedTab, swipes and ToggleSearch, which treats the last
  /// entry as Search; each name also becomes the button's GameObject name, its localization key and
  /// its icon sprite name.
  /// </summary>
  private string[] Tabs = {
    "Missions",
    "Featured",
    "Newest",
    "History",
    "Liked",
    "Shared",
    "Search",
  };

  public Transform PrefabAnchor;
  public tk2dUIScrollableArea TabScroller;
  public tk2dSlicedSprite TabSelection;

  public GameObject TabItemPrefab;
  public tk2dSprite RefreshIcon;

  /// <summary>
  /// Gap between buttons, also added to each collider and highlight width, and reused as the
  /// scroller's visible length.
  /// </summary>
  private float tabSpacing = 200.0f;
  private List<Transform> TabItems = new List<Transform>();
  private GameObject currentTab;
  private GameObject currentTabBG;
  private int currentTabIndex;

  private float scrollerStart;
  private bool didScroll;
  private bool isScrollDown;

  /// <summary>
  /// While any of the first four flags is true, clicks and swipes cannot change tabs.
  /// </summary>
  [HideInInspector] public bool isLoading;
  [HideInInspector] public bool isDownloading;
  [HideInInspector] public bool isInteracting;
  [HideInInspector] public bool isScrolling;
  [HideInInspector] public bool isDownloadingMore;

  // Use this for initialization
  void Start () {
    // Start and SavedTab hold the same index, so LoadTab's direction check is false, and instant
    // skips every tween.
    currentTabIndex = SaveManager.SavedTab;

    CreateTabs();
    LoadTab(currentTabIndex, true);
  }

  /// <summary>
  /// Paired with OnDisable so handlers are not added twice when the object is re-enabled.
  /// </summary>
  void OnEnable() {
    TabScroller.backgroundUIItem.OnDown += HandleScrollDown;
    TabScroller.backgroundUIItem.OnRelease += HandleScrollRelease;
  }

  void OnDisable() {
    TabScroller.backgroundUIItem.OnDown -= HandleScrollDown;
    TabScroller.backgroundUIItem.OnRelease -= HandleScrollRelease;
  }

  void HandleScrollDown() {
    scrollerStart = Input.mousePosition.x;
    didScroll = false;
    isScrollDown = true;
  }

  void HandleScrollRelease() {
    didScroll = false;
    isScrollDown = false;
  }

  void UpdateScroll() {
    if(isScrollDown) {
      // Movement beyond 1% of screen width counts as a drag; on a 1080 px wide screen that is more
      // than 10.8 px, and HandleMenuClick then ignores the release.
      if(Mathf.Abs(scrollerStart - Input.mousePosition.x) > Screen.width * 0.01f) {
        didScroll = true;
      }
    }
  }

  /// <summary>
  /// Button width is the measured text length plus 65 units of padding.
  /// </summary>
  float MeasureItem(Text txt) {
    float padding = 65.0f;
    float textLength = CuriousUtilities.CalculateLengthOfMessage(txt, txt.text);

    return padding + textLength;
  }

  /// <summary>
  /// Example layout: tab 0 with halfSize 100 sits at -100 and xPos becomes 300; tab 1 with halfSize
  /// 80 sits at 300 and xPos becomes 660. The last tab adds only halfSize plus spacing, and the
  /// final xPos becomes the content length.
  /// </summary>
  void CreateTabs() {
    float xPos = 0.0f;
    for(int i = 0; i < Tabs.Length; i++) {
      GameObject item = Instantiate(TabItemPrefab);
      item.name = Tabs[i];
      // Parenting to the content container makes the buttons move with the scroller.
      item.transform.SetParent(TabScroller.contentContainer.transform);

      TabItems.Add(item.transform);

      // update texts
      Text txt = item.transform.Find("Text").GetComponent<Text>();
      txt.text = CuriousLocalization.GetLocalizedString("play/" + Tabs[i].ToLower(), -1).ToUpper();

      // update icons
      tk2dSprite icon = item.transform.Find("Icon").GetComponent<tk2dSprite>();
      // Produces sprite names such as "missions-icon"; spaces are stripped from the name first.
      icon.SetSprite(Tabs[i].ToLower().Replace(" ", string.Empty) + "-icon");

      // update alert icons
      Transform alert = item.transform.Find("Alert");
      // Scale is reset so the pulse tween always runs between 1 and 0.9.
      alert.transform.localScale = Vector3.one;
      alert.gameObject.SetActive(false);

      float halfSize = MeasureItem(txt) * 0.5f;

      // move right position
      if(i == 0) {
        item.transform.localPosition = new Vector3(-halfSize, 0.0f, -0.1f);
        xPos = halfSize;
        xPos += tabSpacing;
      } else {
        item.transform.localPosition = new Vector3(xPos, 0.0f, -0.1f);

        if(i != Tabs.Length - 1) {
          xPos += (halfSize * 2);
          xPos += tabSpacing;
        } else {
          xPos += halfSize;
          xPos += tabSpacing;
        }
      }

      // add collider
      BoxCollider2D collider = item.AddComponent<BoxCollider2D>();
      // With halfSize 100, the collider is 400 wide and centred at +100, covering local x from
      // -100 to +300, so it spans the text plus the gap after it.
      collider.size = new Vector2((halfSize * 2.0f) + tabSpacing, 200.0f);
      collider.offset = new Vector2(halfSize, 0.0f);

      // add ui
      tk2dUIItem ui = item.AddComponent<tk2dUIItem>();
      ui.ManuallySetParent(TabScroller.backgroundUIItem);
      ui.OnReleaseUIItem += HandleMenuClick;

      bool doShowAlert = false;
      // The alert replaces the icon until the tab is opened, where LoadTab clears the save flag.
      if(Tabs[i] == "Missions" && SaveManager.HasNewMissions) {
        doShowAlert = true;
      }

      if(Tabs[i] == "Shared" && SaveManager.HasNewShared) {
        doShowAlert = true;
      }

      if(doShowAlert) {
        icon.gameObject.SetActive(false);
        // Loops forever with a yoyo swing; LoadTab kills this tween before hiding the alert.
        alert.DOScale(Vector3.one * 0.9f, 0.5f).SetEase(Ease.OutQuad).SetLoops(-1, LoopType.Yoyo);
        alert.gameObject.SetActive(true);
      }
    }

    TabScroller.ContentLength = xPos;
    // Scroll range is therefore ContentLength minus tabSpacing, the divisor LoadTab uses to
    // normalise a tab's position.
    TabScroller.VisibleAreaLength = tabSpacing;
  }

  void HandleMenuClick(tk2dUIItem item) {
    if(isLoading) {
      return;
    }

    if(isDownloading) {
      return;
    }

    if(isInteracting) {
      return;
    }

    if(isScrolling) {
      return;
    }

    if(didScroll) {
      return;
    }

    CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);

    // The tab is found by the name set in CreateTabs; with no match, index 0 is used.
    int value = 0;
    for(int i = 0; i < Tabs.Length; i++) {
      if(Tabs[i] == item.gameObject.name) {
        value = i;
        break;
      }
    }

    // Clicking the already active tab reloads nothing; it only reopens the search window when the
    // panel has a SearchManager.
    if(currentTabIndex != value) {
      currentTabIndex = value;

      LoadTab(currentTabIndex);
    } else {
      if(currentTab != null && currentTab.GetComponent<SearchManager>())
        currentTab.GetComponent<SearchManager>().LoadWindow();
    }
  }

  /// <summary>
  /// Reloads the same tab instantly; the old panel drops down instead of sliding, and the mission
  /// background is kept.
  /// </summary>
  public void ReloadTab() {
    LoadTab(currentTabIndex, true, true);
  }

  void LoadTab(int value, bool instant = false, bool reload = false) {
    if(isLoading) {
      return;
    }

    // Stays true until FinishTab runs, which is 0.5 s later on the animated path.
    isLoading = true;
    isScrolling = false;
    isDownloadingMore = false;

    CuriousSound.instance.PlaySound("play-menu-slide", CuriousSoundSFX.All);

    // On reload the background survives, so FinishTab's null check skips creating it again.
    if(!reload) {
      if(currentTabBG != null) {
        Destroy(currentTabBG);
      }

      currentTabBG = null;
    }


    float xPos = 2048.0f;
    // SavedTab still holds the previous index here and is overwritten below. Moving to a higher
    // index sends the old panel to -2048; moving to a lower one sends it to +2048.
    if(SaveManager.SavedTab < value) {
      xPos *= -1.0f;
    }

    SaveManager.SavedTab = value;

    if(currentTab != null && currentTab.GetComponent<SearchManager>()) {
      currentTab.GetComponent<SearchManager>().UnloadWindow();
    }

    if(currentTab != null) {
      // Copied because the closure runs after currentTab is set to null below.
      GameObject go = currentTab;
      if(go.GetComponent<tk2dUIScrollableArea>()) {
        go.GetComponent<tk2dUIScrollableArea>().enabled = false;
      }

      // reload
      if(reload) {
        go.transform.DOLocalMoveY(-3000.0f, 0.25f).SetEase(Ease.InQuint).OnComplete(delegate() {
          DestroyObject(go);
        });
      } else {
        go.transform.DOLocalMoveX(xPos, 0.25f).SetEase(Ease.InQuint).OnComplete(delegate() {
          DestroyObject(go);
        });
      }
    }

    // Stays null through the transition until FinishTab assigns the new panel.
    currentTab = null;

    // Only the item at value is processed; if value matches no item, nothing runs and isLoading
    // stays true.
    for(int i = 0; i < TabItems.Count; i++) {
      if(i != value)
        continue;

      bool doShowAlert = false;
      if(TabItems[i].name == "Missions") {
        SaveManager.HasNewMissions = false;
        doShowAlert = true;
      }

      if(TabItems[i].name == "Shared") {
        SaveManager.HasNewShared = false;
        doShowAlert = true;
      }

      if(doShowAlert) {
        Transform icon = TabItems[i].transform.Find("Icon");
        Transform alert = TabItems[i].transform.Find("Alert");

        // The looping pulse is killed first so it cannot overwrite the reset scale.
        DOTween.Kill(alert.transform);

        alert.transform.localScale = Vector3.one;
        alert.gameObject.SetActive(false);
        icon.gameObject.SetActive(true);
      }

      Text txt = TabItems[i].Find("Text").GetComponent<Text>();
      float halfSize = MeasureItem(txt) * 0.5f;
      float newTabPos = TabItems[i].localPosition.x + halfSize;
      // Converts the button centre to a 0-to-1 scroller value; a tab at 300 with halfSize 80 gives
      // 380, and with ContentLength 1500 that is 380/1300 ≈ 0.29.
      float new_value = newTabPos / (TabScroller.ContentLength - TabScroller.VisibleAreaLength);

      if(instant) {
        TabScroller.Value = new_value;
        CuriousUtilities.SetLocalPosX(TabSelection.transform, newTabPos);
        TabSelection.dimensions = new Vector2((halfSize * 2.0f) + tabSpacing, TabSelection.dimensions.y);
        TransitionBG(i, 0.0f);
        FinishTab(i);
      } else {
        // A C# for loop shares one variable across iterations, so the closure needs its own copy
        // of the index.
        int tabIndex = i;

        TransitionBG(tabIndex, 0.5f);

        // The scroller tween's completion is what creates the new panel and clears isLoading.
        DOTween.To(() => {
          return TabScroller.Value;
        }, x => {
          TabScroller.Value = x;
        }, new_value, 0.5f).SetEase(Ease.InQuint).OnComplete(delegate() {
          FinishTab(tabIndex);
        });

        DOTween.To(() => {
          return TabSelection.dimensions;
        }, x => {
          TabSelection.dimensions = x;
        }, new Vector2((halfSize * 2.0f) + tabSpacing, TabSelection.dimensions.y), 0.5f).SetEase(Ease.InQuint);

        TabSelection.transform.DOLocalMoveX(TabItems[i].localPosition.x + halfSize, 0.5f).SetEase(Ease.InQuint);
      }
    }
  }

  /// <summary>
  /// The Missions tab swaps the colours: the camera takes the theme colour and the refresh icon
  /// turns black. Every other tab gets a black camera and a theme-coloured icon.
  /// </summary>
  void TransitionBG(int value, float time) {
    Color cameraTo = Color.black;
    Color refreshTo = SaveManager.ThemeColor;

    switch(Tabs[value]) {
      case "Missions":
        cameraTo = SaveManager.ThemeColor;
        refreshTo = Color.black;

        break;
    }

    Camera cam = GetComponent<Camera>();
    cam.DOColor(cameraTo, time).SetEase(Ease.InQuint);

    DOTween.To(() => {
      return RefreshIcon.color;
    }, x => {
      RefreshIcon.color = x;
    }, refreshTo, time).SetEase(Ease.InQuint);
  }

  /// <summary>
  /// Each panel is placed under PrefabAnchor at y -450, z 15, and gets this manager as a
  /// back-reference.
  /// </summary>
  void FinishTab(int value) {
    isLoading = false;

    string tabName = Tabs[value];
    switch(tabName) {
      case "Missions":
        currentTab = Instantiate(MissionManagerPrefab);
        currentTab.name = "Mission Manager";
        currentTab.transform.SetParent(PrefabAnchor);
        currentTab.transform.localPosition = new Vector3(0, -450.0f, 15);
        currentTab.GetComponent<MissionUIManager>().manager = this;

        // The background sits at z 20, behind the panel, and is created only when none exists.
        if(currentTabBG == null) {
          currentTabBG = Instantiate(MissionBGPrefab);
          currentTabBG.name = "Mission BG";
          currentTabBG.transform.SetParent(PrefabAnchor);
          currentTabBG.transform.localPosition = new Vector3(0, -450.0f, 20);
        }

        break;
      case "Featured":
      case "Newest":
      case "History":
      case "Liked":
      case "Shared":
        currentTab = Instantiate(UploadManagerPrefab);
        currentTab.name = "Upload Manager"; 
        currentTab.transform.SetParent(PrefabAnchor);
        currentTab.transform.localPosition = new Vector3(0, -450.0f, 15);
        currentTab.GetComponent<UploadManager>().manager = this;
        currentTab.GetComponent<UploadManager>().type = tabName;
        break;
      case "Search":
        currentTab = Instantiate(SearchManagerPrefab);
        currentTab.name = "Search Manager";
        currentTab.transform.SetParent(PrefabAnchor);
        currentTab.transform.localPosition = new Vector3(0, -450.0f, 15);
        currentTab.GetComponent<UploadManager>().manager = this;
        currentTab.GetComponent<UploadManager>().type = tabName;
        break;
    }
  }

  public void ToggleSearch() {
    // LoadTab would drop the load, so the current index is left as it is.
    if(isLoading) {
      return;
    }

    if(currentTabIndex != Tabs.Length - 1) {
      currentTabIndex = Tabs.Length - 1;
      LoadTab(currentTabIndex);
    } else {
      if(currentTab != null && currentTab.GetComponent<SearchManager>())
        currentTab.GetComponent<SearchManager>().LoadWindow();
    }
  }

  void SwipeRight() {
    if(isLoading) {
      return;
    }

    if(isDownloading) {
      return;
    }

    if(isInteracting) {
      return;
    }

    if(isScrolling) {
      return;
    }

    // Swipes are blocked while an upload panel is showing a card.
    if(currentTab.GetComponent<UploadManager>() && currentTab.GetComponent<UploadManager>().GetShowingCard()) {
      return;
    }

    if(!tk2dUIManager.Instance.InputEnabled) {
      return;
    }

    // Past the last tab, the index is clamped back and no load starts.
    currentTabIndex++;

    if(currentTabIndex > (Tabs.Length - 1)) {
      currentTabIndex = (Tabs.Length - 1);
    } else {
      LoadTab(currentTabIndex);
    }
  }

  void SwipeLeft() {
    if(isLoading) {
      return;
    }

    if(isDownloading) {
      return;
    }

    if(isInteracting) {
      return;
    }

    if(isScrolling) {
      return;
    }

    if(currentTab.GetComponent<UploadManager>() && currentTab.GetComponent<UploadManager>().GetShowingCard()) {
      return;
    }

    if(!tk2dUIManager.Instance.InputEnabled) {
      return;
    }

    currentTabIndex--;

    if(currentTabIndex < 0) {
      currentTabIndex = 0;
    } else {
      LoadTab(currentTabIndex);
    }
  }

  public void CheckRefresh(float value = 0.0f) {
    // The pull offset is scaled by 0.8 and clamped at -200. A download pins it at -200, unless it
    // is a load-more download. For a value of -150, posY is -120, alpha and scale are 0.6, and the
    // icon turns 2.4 degrees this frame.
    float posY = value * 0.8f;
    if(isDownloading && !isDownloadingMore) {
      posY = -200.0f;
    }

    if(posY <= -200.0f) {
      posY = -200.0f;
    }

    CuriousUtilities.SetLocalPosY(RefreshIcon.transform, posY);

    float alpha = Mathf.Clamp(posY / -200.0f, 0.0f, 1.0f);
    RefreshIcon.color = CuriousUtilities.SetAlpha(RefreshIcon.color, alpha);

    // Rotation is applied again on every call, so at full pull the icon spins 4 degrees per frame.
    float rotateZ = Mathf.Clamp(posY / -50f, 0.0f, 5.0f);
    RefreshIcon.transform.Rotate(0.0f, 0.0f, -rotateZ);

    float scale = Mathf.Clamp(posY / -200f, 0.0f, 1.0f);
    RefreshIcon.transform.localScale = Vector3.one * scale;

    // A reload needs a full pull, a mouse release and no download already running.
    if(!isDownloading && posY <= -200.0f && Input.GetMouseButtonUp(0)) {
      ReloadTab();
    }
  }

  /// <summary>
  /// Calling with 0 each frame hides the icon unless a download keeps it pinned.
  /// </summary>
  void Update() {
    UpdateScroll();
    CheckRefresh();
  }
}
