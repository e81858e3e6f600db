/*
 * Fetches a leaderboard from PlayFab and draws it as rows of UI under leaderboardParent. Get sets
 * a boolean lock, clears the parent and shows a loading prefab, then sends one of three requests
 * chosen by type. Each success handler turns the entries into a dictionary keyed by player id and
 * stores it in leaderboard. It hands that dictionary first to the caller's callback and then to
 * Populate. Both the success and error handlers release the lock. Populate replaces the parent's
 * children with one row prefab per entry, can reformat scores, highlights the local player and
 * resizes the parent to fit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using AssetBundles;

using PlayFab;
using PlayFab.ClientModels;
using AOT;

public class LeaderboardHandler : MonoBehaviour
{
    // PUBLIC
    public string prefabLeaderboardName = "leaderboardPrefab";
    /// <summary>
    /// Both prefab names are loaded from Resources under "Prefab/UI/", so these must match asset
    /// names in that folder.
    /// </summary>
    public string prefabLoadingName = "leaderboardLoadingPrefab";
    /// <summary>
    /// Rows and the loading prefab are created as children here, and Clear destroys every child, so
    /// this transform should hold nothing else.
    /// </summary>
    public RectTransform leaderboardParent;

    // Storing leaderboard data
    [HideInInspector]
    public Dictionary<string, LeaderboardData> leaderboard;

    // PRIVATE
    // Prefabs
    private GameObject prefabLeaderboard;
    /// <summary>
    /// Cached after the first Resources.Load, so later calls reuse the same prefab.
    /// </summary>
    private GameObject prefabLoading;

    // Leaderboard data
    private List<GameObject> leaderboardGoList;

    // Request lock
    private bool getting;

    /// <summary>
    /// A call made while a request is in flight is dropped without notice, and its callback never
    /// runs. The entries value becomes the request's MaxResultsCount.
    /// </summary>
    public void Get(LeaderboardType type, string statisticName, int entries = 5, Action<Dictionary<string, LeaderboardData>> callback = null, Func<string, string> scoreMod = null) {
        // Abort if a previous request is being processed
        if(getting) { return; }

        // Set lock
        getting = true;

        // Clear the display panel
        Clear();

        // Display loading sprite
        LoadingSprite();

        switch(type) {
            case LeaderboardType.Top:
                RequestLeaderboardTOP(statisticName, entries, callback, scoreMod);
                break;
            case LeaderboardType.Player:
                RequestLeaderboardPLAYER(statisticName, entries, callback, scoreMod);
                break;
            case LeaderboardType.Friends:
                RequestLeaderboardFRIENDS(statisticName, entries, callback, scoreMod);
                break;
            default:
                Debug.LogError("TODO LeaderboardType: " + type.ToString());
                break;
        }
    }

    /// <summary>
    /// Returns before Clear when the dictionary is empty, so the loading prefab added by Get stays
    /// visible when no entries survive the filter in GetLeaderboardDict.
    /// </summary>
    public void Populate(Dictionary<string, LeaderboardData> leaderboardDict, Func<string, string> scoreMod = null) {
        if(leaderboardParent == null) {
            Debug.LogError("[LEADERBOARD HANDLER] ERROR: Leaderboard parent not set.");
            return;
        }

        if(leaderboardDict.Count == 0) {
            Debug.Log("[LEADERBOARD HANDLER] Leaderboard empty.");
            return;
        }

        if(prefabLeaderboard == null) {
            prefabLeaderboard = Resources.Load<GameObject>("Prefab/UI/" + prefabLeaderboardName);
        }

        // This also destroys the loading prefab that Get added.
        Clear();

        // Create dynamic UI
        RectTransform rowRect = null;

        // Rebuilt on every call; the GameObjects listed by the previous call have just been
        // destroyed by Clear.
        leaderboardGoList = new List<GameObject>();

        // Create children
        foreach(KeyValuePair<string, LeaderboardData> item in leaderboardDict) {
            // A prefab without a LeaderboardPrefab component makes row null and throws on the
            // next lines.
            rowRect = leaderboardParent.InstantiateAsChild(prefabLeaderboard).GetComponent<RectTransform>();
            leaderboardGoList.Add(rowRect.gameObject);

            // Position from PlayFab counts from zero, so the text shows pos + 1; the entry at
            // position 0 reads 1. Rank comes from the data, not from the loop order.
            LeaderboardPrefab row = rowRect.transform.GetComponent<LeaderboardPrefab>();

            // Set pos
            row.posText.text = (item.Value.pos + 1).ToString();

            // Set name
            row.nameText.text = item.Value.name;

            // Set score
            if(scoreMod != null) {
                // scoreMod receives the score already turned into text, and whatever it returns is
                // shown as it is.
                row.scoreText.text = scoreMod(item.Value.score.ToString());
            }
            else {
                row.scoreText.text = item.Value.score.ToString();
            }

            // Localplayer highlight
            if(item.Key == PlayerData.Instance.playerId) {
                // Highlights the row whose dictionary key matches the local player's id.
                row.Select();
            }

        }

        // Height setup
        if(rowRect) {
            // Sizes the parent to hold every row plus the layout spacing between them. For
            // example, 5 rows of height 60 with spacing 10 give 5*60 + 10*4 = 340. rowRect is the
            // last row created, so every row is assumed to share its height.
            leaderboardParent.sizeDelta = new Vector2(leaderboardParent.sizeDelta.x, rowRect.sizeDelta.y * leaderboardDict.Count + leaderboardParent.GetComponent<VerticalLayoutGroup>().spacing * (leaderboardDict.Count - 1));
        }
    }

    /// <summary>
    /// The loading prefab is loaded once and added as a child; it stays until Clear runs.
    /// </summary>
    public void LoadingSprite() {
        if(prefabLoading == null) {
            prefabLoading = Resources.Load<GameObject>("Prefab/UI/" + prefabLoadingName);
        }

        leaderboardParent.InstantiateAsChild(prefabLoading);
    }

    /// <summary>
    /// Does nothing when no parent is set. Otherwise it walks the children from the last index
    /// down, so removing one does not shift the indices still to visit.
    /// </summary>
    public void Clear() {
        if(leaderboardParent == null) {
            return;
        }

        for(int i = leaderboardParent.childCount - 1; i >= 0; i--) {
            Destroy(leaderboardParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Requests the top of the table, starting at rank 0.
    /// </summary>
    private void RequestLeaderboardTOP(string statisticName, int entries, Action<Dictionary<string, LeaderboardData>> callback, Func<string, string> scoreMod) {
        GetLeaderboardRequest request = new GetLeaderboardRequest {
            StatisticName                   = statisticName,
            StartPosition                   = 0,
            MaxResultsCount                 = entries,
        };

        // The result arrives later through PlayFab's callbacks, and the lock stays set until one
        // of them runs.
        PlayFabClientAPI.GetLeaderboard(request,
            (result) => {
                leaderboard = GetLeaderboardDict(result.Leaderboard);

                if(callback != null) { callback(leaderboard); }

                if(leaderboardParent != null) {
                    Populate(leaderboard, scoreMod);
                }

                getting = false;
            },
            (error) => {
                Debug.LogError("Error calling GetLeaderboard in Cloud Script:\n" + error.ErrorMessage);
                getting = false;
            }
        );
    }

    /// <summary>
    /// No start position is given; PlayFab centres the returned slice on the current player.
    /// </summary>
    private void RequestLeaderboardPLAYER(string statisticName, int entries, Action<Dictionary<string, LeaderboardData>> callback, Func<string, string> scoreMod) {
        GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest {
            StatisticName = statisticName,
            MaxResultsCount = entries,
        };

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
            (result) => {
                leaderboard = GetLeaderboardDict(result.Leaderboard);

                if(callback != null) { callback(leaderboard); }

                if(leaderboardParent != null) {
                    Populate(leaderboard, scoreMod);
                }
                
                getting = false;
            },
            (error) => {
                Debug.LogError("Error calling GetLeaderboardAroundPlayer in Cloud Script:\n" + error.ErrorMessage);
                getting = false;
            }
        );
    }

    /// <summary>
    /// Asks for the current player's friends, with Facebook friends included.
    /// </summary>
    private void RequestLeaderboardFRIENDS(string statisticName, int entries, Action<Dictionary<string, LeaderboardData>> callback, Func<string, string> scoreMod) {
        GetFriendLeaderboardAroundPlayerRequest request = new GetFriendLeaderboardAroundPlayerRequest {
            StatisticName = statisticName,
            IncludeFacebookFriends = true,
            MaxResultsCount = entries,
        };

        PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(request,
            (result) => {
                leaderboard = GetLeaderboardDict(result.Leaderboard);

                if(callback != null) { callback(leaderboard); }

                if(leaderboardParent != null) {
                    Populate(leaderboard, scoreMod);
                }

                getting = false;
            },
            (error) => {
                Debug.LogError("Error calling GetFriendLeaderboardAroundPlayer in Cloud Script:\n" + error.ErrorMessage);
                getting = false;
            }
        );
    }

    /// <summary>
    /// Skips any entry whose statistic value is 0 and any entry already present in the dictionary.
    /// </summary>
    private Dictionary<string, LeaderboardData> GetLeaderboardDict(List<PlayerLeaderboardEntry> entries) {

        Dictionary<string, LeaderboardData> dict = new Dictionary<string, LeaderboardData>();

        // Fill leaderboard
        foreach(PlayerLeaderboardEntry row in entries) {
            if(!dict.ContainsKey(row.PlayFabId) && row.StatValue != 0) {
                dict.Add(row.Profile.PlayerId, new LeaderboardData(row.DisplayName, row.StatValue, row.Position));
            }
        }

        return dict;
    }
}
