using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as Player does, on a fresh data folder (a new install), and taps as a player would.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string Folder;

    protected GameTest()
    {
        EngineHost.DataPath = DataFolder();
        Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        PlayFab.PlayFabServer.PaidReceipts.Clear();
        SA.Facebook.SA_FB.CancelNextLogin = false;
        Launch();
        PlayerHost.Start("StartLoading", Folder);
    }

    /// <summary>
    /// A new install is a new process on a phone: the game's static state that outlives a scene starts as at launch.
    /// </summary>
    static void Launch()
    {
        StartManager.justStarted = true;
        StartManager.bundleShow = false;
        TimerManager.instance = new TimerManager();
        DailyQuestRewardChecker.dailyQuests = new DailyQuestList();
        LootboxHandler.playerLootboxes.Clear();
        LootboxHandler.maxLootboxes = 2;
        EndGameHandlerExtended.adCounterSingle = EndGameHandlerExtended.adCounterMulti = 0;
        NavigationDataManager.OverrideNavigation = false;
        TutorialManager.Tutorial = TutorialManager.hookAfterTutorial = false;
    }

    static string DataFolder([CallerFilePath] string source = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "data"));
    }

    /// <summary>Starts the game again on the same data folder, as a second run of Player.</summary>
    protected void Restart(string firstScene = "StartLoading")
    {
        PlayerHost.Quit();
        PlayerHost.Start(firstScene, Folder);
    }

    /// <summary>Starts the game as a new install: no saved data, no server state, the statics of a new process.</summary>
    protected void NewInstall()
    {
        PlayerHost.Quit();
        Directory.Delete(Folder, true);
        Launch();
        PlayerHost.Start("StartLoading", Folder);
    }

    public static string Tap(string line)
    {
        string output = PlayerHost.Run(line);
        Assert.False(output.StartsWith("error"), line + " -> " + output);
        return output;
    }

    /// <summary>The number `buttons` gives the first active button whose line holds path and text.</summary>
    protected static int ButtonIndex(string path, string text = "")
    {
        string[] lines = Tap("buttons").Split('\n');
        int i = Array.FindIndex(lines, l => l.Contains(path) && l.Contains(text));
        Assert.True(i >= 0, path + " " + text + " not in:\n" + string.Join("\n", lines));
        return i + 1;
    }

    /// <summary>Taps the first active button whose `buttons` line holds path and text.</summary>
    protected static string Click(string path, string text = "")
    {
        return Tap("click " + ButtonIndex(path, text));
    }

    /// <summary>Taps the active button whose own text is text (`buttons` shows it in quotes).</summary>
    public static string ClickText(string text)
    {
        return Click("\"" + text + "\"");
    }

    protected T Find<T>() where T : Component
    {
        return (T)PlayerHost.Find(typeof(T));
    }

    public static string Scene { get { return SceneManager.GetActiveScene().name; } }

    /// <summary>The logged-in player's account on the server stand-in.</summary>
    protected static Newtonsoft.Json.Linq.JObject Me { get { return PlayFab.PlayFabServer.Account(PlayFab.PlayFabServer.CurrentPlayFabId); } }

    protected static bool Logged(string text)
    {
        return EngineHost.Log.Any(l => l.Contains(text));
    }

    protected void LoginAsGuest() { Login("PlayfabManager.LoginAsGuest"); }

    /// <summary>
    /// Taps a login as an account that has ridden the tutorial race (server arrangement: its statistic "tutorial_step"
    /// set as the login makes the account, before the game reads the statistics), so MainMenu opens.
    /// </summary>
    protected static void Login(string tap)
    {
        Tap("call " + tap);
        for (int n = 0; n < 100 && Me == null; n++) EngineHost.RunFrame();
        PlayFab.PlayFabServer.SetStat(Me, "tutorial_step", 1);
        PlayerHost.Settle();
        Assert.Equal("MainMenu", Scene);
    }

    public void Dispose()
    {
        PlayerHost.Quit();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
