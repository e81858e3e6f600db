/*
 * Runs the garage menu, where the player browses bikes by category, previews skins and spends
 * currency on stat, level and instant upgrades. On enable it sorts BikeData into the Stock, Legacy
 * and Championship lists, selects the equipped bike and skin, builds the scrolling bike list and
 * fills the info, upgrade and stat-bar widgets through SetSelectBikeData. List rows and skin
 * buttons all go through BikeClick, which reads the shared selectedBike and selectedSkin fields,
 * so those must be set first. Upgrades are PlayFab cloud script calls whose replies replace
 * PlayerBikeXpData through DataManager before the UI is redrawn, with a loading indicator raised
 * before each call. Update eases the camera toward TarghetPosition every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Its serialized fields are assigned in the Unity Inspector; the Header attributes only group them
/// in the editor and change no behaviour.
/// </summary>
public class BikeMenuHandler : MonoBehaviour {

    #region SA_Variables
    [Header("REFERENCE")]
    [Header("Scene")]
    public Transform Cam;
    /// <summary>
    /// Lit when the selected bike has an entry in PlayerBikeXpData and switched off for bikes the
    /// player does not have. BackClick also turns it on before leaving.
    /// </summary>
    public GameObject Light;
    public Vector3 TarghetPosition;
    [Header("▬▬ι═════════════════════ι▬▬")]
    [Header("GUI")]
    [Header("Info")]
    public UnityEngine.UI.Text RiderName;
    public UnityEngine.UI.Text BikeModel;
    public UnityEngine.UI.Text BikeLevel;
    /// <summary>
    /// Its sprite is loaded from the manufacturer icon asset bundle, using the manufacturer enum's
    /// name as the asset name.
    /// </summary>
    public UnityEngine.UI.Image Manufacturer;
    /// <summary>
    /// listTitle and listTupla form a sticky header over the bike list. It shows the category of
    /// the topmost visible section and that section's title, "450" or "250". SetTitleTupla
    /// refreshes it as the list scrolls.
    /// </summary>
    public UnityEngine.UI.Text listTitle;
    public UnityEngine.UI.Text listTupla;
    public UnityEngine.UI.ScrollRect listScroll;
    /// <summary>
    /// statHolder also works as a state flag. It is inactive only while the skin upgrade view from
    /// MenuUpgradeOpen is open, and OnEnable and BackClick test it to tell which view is showing.
    /// </summary>
    public GameObject listHolder;
    public GameObject statHolder;

    [Header("pnls")]
    public GameObject pnl_engine;
    public GameObject pnl_exhaust;
    public GameObject pnl_suspension;
    public GameObject pnl_skins;

    [Header("Buttons badges")]
    public GameObject btnStockBadge;
    public GameObject btnLegacyBadge;
    public GameObject btnChampBadge;
    public GameObject btnSkinBadge;

    [Header("Lvl bars")]
    public UnityEngine.UI.Text spd_lvl;
    public UnityEngine.UI.Text acc_lvl;
    public UnityEngine.UI.Text grp_lvl;

    /// <summary>
    /// Read "upgrade to level" followed by the stat's current level plus one.
    /// </summary>
    public UnityEngine.UI.Text spd_to_lvl;
    public UnityEngine.UI.Text acc_to_lvl;
    public UnityEngine.UI.Text grp_to_lvl;

    public UnityEngine.UI.Text spd_price_lvl;
    public UnityEngine.UI.Text acc_price_lvl;
    public UnityEngine.UI.Text grp_price_lvl;
    /// <summary>
    /// Shows the cost of the next bike level, taken from BikeStatsLevel at the bike's current
    /// level.
    /// </summary>
    public UnityEngine.UI.Text lbl_Token;

    /// <summary>
    /// Per-stat buttons that SetBikeInfo hides when the selected bike is not owned.
    /// </summary>
    public GameObject Spd_bnt;
    public GameObject acc_bnt;
    public GameObject grp_bnt;

    [Header("Upgrade panel")]
    public UpgradeTupla upgSpd;
    public UpgradeTupla upgAcc;
    public UpgradeTupla upgGrp;

    [Header("Bottom bar")]
    public UnityEngine.GameObject EcquipBikeBtn;
    public UnityEngine.GameObject BuyBikeBtn;

    [Header("LevelUps")]
    public UnityEngine.GameObject LevelUpdateBikeBtn;
    public UITextLocalized LevelUpText;

    [Header("Upgradings")]
    public GameObject upgradingBikeBtn;
    public UnityEngine.UI.Text upgradingBikeText;
    public UnityEngine.UI.Text upgradingCostText;
    public UnityEngine.UI.Image upgradingCostImage;

    [Header("▬▬ι═════════════════════ι▬▬")]
    [Header("STATISTIC")]
    public UnityEngine.UI.Image spd_bar;
    public UnityEngine.UI.Image acc_bar;
    public UnityEngine.UI.Image grp_bar;

    [Header("PopUp Level Up")]
    public UnityEngine.UI.Text prizeText;

    /// <summary>
    /// Holds the running countdown coroutine so SetPlayerBikeInfo can stop it before starting
    /// another one. This keeps at most one countdown writing to the shared upgrading texts at a
    /// time.
    /// </summary>
    IEnumerator upgradingTimeCoroutine;
    /// <summary>
    /// OnEnable sets this to ChooseBike only after it has already called SetMenuSatus. That first
    /// SetMenuSatus call therefore sees whatever value was left from before.
    /// </summary>
    private BikeMenuStatus MenuStatus;
    #endregion

    #region Bike lists buttons
    [Header("Bike lists buttons")]
    public UnityEngine.UI.Button[] btnsBikeList;
    public Color btnBikeNormal;
    public Color btnBikeSelect;

    /// <summary>
    /// SnapTo uses these two to move a given row to a fixed place in the viewport.
    /// </summary>
    public UnityEngine.UI.ScrollRect scrollRect;
    public RectTransform contentPanel;
    #endregion

    #region Bike list
    [Header("Bike list")]
    public GameObject BikeListHolder;

    /// <summary>
    /// Prefabs for a bike row, which carries a TuplaBikeHandler and a Button, and for a section
    /// header row.
    /// </summary>
    public GameObject BikeTupla;
    public GameObject BikeTitleTupla;

    /// <summary>
    /// Every header and bike row made by CreateBikeList, in the order they were created. Headers
    /// are named "tupla" and bike rows "bike", and ListSelect finds headers by that name.
    /// </summary>
    List<RectTransform> listBikeTuplas = new List<RectTransform>();
    #endregion

    /// <summary>
    /// ID of the bike being previewed. It is the key into BikeData.objectList, and into
    /// PlayerBikeXpData.objectList when the bike is owned.
    /// </summary>
    private string selectedBike;
    private BikeListType selectedBikeType;

    /// <summary>
    /// Rebuilt by SetCategories. list250 and list450 hold only bikes that were placed in one of the
    /// three category lists.
    /// </summary>
    List<string> listStock;
    List<string> listLegacy;
    List<string> listChampionship;
    List<string> list250;
    List<string> list450;

#region BIKE SKIN MENU
    [Header("BIKE SKIN MENU")]
    public GameObject skinMenu;

    public Sprite selectedButton;
    public Sprite unselectedButton;
    public UnityEngine.UI.Image btnSkin;
    public UnityEngine.UI.Image btnKey;

    public GameObject skinPrefab;
    public Transform skinContentHolder;
    /// <summary>
    /// Rebuilt from scratch every time PopulateSkin runs.
    /// </summary>
    [HideInInspector]public List<SkinPrefabHandler> skinPrefabsList = new List<SkinPrefabHandler>();

    /// <summary>
    /// -1 means the base bike with no variation. Values from 0 to variations - 1 pick the skin
    /// whose ID is the bike ID plus "-" plus that index.
    /// </summary>
    [HideInInspector]public int selectedSkin = -1;

    /// <summary>
    /// Shown only when the selected bike has at least one variation.
    /// </summary>
    public GameObject upgradeBtn;
#endregion

    static System.Action<PlayFab.PlayFabError> uspdOnPlayerOriginError;
    static System.Action<PlayFab.PlayFabError> uspdOnPlayerOriginErrorEq;

    /// <summary>
    /// Order matters here. SetCategories must fill the category lists before GetBikeListType and
    /// ListSelect read them, and selectedBike must be set before SetSelectBikeData, ChangeBike and
    /// the badge and skin helpers use it.
    /// </summary>
    void OnEnable ()
    {
        // If the menu was left in the skin upgrade view, this brings the list and stats back
        // before the rest of the setup runs.
        if (!statHolder.activeSelf)
        {
            MenuUpgradeClose();
        }

        SetMenuSatus ();
        SetCategories ();

        selectedBike = PlayerData.Instance.equippedBike;
        selectedSkin = PlayerData.Instance.equippedSkin;
        selectedBikeType = GetBikeListType(selectedBike);
        MenuStatus = BikeMenuStatus.ChooseBike;

        // Builds the whole list and scrolls it to the category that holds the equipped bike.
        ListSelect((int)selectedBikeType);
        SetSelectBikeData ();

        // The preview shows the bike without its rider.
        ChangeBike(selectedBike, selectedSkin, true);
        SetBtnsBadges();
        SetSkinBtns();
        MenuSkinClose();
    }


    /// <summary>
    /// With a factor of 5 × deltaTime, the camera covers about 8.3% of the remaining distance per
    /// frame at 60 fps. It slows as it nears the target and keeps moving each frame until it
    /// reaches it.
    /// </summary>
    void Update()
    {
        Cam.position = Vector3.Lerp(Cam.position, TarghetPosition, 5 * Time.deltaTime);
    }

    /// <summary>
    /// Polls bike.IsUpgrading once per frame and refreshes the countdown and the finish-now price
    /// on each pass. When the upgrade ends it shows the level-up popup and redraws the bike info.
    /// </summary>
    IEnumerator UpgradingTimeCoroutine(PlayerBikeXpData bike)
    {
        upgradingBikeBtn.SetActive(true);
        LevelUpdateBikeBtn.SetActive(false);
        while (bike.IsUpgrading )
        {
            upgradingBikeText.text = UtilClass.GetTimerUTCTo(bike.GetTimeToUpgrade(), true);
            upgradingCostText.text = bike.GetPriceToUpgrade().ToString();
            yield return null;
        }

        // Cleared before SetPlayerBikeInfo runs, so that call does not try to stop the coroutine
        // that is calling it.
        upgradingTimeCoroutine = null;
        PopUpHandler.ActivatePopupLvlup(bike.bike_lvl, bike.ID, null);
        SetPlayerBikeInfo(bike);
    }

    #region Logic

    /// <summary>
    /// The |= in each loop keeps one flag per category and sets it if any bike in that category is
    /// new or has a new skin. Bikes left out of the three lists by SetCategories never light a
    /// badge.
    /// </summary>
    void SetBtnsBadges()
    {
        bool stock = false;
        for (int i = 0; i < listStock.Count; i++)
        {
            stock |= BikeData.newBikes.Contains(listStock[i]) || NewSkinContains(listStock[i]);
        }
        btnStockBadge.SetActive(stock);

        bool legacy = false;
        for (int i = 0; i < listLegacy.Count; i++)
        {
            legacy |= BikeData.newBikes.Contains(listLegacy[i]) || NewSkinContains(listLegacy[i]);
        }
        btnLegacyBadge.SetActive(legacy);

        bool champ = false;
        for (int i = 0; i < listChampionship.Count; i++)
        {
            champ |= BikeData.newBikes.Contains(listChampionship[i]) || NewSkinContains(listChampionship[i]);
        }
        btnChampBadge.SetActive(champ);

        btnSkinBadge.SetActive(NewSkinContains(selectedBike));
    }

    /// <summary>
    /// Checks the base ID first, then the IDs from "ID-0" up to "ID-(variations-1)". For a bike "X"
    /// with 3 variations it tests "X", "X-0", "X-1" and "X-2", and stops at the first match.
    /// </summary>
    bool NewSkinContains(string bikeId)
    {
        if (BikeData.newSkin.Contains(bikeId))
            return true;

        for (int i = 0; i < BikeData.objectList[bikeId].variations; i++)
        {
            if (BikeData.newSkin.Contains(bikeId + "-" + i))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Takes one of two paths. An owned bike gets its levels, upgrade rows and equip button. A bike
    /// that is not owned gets a buy button and a blank stats panel. Both paths then fill the
    /// manufacturer, rider and model fields.
    /// </summary>
    public void SetSelectBikeData()
    {

        if (PlayerBikeXpData.objectList.ContainsKey (selectedBike)) 
            {
            Light.SetActive (true);
            SetPlayerBikeInfo (PlayerBikeXpData.objectList [selectedBike]);
            BuyBikeBtn.SetActive (false);
            // && binds tighter than ||, so this reads as: the bike differs from the equipped one
            // and the skin is -1, or the skin differs from the equipped skin and is either -1 or
            // listed in SkinPlayerData. For example, with bike A on skin 2 equipped, picking A
            // with skin 1 not listed hides the button.
            if (selectedBike != PlayerData.Instance.equippedBike && selectedSkin < 0 || selectedSkin != PlayerData.Instance.equippedSkin && (selectedSkin < 0 ||  SkinPlayerData.objectList.Contains(selectedBike + "-" + selectedSkin)))
            {
                EcquipBikeBtn.SetActive(true);
            }
            else
            {
                EcquipBikeBtn.SetActive(false);
            }
        }
        else
        {

            // A bike that is not owned cannot be upgraded, so the upgrade rows and the countdown
            // button are hidden.
            upgAcc.Disable();
            upgGrp.Disable();
            upgSpd.Disable();

            upgradingBikeBtn.SetActive(false);
            
            Light.SetActive (false);
            BuyBikeBtn.SetActive (true);
            string buyBtnText = LocalizedString.GetText ("lbl_buy");
            BikeData StoreId = BikeData.objectList [selectedBike];
            // The playstore value "null" marks a bike with no store product, and such a bike is
            // bought through a crate. Otherwise the store price is shown if GlobalStoreManager has
            // one for this product, and the localized "buy" label is used if it does not.
            if (StoreId.playstore != "null") {
                if (GlobalStoreManager.storePriceList.ContainsKey(StoreId.playstore))
                {
                    buyBtnText = GlobalStoreManager.storePriceList[StoreId.playstore] ;
                }

                UnityEngine.UI.Button btn = BuyBikeBtn.GetComponentInChildren<UnityEngine.UI.Button>();
                // The old listeners are removed first, so the button fires only the handler for
                // the bike shown now.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(delegate { BuyBikeClick(StoreId); });
            } else {
                buyBtnText = LocalizedString.GetText ("lbl_buy_crate");
                UnityEngine.UI.Button btn = BuyBikeBtn.GetComponentInChildren<UnityEngine.UI.Button>();
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(delegate { BuyBikeCrate(); });
            }
            // The label is written after both branches because each branch only chooses its text.
            BuyBikeBtn.GetComponentInChildren<UnityEngine.UI.Button>().GetComponentInChildren<UnityEngine.UI.Text>().text = buyBtnText;
            EcquipBikeBtn.SetActive (false);

            // Sets the level to "1" and leaves the stats blank or empty, since a bike that is not
            // owned has no progress.
            SetBikeInfo ();
        }
        // The sprite's name in the icon bundle is the manufacturer enum's name.
        Manufacturer.sprite = AssetBundles.AssetBundleManager.GetAsset <Sprite> (AssetBundles.AssetBundleManager.BundleIconeCostruttore, BikeData.objectList [selectedBike].manufacturer.ToString(), true);
        RiderName.text = BikeData.objectList [selectedBike].name + " " + BikeData.objectList [selectedBike].surname;
        BikeModel.text = BikeData.objectList [selectedBike].model.ToString ();

        upgradeBtn.SetActive(BikeData.objectList[selectedBike].variations != 0);
    }

    /// <summary>
    /// Caps and costs are looked up for selectedBike rather than data.ID, so callers pass the entry
    /// for selectedBike. The method fills the level texts and upgrade rows, then sets the upgrade
    /// and level-up buttons according to whether a timed upgrade is running, and finally the three
    /// stat bars.
    /// </summary>
    private void SetPlayerBikeInfo (PlayerBikeXpData data) {
        BikeData bikeData = BikeData.objectList [data.ID];
        // Caps each stat at a maximum level that depends on the bike's current level.
        int statsMax = UtilClass.GetMaxBikeStatsLevel (data.bike_lvl, selectedBike);
        BikeLevel.text = data.bike_lvl.ToString ();
        acc_lvl.text = "<color=#d9f902ff>" + data.acc_lvl.ToString () + "</color> / " + statsMax;
        spd_lvl.text = "<color=#d9f902ff>" + data.spd_lvl.ToString () + "</color> / " + statsMax;
        grp_lvl.text = "<color=#d9f902ff>" + data.grp_lvl.ToString () + "</color> / " + statsMax;

        acc_to_lvl.text = LocalizedString.GetText ("lbl_upgrade_to_lvl") + " " + (data.acc_lvl + 1);
        spd_to_lvl.text = LocalizedString.GetText ("lbl_upgrade_to_lvl") + " " + (data.spd_lvl + 1);
        grp_to_lvl.text = LocalizedString.GetText ("lbl_upgrade_to_lvl") + " " + (data.grp_lvl + 1);

        // Each price is the cost of raising that stat by one from its current level.
        spd_price_lvl.text = UtilClass.GetBikesStatsLevelCost (data.bike_lvl, data.spd_lvl, selectedBike).ToString ();
        acc_price_lvl.text = UtilClass.GetBikesStatsLevelCost (data.bike_lvl, data.acc_lvl, selectedBike).ToString ();
        grp_price_lvl.text = UtilClass.GetBikesStatsLevelCost (data.bike_lvl, data.grp_lvl, selectedBike).ToString ();

        upgAcc.Set(data.bike_lvl, selectedBike, data.acc_lvl, statsMax);
        upgSpd.Set(data.bike_lvl, selectedBike, data.spd_lvl, statsMax);
        upgGrp.Set(data.bike_lvl, selectedBike, data.grp_lvl, statsMax);

        // Stops any earlier countdown before deciding whether to start a new one.
        if (upgradingTimeCoroutine != null)
        {
            StopCoroutine(upgradingTimeCoroutine);
            upgradingTimeCoroutine = null;
        }
        // No stat upgrade is offered while a timed bike-level upgrade is running.
        if (data.IsUpgrading)
        {
            upgAcc.Disable();
            upgSpd.Disable();
            upgGrp.Disable();

            upgradingTimeCoroutine = UpgradingTimeCoroutine(PlayerBikeXpData.objectList[selectedBike]);
            StartCoroutine(upgradingTimeCoroutine);
        }
        else
        {
            upgradingBikeBtn.SetActive(false);
            // The level-up button needs all three stats at the cap and a bike level below
            // UtilClass.GetMaxBikeLevel().
            if (data.acc_lvl >= statsMax && data.spd_lvl >= statsMax && data.grp_lvl >= statsMax && data.bike_lvl < UtilClass.GetMaxBikeLevel ())
            {
                LevelUpdateBikeBtn.SetActive(true);
                lbl_Token.text = BikeStatsLevel.objectList[data.bike_lvl].cost.ToString();
            }
            else
            {
                LevelUpdateBikeBtn.SetActive(false);
            }

            upgAcc.Enable(data.acc_lvl, statsMax);
            upgSpd.Enable(data.spd_lvl, statsMax);
            upgGrp.Enable(data.grp_lvl, statsMax);
        }



        // topLevel is the Max250 or Max450 value of the last BikeStatsLevel entry, used as an
        // index into the stat table. fill = (current − base) / (top − base). With base 10, top 50
        // and current 30 the bar shows 0.5, and Image clamps the fill to the range 0 to 1.
        Vector3 topStat;
        int topLevel;
        Vector3 minStat = GetMinManufacturer (bikeData.manufacturer, bikeData.championship);
        if (bikeData.championship == championshipCategory.class_250) {
            topLevel = BikeStatsLevel.objectList[BikeStatsLevel.objectList.Count -1].Max250;
            topStat = new Vector3 (BikeStattsLevel250.objectList [topLevel].spd,
                BikeStattsLevel250.objectList [topLevel].acc,
                BikeStattsLevel250.objectList [topLevel].grp);
            // Each part of the vector is read at that stat's own level. Speed uses spd_lvl,
            // acceleration uses acc_lvl and grip uses grp_lvl.
            Vector3 vCurr = new Vector3(BikeStattsLevel250.objectList [data.spd_lvl].spd,
                BikeStattsLevel250.objectList [data.acc_lvl].acc,
                BikeStattsLevel250.objectList [data.grp_lvl].grp);
            spd_bar.fillAmount = (vCurr.x - minStat.x) / (topStat.x - minStat.x);
            acc_bar.fillAmount = (vCurr.y - minStat.y) / (topStat.y - minStat.y);
            grp_bar.fillAmount = (vCurr.z - minStat.z) / (topStat.z - minStat.z);
        } else {
            topLevel = BikeStatsLevel.objectList[BikeStatsLevel.objectList.Count -1].Max450;
            topStat = new Vector3 (BikeStattsLevel450.objectList [topLevel].spd,
                BikeStattsLevel450.objectList [topLevel].acc,
                BikeStattsLevel450.objectList [topLevel].grp);
            Vector3 vCurr = new Vector3(BikeStattsLevel450.objectList [data.spd_lvl].spd,
                BikeStattsLevel450.objectList [data.acc_lvl].acc,
                BikeStattsLevel450.objectList [data.grp_lvl].grp);
            spd_bar.fillAmount = (vCurr.x - minStat.x) / (topStat.x - minStat.x);
            acc_bar.fillAmount = (vCurr.y - minStat.y) / (topStat.y - minStat.y);
            grp_bar.fillAmount = (vCurr.z - minStat.z) / (topStat.z - minStat.z);
        }
    }

    /// <summary>
    /// A bike that is not owned shows level "1", blank stat texts, empty bars and no per-stat
    /// buttons.
    /// </summary>
    private void SetBikeInfo () {
        BikeLevel.text = "1";
        acc_lvl.text = string.Empty;
        spd_lvl.text = string.Empty;
        grp_lvl.text = string.Empty;
        LevelUpdateBikeBtn.SetActive (false);
        Spd_bnt.SetActive (false);
        acc_bnt.SetActive (false);
        grp_bnt.SetActive (false);
        spd_bar.fillAmount = 0;
        acc_bar.fillAmount = 0;
        grp_bar.fillAmount = 0;
    }

    /// <summary>
    /// The tests run in order. A bike in the italian region goes to Stock whatever its itemClass.
    /// Otherwise itemClass "bike" goes to Legacy and "bike19" to Championship. Any other bike is
    /// skipped entirely, 250 and 450 lists included.
    /// </summary>
    public void SetCategories () {
        listStock = new List<string>();
        listLegacy = new List<string>();
        listChampionship = new List<string>();

        list250 = new List<string>();
        list450 = new List<string>();

        foreach (BikeData item in BikeData.objectList.Values)
        {
            if (item.championship_region == championshipRegion.italian)
            {
                listStock.Add(item.ID);
            }
            else if (item.itemClass == "bike")
            {
                listLegacy.Add(item.ID);
            }
            else if (item.itemClass == "bike19")
            {
                listChampionship.Add(item.ID);
            } else continue;

            // Every bike placed in a category also goes into exactly one class list: list250 for
            // class_250, list450 for anything else.
            if (item.championship == championshipCategory.class_250)
            {
                list250.Add(item.ID);
            }
            else
            {
                list450.Add(item.ID);
            }
        }

        Debug.Log("[BIKE MENU HANDLER] Stock: " + listStock.Count + " 250: " + list250.Count + " 450: " + list450.Count);
    }

    /// <summary>
    /// Only UpgradeBike shows the level-up button. It then reads PlayerBikeXpData for selectedBike,
    /// so the bike must be owned.
    /// </summary>
    public void SetMenuSatus()
    {
        switch (MenuStatus)
        {
            case BikeMenuStatus.ChooseBike:
                LevelUpdateBikeBtn.SetActive(false);
                break;
            case BikeMenuStatus.ChooseCard:
                LevelUpdateBikeBtn.SetActive(false);
                break;
            case BikeMenuStatus.UpgradeBike:
                LevelUpdateBikeBtn.SetActive(true);
                int bikeLevel = PlayerBikeXpData.objectList[selectedBike].bike_lvl;
                
                LevelUpText.loc_Text = BikeStatsLevel.objectList[bikeLevel].cost.ToString();
                break;
            default:
                break;

        }
    }

    /// <summary>
    /// Returns the base spd, acc and grp values for a manufacturer and class, which serve as the
    /// zero point of the stat bars. Any class other than class_250 gets the 450 values.
    /// </summary>
    public Vector3 GetMinManufacturer(bikeManufacturer manufacturer , championshipCategory cat) {
        Vector3 retValue;
        switch (manufacturer) {
            case bikeManufacturer.Honda: 
                    if (cat == championshipCategory.class_250) {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_250_honda,
                            BaseManufacturersBikeStats.acc_min_250_honda,
                            BaseManufacturersBikeStats.grp_min_250_honda
                        );
                    } else {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_450_honda,
                            BaseManufacturersBikeStats.acc_min_450_honda,
                            BaseManufacturersBikeStats.grp_min_450_honda
                        );
                    }
                break;
            case bikeManufacturer.Husqvarna:
                    if (cat == championshipCategory.class_250) {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_250_husqvarna,
                            BaseManufacturersBikeStats.acc_min_250_husqvarna,
                            BaseManufacturersBikeStats.grp_min_250_husqvarna
                        );
                    } else {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_450_husqvarna,
                            BaseManufacturersBikeStats.acc_min_450_husqvarna,
                            BaseManufacturersBikeStats.grp_min_450_husqvarna
                        );
                    }
                break;
            case bikeManufacturer.Kawasaki:
                    if (cat == championshipCategory.class_250) {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_250_kawasaki,
                            BaseManufacturersBikeStats.acc_min_250_kawasaki,
                            BaseManufacturersBikeStats.grp_min_250_kawasaki
                        );
                    } else {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_450_kawasaki,
                            BaseManufacturersBikeStats.acc_min_450_kawasaki,
                            BaseManufacturersBikeStats.grp_min_450_kawasaki
                        );
                    }
                break;
            case bikeManufacturer.KTM:
                    if (cat == championshipCategory.class_250) {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_250_ktm,
                            BaseManufacturersBikeStats.acc_min_250_ktm,
                            BaseManufacturersBikeStats.grp_min_250_ktm
                        );
                    } else {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_450_ktm,
                            BaseManufacturersBikeStats.acc_min_450_ktm,
                            BaseManufacturersBikeStats.grp_min_450_ktm
                        );
                    }
                break;
            case bikeManufacturer.Suzuki:
                    if (cat == championshipCategory.class_250) {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_250_suzuki,
                            BaseManufacturersBikeStats.acc_min_250_suzuki,
                            BaseManufacturersBikeStats.grp_min_250_suzuki
                        );
                    } else {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_450_suzuki,
                            BaseManufacturersBikeStats.acc_min_450_suzuki,
                            BaseManufacturersBikeStats.grp_min_450_suzuki
                        );
                    }
                break;
             case bikeManufacturer.Yamaha:
                    if (cat == championshipCategory.class_250) {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_250_yamaha,
                            BaseManufacturersBikeStats.acc_min_250_yamaha,
                            BaseManufacturersBikeStats.grp_min_250_yamaha
                        );
                    } else {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_450_yamaha,
                            BaseManufacturersBikeStats.acc_min_450_yamaha,
                            BaseManufacturersBikeStats.grp_min_450_yamaha
                        );
                    }
                break;
            // A manufacturer without its own case gets the same values as the first case.
            default:
                    if (cat == championshipCategory.class_250) {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_250_honda,
                            BaseManufacturersBikeStats.acc_min_250_honda,
                            BaseManufacturersBikeStats.grp_min_250_honda
                        );
                    } else {
                        retValue = new Vector3(
                            BaseManufacturersBikeStats.spd_min_450_honda,
                            BaseManufacturersBikeStats.acc_min_450_honda,
                            BaseManufacturersBikeStats.grp_min_450_honda
                        );
                    }
                    break;
        }
        return retValue;
    }


    /// <summary>
    /// Always rebuilds all three categories, and listInt only sets the button tint and the scroll
    /// target. Every category adds two headers even when it is empty, so the header index math
    /// holds. For example, Championship (2) snaps to header 4, after the four Stock and Legacy
    /// headers.
    /// </summary>
    public void ListSelect (int listInt)
    {
        CreateBikeList((BikeListType)listInt);
        for (int i = 0; i < btnsBikeList.Length; i++)
        {
            btnsBikeList[i].targetGraphic.color = i == listInt ? btnBikeSelect : btnBikeNormal;
        }
        // Each category starts at its "450" header, the (listInt × 2)th header of the list.
        SnapTo(listBikeTuplas.FindAll(t => t.name == "tupla")[listInt * 2]);
        
    } 

    #endregion

    /// <summary>
    /// ForceUpdateCanvases runs first so the rows just created have their laid-out positions. The
    /// difference is the target's offset inside the content and does not depend on the current
    /// scroll. Putting it into anchoredPosition.y moves the target to where the content's own
    /// origin would be with no scroll, and x is left as it was.
    /// </summary>
    public void SnapTo (RectTransform target) {
        Canvas.ForceUpdateCanvases();
        Vector2 diff = (Vector2)scrollRect.transform.InverseTransformPoint (contentPanel.position)
        - (Vector2)scrollRect.transform.InverseTransformPoint (target.position);
        contentPanel.anchoredPosition = new Vector2(contentPanel.anchoredPosition.x, diff.y);
    }

    #region BtnFunziol

    /// <summary>
    /// Removes the new flag for this bike, then redraws everything that depends on the selection.
    /// The badges are recomputed last, so they already reflect that removal.
    /// </summary>
    public void BikeClick(string ID)
    {
        if (BikeData.newBikes.Contains(ID))
        {
            BikeData.newBikes.Remove(ID);
        }

        AudioManager.playEffect("Click_Navigation");
        // The skin resets only when the bike changes. The skin buttons change selectedSkin and
        // then call BikeClick with the same ID, so they rely on the skin being kept here.
        if(selectedBike != ID)
        {
            selectedSkin = -1;
        }
        selectedBike = ID;
        selectedBikeType = GetBikeListType(selectedBike);

        UpdateBikeList();
        SetMenuSatus();
        SetSelectBikeData ();
        ChangeBike(selectedBike, selectedSkin, true);
        SetSkinBtns();

        // An open skin menu is refreshed for the new bike. MenuSkinOpen closes it instead if the
        // new bike has no variations.
        if (skinMenu.activeSelf)
        {
            MenuSkinOpen();
        }
        btnSkin.gameObject.SetActive(BikeData.objectList[selectedBike].variations != 0);
        btnKey.gameObject.SetActive(BikeData.objectList[selectedBike].variations != 0);
        SetBtnsBadges();
    }

    /// <summary>
    /// stat 0 is speed, 1 is acceleration and 2 is grip. Any other value keeps the defaults "acc"
    /// and level 0. Max tells the cloud script which class table to use, 250 or 450.
    /// </summary>
    public void LevelUpStatsClick (int stat) {
        PlayerBikeXpData bikedata = PlayerBikeXpData.objectList [selectedBike];
        BikeData bdata = BikeData.objectList [selectedBike];
        string statsId = "acc";
        int lvl = 0;
        int Max = 250;
        switch (stat) {
            case 0:
                lvl = bikedata.spd_lvl;
                statsId = "spd";
                break;
            case 1:
                lvl = bikedata.acc_lvl;
                statsId = "acc";
                break;
            case 2:
                lvl = bikedata.grp_lvl;
                statsId = "grp";
                break;
            default: break;
        }
        if (bdata.championship == championshipCategory.class_250) {
            Max = 250;
        } else {
            Max = 450;
        }
        int price = UtilClass.GetBikesStatsLevelCost (bikedata.bike_lvl, lvl, selectedBike);
        // A cost of 0 means the stat cannot go higher, so the max-level popup is shown and no call
        // is made.
        if (price == 0) {
            PopUpHandler.ActivatePopup("lbl_max_level_title" , "lbl_max_level_text" , null);
            return;
        }
        // The client checks the balance first and skips the call when it is short. The cloud
        // script applies the upgrade and returns the new state.
        if (PlayerData.Instance.curr1 >= price) {
            string bikeInstanceId = PlayerData.Instance.PlayerBikes [selectedBike].instanceItemId;

            MenuNavigationManager.Instance.addLoading ();
            PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
                FunctionName = "UpgradeBikeStats",
                FunctionParameter = new {
                    bikeInstanceId,
                    statsId,
                    Max
                },
                RevisionSelection = PlayFab.ClientModels.CloudScriptRevisionOption.Latest
            };
            request.Log("[BIKE MENU HANDLER]");
            PlayFab.PlayFabClientAPI.ExecuteCloudScript (request,
            (PlayFab.ClientModels.ExecuteCloudScriptResult result) => {
                if (result.FunctionResult != null) {
                    result.LogResultLogs("[BIKE MENU HANDLER]");
                    // The reply is a JSON array. Only the first object is read: its "status" must
                    // be "OK", and its "playerBikeXp" replaces the local XP data before the UI is
                    // redrawn.
                    List<PlayFab.Json.JsonObject> repTmp = result.FunctionResult.ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();
                    if (repTmp [0]["status"].ToString() == "OK") {
                        List<PlayerBikeXpData> bikeXPList = repTmp [0]["playerBikeXp"].ToString().DeserializeObject<List<PlayerBikeXpData>>();
                        DataManager.Instance.parsePlayerBikeXP (bikeXPList);
                        DailyQuestRewardChecker.dailyQuests.IncrementBikePower(selectedBike, 1);
                        SetSelectBikeData ();
                        PlayerData.updateMoney ();

                        MenuNavigationManager.Instance.removeLoading ();
                        SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("Sink", new Firebase.Analytics.Parameter ("Cone", price), new Firebase.Analytics.Parameter ("BikeStatsUpgrade", statsId));
                        SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("BIKE:bikeStatsLevelUp");
                    } else {
                        SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("BIKE:bikeStatsLevelUpERROR");

                        MenuNavigationManager.Instance.removeLoading ();
                        // Confirming the error popup reloads playerBikeXp from PlayFab user data,
                        // so the screen matches the server again.
                        PopUpHandler.ActivatePopup("lbl_error", "lbl_try_again_later", null, "lbl_ok", () => {
                            StartCoroutine(GetPlayerBikeXp());
                        });
                    }
                } else {
                    if (result.Error != null) {
                        result.LogError ("[BIKE MENU HANDLER]");
                    }
                    result.LogLogs ("[BIKE MENU HANDLER]");
                    SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("BIKE:bikeStatsLevelUpERROR");

                    MenuNavigationManager.Instance.removeLoading ();
                    PopUpHandler.ActivatePopup("lbl_error", "lbl_try_again_later", null, "lbl_ok", () => {
                        StartCoroutine(GetPlayerBikeXp());
                    });
                }
            },
            (PlayFab.PlayFabError error) => {
                MenuNavigationManager.Instance.removeLoading ();
                Debug.Log ("Error calling ExecuteCloudScript " + request.FunctionName + ":\n" + error.ErrorMessage);
            });
        } else {
            // The shortfall passed on is price minus the C1 balance. For example, a cost of 500
            // with 320 owned asks for 180.
            PopupInappHandler.NotEnoughMoney(CurrencyType.C1, price - PlayerData.OwnedMoney(CurrencyType.C1));
        }
    }

    /// <summary>
    /// Works like LevelUpStatsClick but calls the script that raises the stat to its cap in one
    /// step. statQuantity is the cap minus the current level, so a cap of 10 at level 6 sends 4.
    /// </summary>
    public void LevelUpStatsMaxClick (int stat) {
        PlayerBikeXpData bikedata = PlayerBikeXpData.objectList [selectedBike];
        BikeData bdata = BikeData.objectList [selectedBike];
        string statsId = "acc";
        int lvl = 0;
        int lvlmax = UtilClass.GetMaxBikeStatsLevel(bikedata.bike_lvl, selectedBike);
        int Max = 250;
        switch (stat) {
            case 0:
                lvl = bikedata.spd_lvl;
                statsId = "spd";
                break;
            case 1:
                lvl = bikedata.acc_lvl;
                statsId = "acc";
                break;
            case 2:
                lvl = bikedata.grp_lvl;
                statsId = "grp";
                break;
            default: break;
        }
        if (bdata.championship == championshipCategory.class_250) {
            Max = 250;
        } else {
            Max = 450;
        }
        int price = UtilClass.GetBikesStatsLevelCost (bikedata.bike_lvl, lvl, selectedBike);
        // The gate is still the single-step cost at the current level, and 0 means the stat is
        // already at its limit.
        if (price == 0) {
            PopUpHandler.ActivatePopup("lbl_max_level_title" , "lbl_max_level_text" , null);
            return;
        }
        if (PlayerData.Instance.curr1 >= price) {
            string bikeInstanceId = PlayerData.Instance.PlayerBikes [selectedBike].instanceItemId;

            MenuNavigationManager.Instance.addLoading ();
            PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
                FunctionName = "UpgradeBikeStatsMax",
                FunctionParameter = new {
                    bikeInstanceId,
                    statsId,
                    Max,
                    statQuantity = lvlmax - lvl
                },
                RevisionSelection = PlayFab.ClientModels.CloudScriptRevisionOption.Latest
            };
            request.Log("[BIKE MENU HANDLER]");
            PlayFab.PlayFabClientAPI.ExecuteCloudScript (request,
            (PlayFab.ClientModels.ExecuteCloudScriptResult result) => {
                if (result.FunctionResult != null) {
                    result.LogResultLogs("[BIKE MENU HANDLER]");
                    List<PlayFab.Json.JsonObject> repTmp = result.FunctionResult.ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();
                    if (repTmp [0]["status"].ToString() == "OK") {
                        List<PlayerBikeXpData> bikeXPList = repTmp [0]["playerBikeXp"].ToString().DeserializeObject<List<PlayerBikeXpData>>();
                        DataManager.Instance.parsePlayerBikeXP (bikeXPList);
                        DailyQuestRewardChecker.dailyQuests.IncrementBikePower(selectedBike, 1);
                        SetSelectBikeData ();
                        PlayerData.updateMoney ();
                        
                        MenuNavigationManager.Instance.removeLoading ();
                        SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("Sink", new Firebase.Analytics.Parameter ("Cone", price), new Firebase.Analytics.Parameter ("BikeStatsUpgrade", statsId));
                        SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("BIKE:bikeStatsLevelUp");
                    } else {
                        SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("BIKE:bikeStatsLevelUpERROR");
                        
                        MenuNavigationManager.Instance.removeLoading ();
                        PopUpHandler.ActivatePopup("lbl_error", "lbl_try_again_later", null, "lbl_ok", () => {
                            StartCoroutine(GetPlayerBikeXp());
                        });
                    }
                } else {
                    if (result.Error != null) {
                        result.LogError ("[BIKE MENU HANDLER]");
                    }
                    result.LogLogs ("[BIKE MENU HANDLER]");
                    SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("BIKE:bikeStatsLevelUpERROR");
                    
                    MenuNavigationManager.Instance.removeLoading ();
                    PopUpHandler.ActivatePopup("lbl_error", "lbl_try_again_later", null, "lbl_ok", () => {
                        StartCoroutine(GetPlayerBikeXp());
                    });
                }
            },
            (PlayFab.PlayFabError error) => {
                MenuNavigationManager.Instance.removeLoading ();
                Debug.Log ("Error calling ExecuteCloudScript " + request.FunctionName + ":\n" + error.ErrorMessage);
            });
        } else {
            PopupInappHandler.NotEnoughMoney(CurrencyType.C1, price - PlayerData.OwnedMoney(CurrencyType.C1));
        }
    }

    /// <summary>
    /// Reads the "playerBikeXp" key from PlayFab user data, parses it and redraws. The success
    /// handler clears wait once the data is parsed, the error handler clears it as well, and the
    /// loop polls it every frame.
    /// </summary>
    IEnumerator GetPlayerBikeXp()
    {
        bool wait = true;
        MenuNavigationManager.Instance.addLoading();

        PlayFab.ClientModels.GetUserDataRequest usdRequest = new PlayFab.ClientModels.GetUserDataRequest()
        {
            Keys = new List<string>
            {
                "playerBikeXp",
            }
        };
        PlayFab.PlayFabClientAPI.GetUserData
        (usdRequest,
            usdResult => {
                if (usdResult.Data.ContainsKey("playerBikeXp"))
                {
                    var bikeXP = usdResult.Data["playerBikeXp"].Value.DeserializeObject<List<PlayerBikeXpData>>();
                    DataManager.Instance.parsePlayerBikeXP(bikeXP);
                    SetSelectBikeData();
                    Debug.Log("[BIKE MENU HANDLER] Bike stats updated.");
                    wait = false;
                }
            },
            error => {
                Debug.Log("Error calling GetUserData:\n" + error.ErrorMessage);
                wait = false;
            }
        );

        while (wait)
            yield return null;

        MenuNavigationManager.Instance.removeLoading();
    }

    /// <summary>
    /// The landing page is set before navigating, so the shop opens on the coins page.
    /// </summary>
    public void GotoShop () {
        StoreHandler.landingPage = StoreHandler.StorePage.Coins;
        MenuNavigationManager.Instance.Goto ("shop", navPosition.shop);
    }

    /// <summary>
    /// When the stats are showing, this puts the preview back to the equipped bike and skin, with
    /// its rider since noRider defaults to false, and leaves the menu. From the skin upgrade view
    /// it only returns to the list.
    /// </summary>
    public void BackClick()
    {
        if (statHolder.activeSelf)
        {
            Light.SetActive(true);
            AudioManager.playEffect("Click_Back");
            ChangeBike(PlayerData.Instance.equippedBike, PlayerData.Instance.equippedSkin);
            MenuNavigationManager.Instance.Back();
        }
        else
        {
            MenuUpgradeClose();
        }
    }

    /// <summary>
    /// The choice is written to PlayerData before the preview is reloaded and the selection is
    /// saved, then the menu closes.
    /// </summary>
    public void EcquipBikeClick()
    {
        AudioManager.playEffect("Click_generic");
        PlayerData.Instance.equippedBike = selectedBike;
        PlayerData.Instance.equippedSkin = selectedSkin;
        ChangeBike(PlayerData.Instance.equippedBike, PlayerData.Instance.equippedSkin);
        PlayerData.SaveEquippedBike ();
        MenuNavigationManager.Instance.Back();
    }

    /// <summary>
    /// The cost is BikeStatsLevel at the current bike level, paid in C3. The reply's "playerBikeXp"
    /// is applied with no status field checked, and achievements and analytics use the level read
    /// back from the updated data.
    /// </summary>
    public void BikeLevelUpClick () {
        int lvl = PlayerBikeXpData.objectList [selectedBike].bike_lvl;
        int cost = BikeStatsLevel.objectList [lvl].cost;

        // FIRST CHECK BY CLIENT
        if (PlayerData.Instance.curr3 >= cost) {

            MenuNavigationManager.Instance.addLoading ();
            POwnedBikes ownedBike = PlayerData.Instance.PlayerBikes [selectedBike];

            PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
                FunctionName = "UpgradeBikeLvl",
                FunctionParameter = new {
                    bikeInstanceId = ownedBike.instanceItemId
                },
                RevisionSelection = PlayFab.ClientModels.CloudScriptRevisionOption.Latest
            };
            PlayFab.PlayFabClientAPI.ExecuteCloudScript (request, 
                                                        (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>  {
                // A script error comes back with no function result.
                if (result.FunctionResult == null) {
                    MenuNavigationManager.Instance.removeLoading ();
                    PopUpHandler.ActivatePopup("lbl_errcrate_title", "lbl_errcrate_text");
                    PlayerData.updateMoney ();
                    return;
                }
                List<PlayFab.Json.JsonObject> repTmp = result.FunctionResult.ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();
                    List<PlayerBikeXpData> bikeXPList = repTmp [0]["playerBikeXp"].ToString().DeserializeObject<List<PlayerBikeXpData>>();
                DataManager.Instance.parsePlayerBikeXP (bikeXPList);

                // Read after parsePlayerBikeXP, so bike_lvl is already the new level.
                PlayerBikeXpData bikeXp = PlayerBikeXpData.objectList [selectedBike];

                DailyQuestRewardChecker.dailyQuests.IncrementBikeRarity(ownedBike.id, 1);
                AchievementChecker.achievements.AssignValueIncremented(AchievementType.Raggiungi_Xlevel_Ybike, 0, bikeXp.bike_lvl);
                AchievementChecker.SaveAchievements();
                SetSelectBikeData ();
                PlayerData.updateMoney ();
                UpdateBikeList();

                MenuNavigationManager.Instance.removeLoading ();
                SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("Sink", new Firebase.Analytics.Parameter ("Cthree", cost), new Firebase.Analytics.Parameter ("BikeLevelUp", ownedBike.id));
                SA.FirebaseWrapper.FirebaseWrapper.Instance.Analytics.LogEvent ("BIKE:bikeLevelUp", "BIKE:bikeLevelUp", bikeXp.bike_lvl);
                
            },
                                                        (PlayFab.PlayFabError error) =>  {
                // A failed call also refreshes money, so the shown balance matches the server.
                MenuNavigationManager.Instance.removeLoading ();
                PopUpHandler.ActivatePopup("lbl_errcrate_title", "lbl_errcrate_text");
                PlayerData.updateMoney ();
            }
                                                        );
        } else {
            // The popup keys are built from the enum name, for example "lbl_no_" + C3 + "_title".
            PopUpHandler.ActivatePopup("lbl_no_" + CurrencyType.C3 + "_title", "lbl_no_" + CurrencyType.C3 + "_text", null, "lbl_ok", null, string.Empty, null, true);
        }
    }

    /// <summary>
    /// Finishes the selected bike's timed upgrade at once, then redraws the panel and the list
    /// rows.
    /// </summary>
    public void UpgradeBikeClick()
    {
        UpgradeBikeCall(selectedBike, () => {
            SetSelectBikeData();
            UpdateBikeList();
        });
    }

    /// <summary>
    /// Static so that other screens can finish a bike's timed upgrade at once. useMoney must
    /// succeed before any request is sent. Both the error handler and a reply with no function
    /// result refresh money afterwards, which brings the client balance back in line after a failed
    /// call.
    /// </summary>
    public static void UpgradeBikeCall(string bikeId, System.Action callback)
    {
        int price = PlayerBikeXpData.objectList[bikeId].GetPriceToUpgrade();
        if (PlayerData.useMoney(price, CurrencyType.C2, "none", string.Empty))
        {
            MenuNavigationManager.Instance.addLoading();
            PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest
            {
                FunctionName = "UpgradeBikeLvlNow",
                FunctionParameter = new
                {
                    bikeInstanceId = PlayerData.Instance.PlayerBikes[bikeId].instanceItemId
                },
                RevisionSelection = PlayFab.ClientModels.CloudScriptRevisionOption.Latest
            };
            PlayFab.PlayFabClientAPI.ExecuteCloudScript(request,
                                                        (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                                                        {
                                                            if (result.FunctionResult == null)
                                                            {
                                                                MenuNavigationManager.Instance.removeLoading();
                                                                PopUpHandler.ActivatePopup("lbl_errcrate_title", "lbl_errcrate_text");
                                                                PlayerData.updateMoney();
                                                                return;
                                                            }
                                                            List<PlayFab.Json.JsonObject> repTmp = result.FunctionResult.ToString().DeserializeObject<List<PlayFab.Json.JsonObject>>();
                                                            List<PlayerBikeXpData> bikeXPList = repTmp[0]["playerBikeXp"].ToString().DeserializeObject<List<PlayerBikeXpData>>();
                                                            DataManager.Instance.parsePlayerBikeXP(bikeXPList);

                                                            PlayerData.updateMoney();
                                                            // The callback runs after the new XP data is parsed
                                                            // and before the loading indicator is removed, so a
                                                            // redraw inside it sees the new level.
                                                            if (callback != null)
                                                                callback();

                                                            MenuNavigationManager.Instance.removeLoading();

                                                            Firebase.Analytics.FirebaseAnalytics.LogEvent("upgrade_bike_start", new Firebase.Analytics.Parameter("bike_level", PlayerBikeXpData.objectList[bikeId].bike_lvl));

                                                        },
                                                        (PlayFab.PlayFabError error) =>
                                                        {
                                                            MenuNavigationManager.Instance.removeLoading();
                                                            PopUpHandler.ActivatePopup("lbl_errcrate_title", "lbl_errcrate_text");
                                                            PlayerData.updateMoney();
                                                        }
                                                        );
        }
        else
        {
            PopupInappHandler.NotEnoughMoney(CurrencyType.C2, price - PlayerData.OwnedMoney(CurrencyType.C2));
        }
    }

    /// <summary>
    /// default is grouped with Stock, so any value outside the enum gets the Stock list.
    /// </summary>
    List<string> GetBikeList(BikeListType listType)
    {
        List<string> list;
        switch (listType)
        {
            default:
            case BikeListType.Stock:
                list = listStock;
                break;
            case BikeListType.Legacy:
                list = listLegacy;
                break;
            case BikeListType.Championship:
                list = listChampionship;
                break;
        }

        return list;
    }

    /// <summary>
    /// Championship is checked first, then Legacy. Any ID in neither list, including one
    /// SetCategories skipped, counts as Stock.
    /// </summary>
    BikeListType GetBikeListType(string id)
    {
        if(listChampionship.Contains(id))
        {
            return BikeListType.Championship;
        }
        else if (listLegacy.Contains(id))
        {
            return BikeListType.Legacy;
        }

        return BikeListType.Stock;        
    }

    /// <summary>
    /// Builds all three categories whatever listType is, in the fixed order Stock, Legacy,
    /// Championship, each with a 450 section then a 250 section. ListSelect and SetTitleTupla
    /// depend on that layout.
    /// </summary>
    public void CreateBikeList (BikeListType listType) {
        ResetBikeList ();
        var list = GetBikeList(BikeListType.Stock);
        InstantiateSection(ref listBikeTuplas, "450", list450, list);
        InstantiateSection(ref listBikeTuplas, "250", list250, list);

        list = GetBikeList(BikeListType.Legacy);
        InstantiateSection(ref listBikeTuplas, "450", list450, list);
        InstantiateSection(ref listBikeTuplas, "250", list250, list);

        list = GetBikeList(BikeListType.Championship);
        InstantiateSection(ref listBikeTuplas, "450", list450, list);
        InstantiateSection(ref listBikeTuplas, "250", list250, list);

        listScroll.onValueChanged.RemoveAllListeners ();
        listScroll.onValueChanged.AddListener(SetTitleTupla);
        // The sticky header starts from the first header row and from the bike row right after it.
        listTupla.text = listScroll.content.GetChild(0).GetComponentInChildren<UnityEngine.UI.Text>().text;
        listTitle.text = (GetBikeListType(listScroll.content.GetChild(1).GetComponentInChildren<TuplaBikeHandler>().data.ID)).ToString();
    }

    /// <summary>
    /// Scans the content children from the bottom up and stops at the first row that sits above the
    /// sticky label; in Unity UI, y grows upward. From there it walks up to the nearest header.
    /// With rows [H0, B1, B2, H3, B4], if only B4 is below the label, H3's title is shown along
    /// with B4's category.
    /// </summary>
    void SetTitleTupla (Vector2 v) {
        UnityEngine.UI.Text title = null;
        TuplaBikeHandler firstBike = null;
        for (int i = listScroll.content.childCount - 1; i >= 0 && (title == null || firstBike == null); i--) {
            if (listScroll.content.GetChild (i).position.y > listTupla.rectTransform.position.y) {
                for (int j = i; j >= 0 && (title == null || firstBike == null); j--) {
                    if (listScroll.content.GetChild (j).name == "tupla" && title == null) {
                        title = listScroll.content.GetChild (j).GetComponentInChildren <UnityEngine.UI.Text>();
                        // The row right after a header is taken as the bike that gives the section
                        // its category.
                        firstBike = listScroll.content.GetChild (j + 1).GetComponentInChildren <TuplaBikeHandler>();
                    }
                }
            }
        }
        if(title == null || firstBike == null)
        {//fix when there are no items to show.
            title = listScroll.content.GetChild(0).GetComponentInChildren<UnityEngine.UI.Text>();
            firstBike = listScroll.content.GetChild(1).GetComponentInChildren<TuplaBikeHandler>();
        }

        listTupla.text = title.text;
        listTitle.text = (GetBikeListType(firstBike.data.ID)).ToString();

    }

    /// <summary>
    /// A header is always added, even when no bike matches, which keeps two headers per category.
    /// Bikes are added in the order of cat (the 250 or 450 list), and only those also in
    /// bikesToInstantiate.
    /// </summary>
    void InstantiateSection(ref List<RectTransform> listBikeTuplas, string sectionTitle, List<string> cat, List<string> bikesToInstantiate)
    {
        var go = TransformExtensions.InstantiateAsChild (BikeListHolder.transform, BikeTitleTupla, new Vector3 (), new Quaternion (), true);
        RectTransform rt = go.GetComponent<RectTransform> ();
        rt.GetComponentInChildren<UnityEngine.UI.Text>().text = sectionTitle;
        rt.name = "tupla";
        listBikeTuplas.Add (rt);

        for (int i = 0; i < cat.Count; i++) {
            if (bikesToInstantiate.Contains(cat [i])) {
                // idBike is declared inside the loop, so each click delegate captures its own bike
                // ID rather than a shared loop variable.
                string idBike = cat [i];
                go = TransformExtensions.InstantiateAsChild (BikeListHolder.transform, BikeTupla, new Vector3 (), new Quaternion (), true);
                rt = go.GetComponent<RectTransform> ();
                rt.name = "bike";
                rt.GetComponent<TuplaBikeHandler> ().SetTuplaBike (BikeData.objectList [idBike], selectedBike);
                rt.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener(delegate {BikeClick (idBike);});
                listBikeTuplas.Add (rt);
            }
        }
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame. The tracking list is replaced so that
    /// later lookups only see the new rows.
    /// </summary>
    void ResetBikeList () {
        for (int i = 0; i < listBikeTuplas.Count; i++) {
            Destroy (listBikeTuplas [i].gameObject);
        }

        listBikeTuplas = new List<RectTransform>();
    }

    /// <summary>
    /// Passes the current selection to every bike row so each one can update its selected look.
    /// Header rows have no TuplaBikeHandler and are skipped.
    /// </summary>
    void UpdateBikeList()
    {
        for (int i = 0; i < listBikeTuplas.Count; i++) {
            RectTransform rt = listBikeTuplas[i];
            if(rt.GetComponent<TuplaBikeHandler>())
            {
                rt.GetComponent<TuplaBikeHandler>().SetTuplaBike(rt.GetComponent<TuplaBikeHandler>().data, selectedBike);
            }
        }
    }

#endregion

#region Skin list

    /// <summary>
    /// Steps through the skins from -1 (base) up to variations - 1. With 3 variations it goes -1,
    /// 0, 1, 2 and then stops. It calls BikeClick with the same ID, so the new skin is kept.
    /// </summary>
    public void BtnSkinUp()
    {
        if(selectedSkin < BikeData.objectList[selectedBike].variations - 1)
        {
            selectedSkin++;
            BikeClick(selectedBike);
        }
    }

    /// <summary>
    /// Steps down no further than -1, the base bike.
    /// </summary>
    public void BtnSkinDown()
    {
        if(selectedSkin > -1)
        {
            selectedSkin--;
            BikeClick(selectedBike);
        }
    }

    /// <summary>
    /// Any index outside 0 to variations - 1, negative ones included, falls back to the base bike.
    /// </summary>
    public void SetSkin(int index)
    {
        if(index < BikeData.objectList[selectedBike].variations && index > -1)
        {
            selectedSkin = index;
            BikeClick(selectedBike);
        }
        else
        {
            selectedSkin = -1;
            BikeClick(selectedBike);
        }
    }

    /// <summary>
    /// A variation of 0 or more loads the model "ID-variation", and -1 loads the plain ID.
    /// </summary>
    private void ChangeBike (string bikeId, int variation, bool noRider = false) {
        if (variation > -1) {
            LoadPlayerMenuBike.Instance.ChangeBike(bikeId + "-" + variation, noRider);
        } else {
            LoadPlayerMenuBike.Instance.ChangeBike(bikeId, noRider);
        }        
    }

    void SetSkinBtns() {
        btnSkin.gameObject.SetActive(BikeData.objectList[selectedBike].variations != 0);
        btnKey.gameObject.SetActive(BikeData.objectList[selectedBike].variations != 0);
    }

    #region Bike skin menu
    /// <summary>
    /// Hides the list and stats to show the skin panel. statHolder's inactive state is what
    /// BackClick and OnEnable use to detect this view.
    /// </summary>
    public void MenuUpgradeOpen()
    {
        listHolder.SetActive(false);
        statHolder.SetActive(false);
        upgradeBtn.SetActive(false);

        pnl_skins.SetActive(true);

        PopulateSkin();
    }

    public void MenuUpgradeClose()
    {
        listHolder.SetActive(true);
        statHolder.SetActive(true);
        upgradeBtn.SetActive(BikeData.objectList[selectedBike].variations != 0);

        pnl_skins.SetActive(false);
    }

    /// <summary>
    /// With no variations this closes the menu instead. BikeClick relies on that when it moves from
    /// a bike with skins to one without.
    /// </summary>
    public void MenuSkinOpen()
    {
        if (BikeData.objectList[selectedBike].variations > 0)
        {
            skinMenu.SetActive(true);
            pnl_engine.SetActive(false);
            pnl_exhaust.SetActive(false);
            pnl_suspension.SetActive(false);
            pnl_skins.SetActive(true);
            // The tab sprites show which of the two modes is active.
            btnSkin.sprite = selectedButton;
            btnKey.sprite = unselectedButton;
            PopulateSkin();
        }
        else
        {
            MenuSkinClose();
        }
    }

    public void MenuSkinClose()
    {
        skinMenu.SetActive(false);
        pnl_engine.SetActive(true);
        pnl_exhaust.SetActive(true);
        pnl_suspension.SetActive(true);
        pnl_skins.SetActive(false);
        btnSkin.sprite = unselectedButton;
        btnKey.sprite = selectedButton;
    }

    /// <summary>
    /// Entry 0 is the base bike, followed by "ID-0" onward. SetButton receives i - 1 to match the
    /// selectedSkin convention. With 2 variations the IDs are "X", "X-0" and "X-1", with skin
    /// indices -1, 0 and 1.
    /// </summary>
    void PopulateSkin()
    {
        skinPrefabsList = new List<SkinPrefabHandler>();

        List<string> skinIds = new List<string>();
        skinIds.Add(selectedBike);
        for (int i = 0; i < BikeData.objectList[selectedBike].variations; i++)
        {
            skinIds.Add(selectedBike + "-" + i);
        }
        
        skinContentHolder.gameObject.InstantiateGuiList<SkinPrefabHandler>(skinIds.Count, (r, i) =>
        {
            r.SetButton(this, skinIds[i], i - 1);
            skinPrefabsList.Add(r);
        });
    }

    #endregion

#endregion



    /// <summary>
    /// Refreshes the player's inventory.
    /// </summary>
    public void PlayefabCardUseSECCESS()
    {
        PlayerData.updateInventory();
    }


    public void PlayefabCardUseERROR()
    {
    }

    /// <summary>
    /// Bikes with no store product are bought through the shop reached from the paddock.
    /// </summary>
    public void BuyBikeCrate()
    {
        PaddockHandler.Instance.GotoShop(false);
    }

    public void BuyBikeClick (BikeData StoreId) {
        Debug.Log("ho cliccato qua");

        // The callback runs on a successful purchase and reloads the player's data.
        GlobalStoreManager.Purchase(StoreId.playstore, () =>
        {
            ActivePopUpStoreInApp(StoreId);
        });
    }

    public void ActivePopUpStoreInApp (BikeData bd) {
        MenuNavigationManager.Instance.addLoading ();
        StartCoroutine (ReloadInfo ());
    }

    /// <summary>
    /// Waits for the inventory refresh before requesting the bike stats, then waits for those too.
    /// Only after both are done does it redraw, so a bike just bought shows as owned.
    /// </summary>
    IEnumerator ReloadInfo () {
        PlayerData.updateInventory ();
        while (!PlayerData.InventoryReady)
            yield return null;
        PlayerData.updateBikeStats(null);
        while (!PlayerData.BikeStatsUpdate)
            yield return null;
        MenuNavigationManager.Instance.removeLoading ();
        SetSelectBikeData ();
        UpdateBikeList ();
    }

    /// <summary>
    /// Serializable so each stat row's widgets can be assigned inline on this handler in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class UpgradeTupla
    {
        public UnityEngine.UI.Text lvl;
        public UnityEngine.UI.Button oneBtn;
        public UnityEngine.UI.Text oneTxtTo;
        public UnityEngine.UI.Text oneTxtPrice;


        public UnityEngine.UI.Button allBtn;
        public UnityEngine.UI.Text allTxtTo;
        public UnityEngine.UI.Text allTxtPrice;
        int allPrice;


        /// <summary>
        /// The "all" price sums the single-step costs from statLvl through statLvlMax, both ends
        /// included. At level 8 with a cap of 10 it adds the costs at levels 8, 9 and 10.
        /// </summary>
        public void Set(int bikeLvl, string bikeId, int statLvl, int statLvlMax)
        {
            lvl.text = statLvl + " / " + statLvlMax;

            oneTxtTo.text = LocalizedString.GetText("lbl_upgrade_to_lvl") + " " + (statLvl + 1);
            oneTxtPrice.text = UtilClass.GetBikesStatsLevelCost(bikeLvl, statLvl, bikeId).ToString();


            allTxtTo.text = LocalizedString.GetText("lbl_upgrade_to_lvl_max");
            allPrice = 0;
            for (int i = statLvl; i <= statLvlMax; i++)
            {
                allPrice += UtilClass.GetBikesStatsLevelCost(bikeLvl, i, bikeId);
            }
            allTxtPrice.text = allPrice.ToString();
        }

        /// <summary>
        /// The single-step button needs at least one level left, and the "all" button at least two.
        /// At level 8 with a cap of 10 both show, at 9 only the single-step button shows, and at 10
        /// neither does.
        /// </summary>
        public void Enable(int lvl, int max)
        {
            oneBtn.gameObject.SetActive(lvl < max);
            allBtn.gameObject.SetActive(lvl + 1 < max);
        }

        public void Disable()
        {
            oneBtn.gameObject.SetActive(false);
            allBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The values double as indices into btnsBikeList, and ListSelect also uses them to find a
    /// category's first header.
    /// </summary>
    public enum BikeListType
    {
        Stock = 0,
        Legacy = 1,
        Championship = 2
    }
}
