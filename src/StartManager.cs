using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SA.Facebook;

/// <summary>
/// Controller of the first scene ("StartLoading"): keeps the managers across scenes, shows the login choices
/// (guest or Facebook), loads the game data after the login (title data, catalog, player data, statistics,
/// currencies, achievements, the app version) and then opens MainMenu, or a new account's tutorial race.
/// </summary>
public class StartManager : MonoBehaviour
{
    public static StartManager Instance;

    /// <summary>All the game data has arrived (MainMenu is being loaded).</summary>
    public static bool LoadingDONE;
    /// <summary>First MainMenu since the app started (the update popup is asked once).</summary>
    public static bool justStarted = true;
    /// <summary>The bundle offer was already pushed in this session.</summary>
    public static bool bundleShow;

    [Header("PERSISTENT")]
    /// <summary>The managers of this scene that live across scenes (PlayfabManager, DataManager, popups, audio...).</summary>
    public List<GameObject> managers = new List<GameObject>();

    [Header("LOGIN")]
    public GameObject pnlLogins;
    public Button btnGuest;
    public Button btnFacebook;
    public GameObject pnlLoading;

    static List<GameObject> keptManagers = new List<GameObject>();
    static bool loginsPending;
    static bool facebookLoginPending;
    bool started;

    static readonly string[,] titleTables =
    {
        { "BikeStatsLevel", "parseBikeStatsLevel" },
        { "BikeStattsLevel250", "parseBikeStattsLevel250" },
        { "BikeStattsLevel450", "parseBikeStattsLevel450" },
        { "BaseManufacturersBikeStats", "parseBaseManufacturersBikeStats" },
        { "SinglePlayerRaces", "parseSinglePlayerRaces" },
        { "RaceTypes", "parseRaceTypes" },
        { "CareerChampionships", "parseCareerChampionships" },
        { "CareerCities", "parseCareerCities" },
        { "MultiplayerCategories", "parseMultiplayerCategories" },
        { "PlayerLevels", "parsePlayerLevels" },
        { "VipBonus", "parseVipBonus" },
        { "CreditShop", "parseCreditShop" },
        { "EnergyShop", "parseEnergyShop" },
        { "BikeShop", "parseBikeShop" },
        { "Cards", "parseCards" },
        { "Ads", "parseAds" },
        { "FanRewards", "parseFanRewards" },
        { "Lootboxes", "parseLootboxes" },
        { "CratePerc", "parseCratePerc" },
        { "BundlePacks", "parseBundlePacks" },
        { "BikeSkins", "parseBikeSkins" },
        { "FansChallenges", "parseFansChallenges" },
        { "TimeChallenges", "parseTimeChallenges" },
        { "Monetization", "parseMonetization" },
    };

    bool achievementsLoaded;

    void Awake()
    {
        Instance = this;
        LoadingDONE = false;

        // The tutorial race ends by loading this scene again (BikeController.GotoEndGame): after this login the
        // paddock starts the dummy multiplayer race once.
        if (TutorialManager.Tutorial)
        {
            TutorialManager.Tutorial = false;
            TutorialManager.hookAfterTutorial = true;
        }

        // Loading this scene again (RestartApplication, the end of the tutorial) brings fresh managers with
        // it: the ones kept from before are destroyed, and the new ones are kept instead. Their scene hooks go
        // with them (FansChallengeManager and TimeChallengeManager never remove their OnSceneCanged).
        foreach (GameObject old in keptManagers)
        {
            if (old != null && !managers.Contains(old))
            {
                foreach (MonoBehaviour component in old.GetComponents<MonoBehaviour>())
                {
                    MethodInfo hook = component.GetType().GetMethod("OnSceneCanged", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (hook != null) SceneManager.activeSceneChanged -= (UnityAction<Scene, Scene>)Delegate.CreateDelegate(typeof(UnityAction<Scene, Scene>), component, hook);
                }
                Destroy(old);
            }
        }
        keptManagers = new List<GameObject>(managers);
        foreach (GameObject manager in managers)
        {
            DontDestroyOnLoad(manager);
        }

        // A new session: the login callbacks write into this PlayerData.
        new PlayerData();
        PlayerData.StatsPlayfab.Clear();

        pnlLogins.SetActive(false);
        pnlLoading.SetActive(true);
        btnGuest.onClick.AddListener(GuestClick);
        btnFacebook.onClick.AddListener(FacebookClick);
    }

    void Start()
    {
        // FacebookManager may ask for the logins or the automatic login before this scene is ready.
        started = true;
        if (facebookLoginPending)
        {
            LoginWithFacebook();
        }
        else if (loginsPending)
        {
            ActivateLogins();
        }
    }

    #region LOGIN
    /// <summary>
    /// Shows the login choices.
    /// </summary>
    public static void ActivateLogins()
    {
        if (Instance == null || !Instance.started)
        {
            loginsPending = true;
            return;
        }
        loginsPending = false;

        Debug.Log("[START MANAGER] Login buttons activated.");
        Instance.pnlLoading.SetActive(false);
        Instance.pnlLogins.SetActive(true);
    }

    /// <summary>
    /// Logs in to PlayFab with the Facebook session (automatic login or the Facebook button).
    /// </summary>
    public static void LoginWithFacebook()
    {
        if (Instance == null || !Instance.started)
        {
            facebookLoginPending = true;
            return;
        }
        facebookLoginPending = false;

        if (!SA_FB.IsLoggedIn)
        {
            Debug.Log("[START MANAGER] Facebook login cancelled.");
            ActivateLogins();
            return;
        }

        // The Facebook token is kept in PlayerPrefs "FacebookToken" (as PlayfabManager keeps it when linking);
        // without one it comes from the open Facebook session.
        string token = PlayerPrefs.GetString("FacebookToken", string.Empty);
        if (string.IsNullOrEmpty(token))
        {
            SA_FB.Login(OnFacebookLogin);
            return;
        }

        Debug.Log("[START MANAGER] Logging in with Facebook.");
        Instance.pnlLogins.SetActive(false);
        Instance.pnlLoading.SetActive(true);
        PlayfabManager.Instance.LoginWithFacebook(token);
    }

    static void OnFacebookLogin(SA_FB_LoginResult result)
    {
        if (result.IsFailed || string.IsNullOrEmpty(result.AccessToken.TokenString))
        {
            Debug.Log("[START MANAGER] Facebook login failed: " + result.Error);
            ActivateLogins();
            return;
        }
        PlayerPrefs.SetString("FacebookToken", result.AccessToken.TokenString);
        LoginWithFacebook();
    }

    public void GuestClick()
    {
        Debug.Log("[START MANAGER] Logging in as guest.");
        pnlLogins.SetActive(false);
        pnlLoading.SetActive(true);
        PlayfabManager.Instance.LoginAsGuest();
    }

    public void FacebookClick()
    {
        Debug.Log("[START MANAGER] Logging in to Facebook.");
        pnlLogins.SetActive(false);
        pnlLoading.SetActive(true);
        FacebookManager.Connect();
    }
    #endregion

    #region LOADING
    /// <summary>
    /// Called by the login callback: loads the game data, then MainMenu (or the tutorial race).
    /// </summary>
    public static void StartLoading()
    {
        Debug.Log("[START MANAGER] Logged in, loading the game data...");
        LoadingDONE = false;
        if (Instance == null)
        {
            Debug.LogError("[START MANAGER] No StartManager in this scene to load the game data.");
            return;
        }
        Instance.StartCoroutine(Instance.LoadingCoroutine());
    }

    IEnumerator LoadingCoroutine()
    {
        // The login callback sets the PlayFab id after calling StartLoading.
        yield return null;

        PlayfabManager playfab = PlayfabManager.Instance;
        DataManager data = DataManager.Instance;

        for (int i = 0; i < titleTables.GetLength(0); i++)
        {
            playfab.loadTitleDatas(new List<string> { titleTables[i, 0] }, titleTables[i, 1]);
        }
        playfab.GetCatalogItems();
        playfab.loadPlayerData();
        playfab.loadPlayerStats();
        GlobalStoreManager.Init();

        achievementsLoaded = false;
        playfab.LoadTitleData("Achievements", titles =>
        {
            string definitions = titles.ContainsKey("Achievements") ? titles["Achievements"] : string.Empty;
            PlayfabManager.GetUserData("achievement", saved =>
            {
                AchievementChecker.achievements.Load(definitions, saved);
                achievementsLoaded = true;
            });
        });

        // The latest published version is the server's; the paddock asks for an update when it is not the app's.
        playfab.LoadTitleData("AppVersion", titles =>
        {
            if (titles.ContainsKey("AppVersion")) AppVersion.androidVersion = titles["AppVersion"];
        });

        // A new player gets the starting currencies and bike with the player data (InitializeNewUser), so
        // the wallet and the inventory are read after it.
        while (!data.isPlayerdataLoaded)
        {
            yield return null;
        }
        PlayerData.InventoryReady = false;
        playfab.getUserCurrency();

        while (!data.isCatagolLoaded || !data.TitleDataLoaded || !PlayerData.InventoryReady || PlayerData.StatsPlayfab.Count == 0 || !achievementsLoaded)
        {
            yield return null;
        }

        LoadingDONE = true;
        // A new account (statistic "tutorial_step" 0) rides the tutorial race first, once: the statistic is saved as
        // done. The race is the one track outside the career; its end loads this scene again (BikeController.GotoEndGame).
        int tutorialStep;
        if (PlayerData.StatsPlayfab.TryGetValue("tutorial_step", out tutorialStep) && tutorialStep == 0)
        {
            Debug.Log("[START MANAGER] Loading done, starting the tutorial race.");
            TutorialManager.Tutorial = true;
            PlayerData.StatsPlayfab["tutorial_step"] = 1;
            playfab.savePlayerStats();
            CoreGameplayData.CurrentRaceType = RaceType.singleplayer;
            CoreGameplayData.CurrentRaceData = new SinglePlayerRacesData { id_track = "T_80002", id_opponent = "m_01" };
            SceneManager.LoadScene("Loading");
            yield break;
        }
        Debug.Log("[START MANAGER] Loading done, opening MainMenu.");
        SceneManager.LoadScene("MainMenu");
    }
    #endregion

    /// <summary>
    /// Starts the game again from the first scene (login and loading).
    /// </summary>
    public static void RestartApplication()
    {
        Debug.Log("[START MANAGER] Restarting the application.");
        LoadingDONE = false;
        // The scene's new StartManager takes over; calls until its Start wait for it.
        Instance = null;
        SceneManager.LoadScene("StartLoading");
    }
}
