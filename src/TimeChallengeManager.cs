/*
 * Tracks the current time challenge and, when the player returns to the main menu, reports the
 * result of a finished challenge they took part in. Whenever the active scene changes to the main
 * menu scene, Init refreshes the paddock timer button. It then compares a PlayerPrefs entry,
 * stored under the leaderboard statistic name as two '|'-separated parts, with the challenge
 * EndedChallenge picks. On a match it asks PlayFab for the player's leaderboard position and shows
 * a win popup for first place, or a lose popup with the rank otherwise. The static properties
 * choose challenges by scanning TimeChallengeData.objectList in enumeration order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

using PlayFab;
using PlayFab.ClientModels;

public class TimeChallengeManager : Singleton<TimeChallengeManager>
{
	#region PUBLIC MEMBERS

	/// <summary>
	/// Init runs each time the active scene switches to a scene with this name.
	/// </summary>
	public string mainMenuSceneName = "MainMenu";	//This scene's name

	// Local constants - Blog->NewBadgeForTimeChallenge
	public const string leaderboardStatisticName = "time_challenge_racetime";

	/// <summary>
	/// Falls back to New when there is no current challenge, so callers can read a status without a
	/// null check.
	/// </summary>
	public static TimeChallengeData.Status CurrentStatus { get { return (CurrentChallenge != null) ? CurrentChallenge.ChallengeStatus : TimeChallengeData.Status.New; }}

	/// <summary>
	/// Any Active challenge is preferred over every New one; returns null when the list holds
	/// neither.
	/// </summary>
	public static TimeChallengeData CurrentChallenge
	{
		get
		{
			//Search any active
			foreach (KeyValuePair<string, TimeChallengeData> timeChallengeData in TimeChallengeData.objectList)
			{
				if(timeChallengeData.Value.ChallengeStatus == TimeChallengeData.Status.Active)
					return timeChallengeData.Value;
			}

			//Search any new
			foreach (KeyValuePair<string, TimeChallengeData> timeChallengeData in TimeChallengeData.objectList)
			{
				if(timeChallengeData.Value.ChallengeStatus == TimeChallengeData.Status.New)
					return timeChallengeData.Value;
			}

			return null;
		}
	}

	/// <summary>
	/// Keeps the last Ended entry seen while walking the list. An Active entry met before the first
	/// New entry yields null, and the first New entry stops the walk and returns what was kept.
	/// Example: Ended A, Ended B, New C returns B; Ended A, Active B returns null.
	/// </summary>
	public static TimeChallengeData EndedChallenge
	{
		get
		{
			TimeChallengeData result = null;

			//Search any ended
			foreach (KeyValuePair<string, TimeChallengeData> timeChallengeData in TimeChallengeData.objectList)
			{
				switch (timeChallengeData.Value.ChallengeStatus)
				{
					case TimeChallengeData.Status.Ended:
						result = timeChallengeData.Value;
						break;
                    
					case TimeChallengeData.Status.Active:
						return null;
                    
					case TimeChallengeData.Status.New:
						return result;
				}
			}

			return result;
		}
	}

	#endregion//PUBLIC MEMBERS

	#region PRIVATE MEMBERS

	private const string lblTimechallengeWinTitle = "lbl_timechallenge_win_title";
	private const string lblTimechallengeWinText = "lbl_timechallenge_win_text";
	private const string lblTimechallengeLoseTitle = "lbl_timechallenge_lose_title";
	private const string lblTimechallengeLoseText = "lbl_timechallenge_lose_text";

	#endregion//PRIVATE MEMBERS

	#region MONOBEHAVIOUR

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		//Change listener
		SceneManager.activeSceneChanged += OnSceneCanged;
	}

	/// <summary>
	/// Raises the scene canged event.
	/// </summary>
	/// <param name="from">From.</param>
	/// <param name="to">To.</param>
	void OnSceneCanged(Scene from, Scene to)
	{
		if (to.name == mainMenuSceneName)
			Init();
	}

	#endregion//MONOBEHAVIOUR
    
	#region PUBLIC METHODS

	/// <summary>
	/// Init TimeChallenge functions
	/// </summary>
	public void Init()
	{
		SetBtnTimer();

		//Fetch last challenge data
		string saveString = PlayerPrefs.GetString(leaderboardStatisticName, string.Empty);
		// A well-formed entry has exactly two parts, the second holding a challenge id; an empty
		// string splits into one part, so the ended-challenge check below is skipped.
		string[] saveArray = saveString.Split(new [] {'|'});
		TimeChallengeData endedData = EndedChallenge;

        if (saveArray.Length == 2)
        {
            Debug.Log("[TIME CHALLENGE MANAGER] Checking ended challenge saved as '" + PlayerPrefs.GetString(leaderboardStatisticName, string.Empty) + "' with id " + saveArray[1] + " && ended " + (endedData != null));
        }

		// The popup is shown only when the saved id matches the challenge EndedChallenge picks.
		if(endedData != null && saveArray.Length == 2 && saveArray[1] == endedData.id)
		{
			//Get Leaderboard
			Debug.Log("[TIME CHALLENGE MANAGER] PlayfabAPI GetLeaderboard '" + saveArray[0] + "'...");

			var leaderboardRequest = new GetLeaderboardAroundPlayerRequest{
				PlayFabId = PlayerData.Instance.playerId,
				StatisticName = leaderboardStatisticName,
				MaxResultsCount = 1
			};

			PlayFabClientAPI.GetLeaderboardAroundPlayer(leaderboardRequest, result => {
				Debug.Log("[TIME CHALLENGE MANAGER] GetLeaderboard callback, leaderboard lenght: " + result.Leaderboard.Count);

				int finalRank = result.Leaderboard[0].Position;

				// Incrementing turns position 0 into rank 1, which is the winning case below.
				finalRank++;
				string title = string.Empty;

				if(finalRank == 1)
				{
					title = LocalizedString.GetText(lblTimechallengeWinTitle);
					PopUpHandler.ActivatePopup(title, lblTimechallengeWinText, UtilClass.GetCurrencySpriteReward(CurrencyType.C2, int.MaxValue), "lbl_ok");
				}
				else
				{
					title = LocalizedString.GetText(lblTimechallengeLoseTitle);
					PopUpHandler.ActivatePopup(title + " #" + finalRank, lblTimechallengeLoseText, null,"lbl_ok");
				}

				// The entry is cleared only in the success callback, so the popup appears once;
				// after an error the entry stays and the check runs again on the next Init.
				PlayerPrefs.SetString(leaderboardStatisticName, string.Empty);
			}, error => {
				Debug.LogError("[TIME CHALLENGE MANAGER] Error calling GetLeaderboard on PlayFabClientAPI:\n" + error.ErrorMessage);
			});
		}
	}

	public void SetBtnTimer()
	{
		string txt = LocalizedString.GetText("timer_end");

		// The button text is left unchanged unless a challenge is Active.
		if (CurrentChallenge != null && CurrentStatus == TimeChallengeData.Status.Active)
		{
			PaddockHandler.Instance.btnTimeChallengeTime.text = txt + "\n" + UtilClass.GetTimerUTCTo(CurrentChallenge.GetChallengeEnd());
		}
	}

	/// <summary>
	/// Start, end and cost all read from CurrentChallenge, so they describe an Active challenge
	/// when one exists, otherwise the first New one found.
	/// </summary>
	public static DateTime GetCurrentChallengeStart()
	{
		return CurrentChallenge.GetChallengeStart();
	}

	public static DateTime GetChallengeEnd()
	{
		return CurrentChallenge.GetChallengeEnd();
	}

	public static int GetChallengeCost()
	{
		return CurrentChallenge.cost;
	}

	#endregion//PUBLIC METHODS
}
