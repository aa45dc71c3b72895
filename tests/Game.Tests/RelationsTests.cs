/*
 * Exercises relations between npcs, master and apprentice bonds, and sect chores inside a live
 * game session opened by Game.Enter. Each test drives npcs and managers directly or through
 * scripted interface commands passed to g.Run, then asserts on relation, mood, practice,
 * production or rank state. The helpers are shared: At turns an npc's cell into mouse coordinates,
 * Is reads one named relationship, and Meet repeats interactions with short frame runs until a
 * condition holds. Game time moves on either by writing World.Instance.TolSecond or by clicking
 * speed3 and running frames, and most tests finish by requiring Engine.Errors to be empty.
 */
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;

/// <summary>Relations between the people (talks, favour) and the sect's own chores (auto-cooking).</summary>
public class RelationsTests
{
    [Fact]
    public void TwoIdleMenWhoMeetTalkTogetherAndTheirFavourChanges()
    {
        using (Game g = Game.Enter())
        {
            // The indexing below needs at least two active player npcs.
            var ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc a = ns[0], b = ns[1];
            bool talked = false;
            // Stops once both a talk has been seen and a relation record exists for b, or after 30
            // rounds; a record alone is not enough.
            for (int i = 0; i < 30 && (!talked || a.PropertyMgr.RelationData.GetRelationData(b) == null); i++)
            {
                // Both are put back on JobFree each round, so every attempt starts from idle npcs
                // as the test name requires.
                a.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFree"));
                b.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFree"));
                World.Instance.TolSecond += 200;
                a.PropertyMgr.RelationData.InteractiveToNpc(b, 3);
                // talked latches: a later round without a talk does not clear it.
                if (a.JobEngine.CurJob is JobTalk && b.JobEngine.CurJob is JobTalk)
                    talked = true;
                // Five frames let a started talk run before the next attempt.
                g.Run("frames 5");
            }
            Assert.True(talked);
            NpcRelation.NpcRelationData data = a.PropertyMgr.RelationData.GetRelationData(b);
            // FavourLables maps to lists; flattening them passes if any list holds at least one
            // label.
            Assert.NotEmpty(data.FavourLables.SelectMany(l => l.Value));
            g.Run("frames 60");
            // The sum is checked, so a change in either Value or CurValue after 60 frames is
            // enough.
            Assert.NotEqual(0f, data.Value + data.CurValue);
            Assert.Empty(Engine.Errors);
        }
    }

    /// <summary>The mouse position on the middle of the cell the npc stands on.</summary>
    static string At(Npc npc)
    {
        // Converts the grid key to a world position and returns "x y", the form the "mouse"
        // command takes.
        Vector3 p = GridMgr.Inst.Grid2Postion(npc.Key);
        return p.x + " " + p.y;
    }

    static bool Is(Npc a, string relation, Npc b)
    {
        return a.PropertyMgr.RelationData.IsRelationShipWith(relation, b);
    }

    /// <summary>Social contacts of a with b, as the game's interactions start them, until done.</summary>
    static void Meet(Game g, Npc a, Npc b, System.Func<bool> done)
    {
        // Up to 300 contacts of strength 1. Only every 20th pass (i = 0, 20, 40, ...) runs two
        // frames, so moods and jobs update between bursts. The final assert fails the calling test
        // if done never turned true.
        for (int i = 0; i < 300 && !done(); i++)
        {
            a.PropertyMgr.RelationData.InteractiveToNpc(b, 1);
            if (i % 20 == 0)
                g.Run("frames 2");
        }
        Assert.True(done());
    }

    [Fact]
    public void AManAndAWomanWhoEatAtOneTableTalkAndInALoveSeasonOneFallsForTheOther()
    {
        using (Game g = Game.Enter())
        {
            var ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            // Single needs exactly one active female; First takes any male.
            Npc woman = ns.Single(n => n.Sex == g_emNpcSex.Female), man = ns.First(n => n.Sex == g_emNpcSex.Male);
            // The table goes on a walkable cell found around the key three past the woman's, so
            // both can reach it.
            BuildingThing table = ThingMgr.Instance.AddBuildingThing(World.Instance.map.GetWalkableAround(woman.Key + 3, 3), "Table", woman.map, null, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player, null, false);
            // Finishing the build at once makes the table usable without construction work.
            table.BuildFinish(false);
            // a season that favours love (a weather's LoveRate) makes every talk of man and woman kindle it
            World.Instance.map.AddWorldProperty(g_emMapProperty.LoveRate, 1f);
            // both a little hungry, a cake each: not so hungry as to eat where they stand
            foreach (Npc n in new[] { woman, man })
            {
                n.Bag.AddItem(ThingMgr.Instance.AddItemThing(n.Key, "Item_Cake", World.Instance.map, 1));
                // AddNeedValue takes a change, so adding 25 minus the current value sets food to
                // exactly 25; a current 60 gives a change of -35.
                n.Needs.AddNeedValue(g_emNeedType.Food, 25 - n.Needs.GetNeedValue(g_emNeedType.Food));
            }
            g.Run("click Wnd_GameMain/speed3");
            bool together = false;
            // together is OR-ed in, so seeing both at the table once keeps it true; the wait ends
            // only after that and once the woman is no longer eating.
            g.Until(() => (together |= woman.InBuilding == table && man.InBuilding == table) && !(woman.JobEngine.CurJob is JobEatFood), 1500, 1);
            Assert.True(together);
            // Either one may fall, so lover is whoever fancies the other and loved is the other
            // one.
            Npc lover = Is(woman, "Fancy", man) ? woman : man, loved = lover == woman ? man : woman;
            Assert.True(Is(lover, "Fancy", loved));
            // The loved side holds the FancyFlag relation toward the lover, not Fancy.
            Assert.True(Is(loved, "FancyFlag", lover));
            Assert.Contains(lover.PropertyMgr.MoodData.MoodList.Values, l => l.Any(m => m.def.Name == "FailInLove"));
            // Message ID 15 must mention the loved npc by name.
            Assert.Contains(MessageMgr.Instance.Messages, m => m.ID == 15 && m.Text.Contains(loved.GetName()));
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void TwoMenWhoFallForTheSameWomanBecomeRivalsAndTheOneSheAcceptsHerLover()
    {
        using (Game g = Game.Enter())
        {
            var ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc woman = ns.Single(n => n.Sex == g_emNpcSex.Female);
            // First and Last pick different men only when there are at least two active males.
            Npc a = ns.First(n => n.Sex == g_emNpcSex.Male), b = ns.Last(n => n.Sex == g_emNpcSex.Male);
            World.Instance.map.AddWorldProperty(g_emMapProperty.LoveRate, 1f);
            Meet(g, a, woman, () => Is(a, "Fancy", woman));
            // the man who fancies her too becomes the rival in love of the one she is fancied by
            Assert.False(Is(a, "RivalInlove", b));
            Meet(g, b, woman, () => Is(b, "Fancy", woman));
            // Rivalry is set on both sides once the second man fancies her.
            Assert.True(Is(a, "RivalInlove", b));
            Assert.True(Is(b, "RivalInlove", a));

            // fancy contacts are confessions and jokes; a confession she can't refuse makes them lovers
            Meet(g, a, woman, () => Is(a, "Lover", woman));
            // The bond exists from both sides once it forms.
            Assert.True(Is(woman, "Lover", a));
            // Becoming lovers drops a's Fancy and her FancyFlag toward a, while her FancyFlag
            // toward b stays.
            Assert.False(Is(a, "Fancy", woman));
            Assert.False(Is(woman, "FancyFlag", a));
            Assert.True(Is(woman, "FancyFlag", b));
            Assert.Contains(woman.PropertyMgr.MoodData.MoodList.Values, l => l.Any(m => m.def.Name == "SocialContact15"));
            // rivals like each other less
            g.Run("frames 5", "click Wnd_GameMain/npcs/" + b.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Mood", "click Wnd_NpcInfo/relnpcs/" + a.GetName(), "frames 1");
            Assert.Contains("敌视 -15", g.Run("screen"));
            // lovers' contacts are tender ones
            Meet(g, a, woman, () => a.PropertyMgr.MoodData.MoodList.Values.Any(l => l.Any(m => m.def.Name == "SocialContact9")));
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void AnApprenticeNeverFallsForHisMaster()
    {
        using (Game g = Game.Enter())
        {
            var ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc woman = ns.Single(n => n.Sex == g_emNpcSex.Female);
            Npc pupil = ns.First(n => n.Sex == g_emNpcSex.Male), other = ns.Last(n => n.Sex == g_emNpcSex.Male);
            // The Master bond is set before any contact, so every interaction below happens under
            // it.
            pupil.PropertyMgr.RelationData.AddRelationShip(woman, "Master");
            World.Instance.map.AddWorldProperty(g_emMapProperty.LoveRate, 1f);
            // A hundred contacts with no frames between them; even at LoveRate 1 none may produce
            // Fancy.
            for (int i = 0; i < 100; i++)
                pupil.PropertyMgr.RelationData.InteractiveToNpc(woman, 1);
            Assert.False(Is(pupil, "Fancy", woman));
            // The other man, under the same season, does fall for her, so the check above depends
            // on the Master bond.
            Meet(g, other, woman, () => Is(other, "Fancy", woman));
        }
    }

    [Fact]
    public void AutoCookingQueuesMealsAtTheKitchenFourHoursBeforeTheFirstMeal()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.MakeDisciple();
            g.CreateSect();
            g.Run("screen");
            // These two clicks must switch on automatic cooking, as the next assert checks.
            g.Run("click Wnd_School/n32", "click Wnd_School/frame/n5");
            Assert.True(SchoolMgr.Instance.AutoCook);
            BuildingThing kitchen = ThingMgr.Instance.AddBuildingThing(npc.Key + 4, "Kitchen", npc.map, null, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player, null, false);
            kitchen.BuildFinish(false);
            // Clears every Eat hour and then sets hour 12 only, so the first meal is at noon and
            // four hours before it is 8:00.
            for (int h = 0; h < 24; h++)
                if (SchoolMgr.Instance.TimePlanning[h] == g_emTimePlanning.Eat)
                    SchoolMgr.Instance.TimePlanning[h] = g_emTimePlanning.None;
            SchoolMgr.Instance.TimePlanning[12] = g_emTimePlanning.Eat;
            // Start of the next day: subtract the part of the current day and add one day. With
            // DaySecond 1000 and TolSecond 2300 this gives 2300 - 300 + 1000 = 3000.
            float day = World.Instance.TolSecond - World.Instance.TolSecond % World.DaySecond + World.DaySecond;
            // 7.9 hours into that day is just before the four-hour mark, so nothing may be queued
            // yet.
            World.Instance.TolSecond = day + World.DaySecond * 7.9f / 24f;
            g.Run("frames 20");
            Assert.Empty(kitchen.ProduceMachine.m_lisProduceList);
            // 8.01 hours is just past it, so the meals must now be queued.
            World.Instance.TolSecond = day + World.DaySecond * 8.01f / 24f;
            g.Run("frames 20");
            // Three quarters of the active npcs, rounded up; 5 npcs give ceil(15 / 4) = ceil(3.75)
            // = 4 Item_HomeFood orders.
            int need = Mathf.CeilToInt(World.Instance.map.Things.GetPlayerActiveNpcs().Count * 3 / 4f);
            Assert.Equal(need, kitchen.ProduceMachine.m_lisProduceList.Count(d => d.thingDef.Name == "Item_HomeFood"));
        }
    }

    [Fact]
    public void IncenseAtTheRelicShrineCallsTheMasterDownToLecture()
    {
        using (Game g = Game.Enter())
        {
            Npc master = Game.MakeDisciple();
            BuildingThing yitui = ThingMgr.Instance.AddBuildingThing(master.Key + 5, "YiTui", master.map, null, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player, null, false);
            yitui.BuildFinish(false);
            // the relic of a master whose spirit has left the world
            ((BuildingHelperYiTui)yitui.Helper).NpcID = master.ID;
            master.PickUp();
            // Starts at 60; the assert below expects 11 after the lecture is ordered, so ordering
            // it takes 49.
            yitui.Incense = 60;
            int spot = yitui.Key + 2;
            // Selects the shrine by pressing and releasing the mouse over it, then picks the
            // lecture command.
            g.Run("mouse " + yitui.Pos.x + " " + yitui.Pos.y, "press", "release", "click Wnd_GameMain/ThingInfo/cmdbnts/讲道");
            Vector3 p = GridMgr.Inst.Grid2Postion(spot);
            // Clicking the target cell places the lecture; after three frames the master must be
            // lecturing on exactly that cell.
            g.Run("mouse " + p.x + " " + p.y, "press", "release", "frames 3");
            Assert.True(master.JobEngine.CurJob is JobJiangdao);
            Assert.Equal(spot, master.Key);
            Assert.Equal(11f, yitui.Incense);
            Assert.NotNull(master.CheckCommandSingle("SimpleAction", false));
            // a disciple comes to listen and gains insight
            Npc listener = Game.MakeDisciple(1);
            g.Run("click Wnd_GameMain/speed3");
            // Up to 30 runs of 50 frames at speed3, stopping once the listener's insight reaches
            // 100.
            for (int i = 0; i < 30 && listener.PropertyMgr.Practice.TreeExp < 100; i++)
                g.Run("frames 50");
            Assert.True(listener.JobEngine.CurJob is JobSimpleAction);
            Assert.True(listener.PropertyMgr.Practice.TreeExp >= 100);
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void ADiscipleBowsToAGoldenCoreMasterWhoBecomesHisMaster()
    {
        using (Game g = Game.Enter())
        {
            Npc master = Game.MakeDisciple(0);
            Npc pupil = Game.MakeDisciple(1);
            g.Run("click Wnd_GameMain/npcs/" + pupil.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/拜师");
            FairyGUI.GComponent list = (FairyGUI.GComponent)Wnd_SelectNpc.Instance.contentPane.GetChild("list");
            // At the master's starting stage the choice list has no entry keyed by his ID, so he
            // cannot be chosen.
            Assert.Null(list.GetChild(master.ID.ToString()));
            // Hiding the window lets the same command open it again below.
            Wnd_SelectNpc.Instance.Hide();
            // a golden core takes years of practice
            master.PropertyMgr.Practice.StageIndex = 2;
            g.Run("click Wnd_GameMain/npcs/" + pupil.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/拜师", "click Wnd_SelectNpc/list/" + master.ID, "click Wnd_SelectNpc/ok", "click Wnd_GameMain/speed3");
            // After the choice the pupil is waiting to be received, not yet an apprentice.
            Assert.True(pupil.PropertyMgr.Practice.IsWaitReceive());
            // MasterID 0 means no master yet; the loop waits for the master to accept.
            for (int i = 0; i < 30 && pupil.PropertyMgr.Practice.MasterID == 0; i++)
                g.Run("frames 50");
            Assert.Equal(master.ID, pupil.PropertyMgr.Practice.MasterID);
            // The bond is recorded on both sides: the master's list and the pupil's relation.
            Assert.Contains(pupil.ID, master.PropertyMgr.Practice.ApprenticeList);
            Assert.True(pupil.PropertyMgr.RelationData.IsRelationShipWith("Master", master));
            g.Run("click Wnd_GameMain/npcs/" + pupil.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Mood", "click Wnd_NpcInfo/relnpcs/" + master.GetName(), "frames 1");
            Assert.Contains("敬重 +10", g.Run("screen"));
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void AMasterTeachesHisApprenticeAManualOnceHeHasInsightForIt()
    {
        using (Game g = Game.Enter())
        {
            Npc master = Game.MakeDisciple(0);
            Npc pupil = Game.MakeDisciple(1);
            master.PropertyMgr.Practice.StageIndex = 2;
            // The bond is set directly on both sides, without the request and acceptance steps.
            pupil.PropertyMgr.Practice.Apprentice(master);
            master.PropertyMgr.Practice.ReceiveApprentice(pupil);
            // a manual he learned long ago
            EsotericaMgr.Instance.GetSysEsoterica("Eso_Base1");
            master.PropertyMgr.Practice.EsotericaList.Add("Eso_Base1");
            // paused, so he stays on the cell clicked
            g.Run("click Wnd_GameMain/pause");
            // Selects the master, picks the teach command and clicks the pupil's cell through At.
            g.Run("click Wnd_GameMain/npcs/" + master.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/传授",
                "mouse " + At(pupil), "press", "release");
            // without half the insight the manual needs it can't be picked
            g.Run("click Wnd_SelectCommon/list/0", "click Wnd_SelectCommon/ok");
            // With too little insight, picking and confirming the manual creates no TeachHim
            // command.
            Assert.Null(master.CheckCommandSingle("TeachHim", false));
            g.Run("click Wnd_SelectCommon/frame/n5");
            // The final check expects 100 insight left, so starting from zero this 600 falls to
            // 100 when the manual is taught.
            pupil.PropertyMgr.Practice.AddTreeExp(600, false);
            g.Run("click Wnd_GameMain/npcs/" + master.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/传授",
                "mouse " + At(pupil), "press", "release");
            Assert.Contains("0 \"吐纳心得\"", g.Run("screen"));
            g.Run("click Wnd_SelectCommon/list/0", "click Wnd_SelectCommon/ok", "click Wnd_Message/ok", "click Wnd_GameMain/speed3");
            // With enough insight the same choice now queues TeachHim.
            Assert.NotNull(master.CheckCommandSingle("TeachHim", false));
            for (int i = 0; i < 30 && !pupil.PropertyMgr.Practice.LearnedEsoterical("Eso_Base1"); i++)
                g.Run("frames 50");
            Assert.True(pupil.PropertyMgr.Practice.LearnedEsoterical("Eso_Base1"));
            Assert.Equal(100f, pupil.PropertyMgr.Practice.TreeExp, 1);
            // The command is gone once the manual has been taught.
            Assert.Null(master.CheckCommandSingle("TeachHim", false));
            Assert.Empty(Engine.Errors);
        }
    }
    [Fact]
    public void AMemberExpelledFromTheSectTreeLeavesAsAJoiner()
    {
        using (Game g = Game.Enter())
        {
            Game.MakeDisciple();
            // Index 1 needs at least two active npcs; MakeDisciple above adds one.
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[1];
            g.CreateSect();
            g.Run("click Wnd_School/n46/" + npc.GetName() + "/n11");
            // A confirmation naming the npc must show before anything changes.
            Assert.Contains("要将" + npc.GetName() + "驱逐出门派么", g.Run("screen"));
            g.Run("click Wnd_Message/ok", "frames 2");
            Assert.Equal(g_emNpcRank.Joiner, npc.Rank);
            Assert.True(npc.JobEngine.CurJob is JobLeaveMap);
            // Once expelled he counts as a Joiner who is leaving the map, and he is gone from the
            // active npcs and from the sect tree.
            Assert.DoesNotContain(npc, World.Instance.map.Things.GetPlayerActiveNpcs());
            FairyGUI.GComponent tree = (FairyGUI.GComponent)Wnd_School.Instance.contentPane.GetChild("n46");
            Assert.DoesNotContain(Enumerable.Range(0, tree.numChildren), i => tree.GetChildAt(i).text == npc.GetName());
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void AManualFromTheGMMenuIsARealOneADiscipleStudies()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.MakeDisciple();
            g.Run("key F1", "click Wnd_GM/roots/刷道具", "click Wnd_GM/childs/Item_Esoterica", "frames 1", "click Wnd_GM/frame/n5");
            // Single assumes the GM menu spawned exactly one such book and no other existed.
            ItemThing book = ThingMgr.Instance.GetThingList(g_emThingType.Item).Cast<ItemThing>().Single(t => t.def.Name == "Item_Esoterica");
            EsotericaData data = EsotericaMgr.Instance.GetEsoterica(book.EsotericaID);
            Assert.Equal(data.DisplayName, book.GetName());
            g.Run("mouse " + book.Pos.x + " " + book.Pos.y, "press", "release", "click Wnd_GameMain/ThingInfo/cmdbnts/装备给与", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "click Wnd_GameMain/speed3");
            // Waits until the disciple has walked to the book and equipped it in the Tool1 slot.
            g.Until(() => npc.GetEquip(g_emEquipType.Tool1) == book, 3000, 50);
            // the manual's level is rolled: his realm and insight are made enough for any
            npc.PropertyMgr.Practice.StageIndex = 3;
            npc.PropertyMgr.Practice.DaoHang = 10;
            // Adds exactly the insight that the manual's difficulty needs.
            npc.PropertyMgr.Practice.AddTreeExp(npc.PropertyMgr.Practice.GetTreeExpNeed(data.Difficulty));
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n249", "click Wnd_SkillTree/equptskill/");
            Assert.Contains("领悟" + data.DisplayName, g.Run("screen"));
            g.Run("click Wnd_Message/ok", "frames 2");
            Assert.True(npc.PropertyMgr.Practice.LearnedEsoterical(book.EsotericaID));
            // Learning the manual uses up the book.
            Assert.False(book.IsValid);
            // the data's event drops one too
            g.Run("key F1", "click Wnd_GM/roots/事件", "click Wnd_GM/childs/2003", "frames 1", "click Wnd_GM/frame/n5", "click Wnd_StorySelect/ok");
            // The IsValid filter skips the used book, so Single matches only the newly dropped
            // one.
            ItemThing found = ThingMgr.Instance.GetThingList(g_emThingType.Item).Cast<ItemThing>().Single(t => t.def.Name == "Item_Esoterica" && t.IsValid);
            Assert.NotNull(EsotericaMgr.Instance.GetEsoterica(found.EsotericaID));
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void AWorkerWhoEatsTheFoundationElixirIsMadeInner()
    {
        // F1 is pressed on entry and again after the spawn below.
        using (Game g = Game.Enter("key F1"))
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // Unlocking Gong_Base makes it selectable in the list used further down.
            SchoolMgr.Instance.UnLockGong("Gong_Base", false);
            g.Run("click Wnd_GM/roots/刷道具", "click Wnd_GM/childs/Item_Dan_ZhuJi", "frames 1", "key F1");
            ItemThing dan = ThingMgr.Instance.GetThingList(g_emThingType.Item).Cast<ItemThing>().Single(t => t.def.Name == "Item_Dan_ZhuJi");
            g.Run("mouse " + dan.Pos.x + " " + dan.Pos.y, "press", "release", "click Wnd_GameMain/ThingInfo/cmdbnts/食用给与",
                "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "click Wnd_GameMain/speed3");
            // Waits until eating the elixir has set IsZhuJi; the elixir is then used up.
            g.Until(() => npc.PropertyMgr.Practice.IsZhuJi, 3000, 30);
            Assert.False(dan.IsValid);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "frames 1");
            Assert.Contains("n125 \"25000/25000\"", g.Run("screen"));
            g.Run("click Wnd_NpcInfo/PracticePanel/n149", "click Wnd_SelectGongs2/list/Gong_Base", "click Wnd_SelectGongs2/ok");
            // Choosing a gong raises the worker's rank to Disciple.
            g.Until(() => npc.Rank == g_emNpcRank.Disciple, 1200);
            Assert.Equal(g_emNpcRank.Disciple, npc.Rank);
            Assert.Empty(Engine.Errors);
        }
    }
}
