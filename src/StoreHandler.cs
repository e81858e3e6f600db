/*
 * Runs the in-game store screen: it switches between crate, energy, coin, bucks, VIP and bundle
 * pages and fills pre-placed buttons from static shop data tables. Store purchases go through
 * GlobalStoreManager, and in-game currency purchases go through PlayFab cloud script calls. Those
 * calls raise a loading overlay that their callbacks clear. A watch-an-ad energy button keeps a
 * persisted timer and counter through UtilityTimes. Update polls that state every frame to show a
 * countdown and to re-arm the button. Static callbacks reach the live component through instance,
 * so Awake must have run first.
 */
using Firebase.Analytics;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;

public class StoreHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static callbacks ActivePopUpStoreInApp and StartVideo dereference it, so
    /// they need an awake StoreHandler in the scene.
    /// </summary>
    public static StoreHandler instance;
    /// <summary>
    /// Read by OnEnable to pick the page shown when the store opens. Because it is static, setting
    /// it before enabling the store chooses the page. Its default is Crate, the first value (0).
    /// </summary>
    public static StorePage landingPage;
    /// <summary>
    /// Values are cast to int for the CreateListShopItems switch and as indices into
    /// NavigationButtonList in ChangeColor. For every page except Vips, the value order must match
    /// the order of the navigation buttons.
    /// </summary>
    public enum StorePage
    {
        Crate,
        Energy,
        Coins,
        Bucks,
        Vips,
        Bundles
    }
    #region vars
    public GameObject pnlStore;
    public GameObject pnlVip;
    public GameObject btnVip;
    public GameObject pnlPopUpStore;
    public GameObject pnlPopUpStoreRider;
    public GameObject pnlPopUpVipPoints;
    public GameObject pnlPopUpVipLevelUp;
    public GameObject popUpVipPointsPnl;
    /// <summary>
    /// ChangeColor swaps these two sprites to mark the selected navigation button.
    /// </summary>
    public Sprite pressedButtonSprite;
    public Sprite disabledButtonSprite;

    public GameObject CoinPanel;
    /// <summary>
    /// BtnsBuyCurrencyCreate fills these in the order the C1 rows appear in CreditShopData. The
    /// list needs at least as many entries as there are C1 rows, or indexing throws.
    /// </summary>
    public List<GameObject> CoinBtnList;

    public GameObject BucksPanel;
    public List<GameObject> BucksBtnList;

    public GameObject EnergyPanel;
    /// <summary>
    /// CreateBtnsEnergy pairs each button with one EnergyShopData row by position, so it needs one
    /// entry per row.
    /// </summary>
    public List<GameObject> EnergyBtnList;

    public CrateStoreHandler crateStore;

    public BundleStoreHandler bundleStore;
    
    public List<GameObject> NavigationButtonList;
    #endregion

    #region localvars
    /// <summary>
    /// Index of the currently highlighted navigation button. It starts at 0, which is Crate.
    /// </summary>
    private int lastButtonPressed = 0;
    #endregion

    void Awake() {
        instance = this;
    }

    #region codeFromStorehandler
    /// <summary>
    /// Runs every time the store is shown. It hides the VIP panel and every popup, then opens
    /// landingPage, which also plays the click sound and sets the highlight.
    /// </summary>
    void OnEnable()
    {
        pnlVip.SetActive(false);
        pnlPopUpStore.SetActive(false);
        pnlPopUpStoreRider.SetActive(false);
        pnlPopUpVipPoints.SetActive(false);
        pnlPopUpVipLevelUp.SetActive(false);
        CreateListShopItems((int)landingPage);
    }
    #endregion codeFromStoreHandler

    #region energyCdFromStoreHandler

    /// <summary>
    /// Captured from the video row by CreateBtnsEnergy. They stay null until the energy page has
    /// been built once, and until then Update does nothing.
    /// </summary>
    UITextLocalized energyCdText;
    Button energyBtn;

    /// <summary>
    /// Label for the video row, restored by Update once the cooldown ends.
    /// </summary>
    static string energyCdDoneText;
    /// <summary>
    /// Number of ads watched in the current window, persisted under energyCdSequenceKey. StartVideo
    /// reads this cached value, so it relies on EnergyCdDone having refreshed it.
    /// </summary>
    static int energyCdSequence;
    static string energyCdKey = "Ads_recharge";
    static string energyCdSequenceKey = "Ads_recharge_sequence";

    /// <summary>
    /// Adding AdsData's frequency seconds to this timer gives the countdown target shown on the
    /// video button.
    /// </summary>
    static TimeSpan EnergyCd
    {
        get
        {
            return UtilityTimes.GetTimer(energyCdKey);
        }
    }

    /// <summary>
    /// Only ever used negated. For example, with frequency 300 the ad becomes available again once
    /// TotalSeconds falls below -300.
    /// </summary>
    static double EnergyTime
    {
        get
        {
            return UtilityTimes.GetTimer(energyCdKey).TotalSeconds;
        }
    }

    /// <summary>
    /// Example with sequence 3 and frequency 300: a counter of 2 gives true whatever the timer
    /// says. A counter of 3 with TotalSeconds at -120 gives false, because 120 is not above 300.
    /// </summary>
    public static bool EnergyCdDone
    {
        get
        {
            energyCdSequence = UtilityTimes.GetCounter(energyCdSequenceKey, 0);
            // Reloads energyCdSequence from storage (default 0: no ad watched yet) as a side effect,
            // and StartVideo relies on that value. The ad is available while fewer than `sequence`
            // ads have been watched in the current window, or once the negated timer has passed
            // `frequency` seconds.
            return energyCdSequence < AdsData.objectList[energyCdKey].sequence || -EnergyTime > AdsData.objectList[energyCdKey].frequency;
        }
    }

    /// <summary>
    /// While the cooldown runs, the video label is rewritten every frame with the remaining time.
    /// When it ends, the label is restored and StartVideo is re-attached. The hyphen test limits
    /// that restore branch to when the shown text still contains a hyphen, so after the swap to
    /// energyCdDoneText it normally stops firing.
    /// </summary>
    void Update()
    {
        if(energyCdText != null)
        {
            if(!EnergyCdDone)
                energyCdText.RefreshText(UtilClass.GetTimerTo(EnergyCd.Add(new TimeSpan(0, 0, AdsData.objectList[energyCdKey].frequency)), true, UtilClass.TimerFormat.CompactMS));
            else if (energyCdText.text.Contains("-"))
            {
                energyCdText.RefreshText(energyCdDoneText);
                // Added without RemoveAllListeners. StartVideo removed the earlier listener when
                // the sequence limit was reached.
                this.energyBtn.onClick.AddListener(delegate { StartVideo(); });
            }
        }
    }
    #endregion energyCdFromStoreHandler

    #region CurrenciesBuy
    // STORE

    public void CreateListShopItems(int storeButtonPressed)
    {
        // Entry point for the navigation buttons (page index as int) and for OnEnable. Every page
        // except Vips first hides all sub-store panels through DeleteShopList, so only one is
        // visible at a time. Vips instead swaps pnlStore for pnlVip, and BackClick reverses that
        // swap.
        AudioManager.playEffect("Click_Back");
      
        // Only CreditShopData is checked here, even for pages that read other tables.
        if(CreditShopData.objectList.Values == null)
        {
            Debug.LogError("CreditShopData.objectList.Values NULL");
            return;
        }

        // Runs before the switch. ChangeColor ignores Vips, so the previous page stays highlighted
        // behind the VIP panel.
        ChangeColor(storeButtonPressed);

        switch (storeButtonPressed)
        {
            case (int)StorePage.Bundles:
                FirebaseAnalytics.LogEvent("shop_special");
                DeleteShopList();
                ShopBundleOpen();
                break;

            case (int)StorePage.Crate:
                FirebaseAnalytics.LogEvent("shop_crate");
                DeleteShopList();
                ShopCrateOpen();
                break;

            case (int)StorePage.Energy:
                FirebaseAnalytics.LogEvent("shop_energy");
                DeleteShopList();
                CreateBtnsEnergy();
                break;

            case (int)StorePage.Coins:
                FirebaseAnalytics.LogEvent("shop_coins");
                DeleteShopList();
                BtnsBuyCurrencyCreate(CurrencyType.C1);
                break;

            case (int)StorePage.Bucks:
                FirebaseAnalytics.LogEvent("shop_bucks");
                DeleteShopList();
                BtnsBuyCurrencyCreate(CurrencyType.C2);
                break;

            case (int)StorePage.Vips:
                FirebaseAnalytics.LogEvent("shop_vips");
                // Hides the VIP entry button while the VIP panel is open. BackClick shows it
                // again.
                pnlStore.SetActive(false);
                pnlVip.SetActive(true);
                btnVip.SetActive(false);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Walks EnergyShopData in enumeration order and fills EnergyBtnList at the same position. Each
    /// row's direct_buy value decides both how the button is labelled and what a click does.
    /// </summary>
    private void CreateBtnsEnergy()
    {
        EnergyPanel.SetActive(true);

        float storePrice = 0;
        string storePriceString = string.Empty;

        int counter = 0;
        foreach (var tempData in EnergyShopData.objectList.Values)
        {
            GameObject tempPrefab = EnergyBtnList[counter];

            switch (tempData.direct_buy)  
            {
                // In-game currency purchase. The price and its currency type are passed as text to
                // the button, and a click runs CheckPaymentEnergy.
                case (int)BuyType.InApp:
                    BtnStoreHandler btnEnergy = tempPrefab.GetComponent<BtnStoreHandler>();
                    btnEnergy.SetPrefabEnergy(tempData.icon, tempData.price.ToString(), tempData.quantity, tempData.text, tempData.price_type.ToString());

                    Button btnEnergyPrefab = tempPrefab.GetComponent<Button>();
                    // Clearing first keeps repeated page openings from stacking several click
                    // handlers on one button.
                    btnEnergyPrefab.onClick.RemoveAllListeners();
                    btnEnergyPrefab.onClick.AddListener(() => CheckPaymentEnergy(pnlPopUpStore, tempData));
                    break;
                // Store-priced row. The price text comes from GlobalStoreManager's loaded list and
                // stays empty when the product id is empty or not yet listed. A click opens the
                // reward popup through AppMoney.
                case (int)BuyType.Google:
                    storePriceString = string.Empty;
                    if (tempData.storegoogle != string.Empty)
                    {
                        if (GlobalStoreManager.storePriceList.ContainsKey(tempData.storegoogle))
                        {
                            storePriceString = GlobalStoreManager.storePriceList[tempData.storegoogle];
                            storePrice = GlobalStoreManager.storePriceOnlyList[tempData.storegoogle];
                        }
                    }

                    btnEnergy = tempPrefab.GetComponent<BtnStoreHandler>();
                    btnEnergy.SetPrefabEnergy(tempData.icon, storePriceString, tempData.quantity, tempData.text, string.Empty);

                    btnEnergyPrefab = tempPrefab.GetComponent<Button>();
                    btnEnergyPrefab.onClick.RemoveAllListeners();
                    btnEnergyPrefab.onClick.AddListener(() => AppMoney(pnlPopUpStore, LocalizedString.GetText("lbl_congratulation"), AssetBundleManager.BundleShopSprite, tempData.icon, null, null, 0, tempData.vip_points));
                    break;
                // Ad row. The shown reward is the bonus_energy of the player's VIP level, looked
                // up with the level as a string key.
                case (int)BuyType.Video:
                    int advEnergyReward = VipBonusData.objectList[PlayerData.Instance.vipPlayerData.VipLevel.ToString()].bonus_energy;

                    btnEnergyPrefab = tempPrefab.GetComponent<Button>();
                    btnEnergyPrefab.onClick.RemoveAllListeners();

                    var btnVideo = tempPrefab.GetComponent<BtnStoreHandler>();

                    // Cached for Update so the countdown and re-arming can continue after this
                    // method returns.
                    energyCdDoneText = tempData.text;
                    energyBtn = btnEnergyPrefab;
                    energyCdText = btnVideo.Text;

                    // When an ad is available, the button gets StartVideo. Otherwise the text slot
                    // shows the countdown and no listener is added; Update attaches StartVideo
                    // when the cooldown ends.
                    if (EnergyCdDone)
                    {
                        btnVideo.SetPrefabEnergy(tempData.icon, "lbl_whatch_video", advEnergyReward, tempData.text, string.Empty);
                        btnEnergyPrefab.onClick.AddListener(delegate { StartVideo(); });
                    }
                    else
                        btnVideo.SetPrefabEnergy(tempData.icon, "lbl_whatch_video", advEnergyReward, UtilClass.GetTimerTo(EnergyCd.Add(new TimeSpan(0, 0, AdsData.objectList[energyCdKey].frequency)), true, UtilClass.TimerFormat.CompactMS), string.Empty);

                    break;
                default:
                    break;
            }
            

            counter++;
        }
    }

    /// <summary>
    /// The counter advances only on rows of the requested currency, so the nth matching row fills
    /// the nth button. Example: rows C1, C2, C1 on the coins page go to CoinBtnList[0] and
    /// CoinBtnList[1].
    /// </summary>
    private void BtnsBuyCurrencyCreate(CurrencyType currencyType)
    {
        if (currencyType == CurrencyType.C1)
        {
            CoinPanel.SetActive(true);
        }
       
        else if(currencyType == CurrencyType.C2)
        {
            BucksPanel.SetActive(true);
        }

        int counter = 0;
        foreach (CreditShopData tempData in CreditShopData.objectList.Values)
        {
            if (tempData.currency_type == currencyType)
            {
                GameObject tempPrefab = null;

                if(currencyType == CurrencyType.C1)
                {
                    tempPrefab = CoinBtnList[counter];
                    BtnBuyCurrencyFill(tempData, tempPrefab.GetComponent<BtnStoreHandler>());
                }
                else if (currencyType == CurrencyType.C2)
                {
                    tempPrefab = BucksBtnList[counter];
                    BtnBuyCurrencyFill(tempData, tempPrefab.GetComponent<BtnStoreHandler>());
                }
               
                counter++;
            }
        }
    }

    /// <summary>
    /// Static so other screens can fill a currency button. The price string is empty when
    /// store_google is empty or GlobalStoreManager has no price for it yet.
    /// </summary>
    public static void BtnBuyCurrencyFill(CreditShopData csd, BtnStoreHandler btnBuyCurrency)
    {
        float storePrice = 0;
        string storePriceString = string.Empty;

        if (csd.store_google != string.Empty)
        {
            if (GlobalStoreManager.storePriceList.ContainsKey(csd.store_google))
            {              
                    storePriceString = GlobalStoreManager.storePriceList[csd.store_google];          
                    storePrice = GlobalStoreManager.storePriceOnlyList[csd.store_google];           
            }
        }

        btnBuyCurrency.SetPrefab(csd.icon, storePriceString, csd.quantity, csd.discount_discount.ToString(), csd.currency_type.ToString());
     
        Button temp = btnBuyCurrency.GetComponent<Button>();
        BtnBuySetListeners(temp, csd);
    }

    /// <summary>
    /// Clears old handlers, then makes a click start a store purchase of store_google. The purchase
    /// gets a delegate that shows the reward popup for this row.
    /// </summary>
    public static void BtnBuySetListeners(Button button, CreditShopData csd)
    {
       
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => GlobalStoreManager.Purchase(csd.store_google, delegate { ActivePopUpStoreInApp(csd); }));
       
    }

    /// <summary>
    /// The crate sub-store builds its own list once its object is active.
    /// </summary>
    private void ShopCrateOpen()
    {
        crateStore.gameObject.SetActive(true);
        crateStore.CreateList();
    }

    private void ShopBundleOpen()
    {
        bundleStore.gameObject.SetActive(true);
        bundleStore.CreateList();
    }

    /// <summary>
    /// Vips returns early and leaves the highlight alone. The previously highlighted button goes
    /// back to the disabled sprite and normal text colour (its first child must hold a Text), then
    /// the new index gets the pressed sprite and selected colour. Only the previous entry is
    /// null-checked.
    /// </summary>
    private void ChangeColor(int buttonPressed) {
        if (buttonPressed == (int)StorePage.Vips) return;
        if (NavigationButtonList[lastButtonPressed] != null) {
            var btn = NavigationButtonList[lastButtonPressed];
            btn.GetComponent<Image>().sprite = disabledButtonSprite;
            btn.transform.GetChild(0).gameObject.GetComponent<Text>().color = ColorSchemeHandler.Instance.NormalText;
        }
        
        lastButtonPressed = buttonPressed;

        NavigationButtonList[lastButtonPressed].GetComponent<Image>().sprite = pressedButtonSprite;
        NavigationButtonList[lastButtonPressed].transform.GetChild(0).gameObject.GetComponent<Text>().color = ColorSchemeHandler.Instance.SelectedText;
    }

    /// <summary>
    /// Shows the reward popup with "+quantity" and the row's icon. Its collect button then calls
    /// ActivePopUpVipPoints on instance with the row's VIP points. It also clears the loading
    /// overlay.
    /// </summary>
    public static void ActivePopUpStoreInApp(CreditShopData csd)
    {
        PopUpHandler.ActivatePopup("lbl_congratulation", "+" + csd.quantity, AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, csd.icon, true), "lbl_collect", () => instance.ActivePopUpVipPoints(csd.vip_points), string.Empty, null, false);
        string currencyTag = "Cone";
        if (csd.currency_type == CurrencyType.C2) currencyTag = "Ctwo";
        MenuNavigationManager.Instance.removeLoading();
    }

    //Use ENERGY
    public static void CheckPaymentEnergy(GameObject popUpStore, EnergyShopData data)
    {
            // Money is checked and deducted locally before the server call; the error branch clears
            // the loading overlay and reads the balances again.
            if (PlayerData.useMoney(data.price, data.price_type))
            {
                    // Raised before the cloud script call. Both the success and error callbacks
                    // clear it.
                    MenuNavigationManager.Instance.addLoading();
                    ExecuteCloudScriptRequest _request = new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "BuyEnergy",
                        FunctionParameter = new jb<string>(data.id),
                        RevisionSelection = CloudScriptRevisionOption.Latest
                    };
                    PlayFabClientAPI.ExecuteCloudScript(
                        _request,
                        result =>
                        {
                            MenuNavigationManager.Instance.removeLoading();
                            // Balances are read again from the server after the purchase,
                            // replacing the local deduction made by useMoney.
                            PlayerData.updateMoney();

                            popUpStore.SetActive(true);

                            popUpStore.GetComponent<PopUpStoreHandler>().SetPopUpStore(LocalizedString.GetText("lbl_congratulation"), AssetBundleManager.BundleShopSprite, data.icon, null, null, 0, data.vip_points);

                        },
                        error =>
                        {
                        MenuNavigationManager.Instance.removeLoading();
                        PlayerData.updateMoney();
                        }
                    );

            }
            else
            {
                // Reports the shortfall. For example, a price of 50 with 30 owned reports 20.
                PopupInappHandler.NotEnoughMoney(data.price_type, data.price - PlayerData.OwnedMoney(data.price_type));
            }

    }

    // NOT USED
    // Use Upgrades
    private void CheckPaymentUpgrades(GameObject popUpStore, UpgradesShopData data)
    {
        // Spends quantity of currency_type locally before asking the server for quantity_card
        // cards from dt_id.
        if (PlayerData.useMoney(data.quantity, data.currency_type))
        {
                MenuNavigationManager.Instance.addLoading();
                ExecuteCloudScriptRequest _request = new ExecuteCloudScriptRequest()
                {
                    FunctionName = "BuyCrate",
                    FunctionParameter = new du<string, int>(data.dt_id, data.quantity_card),
                    RevisionSelection = CloudScriptRevisionOption.Latest
                };
                PlayFabClientAPI.ExecuteCloudScript(
                    _request,
                    result =>
                    {
                        MenuNavigationManager.Instance.removeLoading();
                        PlayerData.updateMoney();

                        popUpStore.SetActive(true);

                        Debug.Log(result.FunctionResult);
                        // FunctionResult is parsed as a JSON array. The "response" field of its
                        // first element is another array whose ItemId values are looked up in
                        // CardData.
                        List<PlayFab.Json.JsonObject> jsonResult = result.FunctionResult.ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();

                        // Deserialize the response from cloud script
                        List<PlayFab.Json.JsonObject> resp = jsonResult[0]["response"].ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();

                        List<CardData> crateCardList = new List<CardData>();

                        foreach (PlayFab.Json.JsonObject entity in resp)
                        {
                            string result2 = entity["ItemId"].ToString();
                            crateCardList.Add(CardData.objectList[result2]);
                        }

                        popUpStore.GetComponent<PopUpStoreHandler>().SetPopUpCards(LocalizedString.GetText("lbl_congratulation"), crateCardList);

                    },
                    error =>
                    {
                    MenuNavigationManager.Instance.removeLoading();
                    }
                );
        }
        else
        {
            PopUpHandler.ActivatePopup("lbl_no_" + data.currency_type + "_title", "lbl_no_" + data.currency_type + "_text", null, "lbl_get", null, string.Empty, null, true);
            PopupInappHandler.NotEnoughMoney(data.currency_type, data.quantity - PlayerData.OwnedMoney(data.currency_type));
        }

    }

    // NOT USED Use Bikes
    private void CheckPaymentBikes(GameObject popUpStore, BikeShopData data)
    {
        // Spends quantity locally and requests one item from dt_id. The first returned ItemId is
        // shown in the popup's bike model slot.
        if (PlayerData.useMoney(data.quantity, data.currency_type))
        {
                MenuNavigationManager.Instance.addLoading();
                ExecuteCloudScriptRequest _request = new ExecuteCloudScriptRequest()
                {
                    FunctionName = "BuyCrate",
                    FunctionParameter = new du<string, int>(data.dt_id, 1),
                    RevisionSelection = CloudScriptRevisionOption.Latest
                };
                PlayFabClientAPI.ExecuteCloudScript(
                    _request,
                    result =>
                    {
                        Debug.Log("result " + result.FunctionResult.ToString());
                        List<PlayFab.Json.JsonObject> jsonResult = result.FunctionResult.ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();

                        // Deserialize the response from cloud script
                        List<PlayFab.Json.JsonObject> resp = jsonResult[0]["response"].ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();
                        Debug.Log(resp);
                        MenuNavigationManager.Instance.removeLoading();
                        PlayerData.updateMoney();

                        popUpStore.SetActive(true);

                        popUpStore.GetComponent<PopUpStoreHandler>().SetPopUpStore(LocalizedString.GetText("lbl_congratulation"), AssetBundleManager.BundleShopSprite, data.icon, null, resp[0]["ItemId"].ToString(), 0, 0);

                    },
                    error =>
                    {
                    MenuNavigationManager.Instance.removeLoading();
                    }
                );
        }
        else
        {
            PopupInappHandler.NotEnoughMoney(data.currency_type, data.quantity - PlayerData.OwnedMoney(data.currency_type));
        }

    }

    // NOT USED
    // Buy Riders
    private void CheckPaymentRiders(GameObject popUpStore, RiderShopData data)
    { 
        // No local balance check or deduction happens before the server call here. Balances are
        // only refreshed in the success callback.
        MenuNavigationManager.Instance.addLoading();
        ExecuteCloudScriptRequest _request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "BuyRidersCrate",
            FunctionParameter = new jf<string>(data.id),
            RevisionSelection = CloudScriptRevisionOption.Latest
        };
        PlayFabClientAPI.ExecuteCloudScript(
            _request,
            result =>
            {
                MenuNavigationManager.Instance.removeLoading();
                PlayerData.updateMoney();

                popUpStore.SetActive(true);

                popUpStore.GetComponent<PopUpStoreHandler>().SetPopUpStore(LocalizedString.GetText("lbl_congratulation"), AssetBundleManager.BundleShopSprite, data.icon, data.name, data.bike, data.bike_lv, data.vip_points);
            },
            error =>
            {
            MenuNavigationManager.Instance.removeLoading();
            }
        );

    }

    #region energyCdFromStoreHandler
    // Show ads
    public static void StartVideo()
    {
        // Inside the current window and under the sequence limit, the counter is incremented.
        // Reaching the limit detaches the button's listener until Update re-attaches it. Otherwise
        // a new window starts with a count of 1. Example with sequence 3: counters 1 and 2 become
        // 2 and 3, and the step to 3 detaches the button.
        if(energyCdSequence < AdsData.objectList[energyCdKey].sequence && -EnergyTime <= AdsData.objectList[energyCdKey].frequency)
        {
            energyCdSequence++;
            if(energyCdSequence >= AdsData.objectList[energyCdKey].sequence)
            {
                instance.energyBtn.onClick.RemoveAllListeners();
            }
        }
        else
        {
            energyCdSequence = 1;
        }

        // Both values are saved before the ad plays, and the timer restarts on every watch. An ad
        // that is then skipped still counts toward the sequence.
        UtilityTimes.SetCounter(energyCdSequenceKey, energyCdSequence);
        UtilityTimes.SetTimer(energyCdKey);

        
        // Cleared by AdWatched's PlayFab callbacks or by AdNotWatched.
        MenuNavigationManager.Instance.addLoading();
        AdvManager.Instance.ShowADV(AdWatched, AdNotWatched);
    }

    /// <summary>
    /// Asks the server to grant the reward through RewardVideo with the same AdsData key. The popup
    /// amount is the VIP bonus_energy computed on the client, and the sprite matches AdsData's
    /// currency type. RewardedVideo is called right after the request is sent, without waiting for
    /// its result.
    /// </summary>
    static void AdWatched()
    {
        ExecuteCloudScriptRequest _request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "RewardVideo",
            FunctionParameter = new RewardVideoArgument<string>("Ads_recharge"),
            RevisionSelection = CloudScriptRevisionOption.Latest
        };
        PlayFabClientAPI.ExecuteCloudScript(
            _request,
            result =>
            {
                Debug.Log("[GOOGLE ADS] reward given");
                MenuNavigationManager.Instance.removeLoading();
                PlayerData.updateMoney();
                int advEnergyReward = VipBonusData.objectList[PlayerData.Instance.vipPlayerData.VipLevel.ToString()].bonus_energy;
                PopUpHandler.ActivatePopup("lbl_congratulation", "+" + advEnergyReward, UtilClass.GetCurrencySprite(AdsData.objectList[energyCdKey].currencytype), string.Empty);
            },
            error =>
            {
                Debug.Log("[GOOGLE ADS] playfab error");
                MenuNavigationManager.Instance.removeLoading();
            }
            );

        AdvManager.Instance.RewardedVideo();
    }

    /// <summary>
    /// Clears the overlay and calls RewardedVideo without granting a reward.
    /// </summary>
    static void AdNotWatched()
    {
        MenuNavigationManager.Instance.removeLoading();
        AdvManager.Instance.RewardedVideo();
    }
    #endregion energyCdFromStoreHandler

    #region localStuff
    // With data
    private void AppMoney(GameObject popUpStore, string title, string iconBundle, string iconName, string riderName, string bikeModel, int bikeLV, int vipPoints)
    {
        // Shows the shared store popup with the given title, icon and VIP points.
        popUpStore.SetActive(true);
        popUpStore.GetComponent<PopUpStoreHandler>().SetPopUpStore(title, iconBundle, iconName, riderName, bikeModel, bikeLV, vipPoints);
        Debug.LogError("APP MONEY");
    }

    // GENERAL

    public void ClosePanel(GameObject panel)
    {
        // Generic close handler that plays the click sound and hides whatever panel is passed in.
        AudioManager.playEffect("Click_Back");
        panel.SetActive(false);
    }

    /// <summary>
    /// Hides every sub-store panel but leaves pnlVip and pnlStore as they are.
    /// </summary>
    private void DeleteShopList()
    {
        EnergyPanel.SetActive(false);
        CoinPanel.SetActive(false);
        BucksPanel.SetActive(false);

        crateStore.gameObject.SetActive(false);
        bundleStore.gameObject.SetActive(false);
    }
    #endregion localStuff
    #endregion CurrenciesBuy

    /// <summary>
    /// Balances are refreshed on every call. The VIP points panel opens only for a positive amount,
    /// so rows with 0 points end at the reward popup.
    /// </summary>
    public void ActivePopUpVipPoints(int vipPointsToAdd)
    {
        AudioManager.playEffect("Click_collect");
        PlayerData.updateMoney();
        if (vipPointsToAdd > 0)
        {
            popUpVipPointsPnl.SetActive(true);
            popUpVipPointsPnl.GetComponent<PopUpVipPointsHandler>().SetPanel(vipPointsToAdd);
        }
    }

    /// <summary>
    /// Inside the VIP view, goes back to the store page and its VIP button. Otherwise the
    /// navigation manager leaves the store screen.
    /// </summary>
    public void BackClick()
    {
        if (pnlVip.activeSelf)
        {
            pnlVip.SetActive(false);
            pnlStore.SetActive(true);
            btnVip.SetActive(true);
        }
        else
        {
            MenuNavigationManager.Instance.Back();
        }
    }
}
