using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One quest row of the daily quests panel (DailyQuestManager fills it).
/// </summary>
public class DailyQuestPrefab : MonoBehaviour
{
    public Text lbl_name;
    public Text lbl_progress;
    public Button btnCollect;

    public void Set(DailyQuestList.Quest quest, DailyQuestManager manager)
    {
        DailyQuestList list = DailyQuestRewardChecker.dailyQuests;

        lbl_name.text = LocalizedString.GetText(quest.name);
        // The reward part shows only until collected. For example, "2/3  +50 " followed by
        // rew_type.
        lbl_progress.text = list.Progress(quest) + "/" + quest.goal
            + (list.IsCollected(quest) ? string.Empty : "  +" + quest.rew + " " + quest.rew_type);

        // A reused row would otherwise keep the previous quest's listener, and one click would
        // fire for both quests.
        btnCollect.onClick.RemoveAllListeners();
        btnCollect.onClick.AddListener(() => manager.CollectClick(quest));
        btnCollect.gameObject.SetActive(list.IsComplete(quest) && !list.IsCollected(quest));
    }
}
