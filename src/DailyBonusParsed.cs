/// <summary>
/// Answer of the "CheckIn" cloud script: id = today's reward index (empty when already checked in today).
/// </summary>
public class DailyBonusParsed
{
    public string id;
    public int LoginStreak;
}
