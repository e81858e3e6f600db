/*
 * Runs the fans challenge screen in the paddock menu. On each enable, Init reads the challenge
 * status from FansChallengeManager and calls one state method (wait, active, processing or ended).
 * That method uses ToPanel to show one of five panels and fills the faction cards, bikes, timers
 * and buttons. Update compares the live status with the one recorded at Init and asks the paddock
 * to refresh when they differ. It also keeps the countdown text current. The button handlers move
 * between panels, choose a faction, start fans races and redeem the end reward through a PlayFab
 * cloud script call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System.Security.Cryptography;
using System.Collections.Concurrent;

public class FansChallengeHandler : MonoBehaviour
{
    /// <summary>
    /// These fields hold localization keys, not display text. SetInfoLbl, SetTimer and StateEnd
    /// pass them to the localization calls, so a changed value must still name an existing key.
    /// </summary>
    [Header("Localized texts labels")]
    public string lbl_race_faction = "lbl_race_fans";
    public string lbl_fans_wait = "lbl_fans_wait";
    public string lbl_fans_factionconfirm = "lbl_fans_factionconfirm";
    public string lbl_fans_factionselection = "lbl_fans_factionselection";
    public string lbl_fans_play = "lbl_fans_play";
    public string lbl_fans_win = "lbl_fans_win";
    public string lbl_won = "lbl_won";
    public string lbl_fans_loss = "lbl_fans_loss";
    public string lbl_fans_over = "lbl_fans_over";
    public string lbl_fans_process = "lbl_processing_data";
    public string timer_soon = "timer_soon";
    public string timer_end = "timer_end";
    public string timer_until = "timer_until";

    [Header("References")]
    public Text[] infoTimer;
    public UITextLocalized[] infoTimerText;
    /// <summary>
    /// factionCards and factionBikes are indexed in step with the manager's faction array, so each
    /// needs at least as many entries as there are factions.
    /// </summary>
    public FansChallengeCardHandler[] factionCards;
    public GameObject paddockFans;
    public BikeBuilder[] factionBikes;

    [Header("References panelTournament")]
    public GameObject panelTournament;

    [Header("References panelSelection")]
    public GameObject panelSelection;
    public FansChallengeCardHandler[] selectionFactionCards;

    [Header("References panelRewards")]
    public GameObject panelRewards;

    [Header("References panelRace")]
    public GameObject panelRace;
    public FansChallengeCardHandler raceFactionCard;
    public RawImage imgCam;
    public Texture[] raceCams;
    public Text playPrice;
    public Button btnPlay;
    public Image playCurrency;
    public UITextLocalized infoTextLbl;
    public Button btnRewards;
    public Text opponentFacctionPoints;
    public Text yourFacctionPoints;
    public Text yourPosition;

    [Header("References panelVictory")]
    public GameObject panelVictory;
    public Text txtWinner;
    public FansChallengeCardHandler[] victoryFactionCards;
    public Button btnRedeemReward;

    [Header("Selector")]
    public GameObject selector;
    public FansChallengeTournamentHandler fansChallengeTournamentHandler;

    public GameObject btnBack;

    public Color lbl_win_color;
    public Color lbl_loss_color;

    private enum Panel
    {
        Tournament = 0,
        Selection = 1,
        Race = 2,
        Rewards = 3,
        Victory = 4,
    }

    /// <summary>
    /// Built again in Init on every enable. CurrentPanel and ToPanel both read it, so neither can
    /// run before Init.
    /// </summary>
    private Dictionary<Panel, GameObject> panelGoDict;

    /// <summary>
    /// Returns the first panel whose GameObject is active, in dictionary order. If none is active,
    /// it logs an error and falls back to Tournament, so BtnBack then acts as if the tournament
    /// panel were showing.
    /// </summary>
    private Panel CurrentPanel
    {
        get
        {
            foreach (var panel in panelGoDict)
            {
                if (panel.Value.activeSelf) return panel.Key;
            }
            Debug.LogError("[FANS CHALLENGE HANDLER] No panel open.");
            return Panel.Tournament;
        }
    }

    /// <summary>
    /// ToPanel runs these setup callbacks right after it shows the panel's GameObject. Tournament,
    /// Rewards and Victory map to empty methods.
    /// </summary>
    private Dictionary<Panel, System.Action> panelActDict;

    private Vector3 riderPos4_3 = new Vector3(0.45f, -0.35f, -2f);
    private Vector3 riderPosX = new Vector3(0.7f, -0.43f, -2.02f);

    /// <summary>
    /// The status recorded at the end of Init. Update compares it every frame to detect that the
    /// challenge changed phase while the screen was open.
    /// </summary>
    private FansChallengeData.Status statusOpened;

    void OnEnable()
    {
        paddockFans.SetActive(true);
        Init();
    }

    /// <summary>
    /// Unity's object comparison also treats a destroyed object as false, so the paddock object is
    /// skipped if it is already gone during teardown. The manager's Init is called on every
    /// disable.
    /// </summary>
    void OnDisable()
    {
        if (paddockFans) paddockFans.SetActive(false);
        FansChallengeManager.Singleton.Init();
    }

    void Update()
    {
        //If the state is different than the initiated
        if (statusOpened != FansChallengeManager.CurrentStatus)
        {
            // On every frame where the live status differs from statusOpened, a loading entry is
            // added and a paddock refresh is requested. Init removes one loading entry when it
            // finishes.
            MenuNavigationManager.Instance.addLoading();
            PaddockHandler.Instance.RefreshFansChallenge();
        }

        // Runs every frame so the countdown text keeps ticking. Ended, and any other status,
        // leaves the timer as the state method set it.
        switch (FansChallengeManager.CurrentStatus)
        {
            case FansChallengeData.Status.Wait:
                if (FansChallengeManager.CurrentChallenge != null) SetTimer(timer_soon, FansChallengeManager.CurrentChallenge.GetChallengeStart());
                break;
            case FansChallengeData.Status.Active:
                SetTimer(timer_end, FansChallengeManager.CurrentChallenge.GetChallengeEnd());
                break;
            case FansChallengeData.Status.Processing:
                SetTimer(timer_until, FansChallengeManager.CurrentChallenge.GetChallengeProcessed());
                break;
        }
    }

    void Init()
    {
        // ch and next only choose which diagnostic line is logged here. Later, ch also decides
        // whether the faction highlight and camera are set.
        FansChallengeData ch = FansChallengeManager.CurrentChallenge;
        FansChallengeData next = FansChallengeManager.NextChallenge;

        if (ch != null)
        {
            Debug.Log("[FANS CHALLENGE HANDLER] Challenge on GMT " +
                      "'" + DateTime.UtcNow +
                      "' " + "'" + ch.challengeId +
                      "' status: " + "'" + ch.ChallengeStatus + "'." +
                      "\nNext challenge is '" + (next != null ? next.challengeId.ToString() : "none") + "'.");
        }
        else if (next != null)
        {
            Debug.Log("[FANS CHALLENGE HANDLER] No active fans challenge, next fans challenge is on GMT " +
                      "'" + DateTime.UtcNow +
                      "' " + "'" + next.challengeId +
                      "' status: " + "'" + next.ChallengeStatus + "'.");
        }
        else
        {
            Debug.Log("[FANS CHALLENGE HANDLER] No active fans challenge and no next fans challenge was found.");
        }

        #region DictionaryAssignation

        panelGoDict = new Dictionary<Panel, GameObject>{
            {Panel.Tournament, panelTournament},
            {Panel.Selection, panelSelection},
            {Panel.Race, panelRace},
            {Panel.Rewards, panelRewards},
            {Panel.Victory, panelVictory}};

        panelActDict = new Dictionary<Panel, Action>{
            {Panel.Tournament, SetPanelTournament},
            {Panel.Selection, SetPanelSelection},
            {Panel.Race, SetPanelRace},
            {Panel.Rewards, SetPanelRewards},
            {Panel.Victory, SetPanelVictory}};

        #endregion

        // Every panel starts hidden, so a panel left open on the last visit does not show before
        // the state method picks one.
        foreach (var panel in panelGoDict)
        {
            panel.Value.SetActive(false);
        }

        // With a current challenge, the cards mark the saved faction and the paddock camera moves
        // to a fixed position.
        if (ch != null)
        {
            FactionSelection(FansChallengeManager.FactionSelection);
            PaddockHandler.Instance.Cam.position = new Vector3(0f, 1.25f, -3.1f);
        }

        statusOpened = FansChallengeManager.CurrentStatus;

        switch (statusOpened)
        {
            case FansChallengeData.Status.Wait:
                StateWait();
                break;
            case FansChallengeData.Status.Active:
                StateActive();
                break;
            case FansChallengeData.Status.Processing:
                StateProcessing();
                break;
            case FansChallengeData.Status.Ended:
                StateEnd();
                break;
            default:
                // If there is no current challenge, end
                StateEnd();
                break;
        }

        // Removes one loading entry, matching the one Update adds before it requests a refresh.
        MenuNavigationManager.Instance.removeLoading();
    }

    void StateWait()
    {
        // Before the start, the timer counts down to the challenge start if a challenge is known
        // and is cleared otherwise. Cards are shown but cannot be clicked.
        ToPanel(Panel.Tournament);

        if (FansChallengeManager.CurrentChallenge != null)
        {
            SetTimer(timer_soon, FansChallengeManager.CurrentChallenge.GetChallengeStart());
        }
        else
        {
            SetTimer();
        }

        for (int i = 0; i < factionCards.Length; i++)
        {
            factionCards[i].ButtonInteractable(false);
        }

        // Cards and bikes are filled only once the manager has loaded factions.
        if (FansChallengeManager.Singleton.factions != null && FansChallengeManager.Singleton.factions.Length > 0)
        {
            SetFactionCards();
        }

        btnPlay.gameObject.SetActive(false);

        panelVictory.SetActive(false);

        btnRewards.gameObject.SetActive(false);

        btnRedeemReward.gameObject.SetActive(false);

        ActivateFactionPoints(false);

        panelTournament.SetActive(true);
    }

    void StateActive()
    {
        // FactionSelection 0 means no faction has been chosen yet, so the tournament panel opens
        // with clickable cards. A value of 1 or 2 means the player joined the faction at index
        // selection-1, so the race panel opens.
        SetFactionCards();

        if (FansChallengeManager.FactionSelection == 0)
        {
            ToPanel(Panel.Tournament);

            for (int i = 0; i < factionCards.Length; i++)
            {
                factionCards[i].ButtonInteractable(true);
            }

            btnPlay.gameObject.SetActive(false);

            ActivateFactionPoints(false);

            // Moves the selector onto the tournament item flagged as the active challenge.
            SetSelector();
        }
        else
        {
            ToPanel(Panel.Race);

            for (int i = 0; i < factionCards.Length; i++)
            {
                factionCards[i].ButtonInteractable(false);
            }

            // The opponent is the other of the two factions. Selection 2 shows Factions[0], and
            // any other selection shows Factions[1]. For example, selection 1 shows
            // Factions[1].points.
            opponentFacctionPoints.text = FansChallengeManager.Factions[FansChallengeManager.FactionSelection == 2 ? 0 : 1].points.ToString();
            // The player's own points and rank stay blank until the leaderboard reply fills them
            // in.
            yourFacctionPoints.text = string.Empty;
            yourPosition.text = string.Empty;

            // Requests a single entry around the player in the "fans_challenge" statistic, which
            // is the player's own row.
            GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest
            {
                StatisticName = "fans_challenge",
                MaxResultsCount = 1
            };

            PlayFabClientAPI.GetLeaderboardAroundPlayer(request, OnInitLeaderBoard, OnCloudInitFail);

            void OnInitLeaderBoard(GetLeaderboardAroundPlayerResult result)
            {
                // PlayFab leaderboard positions are zero-based, so 1 is added for display:
                // Position 0 is shown as 1.
                yourPosition.text = LocalizedString.GetText("lbl_position") + " " + (result.Leaderboard[0].Position + 1).ToString();
                yourFacctionPoints.text = result.Leaderboard[0].StatValue.ToString();
            }

            // On failure the error is only logged, and the player's points and position stay
            // empty.
            void OnCloudInitFail(PlayFabError error)
            {
                Debug.LogError("Error calling GetLeaderboardAroundPlayer in Cloud Script:\n" + error.ErrorMessage);
            }

            SetFactionPoints();

            btnPlay.gameObject.SetActive(true);

            // The cost of later races is paid in EN. It is read again from the manager when Play
            // is pressed.
            SetRaceCost(FansChallengeManager.GetChallengeCost(), CurrencyType.EN);
        }

        // Both branches end by showing the end countdown and the rewards button. The redeem button
        // stays hidden while the challenge is active.
        SetTimer(timer_end, FansChallengeManager.CurrentChallenge.GetChallengeEnd());

        btnRewards.gameObject.SetActive(true);

        btnRedeemReward.gameObject.SetActive(false);
    }

    void StateProcessing()
    {
        // A player who joined a faction stays on the race panel and everyone else sees the
        // tournament panel. Both get the processing label and countdown, with play, points and
        // rewards hidden.
        if (FansChallengeManager.FactionSelection != 0)
        {
            ToPanel(Panel.Race);
        }
        else
        {
            ToPanel(Panel.Tournament);
        }

        SetTimer(timer_until, FansChallengeManager.CurrentChallenge.GetChallengeProcessed());

        SetInfoLbl("lbl_processing_data");

        SetFactionCards();

        for (int i = 0; i < factionCards.Length; i++)
        {
            factionCards[i].ButtonInteractable(false);
        }

        btnPlay.gameObject.SetActive(false);

        ActivateFactionPoints(false);

        btnRewards.gameObject.SetActive(false);

        btnRedeemReward.gameObject.SetActive(false);

        btnPlay.gameObject.SetActive(false);
    }

    void StateEnd()
    {
        SetFactionCards();

        // The victory panel opens only for a player who joined a faction and has not redeemed yet.
        // Everyone else gets the tournament panel.
        bool notRedeemedYet = (!FansChallengeManager.Singleton.redeemed)
                              && (FansChallengeManager.FactionSelection > 0);

        if (notRedeemedYet)
        {
            ToPanel(Panel.Victory);

            FactionCardData maxPointsFaction = null;

            // The winner search uses a strict less-than, so on tied points the earlier faction
            // keeps the win. For example, points 150 and 150 pick factions[0], while 90 and 150
            // pick factions[1].
            for (int i = 0; i < FansChallengeManager.Singleton.factions.Length; i++)
            {
                if (maxPointsFaction == null || maxPointsFaction.points < FansChallengeManager.Singleton.factions[i].points)
                {
                    maxPointsFaction = FansChallengeManager.Singleton.factions[i];
                }
            }

            // FactionSelection is 1-based and card indices are 0-based, so selection 2 becomes
            // index 1.
            int playerFactionIndex = (FansChallengeManager.FactionSelection - 1);

            txtWinner.text = maxPointsFaction.name + " " + LocalizedString.GetText(lbl_won) + "!";

            for (int i = 0; i < FansChallengeManager.Singleton.factions.Length; i++)
            {
                // Each victory card gets its faction plus two flags: whether it is the player's
                // faction and whether it is the winner. victoryFactionCards needs one entry per
                // faction.
                victoryFactionCards[i].SetCard(FansChallengeManager.Singleton.factions[i], playerFactionIndex == i, FansChallengeManager.Singleton.factions[i] == maxPointsFaction);
                factionCards[i].ButtonInteractable(false);
            }

            SetBikesEnd(maxPointsFaction.id);
        }
        else
        {
            ToPanel(Panel.Tournament);
        }

        // Runs in both branches, so final points also show on the tournament cards when both
        // scores are non-negative.
        SetFactionPoints();

        btnPlay.gameObject.SetActive(false);

        btnRewards.gameObject.SetActive(true);

        // Uses the same condition that opened the victory panel, so the redeem button appears
        // exactly when that panel was chosen.
        btnRedeemReward.gameObject.SetActive(notRedeemedYet);

        SetTimer();
    }

    #region Panel Methods

    /// <summary>
    /// Activates only p's GameObject and deactivates the rest, then runs p's setup callback, so the
    /// callback always runs with its panel already visible.
    /// </summary>
    void ToPanel(Panel p)
    {
        foreach (var panel in panelGoDict)
        {
            panel.Value.SetActive(panel.Key == p);
        }

        if (panelActDict.ContainsKey(p))
            panelActDict[p].Invoke();
    }

    void SetPanelTournament()
    { }

    /// <summary>
    /// selectionFactionCards needs one entry per faction in FansChallengeManager.Factions.
    /// </summary>
    void SetPanelSelection()
    {
        for (int i = 0; i < FansChallengeManager.Factions.Length; i++)
        {
            selectionFactionCards[i].SetCard(FansChallengeManager.Factions[i]);
            selectionFactionCards[i].ButtonInteractable(true);
        }
    }

    /// <summary>
    /// Shows the camera texture for the chosen faction (selection 1 uses raceCams[0]), then the
    /// bikes, the race label and the player's faction card.
    /// </summary>
    void SetPanelRace()
    {
        if (FansChallengeManager.FactionSelection != 0)
        {
            imgCam.texture = raceCams[FansChallengeManager.FactionSelection - 1];
        }

        SetBikes();

        SetInfoLbl(lbl_race_faction);

        raceFactionCard.SetCard(FansChallengeManager.Factions[FansChallengeManager.FactionSelection - 1]);
    }

    void SetPanelRewards()
    { }

    void SetPanelVictory() { }

    #endregion

    /// <summary>
    /// Each bike is rebuilt for its faction's id, and the callback passed to Change sets the idle
    /// menu triggers. bike is declared inside the loop, so each callback captures its own bike.
    /// </summary>
    void SetBikes()
    {
        for (int i = 0; i < FansChallengeManager.Singleton.factions.Length; i++)
        {
            BikeBuilder bike = factionBikes[i];
            bike.gameObject.SetActive(true);
            bike.Change(FansChallengeManager.Singleton.factions[i].id, () =>
            {
                bike.AnimatorBike.SetTrigger("menu");
                bike.AnimatorRider.SetTrigger("crossedArms");
            }, false);
        }
    }

    void SetBikesEnd(string factionVictory)
    {
        for (int i = 0; i < FansChallengeManager.Singleton.factions.Length; i++)
        {
            BikeBuilder bike = factionBikes[i];
            bike.gameObject.SetActive(true);
            // j copies i because a C# for-loop variable is shared by all iterations. Without the
            // copy, each callback would read i after the loop finished, one past the last faction.
            int j = i;
            bike.Change(FansChallengeManager.Singleton.factions[i].id, () =>
            {
                // Faction ids are compared with factionVictory, so victory is true on rider and
                // bike only for the winning faction. Both animators also get the raceEnd trigger
                // and loop set to true.
                bike.AnimatorRider.SetBool("victory", FansChallengeManager.Singleton.factions[j].id == factionVictory);
                bike.AnimatorRider.SetTrigger("raceEnd");
                bike.AnimatorRider.SetBool("loop", true);
                bike.AnimatorBike.SetBool("victory", FansChallengeManager.Singleton.factions[j].id == factionVictory);
                bike.AnimatorBike.SetTrigger("raceEnd");
                bike.AnimatorBike.SetBool("loop", true);
            }, false);
        }
    }

    /// <summary>
    /// Bikes are refreshed first, then each faction's data goes into the tournament card with the
    /// same index.
    /// </summary>
    void SetFactionCards()
    {
        SetBikes();

        for (int i = 0; i < FansChallengeManager.Singleton.factions.Length; i++)
        {
            factionCards[i].SetCard(FansChallengeManager.Singleton.factions[i]);
        }
    }

    void SetInfoLbl(string localizedLbl)
    {
        infoTextLbl.RefreshText(localizedLbl);
        infoTextLbl.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears each faction's bike and blanks the card at the same index.
    /// </summary>
    void ClearFactionCards()
    {
        for (int i = 0; i < FansChallengeManager.Singleton.factions.Length; i++)
        {
            factionBikes[i].Clear();
            factionCards[i].SetCard(String.Empty, String.Empty, String.Empty);
        }
    }

    /// <summary>
    /// If either faction score is negative, points are hidden on every card. Otherwise each card
    /// shows Factions[i].points, so factionCards must not have more entries than Factions.
    /// </summary>
    void SetFactionPoints()
    {
        if (FansChallengeManager.Faction1Score < 0 || FansChallengeManager.Faction2Score < 0)
        {
            ActivateFactionPoints(false);
        }
        else
        {
            for (int i = 0; i < factionCards.Length; i++)
            {
                factionCards[i].SetPoints(FansChallengeManager.Factions[i].points);
            }

            ActivateFactionPoints(true);
        }

    }

    void ActivateFactionPoints(bool active)
    {
        for (int i = 0; i < factionCards.Length; i++)
        {
            factionCards[i].ActivatePoints(active);
        }
    }

    /// <summary>
    /// A selection of 0 highlights no card.
    /// </summary>
    void FactionSelection(int selection)
    {
        for (int i = 0; i < factionCards.Length; i++)
        {
            // Each card is highlighted when its own faction (index + 1) is the chosen one.
            factionCards[i].SetSelection(selection == i + 1);
        }
    }

    /// <summary>
    /// Every timer text gets the countdown to t, which is treated as UTC. The prefix key is set,
    /// and its label shown, only for timers that have a matching infoTimerText entry.
    /// </summary>
    void SetTimer(string prefix, DateTime t)
    {
        for (int i = 0; i < infoTimer.Length; i++)
        {
            infoTimer[i].text = UtilClass.GetTimerUTCTo(t, false, UtilClass.TimerFormat.Default);
            if (i < infoTimerText.Length)
            {
                infoTimerText[i].loc_Text = prefix;
                infoTimerText[i].gameObject.SetActive(true);
            }

        }
    }

    /// <summary>
    /// Clears every timer text and hides the matching labels, for states with nothing to count down
    /// to.
    /// </summary>
    void SetTimer()
    {
        for (int i = 0; i < infoTimer.Length; i++)
        {
            infoTimer[i].text = string.Empty;
            if (i < infoTimerText.Length) infoTimerText[i].gameObject.SetActive(false);
        }
    }

    void SetRaceCost(int cost, CurrencyType currencyType)
    {
        // For example, a cost of 50 is shown as "- 50".
        playPrice.text = "- " + cost;
        playCurrency.sprite = UtilClass.GetCurrencySprite(currencyType);
    }

    /// <summary>
    /// Shows the selector and hides the back button. The selector is placed at the first tournament
    /// item whose activeChallenge is set, or at the world origin if no item has it.
    /// </summary>
    void SetSelector()
    {
        selector.SetActive(true);
        btnBack.SetActive(false);

        Vector3 selectedPos = Vector3.zero;

        for (int i = 0; i < fansChallengeTournamentHandler.items.Length; i++)
        {
            if (fansChallengeTournamentHandler.items[i].activeChallenge)
            {
                selectedPos = fansChallengeTournamentHandler.items[i].gameObject.transform.position;
                break;
            }
        }

        selector.transform.position = selectedPos;
    }

    /// <summary>
    /// Steps back within this screen before leaving it. While active: Selection goes to Tournament,
    /// a joined player on any other non-race panel goes to Race, and otherwise the menu navigates
    /// back. While processing, the home panel is Race for a joined player and Tournament otherwise;
    /// if already there, the menu navigates back, else it goes home. In other statuses Tournament
    /// is the home panel.
    /// </summary>
    public void BtnBack()
    {
        if (FansChallengeManager.CurrentStatus == FansChallengeData.Status.Active)
        {
            if (CurrentPanel == Panel.Selection)
            {
                ToPanel(Panel.Tournament);
            }
            else if (FansChallengeManager.FactionSelection != 0 && CurrentPanel != Panel.Race)
            {
                ToPanel(Panel.Race);
            }
            else
            {
                MenuNavigationManager.Instance.Back();
            }
        }
        else if (FansChallengeManager.CurrentStatus == FansChallengeData.Status.Processing)
        {
            if (FansChallengeManager.FactionSelection != 0)
            {
                if (CurrentPanel == Panel.Race)
                {
                    MenuNavigationManager.Instance.Back();
                }
                else
                {
                    ToPanel(Panel.Race);
                }
            }
            else
            {
                if (CurrentPanel == Panel.Tournament)
                {
                    MenuNavigationManager.Instance.Back();
                }
                else
                {
                    ToPanel(Panel.Tournament);
                }
            }
        }
        else
        {
            if (CurrentPanel != Panel.Tournament)
            {
                ToPanel(Panel.Tournament);
            }
            else
            {
                MenuNavigationManager.Instance.Back();
            }
        }
    }

    public void BtnTournament()
    {
        ToPanel(Panel.Tournament);
    }

    public void BtnToRewards()
    {
        ToPanel(Panel.Rewards);
    }

    public void BtnToFansChallenge()
    {
        if (FansChallengeManager.FactionSelection > 0)
        {
            ToPanel(Panel.Race);
        }
        else
        {
            ToPanel(Panel.Selection);
        }
    }

    public void BtnToVictoryScreen()
    {
        ToPanel(Panel.Victory);
    }

    /// <summary>
    /// A faction can be chosen only once, because any nonzero selection returns early. f uses the
    /// same 1-based numbering as FactionSelection. StateActive then redraws for the joined state
    /// and BtnFirstRace starts the first race.
    /// </summary>
    public void BtnFaction(int f)
    {
        Debug.Log("[FANS CHALLENGE HANDLER] Faction selection: " + FansChallengeManager.FactionSelection);
        if (FansChallengeManager.FactionSelection != 0)
        {
            return;
        }

        FansChallengeManager.SetFactionSelection(f);
        StateActive();
        BtnFirstRace();
    }

    /// <summary>
    /// Sets the selection back to 0, the no-faction value. The screen is not redrawn here.
    /// </summary>
    public void BtnFactionCancel()
    {
        FansChallengeManager.SetFactionSelection(0);
    }

    /// <summary>
    /// Matchmaking is requested with the current cost. If money is short, the popup gets the
    /// shortfall: a cost of 50 with 20 owned gives 30.
    /// </summary>
    public void BtnRace()
    {
        if (PlayerData.HasMoney(CurrencyType.EN, FansChallengeManager.GetChallengeCost()))
        {
            MultiplayerManager.MatchmakingRequest(RaceType.fans, CurrencyType.EN, FansChallengeManager.GetChallengeCost());
        }
        else
        {
            PopupInappHandler.NotEnoughMoney(CurrencyType.EN, FansChallengeManager.GetChallengeCost() - PlayerData.OwnedMoney(CurrencyType.EN));
        }
    }

    /// <summary>
    /// Queues the first race at cost 0 and schedules two notifications. Delays are in seconds, as
    /// the TotalSeconds computation shows, so 604800 is seven days. The end notice fires three
    /// hours after the challenge ends: ending in 7200 seconds gives 7200 + 10800 = 18000.
    /// </summary>
    public void BtnFirstRace()
    {
        LocalNotificationManager.SetLocalNotification("lbl_fans_challenge_on_notification", 604800);
        int endNoticeDelay = (int)((FansChallengeManager.CurrentChallenge.GetChallengeEnd() - DateTime.UtcNow).TotalSeconds) + 3 * 3600;
        LocalNotificationManager.SetLocalNotification("lbl_fans_challenge_end_notification", endNoticeDelay);
        MultiplayerManager.MatchmakingRequest(RaceType.fans, CurrencyType.EN, 0);
    }

    /// <summary>
    /// Calls the "EndFCTournament" cloud script with the current challenge id. The loading entry
    /// added here is removed in both the success and the error callbacks.
    /// </summary>
    public void BtnRedeemReward()
    {
        Debug.Log("[FANS CHALLENGE HANDLER] EndFCTournament request...");
        MenuNavigationManager.Instance.addLoading();
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "EndFCTournament",
            FunctionParameter = new { fcid = FansChallengeManager.CurrentChallenge.challengeId },
            RevisionSelection = CloudScriptRevisionOption.Latest
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            Debug.Log("[FANS CHALLENGE HANDLER] EndFCTournament result!");
            if (result.FunctionResult != null)
            {
                // FunctionResult is turned into a string and parsed as a JSON array. Its first
                // element carries res and, on OK, t_rew_type and t_rewq.
                JsonArray resultArray = result.FunctionResult.ToString().DeserializeObject<JsonArray>();
                JsonObject resultObject = resultArray[0] as JsonObject;

                // redeemed is set for any non-null result before res is checked, so both OK and KO
                // mark the reward as handled.
                FansChallengeManager.Singleton.redeemed = true;

                if (resultObject["res"].ToString() == "OK")
                {
                    // t_rew_type must name a CurrencyType member, and t_rewq must be an integer
                    // amount.
                    CurrencyType totalRewardCT = (CurrencyType)Enum.Parse(typeof(CurrencyType), resultObject["t_rew_type"].ToString());
                    int totalReward = int.Parse(resultObject["t_rewq"].ToString());

                    PopUpHandler.ActivatePopup("lbl_fans_redeem_title",
                        "+" + totalReward + " " + LocalizedString.GetText("lbl_fans_redeem_text"),
                        UtilClass.GetCurrencySpriteReward(totalRewardCT, totalReward), "lbl_collect",
                               () =>
                               {
                                   PlayerData.updateMoney();
                               });
                }
                else if (resultObject["res"].ToString() == "KO")
                {
                    // KO shows the already-redeemed popup.
                    PopUpHandler.ActivatePopup("lbl_fans_redeemed_title", "lbl_fans_redeemed_text", null, "lbl_ok", null, String.Empty, null);
                }
            }
            MenuNavigationManager.Instance.removeLoading();
            // After any reply the screen returns to the tournament panel. The error callback only
            // removes loading, leaving the panel and redeemed unchanged.
            BtnTournament();
        }, error =>
        {
            MenuNavigationManager.Instance.removeLoading();
        });
    }

    void GotoShop()
    {
        // The landing page is set before navigating, so the shop opens on its Energy page.
        StoreHandler.landingPage = StoreHandler.StorePage.Energy;
        MenuNavigationManager.Instance.Goto("shop", navPosition.shop);
    }

    void StartVideo()
    {
        AdvManager.Instance.ShowADV(AdWatched, AdNotWatched);
    }

    /// <summary>
    /// After a watched ad, the navigation list is copied into NavigationDataManager and a fans race
    /// is queued at cost 0. Both ad callbacks call RewardedVideo.
    /// </summary>
    void AdWatched()
    {
        AdvManager.Instance.RewardedVideo();
        NavigationDataManager.ListaDiNavigazione = NavigationController.Instance.ListaDiNavigazione;
        MultiplayerManager.MatchmakingRequest(RaceType.fans, CurrencyType.EN, 0);
    }

    void AdNotWatched()
    {
        AdvManager.Instance.RewardedVideo();
    }
}
