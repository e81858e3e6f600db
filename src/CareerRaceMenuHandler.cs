/*
 * Fills the race panel for one championship and city. It replaces the race buttons with one per
 * matching race, typed through RaceTypeData.objectList by id_race_type, then sets the city
 * thumbnail, championship icon and names, and refreshes the overall progress bar.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CareerRaceMenuHandler : MonoBehaviour {

    public Image img_City;
    public Image img_Champ;
    public Text Championship;
    public Text ChampionshipExtended;
    public Text City;
    public GameObject RaceParentObj;
    public GameObject RaceBtn;

    public GameObject CareerChampionshipBtn;
    public GameObject ChampionshipParentObj;

    [Header("Progression")]
    public Text progression;
    public Image progressionBar;

    private List<GameObject> championBtnList = new List<GameObject>();
    private List<GameObject> singlePlayerButtonList = new List<GameObject>();
    private List<SinglePlayerRacesData> SingleplayerDataList = new List<SinglePlayerRacesData>();

    /// <summary>
    /// Old buttons are destroyed before the list is rebuilt, so repeated calls don't stack buttons.
    /// Races keep objectList order, read by index 0 to Count-1.
    /// </summary>
    public void SetButtons(CareerChampionshipData ChampionshipData, CareerCityData CityDataToLoad) {

        for (int i = 0; i < singlePlayerButtonList.Count; i++)
        {
            Destroy(singlePlayerButtonList[i]);
        }
        singlePlayerButtonList.Clear();

        SingleplayerDataList = new List<SinglePlayerRacesData>();

        for (int i = 0; i < SinglePlayerRacesData.objectList.Count; i++)
        {
            SinglePlayerRacesData race = SinglePlayerRacesData.objectList[i];
            if (race.id_championship == ChampionshipData.id && race.id_city == CityDataToLoad.id)
            {
                SingleplayerDataList.Add(race);
            }
        }

        GameObject raceButton;
        RaceTypeData raceType;

        for (int i = 0; i < SingleplayerDataList.Count; i++)
        {
            raceType = RaceTypeData.objectList[SingleplayerDataList[i].id_race_type];
            raceButton = Instantiate(RaceBtn);
            raceButton.GetComponent<RacePrefabHandler>().SetButton(raceType, SingleplayerDataList[i]);
            raceButton.GetComponent<RectTransform>().SetParent(RaceParentObj.transform, false);
            singlePlayerButtonList.Add(raceButton);
        }

        // The thumbnail appends _Thumb to the icon name, so icon X loads
        // Img/Pulsanti/Citta/Mappe/Thumb/X_Thumb.
        img_City.sprite = Resources.Load<Sprite>("Img/Pulsanti/Citta/Mappe/Thumb/"+CityDataToLoad.icon+"_Thumb");
        img_Champ.sprite = Resources.Load<Sprite>("Img/Pulsanti/Campionati/" + ChampionshipData.icon);
        Championship.text = ChampionshipData.name;
        ChampionshipExtended.text = ChampionshipData.name;
        City.text = CityDataToLoad.name;
        float percent = PercProgression();
        progression.text = percent.ToString("0.0") + "%";
        progressionBar.fillAmount = percent / 100;
    }

    /// <summary>
    /// Weighs each race as 16 over its championship's city count, so a race in a 4-city
    /// championship counts 4 and one in a 2-city championship counts 8. Returns the won share of
    /// the total as a percent.
    /// </summary>
    private float PercProgression()
    {
        float championshipWeight = 16;
        float wonWeight = 0;
        float totalWeight = 0;
        foreach (var item in SinglePlayerRacesData.objectList.Values)
        {
            float raceWeight = championshipWeight / (CareerChampionshipData.objectList[item.id_championship].citys.Count);
            if (PlayerData.Instance.RacesWon.Contains(item.id))
            {
                wonWeight += raceWeight;
            }
            totalWeight += raceWeight;
        }
        return wonWeight / totalWeight * 100;
    }
}
