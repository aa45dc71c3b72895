using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class OrdersTests
{
    readonly ITestOutputHelper output;

    public OrdersTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    static Game Start()
    {
        Game g = new Game();
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 3");
        return g;
    }

    [Fact]
    public void Explore()
    {
        using (Game g = Start())
        {
            Map map = World.Instance.map;
            List<Npc> npcs = map.Things.GetPlayerActiveNpcs();
            foreach (Npc n in npcs)
                output.WriteLine(n.GetName() + " key " + n.Key + " " + string.Join(",", GridMgr.Inst.Key2P(n.Key)));
            int[] p = GridMgr.Inst.Key2P(npcs[0].Key);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int y = p[1] + 12; y >= p[1] - 12; y--)
            {
                for (int x = p[0] - 20; x <= p[0] + 20; x++)
                {
                    int k = GridMgr.Inst.P2Key(x, y);
                    List<Thing> ts = map.Things.GetThingsAtGrid(k);
                    char c = '.';
                    if (ts != null && ts.Count > 0)
                        c = ts.Any(t => t is Npc) ? 'N' : ts.Any(t => t is BuildingThing) ? 'B' : ts.Any(t => t is ItemThing) ? 'i' : ts.Any(t => t is PlantThing) ? (((PlantThing)ts.First(t => t is PlantThing)).def.Plant.Kind.ToString()[0]) : 's';
                    if (map.Things.IsBlock(k) && c == '.') c = '#';
                    sb.Append(c);
                }
                sb.Append('\n');
            }
            output.WriteLine("origin " + (p[0] - 20) + "," + (p[1] + 12));
            output.WriteLine(sb.ToString());
            foreach (ItemThing it in ThingMgr.Instance.GetThingList(g_emThingType.Item).Cast<ItemThing>().Take(20))
                output.WriteLine(it.def.Name + " x" + it.Count + " @" + string.Join(",", GridMgr.Inst.Key2P(it.Key)));
            output.WriteLine(string.Join("\n", Engine.Errors.Select(e => e.ToString())));
        }
    }
}
