using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game the way the host does, capturing what it prints.</summary>
public class Game : IDisposable
{
    public readonly GameHost Host = new GameHost();
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;

    public Game(string behaviour = "TestMainMenu")
    {
        Console.SetOut(log);
        Host.Start(behaviour, DataFolder());
    }

    /// <summary>The repository's data/ folder, found from this file's place whatever the build's output folder.</summary>
    static string DataFolder([CallerFilePath] string self = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..", "..", "data"));
    }

    public string Log
    {
        get { return log.ToString(); }
    }

    public string Run(params string[] commands)
    {
        StringWriter output = new StringWriter();
        foreach (string c in commands)
            Host.Command(c, output);
        return output.ToString();
    }

    /// <summary>Goes back to the menu, as a player does between games, so the next game starts from the menu's state.</summary>
    public void Dispose()
    {
        if (ObnoVo.MainManager.Instance != null)
            ObnoVo.GameWatch.Instance.Back2Menu();
        Console.SetOut(stdout);
    }
}
