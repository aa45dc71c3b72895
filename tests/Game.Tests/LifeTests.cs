using System;
using System.Linq;
using ObnoVo;
using Xunit;

/// <summary>The disciples' life: needs met through their jobs, and the work orders' results.</summary>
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

    static Thing Nearest(Npc npc, Func<Thing, bool> which)
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Plant).Where(which).OrderBy(p => GridMgr.Inst.sqrDistance(p.Key, npc.Key)).First();
    }

    /// <summary>Clicks the thing on the map and then its command button.</summary>
    static void Order(Game g, Thing t, string button)
    {
        int x, y;
        GridMgr.Inst.Key2P(t.Key, out x, out y);
        g.Run("mouse " + x + ".5 " + y + ".5", "press", "release", "frames 1");
        string sc = g.Run("screen");
        Assert.Contains("\"" + button + "\"", sc);
        g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/" + button);
    }

    /// <summary>Runs frames until the condition holds, at most max frames.</summary>
    static void Until(Game g, Func<bool> done, int max)
    {
        for (int n = 0; n < max && !done(); n += 100)
            g.Run("frames 100");
    }

    static int Count(string item)
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(i => i.def.Name == item).Sum(i => ((ItemThing)i).Count);
    }

    [Fact]
    public void HungryDiscipleEatsTheHarvestedBerries()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            Order(g, Nearest(npc, p => p.def.Name == "Plant_Berry" && ((PlantThing)p).HarvestProgress >= 100), "收获");
            npc.Needs.AddNeedValue(g_emNeedType.Food, -80);
            Assert.Equal(3, npc.Needs.GetNeedLevel(g_emNeedType.Food));
            Until(g, () => npc.Needs.GetNeedValue(g_emNeedType.Food) > 30, 2000);
            Assert.True(Count("Item_Berry") > 0);
            Assert.True(npc.Needs.GetNeedValue(g_emNeedType.Food) > 30);
            Assert.Equal(1, npc.Needs.GetNeedLevel(g_emNeedType.Food));
            Assert.Empty(UnityEngine.Engine.Errors);
        }
    }

    [Fact]
    public void SatisfiedNeedsWaitWhileTheTiredSleepAndTheThirstyDrink()
    {
        using (Game g = Enter())
        {
            Npc[] ns = Disciples();
            foreach (string need in new[] { "EatFood", "DrinkWater", "TakeRest", "GetFun", "PracticeFood" })
            {
                Assert.NotNull(ns[0].CheckCommandSingle(need, false));
                Assert.Null(CommandMgr.Instance.FindCommandAtThing(need, ns[0], ns[0]));
            }
            ns[1].Needs.AddNeedValue(g_emNeedType.Rest, -80);
            ns[2].Needs.AddNeedValue(g_emNeedType.Water, -80);
            Assert.NotNull(CommandMgr.Instance.FindCommandAtThing("TakeRest", ns[1], ns[1]));
            g.Run("frames 600");
            Assert.Equal("JobTakeRest", ns[1].JobEngine.CurJob.jobdef.Name);
            Assert.True(ns[1].Needs.GetNeedValue(g_emNeedType.Rest) > 21);
            // No clean water near: the ground's dirty water, and its diarrhoea to be treated.
            Assert.True(ns[2].Needs.GetNeedValue(g_emNeedType.Water) > 30);
            Assert.NotNull(ns[2].CheckCommandSingle("TreatHim", false));
            Assert.NotEqual(ns[1].JobEngine.CurJob.jobdef.Name, ns[0].JobEngine.CurJob.jobdef.Name);
        }
    }

    [Fact]
    public void MinedRockAndFelledTreeGiveTheirItems()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            Thing rock = Nearest(npc, p => p.def.Name == "RockBrown");
            Thing tree = Nearest(npc, p => p.def.Name == "Plant_Tree" && ((PlantThing)p).GrowProgress >= 100);
            Order(g, rock, "开采");
            Order(g, tree, "砍伐");
            Until(g, () => !rock.IsValid && ((PlantThing)tree).PlantState == g_emPlantState.HarvestedDie, 6000);
            Assert.False(rock.IsValid);
            // A felled tree leaves its stump.
            Assert.Equal(g_emPlantState.HarvestedDie, ((PlantThing)tree).PlantState);
            Assert.Equal(20, Count("Item_GrayRock"));
            Assert.Equal(20, Count("Item_RoughWoodBlock"));
            // A storage zone beside a disciple: the stone is hauled into it.
            AreaBase zone = AreaMgr.Instance.CreateArea("Storage", npc.Key, npc.map);
            foreach (int k in new[] { npc.Key }.Concat(GridMgr.Inst.GetNeighbor(npc.Key)).Where(k => npc.CheckKeyStayOK(k)))
                zone.AddGrid(k);
            Until(g, () => ThingMgr.Instance.GetThingList(g_emThingType.Item).Any(i => i.def.Name == "Item_GrayRock" && ((ItemThing)i).SpaceThing != null), 4000);
            Assert.True(ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(i => i.def.Name == "Item_GrayRock" && ((ItemThing)i).SpaceThing != null).Sum(i => ((ItemThing)i).Count) > 0);
        }
    }

    [Fact]
    public void APlantZoneIsSownAndGrows()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Plant));
            AreaPlant zone = (AreaPlant)AreaMgr.Instance.CreateArea("Plant", npc.Key, npc.map);
            zone.PlantName = "Plant_Berry";
            int[] keys = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k)).Take(2).ToArray();
            foreach (int k in keys)
                zone.AddGrid(k);
            Func<PlantThing[]> sown = () => keys.Select(k => npc.map.Things.GetThingAtGrid(k, g_emThingType.Plant) as PlantThing).Where(p => p != null && p.def.Name == "Plant_Berry").ToArray();
            Until(g, () => sown().Length == keys.Length, 4000);
            Assert.Equal(keys.Length, sown().Length);
            float grown = sown()[0].GrowProgress;
            g.Run("frames 300");
            Assert.True(sown()[0].GrowProgress > grown);
        }
    }

    [Fact]
    public void AnAilingDiscipleIsTreated()
    {
        using (Game g = Enter())
        {
            Npc[] ns = Disciples();
            Npc hurt = ns.First(n => !n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Treat));
            NpcBodyData.NpcDamage ill = hurt.PropertyMgr.BodyData.AddDamage("TheWholeBody", "Diarrhea", 1);
            g.Run("frames 30");
            Assert.NotNull(hurt.CheckCommandSingle("TreatHim", false));
            bool seen = false;
            Until(g, () => { seen |= ns.Any(n => n != hurt && n.JobEngine.IsInJob("JobTreatHim")); return ill.TreatDuration > 0; }, 4000);
            Assert.True(seen);
            Assert.True(ill.TreatDuration > 0);
            Assert.Null(hurt.CheckCommandSingle("TreatHim", false));
        }
    }
}
public class LifeDiag
{
    [Fact]
    public void Diag()
    {
        using (Game g = new Game())
        {
            g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 35", "click Wnd_NpcGentrate/entergame", "frames 2", "click Wnd_Message/ok", "frames 2");
            Npc[] ns = ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().ToArray();
            Npc hurt = ns[0];
            var wound = hurt.PropertyMgr.BodyData.AddDamage("TheWholeBody", "Diarrhea", 1);
            g.Run("frames 30");
            string s = "";
            foreach (Npc n in ns)
            {
                s += n.Name + " treat=" + n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Treat) + " rank=" + n.Rank + " find=" + (CommandMgr.Instance.FindCommand("TreatHim", n.Key, 10000, n) != null) + " job=" + n.JobEngine.CurJob?.jobdef.Name;
                JobBase j = n.JobEngine.TryFindJob();
                s += " try=" + (j == null ? "-" : j.jobdef.Name) + "\n";
            }
            Command c = hurt.CheckCommandSingle("TreatHim", false);
            s += "cmd grid=" + c.GridKey + " valid=" + c.m_bValid + " locked=" + c.IsLocked + " could=" + c.CheckCouldBeFind(ns[1]);
            for (int i = 0; i < 30; i++) { g.Run("frames 50"); s += ns[1].JobEngine.CurJob?.jobdef.Name + ":" + wound.TreatDuration + " "; }
            System.IO.File.WriteAllText("/tmp/lifediag/treat.txt", s + "\n" + g.Log);
        }
    }
}
