/*
 * Runs the pre-race matchmaking screen. It shows the player's bike, downloads avatars for a list
 * of candidate opponents, cycles through their names and pictures for a random time, then reveals
 * the chosen opponent and their bike. For multiplayer races it then animates both stakes moving
 * into a reward pot before loading the "Loading" scene. The static RequestOpponents fills the
 * candidate list, either from a PlayFab leaderboard or from built-in names, and has to finish
 * before Start, because the flow reads matchmakingList at once. RequestRace and RequestRaceDummy
 * store the race sequence and race type in MultiplayerManager and CoreGameplayData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;
using System;

public class MatchmakingMenuHandler : MonoBehaviour
{
	[Header("PLAYER")]
	[SerializeField]
	private BikeBuilder playerBike;
	[SerializeField]
	private Image playerIcon;
	[SerializeField]
	private Text playerName;
	[SerializeField]
	private Text playerLevel;
	[Header("OPPONENT")]
	[SerializeField]
	private BikeBuilder oppBike;
	[SerializeField]
	private Image oppIcon;
	[SerializeField]
	private Text oppName;
	[SerializeField]
	private Text oppLevel;
	[SerializeField]
	private Image[] oppIconMatch;
	[Header("MONEY")]
	[SerializeField]
	private GUISlideIn infobarSlidein;
	[SerializeField]
	private Image playerMoney;
	[SerializeField]
	private Text playerMoneyText;
	[SerializeField]
	private Image oppMoney;
	[SerializeField]
	private Text oppMoneyText;
	[SerializeField]
	private Image[] reward;
	[SerializeField]
	private Text rewardText;

	[Header("MATCH MAKING")]
	[SerializeField]
	private Vector2 matchmakingTime = new Vector2(2f, 4f);

	private static string[] matchmakingListFAKE = new string[] 
	{
		"Guest-1C53052F070B3CF",
		"Liam Carver",
		"Noah Ferris",
		"Guest-F6CBDDB6B9A32F0E",
		"Owen Hartley",
		"Dylan Marsh",
		"Ryan Stokes",
		"Guest-96A22DCAC8C011CC",
		"Jack Fenton",
		"Guest-45A85518B5447691",
	};
	private static string[] avatarListFAKE = new string[] 
	{
		string.Empty,
	};
	/// <summary>
	/// Static, so RequestOpponents can fill it before this handler's Start runs.
	/// </summary>
	private static PlayerLeaderboardEntry[] matchmakingList;
	/// <summary>
	/// Avatars keyed by URL, each URL stored once; a non-empty URL whose download failed is stored
	/// with a null sprite.
	/// </summary>
	private Dictionary<string, Sprite> matchmakingListPics;
	private static Action<PlayFabError> ql;

	private static MultiplayerCategoryData CatData { get { return MultiplayerManager.Data; } }
	private static FansChallengeData FansData { get { return FansChallengeManager.CurrentChallenge; } }

	void Start()
	{
		StartCoroutine(MatchmakingFlow());
	}

	IEnumerator MatchmakingFlow()
	{
		infobarSlidein.ToZero();

		oppIcon.color = Color.clear;
		playerMoney.color = Color.clear;
		oppMoney.color = Color.clear;
		reward[0].color = Color.clear;

		oppName.text = "\n" + LocalizedString.GetText("lbl_matchmaking_search") + "...";
		playerName.text = PlayerData.Instance.name;
		playerIcon.sprite = PlayfabManager.ProfileIcon;
		
		playerBike.Change(PlayerData.Instance.EquippedBikeId, delegate {
			playerBike.AnimatorBike.SetTrigger("mirror");
			playerBike.AnimatorRider.SetTrigger("mirror");
		}, false);

		matchmakingListPics = new Dictionary<string, Sprite>();
		// Counter shared by all download callbacks; the wait loop below needs one increment per
		// candidate plus one for the chosen opponent.
		int finishedDownloads = 0;
		for (int i = 0; i < matchmakingList.Length ; i++)
		{
			StartCoroutine(DownloadImageFromUrl(matchmakingList[i].Profile.AvatarUrl, delegate(string url, Sprite avatar)
			{
				if(!string.IsNullOrEmpty(url) && !matchmakingListPics.ContainsKey(url))
				{
					matchmakingListPics.Add(url, avatar);
				}
				finishedDownloads++;
			}));
		}
		StartCoroutine(DownloadImageFromUrl(MultiplayerManager.OpponentImgURL, delegate(string url, Sprite avatar) 
		{
			if(!string.IsNullOrEmpty(url) && !matchmakingListPics.ContainsKey(url))
			{
				matchmakingListPics.Add(url, avatar);
			}
			finishedDownloads++;
		}));

		// wait for downloads
		int j = 0;
		// Each callback increments the counter whether or not its download succeeded, so with 10
		// candidates the loop waits for 11; meanwhile the dots cycle every half second.
		while(finishedDownloads < matchmakingList.Length + 1)
		{
			oppName.text = "\n" + LocalizedString.GetText("lbl_matchmaking_search") + UtilClass.StringIncremental(".", ref j, 1, 3);
			yield return CoroutineOptimization.WaitSeconds05;
		}

		// START ANIMATION
		float matchmakingTimer = UnityEngine.Random.Range(matchmakingTime.x, matchmakingTime.y);
		j = 0;
		float t = 0;
		while(matchmakingTimer > 0)
		{
			matchmakingTimer -= Time.deltaTime;

			t += Time.deltaTime;
			if(t >= 0.1f && matchmakingList.Length > 0)
			{
				t = 0;
				// Wraps so names repeat while time remains; with 10 candidates j runs 0 to 9 and
				// then back to 0.
				if(j >= matchmakingList.Length)
				{
					j = 0;
				}

				oppName.text = matchmakingList[j].Profile.DisplayName;
				oppIconMatch[0].sprite = oppIconMatch[1].sprite;
				if(!string.IsNullOrEmpty(matchmakingList[j].Profile.AvatarUrl) && !matchmakingListPics.ContainsKey(matchmakingList[j].Profile.AvatarUrl))
				{
					Debug.LogError(matchmakingList[j].Profile.AvatarUrl);
				}

				// An empty avatar URL falls back to the default icon; a non-empty one is looked up
				// among the downloaded avatars.
				oppIconMatch[1].sprite = !string.IsNullOrEmpty(matchmakingList[j].Profile.AvatarUrl) ? 
					matchmakingListPics[matchmakingList[j].Profile.AvatarUrl] : 
					PlayfabManager.ProfileDefaultIcon;
				j++;
			}
			// Both icons slide down at 800 units per second, with [1] sitting 80 units above [0].
			// At t = 0.1, [1] reaches 0, and there [0] restarts holding its sprite, so the
			// pictures scroll without a jump.
			oppIconMatch[0].transform.localPosition = new Vector3(0, -t * 800f, 0);
			oppIconMatch[1].transform.localPosition = new Vector3(0, -t * 800f + 80f, 0);
			yield return null;
		}

		// assign name, avatar & bike
		if(MultiplayerManager.OpponentName != PlayerData.Instance.name)
		{
			oppName.text = MultiplayerManager.OpponentName;
			oppIcon.sprite = !string.IsNullOrEmpty(MultiplayerManager.OpponentImgURL) ? 
				matchmakingListPics[MultiplayerManager.OpponentImgURL] : 
				PlayfabManager.ProfileDefaultIcon;
		}
		else
		{
			// When the opponent name equals the player's own, the first candidate's name replaces
			// it, also in MultiplayerManager, or "Guest" if the list is empty, and the default
			// icon is used.
			oppName.text = MultiplayerManager.OpponentName = matchmakingList.Length > 0 ? matchmakingList[0].Profile.DisplayName : "Guest";
			oppIcon.sprite = PlayfabManager.ProfileDefaultIcon;
		}

		MultiplayerManager.opponentImg = oppIcon.sprite;
		oppIcon.color = Color.white;

		// activate opponent bike last
		oppBike.Change(MultiplayerManager.OpponentBikeIdSkin, delegate {
			oppBike.AnimatorBike.SetTrigger("menu");
			oppBike.AnimatorRider.SetTrigger("menu");
		}, false);

		// calculate rewards
		GUISlideIn rewardSI = reward[0].GetComponent<GUISlideIn>();
		GUISlideIn playerMoneySI = playerMoney.GetComponent<GUISlideIn>();
		GUISlideIn oppMoneySI = oppMoney.GetComponent<GUISlideIn>();

		// Only multiplayer races show the bet animation; other race types go straight to the final
		// two-second wait.
		if(CoreGameplayData.CurrentRaceType == RaceType.multiplayer)
		{
			yield return CoroutineOptimization.WaitSeconds2;
			// ANIMATE BET
			infobarSlidein.SlideIn(delegate {
				StartCoroutine(FadeIn(playerMoney, 0.1f));
				StartCoroutine(FadeIn(oppMoney, 0.1f));
				oppMoneyText.text = CatData.bet.ToString();
				oppMoney.sprite = UtilClass.GetCurrencySpriteReward(CurrencyType.C1, CatData.bet);
				oppMoney.color = Color.white;
			}, true);

			// FX propear
			FxManager.SetCoinTarget(CurrencyType.C1, reward[0].transform);
			// ANIMATE MED
			int step = 0;
			// Five steps, step 0 to 4. With a bet of 1000 both stakes show 1000, 750, 500, 250, 0
			// while the reward shows 0, 500, 1000, 1500, 2000, ending at twice the bet. Integer
			// division means a bet of 1002 starts at 1000.
			while(step <= 4)
			{
				int rewardMoney = (int)(((CatData.bet) / 4) * step * 2f);
				int stakeMoney = (CatData.bet) / 4 * (4 - step);
				playerMoney.sprite = UtilClass.GetCurrencySpriteReward(CurrencyType.C1, stakeMoney);
				playerMoneyText.text = stakeMoney.ToString();
				oppMoney.sprite = UtilClass.GetCurrencySpriteReward(CurrencyType.C1, stakeMoney);
				oppMoneyText.text = stakeMoney.ToString();

				reward[0].sprite = UtilClass.GetCurrencySpriteReward(CurrencyType.C1, rewardMoney);
				// The reward image fades in at step 1, the first step whose reward can be above
				// zero.
				if(step == 1)
				{
					StartCoroutine(FadeIn(reward[0], 0.1f));
				}
				if(step > 0)
				{
					// Each step after the first drops coins from both stakes: the bet divided by
					// 100, clamped to 1..30, so a bet of 1000 drops 10 and a bet of 5000 drops 30.
					FxManager.DropCoins(CurrencyType.C1, Mathf.Clamp((CatData.bet) / 100, 1, 30), playerMoney.transform.position);
					FxManager.DropCoins(CurrencyType.C1, Mathf.Clamp((CatData.bet) / 100, 1, 30), oppMoney.transform.position);
				}
				rewardText.text = rewardMoney.ToString();
				rewardSI.SlideIn();
				playerMoneySI.SlideIn();
				oppMoneySI.SlideIn();

				yield return CoroutineOptimization.WaitSeconds05;
				step++;
			}
		}
		yield return CoroutineOptimization.WaitSeconds2;
		StartRace ();
	}

	IEnumerator FadeIn(Image img, float time)
	{
		// Lerps from transparent to white over time seconds of frame time, then sets white so the
		// last frame lands exactly on opaque.
		img.color = Color.clear;
		float t = 0;
		while(t < time)
		{
			t += Time.deltaTime;
			img.color = Color.Lerp(Color.clear, Color.white, t/time);
			yield return null;
		}
		img.color = Color.white;
	}

	public static void RequestOpponents(Action callback, bool dummy = false)
	{
		if(dummy)
		{
			// Dummy mode builds one entry per built-in name, with both display-name fields set,
			// and calls back synchronously.
			matchmakingList = new PlayerLeaderboardEntry[matchmakingListFAKE.Length];
			for (int j = 0; j < matchmakingList.Length; j++)
			{
				matchmakingList[j] = new PlayerLeaderboardEntry();
				matchmakingList[j].Profile = new PlayerProfileModel();
				matchmakingList[j].Profile.DisplayName = matchmakingList[j].DisplayName = matchmakingListFAKE[j];
				matchmakingList[j].Profile.AvatarUrl = avatarListFAKE != null && avatarListFAKE.Length > 0 ?
					avatarListFAKE[UnityEngine.Random.Range(0, avatarListFAKE.Length)] :
					string.Empty;
			}
			if(callback != null)
			{
				callback();
			}
		}
		else
		{
			// Asks PlayFab for up to 30 entries around the player on the "multiMatchWin"
			// statistic, including avatar URLs and display names.
			GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest 
			{
				StatisticName = "multiMatchWin",
				MaxResultsCount = 30, 
				ProfileConstraints = new PlayerProfileViewConstraints
				{
					ShowAvatarUrl = true,
					ShowDisplayName = true
				}
			};
			PlayFabClientAPI.GetLeaderboardAroundPlayer(request, delegate(GetLeaderboardAroundPlayerResult result)
			{
				// remove own player
				for (int i = 0; i < result.Leaderboard.Count; i++)
				{
					// Drops entries whose top-level or profile display name matches the player's
					// own name.
					if(result.Leaderboard[i].DisplayName == PlayerData.Instance.name
						|| result.Leaderboard[i].Profile.DisplayName == PlayerData.Instance.name)
					{
						result.Leaderboard.RemoveAt(i);
					}
				}

				// remove x opponents
				if(result.Leaderboard.Count > 10)
				{
					// Trims the list to 10 by random removals; with 25 entries left, 15 removals
					// leave 10.
					int matchmakingRemoveCount = result.Leaderboard.Count - 10;
					for (int i = 0; i < matchmakingRemoveCount; i++)
					{
						result.Leaderboard.RemoveAt(UnityEngine.Random.Range(0, result.Leaderboard.Count));
					}
				}

				// covert to array for speed
				matchmakingList = result.Leaderboard.ToArray();
				if(callback != null)
				{
					callback();
				}
			}, 
			delegate(PlayFabError error)
			{
				// On failure only the error is logged and callback is not invoked.
				Debug.LogError("[MATCHMAKING MENU HANDLER] Error calling 'GetLeaderboardAroundPlayer' in PlayFabClientAPI:\n" + error.ErrorMessage);
			});
		}
	}

	public static void RequestRaceDummy(RaceType raceType, int trackId, string fileName, Action callback, Action callbackFailed = null)
	{
		// Reads a locally stored race by track id and file name; null or empty data counts as
		// failure.
		string raceData = MultiplayerManager.LoadRaceDummy(trackId, fileName);
		if(string.IsNullOrEmpty(raceData))
		{
			Debug.LogError("[MATCHMAKING MENU HANDLER] ERROR loading race '" + trackId + "_" + fileName + "' from local data returned null.");
			if(callbackFailed != null)
			{
				callbackFailed();
			}
		}
		else
		{
			Debug.Log("[MATCHMAKING MENU HANDLER] Dummy race '" + trackId + "_" + fileName + "' loaded from local data.");
			// The surrounding brackets are trimmed so that the single object deserializes as a
			// dictionary; the as cast yields null for any other shape.
			MultiplayerManager.SerializedSequence = SA.Facebook.Json.Deserialize(raceData.Trim('[', ']')) as Dictionary<string, object>;
			CoreGameplayData.CurrentRaceType = raceType;
			CoreGameplayData.CurrentMultiplayerRaceData = CatData;
			if(callback != null)
			{
				callback();
			}
		}
	}

	/// <summary>
	/// Multiplayer races pass the category's track ids, bet and bet currency, while fans races pass
	/// cost in CurrencyType.EN.
	/// </summary>
	public static void RequestRace(RaceType raceType, int cost, CurrencyType costType, Action callback, Action callbackFailed = null)
	{
		// * RACE *
		switch(raceType)
		{
			case RaceType.multiplayer:
				MultiplayerManager.RequestRace(
					CatData.trackIds,
					CatData.bet,
					CatData.betCurType,
					delegate(Dictionary<string, object> raceSequence)
					{
						// multiplayer race assigned
						MultiplayerManager.SerializedSequence = raceSequence;
						CoreGameplayData.CurrentRaceType = raceType;
						CoreGameplayData.CurrentMultiplayerRaceData = CatData;
						if(callback != null)
						{
							callback();
						}
					},
					delegate(Dictionary<string, object> obj)
					{
						if(callbackFailed != null)
						{
							callbackFailed();
						}
					}
					);
				break;
			case RaceType.fans:
				MultiplayerManager.RequestRace(
					BikeData.objectList[PlayerData.Instance.equippedBike].championship == championshipCategory.c450x ? FansChallengeManager.CurrentChallenge.trackPool450 : FansChallengeManager.CurrentChallenge.trackPool250, 
					cost,
					CurrencyType.EN,
					delegate(Dictionary<string, object> raceSequence)
					{
						// multiplayer race assigned
						MultiplayerManager.SerializedSequence = raceSequence;
						CoreGameplayData.CurrentRaceType = raceType;
						CoreGameplayData.CurrentFanChallengeRaceData = FansChallengeManager.CurrentChallenge;
						if(callback != null)
						{
							callback();
						}
					},
					delegate(Dictionary<string, object> obj)
					{
						if(callbackFailed != null)
						{
							callbackFailed();
						}
					}
					);
				break;
			default:
				Debug.LogError("[MATCHMAKING MENU HANDLER] Cannot request race for RaceType: " + raceType.ToString());
				break;
		}
	}

	IEnumerator DownloadImageFromUrl(string url, Action<string, Sprite> callback)
	{
		Sprite avatar = null;
		// An empty URL skips the download, so the callback gets a null sprite at once.
		if (!string.IsNullOrEmpty(url))
		{
			Debug.Log("[MATCHMAKING MENU HANDLER] Dnwld img:" + url);
			WWW www = new WWW(url);
			yield return www;
			
			// Each read of www.texture makes a new texture, so it is read once.
			Texture2D texture = www.texture;
			if (www != null && string.IsNullOrEmpty(www.error) && texture != null)
			{
				avatar = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
			www.Dispose();
		}
		// The callback runs in every case, so the caller's download counter always advances.
		callback(url, avatar);
	}

	private void StartRace()
	{
		SceneManager.LoadScene("Loading");
	}
}
