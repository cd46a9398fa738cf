/*
 * Runs a settings dialog that sizes its backdrop to the persistent UI and places its title and
 * stripe by login state. It then fills a scroll area with one tile per theme color, over several
 * frames. Clicks on the fixed items (hooked in OnEnable) and on the generated tiles (hooked as
 * they are created) all reach HandleDown, HandleUp and HandleClick, which pick an action by object
 * name. Choosing a tile sets the theme color, retints every TintObject and refreshes each tile's
 * checkmark. Closing, logging out or migrating unhooks the handlers, shrinks the dialog, then
 * destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

public class SettingsDialogManager : MonoBehaviour
{

    /// <summary>
    /// Fixed buttons; HandleClick routes them by GameObject name, so their names must match its
    /// cases.
    /// </summary>
    public tk2dUIItem[] items;
    public GameObject MenuItemPrefab;
    public tk2dUIScrollableArea scrollArea;

    void Start()
    {
        CuriousSound.instance.PlaySound("open-window-box");


        //apply persistent ui height
        tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
        // The backdrop's height is the persistent UI height plus twice its offset, so it reaches
        // past that height by the offset at both ends; the width is kept.
        fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight() + PersistantUI.instance.FindOffset() * 2);


        //set positions depending on registered or not
        Transform title = transform.Find("Dialog/Title");
        Transform stripe = transform.Find("Dialog/MenuStripe");
        Transform migrateButton = transform.Find("Dialog/MigrateButton");
        // A logged-in email hides the migrate button and lowers the title and stripe (925/575); a
        // guest gets the button, with the title and stripe higher (970/670).
        if (!string.IsNullOrEmpty(NetworkManager.loggedInEmail))
        {
            title.SetLocalPosY(925);
            stripe.SetLocalPosY(575);
            migrateButton.gameObject.SetActive(false);
        }
        else
        {
            title.SetLocalPosY(970);
            stripe.SetLocalPosY(670);
            migrateButton.gameObject.SetActive(true);
        }

        //set logged in text


        transform.Find("Dialog/MenuStripe/Text").GetComponent<Text>().text = NetworkManager.loggedInUsername;

        // Runs as a coroutine so tiles appear one per frame instead of all in one frame.
        StartCoroutine(CreateThemeMenu());
    }

    void RemoveOldContent()
    {
        foreach (Transform child in scrollArea.contentContainer.transform)
        {
            Destroy(child.gameObject);
        }
    }

    IEnumerator CreateThemeMenu()
    {
        CuriousSound.instance.PlaySound("shop-menu-slide");

        RemoveOldContent();

        float startX = -468;
        float startY = 575;
        float offsetX = 306;
        float offsetY = -449;
        int row = 0;
        int col = 0;

        // Four tiles fit in a row and each row is 449 units tall; for 8 colors this gives 8 * 449
        // / 4 = 898, which is two rows.
        scrollArea.ContentLength = Mathf.Abs(SaveManager.ThemeColors.Length * offsetY / 4);
        scrollArea.Value = 0;

        foreach (Color color in SaveManager.ThemeColors)
        {
            GameObject obj = Instantiate(MenuItemPrefab);
            obj.name = "MenuItem";
            obj.transform.SetParent(scrollArea.contentContainer.transform);
            // Columns 0 to 3 sit at x -468, -162, 144 and 450, and row r sits at y 575 - 449r; the
            // fifth color lands at col 0, row 1, which is (-468, 126).
            obj.transform.localPosition = new Vector3(startX + offsetX * col, startY + offsetY * row);

            // Each tile starts at zero scale and pops to full size in 0.25 s.
            obj.transform.localScale = Vector3.zero;
            obj.transform.DOScale(Vector3.one, .25f).SetEase(Ease.OutCubic);

            tk2dUIItem uiItem = obj.GetComponent<tk2dUIItem>();
            // Tiles use the same handlers as the fixed buttons; the name "MenuItem" set above is
            // what routes their clicks.
            uiItem.OnDownUIItem += HandleDown;
            uiItem.OnUpUIItem += HandleUp;
            uiItem.OnClickUIItem += HandleClick;

            ThemeMenuItem menuItem = obj.GetComponent<ThemeMenuItem>();
            menuItem.Color = color;
            // Every tile is unlocked here, so the lock and cost parts stay hidden while the icon
            // and check show.
            menuItem.Locked = false;

            UpdateMenuItem(menuItem);

            col++;

            if (col >= 4)
            {
                col = 0;
                row++;
            }

            // Waits one frame after each tile.
            yield return null;
        }
    }

    void UpdateEquipped(Color c)
    {
        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Changed Theme Color", new Dictionary<string, object>()
            {
                {"Color", c.ToString() }
            });
        }

        // Achievement progress counts only when the color really changes, so this check must come
        // before the assignment below.
        if (SaveManager.ThemeColor != c)
        {
            SaveManager.UpdateAchievement("achievement19", 1);
        }

        SaveManager.ThemeColor = c;

        // Retints every TintObject in the scene so it picks up the new theme color.
        foreach (TintObject tint in FindObjectsOfType<TintObject>())
        {
            tint.Tint();
        }

        UpdateMenuItems();
    }

    void UpdateMenuItem(ThemeMenuItem menuItem)
    {
        // A tile counts as equipped when its color equals the current theme color.
        menuItem.Equipped = menuItem.Color == SaveManager.ThemeColor;

        tk2dSprite check = menuItem.transform.Find("CheckIcon").GetComponent<tk2dSprite>();
        tk2dSprite lockIcon = menuItem.transform.Find("Lock").GetComponent<tk2dSprite>();
        tk2dSprite icon = menuItem.transform.Find("Icon").GetComponent<tk2dSprite>();
        tk2dSprite costIcon = menuItem.transform.Find("CostIcon").GetComponent<tk2dSprite>();
        Text cost = menuItem.transform.Find("CostIcon/Cost").GetComponent<Text>();

        icon.gameObject.SetActive(!menuItem.Locked);
        lockIcon.gameObject.SetActive(menuItem.Locked);
        check.gameObject.SetActive(!menuItem.Locked);
        costIcon.gameObject.SetActive(menuItem.Locked);
        cost.gameObject.SetActive(menuItem.Locked);

        icon.color = menuItem.Color;

        // The equipped tile's check takes the theme tint; the rest show a fixed grey (113, 113,
        // 113).
        if (menuItem.Equipped)
        {
            check.GetComponent<TintObject>().enabled = true;
            check.GetComponent<TintObject>().Tint();
        }
        else
        {
            check.GetComponent<TintObject>().enabled = false;
            check.color = CuriousUtilities.GetRGBColor(113, 113, 113, 1);
        }
    }

    void UpdateMenuItems()
    {
        foreach (ThemeMenuItem menuItem in scrollArea.contentContainer.GetComponentsInChildren<ThemeMenuItem>())
        {
            UpdateMenuItem(menuItem);
        }
    }

    void OnEnable()
    {
        // The Android back action goes to HandleBack only while this dialog is enabled.
        PersistantUI.instance.OnAndroidBack += HandleBack;

        foreach (tk2dUIItem item in items)
        {
            item.OnDownUIItem += HandleDown;
            item.OnUpUIItem += HandleUp;
            item.OnClickUIItem += HandleClick;
        }
    }

    void OnDisable()
    {
        PersistantUI.instance.OnAndroidBack -= HandleBack;

        foreach (tk2dUIItem item in items)
        {
            item.OnDownUIItem -= HandleDown;
            item.OnUpUIItem -= HandleUp;
            item.OnClickUIItem -= HandleClick;
        }
    }

    void HideDialog()
    {
        // Unhooks input at once so nothing is handled during the shrink; removing a handler that
        // was never added does nothing in C#, so a later OnDisable call is harmless.
        OnDisable();

        // Shrinks the dialog to half size over 0.25 s, and DestroySelf runs when that finishes.
        transform.Find("Dialog").DOScale(Vector3.one * .5f, .25f).SetEase(Ease.InBack).OnComplete(DestroySelf);
    }

    void HandleDown(tk2dUIItem item)
    {
        // Stops any scale tween that is still running, so the press scale isn't overwritten; tiles
        // and the migrate button press to 0.9, other items to 0.8.
        item.transform.DOKill();
        item.transform.localScale = Vector3.one * .8f;

        if (item.name == "MenuItem" || item.name == "MigrateButton")
        {
            item.transform.localScale = Vector3.one * .9f;
        }
    }

    void HandleBack()
    {
        CuriousSound.instance.PlaySound("close-window-box");

        // Saves the game before the dialog closes.
        SaveManager.SaveGame();

        HideDialog();
    }

    void CheckLogout()
    {
        // A registered user has the saved login cleared and the game saved, then the Login scene
        // loads; a guest gets a confirmation dialog instead.
        if (!string.IsNullOrEmpty(NetworkManager.loggedInEmail))
        {
            if (AnalyticsManager.instance != null)
            {
                AnalyticsManager.instance.TagEvent("Logged Out");

            }
            SaveManager.ResetLoginSaved();
            SaveManager.SaveGame();
            HideDialog();
            PersistantUI.instance.LoadScene("Login");
        }
        else
        {
            if (AnalyticsManager.instance != null)
            {
                AnalyticsManager.instance.TagEvent("Logged Out Guest");

            }
            HideDialog();
            PersistantUI.instance.ShowConfirmDialog("logout-header", "logout-message", PersistantUI.instance.OnConfirmLogout);
        }
    }

    void HandleClick(tk2dUIItem item)
    {
        // Items are matched by GameObject name; a name with no case does nothing.
        switch (item.name)
        {
            case "CloseButton":
                HandleBack();
                break;
            case "LogoutButton":
                CuriousSound.instance.PlaySound("click-2");

                CheckLogout();
                break;
            case "MenuItem":
                CuriousSound.instance.PlaySound("click-1");

                UpdateEquipped(item.GetComponent<ThemeMenuItem>().Color);
                break;
            case "MigrateButton":
                CuriousSound.instance.PlaySound("click-2");
                if (AnalyticsManager.instance != null)
                {
                    AnalyticsManager.instance.TagEvent("Clicked Migrate Button");
                }

                SaveManager.SaveGame();
                HideDialog();
                PersistantUI.instance.LoadScene("Migrate");
                break;

        }
    }

    void HandleUp(tk2dUIItem item)
    {
        item.transform.DOKill();
        // On release the item tweens back to full size with an OutBack overshoot of 5.
        item.transform.DOScale(Vector3.one * 1f, .25f).SetEase(Ease.OutBack, 5);
    }

    void DestroySelf()
    {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
}
