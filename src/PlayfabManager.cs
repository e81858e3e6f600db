/*
 * Wraps the PlayFab client API for a Unity game in one MonoBehaviour reached through the static
 * Instance that Awake sets, so Awake must run before any static helper reads Instance or TitleId.
 * Login goes through either a custom-ID login (ID kept in PlayerPrefs, first taken from the device
 * identifier) or a Facebook login that falls back to the custom-ID path plus account linking when
 * no PlayFab account exists. A successful login starts StartManager loading, fetches the profile
 * and connects Google Play. Other components then call the load and save methods, whose callbacks
 * write results into the PlayerData and DataManager singletons. Persistent counters in
 * UtilityTimes and PlayerPrefs drive the review and Facebook-link prompts, a coroutine opens
 * bundle crates one at a time through the shared flagOpenCrate flag, and most request failures go
 * to PlayFabErrorHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using SA.Facebook;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;

public class PlayfabManager : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, and each new instance's Awake replaces it. Static members such as
    /// ProfileDefaultIcon, GetPlayerStats, UpdatePlayerName and GetUserData dereference it, so they
    /// throw NullReferenceException if called before any instance has awoken.
    /// </summary>
    public static PlayfabManager Instance=null;

    [Header("DEFAULT DATA")]
    [SerializeField] private Sprite profileDefaultIcon;

    [Header("PLAYFAB ACCOUNT DATA")]
    public string PlayFabId;

    /// <summary>
    /// Read from KeyMaster on every access. Awake copies it into PlayFabSettings, and both login
    /// requests also pass it explicitly.
    /// </summary>
    public string TitleId { get {
            return KeyMaster.getPlayFabID;
        } }

    /// <summary>
    /// Keyed by the Mon* constants below. The static properties index it directly with no default,
    /// so reading one before this dictionary is assigned throws NullReferenceException, and reading
    /// one whose key is absent throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<string, int> monetization;
    public static Dictionary<string, string> inappData;

    #region Monetization config fields references
    public const string MonInsterstitialFrequencyMulti = "interstitial_freq_multi";
    public const string MonInsterstitialFrequencySingle = "interstitial_freq_single";
    public const string MonReviewAsks = "review_asks";
    public const string MonReviewAskFrequency = "review_ask_freq";
    public const string MonFbLinkFrequency = "fb_link_freq";
    public const string MonFbLinkTimes = "fb_link_times";
    public const string MonInsterstitialStartSingle = "interstitial_start_after";

    public enum ShowInterstizial
    {
        Rightaway, AfterReview
    };

    public static int AdInterstitialRacesMulti { get { return monetization[MonInsterstitialFrequencyMulti]; } }
    public static int AdInterstitialRacesSingle { get { return monetization[MonInsterstitialFrequencySingle]; } }
    public static int AdInsterstitialStartSingle { get { return monetization[MonInsterstitialStartSingle]; } }
    /// <summary>
    /// ReviewAsks caps how many refusals the review prompt tolerates. ReviewAskFrequency is the
    /// race spacing between asks; ReviewRequest and AddRaceForReview use both.
    /// </summary>
    public static int ReviewAsks { get { return monetization[MonReviewAsks]; } }
    public static int ReviewAskFrequency { get { return monetization[MonReviewAskFrequency]; } }
    public static int FbLinkFrequency { get { return monetization[MonFbLinkFrequency]; } }
    public static int FbLinkTimes { get { return monetization[MonFbLinkTimes]; } }
    #endregion

    /// <summary>
    /// Prefers the downloaded profile sprite. Falls back to the serialized default icon while
    /// PlayerData does not exist yet or its profileImage is null or destroyed, which is what
    /// Unity's object-to-bool conversion tests.
    /// </summary>
    public static Sprite ProfileIcon
    {
        get
        {
            return PlayerData.Instance != null && PlayerData.Instance.profileImage ? PlayerData.Instance.profileImage : ProfileDefaultIcon;
        }
    }

    /// <summary>
    /// Goes through Instance, so the default icon is only available once an instance has run Awake.
    /// </summary>
    public static Sprite ProfileDefaultIcon { get { return Instance.profileDefaultIcon; } }

    /// <summary>
    /// This class only ever sets it to true, from the last callback given to LoadSpriteFromUrl when
    /// the profile avatar is loaded at login.
    /// </summary>
    public static bool reloadAvatar = false;

    [Header("CONNECTION")]
    public bool isLoggedIn = false;
    static bool iscallingUpdateuserdataname=false;

    /// <summary>
    /// Countdown used by ReviewCoroutine. It starts at 0 and is set to 600 after each pass of that
    /// coroutine.
    /// </summary>
    private static float rateTimer=0;
    private static bool reviewed = false;

    private bool cloudcodeRequested;
    /// <summary>
    /// True while a crate opening is in progress. OpenCrate sets it and the CrateOpenHandler
    /// callback clears it; BundleCrateBuyCoroutine polls it so bundle crates open strictly one
    /// after another.
    /// </summary>
    public static bool flagOpenCrate;

    public static bool AppReviewed { get { return reviewed; } }

    private void Awake()
    {
        // The SDK title is configured here so that it is in place before Start or any login call
        // issues a request.
        Instance = this;
        PlayFabSettings.TitleId = TitleId;
    }

    void Start()
    {
        iscallingUpdateuserdataname = false;

        // Stops any coroutine already started on this behaviour before Start, such as a profile
        // fetch launched through Instance.
        StopAllCoroutines();

        // Caches the persisted review flag in the static field so AddRaceForReview can test it
        // without reading PlayerPrefs each race.
        Reviewed();
    }

    public void LoginAsGuest()
    {
        ExecuteLogin();
    }

    /// <summary>
    /// Custom-ID login that creates the account if needed. A non-empty facebookToken means this
    /// call came from ExecuteLoginWithFacebook after PlayFab reported no account for that token; in
    /// that case the device account is logged in or created and then Facebook is linked to it,
    /// skipping the new-account setup, the profile fetch and the Google Play connection below.
    /// </summary>
    public void ExecuteLogin( string facebookToken ="" )
    {
        Debug.Log("[PLAYFAB MANAGER] Login passo 1: get player id and create request.");

        // Reuses the ID saved by an earlier successful login; only on the first run does it fall
        // back to SystemInfo.deviceUniqueIdentifier.
        var playerId = PlayerPrefs.GetString("PlayerId", SystemInfo.deviceUniqueIdentifier);

        var request = new LoginWithCustomIDRequest { TitleId = TitleId, CreateAccount = true, CustomId = playerId };

        Debug.Log("[PLAYFAB MANAGER] Login passo 2: calling Playfab API");
        PlayFabClientAPI.LoginWithCustomID(request, (result) =>
        {
            Debug.Log("[PLAYFAB MANAGER] Login passo 3: API Callback, got PlayFabID:" + result.PlayFabId);
            StartManager.StartLoading();

            // The ID is persisted only after the server accepts it, so later launches keep using
            // the same custom ID.
            PlayerPrefs.SetString("PlayerId", playerId);
            PlayFabId = result.PlayFabId;
            PlayerData.Instance.playerId = PlayFabId;

            //if facebook has been already loaded during store data request exit
            if (!string.IsNullOrEmpty(facebookToken))
            {
                LinkFacebook(facebookToken);
                return;
            }

            // A new account gets the display name "Guest-" plus its PlayFab ID, its ID is cached
            // under "PlayFabId", and the current local StatsPlayfab values are pushed as initial
            // statistics. With no profile to fetch, login is marked complete at once; existing
            // accounts set isLoggedIn later in GetPlayerProfileCoroutine.
            if (result.NewlyCreated)
            {
                Debug.Log("[PLAYFAB MANAGER] Logged in a new account");
                PlayerData.Instance.name = "Guest-" + PlayFabId;
                UpdatePlayerName(PlayerData.Instance.name);
                PlayerPrefs.SetString("PlayFabId", PlayFabId);
                savePlayerStats();

                isLoggedIn = true;
            }
            else
            {
                Debug.Log("[PLAYFAB MANAGER] Logged in an existing account");

                GetPlayerProfile();
            }
            // Runs for both new and existing accounts, but not on the Facebook-link branch, which
            // returns earlier.
            GlobalGooglePlayManager.instance.Connect();
        },
        (error) =>
        {
            // Any custom-ID login error shows the connection popup, whose button runs
            // PopUpErrorHandler.OnConnectionErrorActionClick.
            PopUpHandler.ActivatePopup(
                "lbl_title_error_connection",
                "lbl_message_error_connection",
                null,
                "lbl_button_error_connection",
                PopUpErrorHandler.OnConnectionErrorActionClick
            );
            Debug.LogError("[PLAYFAB MANAGER] Error logging in player with custom ID:" + "\n" + error.ErrorMessage);
        });
    }

    /// <summary>
    /// Calls through the singleton rather than this, so the login always runs on Instance even if
    /// invoked on another component.
    /// </summary>
    public void LoginWithFacebook( string facebookToken )
    {
        Debug.Log("[PLAYFAB MANAGER] loginWithfacebook");
        PlayfabManager.Instance.ExecuteLoginWithFacebook( facebookToken );
    }

    /// <summary>
    /// CreateAccount is false, so an unknown Facebook identity fails with AccountNotFound instead
    /// of creating a fresh account. Errors are checked in order: HTTP 503/504 shows a retry popup
    /// and keeps the Facebook session; AccountNotFound hands the token to ExecuteLogin so it is
    /// linked to the device account; any other error logs out of Facebook before showing the popup
    /// that returns to the login choices.
    /// </summary>
    private void ExecuteLoginWithFacebook( string facebookToken )
    {
        Debug.Log("[PLAYFAB MANAGER] Login passo 1: create facebook login request.");

        var request = new LoginWithFacebookRequest { TitleId = TitleId, CreateAccount = false, AccessToken = facebookToken };
                  

        Debug.Log("[PLAYFAB MANAGER] Login passo 2: calling Playfab API");
        PlayFabClientAPI.LoginWithFacebook(request, (result) =>
        {
            Debug.Log("[PLAYFAB MANAGER] Login passo 3: API Callback, got PlayFabID:" + result.PlayFabId);
            StartManager.StartLoading();
            PlayFabId = result.PlayFabId;
            PlayerData.Instance.playerId = PlayFabId;

            Debug.Log("[PLAYFAB MANAGER] Logged in an existing account");

            GetPlayerProfile();
            GlobalGooglePlayManager.instance.Connect();
        },
        (error) =>
        {
            if (error.HttpCode == 503 || error.HttpCode == 504)
            {
                PopUpHandler.ActivatePopup(
                   "lbl_facebookconnectionerror_title",
                   "lbl_facebookconnectionerrorplayfab_text",
                   null,
                   "lbl_facebookconnectionerror_btn",
                   StartManager.ActivateLogins
                );
                Debug.Log("[PLAYFAB MANAGER] Error logging in player with Facebook:" + "\n" + error.ErrorMessage);
            }
            else if(error.Error == PlayFabErrorCode.AccountNotFound)
            {
                Debug.Log("[PLAYFAB MANAGER] No Playfab account for this Facebook, creating new account...");
                ExecuteLogin( facebookToken );
            }
            else
            {
				SA_FB.LogOut ();

                PopUpHandler.ActivatePopup(
                   "lbl_facebookconnectionerror_title",
                   "lbl_facebookconnectionerrorplayfab_text",
                   null,
                   "lbl_facebookconnectionerror_btn",
                   StartManager.ActivateLogins
                );
                Debug.LogError("[PLAYFAB MANAGER] Error logging in player with facebook:" + "\n" + error.ErrorMessage);
            }
            
            
        });
    }

    /// <summary>
    /// Delivers the title data through Unity's SendMessage to the DataManager.Instance method named
    /// by callbackMethod. With the default empty name, the data is fetched but nothing is
    /// delivered.
    /// </summary>
    public void loadTitleDatas(List<string> keys,string callbackMethod = "")
    {
        var request = new GetTitleDataRequest { Keys = keys };
        PlayFabClientAPI.GetTitleData(request, (result) =>
        {
            if (callbackMethod != string.Empty)
            {
                DataManager.Instance.SendMessage(callbackMethod, result.Data);
            }
        }, PlayFabErrorHandler );
    }


    /// <summary>
    /// Single-key convenience that builds a one-item list for LoadTitleDatas.
    /// </summary>
    public void LoadTitleData(string key,System.Action<Dictionary<string, string>> callback)
    {
        var keyList = new List<string>();
        keyList.Add(key);

        LoadTitleDatas(keyList, callback);
    }

    /// <summary>
    /// The callback receives the raw Data dictionary, in which keys absent on the server are simply
    /// missing. On failure only PlayFabErrorHandler runs and the callback is never invoked.
    /// </summary>
    public void LoadTitleDatas(List<string> keys, Action<Dictionary<string, string>> callback)
    {
        var request = new GetTitleDataRequest { Keys = keys };
        PlayFabClientAPI.GetTitleData(request, (result) =>
        {
            callback(result.Data);
        }, PlayFabErrorHandler);
    }

    void OnLoginFailure(PlayFabError error)
    {
        Debug.LogWarning("Something went wrong with your first API call.  :(");
        Debug.LogError("Here's some debug information:");
        Debug.LogError(error.GenerateErrorReport());
    }

    /// <summary>
    /// Reads the listed keys for the logged-in player. An empty or null result is treated as a
    /// brand-new user: the "InitializeNewUser" cloud script runs, and on success
    /// inizializationComplete calls this method again to read the freshly created data. Otherwise
    /// each present key is parsed into PlayerData or DataManager, missing or outdated values are
    /// queued in a local dictionary, and that dictionary is written back in one request.
    /// </summary>
    public void loadPlayerData()
    {
        var userDataKeys = new List<string>();
        userDataKeys.Add("equip");
        userDataKeys.Add("xp");
        userDataKeys.Add("playerlevel");
        userDataKeys.Add("profileImageUrl");
        userDataKeys.Add("playerBikeXp");
        userDataKeys.Add("races_won");
        userDataKeys.Add("vipLevel");
        userDataKeys.Add("vipXP");
        userDataKeys.Add("enLastTime");

        var request = new GetUserDataRequest { PlayFabId = PlayFabId, Keys = userDataKeys };
        PlayFabClientAPI.GetUserData(request, (result) =>
        {

            if (null == result.Data || result.Data.Count == 0)
            {
                Debug.Log("No user data available");
                // Inizializza le variabili del giocatore
                PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() { FunctionName = "InitializeNewUser" }, inizializationComplete, null, null);
            }
            else
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                
                //equipChanges
                if (result.Data.ContainsKey("equip"))
                {
                    // Two stored formats are accepted: a JSON object with "bike" and "skin", or a
                    // plain bike id. For example "bikeA" gives equippedBike "bikeA" and skin -1,
                    // and the value is queued to be rewritten as EquippedBikeJson, so the next
                    // load takes the JSON branch. The check only looks for both braces.
                    if (result.Data["equip"].Value.Contains("{") && result.Data["equip"].Value.Contains("}"))
                    {
                        var json = JsonObjectExtensions.DeserializeObject<PlayFab.Json.JsonObject>(result.Data["equip"].Value);

                        PlayerData.Instance.equippedBike = JsonObjectExtensions.KeyToString(json, "bike", true);
                        PlayerData.Instance.equippedSkin = JsonObjectExtensions.KeyToInt(json, "skin", true);
                    }
                    else
                    {
                        PlayerData.Instance.equippedBike = result.Data["equip"].Value;
                        PlayerData.Instance.equippedSkin = -1;
                        data.Add("equip", PlayerData.Instance.EquippedBikeJson);
                    }
                }

                //level
                if (result.Data.ContainsKey("playerlevel"))
                {
                    // int.Parse throws FormatException on a non-integer value. Non-positive levels
                    // are clamped, so a stored "0" or "-2" becomes level 1.
                    PlayerData.Instance.level = int.Parse(result.Data["playerlevel"].Value);
                    if (PlayerData.Instance.level <= 0)
                    {
                        PlayerData.Instance.level = 1;
                    }
                }

                //xp
                if (result.Data.ContainsKey("xp"))
                {
                    PlayerData.Instance.xpPoint = int.Parse(result.Data["xp"].Value);
                }

                //playerBikeXp
                if (result.Data.ContainsKey("playerBikeXp"))
                {
                    var playerBikeXpData = JsonObjectExtensions.DeserializeObject<List<PlayerBikeXpData>>(result.Data["playerBikeXp"].Value);
                    DataManager.Instance.parsePlayerBikeXP(playerBikeXpData);
                }

                //races won
                if (result.Data.ContainsKey("races_won"))
                {
                    var receivedData = JsonObjectExtensions.DeserializeObject<List<int>>(result.Data["races_won"].Value);
                    DataManager.Instance.parsePlayerRacesWon(receivedData);
                }

                // Both VIP keys must exist. If either is missing, both are reset to level 1 and XP
                // 0 and both are queued for saving; a stored vipLevel without vipXP is therefore
                // overwritten.
                if (result.Data.ContainsKey("vipLevel") && result.Data.ContainsKey("vipXP"))
                {
                    int vipLevel = JsonObjectExtensions.DeserializeObject<int>(result.Data["vipLevel"].Value);
                    int vipXP = JsonObjectExtensions.DeserializeObject<int>(result.Data["vipXP"].Value);
                    
                    DataManager.Instance.parsePlayerVip(vipLevel,vipXP);
                }
                else
                {
                    PlayerData.Instance.vipPlayerData = new VipData();
                    PlayerData.Instance.vipPlayerData.VipLevel = 1;
                    PlayerData.Instance.vipPlayerData.VipXP = 0;
                    data.Add("vipLevel", PlayerData.Instance.vipPlayerData.VipLevel.ToString());
                    data.Add("vipXP", PlayerData.Instance.vipPlayerData.VipXP.ToString());
                }

                //add missing stats
                if (data.Count > 0)
                {
                    PlayfabManager.Instance.saveNewPlayerData(data);
                }

                if (result.Data.ContainsKey("profileImageUrl"))
                {
                    PlayerData.Instance.ProfileImageUrl = result.Data["profileImageUrl"].Value;
                }

                // Set only on this branch; on the empty-data branch it is set by the second pass
                // that runs after the initialization script.
                DataManager.Instance.isPlayerdataLoaded = true;
            }
        }, PlayFabErrorHandler);
    }

	private void inizializationComplete(ExecuteCloudScriptResult res){
		loadPlayerData();
	}



    /// <summary>
    /// Fire-and-forget write of several keys; success is only logged.
    /// </summary>
    public void saveNewPlayerData(Dictionary<string, string> data)
    {
        var request = new UpdateUserDataRequest { Data = data };
        PlayFabClientAPI.UpdateUserData(request, (result) =>
        {
            Debug.Log("Successfully updated user data");
        }, PlayFabErrorHandler);
    }

    /// <summary>
    /// Stores the whole achievements JSON string under the single key "achievement".
    /// </summary>
    public void saveAchievemntData(string achievementsJson)
    {
        var request = new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "achievement", achievementsJson } } };
        PlayFabClientAPI.UpdateUserData(request, (result) =>
        {
            Debug.Log("Successfully updated ACHIEVEMeNT");
        }, PlayFabErrorHandler);
    }

    /// <summary>
    /// Sends every entry currently in PlayerData.StatsPlayfab as a statistic update carrying its
    /// local value.
    /// </summary>
    public void savePlayerStats()
    {
        var stats = new List<StatisticUpdate>();
        foreach (var item in PlayerData.StatsPlayfab)
        {
            var update = new StatisticUpdate();
            update.StatisticName = item.Key;
            update.Value = item.Value;
            stats.Add(update);
        }
        var request =
            new UpdatePlayerStatisticsRequest
            {
                Statistics = stats
            };

        Debug.Log("[PLAYFAB MANAGER] Saving player stats...");
        PlayFabClientAPI.UpdatePlayerStatistics(request,
            (result) =>
            {
                Debug.Log("[PLAYFAB MANAGER] Player stats saved.");
            },
            PlayFabErrorHandler);
    }

    public void LoadPlayerInventory()
    {
        PlayFabClientAPI.GetUserInventory(
            new GetUserInventoryRequest(),
            LoadPlayerInventorySUCCESS,
            PlayFabErrorHandler);
    }

    /// <summary>
    /// Adds items of class "bike" or "bike19" to PlayerBikes keyed by ItemId. Bikes already in the
    /// dictionary are left untouched, so when several instances share an ItemId the first one seen
    /// keeps its instance id, and entries not found in this inventory are not removed.
    /// </summary>
    public void LoadPlayerInventorySUCCESS(GetUserInventoryResult result)
    {
        if (null == result.Inventory || result.Inventory.Count == 0)
        {
            Debug.Log("No user Inventory available");
        }
        else
        {
            for (int i = 0; i < result.Inventory.Count; i++)
            {
                if (result.Inventory[i].ItemClass == "bike" || result.Inventory[i].ItemClass == "bike19")
                {
                    POwnedBikes ownedBike = new POwnedBikes();
                    ownedBike.id = result.Inventory[i].ItemId;
                    ownedBike.instanceItemId = result.Inventory[i].ItemInstanceId;
                    if (!PlayerData.Instance.PlayerBikes.ContainsKey(ownedBike.id))
                    {
                        PlayerData.Instance.PlayerBikes.Add(ownedBike.id, ownedBike);
                    }
                }
            }
        }
    }



    /// <summary>
    /// Copies every server statistic into StatsPlayfab, overwriting local values with the same
    /// name. When the server returns an empty list, as for a fresh account, tutorial_step is seeded
    /// with 0 unless a local value already exists; a null list is only logged.
    /// </summary>
    public void loadPlayerStats()
    {
        var request = new GetPlayerStatisticsRequest();

        Debug.Log("GetPlayerStatistics");
        PlayFabClientAPI.GetPlayerStatistics(request,
            result =>
            {
                Debug.Log("GetPlayerStatistics callback");
                if (result.Statistics != null)
                {
                    if (result.Statistics.Count == 0 && !PlayerData.StatsPlayfab.ContainsKey("tutorial_step"))
                    {
                        PlayerData.StatsPlayfab.Add("tutorial_step", 0);
                    }
                    foreach (var eachStat in result.Statistics)
                    {
                        PlayerData.StatsPlayfab[eachStat.StatisticName] = eachStat.Value;
                    }
                    Debug.Log("GetPlayerStatistics result.Statistics " + result.Statistics.Count);
                }
                else
                {
                    Debug.Log("No user statistics available");
                }
            },
            PlayFabErrorHandler);
    }

    /// <summary>
    /// Requests one statistic by name. The callback gets its value, or noValue when the server has
    /// none; for example, a never-set stat yields 0 with the default argument. On a request error
    /// the callback is not invoked.
    /// </summary>
    public static void GetPlayerStats(string statName, System.Action<int> callback, int noValue = 0)
    {
        var request = new GetPlayerStatisticsRequest { StatisticNames = new List<string> { statName } };
        PlayFabClientAPI.GetPlayerStatistics(request,
            result =>
            {
                if (result.Statistics != null && result.Statistics.Count > 0)
                {
                    callback.Invoke(result.Statistics[0].Value);
                }
                else
                {
                    Debug.Log("No user statistics available");
                    callback.Invoke(noValue);
                }
            },
            Instance.PlayFabErrorHandler);
    }

    /// <summary>
    /// Writes one key with a string value. The string is stored as given, and callers serialize
    /// structured data themselves.
    /// </summary>
    public void savePlayerData(string dataName, string dataString)
    {
        Debug.Log("[playfab manager] savePlayerData " + dataName + " " + dataString);
        var request = new UpdateUserDataRequest { Data = new Dictionary<string, string> { { dataName, dataString } } };
        PlayFabClientAPI.UpdateUserData(request
            , (result) =>
            {
                Debug.Log("Successfully updated user data");
            }, PlayFabErrorHandler);
    }

    /// <summary>
    /// Same write for several keys in one request.
    /// </summary>
    public void savePlayerData(Dictionary<string, string> dic)
    {
        var request = new UpdateUserDataRequest { Data = dic };
        PlayFabClientAPI.UpdateUserData(request
            , (result) =>
            {
                Debug.Log("Successfully updated user data");
            }, PlayFabErrorHandler);
    }

	/// <summary>
	/// Single-key form that wraps the name and callback into one-item lists.
	/// </summary>
	public static void GetUserData(string dataName,System.Action<string> callback )
	{
		GetUserData(new List<string> { dataName }, new List<System.Action<string>> { callback });
	}

	/// <summary>
	/// dataNames and callbacks are parallel lists matched by index, so callbacks must be at least
	/// as long as dataNames or indexing throws. Each callback runs once, in dataNames order, with
	/// the stored value or an empty string when the key is absent, which means an empty stored
	/// value and a missing key look the same. On a request error no callback runs.
	/// </summary>
	public static void GetUserData( List<string> dataNames, List< System.Action<string> > callbacks)
    {
        var request = new GetUserDataRequest
        {
            PlayFabId = Instance.PlayFabId,
            Keys = dataNames
        };
        PlayFabClientAPI.GetUserData(request, result =>
        {
            for (int i = 0; i < dataNames.Count; i++)
            {
                if (null == result.Data || result.Data.Count == 0)
                {
                    Debug.Log("[PLAYFAB MANAGER] No user data '" + dataNames[i] + "' available");
                    callbacks[i].Invoke(string.Empty);
                }
                else
                {
                    if (result.Data.ContainsKey(dataNames[i]))
                    {
                        callbacks[i].Invoke( result.Data[dataNames[i]].Value );
                    }
                    else
                    {
                        Debug.Log("[PLAYFAB MANAGER] Got error getting user data '" + dataNames[i] + "'.");
                        callbacks[i].Invoke(string.Empty);
                    }
                }
            }
            
        }, Instance.PlayFabErrorHandler);
    }

    #region PLAYER DATA
    /// <summary>
    /// Asks the Facebook plugin for the current user's profile URL at Normal size and passes it to
    /// UpdatePlayerAvatar. Does nothing without a current Facebook user.
    /// </summary>
    public static void SetAvatarFromFacebook()
    {
        if (SA_FB.CurrentUser != null)
        {
            SA_FB.CurrentUser.GetProfileURL(SA_FB_ProfileImageSize.Normal, UpdatePlayerAvatar);
        }
    }

    public static void SetNameFromFacebook()
    {
        if (SA_FB.CurrentUser != null)
        {
            UpdatePlayerName(SA_FB.CurrentUser.Name);
        }
    }

    /// <summary>
    /// Only sets the server display name and, on success, the top bar label if BarraManager exists.
    /// Callers update PlayerData.name themselves before calling.
    /// </summary>
    private static void UpdatePlayerName(string name)
    {
        Debug.Log("[playfabmanager ] UpdateUserTitleDisplayName " + name);
        var request = new UpdateUserTitleDisplayNameRequest { DisplayName = name };
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, results =>
        {
            Debug.Log("UpdateUserTitleDisplayName");
            if (BarraManager.instance != null)
            {
                BarraManager.instance.lbl_Player_Name.text = name;
            }
        }, Instance.PlayFabErrorHandler);
    }

    /// <summary>
    /// After the server accepts the URL, stores it in PlayerData and downloads the sprite through
    /// UtilClass, with Instance hosting the download and the default icon passed as fallback. The
    /// resulting sprite goes into PlayerData and the top bar. On error only a log line is written,
    /// so local avatar state is unchanged.
    /// </summary>
    private static void UpdatePlayerAvatar(string imageUrl)
    {
        var request = new UpdateAvatarUrlRequest { ImageUrl = imageUrl };
        PlayFabClientAPI.UpdateAvatarUrl(request,
            result =>
            {
                Debug.Log("Avatar image ok");
                PlayerData.Instance.ProfileImageUrl = imageUrl;
                UtilClass.LoadSpriteFromUrl(PlayerData.Instance.ProfileImageUrl, Instance, (avatar) =>
                {
                    PlayerData.Instance.profileImage = avatar;
                    BarraManager.SetProfileImg(avatar);
                }, Instance.profileDefaultIcon);
            },
            error =>
            {
                Debug.Log("Avatar image KO" + error.Error + " " + error.ErrorMessage);
            });
    }

    /// <summary>
    /// Static entry point that runs the coroutine on the singleton, so static callers such as
    /// FixBlankName's callers and login lambdas can start it.
    /// </summary>
    private static void GetPlayerProfile()
    {
        Instance.StartCoroutine(Instance.GetPlayerProfileCoroutine());
    }

    /// <summary>
    /// Waits one frame at a time until PlayerData exists, because every profile field is written
    /// into it. The request asks for the avatar URL, display name and creation date.
    /// </summary>
    private IEnumerator GetPlayerProfileCoroutine()
    {
        while (PlayerData.Instance == null)
        {
            yield return null;
        }

        Debug.Log("[PLAYFAB MANAGER] Getting account info...");
        var request = new GetPlayerProfileRequest
        {
            PlayFabId = Instance.PlayFabId,
            ProfileConstraints = new PlayerProfileViewConstraints
            {
                ShowAvatarUrl = true,
                ShowDisplayName = true,
                ShowCreated = true
            }
        };
        PlayFabClientAPI.GetPlayerProfile(request, (result) =>
        {
            if (result.PlayerProfile != null)
            {
                Debug.Log("[PLAYFAB MANAGER] Got user INFO: " + result.PlayerProfile.DisplayName);
                PlayerData.Instance.playerId = Instance.PlayFabId;
                PlayerData.Instance.name = result.PlayerProfile.DisplayName;
                PlayerData.Instance.email = result.PlayerProfile.ContactEmailAddresses != null && result.PlayerProfile.ContactEmailAddresses.Count > 0 ? result.PlayerProfile.ContactEmailAddresses[0].EmailAddress : string.Empty;
                PlayerData.Instance.createdDate = result.PlayerProfile.Created.Value;
                // Runs after the display name has been copied, so an empty or whitespace name is
                // replaced before login is marked complete.
                FixBlankName();

                // Without an avatar, login completes immediately. If Facebook is authenticated,
                // the Facebook user info is fetched and handed to FacebookManager, but
                // IsUserInfoLoaded is set right away rather than after that request finishes.
                if (string.IsNullOrEmpty(result.PlayerProfile.AvatarUrl))
                {
                    Debug.Log("[PLAYFAB MANAGER] NO profile image.");
                    isLoggedIn = true;
                    if (FacebookManager.IsAuthenticated)
                    {
                        SA_FB.GetLoggedInUserInfo((userResult) =>
                        {
                            Debug.Log("[FACEBOOK MANAGER] " + userResult.RawResult);
                            Singleton<FacebookManager>.Instance.OnUserDataLoaded(userResult);
                        });
                    }
                    FacebookManager.IsUserInfoLoaded = true;
                }
                else
                {
                    Debug.Log("[PLAYFAB MANAGER] YES profile image: " + result.PlayerProfile.AvatarUrl);
                    PlayerData.Instance.ProfileImageUrl = result.PlayerProfile.AvatarUrl;
                    // With an avatar, isLoggedIn and IsUserInfoLoaded become true only in the
                    // callback that receives the sprite; the last callback only raises
                    // reloadAvatar, leaving the login flags false.
                    UtilClass.LoadSpriteFromUrl(PlayerData.Instance.ProfileImageUrl, this, (avatar) =>
                    {
                        PlayerData.Instance.profileImage = avatar;
                        isLoggedIn = true;
                        FacebookManager.IsUserInfoLoaded = true;
                    }, ProfileDefaultIcon, null, () =>
                    {
                        reloadAvatar = true;
                    });
                }
            }
            else
            {
                // A null profile leaves isLoggedIn false.
                Debug.Log("[PLAYFAB MANAGER] FATAL ERROR: No user info available");
            }
        }, PlayFabErrorHandler);
    }
    #endregion

    /// <summary>
    /// Links the Facebook token to the PlayFab account currently logged in; force true makes the
    /// server take the link from whichever account holds it. On success the token is saved under
    /// "FacebookToken", linked user data is loaded and login is marked complete.
    /// LinkedAccountAlreadyClaimed offers two choices: relink to this account, or recover the other
    /// account. Any other error shows the server's raw message as the popup text.
    /// </summary>
    public static void LinkFacebook(string facebookToken, bool force = false)
    {
        var request = new LinkFacebookAccountRequest { AccessToken = facebookToken, ForceLink = force };
        PlayFabClientAPI.LinkFacebookAccount(request, (result) =>
        {
            Debug.Log("[PLAYFAB MANAGER] Link Facebook account success.");
            PlayerPrefs.SetString("FacebookToken", facebookToken);
            FacebookManager.LoadLinkedUserData( null );

            Instance.isLoggedIn = true;
        }, (error) =>
        {
            if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
            {
                Debug.Log("[PLAYFAB MANAGER] Facebook account already linked to another Playfab, asking user for replacement.");
                PopUpHandler.ActivatePopup(
                    "lbl_facebookrecovery_title",
                    "lbl_facebookrecovery_text",
                    null,
                    "lbl_facebookrecovery_btn1",
                    delegate { FacebookLinkForce( facebookToken ); },
                    "lbl_facebookrecovery_btn2",
                    delegate { FacebookAccountRecover(facebookToken); }
                );
            }
            else
            {
                Debug.LogError("[PLAYFAB MANAGER] Error calling 'LinkFacebookAccount' in cloudscript:" + "\n" + error.ErrorMessage);

                PopUpHandler.ActivatePopup(
                "lbl_title_error_connection_facebook",
                error.ErrorMessage,
                null,
                "lbl_ok",
                FacebookManager.OnFacebookError
                );

            }
        });
    }

    /// <summary>
    /// Retries the link with ForceLink, and does nothing when the token is empty.
    /// </summary>
    static void FacebookLinkForce( string facebookToken )
    {
        Debug.Log("[PLAYFAB MANAGER] Force link Facebook to this Playfab account.");
        if (!string.IsNullOrEmpty(facebookToken))
        {
            LinkFacebook( facebookToken, true );
        }
    }

    /// <summary>
    /// Stores the token under "FacebookToken", the same key a successful link writes, then shows a
    /// popup whose OK button quits the application.
    /// </summary>
    static void FacebookAccountRecover(string facebookToken)
    {
        PlayerPrefs.SetString("FacebookToken", facebookToken);
        Debug.Log("[PLAYFAB MANAGER] Reload, fb token set.");

        PopUpHandler.ActivatePopup(
            "lbl_facebookrecpopup_title",
            "lbl_facebookrecpopup_text",
            null,
            "lbl_ok",
            delegate { Application.Quit(); }
        );
    }

    /// <summary>
    /// On success the saved token is cleared, the name is reset to "Guest-" plus the PlayFab ID,
    /// and the avatar URL is cleared locally and on the server. The loading indicator is removed
    /// and the optional callback runs on both success and failure, so callers cannot tell the
    /// outcomes apart from it.
    /// </summary>
    public static void UnlinkFacebook(System.Action callback)
    {
        var request = new UnlinkFacebookAccountRequest { };
        PlayFabClientAPI.UnlinkFacebookAccount(request, (result) =>
        {
            Debug.Log("[PLAYFAB MANAGER] Unlink Facebook account success.");

            MenuNavigationManager.Instance.removeLoading();
            PlayerPrefs.SetString("FacebookToken", string.Empty);

            //profile name and avatar deafult
            PlayerData.Instance.name = "Guest-" + Instance.PlayFabId;
            UpdatePlayerName(PlayerData.Instance.name);
            PlayerData.Instance.ProfileImageUrl = string.Empty;
            UpdatePlayerAvatar(string.Empty);

            if (callback != null)
            {
                callback.Invoke();
            }

        }, (error) =>
        {
            Debug.LogError("[PLAYFAB MANAGER] Error calling 'LinkFacebookAccount' in cloudscript:" + "\n" + error.ErrorMessage);
            MenuNavigationManager.Instance.removeLoading();

            if (callback != null)
            {
                callback.Invoke();
            }
        });
    }

    /// <summary>
    /// Delegates the currency refresh to PlayerData.updateMoney.
    /// </summary>
    public void getUserCurrency()
    {
        PlayerData.updateMoney();
    }

    /// <summary>
    /// The server returns the new balance, which replaces the local value for the currency type
    /// mapped from the code. With both defaults the request subtracts 0.
    /// </summary>
    public void subtractCurrency(string currency = "01", int ammount = 0)
    {
        var request = new SubtractUserVirtualCurrencyRequest { VirtualCurrency = currency, Amount = ammount };
        PlayFabClientAPI.SubtractUserVirtualCurrency(request, (result) =>
        {
            PlayerData.UpdateLocalCurrency(UtilClass.GetCurrencyTypeFromString(currency), result.Balance);
        }, PlayFabErrorHandler);
    }

    /// <summary>
    /// The success callback is empty, so the local balance in PlayerData stays unchanged until
    /// something refreshes it, for example getUserCurrency.
    /// </summary>
    public void addCurrency(string currency = "01", int ammount = 0)
    {
        var request = new AddUserVirtualCurrencyRequest { VirtualCurrency = currency, Amount = ammount };
        PlayFabClientAPI.AddUserVirtualCurrency(request, (result) =>
            {
            }, PlayFabErrorHandler);
    }

    /// <summary>
    /// Requests only virtual currency data. The callback receives balances keyed by currency code
    /// together with their recharge times; on error it is not invoked.
    /// </summary>
    public void GetPlayerCombinedInfo(System.Action<Dictionary<string, int>, Dictionary<string, VirtualCurrencyRechargeTime>> callback)
    {
        var request = new GetPlayerCombinedInfoRequest
        {
            PlayFabId = PlayFabId,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
            {
                GetUserVirtualCurrency = true
            }
        };
        PlayFabClientAPI.GetPlayerCombinedInfo(request, OnGetPlayerCombinedInfoSuccess, PlayFabErrorHandler);
        void OnGetPlayerCombinedInfoSuccess(GetPlayerCombinedInfoResult result)
        {
            callback.Invoke(result.InfoResultPayload.UserVirtualCurrency, result.InfoResultPayload.UserVirtualCurrencyRechargeTimes);
        }
    }

    /// <summary>
    /// Forwards to callServerTime, marking cloudcodeRequested on the first call.
    /// </summary>
    public void checkServerTime(Action<int> callback)
    {
        if (!cloudcodeRequested)
        {

            Debug.Log("URL is set");
            cloudcodeRequested = true;
            callServerTime(callback);
            return;
        }
        callServerTime(callback);
    }

    /// <summary>
    /// Runs the "checkfreecoin" cloud script and parses its result text as float, then truncates it
    /// to int, so "123.9" reaches the callback as 123.
    /// </summary>
    public void callServerTime(Action<int> callBack)
    {
        var request = new ExecuteCloudScriptRequest { FunctionName = "checkfreecoin" };
        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            Debug.Log("SERVER TIME " + result.FunctionResult.ToString());
            callBack((int)float.Parse(result.FunctionResult.ToString()));
        }, PlayFabErrorHandler);
      }


    /// <summary>
    /// Forwards to callServerTimeserver, marking cloudcodeRequested on the first call.
    /// </summary>
    public void checkServerTimeServer(Action<int> callback)
    {
        if (!cloudcodeRequested)
        {

            Debug.Log("URL is set");
            cloudcodeRequested = true;
            callServerTimeserver(callback);
            return;
        }
        callServerTimeserver(callback);
        
    }

    /// <summary>
    /// Same parse-and-truncate flow as callServerTime, but runs the "checkfreecoinStart" cloud
    /// script.
    /// </summary>
    public void callServerTimeserver(Action<int> callBack)
    {
        var request = new ExecuteCloudScriptRequest { FunctionName = "checkfreecoinStart" };
        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            Debug.Log("SERVER TIME " + result.FunctionResult.ToString());
            callBack((int)float.Parse(result.FunctionResult.ToString()));
        }, PlayFabErrorHandler);
        }


    

    /// <summary>
    /// Reads catalog version "allitem" and passes only items of class "bike" or "bike19" to
    /// DataManager.parseBikeData. isCatagolLoaded is set after the loop even if no bikes were
    /// found.
    /// </summary>
    public void GetCatalogItems()
    {
        Debug.Log("GetCatalogItems");
        var request =
            new GetCatalogItemsRequest
            {
                CatalogVersion = "allitem"
            };
        PlayFabClientAPI.GetCatalogItems(request,
        result =>
        {
            Debug.Log("GetCatalogItems result");

            for (int i = 0; i < result.Catalog.Count; i++)
            {
                if (result.Catalog[i].ItemClass == "bike" || result.Catalog[i].ItemClass == "bike19")
                {
                    DataManager.Instance.parseBikeData(result.Catalog[i]);
                }
            }
            DataManager.Instance.isCatagolLoaded = true;
        },
        PlayFabErrorHandler);
    }




    /// <summary>
    /// The float price is cast to uint, which drops any fractional part: 4.99f becomes 4, while
    /// 499f stays 499. The callback, if given, receives (true, "valid") or (false, the server error
    /// message).
    /// </summary>
    public static void validateAndroidPurchase(string recepitJson, string signature, string currencyCode, float purchasePrice, Action<bool, string> OnValidateCallback)
    {
        Debug.Log("[VALIDATION] purchase validating");
        uint priceUINT=(uint)purchasePrice;
        var request = new ValidateGooglePlayPurchaseRequest
                    {
                        ReceiptJson = recepitJson,
                        Signature = signature,
                        CurrencyCode= currencyCode,
                            PurchasePrice=priceUINT,
            };
        PlayFabClientAPI.ValidateGooglePlayPurchase(request, result =>
        {
            Debug.Log("[VALIDATION] purchase validated -  ");

            if (OnValidateCallback != null)
            {
                OnValidateCallback.Invoke(true, "valid");
            }
        }, (error) =>
        {
            Debug.Log("[VALIDATION] Error validating the request - " + error.ErrorMessage);
            Debug.Log(" " + error.ErrorDetails);

            if (OnValidateCallback != null)
            {
                OnValidateCallback.Invoke(false, error.ErrorMessage);
            }
        });
    }

    /// <summary>
    /// Passes the int price through unchanged and reports through the optional callback in the same
    /// form as the Android path.
    /// </summary>
    public static void validateIOSPurchase(string recepitJson,string currencyCode, int purchasePrice, Action<bool, string> OnValidateCallback)
    {
        var request = new ValidateIOSReceiptRequest
        {
            ReceiptData = recepitJson,
            CurrencyCode = currencyCode,
            PurchasePrice = purchasePrice,
        };
        PlayFabClientAPI.ValidateIOSReceipt(request, result =>
        {
            Debug.Log("[VALIDATION] purchase IOS validated - ");

            if (OnValidateCallback != null)
            {
                OnValidateCallback.Invoke(true, "valid");
            }
        }, (error) =>
        {
            Debug.Log("[VALIDATION] Error IOS validating the request - " + error.ErrorMessage);
            Debug.Log(" " + error.ErrorDetails);

            if (OnValidateCallback != null)
            {
                OnValidateCallback.Invoke(false, error.ErrorMessage);
            }
        });
    }

    #region Review logic

    /// <summary>
    /// Any nonzero "reviewrequest" value counts as reviewed; the accept button in ReviewRequest
    /// writes 1.
    /// </summary>
    private void Reviewed()
    {
        reviewed = !(PlayerPrefs.GetInt("reviewrequest", 0) == 0);
    }

    /// <summary>
    /// Counts a finished race. Once the count reaches ReviewAskFrequency and no review has been
    /// given, the prompt is shown, and it keeps being shown on later races until the count is
    /// lowered or a review is given. The incremented count is stored after the check.
    /// </summary>
    public static void AddRaceForReview()
    {
        int racescounter = UtilityTimes.GetCounter(UtilityTimes.KeyRacesReview, 0);
        racescounter++;

        if (!reviewed && racescounter >= ReviewAskFrequency)
        {
            ReviewRequest();
        }
        UtilityTimes.SetCounter(UtilityTimes.KeyRacesReview, racescounter);
    }

    /// <summary>
    /// Waits until loading is done, the "MainMenu" scene is active and rateTimer is at or below
    /// zero, checking once per WaitSeconds60 yield and subtracting Time.deltaTime each pass. It
    /// then rearms the timer to 600 and either stops or shows the prompt.
    /// </summary>
    private IEnumerator ReviewCoroutine()
    {
        
        while (
            !StartManager.LoadingDONE ||
            SceneManager.GetActiveScene().name != "MainMenu" ||
            rateTimer > 0
        )
        {
            rateTimer -= Time.deltaTime;
            yield return  CoroutineOptimization.WaitSeconds60;
        }
        rateTimer = 600;
        if (reviewed)
        {
            StopCoroutine(ReviewCoroutine());
        }
        else
        {
            ReviewRequest();
        }
    }

    /// <summary>
    /// Asks nothing once refusals reach ReviewAsks. On the last allowed ask the refuse button uses
    /// "lbl_reviewrequest_btn3"; for example, with ReviewAsks 3 that happens when 2 refusals are
    /// stored.
    /// </summary>
    private static void ReviewRequest()
    {
        if(UtilityTimes.GetCounter(UtilityTimes.KeyRacesReviewRefused, 0) >= ReviewAsks)
        {
            return;
        }

        PopUpHandler.ActivatePopup(
                "lbl_reviewrequest_title",
                "lbl_reviewrequest_text",
                Resources.Load<Sprite>("Img/Icone Giocatore/Stars"),
                UtilityTimes.GetCounter(UtilityTimes.KeyRacesReviewRefused, 0) == ReviewAsks - 1? "lbl_reviewrequest_btn3" : "lbl_reviewrequest_btn1",
                delegate {
                    UtilityTimes.SetCounterIncrement(UtilityTimes.KeyRacesReviewRefused, 1);
                    // Pushes the race counter negative in proportion to the refusals. With
                    // frequency 5, the first refusal stores -5, so ten more races bring it back to
                    // 5; the second stores -10, so fifteen are needed.
                    UtilityTimes.SetCounter(UtilityTimes.KeyRacesReview, -ReviewAskFrequency * UtilityTimes.GetCounter(UtilityTimes.KeyRacesReviewRefused, 0));

                    if (UtilityTimes.GetCounter(UtilityTimes.KeyRacesReviewRefused, 0) < ReviewAsks)
                    {
                        // Logs the same spacing: 5 + 5 × 1 = 10 races after the first refusal.
                        Debug.Log("[PLAYFAB MANAGER] Review refused, asking again in " + (ReviewAskFrequency - (-ReviewAskFrequency * UtilityTimes.GetCounter(UtilityTimes.KeyRacesReviewRefused, 0))) + " races.");
                    }
                    else
                    {
                        Debug.Log("[PLAYFAB MANAGER] Review refused, never asking again.");
                    }
                },
                "lbl_reviewrequest_btn2",
                delegate {
                    // Accepting asks for the native review and persists the flag, so
                    // AddRaceForReview stops prompting both now and on later launches.
                    NativeReviewRequest.RequestReview();
                    PlayerPrefs.SetInt("reviewrequest", 1);
                    reviewed = true;
                   
                }
        );
    }
    #endregion

    #region Facebook link logic
    /// <summary>
    /// Races are counted only while not logged into Facebook.
    /// </summary>
    public static void AddRaceFacebookLink()
    {
        if (SA_FB.IsLoggedIn)
        {
            return;
        }
        UtilityTimes.SetCounter(UtilityTimes.KeyFbLinkRaces, UtilityTimes.GetCounter(UtilityTimes.KeyFbLinkRaces, 0) + 1);
    }

    /// <summary>
    /// Shows the prompt only when not logged into Facebook, fewer than FbLinkTimes prompts have
    /// been shown, and at least FbLinkFrequency races have been counted.
    /// </summary>
    public static void FacebookLinkPopupCheck()
    {
        if (!SA_FB.IsLoggedIn && UtilityTimes.GetCounter(UtilityTimes.KeyFbLinkTimes, 0) < FbLinkTimes && UtilityTimes.GetCounter(UtilityTimes.KeyFbLinkRaces, 0) >= FbLinkFrequency)
        {
            FacebookLinkPopup();
        }
    }

    private static void FacebookLinkPopup()
    {
        // The show count is incremented before the popup is built, so the last allowed showing
        // uses the "never" label; with FbLinkTimes 3, that is the third showing.
        UtilityTimes.SetCounter(UtilityTimes.KeyFbLinkTimes, UtilityTimes.GetCounter(UtilityTimes.KeyFbLinkTimes, 0) + 1);

        PopUpHandler.ActivatePopup(
                "lbl_fblinkrequest_title",
                "lbl_fblinkrequest_text",
                null,
                UtilityTimes.GetCounter(UtilityTimes.KeyFbLinkTimes, 0) == FbLinkTimes ? "lbl_fblinkrequest_never" : "lbl_fblinkrequest_btn1",
                delegate {
                    // Declining resets the race counter, so the next prompt needs FbLinkFrequency
                    // more races. Choosing to link leaves the counter as it is.
                    UtilityTimes.SetCounter(UtilityTimes.KeyFbLinkRaces , 0);
                },
                "lbl_fblinkrequest_btn2",
                delegate { FacebookLinkExecute(); }
        );
    }

    public static void FacebookLinkExecute()
    {
        MenuNavigationManager.Instance.addLoading();
        // Subscribes before starting the link so the data-changed event is not missed. OnLoginFb
        // unsubscribes itself, so it runs once per link attempt.
        FacebookManager.OnUserDataChanged += OnLoginFb;
        FacebookManager.LinkWithFacebook();
    }

    public static void OnLoginFb()
    {
        Debug.Log("[PLAYFAB MANAGER] Login Facebook");
        FacebookManager.OnUserDataChanged -= OnLoginFb;

        // Refreshes the top bar from PlayerData after the Facebook data change.
        BarraManager.SetProfileName(PlayerData.Instance.name);
        BarraManager.SetProfileImg(PlayerData.Instance.profileImage);
    }
    #endregion

    #region Bundle Crate Buy PlayFAbMAnager
    /// <summary>
    /// Static entry point that runs the purchase coroutine on the singleton.
    /// </summary>
    public static void BundleCrateBuy(BundlePackData bundlePack)
    {
        Instance.StartCoroutine(Instance.BundleCrateBuyCoroutine(bundlePack));
    }

    /// <summary>
    /// Opens each crate of the bundle in order, waiting for flagOpenCrate to clear before moving to
    /// the next, and adds a loading indicator after each one. It then appends "#" plus the pack id
    /// to the stored "bundlepacks_bought" string, for example "#p1" becomes "#p1#p2" and an empty
    /// value becomes "#p2", and updates the store lists.
    /// </summary>
    private IEnumerator BundleCrateBuyCoroutine(BundlePackData bundlePack)
    {
        for(int i= 0; i < bundlePack.itemCrate.Count; i++)
        {
            Debug.Log("[PLAYFAB MANAGER] Opening pack crate from droptable " + bundlePack.itemCrate[i].dt_crate);
            OpenCrate(bundlePack.itemCrate[i].dt_crate, bundlePack.itemCrate[i].icon_crate);

            while (flagOpenCrate)
            {
                yield return null;
            }
            MenuNavigationManager.Instance.addLoading();
            Debug.Log("[PLAYFAB MANAGER] Crate from droptable " + bundlePack.itemCrate[i].dt_crate + " opened");
                
        }

        
        GetUserData("bundlepacks_bought", (data) => {
            Instance.savePlayerData("bundlepacks_bought", data + "#" + bundlePack.id);
            BundleStoreHandler.packsBought.Add(bundlePack.id);
            BundleStoreHandler.packIds.Remove(bundlePack.id);
            MenuNavigationManager.Instance.removeLoading();
        });
        // Runs right after the user-data request is sent, not after its callback.
        PlayerData.updateMoney();
    }

    /// <summary>
    /// Runs the "BuyCrate" cloud script at its latest revision for one crate of the given ID. The
    /// result is a JSON array whose first element carries a "response" value that is itself a list
    /// of granted items; that value is turned back into text, parsed again, and the first granted
    /// item's ItemId is shown through CrateOpenHandler.
    /// </summary>
    public void OpenCrate(string ID, string crateID)
    {
        MenuNavigationManager.Instance.addLoading(); //after open crate callinf PopulateMyBikes

        flagOpenCrate = true;
        Debug.Log("[CRATE ID] " + ID);

        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
        {
            FunctionName = "BuyCrate",
            FunctionParameter = new { CratesID = ID, Quantity = 1 },
            RevisionSelection = CloudScriptRevisionOption.Latest
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
                //parsing item result
                Debug.Log("[CRATE PLAYFAB RESULT] " + result.FunctionResult);
            var results = JsonObjectExtensions.DeserializeObject<List<PlayFab.Json.JsonObject>>(result.FunctionResult.ToString());

               
            var itemGranted = JsonObjectExtensions.DeserializeObject<List<PlayFab.Json.JsonObject>>(results[0]["response"].ToString());

            CrateOpenHandler.Set(itemGranted[0]["ItemId"].ToString(), "Crate03", delegate 
            {
                // Clearing the flag here is what lets BundleCrateBuyCoroutine continue to the next
                // crate.
                flagOpenCrate = false;
            });

            LoadPlayerMenuBike.Instance.gameObject.SetActive(true); //after open crate callinf PopulateMyBikes

            MenuNavigationManager.Instance.removeLoading();
        }, (error) =>
        {
            // On error only the loading indicator is removed; flagOpenCrate is left as it was.
            MenuNavigationManager.Instance.removeLoading();
        } );
    }
    #endregion

    #region Advanced PlayFab Error Handler
    /// <summary>
    /// Shared error callback for most requests here. Every error is logged; HTTP 503 and 504 also
    /// hook OnConnectionErrorActionClick to the popup action and show the connection error message.
    /// </summary>
    private void PlayFabErrorHandler(PlayFab.PlayFabError Error)
    {
        Debug.Log("PlayFabErrorHandler Error.HttpCode " + Error.HttpCode);

        if (Error.HttpCode == 503 || Error.HttpCode == 504)
        {
            PopUpErrorHandler.onErrorActionClick += PopUpErrorHandler.OnConnectionErrorActionClick;
            PopUpErrorHandler.instance.ShowErrorMessage("lbl_title_error_connection", "lbl_message_error_connection", "lbl_button_error_connection");
        }

        Debug.LogError("Got error retrieving user data:" + "\n" + Error.ErrorMessage);
    }
    #endregion

    #region Fix Blank Name on Login
    /// <summary>
    /// Treats a null, empty or whitespace-only name as blank, so "   " is fixed too. A
    /// Facebook-authenticated player gets the Facebook name once the linked data has loaded; anyone
    /// else becomes "Guest-" plus the PlayFab ID, which is also sent as the display name.
    /// </summary>
    public static void FixBlankName()
    {

        if (string.IsNullOrEmpty(PlayerData.Instance.name) || string.IsNullOrEmpty(PlayerData.Instance.name.Trim()))
        {
            if (FacebookManager.IsAuthenticated)
            {
                FacebookManager.LoadLinkedUserData(FixBlankNameFacebook);
            }
            else
            {
                PlayerData.Instance.name = "Guest-" + Instance.PlayFabId;
                UpdatePlayerName(PlayerData.Instance.name);
            }
        }

    }
    /// <summary>
    /// Ignores the result it receives and reads the name from SA_FB.CurrentUser, so nothing changes
    /// when there is no current Facebook user.
    /// </summary>
    public static void FixBlankNameFacebook(SA_FB_Result result)
    {
        Debug.LogError("3");
        SetNameFromFacebook();

    }
    #endregion
}
