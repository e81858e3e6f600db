using System.Collections.Generic;
using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Drives the opponent: replays the recorded inputs of a multiplayer/fans replay (MultiplayerManager's sequence,
    /// served by "ReadReplayGG"), or, with none, rides as a plain rider that lets go of the throttle at jumps and curves
    /// and takes it again after them, one reaction time late (no whip, no boost).
    /// </summary>
    public class BikeSequencer : MonoBehaviour
    {
        /// <summary>
        /// The opponent's finish time once it has crossed the line; before that, an estimate
        /// refreshed every racing frame.
        /// </summary>
        public float racetimeOpponent;
        public float reactionTime = 0.3f;

        private BikeController bike;
        private readonly List<float> times = new List<float>();
        private readonly List<string> inputs = new List<string>();
        private int next;
        private bool replay;
        /// <summary>
        /// -1 means not started yet; Update sets it on the first racing frame.
        /// </summary>
        private float startTime = -1;
        private bool wantAcc;
        /// <summary>
        /// -1 means no throttle change is pending.
        /// </summary>
        private float changeAt = -1;

        private RaceControlHub Hub { get { return Singleton<RaceControlHub>.Instance; } }

        /// <summary>
        /// Must run before the race. It resets all replay and plain-rider state, so the same
        /// sequencer can be used again.
        /// </summary>
        public void Init()
        {
            bike = GetComponent<BikeController>();
            times.Clear();
            inputs.Clear();
            next = 0;
            startTime = -1;
            wantAcc = false;
            changeAt = -1;
            racetimeOpponent = 0;

            Dictionary<string, object> sequence = Sequence();
            object evt;
            if (sequence != null && sequence.TryGetValue("evt", out evt) && evt is List<object>)
            {
                foreach (object o in (List<object>)evt)
                {
                    Dictionary<string, object> e = o as Dictionary<string, object>;
                    // Entries that are not dictionaries are skipped. An entry lacking "t" or "e"
                    // throws from the dictionary indexer.
                    if (e == null) continue;
                    // Invariant culture, so a string time such as "1.5" parses the same on any
                    // device locale.
                    times.Add(System.Convert.ToSingle(e["t"], System.Globalization.CultureInfo.InvariantCulture));
                    inputs.Add(e["e"].ToString());
                }
            }
            // An empty or missing event list falls back to the plain rider.
            replay = times.Count > 0;
            Debug.Log("[BIKE SEQUENCER] " + (replay ? "Replaying " + times.Count + " events." : "Plain opponent."));
        }

        /// <summary>
        /// The opponent's stats: its bike and stat levels from the replay, or the career race's opponent bike at the
        /// race's opponent level.
        /// </summary>
        public void LoadStats(BikeController bikeController)
        {
            string bikeId;
            int spd, acc, grp;
            Dictionary<string, object> sequence = Sequence();
            if (sequence != null)
            {
                bikeId = MultiplayerManager.OpponentBikeId;
                int lvl = MultiplayerManager.OpponentBikeLvl;
                // A stat absent from the sequence falls back to the opponent's bike level.
                spd = sequence.ContainsKey("spd") ? sequence["spd"].ToInt() : lvl;
                acc = sequence.ContainsKey("acc") ? sequence["acc"].ToInt() : lvl;
                grp = sequence.ContainsKey("grp") ? sequence["grp"].ToInt() : lvl;
            }
            else
            {
                // The bike id is the part before the first '-', e.g. "abc-3" gives "abc".
                bikeId = CoreGameplayData.CurrentRaceData.id_opponent.Split('-')[0];
                spd = acc = grp = CoreGameplayData.CurrentRaceData.rarity_opponentBike;
            }

            // Categories other than 250 and 450 leave the bike's stats untouched.
            switch (BikeData.objectList[bikeId].championship)
            {
                case championshipCategory.c250x:
                    bikeController.SetStats(BikeStattsLevel250.objectList[spd].spd, BikeStattsLevel250.objectList[acc].acc, BikeStattsLevel250.objectList[grp].grp, BikeCategory.Cat250SX);
                    break;
                case championshipCategory.c450x:
                    bikeController.SetStats(BikeStattsLevel450.objectList[spd].spd, BikeStattsLevel450.objectList[acc].acc, BikeStattsLevel450.objectList[grp].grp, BikeCategory.Cat450SX);
                    break;
            }
            Debug.Log("[BIKE SEQUENCER] Opponent bike '" + bikeId + "' at levels " + spd + "/" + acc + "/" + grp + ".");
        }

        private static Dictionary<string, object> Sequence()
        {
            if ((CoreGameplayData.CurrentRaceType == RaceType.multiplayer || CoreGameplayData.CurrentRaceType == RaceType.fans) &&
                MultiplayerManager.Singleton != null)
            {
                return MultiplayerManager.SerializedSequence;
            }
            return null;
        }

        private void Update()
        {
            if (bike == null || !bike.Racing || Hub.RaceCtrl.RaceStatus != RaceStatus.Ongoing) return;
            // Replay times count from the first racing frame, not from scene load.
            if (startTime < 0) startTime = Time.time;

            if (replay)
            {
                float t = Time.time - startTime;
                // Every event that is due is fired in the same frame, so a slow frame does not
                // push later events back. Times must be ascending; an entry with a smaller t
                // queued behind a larger one waits for it.
                while (next < times.Count && times[next] <= t)
                {
                    Hub.ButtonsCtrl.OpponentInput(inputs[next]);
                    next++;
                }
            }
            else
            {
                RidePlain();
            }

            // Until the opponent crosses the line: the race time it would finish at, at its present speed.
            if (BikeController.OppontTime > 0)
            {
                racetimeOpponent = BikeController.OppontTime;
            }
            else
            {
                // Max(...,1) avoids dividing by zero while the bike is stopped. Example: race time
                // 10, 300 length left, speed 20 gives 25.
                racetimeOpponent = Hub.RaceCtrl.RaceTime + RemainingLength() / Mathf.Max(Hub.OpponentSpeed, 1f);
            }
        }

        private void RidePlain()
        {
            ButtonsController buttons = Hub.ButtonsCtrl;
            TrackSectionType section = bike.CurrentTrackSectionType;

            // The throttle is off on jump start, jump middle and curve start, and on everywhere
            // else.
            bool want = section != TrackSectionType.JumpStart && section != TrackSectionType.JumpMiddel && section != TrackSectionType.CurveStart;
            // A new wish restarts the delay. If the wish flips back first, only the latest one is
            // sent, and a repeat of the current state is ignored by OpponentInput.
            if (want != wantAcc)
            {
                wantAcc = want;
                changeAt = Time.time + reactionTime;
            }
            if (changeAt >= 0 && Time.time >= changeAt)
            {
                changeAt = -1;
                buttons.OpponentInput(wantAcc ? "ad" : "au");
            }
        }

        private float RemainingLength()
        {
            List<TrackSection> sections = Hub.TrackCtrl.TrackSections;
            int index = sections.FindIndex(ts => ts.Spline == bike.Spline);
            // If the bike's spline is not found, the current section counts as 0 and the loop sums
            // every section from the first.
            float remaining = index < 0 ? 0 : bike.Spline.Length - bike.Position;
            for (int i = index + 1; i < sections.Count; i++)
            {
                remaining += sections[i].Spline.Length;
            }
            return remaining;
        }
    }
}
