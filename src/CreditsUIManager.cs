/*
 * Shows a credits screen that builds rich text from a JSON resource, scrolls it on its own after a
 * delay, and returns to the Title scene on back. Handlers are attached in OnEnable and detached in
 * OnDisable, so the persistent UI and the buttons keep no subscribers once the screen is disabled.
 * Update keeps the scroll area's content length matched to the text height and advances the scroll
 * until the user presses the background.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using SimpleJSON;
using System.Linq;

public class CreditsUIManager : MonoBehaviour {

    public tk2dUIItem[] items;

    public tk2dUIScrollableArea scrollableArea;
    public Text CreditsText;

    /// <summary>
    /// Once the scroll background is pressed, this stays false, because nothing sets it back to
    /// true.
    /// </summary>
    bool canScroll = true;
    float scrollSpeed = 0.05f;
    /// <summary>
    /// Seconds left before auto-scroll begins. It counts down in Update only while scrolling is
    /// allowed.
    /// </summary>
    float scrollDelay = 5f;
  
    void OnEnable()
    {
        PersistantUI.instance.OnAndroidBack += HandleBack;
        scrollableArea.backgroundUIItem.OnDownUIItem += HandleScroll;
        foreach (tk2dUIItem item in items)
        {
            item.OnClickUIItem += HandleClick;
            item.OnDownUIItem += HandleDown;
            item.OnReleaseUIItem += HandleRelease;
        }
    }
    void OnDisable()
    {
        PersistantUI.instance.OnAndroidBack -= HandleBack;
        scrollableArea.backgroundUIItem.OnDownUIItem -= HandleScroll;
        foreach (tk2dUIItem item in items)
        {
            item.OnClickUIItem -= HandleClick;
            item.OnDownUIItem -= HandleDown;
            item.OnReleaseUIItem -= HandleRelease;
        }
    }
    void Start()
    {
        Camera cam = GetComponent<Camera>();
      
        cam.backgroundColor = SaveManager.ThemeColor;
        GenerateCredits();
    }
    void HandleBack()
    {
        CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All);
        PersistantUI.instance.LoadScene("Title");
    }
    void HandleScroll(tk2dUIItem item)
    {
        canScroll = false;
    }
    void HandleClick(tk2dUIItem item)
    {
        switch (item.name)
        {
            case "BackButton":
                {
                    HandleBack();
                    break;
                }
           
        }
    }
    void HandleDown(tk2dUIItem item)
    {
        DOTween.Kill(item.transform, false);
        item.transform.localScale = Vector3.one * 0.8f;
    }
    void HandleRelease(tk2dUIItem item)
    {
        DOTween.Kill(item.transform, false);
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
    }
    void Update()
    {
        // When the text height changes, for example after GenerateCredits fills the text, the
        // content length is updated and scrolling restarts from the top.
        if(scrollableArea.ContentLength != CreditsText.GetComponent<RectTransform>().sizeDelta.y)
        {
            scrollableArea.ContentLength = CreditsText.GetComponent<RectTransform>().sizeDelta.y;
            scrollableArea.Value = 0;
        }

        if (canScroll)
        {
            if(scrollDelay <= 0)
            {
                // The scroll value grows by 0.05 per second of frame time.
                scrollableArea.Value += Time.deltaTime * scrollSpeed;
            }
            else
            {
                scrollDelay -= Time.deltaTime;
            }
           
        }
    }
    void GenerateCredits()
    {
        TextAsset textAsset = Resources.Load<TextAsset>("credits");
        JSONClass creditsJson = JSON.Parse(textAsset.text) as JSONClass;
        string textString = string.Empty;
        // Each top-level key becomes a bold heading, then one line per child value, then a blank
        // line. A key with two entries gives a heading, two lines and a gap.
        foreach (string key in creditsJson.GetChilds().Keys)
        {
            textString += "<b>" + key + "</b>";
            
            foreach (JSONNode node in creditsJson[key].Childs)
            {
                textString += "\n" + node.Value;
            }
            textString += "\n\n";
        }
        CreditsText.text = textString;
    }
}
