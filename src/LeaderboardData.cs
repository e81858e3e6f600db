/// <summary>
/// One leaderboard row.
/// </summary>
public class LeaderboardData
{
    public string name;
    public int score;
    public int pos;

    /// <summary>
    /// The values are stored as given, without checks.
    /// </summary>
    public LeaderboardData(string name, int score, int pos)
    {
        this.name = name;
        this.score = score;
        this.pos = pos;
    }
}
