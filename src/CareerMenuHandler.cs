using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Career screen with one button per championship, city buttons for the selected one, and overall
/// progress.
/// </summary>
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
    /// Buttons must exist before the first one is selected. With no championships, index 0 throws.
    /// </summary>
    void Start () {
        populateChampionship();
        SetSelected(CareerChampionshipBtnList[0].gameObject.GetComponent<CareerChampionshipBarButtonHandler>().Data);
        float aux = PercProgression();
        progression.text = aux.ToString("0.0")+"%";
        // fillAmount takes 0..1, so the percentage is divided by 100.
        progressionBar.fillAmount = aux/100;
	}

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
    /// Appends to both lists without clearing them first.
    /// </summary>
    void populateChampionship()
    {
        GameObject aux;

        foreach (var dt in CareerChampionshipData.objectList.Values)
        {
            aux = Instantiate(CareerChampionshipBtn);
            championBtnList.Add(aux);
            aux.GetComponent<RectTransform>().SetParent(ChampionshipParentObj.transform, false);
            aux.GetComponent<CareerChampionshipBarButtonHandler>().InitializeBtn(dt);
            // foreach gives each iteration its own dt, so every listener keeps its own
            // championship.
            aux.GetComponent<Button>().onClick.AddListener(() => ChampionshipBtnClick(dt));
            CareerChampionshipBtnList.Add(aux);
        }
    }

    /// <summary>
    /// Destroys the previous city buttons before building the new set.
    /// </summary>
    private void populateCity() {

        for (int i = 0; i < cityBtnList.Count; i++)
        {
            Destroy(cityBtnList[i]);
        }
        cityBtnList.Clear();
        GameObject aux;
        for (int i = 0; i < SelectedChampionship.citys.Count; i++)
        {
            // Every id in citys must exist in CareerCityData.objectList, or the lookup throws.
            CareerCityData dt = CareerCityData.objectList[SelectedChampionship.citys[i]];
            aux = Instantiate(CareerCityBtn);
            cityBtnList.Add(aux);
            int temp_isComplete = CheckCompleteCity(SelectedChampionship, dt);
            int lockLevel = CheckLockCity(SelectedChampionship, dt);
            aux.GetComponent<RectTransform>().SetParent(CityParentObj.transform, false);
            aux.GetComponent<CareerPrefabHandler>().InitializeBtn(dt, temp_isComplete, lockLevel);
            // dt is declared inside the loop, so each listener captures its own city.
            aux.GetComponent<Button>().onClick.AddListener(() => RaceBtnClick(dt));
            CareerCityBtnList.Add(aux);
        }

    }

    /// <summary>
    /// Rebuilds the cities, then highlights the matching championship by id.
    /// </summary>
    void SetSelected(CareerChampionshipData DataToLoad) {
        SelectedChampionship = DataToLoad;
        populateCity();
        for (int i = 0; i < CareerChampionshipBtnList.Count; i++)
        {
            CareerChampionshipBarButtonHandler aux = CareerChampionshipBtnList[i].GetComponent<CareerChampionshipBarButtonHandler>();
            if (aux.Data.id == DataToLoad.id)
            {
                aux.backGround.sprite = aux.selectedImg;
            }
            else {
                aux.backGround.sprite = aux.notSelectedImg;
            }
        }
    }

    /// <summary>
    /// Counts won races in this championship and city. CareerPrefabHandler treats 4 as complete.
    /// </summary>
    private int CheckCompleteCity(CareerChampionshipData ChampionshipData, CareerCityData CityData)
    {
        int isComplete = 0;
        int idChamp = ChampionshipData.id;
        int idCity = CityData.id;
        List<int> SinglePlayerRacesList = new List<int>();
        // objectList is indexed by 0..Count-1, so those must be its keys.
        for (int i = 0; i < SinglePlayerRacesData.objectList.Count; i++)
        {
            if (SinglePlayerRacesData.objectList[i].id_championship == idChamp && SinglePlayerRacesData.objectList[i].id_city == idCity)
            {
                SinglePlayerRacesList.Add(SinglePlayerRacesData.objectList[i].id);
            }
        }
        for (int i = 0; i < SinglePlayerRacesList.Count; i++)
        {
            if (PlayerData.Instance.RacesWon.Contains(SinglePlayerRacesList[i]))
            {
                isComplete++;
            }
        }
        return isComplete;
    }

    /// <summary>
    /// The first matching race's livello_player is the city's unlock level. Returns 0 when no race
    /// matches.
    /// </summary>
    private int CheckLockCity(CareerChampionshipData championshipData,CareerCityData cityData)
    {
        int isLock = 0;
        int idChamp = championshipData.id;
        int idCity = cityData.id;
        for (int i = 0; i < SinglePlayerRacesData.objectList.Count; i++)
        {
            if (SinglePlayerRacesData.objectList[i].id_championship == idChamp && SinglePlayerRacesData.objectList[i].id_city == idCity)
            {
                isLock = SinglePlayerRacesData.objectList[i].livello_player;
                break;
            }
        }
        return isLock;
    }

    /// <summary>
    /// Each race weighs 16 divided by its championship's city count, so a championship with 4
    /// cities gives 4 per race and one with 8 gives 2. The 16 cancels out in the ratio. With no
    /// races, 0/0 gives NaN.
    /// </summary>
    private float PercProgression()
    {
        float aux = 0;
        float NumCity = 16;
        float PercForcity = 0;
        float totalPerc = 0;
            foreach (var item in SinglePlayerRacesData.objectList.Values)
            {
                float PercChampion = NumCity / (CareerChampionshipData.objectList[item.id_championship].citys.Count);
                if (PlayerData.Instance.RacesWon.Contains(item.id))
                {
                    PercForcity += PercChampion;
                }
                totalPerc += PercChampion;
            }
        aux = PercForcity/totalPerc;
        return aux * 100;
    }
}
