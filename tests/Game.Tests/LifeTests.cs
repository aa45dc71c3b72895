/*
 * Sets up a disciple's state directly (need values, body damage, buildings placed through
 * ThingMgr, zones made through AreaMgr) or gives orders with Game.Order, lets frames run with
 * Game.Until until the expected outcome holds, then asserts it. Until stops quietly after its
 * frame limit, so each test checks its condition again afterwards. The tests cover eating,
 * resting, drinking and play, mining, felling, hauling into storage, treatment, building and
 * dismantling walls, taking up a tool, death and burial, carrying the dying to a bed, feeding the
 * helpless, the inner demon and crop zones. Nearest, HasMood and Count are shared helpers that
 * read the things on the map.
 */
using System;
using System.Linq;
using ObnoVo;
using Xunit;

/// <summary>The disciples' life: needs met through their jobs, and the work orders' results.</summary>
public class LifeTests
{
    /// <summary>
    /// Searches only the plant thing list, where rocks such as RockBrown are found as well. Picks
    /// the match with the smallest squared grid distance to the disciple, and First throws if
    /// nothing matches.
    /// </summary>
    static Thing Nearest(Npc npc, Func<Thing, bool> which)
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Plant).Where(which).OrderBy(p => GridMgr.Inst.sqrDistance(p.Key, npc.Key)).First();
    }

    /// <summary>
    /// Matches a mood by its group, so any mood in the group counts.
    /// </summary>
    static bool HasMood(Npc npc, string group)
    {
        return npc.PropertyMgr.MoodData.MoodList.Values.Any(l => l.Any(m => m.def.Group == group));
    }

    /// <summary>
    /// Adds up the stack counts of every item of that def, on the ground or stored. Returns 0 when
    /// there is none.
    /// </summary>
    static int Count(string item)
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(i => i.def.Name == item).Sum(i => ((ItemThing)i).Count);
    }

    [Fact]
    public void HungryDiscipleEatsTheHarvestedBerries()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            // A berry bush that is ready to harvest, chosen as the nearest one.
            PlantThing bush = (PlantThing)Nearest(npc, p => p.def.Name == "Plant_Berry" && ((PlantThing)p).HarvestProgress >= 100);
            // Order clicks the bush's cell centre, asserts that the 收获 button is shown and clicks
            // it.
            g.Order(bush, "收获");
            // Lowering food by 80 puts the need at level 3 and adds a Hungry-group mood.
            npc.Needs.AddNeedValue(g_emNeedType.Food, -80);
            Assert.Equal(3, npc.Needs.GetNeedLevel(g_emNeedType.Food));
            Assert.True(HasMood(npc, "Hungry"));
            // Polls every 100 frames, for up to 2000 frames, until food rises above 30.
            g.Until(() => npc.Needs.GetNeedValue(g_emNeedType.Food) > 30, 2000);
            Assert.True(Count("Item_Berry") > 0);
            Assert.True(npc.Needs.GetNeedValue(g_emNeedType.Food) > 30);
            // Food above 30 is back at level 1 and the hunger mood is gone.
            Assert.Equal(1, npc.Needs.GetNeedLevel(g_emNeedType.Food));
            Assert.False(HasMood(npc, "Hungry"));
            // the wild bush grows its harvest again
            Assert.Equal(g_emPlantState.Riping, bush.PlantState);
            // The needs panel's food bar shows it.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            // The panel shows the food value capped at 100, formatted with no decimals, just
            // before its 食物 label.
            Assert.Matches("level \"" + Math.Min(100, npc.Needs.GetNeedValue(g_emNeedType.Food)).ToString("N0") + "\"\\s+text \"食物\"", g.Run("screen"));
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    [Fact]
    public void SatisfiedNeedsWaitWhileTheTiredSleepTheThirstyDrinkAndTheBoredPlay()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            // While every need is met, each need command is returned by CheckCommandSingle, but
            // FindCommandAtThing finds none at the disciple. After rest drops, FindCommandAtThing
            // finds TakeRest.
            foreach (string need in new[] { "EatFood", "DrinkWater", "TakeRest", "GetFun", "PracticeFood" })
            {
                Assert.NotNull(ns[0].CheckCommandSingle(need, false));
                Assert.Null(CommandMgr.Instance.FindCommandAtThing(need, ns[0], ns[0]));
            }
            // Each of three disciples gets a different need lowered.
            ns[1].Needs.AddNeedValue(g_emNeedType.Rest, -80);
            ns[2].Needs.AddNeedValue(g_emNeedType.Water, -80);
            ns[0].Needs.AddNeedValue(g_emNeedType.Fun, -95);
            Assert.NotNull(CommandMgr.Instance.FindCommandAtThing("TakeRest", ns[1], ns[1]));
            g.Run("frames 600");
            // After 600 frames the tired disciple is still in his rest job, with rest above 21.
            Assert.Equal("JobTakeRest", ns[1].JobEngine.CurJob.jobdef.Name);
            Assert.True(ns[1].Needs.GetNeedValue(g_emNeedType.Rest) > 21);
            // No clean water near: the ground's dirty water, and its diarrhoea to be treated.
            Assert.True(ns[2].Needs.GetNeedValue(g_emNeedType.Water) > 30);
            Assert.NotNull(ns[2].CheckCommandSingle("TreatHim", false));
            Assert.True(ns[0].Needs.GetNeedValue(g_emNeedType.Fun) > 10);
        }
    }

    [Fact]
    public void MinedRockAndFelledTreeGiveTheirItems()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            // Rocks and trees are both found through Nearest's search of the plant list.
            Thing rock = Nearest(npc, p => p.def.Name == "RockBrown");
            Thing tree = Nearest(npc, p => p.def.Name == "Plant_Tree" && ((PlantThing)p).GrowProgress >= 100);
            g.Order(rock, "开采");
            g.Order(tree, "砍伐");
            g.Run("click Wnd_GameMain/speed3");
            // Up to 6000 frames, until the rock is gone and the tree is a stump.
            g.Until(() => !rock.IsValid && ((PlantThing)tree).PlantState == g_emPlantState.HarvestedDie, 6000);
            Assert.False(rock.IsValid);
            // A felled tree leaves its stump.
            Assert.Equal(g_emPlantState.HarvestedDie, ((PlantThing)tree).PlantState);
            // Mining and felling each give 20 of their item.
            Assert.Equal(20, Count("Item_GrayRock"));
            Assert.Equal(20, Count("Item_RoughWoodBlock"));
            // A storage zone beside a disciple.
            AreaBase zone = AreaMgr.Instance.CreateArea("Storage", npc.Key, npc.map);
            // The disciple's own cell and its neighbours, keeping only cells he can stand on.
            foreach (int k in new[] { npc.Key }.Concat(GridMgr.Inst.GetNeighbor(npc.Key)).Where(k => npc.CheckKeyStayOK(k)))
                zone.AddGrid(k);
            // The stone, and the wood from the stump's grid, are hauled into it.
            Func<string, int> stored = name => ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(i => i.def.Name == name && ((ItemThing)i).SpaceThing != null).Sum(i => ((ItemThing)i).Count);
            g.Until(() => stored("Item_GrayRock") > 0 && stored("Item_RoughWoodBlock") > 0, 4000);
            Assert.True(stored("Item_GrayRock") > 0);
            Assert.True(stored("Item_RoughWoodBlock") > 0);
        }
    }

    [Fact]
    public void AnAilingDiscipleIsTreated()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            // The patient is a disciple who cannot treat, so someone else must. First throws if
            // every disciple can treat.
            Npc hurt = ns.First(n => !n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Treat));
            NpcBodyData.NpcDamage ill = hurt.PropertyMgr.BodyData.AddDamage("TheWholeBody", "Diarrhea", 1);
            g.Run("frames 30");
            Assert.NotNull(hurt.CheckCommandSingle("TreatHim", false));
            bool seen = false;
            // seen records whether any other disciple was in the treating job at any polled step.
            // Polling ends once the illness has a treatment time.
            g.Until(() => { seen |= ns.Any(n => n != hurt && n.JobEngine.IsInJob("JobTreatHim")); return ill.TreatDuration > 0; }, 4000);
            Assert.True(seen);
            Assert.True(ill.TreatDuration > 0);
            // Once treated, the illness no longer offers the treat command.
            Assert.Null(hurt.CheckCommandSingle("TreatHim", false));
        }
    }

    [Fact]
    public void APlacedWallGetsItsWoodCarriedAndIsBuilt()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            npc.map.DropItems("Item_RoughWoodBlock", null, 20, npc.Key);
            // The third cell next to the disciple that he can stand on.
            int key = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k)).Skip(2).First();
            // What the build mode does when the player places a wall.
            BuildingThing wall = ThingMgr.Instance.AddBuildingThing(key, "Wall", npc.map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            Assert.Equal(g_emBuildingState.WaitMats, wall.BuildingState);
            g.Until(() => wall.BuildingState == g_emBuildingState.Working, 3000);
            Assert.Equal(g_emBuildingState.Working, wall.BuildingState);
            // 20 wood were dropped and 15 are left, so the wall took 5.
            Assert.Equal(15, Count("Item_RoughWoodBlock"));
            Assert.Empty(wall.Commands);
        }
    }

    [Fact]
    public void AMinerTakesUpThePickaxeLyingNearFirst()
    {
        using (Game g = Game.Enter())
        {
            Npc miner = Game.Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Mine));
            ItemThing pick = miner.map.DropItems("Item_SysPickaxe", null, 1, miner.Key)[0];
            Thing rock = Nearest(miner, p => p.def.Name == "RockBrown");
            g.Order(rock, "开采");
            bool equipped = false;
            // Steps of 10 frames catch the short equip job before the mining job starts.
            g.Until(() => { equipped |= miner.JobEngine.IsInJob("JobEquipItem"); return miner.JobEngine.IsInJob("JobMine"); }, 2000, 10);
            Assert.True(equipped);
            Assert.Same(pick, miner.Equip.FindTool("Item_SysPickaxe"));
            // The equipped pickaxe is the dropped one, now off the ground.
            Assert.False(pick.AtG);
        }
    }

    [Fact]
    public void AWoundedHeartKillsAndLeavesACorpse()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            // A fracture and a wound to the heart together kill the disciple.
            npc.PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            npc.PropertyMgr.BodyData.AddDamage("Heart", "Wound", 1);
            g.Run("frames 30");
            Assert.True(npc.IsDeath);
            Assert.True(npc.IsCorpse);
            // A corpse holds no current job.
            Assert.Null(npc.JobEngine.CurJob);
        }
    }

    [Fact]
    public void AnInnerDisciplePractisesAndHisInnerDemonStrikes()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            // Raises the disciple to Disciple rank, so he starts practising.
            npc.ChangeRank(g_emNpcRank.Disciple, true, false, true);
            g.Until(() => npc.JobEngine.IsInJob("JobPractice"), 600);
            Assert.True(npc.JobEngine.IsInJob("JobPractice"));
            // Kept unhappy, his inner demon rises until it strikes (a chance on each rise).
            string[] moods = { "BeKick", "FailInLove", "QuarrelFight", "InsultFight" };
            g.Run("click Wnd_GameMain/speed3");
            // Each 100-frame step adds all four bad moods again, keeping him unhappy. Polling runs
            // for up to 30000 frames until the Demon state begins.
            g.Until(() => { foreach (string m in moods) npc.AddMood(m); return npc.CheckHealthState(g_emNpcHealthState.Demon); }, 30000, 100);
            // While the demon state lasts, his job is one of the JobDemon jobs.
            Assert.StartsWith("JobDemon", npc.JobEngine.CurJob.jobdef.Name);
            Assert.Contains("心魔发作", g.Run("screen"));
            g.Until(() => !npc.CheckHealthState(g_emNpcHealthState.Demon), 3000);
            // After the demon state ends, the IamDemon command is gone.
            Assert.Null(npc.CheckCommandSingle("IamDemon", false));
        }
    }

    [Fact]
    public void ADyingDiscipleIsCarriedToABed()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            int key = GridMgr.Inst.GetNeighbor(ns[1].Key).Where(k => ns[1].CheckKeyStayOK(k)).Skip(1).First();
            // A bed still waiting for its materials, nearer, is passed over.
            ThingMgr.Instance.AddBuildingThing(key, "Bed", ns[1].map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            // The first cell next to the disciple that he can stand on gets the bed, and
            // BuildFinish completes it at once.
            key = GridMgr.Inst.GetNeighbor(ns[0].Key).Where(k => ns[0].CheckKeyStayOK(k)).First();
            BuildingThing bed = ThingMgr.Instance.AddBuildingThing(key, "Bed", ns[1].map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            bed.BuildFinish(false);
            // A heart broken to 0.9: dying, not dead.
            ns[0].PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            g.Run("frames 30");
            Assert.True(ns[0].CheckHealthState(g_emNpcHealthState.Dying));
            Assert.False(ns[0].CanDoAction);
            // The dying disciple cannot act, so the command to move him to a bed is raised for
            // others.
            Assert.NotNull(ns[0].CheckCommandSingle("MoveToBed", false));
            // Waits until another disciple has carried him into the finished bed.
            g.Until(() => ns[0].InBuilding == bed, 3000);
            Assert.Same(bed, ns[0].InBuilding);
            Assert.False(ns[0].IsDeath);
        }
    }

    [Fact]
    public void TheDeadAreBuriedInTheTombTheyAreGiven()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            int key = GridMgr.Inst.GetNeighbor(ns[1].Key).Where(k => ns[1].CheckKeyStayOK(k)).Skip(1).First();
            // A stone tomb, finished at once, near the second disciple.
            BuildingThing tomb = ThingMgr.Instance.AddBuildingThing(key, "Tomb", ns[1].map, "Item_GrayRock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            tomb.BuildFinish(false);
            ns[0].PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            ns[0].PropertyMgr.BodyData.AddDamage("Heart", "Wound", 1);
            g.Run("frames 30");
            Assert.True(ns[0].IsCorpse);
            // Gives the bury order on the corpse, then clicks the tomb's cell to choose the tomb.
            g.Order(ns[0], "埋葬");
            int x, y;
            GridMgr.Inst.Key2P(tomb.Key, out x, out y);
            g.Run("mouse " + x + ".5 " + y + ".5", "press", "release", "frames 1");
            Assert.NotNull(ns[0].CheckCommandSingle("BuryMe", false));
            g.Until(() => ns[0].InTomb, 3000);
            Assert.True(ns[0].InTomb);
            // The tomb's name then includes the buried disciple's name.
            Assert.Contains(ns[0].GetName(), tomb.GetName());
        }
    }

    [Fact]
    public void ADismantledWallGivesBackHalfItsStone()
    {
        using (Game g = Game.Enter())
        {
            // The wall is placed next to a disciple who can build, so he can take the dismantle
            // order.
            Npc npc = Game.Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Build));
            int key = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k)).Skip(2).First();
            BuildingThing wall = ThingMgr.Instance.AddBuildingThing(key, "Wall", npc.map, "Item_GrayRock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            wall.BuildFinish(false);
            g.Order(wall, "拆除");
            g.Until(() => !wall.IsValid, 3000);
            Assert.False(wall.IsValid);
            // Dismantling the finished stone wall leaves 2 stones on the map.
            Assert.Equal(2, Count("Item_GrayRock"));
        }
    }

    [Fact]
    public void AHelplessHungryDiscipleIsFed()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            ns[1].map.DropItems("Item_Cake", null, 2, ns[1].Key);
            // The heart fracture alone leaves the disciple unable to act, and the food cut makes
            // him hungry.
            ns[0].PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            ns[0].Needs.AddNeedValue(g_emNeedType.Food, -80);
            g.Run("frames 30");
            Assert.False(ns[0].CanDoAction);
            float before = ns[0].Needs.GetNeedValue(g_emNeedType.Food);
            bool fed = false;
            // fed records whether anyone took the feeding job at any polled step. Polling ends
            // once food has risen by more than 30.
            g.Until(() => { fed |= ns.Any(n => n.JobEngine.IsInJob("JobFeedHim")); return ns[0].Needs.GetNeedValue(g_emNeedType.Food) > before + 30; }, 3000);
            Assert.True(fed);
            Assert.True(ns[0].Needs.GetNeedValue(g_emNeedType.Food) > before + 30);
            // Of the two cakes dropped, one was eaten and one is left.
            Assert.Equal(1, Count("Item_Cake"));
        }
    }

    [Fact]
    public void APlantZoneHarvestsItsRipeCrop()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples().First(n => n.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Plant));
            // A crop the world made, its harvest grown, in a zone for its kind.
            PlantThing crop = (PlantThing)Nearest(npc, p => p.def.Name == "Plant_Healroot" && ((PlantThing)p).HarvestProgress >= 100);
            AreaPlant zone = (AreaPlant)AreaMgr.Instance.CreateArea("Plant", crop.Key, npc.map);
            // The zone sows healroot, the same kind it holds.
            zone.PlantName = "Plant_Healroot";
            zone.AddGrid(crop.Key);
            bool ripe = false, harvesting = false;
            // Steps of 20 frames record the crop reaching Ripe and a harvest job, until harvested
            // healroot appears.
            g.Until(() => { ripe |= crop.PlantState == g_emPlantState.Ripe; harvesting |= npc.JobEngine.IsInJob("JobHarvest"); return Count("Item_Healroot") > 0; }, 3000, 20);
            Assert.True(ripe);
            Assert.True(harvesting);
            // One harvest gives 5 healroot.
            Assert.Equal(5, Count("Item_Healroot"));
            // the harvested crop is cut and sown again; the harvest left on the zone's grid is no crop to cut
            g.Until(() => !crop.IsValid && zone.m_lisSpace[0].CurThing != null, 2000, 20);
            // The new thing on the space is a healroot plant. The harvested items lying on the
            // grid are not taken for a crop.
            Assert.Equal("Plant_Healroot", zone.m_lisSpace[0].CurThing.def.Name);
            g.Run("frames 30");
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }
}
