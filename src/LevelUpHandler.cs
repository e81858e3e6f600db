/*
 * Each time the panel is shown it plays a sound, shows the player's level, and records and saves
 * that level as an achievement value.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUpHandler : MonoBehaviour {
    public Text LevelHolder;

    void OnEnable()
    {
        AudioManager.playEffect("LevelUp_Rider");
        LevelHolder.text = PlayerData.Instance.level.ToString();

        AchievementChecker.achievements.AssignValue(AchievementType.Raggiungi_Xprestige, 0, PlayerData.Instance.level);
        AchievementChecker.SaveAchievements();
    }

    public void SetNewLevel()
    {
    }

    /// <summary>
    /// Hiding the panel means the next SetActive(true) runs OnEnable again, so the sound plays and
    /// the save happens again.
    /// </summary>
    public void CloseClick()
    {
        this.gameObject.SetActive(false);
    }
}
