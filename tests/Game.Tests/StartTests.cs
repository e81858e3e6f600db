using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void GuestLoginLoadsTheDataAndEntersMainMenuWithTheSameAccountNextStart()
    {
        LoginAsGuest();
        string id = PlayerData.Instance.playerId;
        string bar = Tap("show BarraManager");
        Assert.Contains("Guest-" + id, bar);
        Assert.True(PlayerData.Instance.curr1 > 0);

        Restart();
        LoginAsGuest();
        Assert.Equal(id, PlayerData.Instance.playerId);
    }
}
