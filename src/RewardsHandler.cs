using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.Json;

/// <summary>
/// Daily login reward panel ("rewards"). The server's CheckIn grants the reward of the day; OpenFromServer
/// shows the panel over the paddock on that day's reward. Opened from the paddock button (navigation) it shows
/// the next day.
/// </summary>
public class RewardsHandler : MonoBehaviour
{
    public static RewardsHandler Instance;

    /// <summary>The panel was opened by the server's check-in (a reward was just given).</summary>
    public bool openFromServer;
    /// <summary>Index of the day shown (row of the title data "DailyRewards").</summary>
    public int currentIndex;

    public Text lbl_day;
    public Text lbl_reward;
    public Image img_reward;
    public Button btnCollect;

    class DailyRewardRow
    {
        public int id;
        public int rew;
        public string rewType;
    }

    static List<DailyRewardRow> rewards;

    void Awake()
    {
        Instance = this;
        btnCollect.onClick.AddListener(CollectClick);
    }

    void OnEnable()
    {
        Refresh();
    }

    public void OpenFromServer(DailyBonusParsed dailyBonus)
    {
        Debug.Log("[REWARDS HANDLER] Daily reward " + dailyBonus.id + ", login streak " + dailyBonus.LoginStreak);
        openFromServer = true;
        currentIndex = int.Parse(dailyBonus.id);
        // Over the paddock, which waits for it to close before its own offers (PaddockHandler.checkOfferPopUpShow).
        gameObject.SetActive(true);
        Refresh();
    }

    void Refresh()
    {
        lbl_day.text = LocalizedString.GetText("lbl_day") + " " + (currentIndex + 1);
        lbl_reward.text = string.Empty;

        if (rewards == null)
        {
            PlayfabManager.Instance.LoadTitleData("DailyRewards", data =>
            {
                if (data.ContainsKey("DailyRewards"))
                {
                    rewards = PlayFabSimpleJson.DeserializeObject<List<DailyRewardRow>>(data["DailyRewards"]);
                    ShowReward();
                }
            });
        }
        else
        {
            ShowReward();
        }
    }

    void ShowReward()
    {
        if (rewards.Count == 0)
        {
            return;
        }
        DailyRewardRow row = rewards[currentIndex % rewards.Count];
        lbl_reward.text = "+" + row.rew;
        img_reward.sprite = UtilClass.GetCurrencySprite(UtilClass.GetCurrencyTypeFromString(row.rewType));
    }

    /// <summary>
    /// Closes the panel; after a check-in the wallet is read again to show the reward.
    /// </summary>
    public void CollectClick()
    {
        AudioManager.playEffect("Click_collect");
        if (openFromServer)
        {
            openFromServer = false;
            PlayerData.updateMoney();
        }

        if (NavigationController.Instance.getPosition() == navPosition.rewards)
        {
            MenuNavigationManager.Instance.Back();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
