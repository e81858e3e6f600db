/*
 * Builds the career menu. It creates one button per championship, then, for the selected
 * championship, one button per city with its won-race count and unlock level, plus an overall
 * progress bar. Start creates the championship buttons before selecting the first one, since
 * SetSelected restyles those buttons. Selecting a championship replaces the city buttons, and a
 * city click opens the race panel for that championship and city. Records come from the static
 * objectList tables, and wins come from PlayerData.Instance.RacesWon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class CareerMenuHandler : MonoBehaviour {

    public GameObject CareerChampionshipBtn;
    public GameObject CareerCityBtn;
    [HideInInspector]
    public List<GameObject> CareerChampionshipBtnList;
    [HideInInspector]
    public List<GameObject> CareerCityBtnList;
    public GameObject ChampionshipParentObj;
    public GameObject CityParentObj;
    public GameObject RaceButonPnl;
    public CareerChampionshipData SelectedChampionship;
    public Animation Anim;

    [Header("Progression")]
    public Text progression;
    public Image progressionBar;

    private List<GameObject> cityBtnList = new List<GameObject>();
    private List<GameObject> championBtnList = new List<GameObject>();
    

    /// <summary>
    /// Needs at least one championship, because it selects the first button's data. A percent of
    /// 37.5 shows as "37.5%" and fills the bar to 0.375.
    /// </summary>
    void Start () {
        populateChampionship();
        SetSelected(CareerChampionshipBtnList[0].gameObject.GetComponent<CareerChampionshipBarButtonHandler>().Data);
        float percent = PercProgression();
        progression.text = percent.ToString("0.0")+"%";
        progressionBar.fillAmount = percent/100;
	}

    /// <summary>
    /// Shows the race panel and sets the careerrace navigation position before filling the panel
    /// with the selected championship and the clicked city.
    /// </summary>
    public void RaceBtnClick(CareerCityData DataToLoad) {
        AudioManager.playEffect("Click_avanti");
        RaceButonPnl.SetActive(true);
        NavigationController.Instance.setPosition(navPosition.careerrace);
        RaceButonPnl.GetComponent<CareerRaceMenuHandler>().SetButtons(SelectedChampionship, DataToLoad);
    }

    public void ChampionshipBtnClick(CareerChampionshipData DataToLoad)
    {
        Anim.Play();
        AudioManager.playEffect("Click_Navigation");
        SetSelected(DataToLoad);
    }

    /// <summary>
    /// A foreach variable is new on every iteration, so each listener keeps the championship of its
    /// own button.
    /// </summary>
    void populateChampionship()
    {
        GameObject button;

        foreach (var dt in CareerChampionshipData.objectList.Values)
        {
            button = Instantiate(CareerChampionshipBtn);
            championBtnList.Add(button);
            button.GetComponent<RectTransform>().SetParent(ChampionshipParentObj.transform, false);
            button.GetComponent<CareerChampionshipBarButtonHandler>().InitializeBtn(dt);
            button.GetComponent<Button>().onClick.AddListener(() => ChampionshipBtnClick(dt));
            CareerChampionshipBtnList.Add(button);
        }
    }

    /// <summary>
    /// Destroys the previous city buttons first. It then creates one button per id in the selected
    /// championship's citys list, in that order, and each id must be a key of
    /// CareerCityData.objectList.
    /// </summary>
    private void populateCity() {

        for (int i = 0; i < cityBtnList.Count; i++)
        {
            Destroy(cityBtnList[i]);
        }
        cityBtnList.Clear();
        GameObject button;
        for (int i = 0; i < SelectedChampionship.citys.Count; i++)
        {
            CareerCityData dt = CareerCityData.objectList[SelectedChampionship.citys[i]];
            button = Instantiate(CareerCityBtn);
            cityBtnList.Add(button);
            int racesWon = CheckCompleteCity(SelectedChampionship, dt);
            int lockLevel = CheckLockCity(SelectedChampionship, dt);
            button.GetComponent<RectTransform>().SetParent(CityParentObj.transform, false);
            button.GetComponent<CareerPrefabHandler>().InitializeBtn(dt, racesWon, lockLevel);
            button.GetComponent<Button>().onClick.AddListener(() => RaceBtnClick(dt));
            CareerCityBtnList.Add(button);
        }

    }

    /// <summary>
    /// Compares by id, so only buttons whose data id matches get selectedImg and all others get
    /// notSelectedImg.
    /// </summary>
    void SetSelected(CareerChampionshipData DataToLoad) {
        SelectedChampionship = DataToLoad;
        populateCity();
        for (int i = 0; i < CareerChampionshipBtnList.Count; i++)
        {
            CareerChampionshipBarButtonHandler barButton = CareerChampionshipBtnList[i].GetComponent<CareerChampionshipBarButtonHandler>();
            if (barButton.Data.id == DataToLoad.id)
            {
                barButton.backGround.sprite = barButton.selectedImg;
            }
            else {
                barButton.backGround.sprite = barButton.notSelectedImg;
            }
        }
    }

    /// <summary>
    /// Collects the ids of races that match both ids, then counts how many the player has won. For
    /// example, three matching races with two won returns 2.
    /// </summary>
    private int CheckCompleteCity(CareerChampionshipData ChampionshipData, CareerCityData CityData)
    {
        int wonCount = 0;
        int idChamp = ChampionshipData.id;
        int idCity = CityData.id;
        List<int> raceIds = new List<int>();
        for (int i = 0; i < SinglePlayerRacesData.objectList.Count; i++)
        {
            if (SinglePlayerRacesData.objectList[i].id_championship == idChamp && SinglePlayerRacesData.objectList[i].id_city == idCity)
            {
                raceIds.Add(SinglePlayerRacesData.objectList[i].id);
            }
        }
        for (int i = 0; i < raceIds.Count; i++)
        {
            if (PlayerData.Instance.RacesWon.Contains(raceIds[i]))
            {
                wonCount++;
            }
        }
        return wonCount;
    }

    /// <summary>
    /// Returns livello_player of the first matching race in index order, or 0 when none match.
    /// </summary>
    private int CheckLockCity(CareerChampionshipData championshipData,CareerCityData cityData)
    {
        int unlockLevel = 0;
        int idChamp = championshipData.id;
        int idCity = cityData.id;
        for (int i = 0; i < SinglePlayerRacesData.objectList.Count; i++)
        {
            if (SinglePlayerRacesData.objectList[i].id_championship == idChamp && SinglePlayerRacesData.objectList[i].id_city == idCity)
            {
                unlockLevel = SinglePlayerRacesData.objectList[i].livello_player;
                break;
            }
        }
        return unlockLevel;
    }

    /// <summary>
    /// Each race weighs 16 divided by its championship's city count. For example, a 2-city
    /// championship with 4 races gives 8 each (32), and a 4-city one with 4 races gives 4 each
    /// (16); winning only the first championship gives 32/48 = 66.7%. With no races, both sums are
    /// 0 and the float result is NaN.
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
        return wonWeight/totalWeight * 100;
    }
}
