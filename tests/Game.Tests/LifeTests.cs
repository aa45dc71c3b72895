using System.IO;
using System.Linq;
using System.Text;
using ObnoVo;
using Xunit;

public class LifeTests
{
    static Game Enter()
    {
        Game g = new Game();
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 35", "click Wnd_NpcGentrate/entergame", "frames 2", "click Wnd_Message/ok", "frames 2");
        return g;
    }

    static Npc[] Disciples()
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().ToArray();
    }

    static string Dump()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(World.Instance.DayCount + " " + World.Instance.DayHour);
        foreach (Npc n in Disciples())
        {
            sb.Append(n.Name + " key=" + n.Key + " job=" + (n.JobEngine.CurJob == null ? "-" : n.JobEngine.CurJob.jobdef.Name) + " hs=" + n.HealthState);
            foreach (g_emNeedType t in new[] { g_emNeedType.Food, g_emNeedType.Rest, g_emNeedType.Water, g_emNeedType.Fun, g_emNeedType.Practice })
                sb.Append(" " + t + "=" + n.Needs.GetNeedValue(t).ToString("0.0"));
            sb.Append(" exp=" + string.Join(",", n.PropertyMgr.ExperienceList.Select(e => e.Name)));
            sb.Append(" cmds=" + string.Join(",", n.Commands.Select(c => c.CommandType + ":" + c.WorkParam0)));
            sb.AppendLine();
        }
        sb.AppendLine("items: " + string.Join(",", ThingMgr.Instance.GetThingList(g_emThingType.Item).Cast<ItemThing>().Select(i => i.def.Name + "x" + i.Count + "@" + i.Key)));
        return sb.ToString();
    }

    [Fact]
    public void Diag()
    {
        using (Game g = Enter())
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Dump());
            Npc[] ns = Disciples();
            int nx, ny;
            GridMgr.Inst.Key2P(ns[0].Key, out nx, out ny);
            sb.AppendLine("npc0 at " + nx + "," + ny);
            PlantThing best = null;
            foreach (PlantThing p in ThingMgr.Instance.GetThingList(g_emThingType.Plant).Cast<PlantThing>().Where(p => p.def.Name == "Plant_Berry"))
            {
                if (best == null || GridMgr.Inst.sqrDistance(p.Key, ns[0].Key) < GridMgr.Inst.sqrDistance(best.Key, ns[0].Key)) best = p;
            }
            int px, py;
            GridMgr.Inst.Key2P(best.Key, out px, out py);
            sb.AppendLine("berries " + ThingMgr.Instance.GetThingList(g_emThingType.Plant).Count(p => p.def.Name == "Plant_Berry") + " nearest at " + px + "," + py + " grow=" + best.GrowProgress + " harvest=" + best.HarvestProgress);
            best.AddCommand("Harvest");
            ns[0].Needs.AddNeedValue(g_emNeedType.Food, -80);
            for (int i = 0; i < 20; i++)
            {
                g.Run("frames 100");
                sb.Append(Dump());
            }
            sb.AppendLine(string.Join("\n", UnityEngine.Engine.Errors.Take(20)));
            File.WriteAllText("/tmp/lifediag/diag.txt", sb.ToString() + "\n-----\n" + g.Log);
        }
    }
}
