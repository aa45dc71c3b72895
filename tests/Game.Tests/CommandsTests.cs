/*
 * Drives single commands the way a player does. A test selects a thing and presses a ThingInfo
 * command or spell button. It then often checks that the UI switched to an individual or magic
 * command mode, clicks the target, and waits for the ordered job to complete. Click and ClickOn
 * turn a grid key or an npc's view position into a mouse press and release. Free finds empty
 * neighbour cells the disciple can stand on, and Ascend and Magician prepare a disciple for the
 * relic and spell tests. Errors are either printed to the test output or required to be empty.
 */
using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>Individual commands: a button of the ThingInfo panel, a click on the target, the job it orders.</summary>
public class CommandsTests
{
    /// <summary>
    /// Used to print Game.Errors without failing the test.
    /// </summary>
    readonly ITestOutputHelper output;

    public CommandsTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    static void Click(Game g, int key)
    {
        // Key2P returns x and y; adding 0.5 aims at the cell's centre, and the two frames let the
        // click take effect.
        int[] p = GridMgr.Inst.Key2P(key);
        g.Run("mouse " + (p[0] + 0.5f) + " " + (p[1] + 0.5f), "press", "release", "frames 2");
    }

    static int Free(Npc npc, int skip)
    {
        // Keeps neighbours the npc can stand on whose thing list is null or empty. Skip lets
        // callers pick different cells, and First throws InvalidOperationException when fewer than
        // skip + 1 cells qualify.
        return GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k) && (npc.map.Things.GetThingsAtGrid(k) == null || npc.map.Things.GetThingsAtGrid(k).Count == 0)).Skip(skip).First();
    }

    /// <summary>
    /// The equip button followed by a click on an axe queues EquipItem. The axe ends up in the
    /// Tool1 slot, the order clears, and CuttingSpeed rises.
    /// </summary>
    [Fact]
    public void EquipButtonThenClickOnAnAxeHasItWorn()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            ItemThing axe = World.Instance.map.DropItems("Item_SysAxe", null, 1, Free(npc, 1))[0];
            // Cutting speed before equipping, to compare with afterwards.
            float cutting = npc.GetProperty("CuttingSpeed");
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/装备道具", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, axe.Key);
            Assert.NotNull(npc.CheckCommandSingle("EquipItem", false));
            // Polls every 50 frames until the axe is in the Tool1 slot.
            g.Until(() => npc.Equip.GetEquip(g_emEquipType.Tool1) == axe, 2000, 50);
            output.WriteLine(Game.Errors());
            Assert.Same(axe, npc.Equip.GetEquip(g_emEquipType.Tool1));
            Assert.Null(npc.CheckCommandSingle("EquipItem", false));
            // The felling time divides by the cutting speed that the worn axe raises.
            Assert.True(npc.GetProperty("CuttingSpeed") > cutting);
        }
    }

    /// <summary>
    /// The move button on a corpse followed by a click on a cell queues MoveNpc, and the corpse is
    /// carried to that cell.
    /// </summary>
    [Fact]
    public void MoveButtonOnACorpseThenClickOnAPlaceHasItCarried()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc dead = ns[0];
            // A heart fracture and a heart wound kill him, and 30 frames later he is a corpse.
            dead.PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            dead.PropertyMgr.BodyData.AddDamage("Heart", "Wound", 1);
            g.Run("frames 30");
            Assert.True(dead.IsCorpse);
            // A free cell near another disciple, taken fourth so it is clear of the first few.
            int to = Free(ns[1], 3);
            // Selected as a click on him does; a living disciple passing over his grid would take the click.
            UILogicMode_Select.Instance.SelectThing(dead);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/移动", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, to);
            Assert.NotNull(dead.CheckCommandSingle("MoveNpc", false));
            g.Until(() => dead.CheckCommandSingle("MoveNpc", false) == null, 6000, 50);
            output.WriteLine(Game.Errors());
            // The corpse's Key equal to the target cell proves it was carried there.
            Assert.Equal(to, dead.Key);
            Assert.Null(dead.CheckCommandSingle("MoveNpc", false));
        }
    }
    /// <summary>
    /// A spell button followed by a click on another disciple queues MagicNormal. The caster spends
    /// ling and the target gets the Entertainment1 mood.
    /// </summary>
    [Fact]
    public void SpellButtonThenClickOnADiscipleCastsIt()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc npc = ns[0], other = ns[1];
            // An inner disciple who follows a gong and has learnt the spell.
            npc.ChangeRank(g_emNpcRank.Disciple);
            npc.PropertyMgr.Practice.GongName = "Gong_Base";
            npc.PropertyMgr.Practice.AddMagic("CalmMind");
            npc.AddLing(100);
            float ling = npc.LingV;
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            g.Run("click Wnd_GameMain/ThingInfo/magicbnts/安神", "frames 1");
            Assert.Equal(g_emUILogicMode.MagicCommand, UILogicMgr.Instance.GetCurMode().Mode);
            ClickOn(g, other);
            Assert.NotNull(npc.CheckCommandSingle("MagicNormal", false));
            // (as the spell lands: practice soon refills the ling, and fun soon takes the mood's place)
            bool spent = false, calmed = false;
            // Both effects latch on each poll, because each can be undone before the command
            // clears; the poll ends when MagicNormal is gone.
            g.Until(() => { spent |= npc.LingV < ling; calmed |= other.PropertyMgr.MoodData.MoodList.Values.Any(l => l.Any(m => m.def.Name == "Entertainment1")); return npc.CheckCommandSingle("MagicNormal", false) == null; }, 3000, 10);
            output.WriteLine(Game.Errors());
            Assert.Null(npc.CheckCommandSingle("MagicNormal", false));
            Assert.True(spent);
            Assert.True(calmed);
        }
    }
    /// <summary>A cake beside a finished shelf: the button on the first clicked, then a click on the other, has one carried there.</summary>
    void CarryACakeToAShelf(string button, bool shelfFirst)
    {
        // Sets up a shelf and a cake pile, selects one of them, presses the given button, and
        // clicks the other. Exactly one cake must reach the shelf.
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // The shelf is built of rough wood blocks, and BuildFinish completes it at once.
            BuildingThing shelf = ThingMgr.Instance.AddBuildingThing(Free(npc, 1), "ItemShelf", npc.map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            shelf.BuildFinish(false);
            // Drops three cakes; index 0 is the first stack made.
            ItemThing cake = World.Instance.map.DropItems("Item_Cake", null, 3, Free(npc, 3))[0];
            Click(g, shelfFirst ? shelf.Key : cake.Key);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/" + button, "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, shelfFirst ? cake.Key : shelf.Key);
            // The PutCarry command is expected on the cake itself, not on the disciple.
            Assert.NotNull(cake.CheckCommandSingle("PutCarry", false));
            g.Until(() => shelf.Bag.m_lisItems.Count > 0, 3000, 50);
            output.WriteLine(Game.Errors());
            // Only one cake is carried even though three were dropped.
            Assert.Equal(1, shelf.Bag.m_lisItems.Sum(i => i.Count));
            Assert.Equal("Item_Cake", shelf.Bag.m_lisItems[0].def.Name);
        }
    }

    /// <summary>
    /// Starts from the shelf: its button, then a click on the cake.
    /// </summary>
    [Fact]
    public void PutOnShelfButtonThenClickOnAnItemHasItCarriedThere()
    {
        CarryACakeToAShelf("放置物品", true);
    }

    /// <summary>
    /// Starts from the cake: its button, then a click on the shelf.
    /// </summary>
    [Fact]
    public void PlaceButtonOnAnItemThenClickOnAShelfHasOneCarriedThere()
    {
        CarryACakeToAShelf("放置", false);
    }

    /// <summary>The disciple ascends through the breakthrough button; his relic is left selected, with the given incense.</summary>
    static BuildingThing Ascend(Game g, Npc npc, float incense = 0)
    {
        // An inner disciple at the last neck, ascension, who has stayed once already.
        npc.ChangeRank(g_emNpcRank.Disciple);
        // Stage index 4 with TouchNeck set and GodCount 1 puts the disciple at the ascension
        // stage.
        NpcPractice pr = npc.PropertyMgr.Practice;
        pr.GongName = "Gong_Base";
        pr.StageIndex = 4;
        pr.TouchNeck = true;
        pr.GodCount = 1;
        // The target cell is chosen before any click, while it is still free; the relic later
        // appears there.
        int at = Free(npc, 1);
        g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
        // The breakthrough button opens Wnd_BrokenNeck, where n223 is chosen, and the next click
        // picks the place.
        g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/突破", "frames 1", "click Wnd_BrokenNeck/n223", "frames 1");
        Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
        Click(g, at);
        g.Run("click Wnd_Message/ok", "frames 1");
        Assert.IsType<JobBrokenNeck>(npc.JobEngine.CurJob);
        // Polls until he IsGod, after which he is off the map and a relic stands at the chosen
        // cell with his ID.
        g.Until(() => npc.IsGod, 6000, 100);
        Assert.False(npc.AtG);
        BuildingThing relic = (BuildingThing)World.Instance.map.Things.GetThingAtGrid(at, g_emThingType.Building);
        Assert.Equal(npc.ID, ((BuildingHelperYiTui)relic.Helper).NpcID);
        relic.Incense = incense;
        // Escape leaves command mode, so the next click selects the relic, and callers' buttons
        // then act on it.
        g.Run("key Escape", "frames 1");
        Click(g, at);
        return relic;
    }

    static void ClickOn(Game g, Npc t)
    {
        // Uses the view's world position directly, which follows a moving npc instead of a grid
        // cell.
        g.Run("mouse " + t.view.transform.position.x + " " + t.view.transform.position.y, "press", "release", "frames 2");
    }

    /// <summary>
    /// Worship with a crafted incense fills the relic to 52.5. The lecture button then brings the
    /// founder back to the clicked cell, lecturing, at a cost of 49 incense.
    /// </summary>
    [Fact]
    public void AscensionLeavesARelicWhoseFounderComesDownToLecture()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc npc = ns[0];
            BuildingThing relic = Ascend(g, npc);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/祭祀", "frames 1", "click Wnd_BuildingProduce/list/香", "frames 1");
            // Two rough wood blocks are the material for making the incense.
            World.Instance.map.DropItems("Item_RoughWoodBlock", null, 2, Free(ns[1], 0));
            g.Until(() => relic.Incense > 0, 3000, 50);
            Assert.Equal(52.5f, relic.Incense);
            g.Run("click Wnd_BuildingProduce/frame/n5", "frames 1");
            // Closes the produce window, then presses the lecture button.
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/讲道", "frames 1");
            int place = Free(ns[1], 2);
            Click(g, place);
            Assert.True(npc.AtG);
            Assert.Equal(place, npc.Key);
            Assert.IsType<JobJiangdao>(npc.JobEngine.CurJob);
            // 52.5 minus 3.5 is 49, the same cost as calling a master down from his relic.
            Assert.Equal(3.5f, relic.Incense);
            Assert.Equal("", Game.Errors());
        }
    }

    /// <summary>
    /// With 34 incense, Guanding on an outer disciple spends nothing; on an inner disciple it
    /// spends 9 and gives 50000 tree exp. CuiTi then spends the remaining 25, restores the cut limb
    /// and raises the five base gifts.
    /// </summary>
    [Fact]
    public void RelicGuandingGivesAnInnerDiscipleInsightAndCuiTiRebuildsABody()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc pupil = ns[1], outer = ns[2];
            BuildingThing relic = Ascend(g, ns[0], 34);
            // Moves the outer disciple next to the pupil so both can be clicked.
            outer.SetPostion(Free(pupil, 2));
            pupil.ChangeRank(g_emNpcRank.Disciple);
            pupil.PropertyMgr.Practice.GongName = "Gong_Base";
            float exp = pupil.PropertyMgr.Practice.TreeExp;
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/灌顶", "frames 1");
            ClickOn(g, outer);
            // Incense is unchanged, so the Guanding on an outer disciple was refused.
            Assert.Equal(34, relic.Incense);
            ClickOn(g, pupil);
            // 34 minus 25 is 9 spent on the inner disciple.
            Assert.Equal(25, relic.Incense);
            Assert.Equal(exp + 50000, pupil.PropertyMgr.Practice.TreeExp);

            outer.PropertyMgr.BodyData.CutPart("LeftArm");
            Assert.NotEmpty(outer.PropertyMgr.BodyData.RemovedParts);
            NpcBaseProperty gifts = outer.PropertyMgr.BaseData;
            // The array of 5 is indexed by enum value, so Perception to Luck must lie within 0 to
            // 4.
            float[] was = new float[5];
            for (g_emNpcBasePropertyType k = g_emNpcBasePropertyType.Perception; k <= g_emNpcBasePropertyType.Luck; k++)
                was[(int)k] = gifts.GetValue(k);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/淬体", "frames 1");
            ClickOn(g, outer);
            Assert.Equal(0, relic.Incense);
            Assert.Empty(outer.PropertyMgr.BodyData.RemovedParts);
            // Each gains 70% of what a roll of 6..9 exceeds it by, rounded down.
            for (g_emNpcBasePropertyType k = g_emNpcBasePropertyType.Perception; k <= g_emNpcBasePropertyType.Luck; k++)
            {
                float v = was[(int)k];
                // For v = 4 the gain lies between floor(2 × 0.7) = 1 and floor(5 × 0.7) = 3; for v
                // = 9 or more it must be 0.
                Assert.InRange(gifts.GetValue(k) - v, Mathf.Floor(Mathf.Max(6 - v, 0) * 0.7f), Mathf.Floor(Mathf.Max(9 - v, 0) * 0.7f));
            }
            Assert.Equal("", Game.Errors());
        }
    }

    /// <summary>
    /// From 59 incense, KaiGuang costs 25 and raises the axe's Rate. The gift costs 25 and creates
    /// an item named after the founder. Shelter spends the last 9 and replaces the weather.
    /// </summary>
    [Fact]
    public void RelicKaiGuangRaisesAnItemThenGiftAndShelterSpendIncenseAtOnce()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            BuildingThing relic = Ascend(g, ns[0], 59);
            ItemThing axe = World.Instance.map.DropItems("Item_SysAxe", null, 1, Free(ns[1], 1))[0];
            int rate = axe.Rate;
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/开光", "frames 1");
            Click(g, axe.Key);
            // 59 minus 34 is 25 for KaiGuang; the Rate rises by at least 1 and stays at or below
            // 12.
            Assert.Equal(34, relic.Incense);
            Assert.InRange(axe.Rate, rate + 1, 12);

            // Rain is started first, so the shelter must replace it, leaving ZuShiBiHu as the only
            // weather.
            World.Instance.Weather.BeginWeather("Weather_Rain", false, 0, true);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/赐器", "frames 1");
            ItemThing gift = (ItemThing)ThingMgr.Instance.GetThingList(g_emThingType.Item).Single(t => t.def.Name == "Item_ZuShiZhiCi");
            Assert.StartsWith(ns[0].GetName(), gift.GetName());
            // 34 minus 9 is 25 for the gift, spent at once without any click on a target.
            Assert.Equal(9, relic.Incense);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/庇护", "frames 2");
            Assert.Equal(0, relic.Incense);
            Assert.Equal(new[] { "ZuShiBiHu" }, World.Instance.Weather.Weathers.Select(w => w.Name));
            Assert.Equal("", Game.Errors());
        }
    }

    /// <summary>
    /// KaiGuang on a stack of three cakes, with 25 incense, raises every piece to Rate 12 and
    /// quality 2 while the total count stays 3.
    /// </summary>
    [Fact]
    public void RelicKaiGuangOnAStackRaisesEveryPiece()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Ascend(g, ns[0], 25);
            ItemThing cakes = World.Instance.map.DropItems("Item_Cake", null, 3, Free(ns[1], 1))[0];
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/开光", "frames 1");
            Click(g, cakes.Key);
            // Gathers every cake stack in case the raise split the pile.
            List<ItemThing> all = ThingMgr.Instance.GetThingList(g_emThingType.Item).OfType<ItemThing>().Where(t => t.def.Name == "Item_Cake").ToList();
            Assert.Equal(3, all.Sum(t => t.Count));
            Assert.All(all, t => Assert.Equal(12, t.Rate));
            Assert.All(all, t => Assert.Equal(2f, t.GetQuality()));
            Assert.Equal("", Game.Errors());
        }
    }

    /// <summary>
    /// The refine button, the first recipe and a click on a furnace queue a task with this disciple
    /// as maker, which yields two Item_Dan_XinYue and empties the queue.
    /// </summary>
    [Fact]
    public void RefineDanButtonThenClickOnAFurnaceHasThePillsMade()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            npc.ChangeRank(g_emNpcRank.Disciple);
            npc.PropertyMgr.Practice.GongName = "Gong_Base";
            npc.AddLing(500);
            // A cell other than the first free one, standable and with a standable cell below it,
            // so the furnace does not take the herbs' cell.
            int at = GridMgr.Inst.GetNeighbor(npc.Key).First(k => Free(npc, 0) != k && npc.CheckKeyStayOK(k) && npc.CheckKeyStayOK(GridMgr.Inst.GetGrid(k, g_emGridDir.Down, false)));
            BuildingThing furnace = ThingMgr.Instance.AddBuildingThing(at, "DanFurnace", npc.map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            furnace.BuildFinish(false);
            // Two healroots are the ingredients; Free is evaluated after the furnace is placed.
            World.Instance.map.DropItems("Item_Healroot", null, 2, Free(npc, 0));
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/炼丹", "frames 1", "click Wnd_SelectCommon/list/0", "click Wnd_SelectCommon/ok", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, at);
            BuildingProduce.BuildingProduceData task = furnace.ProduceMachine.GetTask(0);
            Assert.Equal(npc.ID, task.Maker);
            Assert.Equal("Item_Dan_XinYue", task.thingDef.Name);
            int pills = 0;
            // pills is reassigned on each poll with the sum over all stacks, so the final value is
            // read after the wait.
            g.Until(() => (pills = ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(t => t.def.Name == "Item_Dan_XinYue").Sum(t => t.Count)) > 0, 4000, 50);
            Assert.Equal("", Game.Errors());
            Assert.Equal(2, pills);
            Assert.Equal(0, furnace.ProduceMachine.GetTaskCount());
        }
    }

    /// <summary>
    /// The first player disciple made an inner disciple with the base gong, the given spell and 100
    /// ling.
    /// </summary>
    static Npc Magician(string magic)
    {
        Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
        npc.ChangeRank(g_emNpcRank.Disciple);
        npc.PropertyMgr.Practice.GongName = "Gong_Base";
        npc.PropertyMgr.Practice.AddMagic(magic);
        npc.AddLing(100);
        return npc;
    }

    /// <summary>
    /// The grow spell on a seedling at 50 progress brings it to exactly 100, and the command then
    /// clears.
    /// </summary>
    [Fact]
    public void GrowSpellThenClickOnASeedlingHasItGrownUp()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Magician("PlantGrowUp");
            // A standable neighbour cell without a plant, for the seedling.
            int at = GridMgr.Inst.GetNeighbor(npc.Key).First(k => npc.CheckKeyStayOK(k) && npc.map.Things.GetThingAtGrid(k, g_emThingType.Plant) == null);
            PlantThing plant = ThingMgr.Instance.AddPlantThing(at, "Plant_Healroot", npc.map);
            plant.GrowProgress = 50;
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1", "click Wnd_GameMain/ThingInfo/magicbnts/催生", "frames 1");
            Click(g, at);
            Assert.NotNull(npc.CheckCommandSingle("PlantGrowUp", false));
            g.Until(() => plant.GrowProgress >= 100, 1500, 100);
            g.Run("frames 5");
            Assert.Equal("", Game.Errors());
            // After five more frames the value is exactly 100, so growth stops there.
            Assert.Equal(100, plant.GrowProgress);
            Assert.Null(npc.CheckCommandSingle("PlantGrowUp", false));
        }
    }

    /// <summary>
    /// Entering 2 years shortens MaxAge by 2 and costs 40 essence. The disciple then meditates at
    /// the cell, gaining ling over at least 18 seconds, and leaves nothing of type None behind.
    /// </summary>
    [Fact]
    public void ClosedDoorSpellTradesTheChosenYearsForAMeditationThere()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Magician("ClosedDoor");
            int at = Free(npc, 0);
            float maxage = npc.MaxAge, essence = npc.Needs.GetNeedValue(g_emNeedType.Practice);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1", "click Wnd_GameMain/ThingInfo/magicbnts/闭关", "frames 1");
            Click(g, at);
            // 2 years at Param2 0.1: 20 seconds of meditation for 40 essence
            g.Run("text Wnd_Message/input 2", "click Wnd_Message/ok");
            // Polls until the meditation job starts, then records the clock.
            g.Until(() => npc.JobEngine.CurJob is JobAbsorbLing, 600, 20);
            Assert.IsType<JobAbsorbLing>(npc.JobEngine.CurJob);
            float from = World.Instance.TolSecond;
            Assert.Equal(maxage - 2, npc.MaxAge, 3);
            Assert.Equal(essence - 40, npc.Needs.GetNeedValue(g_emNeedType.Practice), 3);
            float ling = npc.LingV;
            g.Until(() => npc.CheckCommandSingle("ClosedDoor", false) == null, 1500, 100);
            Assert.Equal("", Game.Errors());
            Assert.True(npc.LingV > ling);
            // At least 18 of the expected 20 seconds, leaving a margin for frame steps.
            Assert.True(World.Instance.TolSecond - from >= 18);
            // ?? turns a missing thing list into an empty one, so the check also works on an empty
            // cell.
            Assert.DoesNotContain(npc.map.Things.GetThingsAtGrid(at) ?? new List<Thing>(), t => t.ThingType == g_emThingType.None);
        }
    }

    /// <summary>
    /// The attack button with a sword worn damages the target, with a From text that contains the
    /// sword's name.
    /// </summary>
    [Fact]
    public void AttackButtonWithASwordWornStrikesWithTheSword()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc npc = ns[0], foe = ns[1];
            // Drops the sword on his own cell and equips it straight away.
            npc.EquipItem(World.Instance.map.DropItems("Item_Sword", null, 1, npc.Key)[0]);
            Assert.False(npc.Equip.NoWeapon());
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release", "click Wnd_Message/ok");
            // Looks for any damage whose From names the sword, across all damaged parts.
            g.Until(() => foe.PropertyMgr.BodyData.DamageParts.Any(p => p.Damages.Any(d => d.From != null && d.From.Contains("铁剑"))), 900, 10);
            Assert.Contains(foe.PropertyMgr.BodyData.DamageParts.SelectMany(p => p.Damages), d => d.From != null && d.From.Contains("铁剑"));
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }
}
