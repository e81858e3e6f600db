/*
 * Holds the name, amount and currency icon of one reward row, which FansChallengeRewardHandler
 * fills in.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabFansReward : MonoBehaviour
{
	public Text nameText;
	public Text rewText;
	public Image rewTypeImage;
}
