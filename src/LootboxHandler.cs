/*
 * Keeps the player's lootbox slots in step with PlayFab and draws them on screen. Slot data
 * arrives as JSON, from user data or from CloudScript replies, and is parsed into the static
 * playerLootboxes list, whose length comes from maxLootboxes. Each parse rebuilds the slot widgets
 * through the single scene instance that Awake records. Button handlers lock every slot, call a
 * CloudScript function and redraw from its reply. Update counts down the slot returned by
 * UnlockingItem and reloads user data once its end time passes.
 */
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LootboxHandler : MonoBehaviour
{
	////////////////////////////////////////////////////////////////////////////////////
	// Members
	////////////////////////////////////////////////////////////////////////////////////

	private static LootboxHandler instance;
	/// <summary>
	/// Template slot widget: the first slot uses it directly and every other slot gets a clone
	/// parented to this object.
	/// </summary>
	public LootboxItem lootboxGUI;

	/// <summary>
	/// Replaced with a new list on each parse, so a reference kept to an older list misses later
	/// updates.
	/// </summary>
	public static List<Lootbox> playerLootboxes = new List<Lootbox>();
	/// <summary>
	/// ParseBoxes reads this to decide how many slots to build, so it must be set before parsing.
	/// </summary>
	public static int maxLootboxes = 2;

	////////////////////////////////////////////////////////////////////////////////////
	// Methods
	////////////////////////////////////////////////////////////////////////////////////

	private void Awake()
	{
		// Static methods reach the widgets only through this instance; the object stays hidden
		// until UpdateGUI first draws.
		instance = this;
		gameObject.SetActive(false);
	}

	private void Update()
	{
		if (playerLootboxes.Unlocking())
		{
			Lootbox unlocking = playerLootboxes.UnlockingItem();
			if (unlocking != null)
			{
				// While time remains, the countdown and the time-stepped price to finish now are
				// refreshed every frame.
				if (unlocking.dateEnd >= DateTime.UtcNow)
				{
					unlocking.GUI.text.text = UtilClass.GetTimerUTCTo(unlocking.dateEnd, false, UtilClass.TimerFormat.Default);
					unlocking.GUI.buttonPriceText.text = UtilClass.GetPriceOnTimeSteps(unlocking.dateEnd, 
						LootboxData.objectList[unlocking.id].timeStep,
						LootboxData.objectList[unlocking.id].costStep,
						LootboxData.objectList[unlocking.id].costFixed).ToString();
				}
				else
				{
					// Once the end time passes, the slot is set to NONE and locked so it cannot be
					// clicked while user data reloads; ParseBoxes then marks any box whose end
					// time has passed as Unlocked.
					unlocking.status = LootboxStatus.NONE;
					LockGUI();
					GetLootboxUserData();
				}
			}
		}
	}

	public static void Init()
	{
		Debug.Log("[LOOTBOX HANDLER] Init.");
		// Draws the cached list first, then replaces it when the server reply arrives.
		UpdateGUI();
		GetLootboxUserData();
	}

	public static void GetLootboxUserData()
	{
		List<string> keys = new List<string>()
		{
			"lootbox",
			"skin",
		};

		// Callbacks are listed in the same order as the keys above: the first handles lootbox, the
		// second skin.
		List<Action<string>> callbacks = new List<Action<string>>()
		{
			r =>
			{
				Debug.Log("[LOOTBOX HANDLER] Got user data 'lootbox' result:\n" + r);
				if (!string.IsNullOrEmpty(r))
				{
					ParseAndUpdateGUI(r.DeserializeObject<JsonObject>());
				}
				else
				{
					// With no stored lootbox data, the player falls back to two empty slots.
					maxLootboxes = 2;
					playerLootboxes = new List<Lootbox>()
					{
						new Lootbox(),
						new Lootbox(),
					};
					UpdateGUI();
				}
			},

			r =>
			{
				Debug.Log("[LOOTBOX HANDLER] Got user data 'skin' result:\n" + r);
				DataManager.parseSkin(r);
			},
		};

		PlayfabManager.GetUserData(keys, callbacks);
	}

	/// <summary>
	/// Grant the player a random lootbox based on LootboxData list.
	/// </summary>
	public static void Grant(System.Action callback)
	{
		// No grant when every slot is already filled.
		int validCount = playerLootboxes.CountValids();
		if (validCount >= maxLootboxes)
		{
			return;
		}

		// Example: with 10 skins in BikeSkinData, 7 owned and 3 filled slots, 3 + 7 = 10, so
		// nothing is granted.
		if (validCount + SkinPlayerData.objectList.Count >= BikeSkinData.objectList.Count)
		{
			return;
		}

		string[] keyList = new string[LootboxData.objectList.Count];
		LootboxData.objectList.Keys.CopyTo(keyList, 0);
		// Random.Range with int bounds excludes the upper bound, so any key index from 0 to Count
		// - 1 can be picked.
		string loot = keyList[UnityEngine.Random.Range(0, LootboxData.objectList.Count)];

		CallCloudScript("LootboxGrant", 
			new
			{
				lootboxID = loot
			},
			r =>
			{
				Debug.Log("[LOOTBOX HANDLER] Lootbox grated.");
				ParseAndUpdateGUI(r);
				// callback runs only if the parsed reply holds more filled slots than before the
				// call.
				if (validCount < playerLootboxes.CountValids())
				{
					callback();
				}
			});
	}

	private static void UpdateGUI()
	{
		// Static callers may run before Awake or with no handler in the scene; the list still
		// updates, and only drawing is skipped.
		if (instance == null)
		{
			return;
		}

		instance.gameObject.SetActive(true);
		instance.InstatiateGUI(playerLootboxes);
	}

	private void Unlock(Lootbox lootbox)
	{
		// Only one box may count down at a time.
		if (playerLootboxes.Unlocking())
		{
			return;
		}

		Debug.Log("[LOOTBOX HANDLER] Start unlock index " + lootbox.index);
		// Turn off interactions
		lootbox.status = LootboxStatus.NONE;
		LockGUI();

		CallCloudScript("LootboxUnlock", 
			new
			{
				lootboxIndex = lootbox.index
			}, 
			delegate (PlayFab.Json.JsonObject r)
			{
				ParseAndUpdateGUI(r);
			});

		// The notification is scheduled as soon as the request is sent, without waiting for the
		// reply, and uses the box's full open time.
		LocalNotificationManager.SetLocalNotification("lbl_crate_unlocked_notification", LootboxData.objectList[lootbox.id].timeOpen);
	}

	private void UnlockNow(Lootbox lootbox)
	{
		Debug.Log("[LOOTBOX HANDLER] Buy unlock: " + lootbox.index);
		// Turn off interactions
		lootbox.status = LootboxStatus.NONE;
		LockGUI();

		CallCloudScript("LootboxUnlockNow", new
		{
			lootboxIndex = lootbox.index
		},
		r =>
		{
			ParseAndUpdateGUI(r);
			PlayerData.updateMoney();
			if (r.KeyToString("status") != "fail")
			{
				LocalNotificationManager.CancelNotification("lbl_crate_unlocked_notification");
			}
		},
		r =>
		{
			// On a fail reply, the shortfall is the current time-stepped price minus the money
			// owned in the box's currency; for example, a price of 30 with 12 owned reports 18.
			CurrencyType currency = LootboxData.objectList[lootbox.id].costType;
			int price = UtilClass.GetPriceOnTimeSteps(lootbox.dateEnd,
					LootboxData.objectList[lootbox.id].timeStep,
					LootboxData.objectList[lootbox.id].costStep,
					LootboxData.objectList[lootbox.id].costFixed);
			PopupInappHandler.NotEnoughMoney(currency, price - PlayerData.OwnedMoney(currency));
			ParseAndUpdateGUI(r);
			PlayerData.updateMoney();
		});
	}

	private void Open(Lootbox lootbox)
	{
		Debug.Log("[LOOTBOX HANDLER] Open index: " + lootbox.index);
		// Turn off interactions
		lootbox.status = LootboxStatus.NONE;
		LockGUI();

		CallCloudScript("LootboxOpen", 
			new
			{
				lootboxIndex = lootbox.index
			},
			delegate (PlayFab.Json.JsonObject r)
			{
				// Only an item value containing the letter m is added to owned skins and shown on
				// the crate-open screen; the slots are redrawn either way.
				if (r["item"].ToString().Contains("m"))
				{
					SkinPlayerData.objectList.Add(r["item"].ToString());
					CrateOpenHandler.Set(r["item"].ToString(), LootboxData.objectList[lootbox.id].crateName);
				}
				ParseAndUpdateGUI(r);
			});
	}

	private static void ParseAndUpdateGUI(PlayFab.Json.JsonObject jObj)
	{
		// max is read before boxes because ParseBoxes sizes its loop from maxLootboxes.
		maxLootboxes = int.Parse(jObj["max"].ToString());
		playerLootboxes = ParseBoxes(jObj["boxes"].ToString());
		UpdateGUI();
	}

	public static List<Lootbox> ParseBoxes(string lootboxesString)
	{
		Debug.Log("[LOOTBOX HANDLER] Parsing:\n" + lootboxesString);
		Lootbox box;
		List<Lootbox> list = new List<Lootbox>();
		// Empty input returns an empty list rather than max empty slots; InstatiateGUI pads it
		// later.
		if (string.IsNullOrEmpty(lootboxesString))
		{
			return list;
		}
		JsonArray jArray = lootboxesString.DeserializeObject<JsonArray>();
		int max = maxLootboxes;
		// Example: max 3 and a two-entry array give two parsed boxes plus one empty slot; entries
		// past max are dropped.
		for (int i = 0; i < max; i++)
		{
			box = new Lootbox();
			JsonObject jObj = null;

			if (i < jArray.Count)
			{
				jObj = jArray[i] as JsonObject;
			}

			// Null or empty entries become empty slots, and their index keeps its default.
			if (jObj == null || jObj.Count == 0)
			{
				list.Add(box);
				box.status = LootboxStatus.NONE;
				continue;
			}

			box.id = jObj.KeyToString("ID");
			box.status = (LootboxStatus)jObj.KeyToInt("status");
			box.index = i;

			// RoundtripKind keeps the string's own time kind instead of converting to local time,
			// so a UTC end time stays comparable with UtcNow.
			if (!DateTime.TryParse(jObj.KeyToString("dateEnd"), 
				null,
				System.Globalization.DateTimeStyles.AllowWhiteSpaces | System.Globalization.DateTimeStyles.RoundtripKind, 
				out box.dateEnd))
			{
				// An unreadable end time means no countdown: the box is Locked unless the server
				// already reports it as Unlocked.
				box.dateEnd = DateTime.MinValue;
				if (box.status != LootboxStatus.Unlocked)
				{
					box.status = LootboxStatus.Locked;
				}
			}
			else if (DateTime.UtcNow > box.dateEnd)
			{
				// A box whose end time has passed is Unlocked, whatever status the server sent.
				Debug.Log("[LOOTBOX HANDLER] Player unlocked: " + box.index);
				box.status = LootboxStatus.Unlocked;
			}

			list.Add(box);
		}
		return list;
	}

	private void InstatiateGUI(List<Lootbox> playerLootboxes)
	{
		// Child 0 is the template and is kept; clones from the previous draw are destroyed, and
		// Unity completes that at the end of the frame.
		for (int i = 1; i < transform.childCount; i++)
		{
			Destroy(transform.GetChild(i).gameObject);
		}

		// When every skin is owned, even the template is hidden and no slots are drawn.
		if (SkinPlayerData.objectList.Count >= BikeSkinData.objectList.Count)
		{
			transform.GetChild(0).gameObject.SetActive(false);
			return;
		}
		// When called from UpdateGUI the parameter is the static list, so padding grows the shared
		// list too.
		if (playerLootboxes.Count < maxLootboxes)
		{
			for (int i = playerLootboxes.Count; i < maxLootboxes; i++)
			{
				playerLootboxes.Add(new Lootbox());
			}
		}

		for (int i = 0; i < playerLootboxes.Count; i++)
		{
			Debug.Log("[LOOTBOX HANDLER] Setting Lootbox GUI at: " + playerLootboxes[i].index);
			// Slot 0 reuses the template and slots 1 onward are fresh clones, so three slots give
			// the template plus two clones.
			if (i == 0)
			{
				playerLootboxes[i].GUI = instance.lootboxGUI;
			}
			else
			{
				playerLootboxes[i].GUI =
					UtilClass.InstantiateAsChild(instance.lootboxGUI.gameObject, instance.transform).GetComponent<LootboxItem>();
			}
			SetLootboxGUI(playerLootboxes[i]);
		}
	}

	private void SetLootboxGUI(Lootbox lootbox)
	{
		// Listeners are cleared first because the template button is reused on every draw and
		// would otherwise gather one handler per redraw.
		lootbox.GUI.button.onClick.RemoveAllListeners();
		switch (lootbox.status)
		{
			case LootboxStatus.NONE:
				lootbox.GUI.text.text = string.Empty;
				lootbox.GUI.upperInfo.SetActive(false);
				lootbox.GUI.button.gameObject.SetActive(true);
				lootbox.GUI.button.interactable = false;
				lootbox.GUI.buttonPriceImage.gameObject.SetActive(false);
				lootbox.GUI.buttonInfoBig.text = LocalizedString.GetText("lbl_lootbox_empty");
				lootbox.GUI.buttonInfoSmall.text = string.Empty;
				lootbox.GUI.buttonPriceText.text = string.Empty;
				lootbox.GUI.sprite.gameObject.SetActive(false);
				lootbox.GUI.effect.SetActive(false);
				lootbox.GUI.info.text = LocalizedString.GetText("lbl_lootbox_info");
				break;

			case LootboxStatus.Locked:
				lootbox.GUI.sprite.sprite = LootboxData.objectList[lootbox.id].BoxSprite;
				lootbox.GUI.sprite.gameObject.SetActive(true);
				lootbox.GUI.text.text = UtilClass.GetTimerTo(LootboxData.objectList[lootbox.id].timeOpen,
					false, UtilClass.TimerFormat.Default);
				lootbox.GUI.upperInfo.SetActive(true);

				// Another box is already counting down, so this one shows its unlock label but
				// cannot be pressed, matching the guard in Unlock.
				if (playerLootboxes.Unlocking())
				{
					lootbox.GUI.effect.SetActive(false);
					lootbox.GUI.button.interactable = false;
					lootbox.GUI.buttonInfoBig.text = LocalizedString.GetText("lbl_lootbox_unlock_now");
					lootbox.GUI.buttonInfoSmall.text = string.Empty;
					lootbox.GUI.info.text = LootboxData.objectList[lootbox.id].displayName;
				}
				else
				{
					lootbox.GUI.buttonInfoBig.text = LocalizedString.GetText("lbl_lootbox_unlock_now");
					lootbox.GUI.buttonInfoSmall.text = string.Empty;
					lootbox.GUI.button.gameObject.SetActive(true);
					lootbox.GUI.button.interactable = true;
					lootbox.GUI.button.onClick.AddListener(() =>
					{
						Unlock(lootbox);
					});
					lootbox.GUI.effect.SetActive(true);
					lootbox.GUI.info.text = LootboxData.objectList[lootbox.id].displayName;
				}

				lootbox.GUI.buttonPriceText.gameObject.SetActive(false);
				lootbox.GUI.buttonPriceImage.gameObject.SetActive(false);
				break;

			case LootboxStatus.Unlocking:
				lootbox.GUI.sprite.sprite = LootboxData.objectList[lootbox.id].BoxSprite;
				lootbox.GUI.sprite.gameObject.SetActive(true);
				// Shows the remaining time and the price to skip it; Update keeps both values
				// ticking.
				lootbox.GUI.text.text = UtilClass.GetTimerUTCTo(lootbox.dateEnd, false, UtilClass.TimerFormat.Default);
				lootbox.GUI.upperInfo.SetActive(true);

				lootbox.GUI.buttonInfoBig.text = string.Empty;
				lootbox.GUI.buttonInfoSmall.text = LocalizedString.GetText("lbl_lootbox_unlock");
				lootbox.GUI.buttonPriceText.text = UtilClass.GetPriceOnTimeSteps(lootbox.dateEnd,
					LootboxData.objectList[lootbox.id].timeStep,
					LootboxData.objectList[lootbox.id].costStep,
					LootboxData.objectList[lootbox.id].costFixed).ToString();
				lootbox.GUI.button.gameObject.SetActive(true);
				lootbox.GUI.button.onClick.AddListener(() =>
				{
					UnlockNow(lootbox);
				});
				lootbox.GUI.buttonPriceImage.sprite = UtilClass.GetCurrencySprite(LootboxData.objectList[lootbox.id].costType);
				lootbox.GUI.button.interactable = true;
				lootbox.GUI.buttonPriceText.gameObject.SetActive(true);
				lootbox.GUI.buttonPriceImage.gameObject.SetActive(true);
				lootbox.GUI.effect.SetActive(false);
				lootbox.GUI.info.text = LootboxData.objectList[lootbox.id].displayName;

				break;

			case LootboxStatus.Unlocked:
				lootbox.GUI.sprite.sprite = LootboxData.objectList[lootbox.id].BoxSprite;
				lootbox.GUI.sprite.gameObject.SetActive(true);
				lootbox.GUI.text.text = string.Empty;
				lootbox.GUI.upperInfo.SetActive(false);
				lootbox.GUI.buttonInfoSmall.text = string.Empty;
				lootbox.GUI.buttonInfoBig.text = LocalizedString.GetText("lbl_lootbox_open");
				lootbox.GUI.button.gameObject.SetActive(true);
				lootbox.GUI.button.interactable = true;
				lootbox.GUI.button.onClick.AddListener(() =>
				{
					Open(lootbox);
				});
				lootbox.GUI.buttonPriceText.gameObject.SetActive(false);
				lootbox.GUI.buttonPriceImage.gameObject.SetActive(false);
				lootbox.GUI.effect.SetActive(true);
				lootbox.GUI.info.text = LootboxData.objectList[lootbox.id].displayName;
				break;
		}

	}

	/// <summary>
	/// Called before each server request so that no slot can be clicked twice while a reply is
	/// pending; the redraw after the reply restores the buttons.
	/// </summary>
	private void LockGUI()
	{
		for (int i = 0; i < playerLootboxes.Count; i++)
		{
			playerLootboxes[i].GUI.text.text = string.Empty;
			playerLootboxes[i].GUI.button.interactable = false;
			playerLootboxes[i].GUI.buttonPriceText.gameObject.SetActive(false);
			playerLootboxes[i].GUI.buttonPriceImage.gameObject.SetActive(false);
		}
	}

	public void DEBUGGRANT()
	{
		Debug.LogError("[LOOTBOX HANDLER] DEBUG GRANT");
		Grant(() => { });
	}

	private static void CallCloudScript(string functionName, System.Action<PlayFab.Json.JsonObject> callback)
	{
		// Sends an empty parameter object.
		CallCloudScript(functionName, new { }, callback);
	}

	private static void CallCloudScript(string functionName, object parameters, System.Action<PlayFab.Json.JsonObject> callback, System.Action<PlayFab.Json.JsonObject> callbackFail = null)
	{
		// Each call adds one loading marker, and each path through the PlayFab callbacks below
		// removes it once.
		MenuNavigationManager.Instance.addLoading();

		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
		{
			FunctionName = functionName,
			FunctionParameter = parameters,
			RevisionSelection = CloudScriptRevisionOption.Latest
		};

		PlayFabClientAPI.ExecuteCloudScript(request,
			result =>
			{
				MenuNavigationManager.Instance.removeLoading();
				// With no function result, neither callback runs.
				if (result.FunctionResult == null)
				{
					result.LogLogs("[LOOTBOX HANDLER]");
					result.LogError("[LOOTBOX HANDLER]", "returned null FunctionResult");
					return;
				}
				result.LogResult("[LOOTBOX HANDLER]");

				// Parse the data from FunctionResult
				PlayFab.Json.JsonObject dataJSON = result.FunctionResult.ToString().DeserializeObject<PlayFab.Json.JsonObject>();
				// A fail status goes to callbackFail when one is given, and is otherwise dropped
				// after logging.
				if (dataJSON.KeyToString("status") == "fail")
				{
					Debug.Log("[LOOTBOX HANDLER] Error in lootbox cloudscript.");
					if (callbackFail != null)
					{
						callbackFail(dataJSON);
					}
					return;
				}

				callback(dataJSON);

			},
			error =>
			{
				Debug.LogError("Error calling LootboxGrant in Cloud Script:\n" + error.ErrorMessage);
				MenuNavigationManager.Instance.removeLoading();
				// The slots were locked for the call: they are read again from the server.
				GetLootboxUserData();
			});
	}
}

/// <summary>
/// Holds the widget references that SetLootboxGUI, LockGUI and Update write to for one lootbox
/// slot.
/// </summary>
public class LootboxItem : MonoBehaviour
{
	public Image sprite;
	public Text text;
	public Button button;
	public Text buttonPriceText;
	public Image buttonPriceImage;
	public Text buttonInfoSmall;
	public Text buttonInfoBig;
	public GameObject effect;
	public Text info;
	public GameObject upperInfo;
}
