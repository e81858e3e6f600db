/*
 * Each time the panel is enabled, it loads a reward-row prefab from Resources, rebuilds one row
 * per FanRewardData entry under rewardsParent and sizes the parent to fit. Unless the challenge
 * status is Wait, it then asks both leaderboards for the fans_challenge stat, one for the top
 * entries and one around the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FansChallengeRewardHandler : MonoBehaviour
{
	public LeaderboardHandler leaderboardTop;
	public LeaderboardHandler leaderboardPlayer;
	public RectTransform rewardsParent;
	GameObject prefabReward;
	List<GameObject> rewardGoList;
	string leaderboardStat = "fans_challenge";

	void OnEnable()
	{
        prefabReward = Resources.Load<GameObject>("Prefab/FansChallenge/prefabFansReward");
		// Clearing before populating stops rows from piling up each time the panel is enabled
		// again.
		ClearRewards();
		PopulateRewards();

        if (FansChallengeManager.CurrentStatus != FansChallengeData.Status.Wait)
        {
            leaderboardTop.Get(LeaderboardType.Top, leaderboardStat, 10);
            leaderboardPlayer.Get(LeaderboardType.Player, leaderboardStat, 10);
        }
	}

	void ClearRewards()
	{
		//Do nothing if no reward was yet instantiated
		for (int i=rewardsParent.childCount-1; i>=0; i--)
			Destroy(rewardsParent.GetChild(i).gameObject);
	}

	void PopulateRewards()
	{
		RectTransform rtReward = null;
		rewardGoList = new List<GameObject>();

		foreach (KeyValuePair<string, FanRewardData> reward in FanRewardData.objectList)
		{
			rtReward = Instantiate(prefabReward).GetComponent<RectTransform>();
			rtReward.SetParent(rewardsParent.transform, false);
			rewardGoList.Add(rtReward.gameObject);

			PrefabFansReward prefab = rtReward.transform.GetComponent<PrefabFansReward>();

			prefab.nameText.text = reward.Value.name;
			prefab.rewText.text = "+" + reward.Value.rew;
			prefab.rewTypeImage.sprite = UtilClass.GetCurrencySprite(reward.Value.rewType);
		}

		// Height is row height times row count plus spacing between rows: 4 rows of 80 with
		// spacing 10 give 350. With no rewards rtReward stays null and the size is left alone.
		if (rtReward) rewardsParent.sizeDelta = new Vector2(rewardsParent.sizeDelta.x, rtReward.sizeDelta.y * FanRewardData.objectList.Count + rewardsParent.GetComponent<VerticalLayoutGroup>().spacing * (FanRewardData.objectList.Count - 1));
	}
}
