/*
 * Holds an achievement's tracked value and its list of objectives. Each Objective loads its
 * sprites from Resources. Collecting one asks the CollectAch cloud script to grant the reward. On
 * success it shows the reward popup, marks the objective collected, saves, refreshes the
 * achievement list and unlocks the matching Google Play achievement.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

public class AchievementData
{
	public int currentValue;
	public int subType;//subTipo en el que se guarda el valor actual en el playfab
	public List<Objective> objectives;

	public AchievementData()
	{
		objectives = new List<Objective>();
	}

	public class Objective
	{
		/// <summary>
		/// Shared by all objectives: the first constructor that finds it null loads it, and later
		/// ones reuse it.
		/// </summary>
		public static Sprite iconLocked;
		public int id;
		public string name;
		public string desLocked;
		public string desUnlocked;
		public Sprite icon;
		public int objective;
		public int rew;
		public CurrencyType rew_type;
		public bool collected;
		public AchievementData data;
		public string playstore;
		public string appstore;

		public GameObject btnCollect;

		public Objective(AchievementData data, int id, string name, string desLocked, string desUnlocked, int objective,
			int rew, string rew_type, string icon, string playstore, string appstore)
		{
			this.data = data;

			this.id = id;
			this.name = name;
			this.desLocked = desLocked;
			this.desUnlocked = desUnlocked;
			this.objective = objective;
			this.rew = rew;
			// The reward type arrives as text and becomes a CurrencyType here, so the popup sprite
			// choice in SendPlayfabCollect compares enum values.
			this.rew_type = UtilClass.GetCurrencyTypeFromString(rew_type);
			this.icon = Resources.Load<Sprite>("Img/Achievements/" + icon);
			this.collected = false;
			this.playstore = playstore;
			this.appstore = appstore;
			if (iconLocked == null)
			{
				iconLocked = Resources.Load<Sprite>("Img/Achievements/LockedAchi");
			}
		}

		/// <summary>
		/// Hides the button and adds a loading marker before the request. Every failure path in
		/// SendPlayfabCollect shows the button again and removes the marker, and success removes it
		/// too, so the two stay paired.
		/// </summary>
		public void Collect()
		{
			if (btnCollect)
			{
				btnCollect.SetActive(false);
			}

			MenuNavigationManager.Instance.addLoading();

			SendPlayfabCollect();
		}

		void SendPlayfabCollect()
		{
			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
			{
				FunctionName = "CollectAch",
				FunctionParameter = new CollectAchArgument<string>(id.ToString()),
				RevisionSelection = CloudScriptRevisionOption.Latest
			};
			PlayFabClientAPI.ExecuteCloudScript(request, result =>
			{
				// A script error comes back with no function result.
				if (result.FunctionResult == null)
				{
					PopUpHandler.ActivatePopup("ERROR", "Not able to collect achievement.");
					if (btnCollect)
					{
						btnCollect.SetActive(true);
					}
					MenuNavigationManager.Instance.removeLoading();
					return;
				}
				JsonArray entries = JsonObjectExtensions.DeserializeObject<JsonArray>(result.FunctionResult.ToString());
				// The first entry carrying a status decides the outcome: "200" leaves the loop as
				// success, and any other value fails. Entries without a status are skipped, so an
				// array with no status at all also counts as success.
				for (int i = 0; i < entries.Count; i++)
				{
					JsonObject entry = entries[i] as JsonObject;
					if (entry.ContainsKey("status"))
					{
						if (entry["status"].ToString() == "200")
						{
							break;
						}
						else
						{
							PopUpHandler.ActivatePopup("ERROR", "Not able to collect achievement.");
							if (btnCollect)
							{
								btnCollect.SetActive(true);
							}
							MenuNavigationManager.Instance.removeLoading();
							return;
						}
					}
				}

				// C2 rewards show STKHard05 and C1 rewards show STKSoft05; any other type passes
				// an empty sprite name.
				AchievementHandler.Singleton.collectPopup.SetPopUpReward(name,
					rew_type == CurrencyType.C2 ? "STKHard05" :
					(rew_type == CurrencyType.C1 ? "STKSoft05" : string.Empty),
					rew, 0);
				AchievementHandler.Singleton.collectPopup.gameObject.SetActive(true);

				// Set before saving, so the saved state already includes this objective as
				// collected.
				collected = true;
				AchievementChecker.SaveAchievements();
				AchievementHandler.RefreshAchievementListForced();

				GlobalGooglePlayManager.instance.unlockAchivement(playstore);

				MenuNavigationManager.Instance.removeLoading();
			},
			error =>
			{
				Debug.LogError("Error calling CollectAch in Cloud Script:");
				Debug.Log(error.ErrorMessage);
				PopUpHandler.ActivatePopup("ERROR", "Not able to collect achievement.");
				if (btnCollect)
				{
					btnCollect.SetActive(true);
				}
				MenuNavigationManager.Instance.removeLoading();
			});
		}

		public BadgeEffectHandler.BadgeData ToBadgeData()
		{
			return new BadgeEffectHandler.BadgeData(name, icon, appstore, playstore);
		}
	}
}
