using UnityEngine;

/// <summary>
/// Daily quests panel ("dailyquests"): one row per quest with its progress and, once complete, a collect
/// button that gives the reward.
/// </summary>
public class DailyQuestManager : MonoBehaviour
{
    /// <summary>A quest reward is ready (the paddock animates its button).</summary>
    public static bool Collectable
    {
        get { return DailyQuestRewardChecker.dailyQuests.HasCollectable; }
    }

    public Transform listHolder;
    /// <summary>Row prefab with a DailyQuestPrefab.</summary>
    public GameObject rowPrefab;

    void OnEnable()
    {
        CreateList();
    }

    void CreateList()
    {
        listHolder.DestroyChilds();

        foreach (DailyQuestList.Quest quest in DailyQuestRewardChecker.dailyQuests.Quests)
        {
            listHolder.InstantiateAsChild(rowPrefab).GetComponent<DailyQuestPrefab>().Set(quest, this);
        }
    }

    public void CollectClick(DailyQuestList.Quest quest)
    {
        AudioManager.playEffect("Click_collect");
        DailyQuestRewardChecker.dailyQuests.Collect(quest);
        CreateList();
    }
}
