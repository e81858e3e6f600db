using UnityEngine;

/// <summary>
/// Achievements panel of the player screen: one row per objective with its progress and, once reached, a
/// collect button (AchievementData.Objective.Collect). collectPopup shows the collected reward.
/// </summary>
public class AchievementHandler : MonoBehaviour
{
    public static AchievementHandler Singleton;

    /// <summary>An objective is ready to collect (the paddock shows its badge).</summary>
    public static bool Collect
    {
        get { return AchievementChecker.achievements.HasCollectable; }
    }

    public PopUpStoreHandler collectPopup;

    [Header("LIST")]
    public Transform listHolder;
    /// <summary>Row prefab with an AchievementPrefab.</summary>
    public GameObject rowPrefab;

    void Awake()
    {
        Singleton = this;
    }

    void OnEnable()
    {
        CreateList();
    }

    public static void RefreshAchievementListForced()
    {
        if (Singleton != null)
        {
            Singleton.CreateList();
        }
    }

    void CreateList()
    {
        listHolder.DestroyChilds();

        foreach (AchievementData.Objective objective in AchievementChecker.achievements.Objectives)
        {
            listHolder.InstantiateAsChild(rowPrefab).GetComponent<AchievementPrefab>().Set(objective);
        }
    }
}
