using System.Collections.Generic;

/// <summary>
/// Static hand-over of the chosen race: the menu (career button, matchmaking, time challenge) sets the race,
/// Loading and Core read it, and the race writes its result here for EndGameNew.
/// </summary>
public static class CoreGameplayData
{
    // The race to run
    public static RaceType CurrentRaceType;
    public static SinglePlayerRacesData CurrentRaceData;
    public static MultiplayerCategoryData CurrentMultiplayerRaceData;
    public static FansChallengeData CurrentFanChallengeRaceData;
    public static TimeChallengeData CurrentTimeChallengeRaceData;

    // The result of the last race
    public static bool Win;
    public static float raceTime;
    public static float opponentRaceTime;
    public static string RaceEVT = string.Empty;

    /// <summary>
    /// The tile track of the track editor prototype: the same list as LevelDataHandler.TilesList.
    /// </summary>
    public static List<int> TilesList
    {
        get { return LevelDataHandler.TilesList; }
        set { LevelDataHandler.TilesList = value; }
    }
}
