using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using SA.CrossPlatform.InApp;
using UnityEngine;
using Xunit;

/// <summary>The shop, purchases and VIP.</summary>
public class ShopTests : GameTest
{

    /// <summary>
    /// Balances are read from the server, not from the client.
    /// </summary>
    static int Balance(string code) { return PlayFabServer.Balance(Me, code); }

    /// <summary>Taps the first listed button whose line holds path and text.</summary>
    bool Listed(string path) { return Tap("buttons").Contains(path); }

    /// <summary>
    /// Logs in, opens the shop and clicks the "Panel_shop/Tab" + tab tab.
    /// </summary>
    void OpenShop(string tab)
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoShop");
        Click("Panel_shop/Tab" + tab);
    }

    [Fact]
    public void ShopOpensOnEachTabWithItsRowsAndPrices()
    {
        LoginAsGuest();
        Tap("BarraManager.CoinClick");
        string shop = Tap("show StoreHandler");
        Assert.Contains("[on ] CoinPanel", shop);
        Assert.Contains("CoinBtn1/Quantity: \"5000\"", shop);
        Assert.Contains("CoinBtn1/DiscountText: \"10%\"", shop);
        Assert.Contains("CoinBtn0/Price: \"0.00\"", shop);          // the billing stand-in's price
        Click("Panel_shop/TabBucks");
        Assert.Contains("BucksBtn1/Quantity: \"300\"", Tap("show StoreHandler"));
        Click("Panel_shop/TabEnergy");
        shop = Tap("show StoreHandler");
        Assert.Contains("[off] CoinPanel", shop);
        Assert.Contains("EnergyBtn2/Price: \"25\"", shop);
        Assert.Contains("EnergyBtn2/Quantity: \"15\"", shop);
        Click("Panel_shop/TabCrate");
        string crates = Tap("show CrateStoreHandler");
        Assert.Contains("Name: \"250 crate\"", crates);
        Assert.Contains("Price: \"150\"", crates);
        Click("Panel_shop/TabBundles");
        Assert.Contains("Name: \"Starter pack\"", Tap("show BundleStoreHandler"));

        Click("Panel_shop/TabVips");
        Assert.Contains("[on ] pnlVip", Tap("show StoreHandler"));
        Tap("StoreHandler.BackClick");                                // VIP -> the list
        shop = Tap("show StoreHandler");
        Assert.Contains("[off] pnlVip", shop);
        Assert.Contains("[on ] pnlStore", shop);
        Tap("StoreHandler.BackClick");                                // the list -> the paddock
        Assert.False(Find<StoreHandler>().gameObject.activeInHierarchy);
        Assert.True(Find<PaddockHandler>().gameObject.activeInHierarchy);
    }

    [Fact]
    public void CoinsAreRefusedUnpaidAndOncePaidGrantCoinsAndVipPointsAlsoAfterARestart()
    {
        LoginAsGuest();
        int c1 = Balance("C1");
        Tap("BarraManager.CoinClick");
        // An unpaid purchase shows Error and leaves the coins as they were.
        Click("CoinBtn0");
        Assert.Contains("lbl_title: \"Error\"", Tap("show PopUpHandler"));
        Assert.Equal(c1, Balance("C1"));
        Tap("PopUpHandler.Btn1Click");

        // Approves a single purchase of this product.
        BillingTestHooks.ApproveNextPurchase("sx_coins_small");
        Click("CoinBtn0");
        // The small coin pack gives 1000 coins.
        Assert.Contains("lbl_text: \"+1000\"", Tap("show PopUpHandler"));
        Assert.Equal(c1 + 1000, Balance("C1"));
        Tap("PopUpHandler.Btn1Click");                               // Collect -> VIP points
        Assert.Contains("+ 10 VIP POINTS", Tap("show PopUpVipPointsHandler"));
        // The purchase adds 10 VIP points on the server.
        Assert.Equal("10", PlayFabServer.GetData(Me, "vipXP"));
        Assert.Equal(c1 + 1000, PlayerData.Instance.curr1);

        // A second start in the same process: the store manager and billing client it keeps still answer.
        StartManager.bundleShow = true;                               // the bundle offer would open the shop first
        Restart();
        LoginAsGuest();
        Tap("BarraManager.CoinClick");
        BillingTestHooks.ApproveNextPurchase("sx_coins_small");
        Click("CoinBtn0");
        // The second approved purchase adds another 1000: c1 + 2000.
        Assert.Equal(c1 + 2000, Balance("C1"));
    }

    [Fact]
    public void EnergyIsBoughtWithBucksUntilTheyRunOut()
    {
        OpenShop("Energy");
        Click("EnergyBtn2");                                          // 15 EN for 25 C2
        // Bucks 50 − 25 = 25; energy 10 + 15 = 25.
        Assert.Equal(25, Balance("C2"));
        Assert.Equal(25, Balance("EN"));
        string popup = Tap("show PopUpStoreHandler");
        Assert.Contains("Congratulations!", popup);
        // An energy purchase earns 3 VIP points.
        Assert.Contains("+ 3 VIP POINTS", popup);
        Click("EnergyBtn2");
        Assert.Equal(0, Balance("C2"));

        Click("EnergyBtn2");                                          // not enough bucks
        Assert.Contains("Not enough bucks", Tap("show PopUpHandler"));
        // Energy stays at 10 + 15 + 15 = 40.
        Assert.Equal(40, Balance("EN"));
        Assert.Equal(0, Balance("C2"));
    }

    [Fact]
    public void AdsGiveEnergyUntilTheCooldownWhichCountsDownAndEnds()
    {
        OpenShop("Energy");
        int en = Balance("EN"), watched = 0;
        // The count bound stops the loop if the button never disappears.
        while (Listed("EnergyBtn0") && watched < 3)
        {
            Click("EnergyBtn0");
            // Btn1 collects the ad's reward.
            Tap("PopUpHandler.Btn1Click");
            watched++;
            Assert.Equal(en + 3 * watched, Balance("EN"));           // VIP 1: bonus_energy 3
        }
        Assert.Equal(3, watched);                                     // a new install's first window: three ads
        Assert.False(Listed("EnergyBtn0"));
        // The cooldown starts just under ten minutes.
        Assert.Contains("energyCdText: \"- 09:5", Tap("show StoreHandler"));

        // Ten minutes pass: the game's stored ad timer and the server's ad record are moved back.
        UtilityTimes.SetTimer("Ads_recharge", DateTime.UtcNow.AddSeconds(-601));
        // Both the client timer and the server record must be reset; 601 s is one second past ten
        // minutes.
        PlayFabServer.SetInternal(Me, "ads_Ads_recharge", new JObject());
        // Two frames let the label refresh.
        Tap("frames 2");
        Assert.Contains("energyCdText: \"Free energy\"", Tap("show StoreHandler"));
        Click("EnergyBtn0");
        Assert.Equal(en + 3 * (watched + 1), Balance("EN"));
    }

    [Fact]
    public void CrateOddsShowAndACrateIsBoughtWithBucksOrRefused()
    {
        OpenShop("Crate");
        Click("CrateBtn(Clone)/btnInfo");
        Assert.Contains("Jake Miller YZ250F 70% chance", Tap("show PopUpPerc"));
        Tap("PopUpPerc.CloseClick");

        Click("CrateBtn(Clone)", "\"250 crate\"");                     // 100 C2, 50 owned
        Assert.Contains("Not enough bucks", Tap("show PopUpHandler"));
        Assert.Equal(50, Balance("C2"));
        Tap("PopUpHandler.Btn1Click");

        PlayFabServer.AddCurrency(Me, "C2", 100);                     // arranged: bucks for the crate
        Tap("PlayerData.updateMoney");
        Click("CrateBtn(Clone)", "\"250 crate\"");
        // Bucks 150 − 100 = 50.
        Assert.Equal(50, Balance("C2"));
        // The crate grants either m_01 or m_02.
        Assert.True(PlayFabServer.FindItem(Me, "ItemId", "m_01") != null || PlayFabServer.FindItem(Me, "ItemId", "m_02") != null);
        Assert.True(Find<CrateOpenHandler>().gameObject.activeInHierarchy);
    }

    [Fact]
    public void BundleOfferOpensTheShopOnceAfterTheDailyReward()
    {
        LoginAsGuest();
        // The paddock shows the offer's countdown as "- ...".
        Assert.StartsWith("- ", Find<PaddockHandler>().timerBundlePackText.text);
        Assert.False(Find<StoreHandler>().gameObject.activeInHierarchy);
        Click("Panel_rewards/btnCollect");
        // 60 frames let the offer open the shop after Collect.
        Tap("frames 60");
        Assert.True(Find<StoreHandler>().gameObject.activeInHierarchy);
        Assert.Contains("Name: \"Starter pack\"", Tap("show BundleStoreHandler"));
        // The flag is set, so the offer does not open again during this start.
        Assert.True(StartManager.bundleShow);
    }

    [Fact]
    public void BundlePackIsRefusedUnpaidAndOncePaidOpensItsCrateGrantsItsCoinsAndIsGone()
    {
        OpenShop("Bundles");
        int c1 = Balance("C1");
        Click("BundlePack(Clone)/BtnBuy");
        Assert.Contains("lbl_title: \"Error\"", Tap("show PopUpHandler"));
        Assert.Equal(c1, Balance("C1"));
        Tap("PopUpHandler.Btn1Click");

        BillingTestHooks.ApproveNextPurchase("sx_bundle_starter");
        Click("BundlePack(Clone)/BtnBuy");
        // The bundle gives 3000 C1 and 100 C2 (50 + 100 = 150).
        Assert.Equal(c1 + 3000, Balance("C1"));
        Assert.Equal(150, Balance("C2"));
        Assert.True(Find<CrateOpenHandler>().gameObject.activeInHierarchy);
        Tap("CrateOpenHandler.BtnOpen");
        Tap("CrateOpenHandler.BtnContinue");
        // The purchase is recorded, and afterwards the bundle tab is empty.
        Assert.Equal("#1", PlayFabServer.GetData(Me, "bundlepacks_bought"));
        Tap("PaddockHandler.GotoShop");
        Click("Panel_shop/TabBundles");
        Assert.Contains("[on ] textBundlesEmpty", Tap("show BundleStoreHandler"));
    }

    [Fact]
    public void VipTabShowsLevelPointsAndBonusGridAndHidesTheNextTierAtTheTop()
    {
        OpenShop("Vips");
        string vip = Tap("show VipPanelHandler");
        Assert.Contains("nameTier: \"VIP 1\"", vip);
        // VIP 2 needs 100 points.
        Assert.Contains("nextTierPoints: \"100\"", vip);
        Assert.Contains("nextTierName: \"VIP 2\"", vip);
        Assert.Contains("IconVipGrid(Clone)/VipCellText: \"VIP 3\"", vip);
        Assert.Contains("TextVipGrid(Clone)/VipCellText: \"+300\"", vip);   // free coins at VIP 3
        Assert.Contains("TextVipGrid(Clone)/VipCellText: \"+5\"", vip);     // ad energy at VIP 3

        PlayFabServer.SetData(Me, "vipLevel", "3");                  // arranged: the top tier
        PlayFabServer.Save();
        Restart();
        OpenShop("Vips");
        vip = Tap("show VipPanelHandler");
        Assert.Contains("nameTier: \"VIP 3\"", vip);
        // At the top tier the next tier's name is empty and its icon is disabled.
        Assert.Contains("nextTierName: \"\"", vip);
        Assert.False(Find<VipPanelHandler>().iconNextTier.enabled);
    }

    [Fact]
    public void CardsOfAPurchaseFlipWhenTheButtonIsTapped()
    {
        OpenShop("Energy");
        var popup = Find<StoreHandler>().pnlPopUpStore;
        // Opened directly so that the cards can be checked without a purchase.
        popup.SetActive(true);
        var handler = popup.GetComponent<PopUpStoreHandler>();
        // Every CardData entry is dealt, three in all.
        handler.SetPopUpCards("lbl_congratulation", CardData.objectList.Values.ToList());
        var cards = handler.CardParent.GetComponentsInChildren<NewCardAnimationHandler>();
        Assert.Equal(3, cards.Length);
        Assert.Equal("CardSpd", cards[0].imgIcon.sprite.name);

        handler.buttonPopUpPnl.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Tap("frames 3");
        Assert.True(cards[0].rotation);
        // Called as the animation event would call it; it swaps Front for Back.
        cards[0].ChangeAnim();                                        // the animation's event
        Assert.True(cards[0].Back.activeSelf);
        Assert.False(cards[0].Front.activeSelf);
        Tap("settle");
        Assert.True(cards.All(c => c.rotation));
        // After settling, every card has flipped and the popup has closed.
        Assert.False(popup.activeSelf);
    }

    [Fact]
    public void VipPointsFillTheBarAndALevelUpSavesTheNewLevelWithTheRest()
    {
        OpenShop("Energy");
        // 30 of the 100 points needed for VIP 2.
        Tap("StoreHandler.ActivePopUpVipPoints 30");
        Assert.Contains("+ 30 VIP POINTS", Tap("show PopUpVipPointsHandler"));
        Assert.Equal("30", PlayFabServer.GetData(Me, "vipXP"));
        Click("PopUpVipPoints/buttonPopUp");
        Assert.False(Find<StoreHandler>().popUpVipPointsPnl.activeSelf);

        Tap("StoreHandler.ActivePopUpVipPoints 0");                   // no points: nothing opens
        Assert.False(Find<StoreHandler>().popUpVipPointsPnl.activeSelf);

        Tap("StoreHandler.ActivePopUpVipPoints 90");                  // 120 of 100: VIP 2 with 20 left
        Assert.True(Find<StoreHandler>().pnlPopUpVipLevelUp.activeSelf);
        Click("PopUpVipLevelUp/buttonPnl");
        Assert.Equal("2", PlayFabServer.GetData(Me, "vipLevel"));
        Assert.Equal("20", PlayFabServer.GetData(Me, "vipXP"));
        Click("PopUpVipPoints/buttonPopUp");

        // 20 + 180 = 200 of 200 exactly.
        Tap("StoreHandler.ActivePopUpVipPoints 180");                 // 200 of 200 exactly: VIP 3 with 0 left
        Click("PopUpVipLevelUp/buttonPnl");
        Assert.Equal("3", PlayFabServer.GetData(Me, "vipLevel"));
        Assert.Equal("0", PlayFabServer.GetData(Me, "vipXP"));
        // At VIP 3, 20 points are simply added.
        Tap("StoreHandler.ActivePopUpVipPoints 20");
        Assert.Equal("20", PlayFabServer.GetData(Me, "vipXP"));

        // At the top tier the threshold gives no level: the points are saved and the button closes the panel.
        Restart();
        OpenShop("Energy");
        Tap("StoreHandler.ActivePopUpVipPoints 300");
        // 20 + 300 = 320, with no level gained.
        Assert.Equal("320", PlayFabServer.GetData(Me, "vipXP"));
        Click("PopUpVipPoints/buttonPopUp");
        Assert.False(Find<StoreHandler>().popUpVipPointsPnl.activeSelf);
    }
}
