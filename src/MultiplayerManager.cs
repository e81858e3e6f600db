/*
 * Holds the opponent data for a multiplayer race and starts matchmaking. Static properties forward
 * to the single instance stored in Awake, so reading any of them before Awake runs throws on a
 * null reference. RequestRace picks a random track and fetches a replay through the ReadReplayGG
 * cloud script. It calls PlayerData.useMoney only after a usable reply arrives. ToMatchmaking runs
 * as a coroutine that waits for both the opponent list and the race request before loading the
 * Matchmaking scene, and each of its exit paths pairs addLoading with one removeLoading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SA.Facebook;
using System;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;

public class MultiplayerManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; every static accessor below reads through it.
    /// </summary>
    static MultiplayerManager singleton;
    public static Sprite opponentImg;
    public static int currentTrackId;

    public static MultiplayerManager Singleton
    {
        get
        {
            return singleton;
        }
    }

    static string opponentName = "Guest";

    /// <summary>
    /// Replay data for the current opponent, keyed by short codes such as "nm", "id", "sk", "b_lvl"
    /// and "im".
    /// </summary>
    Dictionary<string, object> serializedSequence;
    public static Dictionary<string, object> SerializedSequence
    {
        get
        {
            return singleton.serializedSequence;
        }
        set
        {
            singleton.serializedSequence = value;
            // Assigning the sequence also copies its "nm" entry into the static opponent name, so
            // the dictionary must contain that key or the setter throws KeyNotFoundException.
            OpponentName = singleton.serializedSequence["nm"].ToString();
        }
    }

    // E.g: l_07
    public static string OpponentBikeId
    {
        get
        {
            return SerializedSequence["id"].ToString();
        }
    }

    // E.g: l_07-3
    public static string OpponentBikeIdSkin
    {
        get
        {
            // The skin suffix is added only when "sk" exists and lies between 0 and the variation
            // count minus one of the bike named by "id". With id "m_02", sk 1 and 4 variations the
            // result is "m_02-1", while sk 4 or -1 falls back to "m_02".
            if (SerializedSequence.ContainsKey("sk") &&
                SerializedSequence["sk"].ToInt() <
                    BikeData.objectList[SerializedSequence["id"].ToString()].variations &&
                SerializedSequence["sk"].ToInt() > -1)
            {
                return SerializedSequence["id"].ToString() + "-" + SerializedSequence["sk"].ToString();
            }
            return SerializedSequence["id"].ToString();
        }
    }

    public static int OpponentBikeLvl
    {
        get
        {
            // A "b_lvl" entry in the sequence wins; the value stored by SetOppBikeLvl is used only
            // when that key is missing.
            return SerializedSequence.ContainsKey("b_lvl")
                ? int.Parse(SerializedSequence["b_lvl"].ToString())
                : singleton.opponentBikeLvl;
        }
    }

    public static string OpponentName
    {
        get
        {
            return opponentName;
        }
        set
        {
            opponentName = value;
        }
    }

    public static string OpponentImgURL
    {
        get
        {
            return SerializedSequence["im"].ToString();
        }
    }

    MultiplayerCategoryData data;
    public static MultiplayerCategoryData Data { get { return singleton.data; } set { singleton.data = value; } }

    private void Awake()
    {
        singleton = this;
    }

    /// <summary>
    /// Loads a bundled replay from Resources, e.g. track 4 and file "a" give "RacesDummy/4_a", and
    /// returns an empty string when no asset exists. It also records the track as current.
    /// </summary>
    public static string LoadRaceDummy(int trackId, string fileName)
    {
        currentTrackId = trackId;
        TextAsset asset = Resources.Load<TextAsset>("RacesDummy/" + trackId.ToString() + "_" + fileName);
        if (!asset) return string.Empty;
        return asset.text;
    }

    public static void RequestRace(int[] trackIdPool, int cost, CurrencyType costType, System.Action<Dictionary<string, object>> callbackSuccess, System.Action<Dictionary<string, object>> callbackFailed = null)
    {
        MenuNavigationManager.Instance.addLoading();
        // Random.Range with ints excludes the upper bound, so the index stays inside the array;
        // the pool must hold at least one id.
        currentTrackId = trackIdPool[UnityEngine.Random.Range(0, trackIdPool.Length)];
        Debug.Log("[MULTIPLAYER MANAGER] Calling ReadReplayGG for track id '" + currentTrackId.ToString() + "'...");
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
        {
            FunctionName = "ReadReplayGG",
            FunctionParameter = new CloudScriptArgument<int>(currentTrackId),
            RevisionSelection = CloudScriptRevisionOption.Latest
        };

        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            if (result == null || result.FunctionResult == null)
            {
                Debug.LogError("[MULTIPLAYER MANAGER] Calling ReadReplayGG: result was NULL.");
                PopUpHandler.ActivatePopup("lbl_multi_nomatch_title", "lbl_multi_nomatch_text");
                if (callbackFailed != null) callbackFailed(null);
                MenuNavigationManager.Instance.removeLoading();
                return;
            }
            // Trim strips every leading and trailing square bracket, so a one-element array such
            // as "[{...}]" becomes the bare object. A result that is not an object after trimming
            // casts to null and takes the branch below.
            Dictionary<string, object> reply = Json.Deserialize(result.FunctionResult.ToString().Trim(new char[] { '[', ']' })) as Dictionary<string, object>;
            if (reply == null || !reply.ContainsKey("response"))
            {
                Debug.LogError("[MULTIPLAYER MANAGER] Calling ReadReplayGG: no 'response' in json.");
                PopUpHandler.ActivatePopup("lbl_multi_nomatch_title", "lbl_multi_nomatch_text");
                if (callbackFailed != null) callbackFailed(null);
                MenuNavigationManager.Instance.removeLoading();
                return;
            }
            Debug.Log("[MULTIPLAYER MANAGER] Got replay:\n" + result.FunctionResult.ToString());

            // Check for money
            if (!PlayerData.useMoney(cost, costType, "none", string.Empty))
            {
                if (callbackFailed != null) callbackFailed(reply["response"] as Dictionary<string, object>);
                PopupInappHandler.NotEnoughMoney(costType, cost - PlayerData.OwnedMoney(costType));
            }
            else callbackSuccess(reply["response"] as Dictionary<string, object>);
            MenuNavigationManager.Instance.removeLoading();
        }, (error) =>
        {
            // Unlike the two branches above, a request error shows no popup; it only logs and
            // passes null to the caller.
            Debug.LogError("Error calling ReadReplayGG in could script:\n" + error.ErrorMessage);
            if (callbackFailed != null) callbackFailed(null);
            MenuNavigationManager.Instance.removeLoading();
        });
    }

    public static void SetOppBikeLvl(int lvl)
    {
        singleton.opponentBikeLvl = lvl;
    }

    /// <summary>
    /// Fallback opponent level, used when the sequence carries no "b_lvl".
    /// </summary>
    private int opponentBikeLvl;

    public static void MatchmakingRequest(RaceType raceType, CurrencyType costType, int cost, System.Action callbackFailed = null)
    {
        singleton.StartCoroutine(singleton.ToMatchmaking(raceType, costType, cost, false, -1, string.Empty, callbackFailed));
    }

    public static void MatchmakingDummy(RaceType raceType, int trackId, string replay, System.Action callbackFailed = null)
    {
        singleton.StartCoroutine(singleton.ToMatchmaking(raceType, CurrencyType.C1, 0, true, trackId, replay, callbackFailed));
    }

    /// <summary>
    /// Shared by real and dummy matchmaking; the local flags are written by the callbacks and
    /// polled once per frame.
    /// </summary>
    IEnumerator ToMatchmaking(RaceType raceType, CurrencyType costType, int cost, bool dummy, int dummyTrackId, string dummyFileName, System.Action callbackFailed)
    {
        MenuNavigationManager.Instance.addLoading();
        bool isDone = false;
        bool oppLoaded = false;
        bool gotFailed = false;

        if (!dummy)
        {
            MatchmakingMenuHandler.RequestOpponents(() => { oppLoaded = true; }, true);
            MatchmakingMenuHandler.RequestRace(raceType, cost, costType, () => { isDone = true; }, () => { gotFailed = true; });
        }
        else
        {
            MatchmakingMenuHandler.RequestOpponents(() => { oppLoaded = true; }, true);
            MatchmakingMenuHandler.RequestRaceDummy(raceType, dummyTrackId, dummyFileName, () => { isDone = true; }, () => { gotFailed = true; });
        }

        // Both the race and the opponent list must finish. A failure is noticed only while this
        // loop is still waiting, so a failure reported after both flags are set is ignored.
        while (!isDone || !oppLoaded)
        {
            if (gotFailed)
            {
                if (callbackFailed != null)
                    callbackFailed();
                MenuNavigationManager.Instance.removeLoading();
                yield break;
            }
            yield return null;
        }
        MenuNavigationManager.Instance.removeLoading();
        SceneManager.LoadScene("Matchmaking");
    }
}
