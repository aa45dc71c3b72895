using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ObnoVo;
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
        // A first run shows the update notice over the menu, where it blocks clicks on the map; each
        // test closes it as the player does (the notice's own test shows it again).
        Run("click Wnd_Update/frame/n5");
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

    /// <summary>Clicks the thing on the map and then its command button, which must be shown.</summary>
    public void Order(Thing t, string button)
    {
        int x, y;
        GridMgr.Inst.Key2P(t.Key, out x, out y);
        Run("mouse " + x + ".5 " + y + ".5", "press", "release", "frames 1");
        Assert.Contains("\"" + button + "\"", Run("screen"));
        Run("click Wnd_GameMain/ThingInfo/cmdbnts/" + button);
    }

    /// <summary>The player's people on the map (not its animals).</summary>
    public static Npc[] Disciples()
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().Where(n => n.IsPlayerThing).ToArray();
    }

    /// <summary>The i-th active disciple, as a worker becomes one once he has chosen his gong.</summary>
    public static Npc MakeDisciple(int i = 0)
    {
        Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[i];
        npc.PropertyMgr.Practice.PreGongName = "Gong_Base";
        npc.PropertyMgr.Practice.Up2Disciple();
        return npc;
    }

    /// <summary>As on a first run: the mini helps left open or waiting are closed, and none counts as shown.</summary>
    public void FirstRunHelps()
    {
        while (Wnd_MiniHelp.Instance.isShowing)
            Run("click Wnd_MiniHelp/ok");
        UILogicMgr.Instance.ShownMiniHelps.Clear();
    }

    /// <summary>Founds the sect 青云派 through the sect window.</summary>
    public void CreateSect()
    {
        Run("click Wnd_GameMain/school", "click Wnd_School/create", "text Wnd_Message/input 青云", "text Wnd_Message/input2 派", "click Wnd_Message/ok", "frames 2");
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
