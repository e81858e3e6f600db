using UnityEngine;
using UnityEngine.Events;
using BAG.SXMobile;

/// <summary>
/// Picks the track and race mode from the current race setup at start, then initialises the track
/// and race controllers.
/// </summary>
public class _Init : MonoBehaviour {
    RaceControlHub _hub;

    //Race
    [SerializeField][Range(0, 3)] private int _raceType = 2;
    [SerializeField] private string _tracksDataId = "T_00";    //TrackId

    /// <summary>
    /// These delays are applied only when above zero; otherwise the race controller keeps its own
    /// value. Type 1 uses the overtaking delay, and type 3 uses the defense delay.
    /// </summary>
    [SerializeField] private float _overtakingDelay = 2.0f;
    [SerializeField] private float _defenseDelay = 2.0f;

    //------------------------------------------------------------------------------
    private void Start() {
        //Setting info to inits
        //Race
        switch (CoreGameplayData.CurrentRaceType) {
            // The serialized values are the defaults; an unhandled race type logs an error and
            // keeps them.
            case RaceType.singleplayer:
                _raceType = CoreGameplayData.CurrentRaceData.id_race_type;
                _tracksDataId = CoreGameplayData.CurrentRaceData.id_track;
                break;
            case RaceType.multiplayer:
                _raceType = 0;
                // Track ids are "T_" plus the track number, which forms the asset name under
                // TracksData.
                _tracksDataId = "T_" + MultiplayerManager.currentTrackId;
                break;
            case RaceType.fans:
                _raceType = 0;
                _tracksDataId = "T_" + MultiplayerManager.currentTrackId;
                break;
            case RaceType.time:
                _raceType = 2;
                _tracksDataId = "T_" + CoreGameplayData.CurrentTimeChallengeRaceData.track;
                break;
            default:
                Debug.LogError("TODO RaceType: " + CoreGameplayData.CurrentRaceType);
                break;
        }

        // Sets raceType, the delays and the track on the controllers, so it has to run before
        // RaceCtrl.Init.
        InitRaceType();

        Hub.RaceCtrl.Init();
    }

    private void InitRaceType() {
        var trackData = Resources.Load<TrackDataScriptableObject>("TracksData/" + _tracksDataId);
        // A missing asset is only logged, and the null trackData is still passed on.
        if (trackData == null) {
            Debug.LogError("[INIT] Error loading TrackDataScriptableObject at: 'TracksData/" + _tracksDataId + "'.");
        }
        else {
            Debug.Log("[INIT] Loaded track data: " + trackData);
        }

        Hub.RaceCtrl.raceType = _raceType;

        // Types 0, 1 and 3 add an opponent. Type 2 and unknown values set up the track alone.
        switch (_raceType) {
            case 0:
                Hub.TrackCtrl.InitTrackWithOpponent(trackData);
                break;

            case 1:
                if (_overtakingDelay > 0)
                    Hub.RaceCtrl.overtakingDelay = _overtakingDelay;

                Hub.TrackCtrl.InitTrackWithOpponent(trackData);
                break;

            case 3:
                if (_defenseDelay > 0)
                    Hub.RaceCtrl.defenseDelay = _defenseDelay;

                Hub.TrackCtrl.InitTrackWithOpponent(trackData);
                break;

            case 2:
                Hub.TrackCtrl.InitTrack(trackData);
                break;

            default:
                Debug.LogError("TODO: " + _raceType.ToString());
                Hub.TrackCtrl.InitTrack(trackData);
                break;
        }
    }

    /// <summary>
    /// Fetched lazily because Start can use it before anything else assigns it.
    /// </summary>
    private RaceControlHub Hub {
        get {
            if (_hub == null)
                _hub = Singleton<RaceControlHub>.Instance;
            return _hub;
        }
    }
}
