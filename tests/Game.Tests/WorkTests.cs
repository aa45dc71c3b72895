/*
 * Checks the disciples' work by placing something that needs doing on the map, a damaged wall,
 * dust, a rock to melt, a fire, a bell, a fallen enemy, a wolf or a hungry animal, and running
 * frames until it is done. Three helpers pick the player's disciples, put a finished building
 * beside one and spawn an animal a little way off. Most tests record inside g.Until's condition
 * whether some npc ever entered the expected job, because the job may be over by the time the wait
 * ends, then check the outcome and often that the command was withdrawn.
 */
using System;
using System.Linq;
using ObnoVo;
using Xunit;

/// <summary>The disciples' work: commands made by the world or the player, done through their jobs.</summary>
public class WorkTests
{
    static Npc[] Disciples()
    {
        // Only player npcs of the Wisdom race count, so player npcs of other races are left out.
        return ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().Where(n => n.IsPlayerThing && n.Race.RaceType == g_emNpcRaceType.Wisdom).ToArray();
    }

    static BuildingThing Built(Npc npc, string def, string mat, int skip)
    {
        // Skips the first skip standable neighbours, so the building does not take the first free
        // cell; First throws if fewer than skip + 1 exist.
        int key = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k)).Skip(skip).First();
        BuildingThing b = ThingMgr.Instance.AddBuildingThing(key, def, npc.map, mat, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
        // BuildFinish(false) lets each test start from a finished building.
        b.BuildFinish(false);
        return b;
    }

    static Npc Animal(Npc near, string race = "Rabbit")
    {
        // Within 3 cells of near, standable and empty; squared distance above 1 rules out his own
        // cell and his four straight neighbours but allows the diagonal ones, at 2.
        int key = GridMgr.Inst.GetAroundGrid(near.Key, 3).Where(k => near.CheckKeyStayOK(k) && GridMgr.Inst.sqrDistance(k, near.Key) > 1 && !near.map.Things.GetThingsAtGrid(k).Any()).First();
        // The spawned animal joins the None camp, not the player's.
        return ThingMgr.Instance.AddNpc(race, key, near.map, ObnoVo.Fight.g_emFightCamp.None);
    }

    [Fact]
    public void ADamagedWallIsRepaired()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Build));
            BuildingThing wall = Built(npc, "Wall", "Item_GrayRock", 2);
            // Half the max hp is taken, e.g. 100 of 200, which must be enough for a FixBuilding
            // command to appear.
            wall.ReduceDamage(wall.MaxHp / 2);
            Assert.NotNull(wall.CheckCommandSingle("FixBuilding", false));
            bool fixing = false;
            // fixing keeps whether any frame saw him in JobFixBuilding; the wait ends at full hp
            // or at the limit of 3000.
            g.Until(() => { fixing |= npc.JobEngine.IsInJob("JobFixBuilding"); return wall.Hp >= wall.MaxHp; }, 3000);
            Assert.True(fixing);
            Assert.Equal(wall.MaxHp, wall.Hp);
            Assert.Null(wall.CheckCommandSingle("FixBuilding", false));
        }
    }

    [Fact]
    public void DustOnTheFloorIsSweptAway()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Clean));
            // Skip(1) takes the second standable neighbour.
            int key = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k)).Skip(1).First();
            ThingMgr.Instance.AddDust(key);
            // The dust is found by def name, since other things may share the cell.
            Thing dust = npc.map.Things.GetThingsAtGrid(key).First(t => t.def != null && t.def.Name == "Dust");
            Assert.NotNull(dust.CheckCommandSingle("CleanFloor", false));
            bool sweeping = false;
            // Any disciple may do the sweeping; the dust counts as swept once it is no longer
            // valid.
            g.Until(() => { sweeping |= Disciples().Any(n => n.JobEngine.IsInJob("JobCleanFloor")); return !dust.IsValid; }, 3000);
            Assert.True(sweeping);
            Assert.False(dust.IsValid);
        }
    }

    [Fact]
    public void AnInnerDiscipleMeltsAnItemIntoSpiritStones()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciples()[0];
            npc.ChangeRank(g_emNpcRank.Disciple, true, false, true);
            // What naming the school does.
            SchoolMgr.Instance.Created = true;
            // An empty cell keeps the rock from sharing it with other items.
            int key = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k) && !npc.map.Things.GetThingsAtGrid(k).Any()).First();
            ItemThing rock = npc.map.DropItems("Item_GrayRock", null, 1, key)[0];
            rock.AddLing(1500, false);
            g.Order(rock, "熔炼");
            Assert.NotNull(rock.CheckCommandSingle("Melting", false));
            g.Until(() => !rock.IsValid, 3000);
            Assert.False(rock.IsValid);
            // Sums stack counts of every spirit stone on the map, so stones lying there beforehand
            // would raise the total above 3.
            Assert.Equal(3, ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(i => i.def.Name == "Item_LingStone").Sum(i => ((ItemThing)i).Count));
        }
    }

    [Fact]
    public void AFireStruckByLightningIsPutOut()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.OutFire));
            // The plant nearest the chosen disciple is struck, so the fire starts near someone
            // whose OutFire behaviour is on.
            Thing tree = ThingMgr.Instance.GetThingList(g_emThingType.Plant).OrderBy(p => GridMgr.Inst.sqrDistance(p.Key, npc.Key)).First();
            npc.map.StrikePoint(tree.Key, 1f, 1f);
            Assert.True(npc.map.Spread.GetSpreadPower(tree.Key, g_emSpreadKind.Fire) > 0);
            Assert.NotNull(CommandMgr.Instance.FindCommand("OutFire", npc.Key, 10000, npc));
            bool fighting = false;
            // Any npc, not only disciples, counts as fighting; the wait ends when no fire spread
            // is left on the map.
            g.Until(() => { fighting |= ThingMgr.Instance.GetThingList(g_emThingType.Npc).Any(n => ((Npc)n).JobEngine.IsInJob("JobOutFire")); return npc.map.Spread.GetSpreadCount(g_emSpreadKind.Fire) == 0; }, 3000);
            Assert.True(fighting);
            Assert.Equal(0, npc.map.Spread.GetSpreadCount(g_emSpreadKind.Fire));
            Assert.Null(CommandMgr.Instance.FindCommand("OutFire", npc.Key, 10000, npc));
        }
    }

    [Fact]
    public void TheRungAlarmBellGathersTheDisciples()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Disciples();
            BuildingThing bell = Built(ns[0], "Alarmbell", "Item_GrayRock", 2);
            g.Order(bell, "敲钟");
            Assert.NotNull(bell.CheckCommandSingle("AlarmbellAction", false));
            bool rung = false;
            // Ringing shows as some disciple in JobSimpleAction, and the wait ends when the bell
            // carries an Alarmbell command; the AlarmbellAction order must then be gone.
            g.Until(() => { rung |= ns.Any(n => n.JobEngine.IsInJob("JobSimpleAction")); return bell.CheckCommandSingle("Alarmbell", false) != null; }, 2000);
            Assert.True(rung);
            Assert.Null(bell.CheckCommandSingle("AlarmbellAction", false));
            g.Run("frames 300");
            // After 300 frames at least two disciples must be in JobFaceIdle within squared
            // distance 4 of the bell, e.g. two cells straight away.
            Assert.True(ns.Count(n => n.JobEngine.IsInJob("JobFaceIdle") && GridMgr.Inst.sqrDistance(n.Key, bell.Key) <= 4) >= 2);
            // Pressed again: the bell stops and the disciples go back to their lives.
            g.Order(bell, "取消敲钟");
            Assert.Null(bell.CheckCommandSingle("Alarmbell"));
            g.Until(() => !ns.Any(n => n.JobEngine.IsInJob("JobFaceIdle")), 900);
            Assert.DoesNotContain(ns, n => n.JobEngine.IsInJob("JobFaceIdle"));
        }
    }

    [Fact]
    public void AFallenEnemyIsSearchedAndHisToolDropped()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Disciples();
            // The same placing rule as Animal, around the second disciple, so Disciples must
            // return at least two.
            int key = GridMgr.Inst.GetAroundGrid(ns[1].Key, 3).Where(k => ns[1].CheckKeyStayOK(k) && GridMgr.Inst.sqrDistance(k, ns[1].Key) > 1 && !ns[1].map.Things.GetThingsAtGrid(k).Any()).First();
            Npc foe = ThingMgr.Instance.AddNpc("Human", key, ns[1].map, ObnoVo.Fight.g_emFightCamp.Enemy);
            ItemThing pick = foe.map.DropItems("Item_SysPickaxe", null, 1, foe.Key)[0];
            foe.EquipItem(pick);
            // The equipped pickaxe is off the ground, so its return to the ground is how the
            // search is judged.
            Assert.False(pick.AtG);
            // A fracture and a wound to the heart, then 30 frames, must leave him dead before the
            // search order.
            foe.PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            foe.PropertyMgr.BodyData.AddDamage("Heart", "Wound", 1);
            g.Run("frames 30");
            Assert.True(foe.IsDeath);
            g.Order(foe, "搜索");
            Assert.NotNull(foe.CheckCommandSingle("Seach"));
            bool searching = false;
            g.Until(() => { searching |= ns.Any(n => n.JobEngine.IsInJob("JobSeachNpc")); return pick.AtG; }, 3000);
            Assert.True(searching);
            Assert.True(pick.AtG);
            Assert.Null(foe.Equip.FindTool("Item_SysPickaxe"));
            Assert.Null(foe.CheckCommandSingle("Seach"));
        }
    }

    [Fact]
    public void OneCalledOverStopsWhenTheCallerIsGone()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciples()[0];
            // The wolf nearest to him; First throws if the map has none.
            Npc wolf = ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().Where(n => n.Race.Name == "Wolf").OrderBy(n => GridMgr.Inst.sqrDistance(n.Key, npc.Key)).First();
            // as ToilFaceIdle calls him over to face the wolf
            npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFaceIdle", null, wolf, 10f, "面向"));
            g.Run("frames 10");
            // After 10 frames his toil is a walk; removing the wolf mid-walk must then pass 10
            // frames with no logged error.
            Assert.IsType<ToilGoto>(npc.JobEngine.CurJob.GetCurToil());
            ThingMgr.Instance.RemoveThing(wolf);
            g.Run("frames 10");
            Assert.Empty(UnityEngine.Engine.Errors);
        }
    }

    [Fact]
    public void AHuntedWolfIsKilledAndButchered()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Disciples();
            Npc hunter = ns.First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Hunting));
            // the map maker's own wolf, the nearest
            Npc wolf = ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().Where(n => n.Race.Name == "Wolf").OrderBy(n => GridMgr.Inst.sqrDistance(n.Key, hunter.Key)).First();
            g.Order(wolf, "狩猎");
            // its panel is titled with its race's name
            Assert.Contains("n12 \"狼\"", g.Run("screen"));
            Assert.NotNull(wolf.CheckCommandSingle("Hunting"));
            bool hunting = false;
            // The wait ends when any meat exists on the map, so hunting, killing and butchering
            // must all finish within 4000.
            g.Until(() => { hunting |= hunter.JobEngine.IsInJob("JobHunting"); return ThingMgr.Instance.GetThingList(g_emThingType.Item).Any(i => i.def.Name == "Item_Meat"); }, 4000);
            Assert.True(hunting);
            Assert.True(wolf.IsDeath);
            Assert.Contains(ThingMgr.Instance.GetThingList(g_emThingType.Item), i => i.def.Name == "Item_Meat");
        }
    }

    [Fact]
    public void AHungryRabbitEatsTheBerriesLyingNear()
    {
        using (Game g = Game.Enter())
        {
            Npc rabbit = Animal(Disciples()[0]);
            // Five berries are dropped on the rabbit's own cell.
            ItemThing berries = rabbit.map.DropItems("Item_Berry", null, 5, rabbit.Key)[0];
            rabbit.Needs.AddNeedValue(g_emNeedType.Food, -80);
            float before = rabbit.Needs.GetNeedValue(g_emNeedType.Food);
            // Food fell by 80 and must then rise by more than 15, e.g. from 20 to above 35.
            g.Until(() => rabbit.Needs.GetNeedValue(g_emNeedType.Food) > before + 15, 2000);
            Assert.True(rabbit.Needs.GetNeedValue(g_emNeedType.Food) > before + 15);
            Assert.True(!berries.IsValid || berries.Count < 5);
        }
    }

    [Fact]
    public void ATiredRabbitSleeps()
    {
        using (Game g = Game.Enter())
        {
            Npc rabbit = Animal(Disciples()[0]);
            rabbit.Needs.AddNeedValue(g_emNeedType.Rest, -80);
            float before = rabbit.Needs.GetNeedValue(g_emNeedType.Rest);
            bool slept = false;
            // Rest fell by 80 and must rise by more than 5, with JobTakeRest seen at least once
            // along the way.
            g.Until(() => { slept |= rabbit.JobEngine.IsInJob("JobTakeRest"); return rabbit.Needs.GetNeedValue(g_emNeedType.Rest) > before + 5; }, 2000);
            Assert.True(slept);
            Assert.True(rabbit.Needs.GetNeedValue(g_emNeedType.Rest) > before + 5);
            // Game.Errors() is the failure message, so a failing run shows what was logged.
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }
}
