using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Builds the track's sections as Curvy splines from the track data, moves the bikes from one section to the next,
    /// and rates the timing of the throttle at jumps and curves.
    /// </summary>
    public class TrackController : MonoBehaviour
    {
        public List<TrackSection> TrackSections = new List<TrackSection>();
        public CurvyInterpolation interpolation = CurvyInterpolation.CatmullRom;

        private TrackBonusesScriptableObject trackBonuses;
        private bool withOpponent;

        public TrackBonusesScriptableObject TrackBonuses
        {
            get
            {
                // Created once on demand if none was assigned, so the getters below always have an
                // object to read.
                if (trackBonuses == null) trackBonuses = ScriptableObject.CreateInstance<TrackBonusesScriptableObject>();
                return trackBonuses;
            }
        }

        public bool WithOpponent { get { return withOpponent; } }

        private RaceControlHub Hub { get { return Singleton<RaceControlHub>.Instance; } }

        /// <summary>
        /// The track alone: the opponent's bike is switched off.
        /// </summary>
        public void InitTrack(TrackDataScriptableObject trackData)
        {
            withOpponent = false;
            BikeController opponent = Hub.OpponentCtrl;
            // The opponent object is switched off, and no section listener is added for it.
            if (opponent) opponent.gameObject.SetActive(false);
            BuildTrack(trackData);
            FollowSections(Hub.PlayerCtrl);
        }

        public void InitTrackWithOpponent(TrackDataScriptableObject trackData)
        {
            withOpponent = true;
            BuildTrack(trackData);
            FollowSections(Hub.PlayerCtrl);
            FollowSections(Hub.OpponentCtrl);
        }

        private void BuildTrack(TrackDataScriptableObject trackData)
        {
            TrackSections.Clear();
            for (int s = 0; s < trackData.sections.Count; s++)
            {
                // Root objects of the race scene: the track stays put whatever moves the controller's object.
                GameObject sectionGO = new GameObject("TrackSection_" + s);
                CurvySpline spline = sectionGO.AddComponent<CurvySpline>();
                spline.Interpolation = interpolation;

                List<TrackDataScriptableObject.TrackPointData> points = trackData.sections[s].points;
                for (int i = 0; i < points.Count; i++)
                {
                    TrackDataScriptableObject.TrackPointData p = points[i];
                    GameObject cp = new GameObject("CP_" + i);
                    // The position set after parenting is in world space.
                    cp.transform.SetParent(sectionGO.transform, false);
                    cp.transform.position = new Vector3(p.x, p.y, p.z);
                    cp.AddComponent<CurvySplineSegment>();

                    // Metadata is added only where a point carries data: None, a negative camera
                    // index and an empty trigger add nothing.
                    if (p.sectionType != TrackSectionType.None)
                        cp.AddComponent<TrackSectionTypeMetadata>().sectionType = p.sectionType;
                    if (p.cameraIndex >= 0)
                        cp.AddComponent<TrackCameraMetadata>().cameraIndex = p.cameraIndex;
                    if (!string.IsNullOrEmpty(p.animationTrigger))
                        cp.AddComponent<TrackAnimationMetadata>().AnimationTriggerName = p.animationTrigger;
                    if (p.particles)
                        cp.AddComponent<TrackParticleTrigger>();
                }

                TrackSection section = new TrackSection();
                section.Spline = spline;
                TrackSections.Add(section);
            }
            Debug.Log("[TRACK CONTROLLER] Track built: " + TrackSections.Count + " sections.");
        }

        private void FollowSections(BikeController bike)
        {
            // Each call adds one more listener. A bike followed twice would advance two sections
            // at each section end, so run one Init per bike.
            bike.OnEndReached.AddListener(delegate { NextSection(bike); });
        }

        /// <summary>
        /// At the end of a section the bike goes on along the next one; at the end of the last one it stops.
        /// </summary>
        private void NextSection(BikeController bike)
        {
            int index = TrackSections.FindIndex(ts => ts.Spline == bike.Spline);
            // On the last section, or on a spline not in the list, nothing happens and the bike
            // stays stopped.
            if (index < 0 || index + 1 >= TrackSections.Count) return;

            // Runs before the spline switch, so it still sees the section just finished.
            bike.EndSectionReached();
            bike.Spline = TrackSections[index + 1].Spline;
            bike.Position = 0;
            bike.Play();
        }

        #region Timing

        /// <summary>
        /// The window a time falls in: 0 is the best, times.Length a miss.
        /// </summary>
        private static int Window(float time, float[] times)
        {
            // Times must be ascending; the first limit the time fits under wins. Example: {0.1,
            // 0.2, 0.3} with 0.15 gives 1, and with 0.5 gives 3.
            for (int i = 0; i < times.Length; i++)
            {
                if (time <= times[i]) return i;
            }
            return times.Length;
        }

        private static float Multiplier(float[] multipliers, int window, string what, bool isPlayer)
        {
            if (isPlayer) Debug.Log("[TRACK CONTROLLER] " + what + ": " + WindowName(window, multipliers.Length - 1) + ".");
            // The window is clamped to the last multiplier, so that entry is the miss value. If
            // the array is shorter than the times plus one, the outer windows share it.
            return multipliers[Mathf.Min(window, multipliers.Length - 1)];
        }

        private static string WindowName(int window, int miss)
        {
            // Windows 0 and 1 are named perfect and good, and every other window below the miss
            // index is named ok.
            if (window >= miss) return "miss";
            return window == 0 ? "perfect" : window == 1 ? "good" : "ok";
        }

        public float GetJumpStartBoostMultiplier(float time, bool isPlayer = true)
        {
            // isPlayer is ignored here and nothing is logged.
            return TrackBonuses.jumpStartBoost[Mathf.Min(Window(time, TrackBonusesData.JumpStartTimes), TrackBonuses.jumpStartBoost.Length - 1)];
        }

        public float GetJumpStartSpeedMultiplier(float time, bool isPlayer)
        {
            return Multiplier(TrackBonuses.jumpStartSpeed, Window(time, TrackBonusesData.JumpStartTimes), "Jump start", isPlayer);
        }

        public float GetCurveStartMultiplier(float time, bool isPlayer)
        {
            return Multiplier(TrackBonuses.curveStartGrip, Window(time, TrackBonusesData.CurveStartTimes), "Curve start", isPlayer);
        }

        /// <summary>
        /// onMiss runs when the throttle came outside every window, onHit when it came inside one.
        /// </summary>
        public float GetJumpEndAccMultiplier(float time, bool isPlayer, Action onMiss, Action onHit)
        {
            return EndMultiplier(TrackBonuses.jumpEndAcc, Window(time, TrackBonusesData.JumpEndTimes), "Jump end", isPlayer, onMiss, onHit);
        }

        public float GetCurveEndMultiplier(float time, bool isPlayer, Action onMiss, Action onHit)
        {
            return EndMultiplier(TrackBonuses.curveEndAcc, Window(time, TrackBonusesData.CurveEndTimes), "Curve end", isPlayer, onMiss, onHit);
        }

        private static float EndMultiplier(float[] multipliers, int window, string what, bool isPlayer, Action onMiss, Action onHit)
        {
            float value = Multiplier(multipliers, window, what, isPlayer);
            // A miss is judged against the multipliers' last index, so every window clamped into
            // that last slot runs onMiss.
            Action action = window >= multipliers.Length - 1 ? onMiss : onHit;
            if (action != null) action();
            return value;
        }

        #endregion
    }
}
