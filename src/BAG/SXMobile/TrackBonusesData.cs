namespace BAG.SXMobile
{
    /// <summary>
    /// Timing windows (seconds between the input and the section point, best first) and bonus durations.
    /// </summary>
    public static class TrackBonusesData
    {
        public static float StartAccBonusDuration = 1.5f;
        public static float JumpAccBonusDuration = 2f;
        public static float CurveAccBonusDuration = 2f;

        public static float[] JumpStartTimes = { 0.1f, 0.25f, 0.5f };
        public static float[] JumpEndTimes = { 0.1f, 0.25f, 0.5f };
        public static float[] CurveStartTimes = { 0.1f, 0.25f, 0.5f };
        public static float[] CurveEndTimes = { 0.1f, 0.25f, 0.5f };
    }
}
