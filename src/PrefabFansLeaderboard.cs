/*
 * Holds the position, name and score texts and the selector image of one leaderboard row.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabFansLeaderboard : MonoBehaviour
{
    public Text posText;
	public Text nameText;
	public Text scoreText;
	public Image selector;
}
