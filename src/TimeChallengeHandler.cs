/*
 * Drives the paddock's time challenge panel from TimeChallengeManager.CurrentChallenge. When the
 * panel is enabled, it shows the paddock view, and Init picks which panels to show from the
 * challenge status and stores that status in statusOpen. For an active challenge, Init also places
 * the rider model, fills the rider card, play button and reward, and requests the player, top and
 * friends leaderboards. Update redraws the countdown on every frame and asks PaddockHandler to
 * refresh once the manager's status differs from statusOpen. BtnRace takes the entry fee, stores
 * the challenge in CoreGameplayData and loads the Loading scene.
 */
using SA.Facebook;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TimeChallengeHandler : MonoBehaviour
{
    /// <summary>
    /// Best time of the time challenge top leaderboard, formatted for display.
    /// </summary>
    public static string timeToBeat;

    [Header("References")]
    public Text[] infoTimer;
    public UITextLocalized[] infoTimerText;
    public GameObject timeChallengePanelPlay;
    public GameObject timeChallengePanelTimer;
    public GameObject paddockTime;
    public BikeBuilder bike;
    public Text btnPlayPrice;
    public Button btnPlay;
    public Image btnPlayCurrency;
    public Image btnRewImg;
    public Text lblRewPrizeText;
    public Text lblRiderName;
    public Image imgRiderNumber;
    public Text lblRiderLvl;
    public GameObject leaderbordsPanel;
    public GameObject btnLoginFB;
    public GameObject btnShare;
    public LeaderboardHandler leaderboardPlayer;
    public LeaderboardHandler leaderboardTop;
    public LeaderboardHandler leaderboardFriends;
    public GameObject pnlTimeOppLoading;
    public Text pnlTimeOppTime;

    [Header("Localized texts labels")]
    public string timer_soon = "timer_soon";
    public string timer_end = "timer_end";
    public string lbl_time_over = "lbl_time_over";

    /// <summary>
    /// The status seen when Init last ran; only Init changes it.
    /// </summary>
    private TimeChallengeData.Status statusOpen;

    /// <summary>
    /// Rider positions for a tall screen and for a 4:3 screen; SetRiderModel blends between them by
    /// aspect ratio.
    /// </summary>
    Vector3 riderPos4_3 = new Vector3(-1.22f, -0.25f, -0.5f);
    Vector3 riderPosX = new Vector3(-1.8f, -0.3f, -0.5f);

    #region Builtin methods.

    private void OnEnable()
    {
        paddockTime.SetActive(true);
        Init();
    }

    private void OnDisable()
    {
        if (paddockTime)
        {
            paddockTime.SetActive(false);
        }
        // Re-initializes the manager whenever this panel is closed.
        Singleton<TimeChallengeManager>.Instance.Init();
    }

    private void Update()
    {
        if (TimeChallengeManager.CurrentChallenge != null)
        {
            // Because statusOpen changes only in Init, this branch runs on every frame from the
            // moment the status changes until Init runs again.
            if (statusOpen != TimeChallengeManager.CurrentStatus)
            {
                MenuNavigationManager.Instance.addLoading();
                PaddockHandler.Instance.RefreshTimeChallenge();
            }

            // Count down to start or end.
            TimeChallengeData challenge = TimeChallengeManager.CurrentChallenge;
            switch (TimeChallengeManager.CurrentStatus)
            {
                case TimeChallengeData.Status.New:
                    SetTimer(timer_soon, challenge.GetChallengeStart());
                    break;
                case TimeChallengeData.Status.Active:
                    SetTimer(timer_end, challenge.GetChallengeEnd());
                    break;
                default:
                    SetTimer(lbl_time_over);
                    break;
            }
        }
    }

    #endregion Builtin methods.

    #region My methods.

    /// <summary>
    /// Initializes this component for use.
    /// </summary>
    private void Init()
    {
        // Update all UI depending of status;
        TimeChallengeData challenge = TimeChallengeManager.CurrentChallenge;
        if (challenge != null)
        {
            // When there is no challenge, statusOpen keeps its earlier value.
            statusOpen = challenge.ChallengeStatus;
        }

        // Debug status.
        if (challenge != null)
        {
            Debug.Log($"[TIME CHALLENGE HANDLER] Challenge on GMT '{DateTime.UtcNow}' '{challenge.id}' status: '{statusOpen}'.");
        }
        else
        {
            Debug.Log("[TIME CHALLENGE HANDLER] No active fans challenge and no next fans challenge was found.");
        }

        if (challenge != null)
        {
            switch (statusOpen)
            {
                case TimeChallengeData.Status.New:
                    {
                        timeChallengePanelPlay.SetActive(false);
                        timeChallengePanelTimer.SetActive(true);
                    }
                    break;
                case TimeChallengeData.Status.Active:
                    {
                        timeChallengePanelPlay.SetActive(true);
                        timeChallengePanelTimer.SetActive(false);
                        SetRiderModel(TimeChallengeManager.CurrentChallenge.bikeData.ID);
                        SetRiderCard(TimeChallengeManager.CurrentChallenge);
                        SetBtnPlay(TimeChallengeManager.CurrentChallenge, true);
                        SetRewardUI(TimeChallengeManager.CurrentChallenge);

                        // Player.
                        leaderboardPlayer.Get(LeaderboardType.Player, TimeChallengeManager.leaderboardStatisticName, 10, null, FloatToTimeUI);

                        // Top
                        leaderboardTop.Get(LeaderboardType.Top, TimeChallengeManager.leaderboardStatisticName,
                            10, (Dictionary<string, LeaderboardData> results) =>
                            {
                                // Scores are stored as negative milliseconds (FloatToTimeUI
                                // divides by -1000), so the highest score is the fastest time. For
                                // example, -61000 beats -65000.
                                int bestScore = int.MinValue;
                                foreach (var kvp in results)
                                {
                                    if (kvp.Value.score > bestScore)
                                    {
                                        bestScore = kvp.Value.score;
                                        // The label is rewritten each time a higher score turns
                                        // up, so it ends on the best score. Empty results leave
                                        // both the label and the loading panel unchanged.
                                        timeToBeat = FloatToTimeUI(bestScore.ToString());

                                        // Update UI
                                        if (pnlTimeOppTime != null)
                                        {
                                            pnlTimeOppTime.text = $"{LocalizedString.GetText("lbl_timechallenge_timetobeat") } {timeToBeat}";
                                        }
                                        if (pnlTimeOppLoading != null)
                                        {
                                            pnlTimeOppLoading.SetActive(false);
                                        }
                                    }
                                }
                            }, FloatToTimeUI);

                        // Friends.
                        if (!SA_FB.IsLoggedIn)
                        {
                            btnLoginFB.SetActive(true);
                            btnShare.SetActive(false);
                            leaderboardFriends.Clear();
                        }
                        else
                        {
                            btnLoginFB.SetActive(false);
                            btnShare.SetActive(true);
                            leaderboardFriends.Get(LeaderboardType.Friends, TimeChallengeManager.leaderboardStatisticName, 10, null, FloatToTimeUI);
                        }
                    }
                    break;
                case TimeChallengeData.Status.Ended:
                    {
                        timeChallengePanelPlay.SetActive(false);
                        timeChallengePanelTimer.SetActive(false);
                    }
                    break;
                default:
                    {
                        Debug.LogError($"TODO: {statusOpen.ToString()}");
                    }
                    break;
            }
        }
        else
        {
            // With no challenge, both the play and timer panels stay hidden.
            timeChallengePanelPlay.SetActive(false);
            timeChallengePanelTimer.SetActive(false);
        }
    }

    void SetRiderModel(string id)
    {
        // Maps the height-to-width ratio onto 0..1, and InverseLerp clamps values outside that
        // range. For example, 1080x1920 gives 0.5625, so t = (0.5625 - 0.4618) / 0.2882 ≈ 0.35,
        // and the rider sits about a third of the way from riderPosX toward riderPos4_3. A ratio
        // of 0.75 or more gives exactly riderPos4_3.
        float t = Mathf.InverseLerp(0.4618f, 0.75f, (float)Screen.height / (float)Screen.width);
        bike.transform.position = Vector3.Lerp(riderPosX, riderPos4_3, t);
        // Once the model has been swapped, both animators are sent to their "menu" state.
        bike.Change(id, () =>
        {
            bike.AnimatorBike.SetTrigger("menu");
            bike.AnimatorRider.SetTrigger("menu");
        }, false);
    }

    private void SetRiderCard(TimeChallengeData challenge)
    {
        lblRiderName.text = challenge.RiderName.ToUpper();
        // The shield sprite path is built from the rider number. Resources.Load returns null when
        // no sprite exists at that path.
        imgRiderNumber.sprite = Resources.Load<Sprite>("Img/Shields/" + challenge.RiderNum);

        lblRiderLvl.text = LocalizedString.GetText("lbl_bike_level") + " " + challenge.bikeData.bike_lvl.ToString();
    }

    private void SetBtnPlay(TimeChallengeData challenge, bool active)
    {
        btnPlayPrice.text = LocalizedString.GetText("lbl_entry_fee") + " " + challenge.cost.ToString();
        btnPlayCurrency.sprite = UtilClass.GetCurrencySpriteReward(challenge.costType, challenge.cost);
        btnPlay.interactable = active;
    }

    private void SetRewardUI(TimeChallengeData challenge)
    {
        if (challenge != null)
        {
            this.btnRewImg.sprite = UtilClass.GetCurrencySpriteReward(challenge.rewType, int.MaxValue);
            this.lblRewPrizeText.text = challenge.rew.ToString();
        }
    }

    /// <summary>
    /// Each timer text gets the countdown to t. Label indexes past the end of infoTimerText are
    /// skipped, so the two arrays may differ in length.
    /// </summary>
    private void SetTimer(string prefix, DateTime t)
    {
        for (int i = 0; i < infoTimer.Length; i++)
        {
            infoTimer[i].text = UtilClass.GetTimerUTCTo(t, false, UtilClass.TimerFormat.Default);
            if (i < infoTimerText.Length)
            {
                infoTimerText[i].RefreshText(prefix);
                infoTimerText[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Clears every time text. Labels are hidden when prefix is empty and shown with the prefix
    /// otherwise, as happens for lbl_time_over after the challenge ends.
    /// </summary>
    private void SetTimer(string prefix = "")
    {
        for (int i = 0; i < infoTimer.Length; i++)
        {
            infoTimer[i].text = string.Empty;
            if (i < infoTimerText.Length)
            {
                infoTimerText[i].RefreshText(prefix);
                infoTimerText[i].gameObject.SetActive(!string.IsNullOrEmpty(prefix));
            }
        }
    }

    /// <summary>
    /// Converts a leaderboard score string to a display time.
    /// </summary>
    /// <param name="score"></param>
    /// <returns></returns>
    public static string FloatToTimeUI(string score)
    {
        float t;
        if (float.TryParse(score, out t))
        {
            // Turns negative milliseconds into positive seconds; for example, "-65432" becomes
            // 65.432.
            t = t / -1000;
            return UtilClass.FloatTimeToString(t);
        }
        else
        {
            Debug.LogError($"[TIME CHALLENGE HANDLER] Value '{score}' did not parse.");
            // On parse failure, returns the key "lbl_dnf" itself rather than translated text.
            return "lbl_dnf";
        }
    }

    /// <summary>
    /// Displays the leaderboards panel.
    /// </summary>
    public void BtnToLeaderbords()
    {
        // Open leaderbord panel.
        leaderbordsPanel.SetActive(true);
    }

    /// <summary>
    /// Closes the leaderboards panel.
    /// </summary>
    public void BtnLeaderbordsBack()
    {
        // Close leaderbord panel.
        leaderbordsPanel.SetActive(false);
    }

    /// <summary>
    /// Places the player on a time challenge track.
    /// </summary>
    public void BtnRace()
    {
        // On a successful charge, sets the race type and challenge before loading the Loading
        // scene. If the player cannot pay, the popup gets the shortfall: a cost of 50 with 30
        // owned passes 20.
        if (PlayerData.useMoney(TimeChallengeManager.CurrentChallenge.cost, TimeChallengeManager.CurrentChallenge.costType, "none", string.Empty))
        {
            // Set race
            CoreGameplayData.CurrentRaceType = RaceType.time;
            CoreGameplayData.CurrentTimeChallengeRaceData = TimeChallengeManager.CurrentChallenge;

            SceneManager.LoadScene("Loading");
        }
        else
        {
            PopupInappHandler.NotEnoughMoney(TimeChallengeManager.CurrentChallenge.costType,
                TimeChallengeManager.CurrentChallenge.cost - PlayerData.OwnedMoney(TimeChallengeManager.CurrentChallenge.costType));
        }
    }
    #endregion My methods.
}
