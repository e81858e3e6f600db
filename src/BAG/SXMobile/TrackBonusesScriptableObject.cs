using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Per-track bonus tuning: one multiplier per timing window of TrackBonusesData, the last one for a miss.
    /// </summary>
    public class TrackBonusesScriptableObject : ScriptableObject
    {
        public float[] jumpStartBoost = { 3f, 2f, 1.5f, 1f };
        public float[] jumpStartSpeed = { 1.2f, 1.1f, 1.05f, 0.9f };
        public float[] curveStartGrip = { 1.3f, 1.15f, 1.05f, 0.8f };
        public float[] jumpEndAcc = { 2f, 1.5f, 1.2f, 0.7f };
        public float[] curveEndAcc = { 2f, 1.5f, 1.2f, 0.7f };
    }
}
