using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;

/// <summary>
/// The player's achievement stats: one AchievementData (current value + its objectives) per achievement type
/// and sub type (a city, a race type, a bike class...). The objectives come from the title data
/// "achievements"; the values and the collected objectives are saved to the PlayFab user data
/// "achievement".
/// </summary>
public static class AchievementChecker
{
    public static AchievementList achievements = new AchievementList();

    public static void SaveAchievements()
    {
        if (PlayfabManager.Instance != null)
        {
            PlayfabManager.Instance.saveAchievemntData(achievements.ToJson());
        }
    }
}

public class AchievementList
{
    #region json rows
    /// <summary>A row of the title data "achievements".</summary>
    public class AchievementRow
    {
        public string type;
        public int subType;
        public List<ObjectiveRow> objectives = new List<ObjectiveRow>();
    }

    public class ObjectiveRow
    {
        public int id;
        public string name;
        public string desLocked;
        public string desUnlocked;
        public int objective;
        public int rew;
        public string rew_type;
        public string icon;
        public string playstore;
        public string appstore;
    }

    /// <summary>The user data "achievement": every stat value and the collected objective ids.</summary>
    public class SaveData
    {
        public List<StatValue> stats = new List<StatValue>();
        public List<int> collected = new List<int>();
    }

    public class StatValue
    {
        public string type;
        public int subType;
        public int value;
    }
    #endregion

    Dictionary<AchievementType, Dictionary<int, AchievementData>> stats = new Dictionary<AchievementType, Dictionary<int, AchievementData>>();

    /// <summary>
    /// Builds the stats from the title data rows, then applies the saved values and collected ids.
    /// </summary>
    public void Load(string definitionsJson, string savedJson)
    {
        stats = new Dictionary<AchievementType, Dictionary<int, AchievementData>>();

        if (!string.IsNullOrEmpty(definitionsJson))
        {
            foreach (AchievementRow row in PlayFabSimpleJson.DeserializeObject<List<AchievementRow>>(definitionsJson))
            {
                AchievementData data = Get((AchievementType)Enum.Parse(typeof(AchievementType), row.type), row.subType);
                foreach (ObjectiveRow o in row.objectives)
                {
                    data.objectives.Add(new AchievementData.Objective(data, o.id, o.name, o.desLocked, o.desUnlocked, o.objective,
                        o.rew, o.rew_type, o.icon, o.playstore, o.appstore));
                }
            }
        }

        if (!string.IsNullOrEmpty(savedJson))
        {
            SaveData saved = PlayFabSimpleJson.DeserializeObject<SaveData>(savedJson);
            foreach (StatValue s in saved.stats)
            {
                Get((AchievementType)Enum.Parse(typeof(AchievementType), s.type), s.subType).currentValue = s.value;
            }
            foreach (AchievementData.Objective o in Objectives)
            {
                o.collected = saved.collected.Contains(o.id);
            }
        }

        Debug.Log("[ACHIEVEMENT CHECKER] Loaded " + new List<AchievementData.Objective>(Objectives).Count + " objectives.");
    }

    public string ToJson()
    {
        SaveData save = new SaveData();
        foreach (KeyValuePair<AchievementType, Dictionary<int, AchievementData>> type in stats)
        {
            foreach (AchievementData data in type.Value.Values)
            {
                save.stats.Add(new StatValue { type = type.Key.ToString(), subType = data.subType, value = data.currentValue });
                foreach (AchievementData.Objective o in data.objectives)
                {
                    if (o.collected)
                    {
                        save.collected.Add(o.id);
                    }
                }
            }
        }
        return PlayFabSimpleJson.SerializeObject(save);
    }

    /// <summary>Every objective, in the order of the title data.</summary>
    public IEnumerable<AchievementData.Objective> Objectives
    {
        get
        {
            foreach (Dictionary<int, AchievementData> type in stats.Values)
            {
                foreach (AchievementData data in type.Values)
                {
                    foreach (AchievementData.Objective o in data.objectives)
                    {
                        yield return o;
                    }
                }
            }
        }
    }

    /// <summary>An objective has been reached and its reward not collected yet.</summary>
    public bool HasCollectable
    {
        get
        {
            foreach (AchievementData.Objective o in Objectives)
            {
                if (!o.collected && o.data.currentValue >= o.objective)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void Increment(AchievementType type, int subType, int value = 1)
    {
        AchievementData data = Get(type, subType);
        SetValue(type, data, data.currentValue + value);
    }

    public void ResetStats(AchievementType type, int subType)
    {
        Get(type, subType).currentValue = 0;
    }

    public void AssignValue(AchievementType type, int subType, int value)
    {
        SetValue(type, Get(type, subType), value);
    }

    /// <summary>Assigns the value only when it is higher than the current one.</summary>
    public void AssignValueIncremented(AchievementType type, int subType, int value)
    {
        AchievementData data = Get(type, subType);
        if (value > data.currentValue)
        {
            SetValue(type, data, value);
        }
    }

    AchievementData Get(AchievementType type, int subType)
    {
        if (!stats.ContainsKey(type))
        {
            stats[type] = new Dictionary<int, AchievementData>();
        }
        if (!stats[type].ContainsKey(subType))
        {
            stats[type][subType] = new AchievementData { subType = subType };
        }
        return stats[type][subType];
    }

    /// <summary>Objectives reached by the new value play their badge.</summary>
    void SetValue(AchievementType type, AchievementData data, int value)
    {
        foreach (AchievementData.Objective o in data.objectives)
        {
            if (data.currentValue < o.objective && value >= o.objective)
            {
                Debug.Log("[ACHIEVEMENT CHECKER] Achievement '" + o.name + "' reached (" + type + " " + data.subType + ").");
                BadgeEffectHandler.badgesToPlay.Enqueue(o.ToBadgeData());
            }
        }
        data.currentValue = value;
    }
}
