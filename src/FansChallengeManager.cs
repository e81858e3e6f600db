/*
 * Keeps one instance that tracks the current fans challenge, and other code reaches it through
 * static members. Start claims the singleton slot and subscribes to scene changes. Entering the
 * main menu scene with challenge data loaded runs Init, which copies the factions, loads the
 * player's faction choice and the faction scores from PlayFab unless the challenge is waiting, and
 * updates the paddock button sprite and timer. SetFactionSelection stores a choice locally and
 * sends it to a cloud script. Most static members go through Singleton, so they need Start to have
 * run first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FansChallengeManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start; any later instance destroys its own game object.
    /// </summary>
    private static FansChallengeManager singleton;
    public static FansChallengeManager Singleton
    {
        get { return singleton; }
    }
    public string mainMenuSceneName;
    [HideInInspector]
    public FactionCardData[] factions;
    public static FactionCardData[] Factions { get { return Singleton.factions; } }
    public static bool Initialized
    {
        get
        {
            // Faction1Score and Faction2Score read indexes 0 and 1, so they rely on the same
            // two-entry array.
            return Singleton.factions != null && Singleton.factions.Length == 2;
        }
    }
    private float eventTimer;

    /// <summary>
    /// Stays -1 until something assigns it through the CurrentScore setter.
    /// </summary>
    private int currentScore = -1;

    private int factionSelection;
    #region GET/SET
    public static int FactionSelection
    {
        get { return Singleton.factionSelection; }
    }

    public static int CurrentScore
    {
        get { return Singleton.currentScore; }
        set { Singleton.currentScore = value; }
    }
    /// <summary>
    /// Overwritten from the player's stored entry for the current challenge in
    /// ParsedFansPlayerData.
    /// </summary>
    [HideInInspector] public bool redeemed = true;

    /// <summary>
    /// Recomputed on every read by walking objectList in its enumeration order. The first Wait or
    /// Active entry wins. An Ended entry reached after an earlier entry returns that earlier one:
    /// Processing (id 3) followed by Ended (id 5) gives id 3. An Ended entry first in the list is
    /// passed over, and null means nothing matched.
    /// </summary>
    public static FansChallengeData CurrentChallenge
    {
        get
        {
            int previousId = -1;

            foreach (KeyValuePair<int, FansChallengeData> fchallenge in FansChallengeData.objectList)
            {
                if (fchallenge.Value.ChallengeStatus == FansChallengeData.Status.Wait ||
                    fchallenge.Value.ChallengeStatus == FansChallengeData.Status.Active)
                {
                    return fchallenge.Value;
                }
                else if (fchallenge.Value.ChallengeStatus == FansChallengeData.Status.Ended &&
                         previousId > -1)
                {
                    return FansChallengeData.objectList[previousId];
                }

                // Every entry that doesn't return is remembered here, including Processing entries
                // and a leading Ended one.
                previousId = fchallenge.Key;
            }

            return null;
        }
    }

    /// <summary>
    /// Returns the first entry that is waiting or ended, or null if none is.
    /// </summary>
    public static FansChallengeData NextChallenge
    {
        get
        {
            foreach (KeyValuePair<int, FansChallengeData> fchallenge in FansChallengeData.objectList)
            {
                if (fchallenge.Value.ChallengeStatus == FansChallengeData.Status.Wait || fchallenge.Value.ChallengeStatus == FansChallengeData.Status.Ended)
                {
                    return fchallenge.Value;
                }
            }
            return null;
        }
    }

    public static FansChallengeData.Status CurrentStatus
    {
        // With no current challenge this reports Wait, so callers treat "no challenge" like "not
        // started yet".
        get { return CurrentChallenge != null ? CurrentChallenge.ChallengeStatus : FansChallengeData.Status.Wait; }
    }

    public static int Faction1Score { get { return Singleton.factions[0].points; } }
    public static int Faction2Score { get { return Singleton.factions[1].points; } }

    #endregion

    private void Start()
    {
        if (singleton != null)
        {
            // The return keeps a duplicate from subscribing to scene changes.
            Destroy(gameObject);
            return;
        }

        singleton = this;

        // Makes Init run again on every later entry to the main menu.
        SceneManager.activeSceneChanged += OnSceneCanged;
    }

    private void OnSceneCanged(Scene from, Scene to)
    {
        if (FansChallengeData.objectList != null && FansChallengeData.objectList.Count > 0 && to.name == mainMenuSceneName)
        {
            Init();
        }
    }

    public void Init()
    {
        if (CurrentChallenge != null)
        {
            // Must run before SetChallengeStatus, because the title-data callback of
            // LoadFactionSelection writes points into factions[0] and factions[1].
            GetChallengeData();
            SetChallengeStatus();
            // The active sprite is used only while Active; every other status gets the inactive
            // sprite.
            PaddockHandler.Instance.btnFansChallenge.sprite = CurrentStatus == FansChallengeData.Status.Active ? PaddockHandler.Instance.btnFanActive : PaddockHandler.Instance.btnFanNotActive;
            SetBtnTimer();
        }
    }

    public void SetBtnTimer()
    {
        if (CurrentChallenge != null)
        {
            PaddockHandler.Instance.fansEffect.gameObject.SetActive(CurrentStatus == FansChallengeData.Status.Active);
            // Active shows a countdown to the end and Wait shows one to the start; Processing and
            // Ended leave the text as it was. The effect object is shown only while Active.
            if (CurrentStatus == FansChallengeData.Status.Active) PaddockHandler.Instance.btnFansChallengeTime.text = LocalizedString.GetText("timer_end") + UtilClass.GetTimerUTCTo(CurrentChallenge.GetChallengeEnd());
            else if (CurrentStatus == FansChallengeData.Status.Wait) PaddockHandler.Instance.btnFansChallengeTime.text = LocalizedString.GetText("timer_soon") + UtilClass.GetTimerUTCTo(CurrentChallenge.GetChallengeStart());
        }
    }

    private void SetChallengeStatus()
    {
        if (CurrentChallenge == null)
        {
            Debug.Log("[FANS CHALLENGE MANAGER] An active/waiting/processing/ended fans challenge wwasn't available.");
            return;
        }

        Debug.Log("[FANS CHALLENGE MANAGER] Fans challenge '" + CurrentChallenge.challengeId + "' status: " + CurrentStatus);
        // Wait loads nothing; the other three statuses all load the selection and the scores.
        switch (CurrentStatus)
        {
            case FansChallengeData.Status.Wait:
                break;
            case FansChallengeData.Status.Active:
                LoadFactionSelection();
                break;
            case FansChallengeData.Status.Processing:
                LoadFactionSelection();
                break;
            case FansChallengeData.Status.Ended:
                LoadFactionSelection();
                break;
        }
    }

    private void GetChallengeData()
    {
        factions = FansChallengeData.GetFactions();
    }

    public static void SetFactionSelection(int selection)
    {
        // The choice is stored before the request goes out, and nothing in the response changes
        // it.
        Singleton.factionSelection = selection;
        SaveFactionSelection();
    }

    public static void SaveFactionSelection()
    {
        Debug.Log("[FANS CHALLENGE MANAGER] InitChallengeForPlayer request... saving selection " + Singleton.factionSelection + " for challenge " + CurrentChallenge.challengeId);
        // Reads CurrentChallenge.challengeId, so a current challenge must exist before this is
        // called.
        ExecuteCloudScriptRequest req = new ExecuteCloudScriptRequest
        {
            FunctionName = "InitChallengeForPlayer",
            FunctionParameter = new { id_challenge = CurrentChallenge.challengeId, faction = Singleton.factionSelection },
            RevisionSelection = CloudScriptRevisionOption.Latest
        };
        PlayFabClientAPI.ExecuteCloudScript(req, (ExecuteCloudScriptResult result) =>
        {
            // A call that arrives can still carry a script error in result.Error, which is logged
            // with the script's logs; a failed request reaches the second callback instead.
            if (result.Error != null)
            {
                Debug.LogError("[FANS CHALLENGE MANAGER] InitChallengeForPlayer result with error:\n" + result.Error.Message + "\n" + result.Error.Error + "\nLogging:\n" + result.LogsToString());
            }
            else
            {
                Debug.Log("[FANS CHALLENGE MANAGER] InitChallengeForPlayer result!");
            }

        }, error =>
        {
            Debug.LogError("ERROR");
        });
    }

    public static void LoadFactionSelection()
    {

        // Two independent requests, so their callbacks may arrive in either order.
        PlayfabManager.GetUserData("fansChallenge", ParseFactionSelection); //Get from server
        PlayfabManager.Instance.LoadTitleData("fansChallengeRes", (Dictionary<string, string> result) =>
       {
           // The title-data value is JSON whose faction_1 and faction_2 fields become the two
           // factions' points.
           JsonObject jsonResult = JsonObjectExtensions.DeserializeObject<JsonObject>(result["fansChallengeRes"].ToString());
           Singleton.factions[0].points = int.Parse(jsonResult["faction_1"].ToString());
           Singleton.factions[1].points = int.Parse(jsonResult["faction_2"].ToString());
       });
    }

    private static void ParseFactionSelection(string data)
    {
        if (!string.IsNullOrEmpty(data))
        {
            ParsedFansPlayerData(data);
        }
        else
        {
            // Null or empty data resets the choice to 0. A non-empty list with no entry for this
            // challenge leaves factionSelection and redeemed as they were.
            Singleton.factionSelection = 0;
        }
    }

    /// <summary>
    /// Returns the matched challenge id or -1; ParseFactionSelection ignores the result. With
    /// current challenge 4, an entry with id_challenge 4 and faction 2 sets factionSelection to 2
    /// and returns 4.
    /// </summary>
    private static int ParsedFansPlayerData(string data)
    {
        JsonArray results = JsonObjectExtensions.DeserializeObject<JsonArray>(data);

        for (var i = 0; i < results.Count; i++)
        {
            JsonObject curr = results[i] as JsonObject;

            var id_challenge = int.Parse(curr["id_challenge"].ToString());

            // The first entry matching the current challenge wins, and later ones are not read.
            if (id_challenge == CurrentChallenge.challengeId)
            {
                Singleton.redeemed = bool.Parse(curr["redeemed_rew"].ToString());
                Singleton.factionSelection = int.Parse(curr["faction"].ToString());

                return id_challenge;
            }
        }

        return -1;
    }

    public static DateTime GetCurrentChallengeStart()
    {
        // Like the next two getters, this reads CurrentChallenge directly, so a challenge must
        // exist.
        return CurrentChallenge.GetChallengeStart();
    }

    public static DateTime GetChallengeEnd()
    {
        return CurrentChallenge.GetChallengeEnd();
    }

    public static int GetChallengeCost()
    {
        return CurrentChallenge.cost;
    }
}
