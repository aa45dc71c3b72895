/*
 * Bring visitors into an entered world through the GM menu's event list and check how disciples
 * deal with them. The cases are helping one who waits, a travelling disciple whose visit runs out,
 * persuading a visitor to join, taking in one of two passers-by, the beginners' teacher, and the
 * day on which raids and visitors first come. The helpers fire an event and find the NPC it
 * brought by its position in the list, select an NPC so its command buttons appear on the screen,
 * and search mood lists. Each test ends by requiring that Game.Errors() is empty.
 */
using System.Linq;
using ObnoVo;
using ObnoVo.Fight;
using Xunit;

/// <summary>Visitors and passers-by that events bring, and the disciples who deal with them.</summary>
public class VisitorsTests
{
    /// <summary>Fires the event from the GM menu and gives the first NPC it brought.</summary>
    static Npc Arrive(Game g, int eventid)
    {
        // Counts the active NPCs before the event, so the ones it brings can be found after them
        // by skipping this many. Returns null when the event brings no one.
        int before = World.Instance.map.Things.GetActiveNpcs().Count;
        g.Run("key F1", "click Wnd_GM/roots/事件", "click Wnd_GM/childs/" + eventid, "frames 1", "click Wnd_GM/frame/n5", "click Wnd_StorySelect/ok", "frames 1");
        return World.Instance.map.Things.GetActiveNpcs().Skip(before).FirstOrDefault();
    }

    static string Select(Game g, Npc npc)
    {
        // One frame is run after selecting so that the info panel and its command buttons appear
        // in the returned screen text.
        UILogicMode_Select.Instance.SelectThing(npc);
        return g.Run("frames 1", "screen");
    }

    static bool HasMood(Npc npc, string name)
    {
        // MoodList holds lists of moods, and every one of them is searched for a mood whose
        // definition has the given name.
        return npc.PropertyMgr.MoodData.MoodList.Values.Any(l => l.Any(m => m.def.Name == name));
    }

    [Fact]
    public void AVisitorWaitsForHelpIsHelpedByADiscipleAndLeaves()
    {
        using (Game g = Game.Enter())
        {
            Npc v = Arrive(g, 9004);
            Assert.Equal(g_emNpcRank.Joiner, v.Rank);
            Assert.Equal(g_emFightCamp.Friend, v.Camp);
            Assert.False(v.IsVistor);
            Assert.IsType<JobWaitHelp>(v.JobEngine.CurJob);
            // Waits until the current job reports 等待帮助 before the helper type and the 帮助 button
            // are checked.
            g.Until(() => v.JobEngine.CurJob.GetDesc().Contains("等待帮助"), 3000);
            Assert.Equal((int)g_emNpcHelperType.Help, v.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType));
            Assert.Contains("\"帮助\"", Select(g, v));
            float good = SchoolMgr.Instance.GoodScore;
            // Clicking 帮助 gives the visitor a WalkerHelp command. When it finishes he has the
            // WalkerBeHelp mood, the good score has risen by exactly 1 and the waiting flag is
            // cleared, and then he leaves the map.
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/帮助", "frames 1");
            Assert.NotNull(v.CheckCommandSingle("WalkerHelp", false));
            g.Until(() => v.CheckCommandSingle("WalkerHelp", false) == null, 3000, 20);
            Assert.True(HasMood(v, "WalkerBeHelp"));
            Assert.Equal(good + 1, SchoolMgr.Instance.GoodScore);
            Assert.False(v.HasSpecialFlag(g_emNpcSpecailFlag.WaitHelping));
            g.Until(() => !v.IsValid, 5000);
            Assert.False(v.IsValid);
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void ATravellingDiscipleStaysWhileHisVisitLastsThenLeaves()
    {
        using (Game g = Game.Enter())
        {
            Npc v = Arrive(g, 9011);
            Assert.True(v.IsVistor);
            // Once he stops waiting he becomes a Disciple in the player's camp. He is still a
            // visitor held by SysVistorModifier, and he stays out of the player's active NPC list.
            g.Until(() => !(v.JobEngine.CurJob is JobWaitHelp), 3000);
            Assert.Equal(g_emNpcRank.Disciple, v.Rank);
            Assert.Equal(g_emFightCamp.Player, v.Camp);
            Assert.True(v.IsVistor);
            Assert.NotNull(v.PropertyMgr.FindModifier("SysVistorModifier"));
            Assert.DoesNotContain(v, World.Instance.map.Things.GetPlayerActiveNpcs());
            Assert.Contains("\"" + v.GetName() + "\" {Mode=4}", Select(g, v));
            // the visit lasts 0.5 to 5 days
            g.Run("click Wnd_GameMain/speed3");
            g.Until(() => v.PropertyMgr.FindModifier("SysVistorModifier") == null, 30000, 500);
            Assert.Equal(g_emFightCamp.Friend, v.Camp);
            g.Until(() => !v.IsValid, 3000);
            Assert.False(v.IsValid);
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void APersuadedVisitorJoinsAndHisVisitsEndDoesNotSendHimAway()
    {
        using (Game g = Game.Enter())
        {
            Npc v = Arrive(g, 9011);
            g.Until(() => v.Rank == g_emNpcRank.Disciple, 3000);
            // The first active player NPC is the one chosen to persuade.
            Npc p = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            Assert.Contains("\"劝说\"", Select(g, v));
            // at stage 0 the chance is the persuader's base times the visitor's mood: sure
            Assert.Equal(0, v.PropertyMgr.Practice.LogicStage);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/劝说", "frames 1", "click Wnd_SelectNpc/list/" + p.ID, "click Wnd_SelectNpc/ok", "frames 1");
            // The persuade command is a CommandWalkerHelp whose BindNpc is the chosen persuader.
            Assert.Equal(p.ID, ((CommandWalkerHelp)v.CheckCommandSingle("WalkerPersuade", false)).BindNpc);
            g.Until(() => v.CheckCommandSingle("WalkerPersuade", false) == null, 3000, 20);
            // Success makes him a Worker in the player's camp and removes the visitor modifier, so
            // the end of his visit does not put him on JobLeaveMap.
            Assert.False(v.IsVistor);
            Assert.Null(v.PropertyMgr.FindModifier("SysVistorModifier"));
            Assert.Equal(g_emNpcRank.Worker, v.Rank);
            Assert.Equal(g_emFightCamp.Player, v.Camp);
            Assert.IsNotType<JobLeaveMap>(v.JobEngine.CurJob);
            Assert.Contains(v, World.Instance.map.Things.GetPlayerActiveNpcs());
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void PassersByAskToBeTakenInAndOneIsAccepted()
    {
        using (Game g = Game.Enter())
        {
            int before = World.Instance.map.Things.GetActiveNpcs().Count;
            Npc v = Arrive(g, 9005);
            // Event 9005 brings at least two NPCs: v is the first new one and other is the last.
            Npc other = World.Instance.map.Things.GetActiveNpcs().Skip(before).Last();
            Assert.NotSame(v, other);
            Assert.True(v.IsVistor && other.IsVistor);
            // Accepting is offered once v's helper type has become MakeFriend, which brings up the
            // 收留 button.
            g.Until(() => v.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType) == (int)g_emNpcHelperType.MakeFriend, 3000, 20);
            Assert.Contains("\"收留\"", Select(g, v));
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/收留", "frames 1");
            Assert.NotNull(v.CheckCommandSingle("WalkerAccept", false));
            g.Until(() => v.CheckCommandSingle("WalkerAccept", false) == null, 3000, 20);
            Assert.False(v.IsVistor);
            Assert.Equal(g_emNpcRank.Worker, v.Rank);
            Assert.True(HasMood(v, "JoinSchool"));
            Assert.Contains(v, World.Instance.map.Things.GetPlayerActiveNpcs());
            // Taking in v leaves the other passer-by a visitor in the Friend camp.
            Assert.True(other.IsVistor);
            Assert.Equal(g_emFightCamp.Friend, other.Camp);
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void TheTeacherOfABeginnersGameGivesTheLessonOfTheFirstStepNotYetBuilt()
    {
        using (Game g = new Game())
        {
            // The teach button starts a beginners' game. The extra frames let the disciple screen
            // and then the world load before each click.
            g.Run("frames 2", "click Wnd_MainMenu/teach", "frames 35", "click Wnd_NpcGentrate/entergame", "frames 2", "click Wnd_Message/ok", "frames 3");
            Npc t = World.Instance.map.Things.GetActiveNpcs().Single(n => n.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISTEACHER));
            // TeachFlag starts at 1. After a lesson it holds minus one minus the number of steps
            // built: -1 with none, -2 after the Bonfire and -3 after the MaterialWorkPlace, shown
            // with teacher data 10000, 10001 and 10002.
            Assert.Equal(1, t.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag));
            g.Order(t, "请教");
            g.Until(() => t.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag) < 0, 3000, 20);
            Assert.Equal(-1, t.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag));
            Assert.Contains(UILogicMgr.Instance.GetTeacherData(10000), g.Run("screen"));
            string[] steps = { "Bonfire", "MaterialWorkPlace" };
            for (int i = 0; i < steps.Length; i++)
            {
                // Each step is built a few cells from the teacher and finished at once. Cancelling
                // and asking again makes him give the next lesson.
                ThingMgr.Instance.AddBuildingThing(t.Key + 3 + i, steps[i], t.map, null, g_emThingDir.Down, g_emFightCamp.Player, null, false).BuildFinish(false);
                g.Order(t, "取消请教");
                g.Order(t, "请教");
                g.Until(() => t.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag) == -2 - i, 3000, 20);
                Assert.Contains(UILogicMgr.Instance.GetTeacherData(10001 + i), g.Run("screen"));
            }
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void ARaidAndAVisitorComeByTheDayAfterTheFirstCalmDays()
    {
        using (Game g = Game.Enter("click Wnd_GameMain/speed3"))
        {
            int raid = 0, visitor = 0;
            // raid and visitor hold the day each was first seen, with 0 meaning not yet. The loop
            // stops when both are seen or at day 25, so a value still at 0 fails the range checks.
            while (World.Instance.DayCount < 25 && (raid == 0 || visitor == 0))
            {
                // the clock goes to the eve of the next day, where the driver rolls
                World.Instance.TolSecond = World.Instance.DayCount * World.DaySecond - 1;
                // The 20 frames let the day roll over and its event arrive, and clicking ok
                // dismisses any story box it opened.
                g.Run("frames 20", "click Wnd_StorySelect/ok");
                var npcs = World.Instance.map.Things.GetActiveNpcs();
                if (raid == 0 && npcs.Any(n => n.Camp == g_emFightCamp.Enemy && n.FightBody.IsAttacker))
                    raid = World.Instance.DayCount;
                if (visitor == 0 && npcs.Any(n => n.Camp == g_emFightCamp.Friend || n.IsVistor))
                    visitor = World.Instance.DayCount;
            }
            Assert.InRange(raid, 10, 24);
            Assert.InRange(visitor, 5, 24);
            Assert.Equal("", Game.Errors());
        }
    }
}
