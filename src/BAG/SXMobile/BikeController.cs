/*
 * Moves one bike, either the player's or the opponent's, along the track's chain of Curvy spline
 * sections and handles its race logic from start to finish. InitBike builds the model, chooses
 * stats, camera targets and the opponent's sequencer, and measures the track one frame later.
 * While the race runs, each update takes its speed from the shared RaceControlHub, adds whip boost
 * and applies a drifting sideways offset. Control-point metadata and button-timing callbacks set
 * the bonus multipliers that other code reads. Reaching the End section records times, decides the
 * winner and schedules the end-of-race scene.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BAG.SXMobile
{
    /// <summary>
    /// Classe che mantiene i riferimenti per l'animazione della moto e del pilota.
    /// </summary>
    public class BikeController : SplineController
    {
        #region PUBLIC MEMBERS

        #region BIKE_DATA
        /// <summary>
        /// Template handed to each new BikeStats that SetStats creates, before speed, acceleration,
        /// grip and category are overwritten.
        /// </summary>
        [Header("Bike Data")]
        public BikeBaseStatsScriptableObject baseStats;
        /// <summary>
        /// Local-space height added on every SetOffset call, on top of the spline position.
        /// </summary>
        public float bikeVerticalOffset;
        /// <summary>
        /// Set by HandleControlPointMetadata from a control point's animation trigger name; no
        /// trigger name there maps to none.
        /// </summary>
        public enum bikestatus { normal, curveSx, curveMl, curveDx, jumpStart, jumpMl, jumpEnd, none };
        #endregion

        #region BIKE_MODEL

        [Header("Bike Model")]
        [SerializeField]
        private GameObject _modelContainer;

        #endregion

        #region DISPLAY

        [Header("Controller")]
        public BikeControllerType controllerType;

        #endregion

        /// <summary>
        /// Sum of all section spline lengths, filled one frame after InitBike; it reads 0 until
        /// then.
        /// </summary>
        public float TrackLength 
        { 
            get
            {
                return _trackLength;
            }
        }

        /// <summary>
        /// Assigned and initialised only for the opponent; it stays null on the player bike.
        /// </summary>
        public BikeSequencer Sequencer 
        { 
            get
            {
                return _sequencer;
            }
        }

        public Animator AnimBike
        {
            get
            {
                return bikeBuilder.AnimatorBike;
            }
        }

        public Animator AnimRider
        {
            get
            {
                return bikeBuilder.AnimatorRider;
            }
        }

        public BikeBuilder bikeBuilder;

        public BAG.SXMobile.Data.BikeStats Stats
        {
            get
            {
                return _stats;
            }
        }

        /// <summary>
        /// Static, so it is shared by every BikeController instance; it is reset by the player's
        /// initialisation and written when the player reaches the End section.
        /// </summary>
        public static float PlayerTime
        {
            get
            {
                return playerTime;
            }
        }

        /// <summary>
        /// Static counterpart for the opponent; it stays 0 until the opponent reaches End, and
        /// SetWinState treats 0 as not finished yet.
        /// </summary>
        public static float OppontTime
        {
            get
            {
                return oppontTime;
            }
        }

        /// <summary>
        /// Becomes true in Play; no code shown here sets it back to false.
        /// </summary>
        public bool Racing
        {
            get
            {
                return racing;
            }
        }

        #endregion

        #region PRIVATE_MEMBERS

        private BikeSequencer _sequencer;

        [HideInInspector]
        public AnimationHandler animationHandler;

        private float _trackLength;
        /// <summary>
        /// Total length of the sections already finished, added to in EndSectionReached and reset
        /// to 0 in _InitBike.
        /// </summary>
        private float _trackSectionsCompleteProgress;
        [HideInInspector]
        public int startAnim;
        [HideInInspector]
        public float bikeTrackOffsetTarget;
        [HideInInspector]
        public float bikeTrackOffsetCurrent;
        /// <summary>
        /// Lower and upper bound of the random sideways offset target used by SetOffset.
        /// </summary>
        public Vector2 bikeTrackOffset = new Vector2(-3,3);
        /// <summary>
        /// Lower and upper bound, in seconds, of how long one offset target is held; their mean is
        /// also the SmoothDamp time.
        /// </summary>
        public Vector2 bikeTrackOffsetTime = new Vector2(3,5);
        /// <summary>
        /// Velocity state that Mathf.SmoothDamp keeps between calls; it must persist across
        /// updates.
        /// </summary>
        float bikeTrackOffsetVel;
        float bikeTrackOffsetTimer;

        /// <summary>
        /// Child named CameraTarget, detached from the bike during player init so that
        /// SetCameraTarget alone decides its pose.
        /// </summary>
        Transform cameraTarget;

        private BAG.SXMobile.Data.BikeStats _stats;
        static public float playerTime = 0;
        public bool playerEnd;
        static public float oppontTime;
        private bool racing;

        [Header("MULTIPLAYER STATUS UI")]
        public GameObject CheckImg;
        public GameObject LoadingImg;
        public Text NameTxt;

        #endregion
        public bikestatus BikeStatus;
        #region METHODS

        /// <summary>
        /// Public entry point: first runs the synchronous setup, then starts the coroutine that
        /// measures the track after the frame ends.
        /// </summary>
        public void InitBike()
        {
            _InitBike();

            // Run one frame late, so GetCoveredTrackPercent returns 0 during that first frame.
            StartCoroutine(GetTrackLength());
        }

        /// <summary>
        /// Inizializza il BikeController.
        /// </summary>
        private void _InitBike()
        {
            // Falls back to a BikeBuilder on the same GameObject; with none found, initialisation
            // stops and the spline and camera are never set up.
            if (!bikeBuilder)
            {
                bikeBuilder = GetComponent<BikeBuilder>();
            }
            if (!bikeBuilder)
            {
                Debug.LogError("[BIKE CONTROLLER] Bike builder not found.");
                return;
            }

            // Player path: clears the shared player time, points both camera controllers at this
            // bike and picks stats from the equipped bike.
            if(controllerType == BikeControllerType.Player)
            {
                playerTime = 0;
                CameraTargetController.SetTarget(transform);
                cameraTarget = transform.Find("CameraTarget");
                if (cameraTarget != null)
                {
                    TrackCameraController.SetTarget(cameraTarget, transform);
                    // Unparented so that the bike's lateral offset and pitch are not inherited;
                    // UserAfterUpdate then moves it by hand.
                    cameraTarget.SetParent(null);
                }
                else
                {
                    TrackCameraController.SetTarget(transform);
                }

                PlayerBikeXpData equippedBikeStats = null;

                // Time-challenge races use the bike stored with the challenge; every other race
                // type uses the player's equipped bike data.
                switch (CoreGameplayData.CurrentRaceType)
                {
                    case RaceType.time:

                        Debug.Log("[BUG 1] ECQUIPPED: " + CoreGameplayData.CurrentTimeChallengeRaceData.bikeData.ID);
                        Debug.Log("[BUG 2] " + BikeData.objectList.ContainsKey(CoreGameplayData.CurrentTimeChallengeRaceData.bikeData.ID));
                        Debug.Log("[BUG 3] " + BikeStattsLevel250.objectList.ContainsKey(CoreGameplayData.CurrentTimeChallengeRaceData.bikeData.spd_lvl));

                        equippedBikeStats = CoreGameplayData.CurrentTimeChallengeRaceData.bikeData;
                        bikeBuilder.Init(equippedBikeStats.ID);
                        break;

                    default:
                        Debug.Log("[BUG 1] ECQUIPPED: " + PlayerData.Instance.equippedBike);
                        Debug.Log("[BUG 2] " + BikeData.objectList.ContainsKey("m_00 " + PlayerBikeXpData.objectList.ContainsKey(PlayerData.Instance.equippedBike)));
                        Debug.Log("[BUG 3] " + BikeStattsLevel250.objectList.ContainsKey(PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].spd_lvl));

                        equippedBikeStats = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike];
                        bikeBuilder.Init(PlayerData.Instance.EquippedBikeId);
                        break;
                }

             
                // Integer Random.Range excludes the upper bound, so this yields 0 or 1.
                startAnim = UnityEngine.Random.Range(0,2);
                // The bike's championship chooses the level table (250 or 450) that turns spd, acc
                // and grp levels into values; any other championship leaves _stats unset.
                switch (BikeData.objectList[equippedBikeStats.ID].championship)
                {
                    case championshipCategory.c250x:
                        SetStats(BikeStattsLevel250.objectList[equippedBikeStats.spd_lvl].spd, BikeStattsLevel250.objectList[equippedBikeStats.acc_lvl].acc, BikeStattsLevel250.objectList[equippedBikeStats.grp_lvl].grp, BikeCategory.Cat250SX);
                        break;
                    case championshipCategory.c450x:
                        SetStats(BikeStattsLevel450.objectList[equippedBikeStats.spd_lvl].spd, BikeStattsLevel450.objectList[equippedBikeStats.acc_lvl].acc, BikeStattsLevel450.objectList[equippedBikeStats.grp_lvl].grp, BikeCategory.Cat450SX);
                        break;
                }
            }
            else if(controllerType == BikeControllerType.Opponent)
            {
                // Opponent path: clears the shared opponent time and picks the skin id according
                // to the race type.
                oppontTime = 0;

                
                // Default id kept when the race type is not matched below, after the error is
                // logged.
                string opponentBikeIdSkin = "00";

               
                switch (CoreGameplayData.CurrentRaceType)
                {
                    case RaceType.singleplayer:
                        opponentBikeIdSkin = CoreGameplayData.CurrentRaceData.id_opponent.ToString();
                        break;
                    case RaceType.multiplayer:
                        opponentBikeIdSkin = MultiplayerManager.OpponentBikeIdSkin;
                        break;
                    case RaceType.fans:
                        opponentBikeIdSkin = MultiplayerManager.OpponentBikeIdSkin;
                        break;
                    default:
                        Debug.LogError("TODO RaceType: " + CoreGameplayData.CurrentRaceType);
                        break;
                }
               
                bikeBuilder.Init(opponentBikeIdSkin);
                // Reads the player's startAnim, so the player must already be initialised; a
                // player value of 1 gives 0 and a value of 0 gives 1.
                startAnim = Hub.PlayerCtrl.startAnim == 1 ? 0 : 1;
            }
            bikeBuilder.AnimatorRider.SetFloat("startAnimation",startAnim);

            bikeBuilder.SetRiderIkHandR(true);
            bikeBuilder.SetRiderIkHandL(true);

            // Progress restarts at the first section, with Position 0 and the controller enabled,
            // so movement begins from the track start.
            _trackSectionsCompleteProgress = 0;
            Spline = Hub.TrackCtrl.TrackSections[0].Spline;
            Position = 0;
            enabled = true;


            // The opponent's sequencer is set up after the spline is assigned and loads its stats
            // from this controller.
            if (controllerType == BikeControllerType.Opponent)
            {
                _sequencer = GetComponent<BikeSequencer>();
                _sequencer.Init();
                _sequencer.LoadStats(this);
            }

            // The animation handler is assigned elsewhere, so audio setup waits for it.
            StartCoroutine(InitEngineAudio());
        }

        /// <summary>
        /// String overload: Enum.Parse throws if the text is not a BikeCategory name, for example a
        /// stray space or a wrong name.
        /// </summary>
        public void SetStats(float speed, float acceleration, float grip, string category)
        {
            SetStats(speed, acceleration, grip, (BikeCategory)System.Enum.Parse(typeof(BikeCategory), category));
        }

        /// <summary>
        /// Builds a fresh BikeStats from baseStats on each call, so values set by earlier calls are
        /// dropped.
        /// </summary>
        public void SetStats(float speed, float acceleration, float grip, BikeCategory category)
        {
            _stats = new BAG.SXMobile.Data.BikeStats(baseStats);
            _stats.SetMaxSpeed(speed);
        
            _stats.SetAcceleration(acceleration);
            _stats.SetGrip(grip);
            _stats.SetCategory(category);
        }

        private IEnumerator GetTrackLength()
        {
            // Waits until the end of the frame, then sums every section's spline length; a track
            // of sections measuring 400 and 600 gives 1000.
            yield return CoroutineOptimization.WaitEndFrame;

            _trackLength = 0;

            foreach(TrackSection ts in Hub.TrackCtrl.TrackSections)
            {
                _trackLength += ts.Spline.Length;
            }
        }

        private IEnumerator InitEngineAudio()
        {

            // Polls once per frame until animationHandler is assigned; if it is never assigned,
            // the coroutine keeps waiting and audio never starts.
            while (animationHandler == null)
            {
                yield return CoroutineOptimization.WaitEndFrame;
            }

            animationHandler.InitAnim();
            animationHandler.InitAudio();
        }


        /// <summary>
        /// Adds the length of whichever spline is current when called, so it must run before Spline
        /// is switched to the next section.
        /// </summary>
        public void EndSectionReached()
        {
            _trackSectionsCompleteProgress += Spline.Length;
        }
                
        /// <summary>
        /// Finished sections plus the fraction of the current one: finished 300, current spline 200
        /// and BikeTF 0.25 give 300 + 50 = 350.
        /// </summary>
        public float GetCoveredTrackLength()
        {
            float currentTrackSectionCovered = BikeTF * Spline.Length;
            return _trackSectionsCompleteProgress + currentTrackSectionCovered;
        }

        /// <summary>
        /// Guards the division while the length is still 0; with 350 covered on a 1000 track it
        /// returns 0.35.
        /// </summary>
        public float GetCoveredTrackPercent()
        {
            if (_trackLength == 0)
            {
                return 0;
            }
            else
            {
                return GetCoveredTrackLength() / _trackLength;
            }
        }

        #endregion

        #region EVENT_HANDLING

        /// <summary>
        /// Gestisce tutti i metadata associati ai control point
        /// </summary>
        public void HandleControlPointMetadata(CurvySplineMoveEventArgs evt)
        {
			// Each piece of metadata on the control point is handled on its own, so a single point
			// can change animation status, fire particles and set a section type at once.
			TrackAnimationMetadata tam = evt.ControlPoint.GetMetadata<TrackAnimationMetadata>();
			if (tam != null)
			{
                // Trigger names not listed here leave BikeStatus unchanged.
                switch (tam.AnimationTriggerName) {
                    case "CurveLeft":
                        BikeStatus = bikestatus.curveSx;
                        break;
                    case "CurveMiddel":
                        BikeStatus = bikestatus.curveMl;
                        break;
                    case "CurveRight":
                        BikeStatus = bikestatus.curveDx;
                        break;
                    case "Straight":
                        BikeStatus = bikestatus.normal;
                        break;
                    case "JumpStart":
                        BikeStatus = bikestatus.jumpStart;
                        break;
                    case "JumpMiddel":
                        BikeStatus = bikestatus.jumpMl;
                        break;
                    case "JumpEnd":
                        BikeStatus = bikestatus.jumpEnd;
                        break;
                }
			}

			TrackParticleTrigger tpt = evt.ControlPoint.GetMetadata<TrackParticleTrigger>();
			if (tpt != null)
			{
				tpt.RunParticles();
			}

			// The opponent branch mirrors the player branch but reads the opponent's simulated
			// buttons and skips camera and button-UI updates.
			if(controllerType == BikeControllerType.Opponent)
			{
				TrackSectionTypeMetadata tsm = evt.ControlPoint.GetMetadata<TrackSectionTypeMetadata>();
				if(tsm != null)
				{
                    // The time is stored and the section type set first, because the pre-event
                    // checks and later post-event checks both switch on CurrentTrackSectionType
                    // and measure from this time.
                    StoreTimer();
                    CurrentTrackSectionType = tsm.sectionType;

                    // Accelerator already held on reaching an end section, or already released on
                    // reaching a start section, counts as an early (pre-event) input and is scored
                    // right away.
                    if ((tsm.sectionType == TrackSectionType.JumpEnd || tsm.sectionType == TrackSectionType.CurveEnd) &&
                        Hub.ButtonsCtrl.IsOpponentAccDown)
                    {
                        CheckPreEvtAccDown();
                       
                    }
                    else if ((tsm.sectionType == TrackSectionType.JumpStart || tsm.sectionType == TrackSectionType.CurveStart) &&
                        !Hub.ButtonsCtrl.IsOpponentAccDown)
                    {
                        CheckPreEvtAccUp();
                       
                    }
                    else if (tsm.sectionType == TrackSectionType.Bumps && Hub.ButtonsCtrl.IsOpponentWhipDown)
                    {
                        Hub.OpponentCtrl.Stats.AddBoost(1f);
                       
                    }
                    else
                    {
                        // No early input matched, so a later button event is awaited; if none
                        // arrives in time, OnFailurePost scores the section as late.
                        _preEventRegistered = false;
                        InitFailurePostCountdown();
                    }


                    // The opponent wins only if the player has not yet set playerEnd; its finish
                    // time is recorded either way.
                    if (CurrentTrackSectionType == TrackSectionType.End)
                    {
                        if (!Hub.PlayerCtrl.playerEnd)
                        { 
                            Hub.RaceCtrl.oppontWon = true;
                        }
                        oppontTime = Hub.RaceCtrl.RaceTime;
                        Debug.Log("[BIKE CONTROLLER] L'opponent ha tagliato il traguardo in: " + oppontTime);
                    }
				}
			}
			else if (controllerType == BikeControllerType.Player)
			{
				// Camera switches apply only when a track camera controller exists in the hub.
				TrackCameraMetadata tcm = evt.ControlPoint.GetMetadata<TrackCameraMetadata>();
				if(tcm != null && Hub.TrackCameraCtrl != null)
				{
					Hub.TrackCameraCtrl.ActivateCamera(tcm.cameraIndex);
                }

                TrackSectionTypeMetadata tsm = evt.ControlPoint.GetMetadata<TrackSectionTypeMetadata>();
				if(tsm != null)
				{
                    StoreTimer();
                    CurrentTrackSectionType = tsm.sectionType;

                    if ((tsm.sectionType == TrackSectionType.JumpEnd || tsm.sectionType == TrackSectionType.CurveEnd) &&
                        Hub.ButtonsCtrl.IsAccDown)
                    {
                        CheckPreEvtAccDown();
                    }
                    else if ((tsm.sectionType == TrackSectionType.JumpStart || tsm.sectionType == TrackSectionType.CurveStart) &&
                        !Hub.ButtonsCtrl.IsAccDown)
                    {
                        CheckPreEvtAccUp();
                    }
                    else if (tsm.sectionType == TrackSectionType.Bumps && Hub.ButtonsCtrl.IsWhipDown)
                    {
                        Hub.PlayerCtrl.Stats.AddBoost(1f);
                    }
                    else
                    {
                        _preEventRegistered = false;
                        InitFailurePostCountdown();
                    }


                    // Button UI is updated for every section type, after the bonus logic.
                    Hub.ButtonsCtrl.UpdateButtons(tsm.sectionType);

					// Finish: the time is recorded and play slows to 0.1 speed. Invoke uses scaled
					// time, so ToEndGameStage runs about 2 real seconds later, TimescaleOne about
					// 1 second after that, and GotoEndGame after roughly 3.7 more seconds at
					// normal speed.
					if (tsm.sectionType == TrackSectionType.End)
					{
						playerEnd = true;
						playerTime = Hub.RaceCtrl.RaceTime;
                        animationHandler.ForceWhip(2f);
                        Time.timeScale = 0.1f;
						SetWinState();
						Invoke("ToEndGameStage", 0.2f);
						Invoke("GotoEndGame", 4f);
					}
				}
			}
		}

		/// <summary>
		/// Fills CoreGameplayData with the result, according to the race type and, for single
		/// player, the race's id_race_type.
		/// </summary>
		private void SetWinState()
		{
			if (CoreGameplayData.CurrentRaceType == RaceType.singleplayer)
			{
				switch (CoreGameplayData.CurrentRaceData.id_race_type) {
					// Race types 0, 1 and 3 are decided by whether the opponent finished first;
					// only a win stores the event list.
					case 0:
						if (Hub.RaceCtrl.oppontWon) {
							CoreGameplayData.Win = false;
							Debug.Log("[BIKE CONTROLLER] Ha vinto l'opponent.");
						}else {
							CoreGameplayData.Win = true;
							CoreGameplayData.RaceEVT = Singleton<RaceControlHub>.Instance.RaceCtrl.GetEventList();
							Debug.Log("[BIKE CONTROLLER] Ha vinto il player.");
						}
						// An opponent time of 0 means the opponent has not reached End, so the
						// time comes from its sequencer instead.
						if (oppontTime == 0) {
							CoreGameplayData.opponentRaceTime = Hub.OpponentCtrl.Sequencer.racetimeOpponent;
						} else CoreGameplayData.opponentRaceTime = oppontTime;
	    				CoreGameplayData.raceTime = playerTime;
					break;
					
					case 1:
						if (Hub.RaceCtrl.oppontWon) {
							CoreGameplayData.Win = false;							
						}else {
							CoreGameplayData.Win = true;
							CoreGameplayData.RaceEVT = Singleton<RaceControlHub>.Instance.RaceCtrl.GetEventList();
						}
						if (oppontTime == 0) {
							CoreGameplayData.opponentRaceTime = Hub.OpponentCtrl.Sequencer.racetimeOpponent;
						} else CoreGameplayData.opponentRaceTime = oppontTime;
	    				CoreGameplayData.raceTime = playerTime;
					break;

					// Race type 2 compares against goal_id as a time limit; a finish time equal to
					// the goal still counts as a win.
					case 2:
                        float time = SinglePlayerRacesData.objectList[CoreGameplayData.CurrentRaceData.id].goal_id;
                        if (playerTime <= time)
                        {
                            Debug.Log("WiIN " + playerTime);
                            CoreGameplayData.Win = true;
                        }
                        else { CoreGameplayData.Win = false;
                            Debug.Log("Lose " + playerTime);
                        }
	    				CoreGameplayData.raceTime = playerTime;
					break;

					case 3:
						if (Hub.RaceCtrl.oppontWon) {
							CoreGameplayData.Win = false;
						}else {
							CoreGameplayData.Win = true;
							CoreGameplayData.RaceEVT = Singleton<RaceControlHub>.Instance.RaceCtrl.GetEventList();
						}
						if (oppontTime == 0) {
							CoreGameplayData.opponentRaceTime = Hub.OpponentCtrl.Sequencer.racetimeOpponent;
						} else CoreGameplayData.opponentRaceTime = oppontTime;
						CoreGameplayData.raceTime = playerTime;
					break;
				}
			} else if (CoreGameplayData.CurrentRaceType == RaceType.multiplayer || CoreGameplayData.CurrentRaceType == RaceType.fans)
			{
				CoreGameplayData.Win = !Hub.RaceCtrl.oppontWon;
				CoreGameplayData.RaceEVT = Singleton<RaceControlHub>.Instance.RaceCtrl.GetEventListMulty();
				CoreGameplayData.raceTime = playerTime;
			} else if (CoreGameplayData.CurrentRaceType == RaceType.time)
			{
                Debug.Log("WiIN " + playerTime);
                CoreGameplayData.Win = true;
				CoreGameplayData.raceTime = playerTime;
			} else
			{
				Debug.LogError("TODO RaceType: " + CoreGameplayData.CurrentRaceType.ToString());
			}
		}

		/// <summary>
		/// Invoked shortly after the finish: stops both engines, then shows the end stage with the
		/// rider and the stored result.
		/// </summary>
		public void ToEndGameStage()
		{
			animationHandler.StopEngine();
			if (Hub.OpponentCtrl.animationHandler)
			{
				Hub.OpponentCtrl.animationHandler.StopEngine();
			}

			EndGameStage.instance.SetEndstage(bikeBuilder.Rider,CoreGameplayData.Win);
			_hub.TrackCameraCtrl.ActivateCamera(10);
			_hub.ButtonsCtrl.HideButtons();
            // Scaled time is still 0.1 here, so this 0.1 delay lasts about one real second.
            Invoke("TimescaleOne", 0.1f);
		}

		/// <summary>
		/// Final step after the finish: stops the stadium loop, ends the race and restores normal
		/// time before loading either the end-game scene or, in the tutorial, the loading scene.
		/// </summary>
		public void GotoEndGame()
		{
			AudioManager.stopEffectLoop("Stadio");
			Hub.RaceCtrl.End();
			Time.timeScale = 1;
			if (!TutorialManager.Tutorial)
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene("EndGameNew");
			}
			else
			{
				Application.LoadLevel("StartLoading");
			}

		}
        public void TimescaleOne()
        {
            Time.timeScale = 1;
        }
		#endregion

		/// <summary>
		/// Does nothing when the bike has no CameraTarget child.
		/// </summary>
		private void SetCameraTarget(Vector3 pos, Quaternion rot)
		{
            if(cameraTarget != null)
            { 
			cameraTarget.position = pos;
			cameraTarget.rotation = rot;
            }
		}

        /// <summary>
        /// Looks up the RaceControlHub singleton on first use and caches it in _hub; ToEndGameStage
        /// reads _hub directly and depends on this getter having already run.
        /// </summary>
        private RaceControlHub Hub
        {
            get
            {
                if(_hub == null)
                {
                    _hub = Singleton<RaceControlHub>.Instance;
                }
                return _hub;
            }
        }

        private RaceControlHub _hub;

        public TrackBonusesScriptableObject TrackBonuses
        {
            get
            {
                return Hub.TrackCtrl.TrackBonuses;
            }

        }

        /// <summary>
        /// Multipliers rest at 1, the neutral value; section timing sets them, and ResetMultipliers
        /// returns them to 1.
        /// </summary>
        private float _boostMultiplier = 1;
        private float _speedMultiplier = 1;
        private float _accMultiplier = 1;
        private float _gripMultiplier = 1;

        public float BoostMultiplier
        {
            get
            {
                return _boostMultiplier;
            }
        }

        public float SpeedMultiplier
        {
            get
            {
                return _speedMultiplier;
            }
        }

        public float AccMultiplier
        {
            get
            {
                return _accMultiplier;
            }
        }

        public float GripMultiplier
        {
            get
            {
                return _gripMultiplier;
            }
        }

        private TrackSectionType _currentTrackSectionType;
        /// <summary>
        /// True when the input for the current section was scored early, so the matching post-event
        /// callback is consumed without scoring again.
        /// </summary>
        private bool _preEventRegistered = false;

        /// <summary>
        /// Set once OnFailurePost has scored the section as late; CheckPostPlayerBonuses then
        /// ignores button events.
        /// </summary>
        private bool _failurePost = false;
        /// <summary>
        /// Armed by InitFailurePostCountdown and cleared when a post-event is scored, which turns
        /// the pending OnFailurePost into a no-op.
        /// </summary>
        private bool _checkFailurePost = false;
        /// <summary>
        /// -1 until a countdown is armed; afterwards it is just past the last timing window.
        /// </summary>
        private float _failurePostTime = -1;

        /// <summary>
        /// Time.time at the last section marker; -1 means no marker time is waiting to be scored.
        /// </summary>
        private float _bikeTimer = -1;

        /// <summary>
        /// Converts the controller Position into the spline's 0 to 1 TF value.
        /// </summary>
        public float BikeTF
        {
            get
            {
                return GetTF(Position);
            }
        }

        private float _lastStoredF;

        public float LastStoredF
        {
            get
            {
                return _lastStoredF;
            }
        }

        /// <summary>
        /// Starts movement at speed 1 and opens the start gates; after this, UserAfterUpdate takes
        /// speed from the hub.
        /// </summary>
        public override void Play()
        {
            base.Play();
            Speed = 1;
            racing = true;
            GateHandler.OpenGates();
            bikeBuilder.SetRiderIkHands(true);
        }

        /// <summary>
        /// Runs after the controller has placed the bike, so the offset and camera pose start from
        /// the spline position.
        /// </summary>
        protected override void UserAfterInit()
        {
            base.UserAfterInit();

            SetOffset();
            SetCameraTarget(transform.position, Quaternion.LookRotation(transform.forward, Vector3.up));
        }



        /// <summary>
        /// Each update while playing: speed comes from the hub, boost is added for every frame the
        /// whip is held (scaled by the current boost multiplier), then the offset and camera target
        /// are applied.
        /// </summary>
        protected override void UserAfterUpdate()
        {
            if (!IsPlaying)
            {
                return;
            }
            switch (controllerType)
            {
                case BikeControllerType.Player:
                    Speed = Hub.PlayerSpeed;
                    if (Hub.ButtonsCtrl.IsWhipDown)
                    {
                        Hub.PlayerCtrl.Stats.AddBoost(_boostMultiplier);
                    }
                    break;
                case BikeControllerType.Opponent:
                    Speed = Hub.OpponentSpeed;
                    if (Hub.ButtonsCtrl.IsOpponentWhipDown)
                    {
                        Hub.OpponentCtrl.Stats.AddBoost(_boostMultiplier);
                    }
                    break;
            }

            SetOffset();

            // Forward is flattened onto the horizontal plane, so the camera target only yaws and
            // does not pitch with jumps.
            SetCameraTarget(transform.position, Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized, Vector3.up));
        }

        /// <summary>
        /// With the default (3,5) times and (-3,3) offsets, a new target in [-3,3] is picked every
        /// 3 to 5 seconds and approached with a SmoothDamp time of 4.
        /// </summary>
        void SetOffset()
        {
            if(bikeTrackOffsetTimer <= 0)
            {
                bikeTrackOffsetTimer = Random.Range(bikeTrackOffsetTime.x, bikeTrackOffsetTime.y);
                bikeTrackOffsetTarget = Random.Range(bikeTrackOffset.x, bikeTrackOffset.y);
            }

            // On JumpMiddel and Bumps sections the timer and the offset are frozen, but the last
            // offset is still applied below.
            if (_currentTrackSectionType != TrackSectionType.JumpMiddel && _currentTrackSectionType != TrackSectionType.Bumps)
            {
                bikeTrackOffsetTimer -= Time.deltaTime;
                bikeTrackOffsetCurrent = Mathf.SmoothDamp(bikeTrackOffsetCurrent, bikeTrackOffsetTarget, ref bikeTrackOffsetVel, (bikeTrackOffsetTime.x + bikeTrackOffsetTime.y) / 2);
            }

            // Applied in local space after each controller update, which places the bike on the
            // spline first, so the offset does not build up from frame to frame.
            transform.Translate(bikeTrackOffsetCurrent, bikeVerticalOffset, 0, Space.Self);
        }

        public TrackSectionType CurrentTrackSectionType
        {
            get
            {
                return _currentTrackSectionType;
            }
            set
            {
                _currentTrackSectionType = value;
            }
        }

        private void ResetMultipliers()
        {
            _boostMultiplier = 1;
            _speedMultiplier = 1;
            _accMultiplier = 1;
            _gripMultiplier = 1;
        }

        /// <summary>
        /// The start bonus sets nothing here: it resets the multipliers to 1 and schedules another
        /// reset after the start bonus duration.
        /// </summary>
        private void CheckRaceStartBonuses()
        {
            ResetMultipliers();
            
            Invoke("ResetMultipliers", TrackBonusesData.StartAccBonusDuration);
        }

        /// <summary>
        /// Called on reaching a start section with the accelerator already released; the time is
        /// measured from the release, so a release at 9.8 and a marker at 10.0 give 0.2.
        /// </summary>
        private void CheckPreEvtAccUp()
        {
            _preEventRegistered = true;
           
            float currentTime = 0;
            bool isPlayer = true;
            if (controllerType == BikeControllerType.Player)
            {
                currentTime = Time.time - Hub.ButtonsCtrl.LastAccUpTime;
            }
            else
            {
                currentTime = Time.time - Hub.ButtonsCtrl.LastOpponentAccUpTime;
                isPlayer = false;
            }

            // Only JumpStart and CurveStart can reach this method, since the caller checks those
            // types.
            switch(CurrentTrackSectionType)
            {
                case TrackSectionType.JumpStart:
                    _boostMultiplier = Hub.TrackCtrl.GetJumpStartBoostMultiplier(currentTime);
                    _speedMultiplier = Hub.TrackCtrl.GetJumpStartSpeedMultiplier(currentTime, isPlayer);
                    break;

                case TrackSectionType.CurveStart:
                    _gripMultiplier = Hub.TrackCtrl.GetCurveStartMultiplier(currentTime, isPlayer);
                    break;

                default:
                    Debug.LogError("This case should not be reached!");
                    break;

            }
        }

        /// <summary>
        /// Called on reaching an end section with the accelerator held; the time counts from the
        /// press, and the acceleration bonus is reset after its duration.
        /// </summary>
        private void CheckPreEvtAccDown()
        {
            _preEventRegistered = true;

            float currentTime = 0;
            bool isPlayer = true;
            if (controllerType == BikeControllerType.Player)
            {
                currentTime = Time.time - Hub.ButtonsCtrl.LastAccDownTime;
            }
            else
            {
                currentTime = Time.time - Hub.ButtonsCtrl.LastOpponentAccDownTime;
                isPlayer = false;
            }

            switch(CurrentTrackSectionType)
            {
                case TrackSectionType.JumpEnd:
                    // The delegate triggers a fishtail animation; when it is called is decided
                    // inside the track controller.
                    _accMultiplier = Hub.TrackCtrl.GetJumpEndAccMultiplier(currentTime, isPlayer, delegate { animationHandler.FishTail(1); }, null);
                    Invoke("ResetMultipliers", TrackBonusesData.JumpAccBonusDuration);
                    break;

                case TrackSectionType.CurveEnd:
                    _accMultiplier = Hub.TrackCtrl.GetCurveEndMultiplier(currentTime, isPlayer, delegate { animationHandler.FishTail(1); }, null);
                    Invoke("ResetMultipliers", TrackBonusesData.CurveAccBonusDuration);
                    break;

                default:
                    Debug.LogError("This case should not be reached!");
                    break;

            }
        }

        /// <summary>
        /// Arms a late-input timeout equal to the last entry of the section's timing table: times
        /// {0.1, 0.3, 0.5} schedule OnFailurePost after 0.5 s and score it with 0.501.
        /// </summary>
        private void InitFailurePostCountdown()
        {
            _failurePost = false;
            _checkFailurePost = true;

            float countdown = 1000;

            float[] times = new float[0];

            switch (CurrentTrackSectionType)
            {
                case TrackSectionType.JumpEnd:
                    times = TrackBonusesData.JumpEndTimes;
                    break;

                case TrackSectionType.JumpStart:
                    times = TrackBonusesData.JumpStartTimes;
                    break;

                case TrackSectionType.CurveEnd:
                    times = TrackBonusesData.CurveEndTimes;
                    break;

                case TrackSectionType.CurveStart:
                    times = TrackBonusesData.CurveStartTimes;
                    break;
            }

            // Section types without a table leave the array empty, so no timeout is scheduled,
            // although the check flag is still set.
            if(times.Length > 0)
            {
                countdown = times[times.Length - 1];
                _failurePostTime = countdown + 0.001f;
                Invoke("OnFailurePost", countdown);
            }
        }

        /// <summary>
        /// Timeout for a section whose input never came; it scores the section with a time just
        /// past the last window.
        /// </summary>
        private void OnFailurePost()
        {
            if (!_checkFailurePost)
            {
                return;
            }

            _failurePost = true;

            bool isPlayer = controllerType == BikeControllerType.Player;

            switch(CurrentTrackSectionType)
            {
                case TrackSectionType.JumpStart:
                    _boostMultiplier = Hub.TrackCtrl.GetJumpStartBoostMultiplier(_failurePostTime, false);
                    _speedMultiplier = Hub.TrackCtrl.GetJumpStartSpeedMultiplier(_failurePostTime, isPlayer);
                    break;
                case TrackSectionType.CurveStart:
			    _gripMultiplier = Hub.TrackCtrl.GetCurveStartMultiplier(_failurePostTime, isPlayer);
            	break;
                case TrackSectionType.JumpEnd:
				    _accMultiplier = Hub.TrackCtrl.GetJumpEndAccMultiplier(_failurePostTime, isPlayer, delegate { animationHandler.FishTail(1); }, null);
				    Invoke("ResetMultipliers", TrackBonusesData.JumpAccBonusDuration);
            	break;

				case TrackSectionType.CurveEnd:
				    _accMultiplier = Hub.TrackCtrl.GetCurveEndMultiplier(_failurePostTime, isPlayer, delegate { animationHandler.FishTail(1); }, null);
				    Invoke("ResetMultipliers", TrackBonusesData.CurveAccBonusDuration);
            	break;
            }
                   
        }

        /// <summary>
        /// Called with "au" or "ad" when the accelerator is released or pressed; the time since the
        /// section marker decides the bonus.
        /// </summary>
        public void CheckPostPlayerBonuses(string evtType)
        {
            if (_failurePost) return;

            // An early input was already scored for this section, so this event only clears the
            // flag and the stored timer.
            if (_preEventRegistered)
            {
                _preEventRegistered = false;
                _bikeTimer = -1;
                return;
            }

            // None means no section marker has been passed yet, so the input counts as the race
            // start.
            if(CurrentTrackSectionType == TrackSectionType.None)
            {
                CheckRaceStartBonuses();
            }
            else
            {
                // Without a stored marker time there is nothing to measure against; a second event
                // after scoring also returns here.
                if (_bikeTimer < 0)
                    return;

                ResetMultipliers();

                // Time from marker to input: a marker at 10.0 and a press at 10.3 give 0.3.
                float timePost = Time.time - _bikeTimer;

                switch (evtType)
                {
                    case "au":
                        CheckPostEvtAccUp(timePost);
                        _checkFailurePost = false;
                        _bikeTimer = -1;
                        break;

                    case "ad":
                        CheckPostEvtAccDown(timePost);
                        _checkFailurePost = false;
                        _bikeTimer = -1;
                        break;
                }
            }
        }

        /// <summary>
        /// Only start sections react to a release; on other section types the multipliers stay at
        /// the 1s set just before.
        /// </summary>
        private void CheckPostEvtAccUp(float timePost)
        {
            bool isPlayer = controllerType == BikeControllerType.Player;

            switch (CurrentTrackSectionType)
            {
                case TrackSectionType.JumpStart:
                    _boostMultiplier = Hub.TrackCtrl.GetJumpStartBoostMultiplier(timePost);
                    _speedMultiplier = Hub.TrackCtrl.GetJumpStartSpeedMultiplier(timePost, isPlayer);
                    break;

                case TrackSectionType.CurveStart:
                    _gripMultiplier = Hub.TrackCtrl.GetCurveStartMultiplier(timePost, isPlayer);
                    break;
            }
        }

        /// <summary>
        /// Only end sections react to a press; each bonus is reset after its own duration.
        /// </summary>
        private void CheckPostEvtAccDown(float timePost)
        {
            bool isPlayer = controllerType == BikeControllerType.Player;

            switch (CurrentTrackSectionType)
            {
                case TrackSectionType.JumpEnd:
                    _accMultiplier = Hub.TrackCtrl.GetJumpEndAccMultiplier(timePost, isPlayer, delegate { animationHandler.FishTail(1); }, null);
                    Invoke("ResetMultipliers", TrackBonusesData.JumpAccBonusDuration);
                    break;

                case TrackSectionType.CurveEnd:
                    _accMultiplier = Hub.TrackCtrl.GetCurveEndMultiplier(timePost, isPlayer, delegate { animationHandler.FishTail(1); }, null);
                    Invoke("ResetMultipliers", TrackBonusesData.CurveAccBonusDuration);
                    break;
            }
        }

        private void StoreTimer()
        {
            _bikeTimer = Time.time;
        }

        /// <summary>
        /// Finds the segment at the current TF, logs when it changes, and stores the nearest F on
        /// that segment to the bike's world position.
        /// </summary>
        private void StoreF()
        {
            float tf = GetTF(Position);
            CurvySplineSegment segment = Spline.TFToSegment(tf);
            if (segment != _lastSegment)
            {
                _lastSegment = segment;
                Debug.Log("Segment >>>>>>>>>>>>><: " + segment);
            }

            _lastStoredF = segment.GetNearestPointF(transform.position);
            Debug.Log("Last stored F: " + _lastStoredF);
        }

        private CurvySplineSegment _lastSegment;

        static Dictionary<string, int> wf;
    }
}
