using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;

/// <summary>
/// Daily-quest progress counters. The quests come from Resources "DailyQuests"; the progress of the current
/// UTC day and the collected quests are kept in PlayerPrefs "dailyQuests" and start again every day.
/// </summary>
public static class DailyQuestRewardChecker
{
    public static DailyQuestList dailyQuests = new DailyQuestList();
}

public class DailyQuestList
{
    /// <summary>A quest: kind "race" (win races, of raceType when set), "bikepower" (upgrade bike stats) or
    /// "bikerarity" (level up bikes); goal times; reward rew of rew_type.</summary>
    public class Quest
    {
        public int id;
        public string name;
        public string kind;
        public string raceType;
        public int goal;
        public int rew;
        public string rew_type;
    }

    public class SaveData
    {
        public string day;
        public Dictionary<int, int> progress = new Dictionary<int, int>();
        public List<int> collected = new List<int>();
    }

    const string prefsKey = "dailyQuests";

    List<Quest> quests;
    SaveData save;

    /// <summary>
    /// The day is the UTC date, so quests start again at UTC midnight, not at local midnight.
    /// </summary>
    static string Today { get { return DateTime.UtcNow.ToString("yyyy-MM-dd"); } }

    void Check()
    {
        if (quests == null)
        {
            TextAsset asset = Resources.Load<TextAsset>("DailyQuests");
            // A missing asset gives no quests, so no increment matches and HasCollectable is
            // false.
            quests = asset != null ? PlayFabSimpleJson.DeserializeObject<List<Quest>>(asset.text) : new List<Quest>();
        }
        if (save == null)
        {
            string saved = PlayerPrefs.GetString(prefsKey, string.Empty);
            save = string.IsNullOrEmpty(saved) ? new SaveData() : PlayFabSimpleJson.DeserializeObject<SaveData>(saved);
        }
        // A new day, or a save without a day, drops all progress and collected ids. The reset is
        // written to PlayerPrefs only at the next Save.
        if (save.day != Today)
        {
            save = new SaveData { day = Today };
        }
    }

    void Save()
    {
        PlayerPrefs.SetString(prefsKey, PlayFabSimpleJson.SerializeObject(save));
        PlayerPrefs.Save();
    }

    public List<Quest> Quests
    {
        get { Check(); return quests; }
    }

    public int Progress(Quest quest)
    {
        Check();
        return save.progress.ContainsKey(quest.id) ? save.progress[quest.id] : 0;
    }

    public bool IsCollected(Quest quest)
    {
        Check();
        return save.collected.Contains(quest.id);
    }

    public bool IsComplete(Quest quest)
    {
        // A quest with goal 0 or less is complete from the start of the day.
        return Progress(quest) >= quest.goal;
    }

    /// <summary>A quest is complete and its reward not collected yet.</summary>
    public bool HasCollectable
    {
        get
        {
            foreach (Quest q in Quests)
            {
                if (IsComplete(q) && !IsCollected(q))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void IncrementRace(RaceType raceType, string bikeId, SinglePlayerRacesData race, int n)
    {
        Debug.Log("[DAILY QUEST] Race won: " + raceType + " with " + bikeId);
        Increment("race", raceType.ToString(), n);
    }

    public void IncrementBikePower(string bikeId, int n)
    {
        Debug.Log("[DAILY QUEST] Bike stats upgraded: " + bikeId);
        Increment("bikepower", null, n);
    }

    public void IncrementBikeRarity(string bikeId, int n)
    {
        Debug.Log("[DAILY QUEST] Bike levelled up: " + bikeId);
        Increment("bikerarity", null, n);
    }

    void Increment(string kind, string raceType, int n)
    {
        foreach (Quest q in Quests)
        {
            // A quest without raceType matches every race. Bike increments pass null, so a bike
            // quest that has a raceType never advances.
            if (q.kind == kind && (string.IsNullOrEmpty(q.raceType) || q.raceType == raceType))
            {
                // Progress is capped at the goal. For example, goal 3, progress 2 and n 5 gives 3.
                save.progress[q.id] = Mathf.Min(Progress(q) + n, q.goal);
            }
        }
        // Saves even when no quest matched.
        Save();
    }

    /// <summary>Gives a complete quest's reward once.</summary>
    public void Collect(Quest quest)
    {
        // This check lets repeated calls, such as double clicks, give the reward only once.
        if (!IsComplete(quest) || IsCollected(quest))
        {
            return;
        }
        // Marked collected and saved before the money is added, so a repeat call returns at the
        // check above.
        save.collected.Add(quest.id);
        Save();

        Debug.Log("[DAILY QUEST] Collected '" + quest.name + "': " + quest.rew + " " + quest.rew_type);
        PlayerData.addMoney(quest.rew, UtilClass.GetCurrencyTypeFromString(quest.rew_type));
        PlayerData.updateMoney();
    }
}
