/*
 * Each test starts a game with Game.Enter, drives it with text commands passed to Game.Run, and
 * checks the results. The commands include mouse moves, press and release, clicks on window paths,
 * keys, typed text, frame steps and "screen", which returns a text dump of the UI. Results are
 * checked both in that dump and in game state read from singletons such as World, ThingMgr,
 * AreaMgr, SchoolMgr and UILogicMode_Select. The helpers turn grid keys into mouse commands, paint
 * zones through the zone menu, and find empty cells near a disciple so that placed things do not
 * land on the starting map's contents. Long jobs are awaited with g.Until on a condition, and
 * every test disposes its Game through a using block.
 */
using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>The player's orders through the map and the game's windows, from a new game.</summary>
public class OrdersTests
{
    /// <summary>
    /// xUnit's per-test output sink; tests write screen dumps and Game.Errors() to it so a failing
    /// run keeps its context.
    /// </summary>
    readonly ITestOutputHelper output;

    public OrdersTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    /// <summary>
    /// Key2P gives the grid coordinates, and 0.5 is added to each so the mouse lands in the middle
    /// of the cell: a key at (10, 4) becomes "mouse 10.5 4.5".
    /// </summary>
    static string At(int key)
    {
        int[] p = GridMgr.Inst.Key2P(key);
        return "mouse " + (p[0] + 0.5f) + " " + (p[1] + 0.5f);
    }

    /// <summary>Left click on the map at the grid key.</summary>
    static string[] Click(int key)
    {
        // The two frames after release let the game handle the click before the caller runs its
        // next command or reads state.
        return new[] { At(key), "press", "release", "frames 2" };
    }

    /// <summary>
    /// The button stays held while the mouse moves to the second key, so the game sees a drag from
    /// one cell to the other rather than two clicks.
    /// </summary>
    static string[] Drag(int from, int to)
    {
        return new[] { At(from), "press", At(to), "release", "frames 2" };
    }

    /// <summary>Paints a zone of the kind at the index in the zone menu, w by h grids from the key; gives the zone named so there.</summary>
    static AreaBase PaintZone(Game g, int kind, string name, int key, int w, int h)
    {
        // Zone kinds are picked by their index in the menu list: callers pass 0 for storage, 1 for
        // plant and 2 for the hall zone.
        int[] p = GridMgr.Inst.Key2P(key);
        g.Run("click Wnd_GameMain/area", "click Wnd_SelectCommon/list/" + kind, "click Wnd_SelectCommon/ok", "frames 1");
        // The far corner is the start plus w-1 and h-1, so a 3 by 3 zone from (5, 5) is dragged to
        // (7, 7) and both end cells are included.
        g.Run(Drag(key, GridMgr.Inst.P2Key(p[0] + w - 1, p[1] + h - 1)));
        g.Run("key Escape", "frames 1");
        // Returns null when no area of that name covers the start key, so callers either assert it
        // or cast it.
        return AreaMgr.Instance.CheckArea(key, name);
    }

    /// <summary>An empty, walkable grid that is dx, dy from the key, searched outwards.</summary>
    static int FreeNear(int key, int dx, int dy, int w = 1, int h = 1)
    {
        // Candidates start at key + (dx, dy) and move one cell to the right per try, for at most
        // 20 tries; from (10, 10) with dx 2 and dy 0 the tries are (12, 10) to (31, 10).
        Map map = World.Instance.map;
        int[] p = GridMgr.Inst.Key2P(key);
        for (int r = 0; r < 20; r++)
        {
            int k = GridMgr.Inst.P2Key(p[0] + dx + r, p[1] + dy);
            bool free = true;
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                {
                    int kk = GridMgr.Inst.P2Key(p[0] + dx + r + x, p[1] + dy + y);
                    List<Thing> ts = map.Things.GetThingsAtGrid(kk);
                    // A cell counts as free only when it is walkable, holds no things (a null or
                    // empty list) and lies in no area. A single bad cell rejects the whole w by h
                    // block.
                    free &= map.CheckGridWalkAble(kk) && (ts == null || ts.Count == 0) && AreaMgr.Instance.CheckArea(kk, null) == null;
                }
            if (free)
                return k;
        }
        // If none of the 20 blocks is free, 0 is returned as the key, and callers use it as it is.
        return 0;
    }

    [Fact]
    public void SelectOneThenBoxSelectsDisciples()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            // The click uses the disciple's rendered world position instead of At, so it hits the
            // disciple where it is drawn.
            g.Run("mouse " + npcs[0].view.transform.position.x + " " + npcs[0].view.transform.position.y, "press", "release", "frames 2");
            string s = g.Run("screen");
            Assert.Contains("n12 \"" + npcs[0].GetName() + "\"", s);
            Assert.Same(npcs[0], UILogicMode_Select.Instance.CurSelectThing);
            // a starts high and b at zero so that the loop can take a running minimum and maximum.
            int[] a = { 9999, 9999 }, b = { 0, 0 };
            foreach (Npc n in npcs)
            {
                int[] p = GridMgr.Inst.Key2P(n.Key);
                // The box reaches two cells past each disciple on every side: disciples at (10,
                // 10) and (14, 12) give a = (8, 8) and b = (16, 14).
                a = new[] { Mathf.Min(a[0], p[0] - 2), Mathf.Min(a[1], p[1] - 2) };
                b = new[] { Mathf.Max(b[0], p[0] + 2), Mathf.Max(b[1], p[1] + 2) };
            }
            g.Run(Drag(GridMgr.Inst.P2Key(a[0], a[1]), GridMgr.Inst.P2Key(b[0], b[1])));
            s = g.Run("screen");
            output.WriteLine(s);
            // The drag must select every active disciple, which replaces the single selection made
            // above.
            Assert.Equal(npcs.Count, UILogicMode_Select.Instance.SelectThings.Count);
            Assert.Contains("{Mode=10}", s);
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void AHotkeyOpensTheSelectedDisciplesInfoTab()
    {
        // The commands given to Enter run once the game has started; here they click the first
        // entry in the disciple list.
        using (Game g = Game.Enter("click Wnd_GameMain/npcs/#0", "frames 1"))
        {
            // Before H is pressed, the info window must not be in the dump.
            Assert.DoesNotContain("Wnd_NpcInfo", g.Run("screen"));
            string s = g.Run("key H", "frames 1", "screen");
            Assert.Contains("Wnd_NpcInfo", s);
            Assert.Contains("PropertyPanel {Mode=0}", s);
        }
    }

    [Fact]
    public void BuildBedIsPlacedBuiltAndShown()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            int key = FreeNear(npc.Key, 2, 0);
            // The build menu is opened and Bed is chosen, so the next click on the map places a
            // bed.
            g.Run("click Wnd_GameMain/build", "click Wnd_SelectThing/list/Bed", "frames 1");
            // a click off the map places nothing, not even at the map's edge
            g.Run("mouse 300.5 300.5", "press", "release", "frames 3");
            Assert.DoesNotContain(ThingMgr.Instance.GetThingList(g_emThingType.Building), b => b.def.Name == "Bed");
            // The first click places the bed. Escape then leaves placing, so the second click
            // selects the bed and its info panel shows up in the dump.
            g.Run(Click(key));
            g.Run("frames 3", "key Escape", "frames 1");
            g.Run(Click(key));
            string s = g.Run("screen");
            output.WriteLine(s);
            BuildingThing bed = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
            Assert.NotNull(bed);
            Assert.Contains("n12 \"床\"", s);
            // A freshly placed bed waits for materials until wood is on the ground for it.
            Assert.Equal(g_emBuildingState.WaitMats, bed.BuildingState);
            // The 20 wood blocks are dropped on a free cell near the disciple, who can then haul
            // them and build.
            World.Instance.map.DropItems("Item_RoughWoodBlock", null, 20, FreeNear(npc.Key, 0, -2));
            g.Until(() => bed.BuildingState == g_emBuildingState.Working, 3000, 50);
            // Escape and a fresh click reselect the bed, so the dump shows its new state text.
            g.Run("key Escape");
            g.Run(Click(key));
            s = g.Run("screen");
            output.WriteLine(s);
            Assert.Equal(g_emBuildingState.Working, bed.BuildingState);
            Assert.Contains("count \"(正常工作)\"", s);
            // moved: the new place is marked at once, then a disciple packs the bed and sets it up there
            int to = FreeNear(npc.Key, 2, 3);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/移动", "frames 1");
            g.Run(Click(to));
            g.Run("frames 3");
            // Right after the move order, a second building stands on the target cell, while the
            // original bed is still in WaitMove.
            BuildingThing moved = World.Instance.map.Things.GetThingAtGrid(to, g_emThingType.Building) as BuildingThing;
            Assert.NotNull(moved);
            Assert.Equal(g_emBuildingState.WaitMove, bed.BuildingState);
            g.Until(() => bed.Key == to, 3000, 50);
            output.WriteLine(Game.Errors());
            Assert.Equal(to, bed.Key);
            Assert.Equal(g_emBuildingState.Working, bed.BuildingState);
            // Once the bed has reached the target and works again, the marker building is no
            // longer valid.
            Assert.False(moved.IsValid);
        }
    }

    [Fact]
    public void WallLineIsPlacedAndOneCancelled()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // The block must be four cells wide so that the whole wall line lands on free ground.
            int key = FreeNear(npc.Key, 2, 2, 4, 1);
            int[] p = GridMgr.Inst.Key2P(key);
            g.Run("click Wnd_GameMain/build", "click Wnd_SelectThing/list/Wall", "frames 1");
            // a drag from off the map builds nothing
            g.Run("mouse -3.5 " + (p[1] + 0.5f), "press", At(key), "release", "frames 3");
            Assert.DoesNotContain(ThingMgr.Instance.GetThingList(g_emThingType.Building), b => b.def.Name == "Wall");
            // While the button is still held, the preview title shows the drag size, 4x1.
            g.Run(At(key), "press", At(GridMgr.Inst.P2Key(p[0] + 3, p[1])));
            Assert.Contains("title \"4x1\"", g.Run("screen"));
            // Release places the line, and Escape ends the wall tool; after that the size title is
            // gone from the dump.
            g.Run("release", "frames 3", "key Escape", "frames 1");
            Assert.DoesNotContain("4x1", g.Run("screen"));
            // The buildings on the four cells from p to p+3 are collected in order, so walls[1] is
            // the second cell.
            List<Thing> walls = Enumerable.Range(0, 4).Select(i => World.Instance.map.Things.GetThingAtGrid(GridMgr.Inst.P2Key(p[0] + i, p[1]), g_emThingType.Building)).ToList();
            Assert.All(walls, w => Assert.Equal("Wall", w.def.Name));
            g.Run(Click(walls[1].Key));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/取消建造", "frames 1");
            Assert.False(walls[1].IsValid);
            // Cancelling one wall leaves its three neighbours in place.
            Assert.True(walls[0].IsValid && walls[2].IsValid && walls[3].IsValid);
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void LogButtonOnATreeHasItCut()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // The tree chosen is the HighPlant closest to the disciple's position; First throws if
            // the map has no such plant.
            PlantThing tree = ThingMgr.Instance.GetThingList(g_emThingType.Plant).Cast<PlantThing>()
                .Where(p => p.def.Plant.Kind == g_emPlantKind.HighPlant).OrderBy(p => Vector3.Distance(p.Pos, npc.Pos)).First();
            g.Run(Click(tree.Key));
            Assert.Contains("\"砍伐\"", g.Run("screen"));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/砍伐", "frames 1");
            // The button adds a Log command to the tree, and the button's label switches to its
            // cancel form.
            Assert.NotNull(tree.CheckCommandSingle("Log"));
            Assert.Contains("\"取消砍伐\"", g.Run("screen"));
            g.Until(() => tree.PlantState == g_emPlantState.HarvestedDie, 3000, 50);
            output.WriteLine(Game.Errors());
            Assert.Equal(g_emPlantState.HarvestedDie, tree.PlantState);
            // Once the tree has died from the harvest, its Log command is gone.
            Assert.Null(tree.CheckCommandSingle("Log"));
            Assert.Contains(ThingMgr.Instance.GetThingList(g_emThingType.Item), t => t.def.Name == "Item_RoughWoodBlock");
        }
    }

    [Fact]
    public void StorageZoneIsPaintedShownAndFilled()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // A 3 by 3 free block is needed, since the zone is painted over all nine cells.
            int key = FreeNear(npc.Key, 2, 2, 3, 3);
            int[] p = GridMgr.Inst.Key2P(key);
            AreaBase area = PaintZone(g, 0, "Storage", key, 3, 3);
            Assert.NotNull(area);
            // The far corner (p+2, p+2) must belong to the same area, which shows the drag covered
            // the whole block.
            Assert.Same(area, AreaMgr.Instance.CheckArea(GridMgr.Inst.P2Key(p[0] + 2, p[1] + 2), "Storage"));
            // Clicking the centre cell selects the zone, and CurSelectType reports StorageSpace.
            g.Run(Click(GridMgr.Inst.P2Key(p[0] + 1, p[1] + 1)));
            string s = g.Run("screen");
            output.WriteLine(s);
            Assert.Equal(g_emSelectThingSort.StorageSpace, UILogicMode_Select.Instance.CurSelectType);
            // Clicking the name label opens a message window. Typing into its input and confirming
            // renames the area.
            g.Run("click Wnd_GameMain/ThingInfo/n12", "text Wnd_Message/input 粮仓", "click Wnd_Message/ok", "frames 1");
            Assert.Equal("粮仓", area.Name);
            ItemThing wood = World.Instance.map.DropItems("Item_RoughWoodBlock", null, 5, FreeNear(npc.Key, -6, -2))[0];
            // The wood's own key changes as it is carried, so the wait ends when that key lies
            // inside a Storage area.
            g.Until(() => AreaMgr.Instance.CheckArea(wood.Key, "Storage") != null, 3000, 50);
            output.WriteLine(Game.Errors());
            Assert.Same(area, AreaMgr.Instance.CheckArea(wood.Key, "Storage"));
            // Two stacks carried in one trip are stored with no haul left on them.
            int rock = FreeNear(npc.Key, -6, 2);
            World.Instance.map.DropItems("Item_GrayRock", null, 60, rock);
            // The second stack goes on the first neighbour cell the disciple can stand on, so both
            // stacks are close enough to carry together.
            World.Instance.map.DropItems("Item_GrayRock", null, 60, GridMgr.Inst.GetNeighbor(rock).First(k => npc.CheckKeyStayOK(k)));
            // An item counts as stored when its SpaceThing is set. The lambda re-reads the item
            // list on each call, because stacks can merge or split while being hauled.
            System.Func<List<ItemThing>> stored = () => ThingMgr.Instance.GetThingList(g_emThingType.Item).OfType<ItemThing>().Where(i => i.def.Name == "Item_GrayRock" && i.SpaceThing != null).ToList();
            // The two stacks of 60 must end up stored in full, 120 in total.
            g.Until(() => stored().Sum(i => i.Count) == 120, 3000, 50);
            Assert.All(stored(), i => Assert.Null(i.CheckCommandSingle("Carry", false)));
        }
    }

    [Fact]
    public void StorageFilterSendsTheExcludedWoodToAnotherStorage()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            int key = FreeNear(npc.Key, 2, 2, 2, 2);
            AreaStorage area = (AreaStorage)PaintZone(g, 0, "Storage", key, 2, 2);
            ItemThing wood = World.Instance.map.DropItems("Item_RoughWoodBlock", null, 5, FreeNear(npc.Key, -4, -2))[0];
            g.Until(() => wood.SpaceThing != null, 3000, 50);
            Assert.Same(area, wood.SpaceThing.ParentArea);
            // The click goes to a zone cell without the wood, so it selects the zone rather than
            // the item stored on it.
            g.Run(Click(area.m_lisGrids.First(k => k != wood.Key)));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/仓库筛选", "frames 1");
            g.Run("click Wnd_StorageArea/list/Item_RoughWoodBlock", "frames 1");
            // Clicking the wood entry in the filter list puts it in ExcludeItems, and it is the
            // only entry there.
            Assert.Equal(new[] { "Item_RoughWoodBlock" }, area.ExcludeItems);
            // The filter window is closed through its frame button, and the rearrange command then
            // releases the excluded wood at once.
            g.Run("click Wnd_StorageArea/frame/n5", "click Wnd_GameMain/ThingInfo/cmdbnts/重新整理", "frames 1");
            Assert.Null(wood.SpaceThing);
            int other = FreeNear(npc.Key, -6, 3, 2, 1);
            // Only after a second storage exists does the wood have somewhere to go; it is then
            // stored there.
            AreaBase b = PaintZone(g, 0, "Storage", other, 2, 1);
            g.Until(() => wood.SpaceThing != null, 3000, 50);
            output.WriteLine(Game.Errors());
            Assert.Same(b, wood.SpaceThing.ParentArea);
            Assert.Same(b, AreaMgr.Instance.CheckArea(wood.Key, "Storage"));
        }
    }

    [Fact]
    public void HallZoneIsBoundToAHallThenHandedOver()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            SchoolMgr.Instance.CreateTang("青木堂");
            // CreateTang appends to Tangs, so the last entry is the hall just created.
            SchoolMgr.Tang tang = SchoolMgr.Instance.Tangs.Last();
            AreaTang[] zones = new AreaTang[2];
            for (int i = 0; i < 2; i++)
            {
                // The y offsets of 2 and 5 put the two 2 by 2 zones one free row apart.
                int key = FreeNear(npc.Key, 2, 2 + 3 * i, 2, 2);
                zones[i] = (AreaTang)PaintZone(g, 2, "Tang", key, 2, 2);
                Assert.Equal(4, zones[i].m_lisGrids.Count);
                g.Run(Click(key));
                Assert.Equal(g_emSelectThingSort.TangSpace, UILogicMode_Select.Instance.CurSelectType);
                g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/归属分堂", "frames 1");
                // The hall is chosen by its index in SchoolMgr's Tangs list, and that index
                // matches the selection list.
                g.Run("click Wnd_SelectCommon/list/" + SchoolMgr.Instance.Tangs.IndexOf(tang), "click Wnd_SelectCommon/ok", "frames 1");
                // On the second pass the hall is still bound to the first zone, so a confirm
                // dialog appears and OK moves the binding.
                if (i == 1)
                {
                    Assert.Same(zones[0], AreaMgr.Instance.FindAreaByID(tang.Area));
                    Assert.Contains("要替换吗", g.Run("screen"));
                    g.Run("click Wnd_Message/ok", "frames 1");
                }
                // The binding is held on both sides: tang.Area points at the zone, and the zone's
                // BindTang holds the hall's Id.
                Assert.Same(zones[i], AreaMgr.Instance.FindAreaByID(tang.Area));
                Assert.Equal(tang.Id, zones[i].BindTang);
                g.Run("key Escape", "frames 1");
            }
            // After the handover the first zone is unbound.
            Assert.Equal(0, zones[0].BindTang);
            // Removing the hall also clears BindTang on the zone that was bound to it.
            SchoolMgr.Instance.RemoveTang(tang.Id);
            Assert.Equal(0, zones[1].BindTang);
            output.WriteLine(Game.Errors());
        }
    }

    [Fact]
    public void WorkPlanLeavesLoggingToTheOneAllowed()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            PlantThing tree = ThingMgr.Instance.GetThingList(g_emThingType.Plant).Cast<PlantThing>()
                .Where(p => p.def.Plant.Kind == g_emPlantKind.HighPlant).OrderBy(p => Vector3.Distance(p.Pos, npcs[0].Pos)).First();
            g.Run("click Wnd_GameMain/npcwork", "frames 1");
            FairyGUI.GList rows = (FairyGUI.GList)Wnd_NpcWork.Instance.contentPane.GetChild("n15");
            // column 9 of each row is Cutoff (OutFire..Build, less the four hidden kinds)
            for (int i = 0; i < rows.numChildren; i++)
                if (((FairyGUI.GButton)((FairyGUI.GComponent)((FairyGUI.GComponent)rows.GetChildAt(i)).GetChild("n13")).GetChildAt(9)).selected)
                    g.Run("click Wnd_NpcWork/n15/#" + i + "/n13/#9");
            Assert.All(npcs, n => Assert.True(n.JobEngine.BehaviouSetting[g_emBehaviourWorkKind.Cutoff] < 0));
            g.Run("click Wnd_NpcWork/frame/n5");
            g.Run(Click(tree.Key));
            // 600 frames give the disciples time to take the job; since Cutoff is off for all of
            // them, none must be on JobCutoff.
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/砍伐", "frames 600");
            Assert.NotNull(tree.CheckCommandSingle("Log"));
            Assert.All(npcs, n => Assert.False(n.JobEngine.CurJob is JobCutoff));
            g.Run("click Wnd_GameMain/npcwork", "frames 1");
            // The row is found by its n14 text matching the second disciple's Name, so this test
            // needs at least two active disciples.
            int row = Enumerable.Range(0, rows.numChildren).First(i => ((FairyGUI.GComponent)rows.GetChildAt(i)).GetChild("n14").text == npcs[1].Name);
            g.Run("click Wnd_NpcWork/n15/#" + row + "/n13/#9", "click Wnd_NpcWork/frame/n5");
            Npc cutter = null;
            // The wait stores the first disciple on JobCutoff in cutter, and that disciple must be
            // the one re-enabled.
            g.Until(() => (cutter = npcs.FirstOrDefault(n => n.JobEngine.CurJob is JobCutoff)) != null, 1200, 20);
            output.WriteLine(Game.Errors());
            Assert.Same(npcs[1], cutter);
        }
    }

    [Fact]
    public void TimePlanSendsWorkersToPracticeThenToSleep()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            // The current in-game hour, cut down to an int, is used as the index into TimePlanning
            // and into the hour list.
            int h = (int)World.Instance.DayHour;
            Assert.Equal(g_emTimePlanning.None, SchoolMgr.Instance.TimePlanning[h]);
            g.Run("click Wnd_GameMain/npcwork", "frames 1");
            // None, Sleep, Eat, Practice: three clicks on this hour and the next
            for (int i = 0; i < 3; i++)
                g.Run("click Wnd_NpcWork/n24/list/" + h, "click Wnd_NpcWork/n24/list/" + (h + 1));
            Assert.Contains("\"" + h.ToString("00") + " 修炼\" [selected]", g.Run("screen"));
            g.Run("click Wnd_NpcWork/frame/n5");
            g.Until(() => npcs.Any(n => n.JobEngine.CurJob is JobBasePractice), 1500, 50);
            Npc p = npcs.First(n => n.JobEngine.CurJob is JobBasePractice);
            // The disciple sent to practice has the Worker rank.
            Assert.Equal(g_emNpcRank.Worker, p.Rank);
            h = (int)World.Instance.DayHour;
            // One more click moves the hour from Practice back to None, yet the disciple already
            // practising keeps the job.
            g.Run("click Wnd_GameMain/npcwork", "click Wnd_NpcWork/n24/list/" + h, "click Wnd_NpcWork/frame/n5", "frames 20");
            Assert.Equal(g_emTimePlanning.None, SchoolMgr.Instance.TimePlanning[h]);
            Assert.IsType<JobBasePractice>(p.JobEngine.CurJob);
            // A further click moves the hour on to Sleep, and the practising disciple then leaves
            // JobBasePractice.
            g.Run("click Wnd_GameMain/npcwork", "click Wnd_NpcWork/n24/list/" + h, "click Wnd_NpcWork/frame/n5", "frames 20");
            output.WriteLine(Game.Errors());
            Assert.IsNotType<JobBasePractice>(p.JobEngine.CurJob);
        }
    }

    [Fact]
    public void StoveQueueMakesFood()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            int key = FreeNear(npc.Key, 2, 2, 1, 2);
            // The stove goes on the grid reached from the free cell with GetGrid in the Up
            // direction.
            key = GridMgr.Inst.GetGrid(key, g_emGridDir.Up, false);
            g.Run("click Wnd_GameMain/build", "click Wnd_SelectThing/list/Stove", "frames 1");
            g.Run(Click(key));
            g.Run("frames 3", "key Escape", "frames 1");
            BuildingThing stove = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
            Assert.NotNull(stove);
            World.Instance.map.DropItems("Item_RoughWoodBlock", null, 20, FreeNear(npc.Key, 0, -2));
            // The healroot is dropped alongside the wood, so it is on hand as an input once the
            // stove is built.
            World.Instance.map.DropItems("Item_Healroot", null, 4, FreeNear(npc.Key, 0, -3));
            g.Until(() => stove.BuildingState == g_emBuildingState.Working, 3000, 50);
            Assert.Equal(g_emBuildingState.Working, stove.BuildingState);
            g.Run(Click(key));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/生产", "frames 1");
            string s = g.Run("screen");
            output.WriteLine(s);
            // Loop is switched on before the recipe is picked, so the task stays queued after it
            // finishes.
            g.Run("click Wnd_BuildingProduce/loop", "click Wnd_BuildingProduce/list/家常菜", "frames 1");
            Assert.Equal(1, stove.ProduceMachine.GetTaskCount());
            s = g.Run("screen");
            output.WriteLine(s);
            Assert.Contains("\"家常菜 x4 0", s);
            // The stove's bag lists healroot among the items it is fetching for the task.
            Assert.Contains(stove.Bag.m_lisGetingList, b => b.name == "Item_Healroot");
            int food = 0;
            // The food total is summed over all Item_HomeFood stacks on each check and kept in
            // food. One batch must give exactly 4.
            g.Until(() => (food = ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(t => t.def.Name == "Item_HomeFood").Sum(t => t.Count)) > 0, 5000, 50);
            output.WriteLine(Game.Errors());
            Assert.Equal(4, food);
            // Every food stack must sit on a walkable cell.
            Assert.All(ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(t => t.def.Name == "Item_HomeFood"), t => Assert.True(World.Instance.map.CheckGridWalkAble(t.Key)));
            // With loop on, the finished task is still in the queue.
            Assert.Equal(1, stove.ProduceMachine.GetTaskCount());
        }
    }

    [Fact]
    public void EatButtonThenClickOnACakeHasItEaten()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // Lowering the food need by 40 first leaves room for the cake to raise it by more than
            // 30.
            npc.Needs.AddNeedValue(g_emNeedType.Food, -40);
            float before = npc.Needs.GetNeedValue(g_emNeedType.Food);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            // The eat button puts the UI into IndividualCommand mode, so the next map click names
            // the target for this disciple.
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/食用", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            ItemThing cake = World.Instance.map.DropItems("Item_Cake", null, 1, FreeNear(npc.Key, 3, 0))[0];
            g.Run(Click(cake.Key));
            g.Run("frames 2");
            // Clicking the cake gives the disciple an EatItem command.
            Assert.NotNull(npc.CheckCommandSingle("EatItem", false));
            g.Until(() => !cake.IsValid, 2000, 50);
            output.WriteLine(Game.Errors());
            Assert.False(cake.IsValid);
            Assert.True(npc.Needs.GetNeedValue(g_emNeedType.Food) > before + 30);
        }
    }

    [Fact]
    public void NpcInfoTabsShowTheDisciple()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            // Each pair is a tab button name and the panel it should show. "Parctice" is the
            // button's name as the UI has it.
            string[][] tabs = { new[] { "Info", "InfoPanel" }, new[] { "Mood", "MoodPanel" }, new[] { "Health", "PropertyPanel" }, new[] { "Parctice", "PracticePanel" } };
            foreach (string[] tab in tabs)
            {
                g.Run("click Wnd_GameMain/ThingInfo/NpcInfoBnts/" + tab[0], "frames 1");
                string s = g.Run("screen");
                // The dump is cut to start at Wnd_NpcInfo. IndexOf gives -1 if the window is
                // missing, and Substring then throws.
                s = s.Substring(s.IndexOf("Wnd_NpcInfo"));
                Assert.StartsWith("Wnd_NpcInfo\n  frame \"" + npc.GetName() + "\"", s);
                Assert.Contains("\n  " + tab[1], s);
                // Only the selected tab's panel may appear, so every other panel name is checked
                // as absent.
                foreach (string[] other in tabs)
                    if (other[1] != tab[1])
                        Assert.DoesNotContain("\n  " + other[1], s);
            }
            output.WriteLine(Game.Errors());
        }
    }

    [Fact]
    public void NameTagsAndStockFollowTheSettingsAndTheGround()
    {
        using (Game g = Game.Enter())
        {
            // The disciple chosen must be on screen, or the name tag checks below would not apply
            // to it.
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs().First(n => MapCamera.Instance.InScreen(n.Pos));
            GlobleDataMgr.Instance.SetInt("ShowNpcHud", 0);
            g.Run("frames 1");
            Assert.Contains("\"" + npc.GetName() + "\" {Mode=", g.Run("screen"));
            // With ShowNpcHud at 0, the tag shows at the start zoom but disappears once the
            // camera's orthographicSize is set to 12.
            MapCamera.Instance.MainCamera.orthographicSize = 12;
            g.Run("frames 1");
            Assert.DoesNotContain("\"" + npc.GetName() + "\" {Mode=", g.Run("screen"));
            // With ShowNpcHud at 1, the tag shows even at this zoom.
            GlobleDataMgr.Instance.SetInt("ShowNpcHud", 1);
            g.Run("frames 1");
            Assert.Contains("\"" + npc.GetName() + "\" {Mode=", g.Run("screen"));
            GlobleDataMgr.Instance.SetInt("ShowNpcHud", 0);
            // The 7 wood blocks are dropped on the disciple's own cell. After a few frames, the
            // Res part of the dump must show a count of 7.
            World.Instance.map.DropItems("Item_RoughWoodBlock", null, 7, npc.Key);
            g.Run("frames 5");
            string s = g.Run("screen");
            output.WriteLine(s);
            Assert.Contains("\"7\"", s.Substring(s.IndexOf("  Res\n")));
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void PlantZoneGetsItsChosenPlantSownThenIsDeleted()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            int key = FreeNear(npc.Key, 2, 2, 2, 2);
            // The zone is painted with menu index 1, and the result is cast with as, so a zone of
            // another type would fail the NotNull check.
            AreaPlant area = PaintZone(g, 1, "Plant", key, 2, 2) as AreaPlant;
            Assert.NotNull(area);
            g.Run(Click(key));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/种植物", "frames 1", "click Wnd_SelectThing/list/Plant_Healroot", "frames 1");
            Assert.Equal("Plant_Healroot", area.PlantName);
            PlantThing sown = null;
            // The wait ends on the first Plant_Healroot standing in this zone, which is kept in
            // sown.
            g.Until(() => (sown = ThingMgr.Instance.GetThingList(g_emThingType.Plant).Cast<PlantThing>().FirstOrDefault(t => t.def.Name == "Plant_Healroot" && AreaMgr.Instance.CheckArea(t.Key, "Plant") == area)) != null, 3000, 50);
            Assert.NotNull(sown);
            g.Run("key Escape");
            // (a plant sown on the square takes the first click; a second click there goes on to the zone)
            g.Run(Click(key));
            g.Run(Click(key));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/删除区域", "frames 1");
            output.WriteLine(Game.Errors());
            // Deleting the zone removes the plant area from that key.
            Assert.Null(AreaMgr.Instance.CheckArea(key, "Plant"));
            float grown = sown.GrowProgress;
            g.Run("frames 300");
            // Over the next 300 frames the sown plant keeps growing, even though its zone is gone.
            Assert.True(sown.GrowProgress > grown);
        }
    }

    [Fact]
    public void StoryButtonOnAMatEndsInItsStoryAndTheMatIsRenamed()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            int key = FreeNear(npc.Key, 2, 0);
            g.Run("click Wnd_GameMain/build", "click Wnd_SelectThing/list/PracticeMat", "frames 1");
            g.Run(Click(key));
            g.Run("frames 3", "key Escape", "frames 1");
            BuildingThing mat = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
            // The 10 wood blocks are dropped on the disciple's own cell, so the materials are
            // close to the building site.
            World.Instance.map.DropItems("Item_RoughWoodBlock", null, 10, npc.Key);
            g.Until(() => mat.BuildingState == g_emBuildingState.Working, 3000, 50);
            g.Run(Click(key));
            // The mat is renamed through the same name label and message window as the storage
            // zone.
            g.Run("click Wnd_GameMain/ThingInfo/n12", "text Wnd_Message/input 静心蒲团", "click Wnd_Message/ok", "frames 1");
            Assert.Equal("静心蒲团", mat.GetName());
            Assert.Contains("n12 \"静心蒲团\"", g.Run("screen"));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/静坐", "frames 1");
            // The story button sets the mat's StoryCMD to a nonzero value, and its label switches
            // to the cancel form.
            Assert.NotEqual(0, mat.StoryCMD);
            Assert.Contains("\"取消静坐\"", g.Run("screen"));
            string s = "";
            // The wait keeps the last dump in s, so the story window's text can be checked after
            // it opens.
            g.Until(() => (s = g.Run("screen")).Contains("Wnd_StorySelect"), 3000, 50);
            output.WriteLine(s);
            output.WriteLine(Game.Errors());
            Assert.Contains("心神安宁", s);
            // Once the story window is up, the mat's StoryCMD is back to 0.
            Assert.Equal(0, mat.StoryCMD);
        }
    }
}
