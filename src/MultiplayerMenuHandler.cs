/*
 * Builds the multiplayer category buttons and the leaderboard panel of the menu. Start creates one
 * button per category, numbering tiers from 1, then hides the leaderboard. A button click checks
 * the equipped bike's championship, then the player's level, then funds, before handing the
 * category to MultiplayerManager for matchmaking. The leaderboard fills three containers from the
 * "multiMatchWin" statistic: around the player, the global top and, with a Facebook login,
 * friends. Each reply clears its container and rebuilds the rows from a prefab.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using SA.Facebook;

using PlayFab;
using PlayFab.ClientModels;

public class MultiplayerMenuHandler : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake so card prefabs can route clicks back to this menu.
	/// </summary>
	public static MultiplayerMenuHandler Instance;

    public GameObject MultiplayerBtn;
	public GameObject MultiplayerParentObj;
    public GameObject pnlLeaderboard;
    public GameObject btnLoginFB;
    public GameObject btnShare;
    public RectTransform leaderboardParentPLAYER;
    public RectTransform leaderboardParentTOP;
    public RectTransform leaderboardParentFRIENDS;
    /// <summary>
    /// Loaded from Resources in Start; every leaderboard row is cloned from it.
    /// </summary>
    private GameObject leaderboardPrefab;

	List<GameObject> MultiplayerBtnList = new List<GameObject>();

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        leaderboardPrefab = Resources.Load<GameObject>("Prefab/UI/leaderboardPrefab");
        populateMulty();
        // The panel starts hidden until BtnLeaderboard opens it.
        BtnLeaderboardBack();
    }

	void populateMulty()
	{
		// Tiers follow the enumeration order of objectList.Values: the first category is tier 1,
		// the second tier 2.
		int tier = 1;
		foreach (MultiplayerCategoryData data in MultiplayerCategoryData.objectList.Values)
		{
			GameObject button = Instantiate(MultiplayerBtn);
			MultiplayerBtnList.Add(button);
			button.GetComponent<RectTransform>().SetParent(MultiplayerParentObj.transform, false);
            MutiplayerButtonPrefabHandler buttonHandler = button.GetComponent<MutiplayerButtonPrefabHandler>();
            buttonHandler.InitializeBtn(data, tier);
            // buttonHandler is declared inside the loop, so each listener captures its own
            // button's handler. Data is read at click time.
            button.GetComponent<Button>().onClick.AddListener(() => { MultiplayerBtnClick(buttonHandler.Data); });
			tier++;
        }
	}

    public void MultiplayerBtnClick(MultiplayerCategoryData data)
    {
        // The bike check runs first, so a wrong bike shows its popup even when level or money
        // would also fail. Only C250 has its own message; any other championship shows the 450
        // text.
        if (BikeData.objectList[PlayerData.Instance.equippedBike].championship != UtilClass.GetChampionshipCategory(data.category))
        {
            AudioManager.playEffect("Click_Locked");
            if (UtilClass.GetChampionshipCategory(data.category) == Championship.C250)
                PopUpHandler.ActivatePopup("lbl_popup_wrongbike", "msg_popup_wrongbike_250", null, "lbl_ok");
			else
                PopUpHandler.ActivatePopup("lbl_popup_wrongbike", "msg_popup_wrongbike_450", null, "lbl_ok");
            return;
        }
        // A player below the required level gets no feedback here; the click does nothing.
        if (data.playerlvl <= PlayerData.Instance.level)
        {
            // HasMoney only checks the balance; the fee itself is passed on with the matchmaking
            // request.
            if (PlayerData.HasMoney(data.betCurType, data.bet)) 
            {
                // The navigation stack is copied into static NavigationDataManager fields, which
                // survive the scene change that matchmaking triggers.
                NavigationDataManager.ListaDiNavigazione = NavigationController.Instance.ListaDiNavigazione;
                MultiplayerManager.Data = data;
                MultiplayerManager.MatchmakingRequest(RaceType.multiplayer, data.betCurType, data.bet);
            }
            else
            {
                PopupInappHandler.NotEnoughMoney(data.betCurType, data.bet - PlayerData.OwnedMoney(data.betCurType));
            }
        }
    }

    public void MultiplayerDummyRace(int trackId, string dummyFileName)
    {
        // Dummy races always use the objectList entry at 0, and MatchmakingDummy charges no fee.
        MultiplayerManager.Data = MultiplayerCategoryData.objectList[0];
        MultiplayerManager.MatchmakingDummy(RaceType.multiplayer, trackId, dummyFileName);
    }

    public void BtnLeaderboard()
    {
        pnlLeaderboard.SetActive(true);
        RequestLeaderboardPLAYER(leaderboardParentPLAYER);
        RequestLeaderboardTOP(leaderboardParentTOP);
        // Without a Facebook login the friends list is emptied and the login button shown; with
        // one, the share button replaces it and friends are fetched.
        if (!SA_FB.IsLoggedIn) { 
            btnLoginFB.SetActive(true);
            btnShare.SetActive(false);
            ClearLeaderboard(leaderboardParentFRIENDS);
        } else {
            btnLoginFB.SetActive(false);
            btnShare.SetActive(true);
            RequestLeaderboardFRIENDS(leaderboardParentFRIENDS);
        }
    }

    public void BtnLeaderboardBack()
    {
        pnlLeaderboard.SetActive(false);
    }

    public void BtnLoginFacebook()
    {
        // Each press adds one subscription and OnLoginFb removes one, so the handler runs once for
        // each press.
        FacebookManager.OnUserDataChanged += OnLoginFb;
        PlayfabManager.FacebookLinkExecute();
    }

    public void OnLoginFb()
    {
        FacebookManager.OnUserDataChanged -= OnLoginFb;
        btnLoginFB.SetActive(false);
        RequestLeaderboardFRIENDS(leaderboardParentFRIENDS);
    }

    void RequestLeaderboardPLAYER(RectTransform container)
    {
        // Up to 10 entries around the player. Errors only log and leave the container's previous
        // rows in place.
        var request = new PlayFab.ClientModels.GetLeaderboardAroundPlayerRequest { StatisticName = "multiMatchWin", MaxResultsCount = 10 };
        PlayFab.PlayFabClientAPI.GetLeaderboardAroundPlayer(request, (result) =>
        {
            Debug.Log("[MULTIPLAYER MENU HANDLER] RequestLeaderboardPLAYER returned " + result.Leaderboard.Count + " entries.");
            HandleLeaderboardResult(result.Leaderboard, container);
        }, (error) =>
        {
            Debug.LogError("Error calling GetLeaderboard in Cloud Script:\n" + error.ErrorMessage);
        });
    }

    void RequestLeaderboardTOP(RectTransform container)
    {
        var request = new GetLeaderboardRequest { StatisticName = "multiMatchWin", StartPosition = 0, MaxResultsCount = 10 };
        PlayFab.PlayFabClientAPI.GetLeaderboard(request, (result) =>
        {
            Debug.Log("[MULTIPLAYER MENU HANDLER] RequestLeaderboardTOP returned " + result.Leaderboard.Count + " entries.");
            HandleLeaderboardResult(result.Leaderboard, container);
        }, (error) =>
        {
            Debug.LogError("Error calling GetLeaderboard in Cloud Script:\n" + error.ErrorMessage);
        });
    }

    void RequestLeaderboardFRIENDS(RectTransform container)
    {
        var request = new PlayFab.ClientModels.GetFriendLeaderboardAroundPlayerRequest { StatisticName = "multiMatchWin", IncludeFacebookFriends = true, MaxResultsCount = 10 };
        PlayFab.PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(request, (result) =>
        {
            Debug.Log("[MULTIPLAYER MENU HANDLER] RequestLeaderboardFRIENDS returned " + result.Leaderboard.Count + " entries.");
            HandleLeaderboardResult(result.Leaderboard, container);
        }, (error) =>
        {
            Debug.LogError("Error calling GetLeaderboard in Cloud Script:\n" + error.ErrorMessage);
        });
    }

    void ClearLeaderboard(RectTransform container)
    {
        // Destroy takes effect at the end of the frame, so old rows still count as children while
        // new rows are added. The height in PopulateLeaderboard uses the entry count, not
        // childCount, so it is unaffected.
        for (int i = container.childCount - 1; i >= 0; i--)
        {
            Destroy(container.GetChild(i).gameObject);
        }
    }

    void HandleLeaderboardResult(List<PlayerLeaderboardEntry> result, RectTransform container)
    {
        Dictionary<string, LeaderboardDataMulti> leaderboard = new Dictionary<string, LeaderboardDataMulti>();
        foreach (PlayerLeaderboardEntry entry in result)
        {
            if (!leaderboard.ContainsKey(entry.PlayFabId))
            {
                // PlayFab positions start at 0, so adding 1 shows the leader as 1.
                leaderboard.Add(entry.Profile.PlayerId, new LeaderboardDataMulti(entry.DisplayName, entry.StatValue, entry.Position + 1));
            }
        }
        ClearLeaderboard(container);
		PopulateLeaderboard(leaderboard, container);
    }

    void PopulateLeaderboard(Dictionary<string, LeaderboardDataMulti> leaderboard, RectTransform container)
    {
        // Holds the last row created; it stays null for an empty leaderboard, which skips the
        // resize.
        RectTransform prefabRct = null;
        foreach (KeyValuePair<string, LeaderboardDataMulti> entry in leaderboard)
        {
            prefabRct = Instantiate(leaderboardPrefab).GetComponent<RectTransform>();
            prefabRct.SetParent(container.transform, false);
            LeaderboardPrefab prefab = prefabRct.transform.GetComponent<LeaderboardPrefab>();
            prefab.posText.text = entry.Value.pos.ToString();
            prefab.nameText.text = entry.Value.name;
            prefab.scoreText.text = entry.Value.score.ToString();
            // The row whose key equals the local player id is highlighted.
            if (entry.Key == PlayerData.Instance.playerId)
            {
                prefab.Select();
            }
        }
        if (prefabRct)
            container.sizeDelta = new Vector2(container.sizeDelta.x, prefabRct.sizeDelta.y * leaderboard.Count + container.GetComponent<VerticalLayoutGroup>().spacing * (leaderboard.Count-1));
    }
}
