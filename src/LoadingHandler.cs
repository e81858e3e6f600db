/*
 * Fills a loading screen's text fields with details of the race about to start, then starts
 * loading the "Core" scene asynchronously. Which fields are set depends on
 * CoreGameplayData.CurrentRaceType. Single-player races show the race type, the city, and either a
 * goal time or the opponent's rider and bike. Multiplayer and fans races show the opponent from
 * MultiplayerManager, and time challenges show the time to beat and the rider's name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingHandler : MonoBehaviour {

    public Text infochamp;
    public Text inforace;
    public Text infocity;

    public UITextLocalized infolbl;

    public Text infobike;
    int assetBundleNumber;

    // Use this for initialization
    void Start()
    {
        // The "loading" placeholder stays on inforace only when SetLoadingInfo leaves it
        // unchanged, as it does in the default case.
        inforace.text = "loading";
        SetLoadingInfo();
        StartCoroutine(UpdateLoadingBar());
    }

    IEnumerator UpdateLoadingBar()
    {
        // The returned operation is not awaited: the coroutine yields one frame and ends while the
        // load continues in the background.
        SceneManager.LoadSceneAsync("Core");
        yield return null;
    }

    void SetLoadingInfo()
    {
        switch (CoreGameplayData.CurrentRaceType)
        {
            case RaceType.singleplayer:
                inforace.text = RaceTypeData.objectList[CoreGameplayData.CurrentRaceData.id_race_type].name;
                infocity.text = CareerCityData.objectList[CoreGameplayData.CurrentRaceData.id_city].name;

                //if trick we skip champ and put time = goal time. else put the champ
                if (CoreGameplayData.CurrentRaceData.id_race_type == 2)
                {
                    // goal_id is read as seconds. For 83.5 this gives minute 1, second 23 and
                    // milliseconds 500, shown as "1:23.500".
                    int goaltime = (int)CoreGameplayData.CurrentRaceData.goal_id;
                    int minute = goaltime / 60;
                    int second = goaltime % 60;

                    float goalMilliseconds = CoreGameplayData.CurrentRaceData.goal_id * 1000f;
                    int milliseconds = ((int)goalMilliseconds % 1000);

                    infochamp.text = string.Format("{0}:{1:00}.{2:000}", minute, second, milliseconds);
                    // The localized label switches to "lbl_loading_time" because infochamp now
                    // holds a time instead of a rider.
                    infolbl.loc_Text = "lbl_loading_time";
                }
                else
                {
                    // Opponent bike and rider both come from the BikeData entry at id_opponent:
                    // manufacturer and model on two lines, then rider number and surname.
                    infobike.text = "" + BikeData.objectList[CoreGameplayData.CurrentRaceData.id_opponent].manufacturer + "\n" + BikeData.objectList[CoreGameplayData.CurrentRaceData.id_opponent].model;

                    infochamp.text = "" + BikeData.objectList[CoreGameplayData.CurrentRaceData.id_opponent].number + " " + BikeData.objectList[CoreGameplayData.CurrentRaceData.id_opponent].surname;
                }

                break;
            case RaceType.multiplayer:
                // Multiplayer and fans set the same fields: race and city are blanked, and the
                // opponent's name and bike come from MultiplayerManager.
                inforace.text = string.Empty;
                infocity.text = string.Empty;
                infobike.text = BikeData.objectList[MultiplayerManager.OpponentBikeId].manufacturerName + " " + BikeData.objectList[MultiplayerManager.OpponentBikeId].modelName;
                infochamp.text = MultiplayerManager.OpponentName;
                break;
            case RaceType.fans:
                inforace.text = string.Empty;
                infocity.text = string.Empty;
                infobike.text = BikeData.objectList[MultiplayerManager.OpponentBikeId].manufacturerName + " " + BikeData.objectList[MultiplayerManager.OpponentBikeId].modelName;
                infochamp.text = MultiplayerManager.OpponentName;
                break;
            case RaceType.time:
                {
                    inforace.text = LocalizedString.GetText("lbl_timeChallenge");
                    infochamp.text = TimeChallengeHandler.timeToBeat;
                    infolbl.loc_Text = "lbl_loading_time";
                    // The challenge rider's name is shown upper-cased in the city field.
                    infocity.text = TimeChallengeManager.CurrentChallenge.RiderName.ToUpper();
                }
                break;
            default:
                Debug.LogError("TODO RaceType: " + CoreGameplayData.CurrentRaceType);
                break;
        }
    }
}
