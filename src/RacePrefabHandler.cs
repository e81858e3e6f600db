using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// A career race button of a city: race type, entry cost, reward, won and locked marks. Its tap pays the
/// entry and starts that race (Loading scene).
/// </summary>
public class RacePrefabHandler : MonoBehaviour
{
    public Text RaceTypeName;
    public Text Cost;
    public Image CostCurrency;
    public Text Reward;
    public Image RewardCurrency;
    public GameObject Won;
    public GameObject Locked;
    public Text LockLevel;

    RaceTypeData raceType;
    SinglePlayerRacesData race;

    public void SetButton(RaceTypeData raceTypeData, SinglePlayerRacesData raceData)
    {
        raceType = raceTypeData;
        race = raceData;

        RaceTypeName.text = LocalizedString.GetText(raceTypeData.name);
        Cost.text = raceData.cost.ToString();
        CostCurrency.sprite = UtilClass.GetCurrencySprite(raceData.cost_Type);
        Reward.text = raceData.price.ToString();
        RewardCurrency.sprite = UtilClass.GetCurrencySprite(raceData.price_Type);
        Won.SetActive(PlayerData.Instance.RacesWon.Contains(raceData.id));
        Locked.SetActive(PlayerData.Instance.level < raceData.livello_player);
        LockLevel.text = raceData.livello_player.ToString();

        Button btn = GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(RaceClick);
    }

    /// <summary>
    /// Locked until the player's level reaches the race's level. The entry is paid first; the menu returns to
    /// the career panel after the race.
    /// </summary>
    public void RaceClick()
    {
        if (PlayerData.Instance.level < race.livello_player)
        {
            AudioManager.playEffect("Click_Locked");
            return;
        }

        if (PlayerData.useMoney(race.cost, race.cost_Type, "race", race.id.ToString()))
        {
            Debug.Log("[RACE PREFAB HANDLER] Starting career race " + race.id + " (" + raceType.name + ")");
            AudioManager.playEffect("Click_Race");

            CoreGameplayData.CurrentRaceType = RaceType.singleplayer;
            CoreGameplayData.CurrentRaceData = race;
            NavigationDataManager.ListaDiNavigazione = NavigationController.Instance.ListaDiNavigazione;

            SceneManager.LoadScene("Loading");
        }
        else
        {
            PopupInappHandler.NotEnoughMoney(race.cost_Type, race.cost - PlayerData.OwnedMoney(race.cost_Type));
        }
    }
}
