/*
 * Saves the game and shows the logged-in username when the screen starts. While enabled, it gives
 * every tk2d item in items a press-and-bounce feel: pressing snaps the item to 0.8 scale, and
 * releasing tweens it back to 1 with an overshooting ease. A click on an item named BackButton,
 * like the Android back event, plays a click sound and loads the Title scene, while other clicks
 * only get the scale effect.
 */
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MakeUIManager : MonoBehaviour
{
    // Components
    public tk2dUIItem[]						items;
    public UnityEngine.UI.Text userText;

    private void Start()
    {
        SaveManager.SaveGame();

        userText.text = NetworkManager.loggedInUsername;
    }

    private void OnEnable()
    {
        PersistantUI.instance.OnAndroidBack += HandleBack;

        foreach (tk2dUIItem item in items)
        {
            item.OnClickUIItem 					+= HandleClick;
            item.OnDownUIItem 					+= HandleDown;
            item.OnReleaseUIItem 				+= HandleRelease;
        }
    }

    /// <summary>
    /// Removes exactly what OnEnable added, so disabling and re-enabling the object leaves one copy
    /// of each handler.
    /// </summary>
    private void OnDisable()
    {
        PersistantUI.instance.OnAndroidBack -= HandleBack;

        foreach (tk2dUIItem item in items)
        {
            item.OnClickUIItem 					-= HandleClick;
            item.OnDownUIItem 					-= HandleDown;
            item.OnReleaseUIItem 				-= HandleRelease;
        }
    }

    private void HandleBack()
    {
        CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All, 1f, 1f);

        PersistantUI.instance.LoadScene("Title");
    }

    private void HandleClick(tk2dUIItem item)
    {
        switch (item.name)
        {
            case "BackButton":      HandleBack();                                       break;
        }
    }

    private void HandleDown(tk2dUIItem item)
    {
        DOTween.Kill(item.transform);
        item.transform.localScale = Vector3.one * 0.8f;
    }
        
    private void HandleRelease(tk2dUIItem item)
    {   
        DOTween.Kill(item.transform);
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
    }
}
