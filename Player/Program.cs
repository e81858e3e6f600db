using System;
using UnityEngine;

/// <summary>
/// The start: does the engine's part (scenes, frames) and reads the player's taps from standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        PlayerHost.LoadSettings();
        PlayerHost.Start(args.Length > 0 ? args[0] : "StartLoading", PlayerHost.DefaultDataFolder());
        Console.WriteLine("[PLAYER] ready (type help)");
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string output = PlayerHost.Run(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        if (!EngineHost.QuitRequested) PlayerHost.Quit();
        return 0;
    }
}
