using System;
using System.Linq;
using ObnoVo;
using Xunit;

/// <summary>The disciples' work: commands made by the world or the player, done through their jobs.</summary>
public class WorkTests
{
    static Game Enter()
    {
        Game g = new Game();
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 35", "click Wnd_NpcGentrate/entergame", "frames 2", "click Wnd_Message/ok", "frames 2");
        return g;
    }

    static Npc[] Disciples()
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().Where(n => n.IsPlayerThing && n.Race.RaceType == g_emNpcRaceType.Wisdom).ToArray();
    }

    static void Until(Game g, Func<bool> done, int max)
    {
        for (int n = 0; n < max && !done(); n += 100)
            g.Run("frames 100");
    }

    static BuildingThing Built(Npc npc, string def, string mat, int skip)
    {
        int key = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k)).Skip(skip).First();
        BuildingThing b = ThingMgr.Instance.AddBuildingThing(key, def, npc.map, mat, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
        b.BuildFinish(false);
        return b;
    }

    [Fact]
    public void ADamagedWallIsRepaired()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Build));
            BuildingThing wall = Built(npc, "Wall", "Item_GrayRock", 2);
            wall.ReduceDamage(wall.MaxHp / 2);
            Assert.NotNull(wall.CheckCommandSingle("FixBuilding", false));
            bool fixing = false;
            Until(g, () => { fixing |= npc.JobEngine.IsInJob("JobFixBuilding"); return wall.Hp >= wall.MaxHp; }, 3000);
            Assert.True(fixing);
            Assert.Equal(wall.MaxHp, wall.Hp);
            Assert.Null(wall.CheckCommandSingle("FixBuilding", false));
            Assert.Empty(UnityEngine.Engine.Errors);
        }
    }
}
