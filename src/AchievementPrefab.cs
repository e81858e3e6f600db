using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One objective row of the achievements panel (AchievementHandler fills it).
/// </summary>
public class AchievementPrefab : MonoBehaviour
{
    public Text lbl_name;
    public Text lbl_description;
    public Text lbl_progress;
    public Image img_icon;
    public Button btnCollect;

    public void Set(AchievementData.Objective objective)
    {
        // The objective counts as reached once the current value meets or passes the target.
        bool reached = objective.data.currentValue >= objective.objective;

        lbl_name.text = LocalizedString.GetText(objective.name);
        lbl_description.text = LocalizedString.GetText(reached ? objective.desUnlocked : objective.desLocked);
        // Progress is capped at the target, so 12 of 10 shows "10/10"; the reward suffix shows
        // only while it is uncollected.
        lbl_progress.text = Mathf.Min(objective.data.currentValue, objective.objective) + "/" + objective.objective
            + (objective.collected ? string.Empty : "  +" + objective.rew + " " + objective.rew_type);
        img_icon.sprite = reached ? objective.icon : AchievementData.Objective.iconLocked;

        objective.btnCollect = btnCollect.gameObject;
        // Set can run again on the same row, and each call would otherwise add one more Collect
        // call per click.
        btnCollect.onClick.RemoveAllListeners();
        btnCollect.onClick.AddListener(objective.Collect);
        btnCollect.gameObject.SetActive(reached && !objective.collected);
    }
}
