using System.Collections;
using System.Collections.Generic;
using PlayFab.Json;
using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Race clock, start (with the overtaking and defense delays), bike speeds, winner and the player's event log.
    /// raceType: 0 race, 1 overtaking (the opponent starts first), 2 time trial (no opponent), 3 defense (the player
    /// starts first).
    /// </summary>
    public class RaceController : MonoBehaviour
    {
        public int raceType;
        public float overtakingDelay = 2f;
        public float defenseDelay = 2f;
        public float countdown = 3f;
        public bool oppontWon;

        [Header("Speed")]
        public float deceleration = 2f;
        public float boostSpeedMultiplier = 1.25f;
        public float boostUsePerSecond = 25f;

        private RaceStatus raceStatus = RaceStatus.None;
        private float playerStartTime = -1;
        private float opponentStartTime = -1;
        private float endTime;
        private bool withOpponent, playerStarted, opponentStarted;
        private readonly List<object> events = new List<object>();

        public RaceStatus RaceStatus { get { return raceStatus; } }

        /// <summary>
        /// Seconds since the player's start (0 before it).
        /// </summary>
        public float RaceTime
        {
            get
            {
                if (playerStartTime < 0) return 0;
                return Mathf.Max(0, (raceStatus == RaceStatus.Ended ? endTime : Time.time) - playerStartTime);
            }
        }

        private RaceControlHub Hub { get { return Singleton<RaceControlHub>.Instance; } }

        public void Init()
        {
            raceStatus = RaceStatus.None;
            oppontWon = false;
            playerStarted = opponentStarted = false;
            playerStartTime = opponentStartTime = -1;
            events.Clear();
            withOpponent = Hub.TrackCtrl.WithOpponent;
            Hub.PlayerSpeed = Hub.OpponentSpeed = Hub.PlayerAcc = 0;
            Debug.Log("[RACE CONTROLLER] Init race type " + raceType + (withOpponent ? " with opponent." : "."));
            StartCoroutine(StartRace());
        }

        private IEnumerator StartRace()
        {
            // At once, before any Update: the race's labels read the bikes' stats every frame. (The engine audio
            // waits for AnimationHandler.Start on its own.)
            Hub.PlayerCtrl.InitBike();
            if (withOpponent)
            {
                Hub.OpponentCtrl.InitBike();
            }

            yield return new WaitForSeconds(countdown);

            playerStartTime = Time.time + (raceType == 1 ? overtakingDelay : 0);
            opponentStartTime = Time.time + (raceType == 3 ? defenseDelay : 0);
            raceStatus = RaceStatus.Ongoing;
            Debug.Log("[RACE CONTROLLER] Race started.");
        }

        private void Update()
        {
            if (raceStatus != RaceStatus.Ongoing) return;

            ButtonsController buttons = Hub.ButtonsCtrl;
            if (!playerStarted && Time.time >= playerStartTime)
            {
                playerStarted = true;
                Hub.PlayerCtrl.Play();
            }
            if (withOpponent && !opponentStarted && Time.time >= opponentStartTime)
            {
                opponentStarted = true;
                Hub.OpponentCtrl.Play();
            }

            float acc;
            if (playerStarted)
            {
                Hub.PlayerSpeed = NextSpeed(Hub.PlayerCtrl, Hub.PlayerSpeed, buttons.IsAccDown, buttons.IsBoostDown, out acc);
                Hub.PlayerAcc = acc;
            }
            if (opponentStarted)
            {
                Hub.OpponentSpeed = NextSpeed(Hub.OpponentCtrl, Hub.OpponentSpeed, buttons.IsOpponentAccDown, buttons.IsOpponentBoostDown, out acc);
            }
        }

        /// <summary>
        /// Throttle down: towards MaxSpeed (times the jump speed bonus); throttle up: back to MinSpeed. On the jump the
        /// speed is kept; in a curve it goes to what the grip allows (times the curve grip bonus), whatever the throttle.
        /// Boost raises the top speed while it lasts.
        /// </summary>
        private float NextSpeed(BikeController bike, float speed, bool throttle, bool boost, out float acc)
        {
            BAG.SXMobile.Data.BikeStats stats = bike.Stats;
            TrackSectionType section = bike.CurrentTrackSectionType;
            if (section == TrackSectionType.JumpStart || section == TrackSectionType.JumpMiddel)
            {
                acc = 0;
                return speed;
            }

            float top = stats.MaxSpeed * bike.SpeedMultiplier;
            float target = throttle ? top : stats.MinSpeed;
            if (section == TrackSectionType.CurveStart)
            {
                target = stats.MaxSpeed * Mathf.Clamp(stats.Grip * bike.GripMultiplier, 0.5f, 1f);
            }
            if (boost && stats.ActualBoost > 0)
            {
                stats.UseBoost(boostUsePerSecond * Time.deltaTime);
                target = Mathf.Max(target, top * boostSpeedMultiplier);
            }

            if (speed < target)
            {
                acc = stats.Acceleration * bike.AccMultiplier;
                return Mathf.Min(speed + acc * Time.deltaTime, target);
            }
            acc = -deceleration;
            return Mathf.Max(speed + acc * Time.deltaTime, target);
        }

        /// <summary>
        /// Records one player input (ad/au throttle, wd/wu whip, bd/bu boost) at the race time.
        /// </summary>
        public void AddEvent(string evt)
        {
            Dictionary<string, object> e = new Dictionary<string, object>();
            e["t"] = System.Math.Round(RaceTime, 3);
            e["e"] = evt;
            events.Add(e);
        }

        public string GetEventList()
        {
            return PlayFabSimpleJson.SerializeObject(EventList());
        }

        public string GetEventListMulty()
        {
            Dictionary<string, object> list = EventList();
            PlayerData player = PlayerData.Instance;
            list["nm"] = player.name;
            list["id"] = player.equippedBike;
            list["sk"] = player.equippedSkin;
            list["im"] = player.ProfileImageUrl;
            PlayerBikeXpData bike;
            if (PlayerBikeXpData.objectList.TryGetValue(player.equippedBike, out bike))
            {
                list["b_lvl"] = bike.bike_lvl;
                list["spd"] = bike.spd_lvl;
                list["acc"] = bike.acc_lvl;
                list["grp"] = bike.grp_lvl;
            }
            return PlayFabSimpleJson.SerializeObject(list);
        }

        private Dictionary<string, object> EventList()
        {
            Dictionary<string, object> list = new Dictionary<string, object>();
            list["rt"] = System.Math.Round(BikeController.PlayerTime, 3);
            list["evt"] = events;
            return list;
        }

        public void End()
        {
            if (raceStatus == RaceStatus.Ongoing) endTime = Time.time;
            raceStatus = RaceStatus.Ended;
            Debug.Log("[RACE CONTROLLER] Race ended. Player time: " + BikeController.PlayerTime + ", opponent won: " + oppontWon);
        }
    }
}
