using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene list: for each scene the code loads, its objects, the game's components on them, the few
/// serialized values the code reads, and the game's components on the prefabs the code instantiates.
/// Everything else is left to the engine's blank placeholders.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// Every scene Register adds, in registration order.
    /// </summary>
    public static readonly string[] Names = { "StartLoading", "MainMenu", "Matchmaking", "Loading", "Core", "EndGameNew", "Showroom", "TrackEditor", "CurvyTests" };

    /// <summary>MenuNavigationManager keys (navPosition names + the "loading" overlay) and each panel's handler.</summary>
    static readonly string[,] Panels =
    {
        { "main", "PaddockHandler" }, { "shop", "StoreHandler" }, { "bike", "BikeMenuHandler" },
        { "player", "PlayerPanelHandler" }, { "multiplayer", "MultiplayerMenuHandler" }, { "fans", "FansChallengeHandler" },
        { "time", "TimeChallengeHandler" }, { "race", null }, { "career", "CareerMenuHandler" },
        { "careerrace", "CareerRaceMenuHandler" }, { "rewards", "RewardsHandler" }, { "dailyquests", "DailyQuestManager" },
        { "bundlepack", null }, { "spinandwin", null }, { "crateopen", "CrateOpenHandler" }, { "loading", null },
    };

    /// <summary>Registers every scene and the prefabs that the code loads from Resources. Call after EngineHost.Reset.</summary>
    public static void Register()
    {
        // Register may run again after each Reset; the earlier run's prefabs and objects are
        // dropped first.
        prefabs.Clear();
        built.Clear();
        mine.Clear();
        Scene("StartLoading", StartLoading);
        Scene("MainMenu", MainMenu);
        Scene("Matchmaking", Matchmaking);
        Scene("Loading", Loading);
        Scene("Core", Core, false);
        Scene("EndGameNew", EndGameNew);
        Scene("Showroom", Showroom);
        Scene("TrackEditor", TrackEditor, false);
        Scene("CurvyTests", CurvyTests, false);
        ResourcePrefabs();
        // Filling waits until every scene and resource prefab exists, so every collected component
        // is filled in one pass at the end.
        foreach (var c in built) if (c != null) Fill(c);
        built.Clear();
    }

    // ------------------------------------------------------------------ prefabs

    /// <summary>A UI row prefab: RectTransform, Button, Image, the game component, its own child texts and buttons.</summary>
    static GameObject Row(string name, string type, params string[] skip)
    {
        // Checked before Pf, which creates the prefab. Parts are added only on the first call per
        // name: a later Row with the same name returns that prefab unchanged and ignores its type
        // and skip.
        bool made = !prefabs.ContainsKey(name) || prefabs[name] == null;
        // With a null type the row gets no game component and no children.
        var p = Pf(name, type == null ? new string[0] : new[] { type });
        if (made)
        {
            E<RectTransform>(p);
            E<Image>(p);
            E<Button>(p);
            if (type != null) Kids(p, type, skip);
        }
        return p;
    }

    static void ResourcePrefabs()
    {
        EngineHost.RegisterResource("Prefab/UI/leaderboardPrefab", Row("leaderboardPrefab", "LeaderboardPrefab"));
        EngineHost.RegisterResource("Prefab/FansChallenge/prefabFansReward", Row("prefabFansReward", "PrefabFansReward"));
        var card = Row("CardUpgrade", "NewCardAnimationHandler");
        // Row returns the same prefab for this name elsewhere (ShopPanel's CardUpgrade), so that
        // one gets this Animation too.
        E<Animation>(card);
        EngineHost.RegisterResource("Prefab/UI/CardUpgrade", card);
        foreach (var cell in new[] { "IconVipGrid", "TextVipGrid" })
        {
            // Both grid prefabs carry the same handler type and differ only in name and path.
            var p = Row(cell, "TextVipGridPrefab");
            S(p, "TextVipGridPrefab", "VipCellText", Loc("VipCellText", p));
            EngineHost.RegisterResource("Prefab/Store/Vip/" + cell, p);
        }
        RacePrefabs();
    }

    // ------------------------------------------------------------------ StartLoading

    static void StartLoading()
    {
        // The login scene. StartManager keeps its `managers` across scenes (DontDestroyOnLoad).
        var keep = new List<GameObject>();
        // Index order matters: keep[4] below is the FansChallengeManager.
        foreach (var m in new[] { "PlayfabManager", "FacebookManager", "GlobalGooglePlayManager", "DataManager", "FansChallengeManager", "TimeChallengeManager", "MultiplayerManager" })
            keep.Add(O(m, null, true, m));
        S(keep[4], "FansChallengeManager", "mainMenuSceneName", "MainMenu");
        keep.Add(O("Services", null, true, "AudioManager", "AdvManager"));

        var pop = O("PopUpHandler", null, true, "PopUpHandler");
        var panel = O("Popup", pop);
        S(pop, "PopUpHandler", "panel", panel);
        Under(pop, "PopUpHandler", panel, "lbl_title", "lbl_text", "img_icon", "btn1", "btn2");
        // Reads the btn1 field, so it has to follow Under.
        S(pop, "PopUpHandler", "lbl_btn1", O("lbl_btn1", Go(Get(pop, "PopUpHandler", "btn1"))));
        S(pop, "PopUpHandler", "lbl_btn2", O("lbl_btn2", Go(Get(pop, "PopUpHandler", "btn2"))));
        // The level-up popup starts hidden under the PopUpHandler.
        var lvlup = O("BikeLevelUp", pop, false, "BikeLevelUpHandler");
        Wire(Btn("btnClose", lvlup, "Close"), C(lvlup, "BikeLevelUpHandler"), "CloseClick");
        S(pop, "PopUpHandler", "popupLvlup", lvlup);
        keep.Add(pop);

        var err = O("PopUpErrorHandler", null, true, "PopUpErrorHandler");
        panel = O("panel", err);
        S(err, "PopUpErrorHandler", "panel", panel);
        Under(err, "PopUpErrorHandler", panel, "lbl_title", "lbl_message", "button");
        S(err, "PopUpErrorHandler", "lbl_button", O("lbl_button", Go(Get(err, "PopUpErrorHandler", "button"))));
        keep.Add(err);

        var badge = O("BadgeEffectHandler", null, true, "BadgeEffectHandler");
        panel = O("badgePanel", badge);
        S(badge, "BadgeEffectHandler", "badgePanel", panel);
        Under(badge, "BadgeEffectHandler", panel, "lbl_title", "img_icon");
        keep.Add(badge);

        var start = O("StartManager", null, true, "StartManager");
        // Every object kept across scenes is in this list, the three popup handlers included.
        S(start, "StartManager", "managers", keep);
        var logins = O("pnlLogins", start);
        S(start, "StartManager", "pnlLogins", logins);
        S(start, "StartManager", "btnGuest", Btn("btnGuest", logins, "Guest"));
        S(start, "StartManager", "btnFacebook", Btn("btnFacebook", logins, "Facebook"));
        S(start, "StartManager", "pnlLoading", O("pnlLoading", start));
    }

    // ------------------------------------------------------------------ MainMenu

    static void MainMenu()
    {
        var canvas = O("Canvas", null, true, "MenuNavigationManager", "NavigationController", "MainmenuAnimationHandler");
        var panels = new Dictionary<string, GameObject>();
        var list = new List<GameObject>();
        for (int i = 0; i < Panels.GetLength(0); i++)
        {
            string key = Panels[i, 0], handler = Panels[i, 1];
            // CrateOpenHandler hides its panel in Awake, so that one starts active too.
            var p = O("Panel_" + key, canvas, key == "main" || key == "crateopen");
            panels[key] = p;
            list.Add(p);
            // Keys with no handler (race, bundlepack, spinandwin, loading) get a bare panel.
            if (handler != null) A(p, handler);
        }
        // MenuPanel keeps the order of Panels.
        S(canvas, "MenuNavigationManager", "MenuPanel", list);

        O("Barra", null, true, "BarraManager");
        O("LoadingMock", null, true, "LoadingMock");
        O("ColorScheme", null, true, "ColorSchemeHandler");
        Fx();
        var menuBike = O("MenuBike", null, true, "LoadPlayerMenuBike");
        S(menuBike, "LoadPlayerMenuBike", "bikeBuilder", O("BikeBuilder", menuBike, true, "BikeBuilder"));

        // CreditsPnl sets its Instance in Awake, so it sits on an active object; Awake hides its panel.
        var credits = O("Credits", canvas, true, "CreditsPnl");
        var creditsPanel = O("panel", credits);
        S(credits, "CreditsPnl", "panel", creditsPanel);
        Under(credits, "CreditsPnl", creditsPanel, "lbl_credits", "btnClose");
        var daily = panels["dailyquests"];
        S(daily, "DailyQuestManager", "listHolder", O("listHolder", daily).transform);
        S(daily, "DailyQuestManager", "rowPrefab", Row("DailyQuestRow", "DailyQuestPrefab"));

        // PaddockHandler's rewardsHandler field is given the rewards panel object.
        MainPanel(panels["main"], panels["rewards"]);
        ShopPanel(panels["shop"], panels["main"]);
        BikePanel(panels["bike"]);
        PlayerPanel(panels["player"]);
        MultiplayerPanel(panels["multiplayer"]);
        FansPanel(panels["fans"]);
        TimePanel(panels["time"]);
        CareerPanels(panels["career"], panels["careerrace"]);
        CratePanel(panels["crateopen"]);
    }

    /// <summary>The crate opening panel's two buttons, wired to its handler as in the inspector.</summary>
    static void CratePanel(GameObject crate)
    {
        var h = C(crate, "CrateOpenHandler");
        foreach (var b in new[] { "Open", "Continue" })
        {
            var btn = Btn("btn" + b, crate, b);
            // Each button is wired to the handler method "Btn" + name and also assigned to the
            // field "btn" + name.
            Wire(btn, h, "Btn" + b);
            S(h, "btn" + b, btn);
        }
    }

    static void MainPanel(GameObject main, GameObject rewards)
    {
        // LootboxHandler hides itself in Awake; child 0 is the slot template that the code clones.
        var lootbox = O("Lootbox", main, true, "LootboxHandler");
        // Created first under Lootbox, so it is child 0; anything added under Lootbox before it
        // would take that index.
        var slot = O("LootboxItem", lootbox, true, "LootboxItem");
        Kids(slot, "LootboxItem");
        S(lootbox, "LootboxHandler", "lootboxGUI", slot);
        S(main, "PaddockHandler", "rewardsHandler", rewards);
        O("BtnGeneric", main, true, "BtnGeneric");
    }

    static void ShopPanel(GameObject shop, GameObject main)
    {
        var popUpStore = O("PopUpStore", shop, false, "PopUpStoreHandler");
        var vipPoints = O("PopUpVipPoints", shop, false, "PopUpVipPointsHandler");
        var vipLevelUp = O("PopUpVipLevelUp", shop, false, "PopUpVipLevelUpHandler");
        S(popUpStore, "PopUpStoreHandler", "popUpVipPointsPnl", vipPoints);
        // The same CardUpgrade prefab that is registered as a resource.
        S(popUpStore, "PopUpStoreHandler", "CardUpgrade", Row("CardUpgrade", "NewCardAnimationHandler"));
        S(vipPoints, "PopUpVipPointsHandler", "pnlPopUpNextLv", vipLevelUp);
        S(vipLevelUp, "PopUpVipLevelUpHandler", "popUpVipPointsPnl", vipPoints);
        S(main, "PaddockHandler", "pnlPopupStore", popUpStore);

        var h = C(shop, "StoreHandler");
        S(h, "pnlPopUpStore", popUpStore);
        S(h, "pnlPopUpVipPoints", vipPoints);
        // Both field names lead to the same VIP points popup.
        S(h, "popUpVipPointsPnl", vipPoints);
        S(h, "pnlPopUpVipLevelUp", vipLevelUp);
        S(h, "pnlStore", O("pnlStore", shop));
        S(h, "pnlVip", O("pnlVip", shop, false, "VipPanelHandler"));
        S(h, "pnlPopUpStoreRider", O("PopUpStoreRider", shop, false));
        foreach (var tab in new[] { "Coin", "Bucks", "Energy" })
        {
            var panel = O(tab + "Panel", shop, false);
            var buttons = new List<GameObject>();
            for (int i = 0; i < 6; i++)
            {
                var b = Btn(tab + "Btn" + i, panel);
                A(b, "BtnStoreHandler");
                S(b, "BtnStoreHandler", "Text", Loc("Info", b));
                Kids(b, "BtnStoreHandler");
                buttons.Add(b);
            }
            S(h, tab + "Panel", panel);
            S(h, tab + "BtnList", buttons);
        }
        var nav = new List<GameObject>();
        // A tab's index is its page number: Crate is 0 and Bundles is 5.
        foreach (var page in new[] { "Crate", "Energy", "Coins", "Bucks", "Vips", "Bundles" }) nav.Add(Btn("Tab" + page, shop, page));
        S(h, "NavigationButtonList", nav);
        // Each tab's onClick calls CreateListShopItems with its page number, as wired in the inspector.
        var tabClick = h == null ? null : h.GetType().GetMethod("CreateListShopItems");
        for (int i = 0; i < nav.Count && tabClick != null; i++)
        {
            // A fresh array each pass gives every lambda its own page; capturing i would hand
            // every tab the final count.
            object[] page = { i };
            nav[i].GetComponent<Button>().onClick.AddListener(() => tabClick.Invoke(h, page));
        }

        var crates = O("CrateStore", shop, false, "CrateStoreHandler");
        S(crates, "CrateStoreHandler", "holder", O("holder", crates).transform);
        var crateBtn = Row("CrateBtn", "btnCrateHandler");
        // Added only when missing, so the prefab never gets a second child of that name.
        if (crateBtn.transform.Find("btnInfo") == null) Btn("btnInfo", crateBtn, "Info");
        if (crateBtn.transform.Find("Price") == null) S(crateBtn, "btnCrateHandler", "Price", Loc("Price", crateBtn));
        S(crates, "CrateStoreHandler", "prefab", crateBtn);
        S(crates, "CrateStoreHandler", "popUpPerc", O("PopUpPerc", shop, false, "PopUpPerc"));
        S(h, "crateStore", crates);
        var bundles = O("BundleStore", shop, false, "BundleStoreHandler");
        S(bundles, "BundleStoreHandler", "holder", O("holder", bundles).transform);
        S(bundles, "BundleStoreHandler", "prefab", Row("BundlePack", "BundlePackHandler"));
        S(h, "bundleStore", bundles);
    }

    /// <summary>Resources.Load of a game type named at run time.</summary>
    static object Load(string type, string path)
    {
        var t = GameType(type);
        // A missing game type is reported and yields null rather than a load.
        if (t == null) { Missing(type); return null; }
        return Resources.Load(path, t);
    }

    static void BikePanel(GameObject bike)
    {
        var h = C(bike, "BikeMenuHandler");
        // The garage list: rows go under BikeListHolder, which is the scroll view's content.
        var scroll = O("listScroll", bike);
        var holder = O("BikeListHolder", scroll);
        E<ScrollRect>(scroll).content = E<RectTransform>(holder);
        S(h, "listScroll", scroll);
        S(h, "BikeListHolder", holder);
        // SnapTo scrolls the same list.
        S(h, "scrollRect", scroll);
        S(h, "contentPanel", holder);
        S(h, "BikeTupla", Row("BikeTupla", "TuplaBikeHandler"));
        var title = Row("BikeTitleTupla", null);
        E<Text>(O("Text", title));
        S(h, "BikeTitleTupla", title);
        var tabs = new List<GameObject>();
        foreach (var t in new[] { "Stock", "Legacy", "Championship" })
        {
            var b = Btn("Btn" + t, bike, t);
            // Each tab's Button drives its own Image.
            b.GetComponent<Button>().targetGraphic = b.GetComponent<Image>();
            tabs.Add(b);
        }
        S(h, "btnsBikeList", tabs);
        // The paint list: child 0 is the template that the code reuses and clones.
        var skins = O("skinContentHolder", bike);
        E<RectTransform>(skins);
        E<VerticalLayoutGroup>(skins);
        var skin = O("Skin", skins, true, "SkinPrefabHandler");
        E<RectTransform>(skin);
        Kids(skin, "SkinPrefabHandler");
        // The button field is read after Kids, which runs first.
        Wire(((Component)Get(skin, "SkinPrefabHandler", "button")).gameObject, C(skin, "SkinPrefabHandler"), "Select");
        S(h, "skinContentHolder", skins.transform);
        foreach (var u in new[] { "upgSpd", "upgAcc", "upgGrp" })
            S(h, u, Ser(GameType("BikeMenuHandler.UpgradeTupla"), O(u, bike)));
    }

    static void PlayerPanel(GameObject player)
    {
        var h = C(player, "PlayerPanelHandler");
        var board = O("pnl_Leaderboard", player, false);
        var friends = O("Friends", board, true, "FriendHandler");
        S(friends, "FriendHandler", "friendPrefab", Row("FriendPrefab", "FriendPrefab"));
        S(h, "pnl_Leaderboard", board);
        var ach = O("pnl_Achievements", player, false, "AchievementHandler");
        S(ach, "AchievementHandler", "listHolder", O("listHolder", ach).transform);
        S(ach, "AchievementHandler", "rowPrefab", Row("AchievementRow", "AchievementPrefab"));
        // The collect popup is a second PopUpStoreHandler, separate from the shop's.
        S(ach, "AchievementHandler", "collectPopup", O("CollectPopup", player, false, "PopUpStoreHandler"));
        S(h, "pnl_Achievements", ach);
        S(h, "moreGamesPanel", O("moreGamesPanel", player, false));
        var permission = O("PermissionCheck", player, true, "MyPermissionCheck");
        S(permission, "MyPermissionCheck", "PermissionDenied", O("PermissionDenied", permission, false));
    }

    static void MultiplayerPanel(GameObject multi)
    {
        var h = C(multi, "MultiplayerMenuHandler");
        S(h, "MultiplayerBtn", Row("MultiplayerBtn", "MutiplayerButtonPrefabHandler"));
        S(h, "MultiplayerParentObj", O("MultiplayerParentObj", multi));
        S(h, "pnlLeaderboard", O("pnlLeaderboard", multi, false));
    }

    static GameObject Board(string name, GameObject parent, bool active = true)
    {
        var b = O(name, parent, active, "LeaderboardHandler");
        var content = O("content", b);
        E<VerticalLayoutGroup>(content);
        S(b, "LeaderboardHandler", "leaderboardParent", E<RectTransform>(content));
        return b;
    }

    static void FansPanel(GameObject fans)
    {
        var h = C(fans, "FansChallengeHandler");
        var tournament = O("panelTournament", fans, true, "FansChallengeTournamentHandler");
        var rewards = O("panelRewards", fans, false, "FansChallengeRewardHandler");
        S(rewards, "FansChallengeRewardHandler", "leaderboardTop", Board("leaderboardTop", rewards));
        S(rewards, "FansChallengeRewardHandler", "leaderboardPlayer", Board("leaderboardPlayer", rewards));
        var parent = O("rewardsParent", rewards);
        E<VerticalLayoutGroup>(parent);
        S(rewards, "FansChallengeRewardHandler", "rewardsParent", E<RectTransform>(parent));
        var selection = O("panelSelection", fans, false);
        var race = O("panelRace", fans, false);
        var victory = O("panelVictory", fans, false);
        S(h, "panelTournament", tournament);
        S(h, "panelRewards", rewards);
        S(h, "panelSelection", selection);
        S(h, "panelRace", race);
        S(h, "panelVictory", victory);
        S(h, "fansChallengeTournamentHandler", tournament);
        // The bracket: one item per turn_id, each with two rider tags.
        var items = new List<GameObject>();
        for (int i = 0; i < 7; i++)
        {
            var item = O("item" + i, tournament, true, "FansChallengeTournamentItem");
            Kids(item, "FansChallengeTournamentItem");
            var tag = GameType("FansChallengeTournamentItem.RiderTag");
            // The rider-tag type is looked up per item; each item gets two tags.
            S(item, "FansChallengeTournamentItem", "riders", new[] { Ser(tag, O("rider0", item)), Ser(tag, O("rider1", item)) });
            items.Add(item);
        }
        S(tournament, "FansChallengeTournamentHandler", "items", items);
        // Two factions: cards and bikes per faction.
        S(h, "factionCards", new[] { Card("factionCard0", fans), Card("factionCard1", fans) });
        S(h, "selectionFactionCards", new[] { Card("selectionCard0", selection), Card("selectionCard1", selection) });
        S(h, "victoryFactionCards", new[] { Card("victoryCard0", victory), Card("victoryCard1", victory) });
        S(h, "raceFactionCard", Card("raceCard", race));
        S(h, "factionBikes", new[] { O("factionBike0", fans, true, "BikeBuilder"), O("factionBike1", fans, true, "BikeBuilder") });
        S(h, "raceCams", new[] { Resources.Load<Texture>("raceCam1"), Resources.Load<Texture>("raceCam2") });
        S(h, "infoTimer", new[] { E<Text>(O("infoTimer", fans)) });
    }

    static GameObject Card(string name, GameObject parent)
    {
        // A faction card with its highlight (SetSelection switches it).
        var card = O(name, parent, true, "FansChallengeCardHandler");
        // The highlight starts off.
        S(card, "FansChallengeCardHandler", "selection", new[] { O("selection", card, false) });
        return card;
    }

    static void TimePanel(GameObject time)
    {
        var h = C(time, "TimeChallengeHandler");
        S(h, "bike", O("TimeBike", time, true, "BikeBuilder"));
        var boards = O("leaderbordsPanel", time, false);
        S(h, "leaderbordsPanel", boards);
        S(h, "leaderboardPlayer", Board("leaderboardPlayer", boards));
        S(h, "leaderboardTop", Board("leaderboardTop", boards));
        S(h, "leaderboardFriends", Board("leaderboardFriends", boards));
        S(h, "infoTimer", new[] { E<Text>(O("infoTimer", time)) });
    }

    static void CareerPanels(GameObject career, GameObject careerRace)
    {
        var h = C(career, "CareerMenuHandler");
        S(h, "CareerChampionshipBtn", Row("CareerChampionshipBtn", "CareerChampionshipBarButtonHandler"));
        S(h, "CareerCityBtn", Row("CareerCityBtn", "CareerPrefabHandler"));
        S(h, "ChampionshipParentObj", O("ChampionshipParentObj", career));
        S(h, "CityParentObj", O("CityParentObj", career));
        S(h, "RaceButonPnl", careerRace);
        var r = C(careerRace, "CareerRaceMenuHandler");
        S(r, "RaceBtn", Row("RaceBtn", "RacePrefabHandler"));
        S(r, "RaceParentObj", O("RaceParentObj", careerRace));
    }

    /// <summary>FxManager: one coin prefab per currency (C1, C2, C3, EN) and a target for each.</summary>
    static void Fx()
    {
        var fx = O("FxManager", null, true, "FxManager");
        // The coins and the targets are parallel lists: the coin at index i flies to the target at
        // index i.
        var coins = new List<GameObject>();
        var targets = new List<Transform>();
        foreach (var cur in new[] { "C1", "C2", "C3", "EN" })
        {
            var coin = Row("FxCoin" + cur, "FxCoin");
            S(coin, "FxCoin", "currencyType", cur);
            coins.Add(coin);
            targets.Add(O("CoinTarget" + cur, fx).transform);
        }
        S(fx, "FxManager", "coins", coins);
        S(fx, "FxManager", "coinTargets", targets);
    }

    // ------------------------------------------------------------------ Matchmaking, Loading

    static void Matchmaking()
    {
        var mm = O("Matchmaking", null, true, "MatchmakingMenuHandler");
        var h = C(mm, "MatchmakingMenuHandler");
        S(h, "playerBike", O("PlayerBike", mm, true, "BikeBuilder"));
        var opp = O("OppBike", mm, true, "BikeBuilder");
        S(opp, "BikeBuilder", "type", "Opponent");
        S(h, "oppBike", opp);
        S(h, "oppIconMatch", new[] { O("oppIconMatch0", mm), O("oppIconMatch1", mm) });
        S(h, "infobarSlidein", O("infobar", mm, true, "GUISlideIn"));
        S(h, "playerMoney", O("playerMoney", mm, true, "GUISlideIn"));
        S(h, "oppMoney", O("oppMoney", mm, true, "GUISlideIn"));
        S(h, "reward", new[] { O("reward", mm, true, "GUISlideIn") });
        // Matchmaking builds its own FxManager and reuses the coin prefabs by name.
        Fx();
    }

    static void Loading()
    {
        O("Loading", null, true, "LoadingHandler");
    }

    // ------------------------------------------------------------------ Core (the race)

    static void Core()
    {
        var hub = O("RaceControlHub", null, true, "RaceControlHub", "RaceController", "TrackController", "ButtonsController", "TrackCameraController");
        O("_Init", null, true, "_Init");
        // Null when the stats type is missing; both bikes then get a null baseStats.
        var baseStats = Load("BikeBaseStatsScriptableObject", "BikeBaseStats");
        var player = Bike("PlayerBike", "Player", baseStats);
        var opp = Bike("OpponentBike", "Opponent", baseStats);
        // Only the opponent gets a sequencer. Its builder type is set after Bike has set its
        // controller type.
        A(opp, "BikeSequencer");
        S(opp, "BikeBuilder", "type", "Opponent");
        S(hub, "RaceControlHub", "PlayerCtrl", player);
        S(hub, "RaceControlHub", "OpponentCtrl", opp);
        var gate = O("GateHandler", null, true, "GateHandler");
        S(gate, "GateHandler", "gates", new[] { E<Animator>(O("Gate", gate)) });
        var stage = O("EndGameStage", null, true, "EndGameStage");
        S(stage, "EndGameStage", "bikeBuilder", O("EndStageBike", stage, true, "BikeBuilder"));
        var pause = O("Pausa", null, true, "PausaManager");
        var pausePanel = O("PausaPanel", pause, false);
        S(pause, "PausaManager", "PausaPanel", pausePanel);
        var pm = C(pause, "PausaManager");
        // Pause and Resume share one handler method.
        Wire(Btn("btnPause", pause, "Pause"), pm, "PauseBtn");
        Wire(Btn("btnResume", pausePanel, "Resume"), pm, "PauseBtn");
        Wire(Btn("btnHome", pausePanel, "Home"), pm, "HomeBtn");
        // The crowd's photo flashes (each keeps itself or not at start).
        for (int i = 0; i < 4; i++) O("FlashFx" + i, null, true, "FlashFx");
        // The debug labels that read the race: each shows on its own Text.
        foreach (var l in new[] { "_AccSpeedLabel", "_BoostValueLabel", "_TrackSectionTypeLabel" })
        {
            // Each label's component type has the same name as its object.
            var label = O(l, null, true, l);
            S(label, l, "label", E<Text>(label));
        }
        // Only the player bike gets a Rigidbody.
        E<Rigidbody>(player);
        S(O("BikeSpeedText", null, true, "BikeSpeedText"), "BikeSpeedText", "bike", player.transform);
        O("FPSDisplay", null, true, "FPSDisplay");
    }

    static GameObject Bike(string name, string controllerType, object baseStats)
    {
        var bike = O(name, null, true, "BAG.SXMobile.BikeController", "BikeBuilder", "AnimationHandler");
        var ctrl = C(bike, "BAG.SXMobile.BikeController");
        S(ctrl, "controllerType", controllerType);
        S(ctrl, "baseStats", baseStats);
        // Both fields are given the bike object itself, which carries BikeBuilder and
        // AnimationHandler.
        S(ctrl, "bikeBuilder", bike);
        S(ctrl, "animationHandler", bike);
        var anim = C(bike, "AnimationHandler");
        S(anim, "bikeController", ctrl);
        // The whip curve rises from 0 to 1 over the first half unit.
        S(anim, "whipAnimCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f)));
        O("CameraTarget", bike);
        // As the inspector wired it: the Curvy control-point event to the bike's metadata handler.
        if (ctrl != null)
        {
            var f = Field(ctrl.GetType(), "OnControlPointReached");
            // The event is read from a field when one exists, otherwise from a property of that
            // name.
            var evt = f != null ? f.GetValue(ctrl) : ctrl.GetType().GetProperty("OnControlPointReached").GetValue(ctrl);
            var handler = ctrl.GetType().GetMethod("HandleControlPointMetadata");
            var arg = handler.GetParameters()[0].ParameterType;
            // A UnityAction typed on the handler's first parameter, bound to this controller.
            var action = System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<>).MakeGenericType(arg), ctrl, handler);
            // AddListener is reached by reflection because the event's type argument is known only
            // at run time.
            evt.GetType().GetMethod("AddListener").Invoke(evt, new object[] { action });
        }
        return bike;
    }

    /// <summary>The bike and rider models that the rider data names (data/Resources/riderdata).</summary>
    static void RacePrefabs()
    {
        var bike = Pf("RaceBike");
        E<Animator>(bike);
        E<SkinnedMeshRenderer>(bike);
        var root = O("Root", bike);
        var handle = O("BONE_HANDLE", root);
        O("IkTargetR", handle);
        O("IkTargetL", handle);
        var front = O("WheelFront", root, true, "WeelRotationHandler");
        var rear = O("WheelRear", root, true, "WeelRotationHandler");
        // Only the rear wheel throws dirt.
        S(rear, "WeelRotationHandler", "isDirtParticle", true);
        // The wheels' spin at full speed, degrees per frame.
        S(front, "WeelRotationHandler", "rotateDegreesPerSecond", new Vector3(30f, 0f, 0f));
        S(rear, "WeelRotationHandler", "rotateDegreesPerSecond", new Vector3(30f, 0f, 0f));
        EngineHost.RegisterResource("RaceAssets/Bike", bike);
        var rider = Pf("RaceRider", "RiderIkSolver", "RiderMaterials");
        E<Animator>(rider);
        EngineHost.RegisterResource("RaceAssets/Rider", rider);
    }

    // ------------------------------------------------------------------ EndGameNew, Showroom

    static void EndGameNew()
    {
        var end = O("EndGame", null, true, "EndGameHandlerExtended");
        var h = C(end, "EndGameHandlerExtended");
        S(h, "leaderboard", Board("Leaderboard", end, false));
        var lvlup = O("LevelUpPanel", end, false, "LevelUpHandler");
        S(h, "LevelUpPanel", lvlup);
        Wire(Btn("btnClose", lvlup, "Close"), C(lvlup, "LevelUpHandler"), "CloseClick");
        // The result screen shows first: the step panels, Continue (until the server answers) and the
        // per-race-type parts start hidden.
        foreach (var f in new[] { "pnl_XP", "pnl_LVLUP", "pnl_RWD", "pnl_VIDEO", "pnl_AFTER", "pnl_LOOTBOX", "factionPointsPanel",
                                  "pnl_dailymissions", "timeAttackObj", "TokenPrize", "btn_Preview", "btn_Discard" })
            S(h, f, O(f, end, false));
        // Continue starts hidden.
        var next = Btn("btn_Continue", end, "Continue", false);
        S(h, "btn_Continue", next);
        Wire(next, h, "ContinuePress");
        // pnl_VIDEO was assigned in the loop above, so this must come after it.
        Wire(Btn("btnVideo", (GameObject)Get(end, "EndGameHandlerExtended", "pnl_VIDEO"), "Watch video"), h, "WhatchVideo");
        var replay = Btn("btnReplay", end, "Replay");
        S(h, "replayCost", E<Text>(O("replayCost", replay)));
        Wire(replay, h, "ReplayPress");
        O("ColorScheme", null, true, "ColorSchemeHandler");
    }

    static void Showroom()
    {
        // The crate sits on the turning scenery (MenuRotateAmbient), so a drag turns it; Instancer lines up the crates.
        var crate = O("CrateManager", null, true, "CrateManager");
        S(crate, "CrateManager", "bikeBuilder", O("BikeBuilder", crate, true, "BikeBuilder"));
        var ambient = O("Ambient", null, true, "MenuRotateAmbient");
        S(crate, "CrateManager", "CratePosition", ambient.transform);
        var row = O("Instancer", null, true, "Instancer");
        S(row, "Instancer", "prefabs", new[] { Resources.Load<GameObject>("crates/Crate01"), Resources.Load<GameObject>("crates/Crate02") });
        S(row, "Instancer", "offset", new Vector3(2f, 0f, 0f));
    }

    // ------------------------------------------------------------------ prototype scenes (no scene of the game loads them)

    /// <summary>
    /// The tile-track prototype: TrackEditor builds start tile, the tiles of CoreGameplayData.TilesList and the end
    /// tile, each placed at the previous one's end; the camera follows the bike (BikePoss) along the tiles' waypoints.
    /// The bike rides a straight spline along the track, as the game's bike rides its spline.
    /// </summary>
    static void TrackEditor()
    {
        var list = GameType("CoreGameplayData")?.GetProperty("TilesList");
        if (list != null) list.SetValue(null, new List<int> { 0, 1, 0 });   // nothing in src fills it: the level tried
        var editor = O("TrackEditor", null, true, "TrackEditor");
        S(editor, "TrackEditor", "StartTile", Tile("Start", 10, 0f, 5f));
        S(editor, "TrackEditor", "EndTile", Tile("End", 10, 5f, 10f));
        // Indices in TilesList pick from this array: 0 is Flat, 1 is Jump.
        S(editor, "TrackEditor", "Tiles", new[] { Tile("Flat", 10, 5f), Tile("Jump", 20, 5f, 15f) });
        S(editor, "TrackEditor", "Parent", editor.transform);
        O("Main Camera", null, true, "CameraMoveWaypoint");
        var bike = O("Bike", null, true, "BikePoss");
        Ride(bike, 10f, new Vector3(0f, 0f, 0f), new Vector3(60f, 0f, 0f));   // 10 + 10 + 20 + 10 + 10: the track of the list
    }

    /// <summary>A tile prefab: start at its origin, end at x = length, camera waypoints at the given x (3 up, 10 back).</summary>
    static GameObject Tile(string name, float length, params float[] waypoints)
    {
        // Like Row, a tile is built once per name; a later call with the same name returns it and
        // ignores length and waypoints.
        bool made = !prefabs.ContainsKey(name) || prefabs[name] == null;
        var tile = Pf(name, "TileHandler");
        if (!made) return tile;
        S(tile, "TileHandler", "StartPos", O("StartPos", tile));
        var end = O("EndPos", tile);
        // The next tile is placed at this point, so the length sets the spacing: a 20-long Jump
        // moves the following tile by 20.
        end.transform.localPosition = new Vector3(length, 0f, 0f);
        S(tile, "TileHandler", "EndPos", end);
        var points = new List<GameObject>();
        foreach (float x in waypoints)
        {
            var wp = O("Waypoint", tile);
            wp.transform.localPosition = new Vector3(x, 3f, -10f);
            points.Add(wp);
        }
        S(tile, "TileHandler", "Waypoint", points);
        return tile;
    }

    /// <summary>A spline through the points, and a controller on go that plays along it at speed (as Curvy's PlayAutomatically).</summary>
    static void Ride(GameObject go, float speed, params Vector3[] points)
    {
        var spline = O(go.name + "Spline").AddComponent<FluffyUnderware.Curvy.CurvySpline>();
        // Linear interpolation keeps each segment a straight line between control points.
        spline.Interpolation = FluffyUnderware.Curvy.CurvyInterpolation.Linear;
        for (int i = 0; i < points.Length; i++)
        {
            var cp = O("CP" + i, spline.gameObject);
            cp.transform.position = points[i];
            cp.AddComponent<FluffyUnderware.Curvy.CurvySplineSegment>();
        }
        // An existing controller on go is reused rather than doubled.
        var c = go.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>() ?? go.AddComponent<FluffyUnderware.Curvy.Controllers.SplineController>();
        c.Spline = spline;
        c.Speed = speed;
        // Playback starts at once, without waiting for any input.
        c.Play();
    }

    /// <summary>The Curvy test: _CurvyTestsController rides a spline and logs the segment and nearest point each frame.</summary>
    static void CurvyTests()
    {
        var controller = O("CurvyTests", null, true, "_CurvyTestsController");
        // The ride is set up only when the test object already carries a SplineController.
        if (controller.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>() == null) return;
        Ride(controller, 5f, new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f), new Vector3(20f, 5f, 0f), new Vector3(30f, 0f, 0f));
    }
}
