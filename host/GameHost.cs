// The engine's part: creates the boot scene's object, runs frames, and turns typed commands into input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FairyGUI;
using ObnoVo;
using UnityEngine;

public class GameHost
{
    /// <summary>Finds the game's folder (data/) from the working directory up.</summary>
    public static string FindGameFolder()
    {
        for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
        {
            string p = Path.Combine(d.FullName, "data");
            if (Directory.Exists(Path.Combine(p, "Settings")))
                return p;
        }
        return Path.Combine(Directory.GetCurrentDirectory(), "data");
    }

    /// <summary>Starts the boot scene: an object holding TestMainMenu, or the MonoBehaviour named instead.</summary>
    public void Start(string behaviour = "TestMainMenu", string gameFolder = null)
    {
        Engine.Reset();
        Engine.GameFolder = gameFolder ?? FindGameFolder();
        Type t = typeof(DES).Assembly.GetTypes().FirstOrDefault(x => x.Name == behaviour && typeof(MonoBehaviour).IsAssignableFrom(x));
        if (t == null)
            throw new ArgumentException("no MonoBehaviour named " + behaviour);
        // every scene holds the loader that the game's views and the test scenes draw on
        Engine.CreateSceneObject("ResourceLoader", typeof(ResourceLoader));
        Engine.CreateSceneObject(behaviour, t);
        Engine.Frame();
    }

    public void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Engine.Frame();
    }

    static GObject Find(string path)
    {
        string[] parts = path.Split('/');
        GObject cur = null;
        for (int i = 0; i < GRoot.inst.numChildren && cur == null; i++)
        {
            GObject w = GRoot.inst.GetChildAt(i);
            if (w.name == parts[0] && w.visible)
                cur = w is Window win && win.contentPane != null ? win.contentPane : w;
        }
        for (int i = 1; i < parts.Length && cur != null; i++)
            cur = cur is GComponent c ? c.GetChild(parts[i]) ?? ByText(c, parts[i]) : null;
        return cur;
    }

    /// <summary>An unnamed child (a list item) found by its shown text, or "#N" for the child at index N.</summary>
    static GObject ByText(GComponent c, string text)
    {
        if (text.StartsWith("#") && int.TryParse(text.Substring(1), out int n))
            return n < c.numChildren ? c.GetChildAt(n) : null;
        for (int i = 0; i < c.numChildren; i++)
            if (c.GetChildAt(i).name == "" && c.GetChildAt(i).text == text)
                return c.GetChildAt(i);
        return null;
    }

    /// <summary>Clicks the FairyGUI object at PATH (a hidden or disabled one takes no click), or else the OnGUI button with that label; runs one frame.
    /// False when neither was found.</summary>
    public bool Click(string path)
    {
        GObject o = Find(path);
        if (o != null && o.enabled && Shown(o))
            o.onClick.Call();
        else
            Engine.ClickGUI(path);
        Engine.Frame();
        return o != null || Engine.GUILabels.Contains("[" + path + "]");
    }

    /// <summary>Whether the object and each of its parents are visible.</summary>
    static bool Shown(GObject o)
    {
        for (; o != null; o = o.parent)
            if (!o.visible)
                return false;
        return true;
    }

    /// <summary>Types VALUE into the input at PATH; a character that the input's restrict pattern refuses is not taken.</summary>
    public bool Text(string path, string value)
    {
        GObject o = Find(path);
        if (o == null)
            return false;
        GTextInput input = o as GTextInput ?? (o is GComponent c ? c.GetChild("title") as GTextInput : null);
        if (input != null && !string.IsNullOrEmpty(input.restrict))
        {
            string typed = "";
            foreach (char ch in value)
                if (System.Text.RegularExpressions.Regex.IsMatch(typed + ch, input.restrict))
                    typed += ch;
            value = typed;
        }
        o.text = value;
        o.onChanged.Call();
        Engine.Frame();
        return true;
    }

    public void Key(KeyCode k)
    {
        Engine.KeyPress(k);
        Engine.Frame();
    }

    public void Mouse(float x, float y)
    {
        Engine.SetMouse(x, y);
        Engine.Frame();
    }

    public void Press()
    {
        Engine.MouseDown();
        Engine.Frame();
    }

    public void Release()
    {
        Engine.MouseUp();
        Engine.Frame();
    }

    /// <summary>Turns the mouse wheel by D (up zooms the map in).</summary>
    public void Scroll(float d)
    {
        Engine.Scroll(d);
        Engine.Frame();
    }

    /// <summary>The things on the game's map within R squares of grid (X, Y), one a line: name, kind, grid position and state.</summary>
    public string Map(int x, int y, int r)
    {
        StringBuilder sb = new StringBuilder();
        HashSet<Thing> seen = new HashSet<Thing>();
        for (int j = y - r; j <= y + r && World.Instance != null; j++)
            for (int i = x - r; i <= x + r; i++)
            {
                int key = GridMgr.Inst.P2Key(i, j, false);
                if (key < 0)
                    continue;
                foreach (Thing t in World.Instance.map.Things.GetThingsAtGrid(key))
                {
                    if (t.IsHide || !seen.Add(t))
                        continue;
                    int tx, ty;
                    GridMgr.Inst.Key2P(t.Key, out tx, out ty);
                    sb.Append(t.GetName()).Append(' ').Append(t.ThingType).Append(" (").Append(tx).Append(',').Append(ty).Append(") ").Append(State(t)).Append('\n');
                }
            }
        return sb.ToString();
    }

    /// <summary>What the thing's panel shows under its name: a disciple's job or health, a building's or plant's state, an item's count.</summary>
    static string State(Thing t)
    {
        if (t is Npc npc)
            return npc.JobEngine.CurJob != null ? npc.JobEngine.CurJob.GetDesc() : npc.HealthState.ToString();
        if (t is BuildingThing b)
            return b.BuildingState.ToString();
        if (t is PlantThing p)
            return p.def.Plant.Kind == g_emPlantKind.Mine || p.GrowDisable ? "" : p.PlantState.ToString();
        return "x" + t.Count;
    }

    /// <summary>The shown windows as a tree of names with their text and state, then the OnGUI labels.</summary>
    public string Screen()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < GRoot.inst.numChildren; i++)
            Dump(GRoot.inst.GetChildAt(i), 0, sb);
        foreach (string l in Engine.GUILabels)
            sb.Append("gui: ").Append(l).Append('\n');
        return sb.ToString();
    }

    static void Dump(GObject o, int depth, StringBuilder sb)
    {
        if (!o.visible)
            return;
        sb.Append(' ', depth * 2).Append(o.name);
        if (!string.IsNullOrEmpty(o.text))
            sb.Append(" \"").Append(o.text.Replace("\n", "\\n")).Append('"');
        if (o is GButton b && b.selected)
            sb.Append(" [selected]");
        if (o is GProgressBar p)
            sb.Append(" [").Append(p.value).Append('/').Append(p.max).Append(']');
        if (o is GComponent c)
        {
            foreach (Controller ctl in c.Controllers)
                sb.Append(" {").Append(ctl.name).Append('=').Append(ctl.selectedIndex).Append('}');
        }
        sb.Append('\n');
        GComponent parent = o is Window w && w.contentPane != null ? w.contentPane : o as GComponent;
        if (parent != null)
            for (int i = 0; i < parent.numChildren; i++)
                Dump(parent.GetChildAt(i), depth + 1, sb);
        // what is added on a window beside its content (name tags on the main window)
        if (o is Window win && win.contentPane != null)
            for (int i = 0; i < win.numChildren; i++)
                if (win.GetChildAt(i) != win.contentPane)
                    Dump(win.GetChildAt(i), depth + 1, sb);
    }

    /// <summary>Runs one typed command; false on quit.</summary>
    public bool Command(string line, TextWriter output)
    {
        string[] a = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
            return true;
        switch (a[0])
        {
            case "frames": Frames(int.Parse(a[1])); break;
            case "click": if (!Click(line.Trim().Substring(6))) output.WriteLine("no object " + line.Trim().Substring(6)); break;
            case "text": if (!Text(a[1], a.Length > 2 ? a[2] : "")) output.WriteLine("no object " + a[1]); break;
            case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
            case "mouse": Mouse(float.Parse(a[1]), float.Parse(a[2])); break;
            case "press": Press(); break;
            case "release": Release(); break;
            case "scroll": Scroll(float.Parse(a[1])); break;
            case "map": string[] yr = a[2].Split(' ', StringSplitOptions.RemoveEmptyEntries); output.Write(Map(int.Parse(a[1]), int.Parse(yr[0]), int.Parse(yr[1]))); break;
            case "screen": output.Write(Screen()); break;
            case "quit": return false;
            default: output.WriteLine("unknown command " + a[0]); break;
        }
        return true;
    }
}
