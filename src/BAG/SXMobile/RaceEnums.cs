namespace BAG.SXMobile
{
    public enum BikeControllerType { Player, Opponent }

    public enum RaceStatus { None = 0, Ongoing, Ended }

    public enum TrackSectionType { None, End, JumpStart, JumpMiddel, JumpEnd, CurveStart, CurveEnd, Bumps }

    /// <summary>
    /// Class250 is another name of Cat250SX.
    /// </summary>
    public enum BikeCategory { Cat250SX, Cat450SX, Class250 = Cat250SX }
}
