/*
 * Runs the post-race results screen. Start reads the finished race from CoreGameplayData and
 * branches on race type to fill the info bar, the player and opponent rows and the reward labels.
 * It also sends server requests (PlayFab cloud scripts, or a statistic update for time races)
 * whose callbacks store XP, currency and level-up results in private fields and re-enable
 * Continue. ContinuePress then steps an EndState machine through the XP, rewards, video, lootbox
 * and faction-points panels, and OpenPanel keeps at most one of them visible. The XP bar animation
 * reads the fields those callbacks fill, so before the callbacks arrive XP_reward is still 0.
 * Static counters pace interstitial ads across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using BAG.SXMobile;
using Facebook.Unity;
using Firebase.Analytics;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Parameter = Firebase.Analytics.Parameter;

/// <summary>
/// Lives in the results scene. Its fields are reset each time the scene loads, except the two
/// static ad counters.
/// </summary>
public class EndGameHandlerExtended : MonoBehaviour {
    /// <summary>
    /// Races left before the next singleplayer interstitial. Being static, it keeps its value
    /// across scene loads and starts at 0, so the first eligible race shows an ad.
    /// </summary>
    public static int adCounterSingle = 0;
    /// <summary>
    /// Shared by multiplayer and time races, so both modes count down the same interstitial budget.
    /// </summary>
    public static int adCounterMulti = 0;

    public UITextLocalized ResultTitle;
    public Text replayCost;

    [Header("Barra Info")]
    public Text City_name;
    public Text Champ_name;
    public Image img_Championship;
    public Image img_City;
    public UITextLocalized Race_Type;

    [Header("Player")]
    public GameObject LeftPlayer;
    public Text left_name;
    public Text left_bike;
    public Text left_bikelvl;
    public UITextLocalized left_time;

    public UITextLocalized lbl_timeAttack;
    public GameObject timeAttackObj;
    public Text txt_timeAttack;

    [Header("Opponent")]
    public GameObject RightPlayer;
    public Text right_name;
    public Text right_bike;
    public Text right_bikelvl;
    public UITextLocalized right_time;

    [Header("Rewards")]
    public Image RewardIcon;
    public Text RewardText;
    public Image RewardIcon_SX;
    public Image RewardIcon_DX;
    public Text RewardText_SX;
    public Text RewardText_DX;
    public Text lbl_Token;
    public GameObject TokenPrize;

    public GameObject ButtonBack;

    public GameObject factionPointsPanel;
    public GameObject factionPointsIcon;
    public Text factionPointsText;

    //Endgame reward info
    private EndState CurrentEndState;
    /// <summary>
    /// XP granted by this race, parsed from the EndGame or EndGameMulti cloud-script result. It
    /// stays 0 for fans and time races and on request errors.
    /// </summary>
    private int XP_reward = 0;
    /// <summary>
    /// The player's XP total after the reward, as reported by the server. StopLerp copies it into
    /// PlayerData once the bar animation ends.
    /// </summary>
    private int XP_Total = 0;
    /// <summary>
    /// Set from the race's price_Type only in the singleplayer callback. This is 0 cast to the
    /// enum, not a chosen currency.
    /// </summary>
    private CurrencyType CURTYPE_reward = 0;
    private int CUR_reward = 0;
	private int Token_reward = 0;
    /// <summary>
    /// Set by the server's "upgrade_lvl" flag. It makes the bar fill to 100%, raises the level and
    /// shows LevelUpPanel instead of Continue.
    /// </summary>
    private bool LEVELUP_reward = false;
    /// <summary>
    /// Set from the lootbox grant callback. ContinuePress reads it at the rewards step to decide
    /// between the lootbox panel and the main menu.
    /// </summary>
    private bool LOOTBOX_reward = false;

    [Header("XP")]
    public Image XpBar;
    public GameObject LevelUpPanel;
    public AnimationCurve animCurve;
    public Text XpNumber;
    public Text nextLvl;

	[Header("AfterVideo")]
	public Image Icon_Reward_After;
	public Text Reward_After;

    [Header("Panels")]
    public GameObject pnl_XP;
    public GameObject pnl_LVLUP;
    public GameObject pnl_RWD;
    public GameObject pnl_VIDEO;
    public GameObject pnl_AFTER;
    public GameObject pnl_LOOTBOX;

    [Header("NavigationBar")]
    public GameObject btn_Continue;
    public GameObject btn_Preview;
    public GameObject btn_Discard;

    [Header("Daily")]
    public Image img_loading;
    public GameObject pnl_dailymissions;

    [Header("Leaderboard")]
    public LeaderboardHandler leaderboard;

    /// <summary>
    /// Unity entry point. Its order matters: the mode-specific setup runs first so DoAchievements
    /// and OpenDailyMissions act on a screen that is already filled in.
    /// </summary>
    private void Start() {
        AudioManager.playMusic("Menu", true);

        ResultTitle.loc_Text = CoreGameplayData.Win ? "lbl_victory" : "lbl_defeat";

        // Each branch sets up its own UI and server call. An unknown race type only logs, leaving
        // the screen unfilled and Continue hidden until something else enables it.
        switch (CoreGameplayData.CurrentRaceType) {
            case RaceType.singleplayer:
                SetupEndgameSingle();
                break;
            case RaceType.multiplayer:
                SetupEndgameMulti();
                break;
            case RaceType.fans:
                SetupEndgameFans();
                break;
            case RaceType.time:
                SetupEndgameTime();
                break;
            default:
                Debug.LogError("TODO RaceType: " + CoreGameplayData.CurrentRaceType);
                break;
        }

        DoAchievements();

        CheckReplayKit();
    }

    // Decrements the given counter and shows an interstitial ad when it reaches 1.
    // When the ad is shown, the counter is reset to counterStart, a PlayFab title data value
    // that decides how many races a player must play before an ad is proposed again.
    private void AdShowAndCount(ref int counter, int counterStart) {
        // Worked example with counterStart 3: the counter starts at 0, so race 1 shows an ad and
        // sets it to 3. Races 2 and 3 step it to 2 and then 1, and race 4 shows the next ad. After
        // the first ad, one appears every third race.
        if (counter <= 1) {
            Debug.Log("[END GAME HANDLER EXTENDED] Showing interstitial.");
            // Both callbacks only request the next interstitial, so this method does not wait for
            // the ad to finish.
            AdvManager.Instance.showInterstitial(InterstitialADVOK, InterstitialADVError);
            counter = counterStart;
        } else {
            counter -= 1;
            Debug.Log("[END GAME HANDLER EXTENDED] Do not show interstitial, counter at: " + counter);
        }
    }

    private void SetupEndgameSingle() {
        bool showAd = false;
        // A value of 1 gates ads behind the review prompt, and 0 counts every race. Any other
        // value leaves showAd false, so singleplayer never counts toward an ad. Example: not
        // reviewed, 2 refusals and ReviewAsks 3 means no counting until a third refusal.
        if (PlayfabManager.AdInsterstitialStartSingle == 1) {
            if (PlayfabManager.AppReviewed || UtilityTimes.GetCounter(UtilityTimes.KeyRacesReviewRefused, 0) >= PlayfabManager.ReviewAsks) {
                showAd = true;
            }
        } else if (PlayfabManager.AdInsterstitialStartSingle == 0) {
            showAd = true;
        }
        // Count towards an ad either always, or only if the player has reviewed the app
        // or dismissed the App Review dialog enough times.
        if (showAd) {
            AdShowAndCount(ref adCounterSingle, PlayfabManager.AdInterstitialRacesSingle);
        }

        SetInfoBarSingle();
        setPlayerInfoSingle();

        // Replays are written only in TEST builds, for wins, and for race types other than 2,
        // which setPlayerInfoSingle handles as the time-attack layout.
        if (KeyMaster.TEST && CoreGameplayData.Win && CoreGameplayData.CurrentRaceData.id_race_type != 2) {
            WriteReplaySingle(CoreGameplayData.CurrentRaceData.id);
        }

        // Starts the async EndGame request. Its callback may add this race to RacesWon, but
        // setPlayerInfoSingle has already read that list above, so the reward shown and the reward
        // chosen by the callback use the same won-before state.
        LevelRewardSingle();
        PlayfabManager.AddRaceForReview();
        PlayfabManager.AddRaceFacebookLink();

        //Firebase
        if (CoreGameplayData.Win && !PlayerData.Instance.RacesWon.Contains(CoreGameplayData.CurrentRaceData.id)) {
            Parameter[] args = new Parameter[]{
                new Parameter(FirebaseAnalytics.ParameterLevel, CoreGameplayData.CurrentRaceData.id),
                new Parameter("player_level", PlayerData.Instance.level),
                new Parameter("bike_level", PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl)
            };
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelEnd, args);
        }
    }

    private void SetupEndgameMulti() {
        AdShowAndCount(ref adCounterMulti, PlayfabManager.AdInterstitialRacesMulti);

        SetInfoBarMulti();
        SetPlayerInfoMulti();

        if (CoreGameplayData.Win) {
			WriteReplayMulti();
            // The count is taken before Grant so the callback can tell new boxes from a removal.
            // Grant may also drop boxes to respect limits, and a lower or equal count leaves the
            // flag unset.
            int lootboxes = LootboxHandler.playerLootboxes.CountValids();
            LootboxHandler.Grant(() => {
                // New Lootboxes are granted
                if (lootboxes < LootboxHandler.playerLootboxes.CountValids()) {
                    SetRewardLootbox();
                }
                // Some Lootbox were taken off to uphold maximums - do nothing
            });
        }

        LevelRewardMulti();
    }

    public void SetRewardLootbox() 
    {
        LOOTBOX_reward = true;
    }

    private void SetupEndgameFans() {
        SetInfoBarFans();

        SetPlayerInfoFans();

        if (CoreGameplayData.Win) {
            WriteReplayMulti();
        }

        // Reset before the cloud call, and nothing in this class reads it afterwards.
        FansChallengeManager.CurrentScore = -1;

        LevelRewardFans();
    }

    /// <summary>
    /// Time races share the multiplayer ad counter and skip daily missions. They show the
    /// leaderboard in place of the loading image.
    /// </summary>
    private void SetupEndgameTime() {
        AdShowAndCount(ref adCounterMulti, PlayfabManager.AdInterstitialRacesMulti);

        SetInfoBarTime();
        
        SetPlayerInfoTime();

        img_loading.gameObject.SetActive(false);
        leaderboard.gameObject.SetActive(true);

        LevelRewardTime();

        // Jumping straight to doubleup makes the first Continue press refresh money and load the
        // main menu, with no XP or rewards panels in between.
        CurrentEndState = EndState.doubleup;
    }

    /// <summary>
    /// Called from DoAchievements for every race type except time, replacing the loading image with
    /// the daily missions panel.
    /// </summary>
    private void OpenDailyMissions() {
        img_loading.gameObject.SetActive(false);
        pnl_dailymissions.SetActive(true);
    }

    private void DoAchievements() {
        if (CoreGameplayData.Win) {
            // Daily quest progress counts only wins, for every race type. Achievement increments
            // below apply only to singleplayer and multiplayer.
            DailyQuestRewardChecker.dailyQuests.IncrementRace(CoreGameplayData.CurrentRaceType, PlayerData.Instance.equippedBike, CoreGameplayData.CurrentRaceData, 1);

            switch (CoreGameplayData.CurrentRaceType) {
                case RaceType.singleplayer:
                    AchievementChecker.achievements.Increment(AchievementType.Vinci_X_CityY, CoreGameplayData.CurrentRaceData.id_city, 1);
                    AchievementChecker.achievements.Increment(AchievementType.Vinci_X_RaceTypeY, CoreGameplayData.CurrentRaceData.id_race_type, 1);
                    break;
                case RaceType.multiplayer:
                    AchievementChecker.achievements.Increment(AchievementType.Vinci_X_ModeY, (int)CoreGameplayData.CurrentRaceType, 1);
                    AchievementChecker.achievements.Increment(AchievementType.Vinci_Xconsecutive_Multi, (int)CoreGameplayData.CurrentRaceType, 1);
                    break;
            }
        } else {
            switch (CoreGameplayData.CurrentRaceType) {
                case RaceType.multiplayer:
                    // A multiplayer loss breaks the consecutive-wins streak, so its stat is reset
                    // rather than left unchanged.
                    AchievementChecker.achievements.ResetStats(AchievementType.Vinci_Xconsecutive_Multi, (int)CoreGameplayData.CurrentRaceType);
                    break;
            }
        }
        // Saved once after all increments and resets, so the whole result is persisted in one
        // call.
        AchievementChecker.SaveAchievements();

        if (CoreGameplayData.CurrentRaceType != RaceType.time) {
            OpenDailyMissions();
        }
    }

    /// <summary>
    /// Sends the race id, win flag and full race data to the EndGame cloud script. The callback
    /// expects a JSON array whose first object holds "upgrade_lvl", "rewxp" and "xp".
    /// </summary>
    public void LevelRewardSingle() {
        var request = new ExecuteCloudScriptRequest(){
            FunctionName = "EndGame",
            FunctionParameter = new {num=CoreGameplayData.CurrentRaceData.id,win=CoreGameplayData.Win.ToString(),race=CoreGameplayData.CurrentRaceData}, 
            RevisionSelection = CloudScriptRevisionOption.Latest
        };
        PlayFabClientAPI.ExecuteCloudScript(
            request,
            result => {
                Debug.Log("Cloud script: EndGame CALLBACK");
                Debug.Log(result.Logs);
                Debug.Log(result.FunctionResult.ToString());
                // The result arrives as text. It is parsed as a JSON array, and only element 0 is
                // read.
                var jsonResult = result.FunctionResult.ToString().DeserializeObject<JsonArray>();
                var jsonObject = jsonResult[0] as JsonObject;

                // The flag is compared with the string "True", matching how a boolean prints
                // through ToString.
                if (jsonObject["upgrade_lvl"].ToString() == "True") {
                    LEVELUP_reward = true;
                }

                XP_reward = int.Parse(jsonObject["rewxp"].ToString());
                XP_Total = int.Parse(jsonObject["xp"].ToString());

                CURTYPE_reward = CoreGameplayData.CurrentRaceData.price_Type;
                // The loss price is the default. On a win it becomes price_2 for a race already in
                // RacesWon, or price for a first win, which also records the race as won.
                CUR_reward = CoreGameplayData.CurrentRaceData.price_l;

                if (CoreGameplayData.Win) {
                    if (PlayerData.Instance.RacesWon.Contains(CoreGameplayData.CurrentRaceData.id)) {
                        CUR_reward = CoreGameplayData.CurrentRaceData.price_2;
                    }
                    else {
                        PlayerData.Instance.RacesWon.Add(CoreGameplayData.CurrentRaceData.id);
                        CUR_reward = CoreGameplayData.CurrentRaceData.price;
                    }
                }

                // Continue is enabled on both success and error, so the player can move on even
                // when the server call fails.
                btn_Continue.SetActive(true);
            },
            error => {
                Debug.Log("Error calling EndGame in Cloud Script:");
                Debug.Log(error.ErrorMessage);
                btn_Continue.SetActive(true);
            }
        );
    }

    /// <summary>
    /// Like LevelRewardSingle but keyed by MultiplayerManager.Data.id. It reads only the XP fields,
    /// because currency and tokens come from MultiplayerManager.Data in SetPlayerInfoMulti.
    /// </summary>
    public void LevelRewardMulti() {
        var request = new ExecuteCloudScriptRequest(){
            FunctionName = "EndGameMulti",
            FunctionParameter = new {id=MultiplayerManager.Data.id,win=CoreGameplayData.Win.ToString()},
            RevisionSelection = CloudScriptRevisionOption.Latest
        };
        PlayFabClientAPI.ExecuteCloudScript(
            request,
            result => {
                Debug.Log("Cloud script: EndGameMulti on '" + MultiplayerManager.Data.id + "' result " + (CoreGameplayData.Win ? "WIN" : "lose") + " CALLBACK");
                if (result == null || result.FunctionResult == null) {
                    result.LogError("[END GAME HANDLER]");
                    return;
                }
                Debug.Log(result.FunctionResult.ToString());

                var jsonResult = result.FunctionResult.ToString().DeserializeObject<JsonArray>();
                var jsonObject = jsonResult[0] as JsonObject;

                if (jsonObject["upgrade_lvl"].ToString() == "True") {
                    LEVELUP_reward = true;
                }

                XP_reward = int.Parse(jsonObject["rewxp"].ToString());
                XP_Total = int.Parse(jsonObject["xp"].ToString());

                btn_Continue.SetActive(true);
            },
            error => {
                Debug.Log("Error calling EndGameMulti in Cloud Script:\n" + error.ErrorMessage);
                btn_Continue.SetActive(true);
            }
        );
    }

    /// <summary>
    /// The EndGameFans result is ignored. The fans flow shows rewards from local challenge data and
    /// never opens the XP panel on a loss.
    /// </summary>
    public void LevelRewardFans() {
        var request = new ExecuteCloudScriptRequest(){
            FunctionName = "EndGameFans",
            FunctionParameter = new {id=CoreGameplayData.CurrentFanChallengeRaceData.challengeId,win=CoreGameplayData.Win.ToString()},
            RevisionSelection = CloudScriptRevisionOption.Latest
        };
        PlayFabClientAPI.ExecuteCloudScript(
            request,
            result => {
                Debug.Log("Cloud script: EndGameFans CALLBACK");
                btn_Continue.SetActive(true);
            },
            error => {
                Debug.Log("Error calling EndGameFans in Cloud Script:\n" + error.ErrorMessage);
                btn_Continue.SetActive(true);
            }
        );
    }

    /// <summary>
    /// Uses the running challenge, or the one that just ended if none is running. ch is captured by
    /// the nested callback to tag the stored version.
    /// </summary>
    public void LevelRewardTime() {
        TimeChallengeData ch = TimeChallengeManager.CurrentChallenge != null ? TimeChallengeManager.CurrentChallenge : TimeChallengeManager.EndedChallenge;
        UpdatePlayerStatisticsRequest request = new UpdatePlayerStatisticsRequest();
        {
            request.Statistics = new List<StatisticUpdate>();
            request.Statistics.Add(new StatisticUpdate() {
                StatisticName = TimeChallengeManager.leaderboardStatisticName,
                Value = Mathf.FloorToInt(CoreGameplayData.raceTime * -1000f)
            });
        }
        PlayFabClientAPI.UpdatePlayerStatistics(request,
            result => {
                Debug.Log("[END GAME HANDLER] Time challenge user statistics updated.");

                btn_Continue.SetActive(true);

                // The leaderboard fetch is delayed by a coroutine, presumably so the just-written
                // score has time to show up. It starts only after the statistic update succeeds.
                StartCoroutine(LevelRewardTimeCoroutine());

                PlayFab.ClientModels.GetPlayerStatisticVersionsRequest getPlayerStatisticVersionsRequest = new PlayFab.ClientModels.GetPlayerStatisticVersionsRequest();
                getPlayerStatisticVersionsRequest.StatisticName = TimeChallengeManager.leaderboardStatisticName;
                PlayFab.PlayFabClientAPI.GetPlayerStatisticVersions(getPlayerStatisticVersionsRequest,
                    r => {
                        // Runs only when the first returned version has the expected statistic
                        // name. It then stores "version|challengeId" using the last entry in the
                        // list.
                        if (r.StatisticVersions.Count > 0 && r.StatisticVersions[0].StatisticName == TimeChallengeManager.leaderboardStatisticName) {
                            PlayerPrefs.SetString(TimeChallengeManager.leaderboardStatisticName, r.StatisticVersions[r.StatisticVersions.Count - 1].Version + "|" + ch.id);
                        }
                    },
                    e => Debug.LogError("[END GAME HANDLER EXTENDED] Error calling GetPlayerStatisticVersions on PlayFabClientAPI:\n" + e.ErrorMessage)
                );
            },
            error => {
                Debug.LogError(error.GenerateErrorReport());
            });
    }

    /// <summary>
    /// Waits on a cached wait object, then loads the player-centred leaderboard with up to 10
    /// entries, formatting scores with FloatToTimeUI.
    /// </summary>
    IEnumerator LevelRewardTimeCoroutine() {
        yield return CoroutineOptimization.WaitSeconds4;
        leaderboard.Get(LeaderboardType.Player, TimeChallengeManager.leaderboardStatisticName, 10, null, TimeChallengeHandler.FloatToTimeUI);
    }

    /// <summary>
    /// A time of exactly 0 means the rider did not finish, so the localisation key for DNF is shown
    /// instead of a formatted time.
    /// </summary>
    public void setTimeUI(float raceTime, UITextLocalized label) {
        if (raceTime != 0) {
            label.loc_Text = UtilClass.FloatTimeToString(raceTime);
        }
        else {
            label.loc_Text = "lbl_dnf";
        }
    }

    /// <summary>
    /// Only singleplayer races cost anything. The other modes keep cost 0 in EN, so useMoney is
    /// asked for nothing.
    /// </summary>
    public void ReplayPress() {

        int cost = 0;
        CurrencyType curType = CurrencyType.EN;

        switch (CoreGameplayData.CurrentRaceType) {
            case RaceType.singleplayer:
                cost = CoreGameplayData.CurrentRaceData.cost;
                curType = CoreGameplayData.CurrentRaceData.cost_Type;
                break;
            case RaceType.multiplayer:
                break;
            case RaceType.fans:
                break;
            case RaceType.time:
                break;
            default:
                Debug.LogError("TODO RaceType: " + CoreGameplayData.CurrentRaceType);
                break;
        }

        if (PlayerData.useMoney(cost, curType, "none", string.Empty)) {
            AudioManager.playEffect("Click_Race");
            SceneManager.LoadScene("Core");
        }
        else {
            // Passes the shortfall. Example: cost 10 with 4 owned reports 6 missing.
            PopupInappHandler.NotEnoughMoney(curType, (cost - PlayerData.OwnedMoney(curType)));
        }

    }

    //Replay
    public void WriteReplaySingle(int race) {
        var request = new ExecuteCloudScriptRequest(){
            FunctionName = "WriteReplaySingleGG",
            FunctionParameter = new {num=race,EVT=CoreGameplayData.RaceEVT}
        };
        PlayFabClientAPI.ExecuteCloudScript(
            request,
            result => {
                Debug.Log(result.Logs);
            },
            error => {
                Debug.Log(error.ErrorMessage);
            }
        );
    }
    /// <summary>
    /// Same as WriteReplaySingle but keyed by MultiplayerManager.currentTrackId. Fans races also
    /// call it on a win.
    /// </summary>
    public void WriteReplayMulti() {
        var request = new ExecuteCloudScriptRequest(){
            FunctionName = "WriteReplayGG",
            FunctionParameter = new {num=MultiplayerManager.currentTrackId,EVT=CoreGameplayData.RaceEVT}
        };
        PlayFabClientAPI.ExecuteCloudScript(
            request,
            result => {
                Debug.Log(result.Logs);
            },
            error => {
                Debug.Log(error.ErrorMessage);
            }
        );
    }

    //setting up UI
    private void SetInfoBarSingle() {
        // Indexes the static data lists by the race's city, championship and race-type ids, so
        // those ids must exist in the lists.
        City_name.text = CareerCityData.objectList[CoreGameplayData.CurrentRaceData.id_city].name;
        Champ_name.text = CareerChampionshipData.objectList[CoreGameplayData.CurrentRaceData.id_championship].name;
        Race_Type.RefreshText(RaceTypeData.objectList[CoreGameplayData.CurrentRaceData.id_race_type].name);

        string champIcon = CareerChampionshipData.objectList[CoreGameplayData.CurrentRaceData.id_championship].icon;
        string picname = "Img/Pulsanti/Campionati/" + champIcon;

        // Instantiates a copy of the loaded sprite for the Image, so the path must resolve under
        // Resources.
        img_Championship.sprite = Instantiate(Resources.Load<Sprite>(picname));

        string cityIcon = CareerCityData.objectList[CoreGameplayData.CurrentRaceData.id_city].icon2;
        // Keeps the part after the first underscore. Example: an icon2 of "a_Rome" gives "Rome"
        // and the path ".../Thumb/Rome_Thumb". An icon2 without an underscore throws at index 1.
        cityIcon = cityIcon.Split('_')[1];
        picname = "Img/Pulsanti/Citta/Mappe/Thumb/" + cityIcon + "_Thumb";
        img_City.sprite = Instantiate(Resources.Load<Sprite>(picname));
        img_City.color = Color.white;

        replayCost.text = "-" + CoreGameplayData.CurrentRaceData.cost;
    }
    private void SetInfoBarMulti() {
        // Capitalises the first letter and lowercases the rest. Example: "RACE" becomes "Race",
        // giving the key "lbl_multi_Race" and the sprite "Img/Pulsanti/Multiplayer/Race". The
        // title must be non-empty.
        String modeDisplay = char.ToUpper(MultiplayerManager.Data.title[0]) + MultiplayerManager.Data.title.Substring(1).ToLower();
        City_name.text = string.Empty;
        Champ_name.text = string.Empty;
        Race_Type.RefreshText("lbl_multi_" + modeDisplay);

        string picname = "Img/Pulsanti/Multiplayer/" + modeDisplay;
        img_Championship.sprite = Instantiate(Resources.Load<Sprite>(picname));
        // Multiplayer, fans and time screens have no city image, so it is cleared and made
        // transparent instead of hidden.
        img_City.sprite = null;
        img_City.color = Color.clear;
	}

    private void SetInfoBarFans()
    {
        // Expects at least two factions. The first is shown in the race-type slot and the second
        // in the city slot.
        var factions = FansChallengeData.GetFactions();

        Champ_name.text = "Fans Challenge";
        Champ_name.color = ColorSchemeHandler.Instance.Color_Premium_Currency;
        Race_Type.RefreshText(factions[0].name);
        City_name.text = factions[1].name;

        string picname = "Img/Pulsanti/Campionati/BtnChamp_Icon5";
        img_Championship.sprite = Instantiate(Resources.Load<Sprite>(picname));
        img_Championship.color = ColorSchemeHandler.Instance.Color_Premium_Currency;
        img_City.sprite = null;
        img_City.color = Color.clear;
    }

    private void SetInfoBarTime()
    {
        // Falls back to EndedChallenge, as LevelRewardTime does, so the bar still fills after the
        // challenge has closed.
        TimeChallengeData current = TimeChallengeManager.CurrentChallenge != null ? TimeChallengeManager.CurrentChallenge : TimeChallengeManager.EndedChallenge;
        Champ_name.text = "Time Challenge";
        Champ_name.color = ColorSchemeHandler.Instance.Color_Premium_Currency;
        Race_Type.RefreshText(current.RiderName.ToUpper());
        City_name.text = current.RiderNum;

        string picname = "Img/Pulsanti/Campionati/BtnChamp_Icon5";
        img_Championship.sprite = Instantiate(Resources.Load<Sprite>(picname));
        img_Championship.color = ColorSchemeHandler.Instance.Color_Premium_Currency;
        img_City.sprite = null;
        img_City.color = Color.clear;
    }

    private void SetRewardInfoFans(CurrencyType cur, int quantity, int factionPoints)
    {
        // C3 rewards are shown in the token slot and hide the main icon. Other currencies fill the
        // normal and doubled labels, with the doubled sprite picked for twice the quantity.
        if (cur == CurrencyType.C3) {
            TokenPrize.SetActive(true);
            lbl_Token.text = "+" + quantity;
            RewardIcon.gameObject.SetActive(false);
        }
        else {
            Sprite sx = UtilClass.GetCurrencySpriteReward(cur, quantity);
            Sprite dx = UtilClass.GetCurrencySpriteReward(cur, quantity * 2);
            RewardIcon.sprite = sx;
            SetDoubleRewardInfo(sx, dx, quantity);
            RewardText.text = "+" + quantity;
        }


        factionPointsText.text = "+" + factionPoints;
        // The template icon already counts as one, so the loop adds factionPoints - 1 copies. For
        // example, 4 points gives 3 clones plus the original, while 0 or 1 adds none.
        for (int i = 1; i < factionPoints; i++) {
            UtilClass.InstantiateAsChild(factionPointsIcon, factionPointsIcon.transform.parent);
        }
    }

    /// <summary>
    /// C2 uses the other pair of shop sprite names. Every other currency, including C3, falls back
    /// to the first pair.
    /// </summary>
    private void setRewardInfo(CurrencyType cur, int quantity) {
        string sx = "STKSoft04";
        string dx = "STKSoft06";
        if (cur == CurrencyType.C2) {
            sx = "STKHard04";
            dx = "STKHard06";
        }
        RewardIcon.sprite = AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, sx);
        RewardText.text = "+" + quantity;
        SetDoubleRewardInfo(sx, dx, quantity);
    }

    //setting up Panel Info
    private void SetDoubleRewardInfo(string sx, string dx, int quantity) {
        SetDoubleRewardInfo(
            sx: AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, sx),
            dx: AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, dx),
            quantity: quantity
        );
    }
    /// <summary>
    /// This function should be used for all double reward motion so that all double textures are shown
    /// </summary>
    private void SetDoubleRewardInfo(Sprite sx, Sprite dx, int quantity) {
        RewardIcon_SX.sprite = sx;
        RewardText_SX.text = "+" + quantity;
        RewardIcon_DX.sprite = dx;
        // The right-hand label shows twice the base amount. For example, 150 shows "+150" on the
        // left and "+300" on the right. NewReward later copies this label into the after-video
        // panel.
        quantity += quantity;
        RewardText_DX.text = "+" + quantity;
    }

    /// <summary>
    /// Uses the same won-before rule as the EndGame callback, so the number shown here matches
    /// CUR_reward once the server answers.
    /// </summary>
    private void setPlayerInfoSingle() {
        int reward = 0;
        //Check Racewon or not
        if (!CoreGameplayData.Win) {
            reward = CoreGameplayData.CurrentRaceData.price_l;
        }
        else {
            if (PlayerData.Instance.RacesWon.Contains(CoreGameplayData.CurrentRaceData.id)) {
                reward = CoreGameplayData.CurrentRaceData.price_2;
            }
            else {
                reward = CoreGameplayData.CurrentRaceData.price;
            }
        }
        setRewardInfo(CoreGameplayData.CurrentRaceData.price_Type, reward);

        string opponentBikeId = string.Empty;

        // The race-type id selects the layout. Types 0, 1 and 3 show an opponent, with only type 0
        // showing the opponent's time. Type 2 and unknown ids hide the right-hand player.
        switch (CoreGameplayData.CurrentRaceData.id_race_type) {
            //sprint
            case 0:
                left_name.text = PlayerData.Instance.name;
                left_bike.text = string.Empty
                    + BikeData.objectList[PlayerData.Instance.equippedBike].manufacturerName + "\n"
                    + BikeData.objectList[PlayerData.Instance.equippedBike].modelName;
                setTimeUI(CoreGameplayData.raceTime, left_time);
                opponentBikeId = CoreGameplayData.CurrentRaceData.id_opponent;
                BikeData opponentBike = BikeData.objectList[opponentBikeId];
                right_name.text = opponentBike.number + " " + opponentBike.surname;
                setTimeUI(CoreGameplayData.opponentRaceTime, right_time);

                right_bike.text = string.Empty
                    + opponentBike.manufacturerName + "\n"
                    + opponentBike.modelName;

                left_bikelvl.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
                right_bikelvl.text = CoreGameplayData.CurrentRaceData.rarity_opponentBike.ToString();

                break;
            //Endurance
            case 1:
                left_name.text = PlayerData.Instance.name;
                left_bike.text = string.Empty
                    + BikeData.objectList[PlayerData.Instance.equippedBike].manufacturerName + "\n"
                    + BikeData.objectList[PlayerData.Instance.equippedBike].modelName;

                setTimeUI(CoreGameplayData.raceTime, left_time);
                opponentBikeId = CoreGameplayData.CurrentRaceData.id_opponent;
                opponentBike = BikeData.objectList[opponentBikeId];
                right_name.text = opponentBike.name + " " + opponentBike.surname;
                right_time.gameObject.SetActive(false);     //we don't need this in Endurance
                right_bike.text = opponentBike.manufacturerName + "\n" + opponentBike.modelName;

                left_bikelvl.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
                right_bikelvl.text = CoreGameplayData.CurrentRaceData.rarity_opponentBike.ToString();

                break;
            //Time Attack
            case 2:
                RightPlayer.SetActive(false);
                left_name.text = PlayerData.Instance.name;
                left_bike.text = string.Empty
                    + BikeData.objectList[PlayerData.Instance.equippedBike].manufacturerName + "\n"
                    + BikeData.objectList[PlayerData.Instance.equippedBike].modelName;

                setTimeUI(CoreGameplayData.raceTime, left_time);

                timeAttackObj.SetActive(true);
                lbl_timeAttack.loc_Text = "lbl_loading_time";
                // Splits the goal into parts. Example: goal_id 83.5 gives 83 s, which is 1 minute
                // 23 seconds, then 83500 ms mod 1000 gives 500, so "1:23.500" is shown.
                int goalSeconds = (int)CoreGameplayData.CurrentRaceData.goal_id;
                int minutes = goalSeconds / 60;
                int seconds = goalSeconds % 60;

                float goalMilliseconds = CoreGameplayData.CurrentRaceData.goal_id * 1000;
                int milliseconds = (int)goalMilliseconds % 1000;
                txt_timeAttack.text = string.Format("{0}:{1:00}.{2:000}", minutes, seconds, milliseconds);
                left_bikelvl.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
                break;
            //Special
            case 3:
                left_name.text = PlayerData.Instance.name;
                left_bike.text = string.Empty
                    + BikeData.objectList[PlayerData.Instance.equippedBike].manufacturerName + "\n"
                    + BikeData.objectList[PlayerData.Instance.equippedBike].modelName;

                setTimeUI(CoreGameplayData.raceTime, left_time);
                opponentBikeId = CoreGameplayData.CurrentRaceData.id_opponent;
                opponentBike = BikeData.objectList[opponentBikeId];
                right_name.text = opponentBike.name + " " + opponentBike.surname;
                right_time.gameObject.SetActive(false);     //we don't need this in Special
                right_bike.text = opponentBike.manufacturerName + "\n" + opponentBike.modelName;

                left_bikelvl.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
                right_bikelvl.text = CoreGameplayData.CurrentRaceData.rarity_opponentBike.ToString();

                break;
            default:
                RightPlayer.SetActive(false);
                left_name.text = PlayerData.Instance.name;
                left_bike.text = string.Empty
                    + BikeData.objectList[PlayerData.Instance.equippedBike].manufacturerName + "\n"
                    + BikeData.objectList[PlayerData.Instance.equippedBike].modelName;
                setTimeUI(CoreGameplayData.raceTime, left_time);
                break;
        }

        // Tells the main menu to reopen on the career panel instead of its default when this
        // screen exits.
        NavigationDataManager.OverrideNavigation = true;
        NavigationDataManager.panelName = "career";
        NavigationDataManager.navPos = navPosition.career;
    }

    private void SetPlayerInfoMulti() {
        ButtonBack.SetActive(false);

        // A loss always shows 0 currency, then the icon is hidden and only loss tokens are shown.
        // A win shows the race's reward and win tokens.
        int reward = 0;
        //Check Racewon or not
        if (!CoreGameplayData.Win) {
            reward = 0;
        }
        else {
            reward = MultiplayerManager.Data.reward;
		}

        setRewardInfo(MultiplayerManager.Data.rewCurType, reward);

	    if (!CoreGameplayData.Win) {
            RewardIcon.gameObject.SetActive(false); // nasconde le monete di sofsta
            TokenPrize.SetActive(true);
            lbl_Token.text = "+" + MultiplayerManager.Data.rew_ltk;
		} else {
            TokenPrize.SetActive(true);
            lbl_Token.text = "+" + MultiplayerManager.Data.rew_tk;
		}
        left_name.text = PlayerData.Instance.name;
        left_bike.text = BikeData.objectList[PlayerData.Instance.equippedBike].manufacturerName + "\n" + BikeData.objectList[PlayerData.Instance.equippedBike].modelName;
        left_bikelvl.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
        setTimeUI(CoreGameplayData.raceTime, left_time);

        BikeData opponentBike = BikeData.objectList[MultiplayerManager.OpponentBikeId];
        right_name.text = MultiplayerManager.OpponentName;
        right_bike.text = opponentBike.manufacturerName + "\n" + opponentBike.modelName;
        right_bikelvl.text = MultiplayerManager.OpponentBikeLvl.ToString();
        setTimeUI(BikeController.OppontTime, right_time);

        NavigationDataManager.OverrideNavigation = true;
        NavigationDataManager.panelName = "multiplayer";
        NavigationDataManager.navPos = navPosition.multiplayer;
    }

    private void SetPlayerInfoFans()
    {
        ButtonBack.SetActive(false);

        var challenge = FansChallengeManager.CurrentChallenge;
        // On a loss the currency amount is 0 while lose_point is still shown, so faction points
        // are shown for both outcomes.
        SetRewardInfoFans(challenge.rewType, CoreGameplayData.Win ? challenge.rew : 0, CoreGameplayData.Win ? challenge.win_points : challenge.lose_point);

        left_name.text = PlayerData.Instance.name;
        left_bike.text = BikeData.objectList[PlayerData.Instance.equippedBike].manufacturerName + "\n" + BikeData.objectList[PlayerData.Instance.equippedBike].modelName;
        left_bikelvl.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
        setTimeUI(CoreGameplayData.raceTime, left_time);

        BikeData opponentBike = BikeData.objectList[MultiplayerManager.OpponentBikeId];
        right_name.text = MultiplayerManager.OpponentName;
        right_bike.text = opponentBike.manufacturerName + "\n" + opponentBike.modelName;
        right_bikelvl.text = MultiplayerManager.OpponentBikeLvl.ToString();
        setTimeUI(BikeController.OppontTime, right_time);
    }

    private void SetPlayerInfoTime()
    {
        ButtonBack.SetActive(false);
        // Shows the challenge's own bike and level, not the player's equipped bike, because time
        // challenges provide the bike.
        TimeChallengeData current = TimeChallengeManager.CurrentChallenge != null ? TimeChallengeManager.CurrentChallenge : TimeChallengeManager.EndedChallenge;
        left_name.text = PlayerData.Instance.name;
        left_bike.text = BikeData.objectList[current.bikeData.ID].manufacturerName + "\n" + BikeData.objectList[current.bikeData.ID].modelName;
        left_bikelvl.text = current.bikeData.bike_lvl.ToString();
        setTimeUI(CoreGameplayData.raceTime, left_time);

        RightPlayer.SetActive(false);
    }

    //XP
    private void SetInitialXp() {


        int currentXP = PlayerData.Instance.xpPoint;
        int maxXP = PlayerData.XpForLEvelUp();

        float fillBarPercent = currentXP / (float)maxXP;

        XpNumber.text = "+" + XP_reward;
        XpBar.fillAmount = fillBarPercent;

        int nextlevel = PlayerData.Instance.level + 1;
        nextLvl.text = nextlevel + System.String.Empty;

        // Invoke finds the method by name at runtime, so renaming FillXpBar would silently stop
        // the animation.
        Invoke("FillXpBar", 0.5f);
    }

    private void FillXpBar() {
        int maxXP = PlayerData.XpForLEvelUp();

        // Example: 300 XP plus a 150 reward over 1000 gives a target of 0.45. A level-up always
        // targets a full bar instead.
        int xpAfterReward = PlayerData.Instance.xpPoint + XP_reward;

        float fillBarPercent = xpAfterReward / (float)maxXP;
        if (LEVELUP_reward) {
            StartCoroutine(LerpBar(1f));
        }
        else {
            StartCoroutine(LerpBar(fillBarPercent));
        }
    }

    /// <summary>
    /// Runs once per frame for up to 2 seconds, easing toward the target. It stops as soon as the
    /// bar is full, reaches the target, or time runs out, and StopLerp runs exactly once on exit.
    /// </summary>
    private IEnumerator LerpBar(float endValueFillAmount) {
        bool lerp = true;
        float timer = 0;
        float time = 2f;

        while (lerp) {
            timer += Time.deltaTime;

            IncrementFillAmount(timer / time, endValueFillAmount);
            if (XpBar.fillAmount >= 1.0f || XpBar.fillAmount >= endValueFillAmount || timer > time) {
                StopLerp();
                lerp = false;
                StopCoroutine("LerpBar");
            }
            yield return null;
        }
    }

    private void IncrementFillAmount(float value, float endValueFillAmount) {
        if ((PlayerData.Instance.xpPoint + XP_reward) > PlayerData.XpForLEvelUp()) {
            // Each frame lerps from the bar's current fill, not the starting value, so the
            // movement slows as it approaches the target.
            XpBar.fillAmount = Mathf.Lerp(XpBar.fillAmount, 1f, animCurve.Evaluate(value));
        }
        else {
            XpBar.fillAmount = Mathf.Lerp(XpBar.fillAmount, endValueFillAmount, animCurve.Evaluate(value));
        }
    }

    private void StopLerp() {

        // Commits the server's XP total only after the animation, because FillXpBar and
        // IncrementFillAmount still need the old xpPoint while the bar moves.
        PlayerData.Instance.xpPoint = XP_Total;

        if (LEVELUP_reward) {
            // The level is raised locally from the server flag. Continue stays hidden here, so
            // LevelUpPanel must lead the player on.
            PlayerData.Instance.level++;
            LevelUpPanel.SetActive(true);
        }
        else {
            btn_Continue.SetActive(true);
        }
    }

    /// <summary>
    /// Continue to the next Endgame state
    /// </summary>
    public void ContinuePress() {
        // Each press advances one step. Some cases change the state and call this method again, so
        // two steps can pass in a single press.
        switch(CurrentEndState) {

        case EndState.result:
            CurrentEndState = EndState.xp;
            // Fans races skip the XP panel. A win recurses into the xp case to open rewards, while
            // a loss jumps to rewards and recurses straight to the faction-points panel.
            if (CoreGameplayData.CurrentRaceType == RaceType.fans)
            {
                if (CoreGameplayData.Win)
                {
                    ContinuePress();
                }
                else
                {
                    CurrentEndState = EndState.rewards;
                    ContinuePress();
                }
            }
            else
            {
                OpenPanel(pnl_XP);
                SetInitialXp();
            }
            break;
        case EndState.xp:
            // Steps to the next EndState in declaration order, which the rewards case below relies
            // on.
            CurrentEndState++;
            OpenPanel(pnl_RWD);
            break;
        case EndState.rewards:
            CurrentEndState++;

            switch (CoreGameplayData.CurrentRaceType) {

            case RaceType.singleplayer:
                // A loaded rewarded video offers the double-up panel. Without one, money is
                // refreshed and the game goes straight back to the main menu.
                if (AdvManager.Instance.GetVideoLoaded()) {
                    OpenPanel(pnl_VIDEO);
                    ButtonBack.SetActive(true);
		            CurrentEndState = EndState.doubleup;
		        }
                else {
                    PlayerData.updateMoney();
                    SceneManager.LoadScene("MainMenu");
                }
                break;

            case RaceType.multiplayer:
                // The flag comes from the lootbox grant callback. If it has not fired yet, the
                // player goes to the main menu without the lootbox panel.
                if (LOOTBOX_reward)
                {
                    OpenPanel(pnl_LOOTBOX);
                    CurrentEndState = EndState.lootbox;
                }
                else
                {
                    PlayerData.updateMoney();
                    SceneManager.LoadScene("MainMenu");
                }
                break;

            case RaceType.fans:
                PlayerData.updateMoney();
                CurrentEndState = EndState.fanspoints;
                OpenPanel(factionPointsPanel);
                break;

            default:
                Debug.LogError("TODO RaceType: " + CoreGameplayData.CurrentRaceType);
                break;
            }
            break;
            //Faction points
            case EndState.fanspoints:
                // Fans races end here. Any other race type that reaches this state is sent on to
                // doubleup, which exits to the main menu.
                if (CoreGameplayData.CurrentRaceType == RaceType.fans)
                {
                    SceneManager.LoadScene("MainMenu");
                }
                else
                {
                    CurrentEndState = EndState.doubleup;
                    ContinuePress();
                }
                break;
            case EndState.doubleup:
                PlayerData.updateMoney();
                SceneManager.LoadScene("MainMenu");
                break;
            case EndState.lootbox:
                PlayerData.updateMoney();
                SceneManager.LoadScene("MainMenu");
                break;
        }
    }

    /// <summary>
    /// Continue is hidden while the rewarded video plays. Either ad callback turns it back on.
    /// </summary>
    public void WhatchVideo()
    {
        btn_Continue.SetActive(false);
        AdvManager.Instance.ShowADV(NewReward, ShowADVFailed);
    }
    /// <summary>
    /// Runs after the rewarded video. Only a successful DoubleReward call switches to the after
    /// panel and copies the doubled sprite and text into it.
    /// </summary>
    public void NewReward()
    {
        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest();
        {
            request.FunctionName = "DoubleReward";
            request.FunctionParameter = new {num=CoreGameplayData.CurrentRaceData.id, win=CoreGameplayData.Win.ToString(), race=CoreGameplayData.CurrentRaceData};
            request.RevisionSelection = PlayFab.ClientModels.CloudScriptRevisionOption.Latest;
        }

        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request,
            result => {
                OpenPanel(pnl_AFTER);
                Icon_Reward_After.sprite = RewardIcon_DX.sprite;
                Reward_After.text = RewardText_DX.text;
            },
            error => {
                Debug.Log(error.ErrorMessage);
            }
        );

        // Continue comes back right after the request is sent, without waiting for the server's
        // answer.
        btn_Continue.SetActive(true);
        AdvManager.Instance.RewardedVideo();
    }

    public void ShowADVFailed() {
        Debug.LogError("AdvManager failed to load the ad. Check 'AdvManager.ShowADV' function.");
        btn_Continue.SetActive(true);
    }

    /// <summary>
    /// Both the success and error callbacks request a fresh interstitial, so one is preloaded for
    /// the next time AdShowAndCount fires.
    /// </summary>
    public void InterstitialADVOK()
    {
        AdvManager.Instance.RequestInterstitial();
    }
    public void InterstitialADVError()
    {
        AdvManager.Instance.RequestInterstitial();
    }

    /// <summary>
    /// Pays for a replay with a rewarded video. Watching it reloads the Core scene, and skipping it
    /// only notifies AdvManager.
    /// </summary>
    private void StartVideo()
    {
        AdvManager.Instance.ShowADV(AdWatched, AdNotWatched);
    }

    private void AdWatched()
    {
        AudioManager.playEffect("Click_Race");
        SceneManager.LoadScene("Core");
        AdvManager.Instance.RewardedVideo();
    }

    private void AdNotWatched()
    {
        AdvManager.Instance.RewardedVideo();
    }
    /// <summary>
    /// Compares each known panel with the argument, so exactly that one is shown. Passing any other
    /// object hides all seven.
    /// </summary>
    void OpenPanel(GameObject panel)
    {
        pnl_XP.SetActive(pnl_XP == panel);
        pnl_LVLUP.SetActive(pnl_LVLUP == panel);
        pnl_RWD.SetActive(pnl_RWD == panel);
        pnl_VIDEO.SetActive(pnl_VIDEO == panel);
        pnl_AFTER.SetActive(pnl_AFTER == panel);
        pnl_LOOTBOX.SetActive(pnl_LOOTBOX == panel);
        factionPointsPanel.SetActive(factionPointsPanel == panel);
    }

    void CheckReplayKit() {
    }

    public void DiscardClick() {
    }

    public void PreviewClick() {
    }

}
