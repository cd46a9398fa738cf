using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

/// <summary>
/// Shop popup with three tabs: BlopButton (forms and decals bought with drops and equipped),
/// MakeButton (mechanic stock bought with drops) and SupplyButton (in-app key packs). Setup must
/// be called after instantiation.
/// </summary>
public class ShopDialogManager : MonoBehaviour
{
    public tk2dUIItem[] items;
    public tk2dUIScrollableArea scrollArea;
    public PainterDialog painterDialog;
    public GameObject FormItemPrefab;
    public GameObject DecalItemPrefab;
    public GameObject MakeItemPrefab;
    public GameObject SupplyItemPrefab;

    private GenerateEditor editorManager;
    private string currentTab;
    private string purchasedProductID;
    private List<GameObject> menuItems = new List<GameObject>();

    public void Setup(string tab, GenerateEditor _editorManager, float scroll)
    {
        CuriousSound.instance.PlaySound("open-window-box", CuriousSoundSFX.All);

        tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
        fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight() + PersistantUI.instance.FindOffset() * 2);

        editorManager = _editorManager;

        ShowTab(tab, scroll);

        // The tutorial is marked seen before the hints play, so it shows only once.
        if (!SaveManager.CheckTutorialSeen("shop-intro"))
        {
            SaveManager.AddTutorialSeen("shop-intro");
            List<AnimationQueue> queue = new List<AnimationQueue>
            {
                new HandAnimationQueue("shop-1", items[0].transform, Vector3.zero, Vector3.zero, 0, 0, -25, true),
                new HandAnimationQueue("shop-2", items[1].transform, Vector3.zero, Vector3.zero, 0, 0, -25, true),
                new HandAnimationQueue("shop-3", items[2].transform, Vector3.zero, Vector3.zero, 0, 0, -25, true)
            };
            LazloController.instance.PlayAnimationQueue(queue);
        }
    }

    void OnEnable()
    {
        PersistantUI.instance.OnAndroidBack += HandleBack;
        Billing.DidFinishProductPurchaseEvent += HandleProductPurchased;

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
        Billing.DidFinishProductPurchaseEvent -= HandleProductPurchased;

        foreach (tk2dUIItem item in items)
        {
            item.OnDownUIItem -= HandleDown;
            item.OnUpUIItem -= HandleUp;
            item.OnClickUIItem -= HandleClick;
        }
    }

    #region Tabs
    void ShowTab(string tab, float scroll)
    {
        CuriousSound.instance.PlaySound("shop-menu-slide", CuriousSoundSFX.All);

        currentTab = tab;
        RemoveOldContent();

        painterDialog.gameObject.SetActive(tab == "BlopButton");

        switch (tab)
        {
            case "BlopButton":
                painterDialog.Setup();
                foreach (KeyValuePair<string, JSONNode> child in SaveManager.GetJSONData("Forms").GetChilds())
                {
                    FormMenuItem form = AddMenuItem(FormItemPrefab, "FormItem").GetComponent<FormMenuItem>();
                    form.Form = child.Key;
                    form.Cost = child.Value["cost"].AsInt;
                    UpdateMenuItem(form);
                    MarkViewed(form.transform, child.Key, form.Locked);
                }
                foreach (KeyValuePair<string, JSONNode> child in SaveManager.GetJSONData("Decals").GetChilds())
                {
                    DecalMenuItem decal = AddMenuItem(DecalItemPrefab, "DecalItem").GetComponent<DecalMenuItem>();
                    decal.Decal = child.Key;
                    decal.Cost = child.Value["cost"].AsInt;
                    UpdateMenuItem(decal);
                    MarkViewed(decal.transform, child.Key, decal.Locked);
                }
                break;

            case "MakeButton":
                foreach (KeyValuePair<string, JSONNode> child in SaveManager.GetJSONData("Mechanics").GetChilds())
                {
                    MakeMenuItem make = AddMenuItem(MakeItemPrefab, "MakeItem").GetComponent<MakeMenuItem>();
                    make.Mechanic = child.Value["block"].AsInt;
                    make.Cost = child.Value["cost"].AsInt;
                    make.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite(child.Key);
                    UpdateMenuItem(make);
                    MarkViewed(make.transform, child.Key, make.Locked);
                }
                break;

            case "SupplyButton":
                foreach (KeyValuePair<string, JSONNode> child in SaveManager.GetJSONData("Supply").GetChilds())
                {
                    SupplyMenuItem supply = AddMenuItem(SupplyItemPrefab, "SupplyItem").GetComponent<SupplyMenuItem>();
                    supply.Supply = child.Key;
                    supply.ProductID = child.Value["productid"].Value;
                    supply.Value = child.Value["keys"].AsInt;
                    supply.Cost = child.Value["cost"].AsInt;
                    supply.Product = new BillingProduct { Name = child.Key, ProductIdentifier = supply.ProductID, IsConsumable = true };
                    supply.transform.Find("Value").GetComponent<Text>().text = supply.Value.ToString("N0");
                    // Cost is the price in cents.
                    supply.transform.Find("CostIcon/Cost").GetComponent<Text>().text = (supply.Cost / 100f).ToString("$0.00");
                }
                break;
        }

        // Four items a row, each row 449 units tall.
        scrollArea.ContentLength = Mathf.Ceil(menuItems.Count / 4f) * 449f;
        scrollArea.Value = scroll;
    }

    void RemoveOldContent()
    {
        foreach (GameObject obj in menuItems)
        {
            Destroy(obj);
        }
        menuItems.Clear();
    }

    GameObject AddMenuItem(GameObject prefab, string itemName)
    {
        int col = menuItems.Count % 4;
        int row = menuItems.Count / 4;

        GameObject obj = Instantiate(prefab);
        obj.name = itemName;
        obj.transform.SetParent(scrollArea.contentContainer.transform);
        obj.transform.localPosition = new Vector3(-468 + 306 * col, 575 - 449 * row);
        obj.transform.localScale = Vector3.zero;
        obj.transform.DOScale(Vector3.one, .25f).SetEase(Ease.OutCubic);

        // Menu items are made here and go away with their objects, so they are not unhooked.
        tk2dUIItem uiItem = obj.GetComponent<tk2dUIItem>();
        uiItem.OnDownUIItem += HandleDown;
        uiItem.OnUpUIItem += HandleUp;
        uiItem.OnClickUIItem += HandleClick;

        menuItems.Add(obj);
        return obj;
    }

    /// <summary>
    /// Shows NEW! over an unlocked item the first time it is seen.
    /// </summary>
    void MarkViewed(Transform item, string key, bool locked)
    {
        item.Find("New").gameObject.SetActive(!locked && !SaveManager.GetShopItemViewed(key));

        if (!locked)
        {
            SaveManager.AddShopItemViewed(key);
        }
    }
    #endregion

    #region Menu Items
    void UpdateMenuItem(FormMenuItem menuItem)
    {
        int level = SaveManager.GetJSONData("Forms")[menuItem.Form]["level"].AsInt;
        menuItem.Purchased = SaveManager.PurchasedForms.Contains(menuItem.Form);
        menuItem.Locked = !menuItem.Purchased && SaveManager.Level < level;
        menuItem.Equipped = SaveManager.Form == menuItem.Form;

        SetItemState(menuItem.transform, menuItem.Locked, menuItem.Purchased, menuItem.Equipped, menuItem.Cost, level);
    }

    void UpdateMenuItem(DecalMenuItem menuItem)
    {
        int level = SaveManager.GetJSONData("Decals")[menuItem.Decal]["level"].AsInt;
        menuItem.Purchased = SaveManager.PurchasedDecals.Contains(menuItem.Decal);
        menuItem.Locked = !menuItem.Purchased && SaveManager.Level < level;
        menuItem.Equipped = SaveManager.Decal == menuItem.Decal;

        SetItemState(menuItem.transform, menuItem.Locked, menuItem.Purchased, menuItem.Equipped, menuItem.Cost, level);
    }

    void UpdateMenuItem(MakeMenuItem menuItem)
    {
        int level = SaveManager.GetJSONMechanicLevel(menuItem.Mechanic);
        menuItem.Locked = SaveManager.Level < level;

        SetItemState(menuItem.transform, menuItem.Locked, false, false, menuItem.Cost, level);
        menuItem.transform.Find("Counter/Text").GetComponent<Text>().text = SaveManager.Blocks[menuItem.Mechanic].ToString();
    }

    void SetItemState(Transform item, bool locked, bool purchased, bool equipped, int cost, int level)
    {
        item.Find("Lock").gameObject.SetActive(locked);
        item.Find("CheckIcon").gameObject.SetActive(equipped);
        item.Find("CostIcon").gameObject.SetActive(!locked && !purchased);
        item.Find("CostIcon/Cost").GetComponent<Text>().text = cost.ToString("N0");

        // A locked item shows the level it unlocks at.
        Text levelText = item.Find("Level").GetComponent<Text>();
        levelText.gameObject.SetActive(locked);
        levelText.text = "lv." + level.ToString("00");
    }

    void UpdateMenuItems()
    {
        foreach (GameObject obj in menuItems)
        {
            if (obj.GetComponent<FormMenuItem>() != null) UpdateMenuItem(obj.GetComponent<FormMenuItem>());
            if (obj.GetComponent<DecalMenuItem>() != null) UpdateMenuItem(obj.GetComponent<DecalMenuItem>());
            if (obj.GetComponent<MakeMenuItem>() != null) UpdateMenuItem(obj.GetComponent<MakeMenuItem>());
        }
    }
    #endregion

    #region Equip
    void UpdateForm(string form)
    {
        JSONClass json = new JSONClass();
        json["form"] = form;
        foreach (string item in SaveManager.PurchasedForms)
        {
            json["purchasedforms"][-1] = item;
        }
        if (!SaveManager.PurchasedForms.Contains(form))
        {
            json["purchasedforms"][-1] = form;
        }
        SaveManager.UpdateGameForm(json);
    }

    void UpdateDecal(string decal)
    {
        JSONClass json = new JSONClass();
        json["decal"] = decal;
        foreach (string item in SaveManager.PurchasedDecals)
        {
            json["purchaseddecals"][-1] = item;
        }
        if (!SaveManager.PurchasedDecals.Contains(decal))
        {
            json["purchaseddecals"][-1] = decal;
        }
        SaveManager.UpdateGameDecal(json);
    }

    void UpdateBlocks(int block)
    {
        int amount = 0;
        foreach (KeyValuePair<string, JSONNode> child in SaveManager.GetJSONData("Mechanics").GetChilds())
        {
            if (child.Value["block"].AsInt == block)
            {
                amount = child.Value["amount"].AsInt;
            }
        }

        JSONClass json = new JSONClass();
        JSONClass blockJSON = new JSONClass();
        blockJSON["type"].AsInt = block;
        blockJSON["amount"].AsInt = SaveManager.Blocks[block] + amount;
        json["blocks"].Add(block.ToString(), blockJSON);
        SaveManager.UpdateGameBlocks(json);
    }

    /// <summary>
    /// Saves, redraws the items and the preview, and refreshes the editor the shop was opened from.
    /// </summary>
    void ChangeComplete()
    {
        SaveManager.SaveGame();
        UpdateMenuItems();

        if (currentTab == "BlopButton")
        {
            painterDialog.Setup();
        }

        if (editorManager != null)
        {
            editorManager.Manager.UpdateMechanicCount(editorManager.Manager.CheckMechanic());
            editorManager.UpdatePainters();
        }
    }
    #endregion

    #region Purchase
    void Purchase(string type, string item, int cost, Transform menuItem)
    {
        CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);

        // Input stays off until the server answers.
        tk2dUIManager.Instance.InputEnabled = false;

        NetworkManager.instance.OnPurchaseSuccess += HandlePurchaseSuccess;
        NetworkManager.instance.OnPurchaseFailed += HandlePurchaseFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.Purchase(type, item, cost, menuItem));
    }

    void UnsubscribePurchase()
    {
        NetworkManager.instance.OnPurchaseSuccess -= HandlePurchaseSuccess;
        NetworkManager.instance.OnPurchaseFailed -= HandlePurchaseFailed;
    }

    void HandlePurchaseSuccess(JSONNode response, int cost, Transform menuItem)
    {
        UnsubscribePurchase();
        tk2dUIManager.Instance.InputEnabled = true;

        // Drops come from the server, not from a local subtraction.
        SaveManager.Drops = response["userdata"]["currency_drops"].AsInt;
        PersistantUI.instance.AddSpendDropQueue();

        string item = string.Empty;
        if (menuItem.GetComponent<FormMenuItem>() != null)
        {
            item = menuItem.GetComponent<FormMenuItem>().Form;
            UpdateForm(item);
        }
        if (menuItem.GetComponent<DecalMenuItem>() != null)
        {
            item = menuItem.GetComponent<DecalMenuItem>().Decal;
            UpdateDecal(item);
        }
        if (menuItem.GetComponent<MakeMenuItem>() != null)
        {
            item = menuItem.GetComponent<MakeMenuItem>().Mechanic.ToString();
            UpdateBlocks(menuItem.GetComponent<MakeMenuItem>().Mechanic);
        }

        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Purchased Item", new Dictionary<string, object>()
            {
                {"Item", item},
                {"Cost", cost}
            });
        }

        ChangeComplete();
    }

    void HandlePurchaseFailed(string error, Transform menuItem)
    {
        UnsubscribePurchase();
        tk2dUIManager.Instance.InputEnabled = true;

        CuriousSound.instance.PlaySound("no-block-type-error", CuriousSoundSFX.All);
        menuItem.DOKill();
        menuItem.localScale = Vector3.one;
        menuItem.DOScale(Vector3.one * 0.9f, 0.15f).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo);
    }

    void HandleProductPurchased(BillingTransaction transaction)
    {
        if (transaction.TransactionState != eBillingTransactionState.PURCHASED)
        {
            return;
        }

        tk2dUIManager.Instance.InputEnabled = false;
        purchasedProductID = transaction.ProductIdentifier;

        NetworkManager.instance.OnValidatePurchaseSuccess += HandleValidateSuccess;
        NetworkManager.instance.OnValidatePurchaseFailed += HandleValidateFailed;

#if UNITY_IOS
        string platform = "ios";
#else
        string platform = "android";
#endif
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.ValidatePurchase(platform, purchasedProductID, transaction.TransactionReceipt));
    }

    void UnsubscribeValidate()
    {
        NetworkManager.instance.OnValidatePurchaseSuccess -= HandleValidateSuccess;
        NetworkManager.instance.OnValidatePurchaseFailed -= HandleValidateFailed;
    }

    void HandleValidateSuccess(JSONNode response)
    {
        UnsubscribeValidate();

        // A valid purchase is paid out like any reward, under its product id.
        NetworkManager.instance.OnRewardSuccess += HandleRewardSuccess;
        NetworkManager.instance.OnRewardFailed += HandleRewardFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.Reward(purchasedProductID));
    }

    void HandleValidateFailed(string error)
    {
        UnsubscribeValidate();
        tk2dUIManager.Instance.InputEnabled = true;
    }

    void UnsubscribeReward()
    {
        NetworkManager.instance.OnRewardSuccess -= HandleRewardSuccess;
        NetworkManager.instance.OnRewardFailed -= HandleRewardFailed;
    }

    void HandleRewardSuccess(JSONNode response, string rewardid)
    {
        UnsubscribeReward();
        tk2dUIManager.Instance.InputEnabled = true;

        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Purchased IAP", new Dictionary<string, object>()
            {
                {"Reward ID", rewardid}
            });
        }

        int oldLevel = SaveManager.Level;
        int oldXP = SaveManager.XP;

        SaveManager.Level = response["userdata"]["level"].AsInt;
        SaveManager.XP = response["userdata"]["xp"].AsInt;
        SaveManager.Drops = response["userdata"]["currency_drops"].AsInt;
        SaveManager.Keys = response["userdata"]["currency_keys"].AsInt;
        SaveManager.UpdateProfileAchievements();

        if (response["dropreward"].AsInt > 0)
        {
            PersistantUI.instance.AddEarnDropQueue(response["dropreward"].AsInt, oldLevel, oldXP);
        }

        if (response["keyreward"].AsInt > 0)
        {
            PersistantUI.instance.AddEarnKeyQueue(response["keyreward"].AsInt);
        }
    }

    void HandleRewardFailed(string error)
    {
        UnsubscribeReward();
        tk2dUIManager.Instance.InputEnabled = true;
    }
    #endregion

    #region Input
    void HandleClick(tk2dUIItem item)
    {
        switch (item.name)
        {
            case "CloseButton":
                HandleBack();
                break;

            case "BlopButton":
            case "MakeButton":
            case "SupplyButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                ShowTab(item.name, 0);
                break;

            case "FormItem":
                FormMenuItem form = item.GetComponent<FormMenuItem>();
                if (form.Locked)
                {
                    CuriousSound.instance.PlaySound("no-block-type-error", CuriousSoundSFX.All);
                }
                else if (form.Purchased)
                {
                    CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                    UpdateForm(form.Form);
                    ChangeComplete();
                }
                else
                {
                    Purchase("form", form.Form, form.Cost, form.transform);
                }
                break;

            case "DecalItem":
                DecalMenuItem decal = item.GetComponent<DecalMenuItem>();
                if (decal.Locked)
                {
                    CuriousSound.instance.PlaySound("no-block-type-error", CuriousSoundSFX.All);
                }
                else if (decal.Purchased)
                {
                    CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                    UpdateDecal(decal.Decal);
                    ChangeComplete();
                }
                else
                {
                    Purchase("decal", decal.Decal, decal.Cost, decal.transform);
                }
                break;

            case "MakeItem":
                MakeMenuItem make = item.GetComponent<MakeMenuItem>();
                if (make.Locked)
                {
                    CuriousSound.instance.PlaySound("no-block-type-error", CuriousSoundSFX.All);
                }
                else
                {
                    Purchase("mechanic", make.Mechanic.ToString(), make.Cost, make.transform);
                }
                break;

            case "SupplyItem":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                // The store answers through DidFinishProductPurchaseEvent, if ever.
                NPBinding.Billing.BuyProduct(item.GetComponent<SupplyMenuItem>().Product);
                break;
        }
    }

    void HandleDown(tk2dUIItem item)
    {
        item.transform.DOKill();
        item.transform.localScale = Vector3.one * .9f;
    }

    void HandleUp(tk2dUIItem item)
    {
        item.transform.DOKill();
        item.transform.DOScale(Vector3.one * 1f, .25f).SetEase(Ease.OutBack, 5);
    }

    void HandleBack()
    {
        CuriousSound.instance.PlaySound("close-window-box", CuriousSoundSFX.All);

        SaveManager.SaveGame();

        // Unhooked before the close tween, so no tap or back press reaches the closing dialog.
        OnDisable();

        transform.Find("Dialog").DOScale(Vector3.one * .5f, .25f).SetEase(Ease.InBack).OnComplete(DestroySelf);
    }

    void DestroySelf()
    {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
    #endregion
}
