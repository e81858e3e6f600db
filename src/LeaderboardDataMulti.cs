/// <summary>
/// One multiplayer leaderboard row.
/// </summary>
public class LeaderboardDataMulti
{
    public string name;
    public int score;
    public int pos;

    public LeaderboardDataMulti(string name, int score, int pos)
    {
        this.name = name;
        this.score = score;
        this.pos = pos;
    }
}
