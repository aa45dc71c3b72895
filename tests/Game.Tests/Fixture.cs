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
        // Each test rolls from the same start, whatever ran before it.
        UnityEngine.Random.InitState(12345);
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

    /// <summary>A new game from the menu, entered as the player does, then the given commands.</summary>
    public static Game Enter(params string[] then)
    {
        Game g = new Game();
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 35", "click Wnd_NpcGentrate/entergame", "frames 2", "click Wnd_Message/ok", "frames 3");
        g.Run(then);
        return g;
    }

    /// <summary>Runs frames, step by step, until done or max frames.</summary>
    public void Until(Func<bool> done, int max, int step = 100)
    {
        for (int n = 0; n < max && !done(); n += step)
            Run("frames " + step);
    }

    /// <summary>The exceptions caught in frames so far.</summary>
    public static string Errors()
    {
        return string.Join("\n", UnityEngine.Engine.Errors);
    }

    /// <summary>Goes back to the menu, as a player does between games, so the next game starts from the menu's state.</summary>
    public void Dispose()
    {
        if (ObnoVo.MainManager.Instance != null)
            ObnoVo.GameWatch.Instance.Back2Menu();
        Console.SetOut(stdout);
    }
}
